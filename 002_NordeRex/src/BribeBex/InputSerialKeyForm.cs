/*
 * Screen where a logged-in user enters a serial number, and optionally a renewal serial, to get a
 * product licence before choosing fonts. btnInstall_Click takes one of three paths. If
 * SettingAction finds the serial and no renewal serial is given, the stored token is reused.
 * Otherwise the serial is activated with font type, purchase date and shop, or renewed with the
 * update serial, and the new token is saved. Any exception is shown as an error and the screen
 * stays. On success SelectFontForm opens through openDialog.
 */
using FontInstallerSetting;
using NordeRex;
using NordeRex.Model;
using System;
using System.Windows.Forms;

namespace BribeBex
{
    /// <summary>
    /// シリアル番号入力画面（新規・追加インストール、年間ライセンス更新）
    /// </summary>
    public class InputSerialKeyForm : BaseForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtSerialNo;
        private System.Windows.Forms.ComboBox cmbFontType;
        private System.Windows.Forms.DateTimePicker dtpPurchaseDate;
        private System.Windows.Forms.TextBox txtPurchaseShop;
        private System.Windows.Forms.TextBox txtUpdateSerialNo;
        private System.Windows.Forms.Button btnInstall;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// シリアル番号入力画面初期化
        /// </summary>
        /// <param name="userInfo">ログイン中のユーザー</param>
        public InputSerialKeyForm(UserInfo userInfo)
        {
            InitializeComponent();

            this.Text = APP_NAME;
            this.BackColor = FORM_BACK_COLOR;

            lblUser.Text = $"ログイン中：{userInfo.IDMailAddress}";
            // Selects the first entry, "OpenType", so cmbFontType.Text is never empty when it is
            // sent with an activation.
            cmbFontType.SelectedIndex = 0;
        }

        /// <summary>
        /// インストールボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInstall_Click(object sender, EventArgs e)
        {
            // Both inputs are trimmed, so input made only of spaces counts as empty.
            var serialNo = txtSerialNo.Text.Trim();
            var updateSerialNo = txtUpdateSerialNo.Text.Trim();
            if (string.IsNullOrEmpty(serialNo))
            {
                OpenMessageWarning("シリアル番号を入力してください", "注意");
                return;
            }

            ProductInfo productInfo;
            try
            {
                string serialToken;
                // -1 means the serial has no stored entry. Any other value is used as an index
                // into productInfos of the settings read below.
                int index = SettingAction.getSerialDataPoint(serialNo);
                // A renewal serial sends even a known serial down the online path.
                if (index != -1 && string.IsNullOrEmpty(updateSerialNo))
                {
                    // 登録済みのシリアルは追加インストール
                    serialToken = new SettingAction().Read().productInfos[index].serialToken;
                    // The licence comes from the saved token, and nothing is written to the
                    // settings on this path.
                    productInfo = FontUtil.GetProductLisence(serialToken);
                }
                else
                {
                    // 更新用シリアルがあれば年間ライセンス更新、なければアクティベーション
                    serialToken = string.IsNullOrEmpty(updateSerialNo)
                        ? ActivationUtil.RequestProductActivation(serialNo, cmbFontType.Text, dtpPurchaseDate.Value.ToString("yyyy/MM/dd"), txtPurchaseShop.Text)
                        : ActivationUtil.RequestProductUpdate(serialNo, updateSerialNo);
                    // The licence is read before saving, so a token that GetProductLisence throws
                    // on is never stored.
                    productInfo = FontUtil.GetProductLisence(serialToken);

                    // activateDate uses the local clock in yyyy/MM/dd HH:mm:ss form. Product name,
                    // update time and salt are copied from the licence.
                    SettingAction.SetProduct(new SettingType.ProductInfo()
                    {
                        serialNo = serialNo,
                        serialToken = serialToken,
                        activateDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
                        productName = productInfo.ProductName,
                        productUpdateTime = productInfo.ProductUpdateDate,
                        salt = productInfo.Salt
                    });
                }
            }
            catch (Exception ex)
            {
                // Only the exception's message is shown. productInfo is unassigned at this point,
                // so the method must return here.
                OpenMessageError(ex.Message, "エラー");
                return;
            }

            // The font screen is disposed when openDialog returns, whether it closed normally or
            // unwound with returnValue.
            using (var selectFontForm = new SelectFontForm(productInfo))
            {
                openDialog(selectFontForm, this);
            }
        }

        /// <summary>
        /// 戻るボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, EventArgs e)
        {
            // isFormBack makes the FormClosing handler skip the exit prompt, so Back only returns
            // to the previous screen.
            isFormBack = true;
            Close();
        }

        private void InputSerialKeyForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only closes that this screen's own code did not start reach the exit confirmation.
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

