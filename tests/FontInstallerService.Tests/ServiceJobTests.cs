/*
 * Runs the font installer service's jobs end to end against a separately launched font server
 * process, the local config.xml and the registry fonts key, then checks installed files, registry
 * values and the saved config. Each test calls Reset first, so it starts from an empty app folder,
 * a cleared fonts key and a config that holds only its own products. Calls that reach the server
 * run inside a FontServer, and its product data decides what the service sees. The private timer
 * field and GetNextTimeSpan are reached by name through reflection, so renaming either breaks
 * these tests. DownloadFrom uses a one-shot HttpListener in place of the server to send hand-built
 * responses.
 */
using FontInstallerSetting;
using Microsoft.Win32;
using NordeRex;
using NordeRex.Model;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static FontInstallerService.Tests.TestEnv;
using Service = FontInstallerService.FontInstallerService;

namespace FontInstallerService.Tests
{
    /// <summary>The service's jobs as Program runs them, against the stand-in, and the rules they rest on.</summary>
    public class ServiceJobTests
    {
        /// <summary>
        /// As update times, Old is earlier than New, so a local Old against a server New counts as
        /// an update. Future and Past are expiry dates after and before today, which makes a
        /// product valid or expired.
        /// </summary>
        const string Old = "2024-01-01 00:00:00", New = "2025-06-01 00:00:00", Future = "2099-12-31", Past = "2024-01-01";

        // 1回のパス（始めの10秒待ちを含む）。パスが仕掛けた次のタイマーは Dispose で外す
        static void Pass()
        {
            using (var service = new Service()) service.ExecProcessing();
        }

        [Fact]
        public async Task StartUp_CreatesFoldersAndMovesPendingFiles()
        {
            Reset();
            // Reset has just created InstallPath empty, so this non-recursive delete succeeds.
            // StartAsync must then recreate the folder before it moves the pending font into it.
            Directory.Delete(Setting.InstallPath);
            File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSerif.ttf", Path.Combine(Setting.pendingUpdatePath, "DejaVuSerif.ttf"));

            var service = new Service();
            // No server is running, so startup alone is expected to move the pending files into
            // the install folder.
            await service.StartAsync(default);
            service.Dispose();

            Assert.True(Installed("DejaVuSerif.ttf"));
            Assert.Empty(Directory.GetFiles(Setting.pendingUpdatePath));
        }

        [Fact]
        public void Pass_UnregistersInactiveFontAndDeletedSerialAndPrunesConfig()
        {
            // The server lists t1's Sans as inactive ("0") and flags t2's serial as deleted
            // (serial_del_flag 1), while Serif stays active. Only Serif should survive in the
            // files, the registry and the config.
            Reset(Local("t1", LocalFont("Sans", "DejaVuSans.ttf", Old), LocalFont("Serif", "DejaVuSerif.ttf", Old)),
                  Local("t2", LocalFont("Mono", "DejaVuSansMono.ttf", Old)));
            Install("Sans", "DejaVuSans.ttf");
            Install("Serif", "DejaVuSerif.ttf");
            Install("Mono", "DejaVuSansMono.ttf");
            using (new FontServer(Product("t1", Future, 0, Font("Sans", "0", Old, "DejaVuSans.ttf"), Font("Serif", "1", Old, "DejaVuSerif.ttf")),
                                  Product("t2", Future, 1, Font("Mono", "1", Old, "DejaVuSansMono.ttf"))))
            {
                Pass();
            }

            Assert.False(Installed("DejaVuSans.ttf") || Installed("DejaVuSansMono.ttf"));
            Assert.Null(RegValue("SansTrueType0") ?? RegValue("MonoTrueType0"));
            Assert.True(Installed("DejaVuSerif.ttf"));
            Assert.NotNull(RegValue("SerifTrueType0"));
            // The saved config keeps one product with one font: t2 is dropped and Sans is pruned
            // from t1.
            Assert.Equal("Serif", Assert.Single(Assert.Single(new SettingAction().Read().productInfos).fontInfos).fontName);
        }

