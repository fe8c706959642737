/*
 * Drives the installer's screens end to end through Ui.Run, which shows a starting form and
 * performs each (form name, action) step once that form is in front, against a FontServer process
 * seeded with products built by TestEnv. Each test first calls Reset to rebuild the app folder,
 * the registry fonts key and config.xml. It then checks the outcome through config.xml (Config),
 * the files in the install folder, the registry values file and the texts of the message boxes
 * shown. Steps run in the order listed, and each flow ends by calling Exit on its last screen so
 * the screens below close too.
 */
using NordeRex;
using NordeRex.Model;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static BribeBex.Tests.TestEnv;
using static BribeBex.Tests.Ui;

namespace BribeBex.Tests
{
    /// <summary>The installer's jobs, clicked through its own screens against the stand-in.</summary>
    public class InstallerJobTests
    {
        /// <summary>
        /// Shared LoginForm step that types only the password and presses login; Reset stores Mail
        /// as lastLoginMailAddress.
        /// </summary>
        static void Login(Form f)
        {
            Type(f, "txtPassword", Pass);
            Click(f, "btnLogin");
        }

        [Fact]
        public void Start_CreatesFoldersAndConfig()
        {
            // Deleted directly instead of through Reset so that no config.xml exists, and
            // TopForm's start-up must create the folders and a new config itself.
            if (Directory.Exists(Setting.BasePath)) Directory.Delete(Setting.BasePath, true);

            // TopForm is exited at once; only what its start-up wrote is checked.
            Run(() => new TopForm(), ("TopForm", Exit));

            Assert.All(new[] { Setting.InstallPath, Setting.tempPath, Setting.cachePath, Setting.pendingUpdatePath, Setting.logsPath }, p => Assert.True(Directory.Exists(p)));
            // The new config holds the app and secret keys TestEnv declares and an empty access
            // token, since no login has happened.
            Assert.Equal((AppKey, SecretKey, ""), (Config.appKey, Config.secretKey, Config.accessToken));
        }

        [Fact]
        public void Start_NotifiesLicenceThatExpiresSoon()
        {
            Reset(Local("t1"));
            // Expiry is today plus 5 days, in the yyyy-MM-dd form the server data uses, with a
            // font limit of 2.
            using (new FontServer(Product("t1", DateTime.Today.AddDays(5).ToString("yyyy-MM-dd"), "2")))
            {
                // The warning appears as a DesignedMessageBox, which Ui answers and records; the
                // step with a null action only waits for that box before TopForm is exited.
                var ui = Run(() => new TopForm(), ("DesignedMessageBox", null), ("TopForm", Exit));

                // Assert.Single also proves that no other message box was shown.
                Assert.StartsWith("S-t1(P-t1)の有効期限まで残り5日です。", Assert.Single(ui.Messages));
            }
        }

        [Fact]
        public void Install_SeededProduct_InstallsChosenFont()
        {
            Reset(Local("t1"));
            // config.xml knows product t1 without fonts, while the server offers two fonts, both
            // with active "0", under a limit of 2.
            using (new FontServer(Product("t1", Future, "2", Font("Sans", "0", "DejaVuSans.ttf"), Font("Serif", "0", "DejaVuSerif.ttf"))))
            {
                // Full install flow: agree to the terms, enter serial S-t1 (Local prefixes "S-"),
                // tick only the first child of the first node, confirm, and acknowledge the
                // installed screen.
                Run(() => new TopForm(),
                    ("TopForm", f => Click(f, "btnInstall")),
                    ("UseLicenseForm", f => Click(f, "btnAgree")),
                    ("InputSerialKeyForm", f => { Type(f, "txtSerialNo", "S-t1"); Click(f, "btnInstall"); }),
                    ("SelectFontForm", f => { Find<TreeView>(f, "tvFontType").Nodes[0].Nodes[0].Checked = true; Click(f, "btnConfirm"); }),
                    ("SelectFontConfirmForm", f => Click(f, "btnInstall")),
                    ("InstalledForm", f => Click(f, "btnOk")),
                    ("TopForm", Exit));

                // Only the ticked Sans file reaches the install folder, and Serif is left out.
                Assert.True(Installed("DejaVuSans.ttf"));
                Assert.False(Installed("DejaVuSerif.ttf"));
                // Mono's registry values file must hold the entry for Sans's first file, index 0.
                Assert.Contains("SansTrueType0", RegistryFile);
                // config.xml now records exactly one product with exactly one font.
                var font = Assert.Single(Assert.Single(Config.productInfos).fontInfos);
                Assert.Equal(("Sans", "DejaVuSans.ttf"), (font.fontName, font.fontFileName));
                // The server now reports Sans active and Serif inactive, in the order the fonts
                // were seeded.
                Assert.Equal(new[] { "1", "0" }, FontUtil.GetProductLisence("t1").FontInfos.Select(f => f.Active));
            }
        }