        /// <summary>
        /// 入力欄の見出しラベル
        /// </summary>
        private static void InitializeLabel(System.Windows.Forms.Label label, string name, string text, int y, int tabIndex)
        {
            // Shared settings for the five field captions. Only name, text, vertical position and
            // tab index differ, and x is fixed at 50.
            label.AutoSize = true;
            label.BackColor = System.Drawing.Color.Transparent;
            label.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            label.ForeColor = System.Drawing.SystemColors.HighlightText;
            label.Location = new System.Drawing.Point(50, y);
            label.Name = name;
            label.TabIndex = tabIndex;
            label.Text = text;
        }

        /// <summary>
        /// Caption rows sit 50 px apart starting at y 133. Each input sits 5 px higher than its
        /// caption at x 260, with a tab index one above the caption's.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputSerialKeyForm));
            this.label1 = new System.Windows.Forms.Label();
            this.lblUser = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.txtSerialNo = new System.Windows.Forms.TextBox();
            this.cmbFontType = new System.Windows.Forms.ComboBox();
            this.dtpPurchaseDate = new System.Windows.Forms.DateTimePicker();
            this.txtPurchaseShop = new System.Windows.Forms.TextBox();
            this.txtUpdateSerialNo = new System.Windows.Forms.TextBox();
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
            this.label1.Text = "シリアル番号入力";
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.BackColor = System.Drawing.Color.Transparent;
            this.lblUser.Font = new System.Drawing.Font("メイリオ", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblUser.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.lblUser.Location = new System.Drawing.Point(420, 82);
            this.lblUser.Name = "lblUser";
            this.lblUser.TabIndex = 1;
            // 
            // label2 - label6
            // 
            InitializeLabel(this.label2, "label2", "シリアル番号（必須）", 133, 2);
            InitializeLabel(this.label3, "label3", "書体形式", 183, 4);
            InitializeLabel(this.label4, "label4", "購入日", 233, 6);
            InitializeLabel(this.label5, "label5", "購入店", 283, 8);
            InitializeLabel(this.label6, "label6", "更新用シリアル番号", 333, 10);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.label7.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.label7.Location = new System.Drawing.Point(260, 370);
            this.label7.Name = "label7";
            this.label7.TabIndex = 12;
            this.label7.Text = "年間ライセンス更新の場合のみ、お手元の更新用シリアル番号を入力してください。";
            // 
            // txtSerialNo
            // 
            this.txtSerialNo.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.txtSerialNo.Location = new System.Drawing.Point(260, 128);
            this.txtSerialNo.Name = "txtSerialNo";
            this.txtSerialNo.Size = new System.Drawing.Size(490, 31);
            this.txtSerialNo.TabIndex = 3;
            // 
            // cmbFontType
            // 
            this.cmbFontType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFontType.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.cmbFontType.Items.AddRange(new object[] { "OpenType", "TrueType" });
            this.cmbFontType.Location = new System.Drawing.Point(260, 178);
            this.cmbFontType.Name = "cmbFontType";
            this.cmbFontType.Size = new System.Drawing.Size(240, 31);
            this.cmbFontType.TabIndex = 5;
            // 
            // dtpPurchaseDate
            // 
            this.dtpPurchaseDate.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.dtpPurchaseDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpPurchaseDate.Location = new System.Drawing.Point(260, 228);
            this.dtpPurchaseDate.Name = "dtpPurchaseDate";
            this.dtpPurchaseDate.Size = new System.Drawing.Size(240, 31);
            this.dtpPurchaseDate.TabIndex = 7;
            // 
            // txtPurchaseShop
            // 
            this.txtPurchaseShop.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.txtPurchaseShop.Location = new System.Drawing.Point(260, 278);
            this.txtPurchaseShop.Name = "txtPurchaseShop";
            this.txtPurchaseShop.Size = new System.Drawing.Size(490, 31);
            this.txtPurchaseShop.TabIndex = 9;
            // 
            // txtUpdateSerialNo
            // 
            this.txtUpdateSerialNo.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.txtUpdateSerialNo.Location = new System.Drawing.Point(260, 328);
            this.txtUpdateSerialNo.Name = "txtUpdateSerialNo";
            this.txtUpdateSerialNo.Size = new System.Drawing.Size(490, 31);
            this.txtUpdateSerialNo.TabIndex = 11;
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
            this.btnInstall.Font = new System.Drawing.Font("メイリオ", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnInstall.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.btnInstall.Location = new System.Drawing.Point(570, 520);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(180, 50);
            this.btnInstall.TabIndex = 13;
            this.btnInstall.Text = "インストール\r\n年間ライセンス更新";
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
            this.btnBack.TabIndex = 14;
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
            this.pictureBox1.TabIndex = 15;
            this.pictureBox1.TabStop = false;
            // 
            // InputSerialKeyForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = global::BribeBex.Properties.Resources.background;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnInstall);
            this.Controls.Add(this.txtUpdateSerialNo);
            this.Controls.Add(this.txtPurchaseShop);
            this.Controls.Add(this.dtpPurchaseDate);
            this.Controls.Add(this.cmbFontType);
            this.Controls.Add(this.txtSerialNo);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "InputSerialKeyForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.InputSerialKeyForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