        [Fact]
        public void Pass_DownloadsRegistersAndDatesNewerFont()
        {
            // A local Old against the server's New makes Sans an update. Its two pipe-separated
            // files should end up as registry indexes 0 and 1.
            Reset(Local("t1", LocalFont("Sans", "DejaVuSans.ttf|DejaVuSans-Bold.ttf", Old)));
            using (new FontServer(Product("t1", Future, 0, Font("Sans", "1", New, "DejaVuSans.ttf", "DejaVuSans-Bold.ttf"))))
            {
                Pass();
            }

            Assert.Equal(File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf"), File.ReadAllBytes(Path.Combine(Setting.InstallPath, "DejaVuSans-Bold.ttf")));
            Assert.Equal(Path.Combine(Setting.InstallPath, "DejaVuSans.ttf"), RegValue("SansTrueType0"));
            Assert.Equal(Path.Combine(Setting.InstallPath, "DejaVuSans-Bold.ttf"), RegValue("SansTrueType1"));
            // After a successful download, the local date is raised to the server's date.
            Assert.Equal(New, new SettingAction().Read().productInfos[0].fontInfos[0].fontUpdateTime);
        }

        [Fact]
        public void Pass_FontThatFailsToDownloadKeepsOldDate_OthersStillUpdate()
        {
            // Missing.ttf is not in the DejaVu folder, so the server cannot serve Broken's file.
            // Broken's date stays Old, while Serif in the same product still moves to New.
            Reset(Local("t1", LocalFont("Broken", "Missing.ttf", Old), LocalFont("Serif", "DejaVuSerif.ttf", Old)));
            using (new FontServer(Product("t1", Future, 0, Font("Broken", "1", New, "Missing.ttf"), Font("Serif", "1", New, "DejaVuSerif.ttf"))))
            {
                Pass();
            }

            Assert.Equal(new[] { Old, New }, new SettingAction().Read().productInfos[0].fontInfos.Select(f => f.fontUpdateTime));
            Assert.True(Installed("DejaVuSerif.ttf"));
        }

        [Fact]
        public void Pass_StepFailsWithServerDown_NextPassStillScheduled()
        {
            // No FontServer is started, so every server request in this pass fails.
            Reset(Local("t1", LocalFont("Sans", "DejaVuSans.ttf", Old)));
            using (var service = new Service())
            {
                service.ExecProcessing();
                // The private timer field is set, which shows the pass scheduled its next run
                // despite the failures.
                Assert.NotNull(typeof(Service).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service));
            }
        }

        [Fact]
        public void Pass_RemovesExpiredFontsAndClearsSelection()
        {
            Reset(Local("t1", LocalFont("Sans", "DejaVuSans.ttf", Old)));
            Install("Sans", "DejaVuSans.ttf");
            // Expiry Past makes t1 expired. The licence query needs the server, so it runs inside
            // the using, and FontsUsed "0" shows the pass cleared the selection on the server.
            using (new FontServer(Product("t1", Past, 0, Font("Sans", "1", Old, "DejaVuSans.ttf"))))
            {
                Pass();
                Assert.Equal("0", FontUtil.GetProductLisence("t1").FontsUsed);
            }

            Assert.False(Installed("DejaVuSans.ttf"));
            Assert.Null(RegValue("SansTrueType0"));
        }

        [Fact]
        public void Uninstall_RemovesFontsClearsSelectionAndFolders()
        {
            Reset(Local("t1", LocalFont("Sans", "DejaVuSans.ttf", Old)));
            Install("Sans", "DejaVuSans.ttf");
            using (new FontServer(Product("t1", Future, 0, Font("Sans", "1", Old, "DejaVuSans.ttf"))))
            {
                // Uninstall runs while the server is up: it unregisters the font and removes the
                // whole app folder.
                new FontInstallerUnInstall().unInstall();
                Assert.Null(RegValue("SansTrueType0"));
                Assert.False(Directory.Exists(Setting.BasePath));

                Reset(); // the licence request reads its tokens from the config.xml that uninstall deleted
                Assert.Equal("0", FontUtil.GetProductLisence("t1").FontsUsed);
            }
        }

