/*
 * Screen for registering a new user or editing the current user's details, chosen by
 * UserInfo.IsFirstLogin. Load sets the heading and password note and, for an existing user, fills
 * the fields from the UserInfo it was given. Save checks the required fields, copies every field
 * back into that same object, and calls RegistUserinfo or UpdateUserinfo. After registration the
 * screen just closes. After an update it sets returnValueFormName to "TopForm" along with
 * returnValue, so openDialog closes every screen in between up to the one named TopForm.
 */
using NordeRex;
using NordeRex.Model;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BribeBex
{
	/// <summary>
	/// 登録情報変更画面（UserInfoUtil.GetUserInfo() の内容を表示する。IsFirstLogin が true なら新規ユーザー登録）
	/// </summary>
	public class InputUserInfoForm : BaseForm
	{
		/// <summary>
		/// The caller's object is updated in place. The fields are copied into it before the server
		/// call, so it holds the edits even if that call throws.
		/// </summary>
		private UserInfo userInfo;

		private IContainer components = null;

		private Label label2;

		private TextBox txtCompanyName;

		private TextBox txtCompanyNameYomi;

		private TextBox txtDepartmentName;

		private TextBox txtUserName;

		private TextBox txtUserNameYomi;

		private TextBox txtTelCode;

		private TextBox txtPostalCode;

		private TextBox txtAddress;

		private TextBox txtIDMailAddress;

		private TextBox txtPassword;

		private Label lblPasswordNote;

		private Button btnSave;

		private Button btnBack;

		private PictureBox pictureBox1;

		public InputUserInfoForm(UserInfo userInfo)
		{
			InitializeComponent();
			Text = APP_NAME;
			BackColor = FORM_BACK_COLOR;
			this.userInfo = userInfo;
		}

		private void InputUserInfoForm_Load(object sender, EventArgs e)
		{
			// For a new user the input fields are left blank.
			if (userInfo.IsFirstLogin)
			{
				label2.Text = "新規ユーザー登録";
				lblPasswordNote.Text = "※メールアドレスとパスワードは必須です。";
				return;
			}
			// The password box is never filled in. On update, Password takes whatever the box
			// holds, which is empty if untouched.
			label2.Text = "登録情報変更";
			lblPasswordNote.Text = "※パスワードは変更する場合のみ入力してください。";
			txtCompanyName.Text = userInfo.CompanyName;
			txtCompanyNameYomi.Text = userInfo.CompanyNameYomi;
			txtDepartmentName.Text = userInfo.DepartmentName;
			txtUserName.Text = userInfo.UserName;
			txtUserNameYomi.Text = userInfo.UserNameYomi;
			txtTelCode.Text = userInfo.TelCode;
			txtPostalCode.Text = userInfo.PostalCode;
			txtAddress.Text = userInfo.Address;
			txtIDMailAddress.Text = userInfo.IDMailAddress;
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			// The email is required in both modes. The check only tests for emptiness, so text
			// made only of spaces passes.
			if (string.IsNullOrEmpty(txtIDMailAddress.Text))
			{
				OpenMessageWarning("メールアドレスを入力してください", "注意");
				return;
			}
			// A password is required only when registering.
			if (userInfo.IsFirstLogin && string.IsNullOrEmpty(txtPassword.Text))
			{
				OpenMessageWarning("パスワードを入力してください", "注意");
				return;
			}
			userInfo.CompanyName = txtCompanyName.Text;
			userInfo.CompanyNameYomi = txtCompanyNameYomi.Text;
			userInfo.DepartmentName = txtDepartmentName.Text;
			userInfo.UserName = txtUserName.Text;
			userInfo.UserNameYomi = txtUserNameYomi.Text;
			userInfo.TelCode = txtTelCode.Text;
			userInfo.PostalCode = txtPostalCode.Text;
			userInfo.Address = txtAddress.Text;
			userInfo.IDMailAddress = txtIDMailAddress.Text;
			userInfo.Password = txtPassword.Text;
			try
			{
				if (userInfo.IsFirstLogin)
				{
					UserInfoUtil.RegistUserinfo(userInfo);
				}
				else
				{
					UserInfoUtil.UpdateUserinfo(userInfo);
				}
			}
			catch (Exception ex)
			{
				// On failure the screen stays open with the typed values.
				OpenMessageError(ex.Message, "エラー");
				return;
			}
			if (userInfo.IsFirstLogin)
			{
				// 登録後は認証画面に戻る
				openMessageOk("ユーザー登録が完了しました。", "通知");
				// Closing with isFormBack but without returnValue goes back only to the direct
				// caller.
				isFormBack = true;
				Close();
				return;
			}
			openMessageOk("登録情報を変更しました。", "通知");
			// 変更後はトップ画面まで戻る
			returnValueFormName = "TopForm";
			returnValue = true;
			isFormBack = true;
			Close();
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			isFormBack = true;
			Close();
		}

		private void InputUserInfoForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (!isFormBack)
			{
				// A close from the title bar gets the shared exit prompt; button closes skip it.
				FormCloseCheck(sender, e);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// 項目名のラベルと入力欄を1行追加する
		/// </summary>
		private void AddRow(string caption, TextBox textBox, int row)
		{
			Label label = new System.Windows.Forms.Label();
			label.AutoSize = true;
			label.BackColor = System.Drawing.Color.Transparent;
			label.Font = new System.Drawing.Font("メイリオ", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			label.ForeColor = System.Drawing.SystemColors.HighlightText;
			// Rows are 38 px apart starting at y 110, and each caption sits 3 px below its box.
			// Row 9 (password) is at y 452 and ends at 482, above the note at 495.
			label.Location = new System.Drawing.Point(50, 113 + row * 38);
			label.Text = caption;
			textBox.Font = new System.Drawing.Font("メイリオ", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			textBox.Location = new System.Drawing.Point(250, 110 + row * 38);
			textBox.Size = new System.Drawing.Size(500, 30);
			// The tab index is row + 1, giving 1–10 for the fields, followed by Save at 11 and
			// Back at 12.
			textBox.TabIndex = row + 1;
			// Caption labels are added unnamed and are not kept in any field.
			base.Controls.Add(label);
			base.Controls.Add(textBox);
		}

		private void InitializeComponent()
		{
			this.label2 = new System.Windows.Forms.Label();
			this.txtCompanyName = new System.Windows.Forms.TextBox();
			this.txtCompanyNameYomi = new System.Windows.Forms.TextBox();
			this.txtDepartmentName = new System.Windows.Forms.TextBox();
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.txtUserNameYomi = new System.Windows.Forms.TextBox();
			this.txtTelCode = new System.Windows.Forms.TextBox();
			this.txtPostalCode = new System.Windows.Forms.TextBox();
			this.txtAddress = new System.Windows.Forms.TextBox();
			this.txtIDMailAddress = new System.Windows.Forms.TextBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblPasswordNote = new System.Windows.Forms.Label();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnBack = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			base.SuspendLayout();
			this.label2.AutoSize = true;
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Font = new System.Drawing.Font("メイリオ", 14f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 128);
			this.label2.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label2.Location = new System.Drawing.Point(50, 65);
			this.label2.Name = "label2";
			this.label2.Text = "登録情報変更";
			AddRow("会社名", this.txtCompanyName, 0);
			AddRow("会社名（フリガナ）", this.txtCompanyNameYomi, 1);
			AddRow("部署名", this.txtDepartmentName, 2);
			AddRow("氏名", this.txtUserName, 3);
			AddRow("氏名（フリガナ）", this.txtUserNameYomi, 4);
			AddRow("電話番号", this.txtTelCode, 5);
			AddRow("郵便番号", this.txtPostalCode, 6);
			AddRow("住所", this.txtAddress, 7);
			AddRow("メールアドレス", this.txtIDMailAddress, 8);
			AddRow("パスワード", this.txtPassword, 9);
			this.txtPassword.PasswordChar = '*';
			this.lblPasswordNote.AutoSize = true;
			this.lblPasswordNote.BackColor = System.Drawing.Color.Transparent;
			this.lblPasswordNote.Font = new System.Drawing.Font("メイリオ", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.lblPasswordNote.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.lblPasswordNote.Location = new System.Drawing.Point(250, 495);
			this.lblPasswordNote.Name = "lblPasswordNote";
			this.btnSave.BackColor = System.Drawing.Color.Transparent;
			this.btnSave.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnSave.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
			this.btnSave.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
			this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnSave.Font = new System.Drawing.Font("メイリオ", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.btnSave.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.btnSave.Location = new System.Drawing.Point(630, 530);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(120, 40);
			this.btnSave.TabIndex = 11;
			this.btnSave.Text = "登　録";
			this.btnSave.UseVisualStyleBackColor = false;
			this.btnSave.Click += new System.EventHandler(btnSave_Click);
			this.btnBack.BackColor = System.Drawing.Color.Transparent;
			this.btnBack.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnBack.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
			this.btnBack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
			this.btnBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnBack.Font = new System.Drawing.Font("メイリオ", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.btnBack.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.btnBack.Location = new System.Drawing.Point(50, 530);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new System.Drawing.Size(120, 40);
			this.btnBack.TabIndex = 12;
			this.btnBack.Text = "戻　る";
			this.btnBack.UseVisualStyleBackColor = false;
			this.btnBack.Click += new System.EventHandler(btnBack_Click);
			this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox1.BackgroundImage = BribeBex.Properties.Resources.logo;
			this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pictureBox1.Location = new System.Drawing.Point(40, 25);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(135, 30);
			this.pictureBox1.TabIndex = 13;
			this.pictureBox1.TabStop = false;
			base.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackgroundImage = BribeBex.Properties.Resources.background;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			base.ClientSize = new System.Drawing.Size(800, 600);
			base.Controls.Add(this.pictureBox1);
			base.Controls.Add(this.lblPasswordNote);
			base.Controls.Add(this.btnSave);
			base.Controls.Add(this.btnBack);
			base.Controls.Add(this.label2);
			this.DoubleBuffered = true;
			this.ForeColor = System.Drawing.SystemColors.HighlightText;
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			base.MaximizeBox = false;
			base.Name = "InputUserInfoForm";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(InputUserInfoForm_FormClosing);
			base.Load += new System.EventHandler(InputUserInfoForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
