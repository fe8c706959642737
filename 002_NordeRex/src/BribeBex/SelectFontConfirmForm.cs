/*
 * Shows the product name, the font count and one list row per font from the ProductInfo passed in,
 * then lets the user go back or start installing. The install button first calls
 * FontUtil.SelectFont with that ProductInfo, and only if that call does not throw does it open
 * InstallingForm as a dialog with the same object. The isFormBack flag is set by the back button
 * and decides whether closing runs FormCloseCheck.
 */
using NordeRex;
using NordeRex.Model;
using System;
using System.Windows.Forms;

namespace BribeBex
{
    /// <summary>
    /// 選択した書体の確認画面
    /// </summary>
    public class SelectFontConfirmForm : BaseForm
    {
        private ProductInfo productInfo;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblProductName;
        private System.Windows.Forms.Label lblFontCount;
        private System.Windows.Forms.ListBox lbFonts;
        private System.Windows.Forms.Button btnInstall;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// 確認画面初期化
        /// </summary>
        /// <param name="productInfo">選択した書体を持つ製品情報</param>
        public SelectFontConfirmForm(ProductInfo productInfo)
        {
            // InitializeComponent must run first, because the labels and list box used below are
            // null until it creates them.
            InitializeComponent();

            this.Text = APP_NAME;
            this.BackColor = FORM_BACK_COLOR;
            this.productInfo = productInfo;

            lblProductName.Text = $"製品名：{productInfo.ProductName}";
            foreach (var fontInfo in productInfo.FontInfos)
            {
                // Each row is the typeface and the font name joined by a full-width space, in the
                // array's order.
                lbFonts.Items.Add($"{fontInfo.Typeface}　{fontInfo.FontName}");
            }
            lblFontCount.Text = $"インストールする書体：{productInfo.FontInfos.Length}書体";
        }

        /// <summary>
        /// インストールボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInstall_Click(object sender, EventArgs e)
        {
            try
            {
                // 選択した書体をサーバに登録
                FontUtil.SelectFont(productInfo);
            }
            catch (Exception ex)
            {
                // On failure the message is shown and the handler returns, so InstallingForm is
                // never opened after a failed call.
                OpenMessageError(ex.Message, "エラー");
                return;
            }

            using (var installingForm = new InstallingForm(productInfo))
            {
                openDialog(installingForm, this);
            }
        }

        /// <summary>
        /// 戻るボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, EventArgs e)
        {
            // Marks this close as a deliberate return so the FormClosing handler skips
            // FormCloseCheck.
            isFormBack = true;
            Close();
        }

        private void SelectFontConfirmForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close not started by the back button, such as from the title bar, is passed to
            // FormCloseCheck together with the event args.
            if (!isFormBack)
            {
                FormCloseCheck(sender, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region フォームデザイナで生成されたコード

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectFontConfirmForm));
            this.label1 = new System.Windows.Forms.Label();
            this.lblProductName = new System.Windows.Forms.Label();
            this.lblFontCount = new System.Windows.Forms.Label();
            this.lbFonts = new System.Windows.Forms.ListBox();
            this.btnInstall = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("メイリオ", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.label1.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.label1.Location = new System.Drawing.Point(50, 75);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.label1.Text = "インストール確認";
            // 
            // lblProductName
            // 
            this.lblProductName.AutoSize = true;
            this.lblProductName.BackColor = System.Drawing.Color.Transparent;
            this.lblProductName.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblProductName.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.lblProductName.Location = new System.Drawing.Point(50, 115);
            this.lblProductName.Name = "lblProductName";
            this.lblProductName.TabIndex = 1;
            // 
            // lblFontCount
            // 
            this.lblFontCount.AutoSize = true;
            this.lblFontCount.BackColor = System.Drawing.Color.Transparent;
            this.lblFontCount.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblFontCount.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.lblFontCount.Location = new System.Drawing.Point(50, 145);
            this.lblFontCount.Name = "lblFontCount";
            this.lblFontCount.TabIndex = 2;
            // 
            // lbFonts
            // 
            this.lbFonts.Font = new System.Drawing.Font("メイリオ", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lbFonts.FormattingEnabled = true;
            this.lbFonts.ItemHeight = 23;
            this.lbFonts.Location = new System.Drawing.Point(50, 180);
            this.lbFonts.Name = "lbFonts";
            this.lbFonts.Size = new System.Drawing.Size(700, 326);
            this.lbFonts.TabIndex = 3;
            // 
            // btnInstall
            // 
            this.btnInstall.BackColor = System.Drawing.Color.Transparent;
            this.btnInstall.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnInstall.BackgroundImage")));
            this.btnInstall.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnInstall.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnInstall.FlatAppearance.BorderSize = 0;
            this.btnInstall.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btnInstall.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btnInstall.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnInstall.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnInstall.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.btnInstall.Location = new System.Drawing.Point(630, 530);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(120, 40);
            this.btnInstall.TabIndex = 4;
            this.btnInstall.Text = "インストール";
            this.btnInstall.UseVisualStyleBackColor = false;
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // btnBack
            // 
            this.btnBack.BackColor = System.Drawing.Color.Transparent;
            this.btnBack.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnBack.BackgroundImage")));
            this.btnBack.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnBack.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnBack.FlatAppearance.BorderSize = 0;
            this.btnBack.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btnBack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btnBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnBack.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnBack.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.btnBack.Location = new System.Drawing.Point(50, 530);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(120, 40);
            this.btnBack.TabIndex = 5;
            this.btnBack.Text = "戻　る";
            this.btnBack.UseVisualStyleBackColor = false;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.BackgroundImage = global::BribeBex.Properties.Resources.logo;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.Location = new System.Drawing.Point(40, 25);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(135, 30);
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // SelectFontConfirmForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = global::BribeBex.Properties.Resources.background;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnInstall);
            this.Controls.Add(this.lbFonts);
            this.Controls.Add(this.lblFontCount);
            this.Controls.Add(this.lblProductName);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "SelectFontConfirmForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SelectFontConfirmForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