        [Fact]
        public void Uninstall_WithoutConfig_RemovesInstallFolderFontsOnly()
        {
            Reset();
            Install("Sans", "DejaVuSans.ttf");
            // With config.xml gone, uninstall has no product list and can only go by what lies in
            // the install folder.
            new SettingAction().delete();
            // This value points outside the install folder, so uninstall must leave it untouched.
            using (var key = Registry.LocalMachine.OpenSubKey(FontsKey, true)) key.SetValue("Other", "/usr/share/fonts/other.ttf");

            new FontInstallerUnInstall().unInstall();

            Assert.Null(RegValue("SansTrueType0"));
            Assert.Equal("/usr/share/fonts/other.ttf", RegValue("Other"));
            Assert.False(Directory.Exists(Setting.BasePath));
        }

        [Fact]
        public void Update_OnlyWhenLocalDateIsOlder()
        {
            // Four cases: Older (Old before New) qualifies, Equal has the same date, Unparsable's
            // "soon" is not a date, and Missing exists only on the server. Only Older should come
            // back.
            var config = Reset(Local("t1", LocalFont("Older", "", Old), LocalFont("Equal", "", New), LocalFont("Unparsable", "", "soon")));
            using (new FontServer(Product("t1", Future, 0, Font("Older", "1", New), Font("Equal", "1", New), Font("Unparsable", "1", New), Font("Missing", "1", New))))
            {
                var product = Assert.Single(Service.GetUpdateProductModels(config));
                Assert.Equal("Older", Assert.Single(product.FontInfos).FontName);
            }
        }

        [Fact]
        public void Update_ServerErrorSkipsOnlyItsProduct()
        {
            // Token "unknown" is not in the server data, so its request errors. That product is
            // skipped and t1 is still returned.
            var config = Reset(Local("unknown", LocalFont("A", "", Old)), Local("t1", LocalFont("B", "", Old)));
            using (new FontServer(Product("t1", Future, 0, Font("B", "1", New))))
            {
                Assert.Equal("t1", Assert.Single(Service.GetUpdateProductModels(config)).SerialToken);
            }
        }

