/*
 * Takes an email and password, logs in through LoginUtil, fetches the user's info, and then opens
 * one of four dialogs chosen by the LoginModeType given to the constructor. The email box starts
 * filled with the last address read from FontInstallerSetting. The two links open the password
 * reissue and new-user registration dialogs without logging in. Back sets isFormBack before
 * closing, so only closes not started by Back reach FormCloseCheck.
 */
using NordeRex;
using NordeRex.Model;
using System;
using System.Windows.Forms;

namespace BribeBex
{
    /// <summary>
    /// ログイン画面。ログイン後、モードに応じた画面を開く
    /// </summary>
    public class LoginForm : BaseForm
    {
        /// <summary>
        /// ログイン後に開く画面
        /// </summary>
        public enum LoginModeType
        {
            Install,
            UseCondition,
            InputUserInfo,
            Uninstall
        }

        /// <summary>
        /// Set once in the constructor; btnLogin_Click uses it to choose which form opens after a
        /// successful login.
        /// </summary>
        private LoginModeType loginMode;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtMailaddress;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.LinkLabel linkReissuePassword;
        private System.Windows.Forms.LinkLabel linkNewUser;
        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// ログイン画面初期化
        /// </summary>
        /// <param name="loginMode">ログイン後に開く画面</param>
        public LoginForm(LoginModeType loginMode)
        {
            InitializeComponent();

            this.Text = APP_NAME;
            this.BackColor = FORM_BACK_COLOR;
            this.loginMode = loginMode;

            // 前回ログインしたメールアドレス
            txtMailaddress.Text = new FontInstallerSetting.SettingAction().Read().lastLoginMailAddress;
        }

        /// <summary>
        /// ログインボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            // The empty checks run first, so no login request is sent with a blank field; text
            // made only of spaces still passes.
            if (string.IsNullOrEmpty(txtMailaddress.Text))
            {
                OpenMessageWarning("メールアドレスを入力してください", "注意");
                return;
            }
            if (string.IsNullOrEmpty(txtPassword.Text))
            {
                OpenMessageWarning("パスワードを入力してください", "注意");
                return;
            }

            UserInfo userInfo;
            // The first RequestLogin result decides whether to ask; when it is true the &&
            // short-circuits and no dialog appears, and when it is false any answer other than Yes
            // returns before the second call.
            try
            {
                // 別のPCで利用中のアカウントは、このPCで利用するか確認する
                if (!LoginUtil.RequestLogin(txtMailaddress.Text, txtPassword.Text)
                    && ShowMessage("このアカウントは別のPCで利用されています。\nこのPCで利用しますか？", "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }

                // ログイントークン・ログイン日時を保存
                LoginUtil.RequestLogin(txtMailaddress.Text, txtPassword.Text, LoginUtil.UUIDUPDATE.YES);

                // GetUserInfo takes no arguments, so this method does not choose which user it
                // returns; it runs only if both RequestLogin calls finished without throwing.
                userInfo = UserInfoUtil.GetUserInfo();
            }
            catch (Exception ex)
            {
                // An exception from either login call or from GetUserInfo is shown by its message
                // and ends the handler, leaving the form open so the user can try again.
                OpenMessageError(ex.Message, "エラー");
                return;
            }

            // This check comes after both RequestLogin calls, so those calls have already been
            // made when a deleted user is refused.
            if (userInfo.IsDeleted)
            {
                OpenMessageError("このユーザは利用できません。", "エラー");
                return;
            }

            // Each dialog is shown with this form as owner and is disposed by its using block once
            // openDialog returns; a mode outside the four cases opens nothing.
            switch (loginMode)
            {
                case LoginModeType.Install:
                    // Install and InputUserInfo receive the fetched userInfo, while UseCondition
                    // and Uninstall are built without it.
                    using (var inputSerialKeyForm = new InputSerialKeyForm(userInfo))
                    {
                        openDialog(inputSerialKeyForm, this);
                    }
                    break;
                case LoginModeType.UseCondition:
                    using (var useConditionForm = new UseConditionForm())
                    {
                        openDialog(useConditionForm, this);
                    }
                    break;
                case LoginModeType.InputUserInfo:
                    using (var inputUserInfoForm = new InputUserInfoForm(userInfo))
                    {
                        openDialog(inputUserInfoForm, this);
                    }
                    break;
                case LoginModeType.Uninstall:
                    using (var uninstallFontForm = new UninstallFontForm())
                    {
                        openDialog(uninstallFontForm, this);
                    }
                    break;
            }
        }

        /// <summary>
        /// パスワード再発行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void linkReissuePassword_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (var reissurePasswordForm = new ReissurePasswordForm())
            {
                openDialog(reissurePasswordForm, this);
            }
        }