        [Fact]
        public void Activation_Refused_ShowsMessageAndStoresNothing()
        {
            // No local products and a server with none, so the serial NEW-0001 is refused with the
            // server's message.
            Reset();
            using (new FontServer())
            {
                // InputSerialKeyForm is shown on its own; after the refusal it stays in front, so
                // the second step can exit it.
                var ui = Run(() => new InputSerialKeyForm(new UserInfo()),
                    ("InputSerialKeyForm", f => { Type(f, "txtSerialNo", "NEW-0001"); Click(f, "btnInstall"); }),
                    ("InputSerialKeyForm", Exit));

                Assert.Equal("このシリアル番号はライセンス認証できません。このサーバーはライセンス認証を受け付けていません。", Assert.Single(ui.Messages));
                // The refused serial leaves productInfos empty.
                Assert.Empty(Config.productInfos);
            }
        }

        [Fact]
        public void Login_StoresTokensAndTime_EmptyPasswordWarned()
        {
            var config = Reset();
            // Tokens and last login are blanked and saved, so the flow through TopForm must ask
            // for a login instead of reusing a session.
            config.accessToken = config.loginToken = config.lastLogin = "";
            new FontInstallerSetting.SettingAction().save(config);
            using (new FontServer())
            {
                var ui = Run(() => new TopForm(),
                    ("TopForm", f => Click(f, "btnInstall")),
                    ("UseLicenseForm", f => Click(f, "btnAgree")),
                    ("LoginForm", f => Click(f, "btnLogin")),
                    ("LoginForm", Login),
                    ("InputSerialKeyForm", Exit));

                Assert.Equal("パスワードを入力してください", Assert.Single(ui.Messages));
                // Token and LoginToken are the values the server's user record was seeded with.
                Assert.Equal((Token, LoginToken), (Config.accessToken, Config.loginToken));
                // lastLogin must have been written within the last minute; DateTime.Parse reads
                // the stored text.
                Assert.InRange(DateTime.Parse(Config.lastLogin), DateTime.Now.AddMinutes(-1), DateTime.Now);
            }
        }

        [Fact]
        public void ReissuePassword_UnknownMailShowsError_RegisteredMailShowsNotice()
        {
            Reset();
            using (new FontServer())
            {
                // LoginForm is opened in Install mode, and the reissue link's handler is invoked
                // through Call.
                var ui = Run(() => new LoginForm(LoginForm.LoginModeType.Install),
                    ("LoginForm", f => Call(f, "linkReissuePassword_LinkClicked")),
                    ("ReissurePasswordForm", f => { Type(f, "txtIDMailaddress", "none@example.com"); Click(f, "btnSendMail"); }),
                    ("ReissurePasswordForm", f => { Type(f, "txtIDMailaddress", Mail); Click(f, "btnSendMail"); }),
                    ("LoginForm", Exit));

                // Both messages in order; the second keeps its leading and trailing newlines.
                Assert.Equal(new[] { "入力されたメールアドレスは存在しません", "\nパスワード変更メールを送信しました。\nメールアドレスに登録がない場合はメールが届きません。\n" }, ui.Messages);
            }
        }

        [Fact]
        public void UsageStatus_ListsProductsOfConfig()
        {
            Reset(Local("t1", LocalFont("Sans", "DejaVuSans.ttf")));
            // config.xml holds t1 with Sans, and the server reports Sans active against a limit of
            // 2.
            using (new FontServer(Product("t1", Future, "2", Font("Sans", "1", "DejaVuSans.ttf"), Font("Serif", "0", "DejaVuSerif.ttf"))))
            {
                string[] row = null;
                Run(() => new TopForm(),
                    ("TopForm", f => Click(f, "btnUseCondition")),
                    ("UseConditionForm", f => row = Find<ListView>(f, "lvProducts").Items.Cast<ListViewItem>().Single().SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()),
                    ("UseConditionForm", Exit));

                // Row columns: the product name from the server (P-t1), the serial, the expiry,
                // and used / limit, here 1 active font of 2.
                Assert.Equal(new[] { "P-t1", "S-t1", Future, "1 / 2" }, row);
            }
        }

