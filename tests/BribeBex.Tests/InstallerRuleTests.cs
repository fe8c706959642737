/*
 * Checks the installer's rules and error paths one screen or call at a time. Each test opens a
 * single form, such as SelectFontForm or InstallingForm, through Ui.Run, or calls FontUtil
 * directly, against a FontServer seeded for that test after Reset rewrites config.xml. Results are
 * read back from message texts, installed files, config.xml and the server's request log.
 */
using NordeRex;
using NordeRex.Model;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using static BribeBex.Tests.TestEnv;
using static BribeBex.Tests.Ui;

namespace BribeBex.Tests
{
    /// <summary>Rules and error paths the installer's jobs rest on.</summary>
    public class InstallerRuleTests
    {
        /// <summary>
        /// Ticks the first top-level node of tvFontType and confirms; the tests expect this to
        /// choose every font beneath it.
        /// </summary>
        static void ChooseAll(Form f)
        {
            Find<TreeView>(f, "tvFontType").Nodes[0].Checked = true;
            Click(f, "btnConfirm");
        }

        [Fact]
        public void SelectFont_OverFontLimit_Warns()
        {
            Reset(Local("t1"));
            // Two fonts are offered against a limit of 1, so choosing both exceeds it.
            using (new FontServer(Product("t1", Future, "1", Font("Sans", "0", "DejaVuSans.ttf"), Font("Serif", "0", "DejaVuSerif.ttf"))))
            {
                var ui = Run(() => new SelectFontForm(FontUtil.GetProductLisence("t1")), ("SelectFontForm", ChooseAll), ("SelectFontForm", Exit));

                Assert.StartsWith("選択できる書式数を超えています。", Assert.Single(ui.Messages));
                // The server still counts 0 fonts used, so nothing was sent.
                Assert.Equal("0", FontUtil.GetProductLisence("t1").FontsUsed);
            }
        }

        [Fact]
        public void Install_SkipsFontAlreadyInstalled()
        {
            Reset(Local("t1", LocalFont("Sans", "DejaVuSans.ttf")));
            // Sans is already installed before InstallingForm runs.
            Install("Sans", "DejaVuSans.ttf");
            using (var server = new FontServer(Product("t1", Future, "-999", Font("Sans", "1", "DejaVuSans.ttf"), Font("Serif", "0", "DejaVuSerif.ttf"))))
            {
                // InstallingForm starts with the product's licence, and only the result screen
                // needs a step.
                Run(() => new InstallingForm(FontUtil.GetProductLisence("t1")), ("InstalledForm", f => Click(f, "btnOk")));

                // Exactly one log line reads "GET /fontfile -> 1", so the file already installed
                // is not fetched again.
                Assert.Equal(1, server.Count("GET /fontfile -> 1"));
                Assert.True(Installed("DejaVuSerif.ttf"));
                // config.xml lists both fonts afterwards, in server order.
                Assert.Equal(new[] { "Sans", "Serif" }, Array.ConvertAll(Config.productInfos[0].fontInfos, f => f.fontName));
            }
        }

        [Fact]
        public void Install_ArchiveOfSeveralFiles_RegistersEachFile()
        {
            Reset(Local("t1"));
            // Family() returns a folder of two files, which the server sends as one archive.
            using (new FontServer(Product("t1", Future, "-999", Font("Sans", "0", Family()))))
            {
                Run(() => new InstallingForm(FontUtil.GetProductLisence("t1")), ("InstalledForm", f => Click(f, "btnOk")));

                Assert.True(Installed("DejaVuSans.ttf") && Installed("DejaVuSans-Bold.ttf"));
                // Each file of the archive gets its own registry entry, with indices 0 and 1.
                Assert.Contains("SansTrueType0", RegistryFile);
                Assert.Contains("SansTrueType1", RegistryFile);
            }
        }

        [Fact]
        public void Install_UndecryptableFont_ShowsErrorNotSuccess()
        {
            Reset(Local("t1"));
            using (new FontServer(Product("t1", Future, "-999", Font("Sans", "0", "DejaVuSans.ttf"))))
            {
                var license = FontUtil.GetProductLisence("t1");
                string password = Setting.PASSWORD;
                // The server has already started with the real password, so changing the
                // process-wide value only on the client makes decryption fail.
                Setting.PASSWORD = "other-password";
                try
                {
                    // No steps are given; Ui answers the error box and records its text.
                    var ui = Run(() => new InstallingForm(license));

                    Assert.Equal("フォントファイルの復号に失敗しました", Assert.Single(ui.Messages));
                    Assert.False(Installed("DejaVuSans.ttf"));
                }
                finally
                {
                    // Restored so later tests decrypt with the password the server uses.
                    Setting.PASSWORD = password;
                }
            }
        }

        [Fact]
        public void SelectFont_ServerUpOnlyAtRetry_Succeeds()
        {
            Reset(Local("t1"));
            FontServer server = null;
            // The server starts only after one second, so the test passes only if SelectFont keeps
            // trying past its first failed request.
            var start = Task.Run(() => { Thread.Sleep(1000); server = new FontServer(Product("t1", Future, "-999")); });
            try
            {
                FontUtil.SelectFont(new ProductInfo { SerialToken = "t1", FontInfos = new ProductInfo.FontInfo[0] });
            }
            finally
            {
                // Waiting for the start task keeps server assigned before Dispose, whatever
                // SelectFont did.
                start.Wait();
                server.Dispose();
            }
        }

        [Fact]
        public void Install_Error_ReturnsToSelectFontForm()
        {
            Reset(Local("t1"));
            // The expiry is yesterday, so the install is refused.
            using (new FontServer(Product("t1", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), "-999", Font("Sans", "0", "DejaVuSans.ttf"))))
            {
                // After the error the flow returns to SelectFontForm, which the last step exits.
                var ui = Run(() => new SelectFontForm(FontUtil.GetProductLisence("t1")),
                    ("SelectFontForm", ChooseAll),
                    ("SelectFontConfirmForm", f => Click(f, "btnInstall")),
                    ("SelectFontForm", Exit));

                Assert.Equal("製品の有効期限が切れています。", Assert.Single(ui.Messages));
                Assert.False(Installed("DejaVuSans.ttf"));
                // No font was recorded for the product.
                Assert.Empty(Config.productInfos[0].fontInfos);
            }
        }

        [Fact]
        public void UserInfo_EmptyMailOrPassword_Warned()
        {
            // A first-login form: saving with nothing typed, then with only a mail, each shows one
            // warning and leaves the form open.
            var ui = Run(() => new InputUserInfoForm(new UserInfo { IsFirstLogin = true }),
                ("InputUserInfoForm", f => Click(f, "btnSave")),
                ("InputUserInfoForm", f => { Type(f, "txtIDMailAddress", "new@example.com"); Click(f, "btnSave"); }),
                ("InputUserInfoForm", Exit));

            Assert.Equal(new[] { "メールアドレスを入力してください", "パスワードを入力してください" }, ui.Messages);
        }
    }
}