        [Fact]
        public void Schedule_AheadWaitsUntilThenPlusUpTo59Minutes_PassedWaitsUntilTomorrow()
        {
            // Looked up by name through reflection. It takes a time of day and returns how long to
            // wait until the next run.
            var next = typeof(Service).GetMethod("GetNextTimeSpan", BindingFlags.NonPublic | BindingFlags.Static);
            var ahead = DateTime.Now.TimeOfDay + TimeSpan.FromHours(2);
            // Half of the current time of day has already passed today. For example, at 12:00
            // ahead is 14:00 and the wait must be between 1:59:55 and 2:59, while passed is 06:00
            // and the wait must be about 18 hours with no added minutes.
            var passed = TimeSpan.FromTicks(DateTime.Now.TimeOfDay.Ticks / 2);

            Assert.InRange((TimeSpan)next.Invoke(null, new object[] { ahead }), TimeSpan.FromHours(2) - TimeSpan.FromSeconds(5), TimeSpan.FromHours(2) + TimeSpan.FromMinutes(59));
            var waited = (TimeSpan)next.Invoke(null, new object[] { passed });
            // tomorrow is computed after the call, so it is a little smaller than the true wait.
            // The 5 seconds covers that gap.
            var tomorrow = DateTime.Today.AddDays(1) + passed - DateTime.Now;
            Assert.InRange(waited, tomorrow, tomorrow + TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void Pass_KeepsExpiredFontThatValidProductListsActive()
        {
            // Expired t1 and valid t2 both list Sans as active. The valid listing must keep the
            // font installed.
            Reset(Local("t1", LocalFont("Sans", "DejaVuSans.ttf", Old)), Local("t2", LocalFont("Sans", "DejaVuSans.ttf", Old)));
            Install("Sans", "DejaVuSans.ttf");
            using (new FontServer(Product("t1", Past, 0, Font("Sans", "1", Old, "DejaVuSans.ttf")), Product("t2", Future, 0, Font("Sans", "1", Old, "DejaVuSans.ttf"))))
            {
                Pass();
            }

            Assert.True(Installed("DejaVuSans.ttf"));
            Assert.NotNull(RegValue("SansTrueType0"));
        }

        [Fact]
        public void DownloadFont_ArchiveOfSeveralFiles_RegistersEachAndUnpacksAgainNextTime()
        {
            // The local font has no files, and the server sends Family()'s folder as one archive.
            var config = Reset(Local("t1", LocalFont("Sans", "", Old)));
            using (new FontServer(Product("t1", Future, 0, Font("Sans", "1", New, Family()))))
            {
                for (int i = 0; i < 2; i++)
                {
                    // The install folder is cleared before each of the two downloads, so the
                    // second call must unpack again instead of finding the first call's files.
                    foreach (var file in Directory.GetFiles(Setting.InstallPath)) File.Delete(file);
                    FontResourceUtil.DownloadFont(config, "Sans", "t1", Salt, New, "TrueType");
                    Assert.True(Installed("DejaVuSans.ttf") && Installed("DejaVuSans-Bold.ttf"));
                }
            }

            // The order of the two registry indexes is not fixed, so both sides are sorted before
            // they are compared.
            Assert.Equal(new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf" }.OrderBy(v => v), new[] { RegValue("SansTrueType0"), RegValue("SansTrueType1") }.Select(v => Path.GetFileName((string)v)).OrderBy(v => v));
        }

        [Fact]
        public void SelectFont_ServerUpOnlyAtRetry_Succeeds()
        {
            Reset(Local("t1"));
            FontServer server = null;
            // The server comes up about a second after SelectFont starts, so the call can succeed
            // only by retrying.
            var start = Task.Run(() => { Thread.Sleep(1000); server = new FontServer(Product("t1", Future, 0)); });
            try
            {
                FontUtil.SelectFont(new ProductInfo { SerialToken = "t1", FontInfos = new ProductInfo.FontInfo[0] });
            }
            finally
            {
                // Waiting for the starter task before Dispose makes sure the server process exists
                // when it is killed.
                start.Wait();
                server.Dispose();
            }
        }

        [Fact]
        public void DownloadFont_WrongResponseHash_Refused()
        {
            // A response hash of "0" does not match the computed hash, so the response is
            // rejected.
            Assert.Throws<BadResponseException>(() => DownloadFrom(hash: "0"));
        }

        [Fact]
        public void DownloadFont_NameAndDataCountsDiffer_Throws()
        {
            // The hash is correct, but the response gives two file names for a single data entry.
            Assert.Throws<DownloadFontException>(() => DownloadFrom(hash: null));
        }

        [Fact]
        public void DownloadFont_UndecryptableData_Throws()
        {
            // The hash is correct and there is one name for one entry, but the data cannot be
            // decrypted.
            Assert.Throws<DownloadFontException>(() => DownloadFrom(hash: null, names: "a.ttf"));
        }

        /// <summary>
        /// fontfile に1回だけ決まった答え（ファイル名 names・復号できないデータ1つ）を返す。hash が null なら正しいハッシュ
        /// </summary>
        static void DownloadFrom(string hash, string names = "a.ttf|b.ttf")
        {
            var config = Reset(Local("t1"));
            string datas = "AAAA", date = "2025-01-01 00:00:00";
            // The correct hash covers app key, secret key, status "1", names, data and date,
            // joined in that order, matching the JSON the listener sends.
            hash = hash ?? BaseUtil.GetHash(AppKey + SecretKey + "1" + names + datas + date);
            using (var listener = new HttpListener())
            {
                // Binding REQUEST_URL directly replaces FontServer, so no server process may be
                // running during this call.
                listener.Prefixes.Add(Setting.REQUEST_URL);
                listener.Start();
                Task.Run(() =>
                {
                    var ctx = listener.GetContext();
                    // The listener answers exactly one request and then closes the connection.
                    ctx.Response.KeepAlive = false;
                    byte[] body = Encoding.UTF8.GetBytes($"{{\"app_key\":\"{AppKey}\",\"status\":\"1\",\"font_file_name\":\"{names}\",\"font_file_data\":\"{datas}\",\"date\":\"{date}\",\"hash\":\"{hash}\"}}");
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                });
                // Any exception from checking the response reaches the caller's Assert.Throws, and
                // disposing the listener afterwards frees the URL.
                FontResourceUtil.DownloadFont(config, "A", "t1", "00", Old, "TrueType");
            }
        }
    }
}
