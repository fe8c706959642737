/*
 * Base for the installer screens, which share a fixed caption, a background colour, a modal
 * navigation helper and message dialogs drawn with DesignedMessageBox. Navigation uses static
 * state that every screen shares. isCloseClick decides whether a user close asks for confirmation.
 * returnValueFormName names the screen that a chain of returnValue closes unwinds to. openDialog
 * hides the caller and shows the child modally. Afterwards it either closes the caller too,
 * passing returnValue up, or shows the caller again. Subclasses set isFormBack before closing from
 * code, so their FormClosing handler skips FormCloseCheck.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BribeBex
{
    /// <summary>
    /// 全画面の基底クラス（タイトル・背景色・画面遷移・メッセージ表示）
    /// </summary>
    public class BaseForm : Form
    {
        /// <summary>
        /// タイトル
        /// </summary>
        public const string APP_NAME = "フォント インストーラー";

        /// <summary>
        /// 背景色
        /// </summary>
        public static readonly Color FORM_BACK_COLOR = Color.FromArgb(40, 44, 52);

        /// <summary>
        /// true の間、ユーザーによる画面クローズ（×ボタン）で終了確認を行う
        /// </summary>
        public static bool isCloseClick;

        /// <summary>
        /// returnValue で画面を閉じたとき、ここまで戻る画面の Name
        /// </summary>
        public static string returnValueFormName;

        /// <summary>
        /// 戻る・画面遷移で閉じる
        /// </summary>
        public bool isFormBack;

        /// <summary>
        /// true で閉じると、呼び出し元も returnValueFormName の画面まで閉じる
        /// </summary>
        public bool returnValue;

        /// <summary>
        /// 呼び出し元を隠してダイアログをモーダル表示する
        /// </summary>
        /// <param name="dialog">表示する画面</param>
        /// <param name="owner">呼び出し元</param>
        public void openDialog(BaseForm dialog, BaseForm owner)
        {
            // ShowDialog blocks until the child closes, so the check below reads the child's final
            // returnValue.
            owner.Hide();
            dialog.ShowDialog(owner);

            // 戻り先が呼び出し元でなければ、呼び出し元も閉じる
            if (dialog.returnValue && returnValueFormName != owner.Name)
            {
                // The caller is marked like the child, so its own caller's openDialog repeats this
                // check. Example: TopForm opens A, A opens B, and B closes with
                // returnValueFormName "TopForm". A's openDialog sees "TopForm" differ from A.Name
                // and closes A. TopForm's openDialog finds a match and shows TopForm again.
                owner.isFormBack = true;
                owner.returnValue = true;
                // Close() called from code still reports CloseReason.UserClosing, so the shared
                // flag is cleared to keep FormCloseCheck from prompting during the unwind.
                isCloseClick = false;
                owner.Close();
                return;
            }

            // Set again after a normal return, so the shown caller asks before a user close once
            // more.
            isCloseClick = true;
            owner.Show();
        }

        /// <summary>
        /// 画面クローズ確認（×ボタンのときインストーラーを終了するか確認する）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void FormCloseCheck(object sender, FormClosingEventArgs e)
        {
            // Only user closes prompt while the flag is set; other close reasons pass through with
            // no prompt.
            if (!isCloseClick || e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }

            if (ShowMessage("インストーラーを終了しますか？", "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // 入れ子のダイアログからでも確実に終了する
                Environment.Exit(0);
            }
            else
            {
                // Cancelling leaves this screen, and the modal chain that holds it, unchanged.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 注意メッセージ
        /// </summary>
        public void OpenMessageWarning(string text, string caption)
        {
            ShowMessage(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public void OpenMessageError(string text, string caption)
        {
            ShowMessage(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// 通知メッセージ
        /// </summary>
        public void openMessageOk(string text, string caption)
        {
            ShowMessage(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// エラー表示
        /// </summary>
        public void ShowErr(string text)
        {
            OpenMessageError(text, "エラー");
        }

        /// <summary>
        /// メッセージボックスを表示し、押されたボタンを返す
        /// </summary>
        public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // The box is disposed once ShowDialog returns. The result is the DialogResult of the
            // button pressed, or Cancel if the box is closed with ×.
            using (var box = new DesignedMessageBox(text, caption, buttons, icon))
            {
                return box.ShowDialog();
            }
        }
    }
}
