/*
 * Shows a borderless, topmost 640x400 window with no icon, control box or taskbar entry, centred
 * on screen and drawn only from an image in its resources; it has no logic beyond designer setup
 * and disposal.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BribeBex
{
    /// <summary>
    /// スプラッシュ画面を表示するクラスです。
    /// </summary>
    public class SplashForm : Form
    {
        /// <summary>
        /// コンポーネント変数
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SplashForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// リソースをクリーンアップする。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、それ以外の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // The component container is disposed only on an explicit Dispose call and only when
            // it exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region フォームデザイナで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。 
        /// このメソッドの内容を     
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashForm));
            this.SuspendLayout();
            // 
            // SplashForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(640, 400);
            this.ControlBox = false;
            this.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "pelsalia font installer";
            this.TopMost = true;
            this.ResumeLayout(false);

        }

        #endregion
    }
}