        /// <summary>
        /// 新規ユーザー登録
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void linkNewUser_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // A new UserInfo with IsFirstLogin set to true lets InputUserInfoForm act as
            // registration, unlike the InputUserInfo mode, which passes the logged-in userInfo.
            using (var inputUserInfoForm = new InputUserInfoForm(new UserInfo() { IsFirstLogin = true }))
            {
                openDialog(inputUserInfoForm, this);
            }
        }

        /// <summary>
        /// 戻るボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, EventArgs e)
        {
            // Setting isFormBack before Close makes LoginForm_FormClosing skip FormCloseCheck.
            isFormBack = true;
            Close();
        }

        private void LoginForm_FormClosing(object sender, FormClosingEventArgs e)
        {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtMailaddress = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.linkReissuePassword = new System.Windows.Forms.LinkLabel();
            this.linkNewUser = new System.Windows.Forms.LinkLabel();
            this.btnLogin = new System.Windows.Forms.Button();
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
            this.label1.Text = "ログイン";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.label2.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.label2.Location = new System.Drawing.Point(50, 133);
            this.label2.Name = "label2";
            this.label2.TabIndex = 1;
            this.label2.Text = "メールアドレス";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.label3.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.label3.Location = new System.Drawing.Point(50, 183);
            this.label3.Name = "label3";
            this.label3.TabIndex = 3;
            this.label3.Text = "パスワード";
            // 
            // txtMailaddress
            // 
            this.txtMailaddress.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.txtMailaddress.Location = new System.Drawing.Point(210, 128);
            this.txtMailaddress.Name = "txtMailaddress";
            this.txtMailaddress.Size = new System.Drawing.Size(540, 31);
            this.txtMailaddress.TabIndex = 2;
            // 
            // txtPassword
            // 
            this.txtPassword.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.txtPassword.Location = new System.Drawing.Point(210, 178);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '●';
            this.txtPassword.Size = new System.Drawing.Size(540, 31);
            this.txtPassword.TabIndex = 4;
            // 
            // linkReissuePassword
            // 
            this.linkReissuePassword.AutoSize = true;
            this.linkReissuePassword.BackColor = System.Drawing.Color.Transparent;
            this.linkReissuePassword.Font = new System.Drawing.Font("メイリオ", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.linkReissuePassword.LinkColor = System.Drawing.Color.LightSkyBlue;
            this.linkReissuePassword.Location = new System.Drawing.Point(210, 225);
            this.linkReissuePassword.Name = "linkReissuePassword";
            this.linkReissuePassword.TabIndex = 5;
            this.linkReissuePassword.TabStop = true;
            this.linkReissuePassword.Text = "パスワードを忘れた方はこちら";
            this.linkReissuePassword.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkReissuePassword_LinkClicked);
            // 
            // linkNewUser
            // 
            this.linkNewUser.AutoSize = true;
            this.linkNewUser.BackColor = System.Drawing.Color.Transparent;
            this.linkNewUser.Font = new System.Drawing.Font("メイリオ", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.linkNewUser.LinkColor = System.Drawing.Color.LightSkyBlue;
            this.linkNewUser.Location = new System.Drawing.Point(210, 255);
            this.linkNewUser.Name = "linkNewUser";
            this.linkNewUser.TabIndex = 6;
            this.linkNewUser.TabStop = true;
            this.linkNewUser.Text = "新規ユーザー登録はこちら";
            this.linkNewUser.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkNewUser_LinkClicked);
            // 
            // btnLogin
            // 
            this.btnLogin.BackColor = System.Drawing.Color.Transparent;
            this.btnLogin.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnLogin.BackgroundImage")));
            this.btnLogin.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnLogin.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnLogin.FlatAppearance.BorderSize = 0;
            this.btnLogin.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btnLogin.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btnLogin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnLogin.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnLogin.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.btnLogin.Location = new System.Drawing.Point(630, 330);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(120, 40);
            this.btnLogin.TabIndex = 7;
            this.btnLogin.Text = "ログイン";
            this.btnLogin.UseVisualStyleBackColor = false;
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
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
            this.btnBack.Location = new System.Drawing.Point(50, 330);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(120, 40);
            this.btnBack.TabIndex = 8;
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
            this.pictureBox1.TabIndex = 9;
            this.pictureBox1.TabStop = false;
            // 
            // LoginForm
            // 
            this.AcceptButton = this.btnLogin;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = global::BribeBex.Properties.Resources.background;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(800, 400);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.linkNewUser);
            this.Controls.Add(this.linkReissuePassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtMailaddress);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "LoginForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LoginForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