        [Fact]
        public void Uninstall_RemovesFontButKeepsOneAnotherProductHolds()
        {
            // Both products hold Sans, and only t1 holds Serif.
            Reset(Local("t1", LocalFont("Sans", "DejaVuSans.ttf"), LocalFont("Serif", "DejaVuSerif.ttf")), Local("t2", LocalFont("Sans", "DejaVuSans.ttf")));
            // Fonts are installed through the program's own registration routine, so the uninstall
            // finds real files and registry entries.
            Install("Sans", "DejaVuSans.ttf");
            Install("Serif", "DejaVuSerif.ttf");
            using (new FontServer(Product("t1", Future, "-999", Font("Sans", "1", "DejaVuSans.ttf"), Font("Serif", "1", "DejaVuSerif.ttf")),
                                  Product("t2", Future, "-999", Font("Sans", "1", "DejaVuSans.ttf"))))
            {
                Run(() => new TopForm(),
                    ("TopForm", f => Click(f, "btnUnInstall")),
                    ("LoginForm", Login),
                    ("UninstallFontForm", f => { Find<TreeView>(f, "tvFont").Nodes[0].Checked = true; Click(f, "btnUninstall"); }),
                    ("UninstalledForm", f => Click(f, "btnOk")),
                    ("TopForm", Exit));

                Assert.False(Installed("DejaVuSerif.ttf"));
                // Sans stays installed because t2 still holds it as active.
                Assert.True(Installed("DejaVuSans.ttf"));
                Assert.DoesNotContain("SerifTrueType0", RegistryFile);
                Assert.Contains("SansTrueType0", RegistryFile);
                // Serif, index 1 of t1, is reported inactive on the server after the uninstall.
                Assert.Equal("0", FontUtil.GetProductLisence("t1").FontInfos[1].Active);
                Assert.Equal("1", FontUtil.GetProductLisence("t2").FontInfos[0].Active);
            }
        }

        [Fact]
        public void UserInfoUpdate_ChangesProfileOnServer()
        {
            Reset(Local("t1", LocalFont("Sans", "DejaVuSans.ttf")));
            using (new FontServer(Product("t1", Future, "2", Font("Sans", "1", "DejaVuSans.ttf"))))
            {
                string shown = null;
                var ui = Run(() => new TopForm(),
                    ("TopForm", f => Click(f, "btnChangeRegistedInfo")),
                    ("LoginForm", Login),
                    ("InputUserInfoForm", f => { shown = Find<TextBox>(f, "txtCompanyName").Text; Type(f, "txtCompanyName", "新社名"); Click(f, "btnSave"); }),
                    ("TopForm", Exit));

                Assert.Equal("旧社名", shown);
                Assert.Equal("登録情報を変更しました。", Assert.Single(ui.Messages));
                // UserInfoUtil reads the profile back, showing that the change reached the server.
                Assert.Equal("新社名", UserInfoUtil.GetUserInfo().CompanyName);
            }
        }

        [Fact]
        public void Registration_StoresNewTokens()
        {
            Reset();
            using (new FontServer())
            {
                var ui = Run(() => new LoginForm(LoginForm.LoginModeType.Install),
                    ("LoginForm", f => Call(f, "linkNewUser_LinkClicked")),
                    ("InputUserInfoForm", f => { Type(f, "txtIDMailAddress", "new@example.com"); Type(f, "txtPassword", "newpass"); Click(f, "btnSave"); }),
                    ("LoginForm", Exit));

                Assert.Equal("ユーザー登録が完了しました。", Assert.Single(ui.Messages));
                Assert.Equal("new@example.com", Config.lastLoginMailAddress);
                // Tokens issued for a new user must be 32 lowercase hexadecimal characters.
                Assert.Matches("^[0-9a-f]{32}$", Config.accessToken);
                Assert.Matches("^[0-9a-f]{32}$", Config.loginToken);
            }
        }
    }
}
