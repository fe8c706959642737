/*
 * Prepares the shared state every installer test needs and runs the local font server. Reset wipes
 * the app folder and the Mono registry fonts key, then saves a new config.xml holding the keys,
 * tokens and products the test asks for. Local and LocalFont build that config's records, while
 * Product and Font build the server's anonymous JSON records under matching tokens and names.
 * FontServer writes that data, with the same keys, user and font password, to a temp JSON file,
 * launches the server under mono, and blocks until it prints that it is listening, keeping every
 * output line for Count.
 */
using FontInstallerSetting;
using Microsoft.Win32;
using NordeRex;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Xunit;

// Setting, config.xml, BaseUtil's keys, the registry and BaseForm's statics are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BribeBex.Tests
{
    /// <summary>
    /// Empties the app folder and the registry fonts key, writes config.xml logged in (within the hour) as the test user (BaseUtil reads
    /// the keys once per process: they are the ones TopForm writes into a new config.xml), and builds the stand-in's data.
    /// </summary>
    static class TestEnv
    {
        /// <summary>
        /// Shared by config.xml and the server data so both sides hold the same keys, user and
        /// tokens.
        /// </summary>
        public const string AppKey = "YOUR_APP_KEY", SecretKey = "YOUR_SECRET_KEY", Mail = "u@example.com", Pass = "pass", Token = "tok", LoginToken = "ltok";
        const string FontsKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";
        /// <summary>
        /// Update time given to every local and server font record.
        /// </summary>
        const string Old = "2024-01-01 00:00:00";
        const string Dejavu = "/usr/share/fonts/truetype/dejavu/", Salt = "00112233445566778899aabbccddeeff";
        /// <summary>
        /// A year ahead, in the server's yyyy-MM-dd form, so licences built with it have not
        /// expired.
        /// </summary>
        public static readonly string Future = DateTime.Today.AddYears(1).ToString("yyyy-MM-dd");

        public static SettingType Reset(params SettingType.ProductInfo[] products)
        {
            if (Directory.Exists(Setting.BasePath)) Directory.Delete(Setting.BasePath, true);
            // Recreates the folders the installer expects after the wipe.
            Setting.AppFolderCreate();
            using (var key = Registry.LocalMachine.OpenSubKey(FontsKey, true))
            {
                // Every value in the fonts key is deleted, so registrations from earlier tests do
                // not show up in RegistryFile checks.
                foreach (var name in key.GetValueNames()) key.DeleteValue(name);
            }
            var config = new SettingType
            {
                appKey = AppKey, secretKey = SecretKey, accessToken = Token, loginToken = LoginToken, productInfos = products,
                lastLoginMailAddress = Mail, lastLogin = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), lastAppLaunch = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")
            };
            config.CreateNewUUID();
            new SettingAction().save(config);
            return config;
        }

        /// <summary>
        /// Reads config.xml anew on each access, so assertions see what the installer last saved.
        /// </summary>
        public static SettingType Config => new SettingAction().Read();

        /// <summary>config.xml の製品（serialNo は "S-" + トークン）</summary>
        public static SettingType.ProductInfo Local(string token, params SettingType.FontInfo[] fonts) =>
            new SettingType.ProductInfo { serialNo = "S-" + token, serialToken = token, productName = "P", fontInfos = fonts };

        /// <summary>
        /// Each local font gets the shared Old update time and an empty catchZipFile.
        /// </summary>
        public static SettingType.FontInfo LocalFont(string name, string files) =>
            new SettingType.FontInfo { fontName = name, fontFileName = files, fontUpdateTime = Old, catchZipFile = "" };

        /// <summary>サーバデータの製品</summary>
        public static object Product(string token, string expiry, string limit, params object[] fonts) => new
        {
            serial = "S-" + token, serial_token = token, owner = Mail, product_name = "P-" + token, fonts_limit = limit,
            expiration_date = expiry, font_type = "TrueType", salt = Salt, update_date = Old, serial_del_flag = 0, product_del_flag = 0, fonts
        };

        /// <summary>
        /// active is sent as both selected and active, and each file name becomes a full path under
        /// the system font folder.
        /// </summary>
        public static object Font(string name, string active, params string[] files) => new
        {
            font_name = name, type_face = "ゴシック体", font_type = "TrueType", selected = active, active, salt = Salt,
            update_date = Old, files = files.Select(f => Path.Combine(Dejavu, f)).ToArray()
        };

        /// <summary>フォント2つのフォルダ。スタンドインはこれを1つのアーカイブで送る</summary>
        public static string Family()
        {
            // A fixed temp folder reused by every run; copying with overwrite set keeps reruns
            // from failing.
            string dir = Path.Combine(Path.GetTempPath(), "font-family-bribebex-test");
            Directory.CreateDirectory(dir);
            File.Copy(Dejavu + "DejaVuSans.ttf", Path.Combine(dir, "DejaVuSans.ttf"), true);
            File.Copy(Dejavu + "DejaVuSans-Bold.ttf", Path.Combine(dir, "DejaVuSans-Bold.ttf"), true);
            return dir;
        }

        /// <summary>フォントをプログラム自身の登録処理でインストール済みにする</summary>
        public static void Install(string name, string file)
        {
            // Copies into pendingUpdatePath and registers from there with index 0 and type
            // TrueType.
            File.Copy(Dejavu + file, Path.Combine(Setting.pendingUpdatePath, file));
            FontInstallWithRegistry.RegisterFont(Path.Combine(Setting.pendingUpdatePath, file), name, 0, "TrueType");
        }

        /// <summary>
        /// A font counts as installed when its file is in Setting.InstallPath.
        /// </summary>
        public static bool Installed(string file) => File.Exists(Path.Combine(Setting.InstallPath, file));

        /// <summary>Mono が書き出したレジストリの値（values.xml）</summary>
        public static string RegistryFile => File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "/etc/mono/registry",
            "LocalMachine/software/microsoft/windows nt/currentversion/fonts/values.xml"));
    }

    /// <summary>The stand-in, started with the test user and the test's products; its request log in Log.</summary>
    sealed class FontServer : IDisposable
    {
        readonly Process process;
        public readonly List<string> Log = new List<string>();

        public FontServer(params object[] products)
        {
            // One fixed temp file, rewritten for every server start.
            string data = Path.Combine(Path.GetTempPath(), "fontserver-bribebex-test.json");
            File.WriteAllText(data, JsonSerializer.Serialize(new
            {
                app_key = TestEnv.AppKey, secret_key = TestEnv.SecretKey, font_password = Setting.PASSWORD, terms = "規約",
                users = new[] { new { mail = TestEnv.Mail, pass_hash = BaseUtil.GetHash(TestEnv.Pass), token = TestEnv.Token, login_token = TestEnv.LoginToken,
                    uuid = "", permission = "1", company_name = "旧社名", del_flag = 0 } },
                products
            }));
            // Climbs from the test output folder to the server's release build.
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"../../../../../stubs/FontServer/bin/Release/net48/FontServer.exe"));
            // The server gets the client's REQUEST_URL and the data file as arguments; stdout is
            // redirected to feed the log.
            process = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {Setting.REQUEST_URL} \"{data}\"") { UseShellExecute = false, RedirectStandardOutput = true } };
            var ready = new ManualResetEventSlim();
            // Lines are added under lock because the event fires on another thread; the "listening
            // on" line releases the constructor.
            process.OutputDataReceived += (s, e) => { lock (Log) Log.Add(e.Data); if (e.Data?.StartsWith("listening on") == true) ready.Set(); };
            process.Start();
            process.BeginOutputReadLine();
            // Fails the test if the server does not report listening within 20 seconds.
            Assert.True(ready.Wait(20000), "stand-in did not start");
        }

        public int Count(string request)
        {
            // Counts only lines that equal the whole request text.
            lock (Log) return Log.Count(l => l == request);
        }

        public void Dispose()
        {
            // Kill, then wait, so the process has ended before the next test starts another on the
            // same URL.
            process.Kill();
            process.WaitForExit();
        }
    }
}
