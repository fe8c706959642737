/*
 * Takes an email address and asks LoginUtil to send a password-change mail for it. A successful
 * request shows a notice and closes the form. The send path and the back button both set
 * isFormBack before calling Close, so the FormClosing handler skips FormCloseCheck on those
 * routes. Closing the form any other way leaves the flag unset, so that check runs.
 */
using NordeRex;
using System;
using System.Windows.Forms;

namespace BribeBex
{
    public partial class ReissurePasswordForm : BaseForm
    {
        public ReissurePasswordForm()
        {
            InitializeComponent();

            this.Text = APP_NAME;
            this.BackColor = FORM_BACK_COLOR;
        }

        private void ReissurePasswordForm_Load(object? sender, EventArgs e)
        {
        }

        private void btnSendMail_Click(object sender, EventArgs e)
        {
            // Only null or empty text stops here before any request is made. Whitespace-only input
            // passes this check and is sent as typed.
            if (string.IsNullOrEmpty(txtIDMailaddress.Text))
            {
                OpenMessageWarning("メールアドレスを入力してください", "注意");
                return;
            }

            // パスワード再発行要求
            try
            {
                LoginUtil.RequestRepassword(txtIDMailaddress.Text);
            }
            catch (BadResponseException)
            {
                // A BadResponseException is shown as an unknown address, and any other exception
                // shows its own message. In both cases the method returns and the form stays open.
                OpenMessageError("入力されたメールアドレスは存在しません", "エラー");
                return;
            }
            catch (Exception ex)
            {
                OpenMessageError(ex.Message, "エラー");
                return;
            }

            string msgstr
                = "\nパスワード変更メールを送信しました。\n"
                + "メールアドレスに登録がない場合はメールが届きません。\n";

            openMessageOk(msgstr, "通知");
            //戻る
            isFormBack = true;
            // Close raises FormClosing, which reads the flag set just above. The flag must be set
            // first, or FormCloseCheck would run.
            Close();
        }

        /// <summary>
        /// 認証画面に戻る
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, EventArgs e)
        {
            //戻る
            isFormBack = true;
            Close();
        }
        /// <summary>
        /// 画面クローズイベント（認証確認用）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReissurePasswordForm_FormClosing(object? sender, FormClosingEventArgs e)
        {
            // The flag is false unless one of the two buttons closed the form.
            if (!isFormBack)
            {
                FormCloseCheck(sender, e);
            }
        }
    }
}
