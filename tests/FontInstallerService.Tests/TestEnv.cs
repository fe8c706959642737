/*
 * Shared setup for the service tests. Reset puts the app folder, the registry fonts key and
 * config.xml into a known state. Local and LocalFont describe products from the config side, and
 * Product and Font describe the same products from the server side. FontServer writes those server
 * products to a JSON file and launches a separate server process on REQUEST_URL. Install,
 * Installed and RegValue use the program's own registration and the real install folder, so tests
 * see what the service sees.
 */
using FontInstallerSetting;
using Microsoft.Win32;
using NordeRex;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Xunit;

// Setting, config.xml, BaseUtil's keys and the registry are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FontInstallerService.Tests
{
    /// <summary>
    /// Empties the app folder and the registry fonts key, writes config.xml with the stand-in's keys
    /// (BaseUtil reads them once per process, so every test writes the same), and starts the
    /// stand-in stubs/FontServer on REQUEST_URL with the test's own data.
    /// </summary>
    static class TestEnv
    {
        /// <summary>
        /// The same tokens go into config.xml and into the server's single user record, so the
        /// service's requests match that user.
        /// </summary>
        public const string AppKey = "TEST_APP_KEY", SecretKey = "TEST_SECRET_KEY", Token = "tok", LoginToken = "ltok";
        public const string FontsKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";
        /// <summary>
        /// Source fonts are copied from the Dejavu folder. Salt is given to every server product
        /// and font.
        /// </summary>
        public const string Dejavu = "/usr/share/fonts/truetype/dejavu/", Salt = "00112233445566778899aabbccddeeff";

        /// <summary>
        /// Deletes BasePath recursively, recreates the app folders and removes every value under
        /// the fonts key. It then saves a config with a fresh UUID and exactly the given products,
        /// and returns that config.
        /// </summary>
        public static SettingType Reset(params SettingType.ProductInfo[] products)
        {
            if (Directory.Exists(Setting.BasePath)) Directory.Delete(Setting.BasePath, true);
            Setting.AppFolderCreate();
            using (var key = Registry.LocalMachine.OpenSubKey(FontsKey, true))
            {
                foreach (var name in key.GetValueNames()) key.DeleteValue(name);
            }
            var config = new SettingType { appKey = AppKey, secretKey = SecretKey, accessToken = Token, loginToken = LoginToken, productInfos = products };
            config.CreateNewUUID();
            new SettingAction().save(config);
            return config;
        }

        /// <summary>config.xml の製品（serialNo は "S-" + トークン）</summary>
        public static SettingType.ProductInfo Local(string token, params SettingType.FontInfo[] fonts) =>
            new SettingType.ProductInfo { serialNo = "S-" + token, serialToken = token, fontInfos = fonts };

        /// <summary>
        /// files is a pipe-separated list of file names, and date is compared against the server's
        /// update_date for the font.
        /// </summary>
        public static SettingType.FontInfo LocalFont(string name, string files, string date) =>
            new SettingType.FontInfo { fontName = name, fontFileName = files, fontUpdateTime = date };

        /// <summary>サーバデータの製品</summary>
        public static object Product(string token, string expiry, int serialDel, params object[] fonts) => new
        {
            serial = "S-" + token, serial_token = token, owner = "u@example.com", product_name = "P", fonts_limit = "-999",
            expiration_date = expiry, font_type = "TrueType", salt = Salt, update_date = "2024-01-01",
            serial_del_flag = serialDel, product_del_flag = 0, fonts
        };

        /// <summary>
        /// selected and active carry the same value: "1" is active, "0" inactive. Path.Combine
        /// returns an absolute f unchanged, so Family()'s temp folder passes through as is.
        /// </summary>
        public static object Font(string name, string active, string date, params string[] files) => new
        {
            font_name = name, type_face = "", font_type = "TrueType", selected = active, active, salt = Salt,
            update_date = date, files = files.Select(f => Path.Combine(Dejavu, f)).ToArray()
        };

        /// <summary>フォント2つとサブフォルダの文書のフォルダ。スタンドインはこれを1つのアーカイブで送る</summary>
        public static string Family()
        {
            // The temp folder is fixed and the copies overwrite, so repeated calls rebuild the
            // same folder.
            string dir = Path.Combine(Path.GetTempPath(), "font-family-test");
            Directory.CreateDirectory(Path.Combine(dir, "doc"));
            File.Copy(Dejavu + "DejaVuSans.ttf", Path.Combine(dir, "DejaVuSans.ttf"), true);
            File.Copy(Dejavu + "DejaVuSans-Bold.ttf", Path.Combine(dir, "DejaVuSans-Bold.ttf"), true);
            File.WriteAllText(Path.Combine(dir, "doc", "readme.txt"), "readme");
            return dir;
        }

        /// <summary>フォントをプログラム自身の登録処理でインストール済みにする</summary>
        public static void Install(string name, params string[] files)
        {
            // Each file is copied into pendingUpdatePath and registered from there. Its position i
            // becomes the registry index, as in SansTrueType0 and SansTrueType1. The copy does not
            // overwrite, so a file already in the pending folder throws.
            for (int i = 0; i < files.Length; i++)
            {
                File.Copy(Dejavu + files[i], Path.Combine(Setting.pendingUpdatePath, files[i]));
                FontInstallWithRegistry.RegisterFont(Path.Combine(Setting.pendingUpdatePath, files[i]), name, i, "TrueType");
            }
        }

        public static bool Installed(string file) => File.Exists(Path.Combine(Setting.InstallPath, file));

        public static object RegValue(string name)
        {
            // GetValue returns null for a name that is not present, which the tests use to check
            // for removal.
            using (var key = Registry.LocalMachine.OpenSubKey(FontsKey)) return key.GetValue(name);
        }
    }

    /// <summary>The stand-in, started with the test's products.</summary>
    sealed class FontServer : IDisposable
    {
        readonly Process process;

        public FontServer(params object[] products)
        {
            // The data file has a fixed path and is rewritten for each server.
            string data = Path.Combine(Path.GetTempPath(), "fontserver-test.json");
            File.WriteAllText(data, JsonSerializer.Serialize(new
            {
                app_key = TestEnv.AppKey, secret_key = TestEnv.SecretKey, font_password = Setting.PASSWORD, terms = "",
                users = new[] { new { mail = "u@example.com", pass_hash = "", token = TestEnv.Token, login_token = TestEnv.LoginToken, uuid = "", permission = "1" } },
                products
            }));
            // Climbs five levels up from the test output folder to the built server, which runs
            // under mono.
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"../../../../../stubs/FontServer/bin/Release/net48/FontServer.exe"));
            process = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {Setting.REQUEST_URL} \"{data}\"") { UseShellExecute = false, RedirectStandardOutput = true } };
            var ready = new ManualResetEventSlim();
            // The constructor blocks until the server prints its "listening on" line.
            process.OutputDataReceived += (s, e) => { if (e.Data?.StartsWith("listening on") == true) ready.Set(); };
            process.Start();
            // Reading output asynchronously must start after Start, or the line is never seen.
            process.BeginOutputReadLine();
            // Fails the test if the server has not printed its ready line within 20 seconds.
            Assert.True(ready.Wait(20000), "stand-in did not start");
        }

        public void Dispose()
        {
            // WaitForExit makes sure the process has ended before the next test starts another
            // server on the same URL.
            process.Kill();
            process.WaitForExit();
        }
    }
}
