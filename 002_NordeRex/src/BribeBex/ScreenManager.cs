/*
 * Decides which dialog to show when a login is needed, and computes a DPI scale factor once for
 * the process. OpenLogin parses the stored lastLogin time and can skip the login form. This
 * happens when that time is under an hour old and the mode is neither InputUserInfo nor Uninstall.
 * In that case it loads the user info and opens the serial-key or use-condition dialog directly.
 * Otherwise it shows LoginForm modally from srcWindow.
 */
using NordeRex;
using System;
using System.Windows.Forms;

namespace BribeBex
{
    public static class ScreenManager
    {
        /// <summary>
        /// Compared with elapsed seconds. A login recorded 1,800 seconds ago (30 minutes) is
        /// reused, and one 3,600 or more seconds ago is not.
        /// </summary>
        private const int LOGIN_CACHE_TERM = 3600; // 1時間

        public static void OpenLogin(LoginForm.LoginModeType loginMode, BaseForm srcWindow)
        {
            var userAction = new FontInstallerSetting.SettingAction();

            // An absent or unparsable lastLogin makes TryParse return false, so control falls
            // through to the login form.
            if (DateTime.TryParse(userAction.Read().lastLogin, out DateTime lastLoginDate))
            {
                //ログ認証が有効期限内で、かつ認証画面以外
                if ((DateTime.Now - lastLoginDate).TotalSeconds < LOGIN_CACHE_TERM && LoginForm.LoginModeType.InputUserInfo != loginMode
                    && LoginForm.LoginModeType.Uninstall != loginMode)
                {
                    var entity = UserInfoUtil.GetUserInfo();

                    // A deleted user gets only an error box and no further form, not even the
                    // login form.
                    if (entity.IsDeleted) {
                        new DesignedMessageBox("このユーザは利用できません。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error).ShowDialog();
                        return;
                    }

                    switch (loginMode)
                    {
                        case LoginForm.LoginModeType.Install:
                            using (var inputSerialKeyForm = new InputSerialKeyForm(entity))
                            {
                                srcWindow.openDialog(inputSerialKeyForm, srcWindow);
                            }
                            break;
                        case LoginForm.LoginModeType.UseCondition:
                            using (UseConditionForm useConditionForm = new UseConditionForm())
                            {
                                srcWindow.openDialog(useConditionForm, srcWindow);
                            }
                            break;
                    }
                    // Any mode other than Install and UseCondition reaches this return with no
                    // form opened.
                    return;
                }
            }

            // Reached when the cached login is missing or expired, or when the mode is
            // InputUserInfo or Uninstall. The using block disposes the dialog after openDialog
            // returns.
            using (var loginForm = new LoginForm(loginMode))
            {
                srcWindow.openDialog(loginForm, srcWindow);
            }
        }

        /// <summary>
        /// Computed once from a new form's horizontal DPI; 96 DPI is scale 1, so 144 DPI gives 1.5.
        /// The form and its graphics are released at once.
        /// </summary>
        internal static readonly float DpiScale;

        static ScreenManager()
        {
            using (var form = new Form())
            using (var graphics = form.CreateGraphics())
            {
                DpiScale = graphics.DpiX / 96f;
            }
        }

    }
}
