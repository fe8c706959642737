/*
 * Tree view where clicking a node's label toggles its check box, and one window message is
 * swallowed instead of reaching the base control.
 */
using System;
using System.Windows.Forms;

namespace BribeBex
{
    /// <summary>
    /// TreeViewのイベントをカスタマイズするクラス
    /// </summary>
    public class TreeViewEx : System.Windows.Forms.TreeView
    {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TreeViewEx()
        {
            this.MouseClick += this.TreeViewExMouseClick;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~TreeViewEx()
        {
            this.MouseClick -= this.TreeViewExMouseClick;
        }

        /// <summary>
        /// WndProc
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // The message id is parsed from hexadecimal text. A matching message gets a zero
            // result and skips base.WndProc, so TreeView's default handling for it never runs.
            if (m.Msg == Convert.ToInt32("203", 16))
            {
                m.Result = IntPtr.Zero;
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// TreeViewExMouseClickイベントをカスタマイズ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewExMouseClick(object sender, MouseEventArgs e)
        {
            // Only a hit on the Label part toggles the node; clicks on the check box, indent or
            // empty area keep their default behaviour.
            TreeViewHitTestInfo hit = this.HitTest(e.Location);

            // クリック箇所がラベルの場合
            if (hit.Location == TreeViewHitTestLocations.Label)
            {
                // チェックボックスの状態と逆に設定する。
                hit.Node.Checked = !hit.Node.Checked;
            }
        }
    }
}
