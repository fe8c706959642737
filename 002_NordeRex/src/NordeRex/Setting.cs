using System;
using System.Configuration;
using System.IO;

namespace NordeRex
{
    /// <summary>
    /// 共通設定（接続先・フォント復号キー・フォルダ構成）
    /// REQUEST_URL, PASSWORD and securityFlag come from the exe's App.config.
    /// </summary>
    public static class Setting
    {
        // APIの接続先（末尾は"/"）
        public static string REQUEST_URL = ConfigurationManager.AppSettings["REQUEST_URL"];

        // フォントファイルの復号キー
        public static string PASSWORD = ConfigurationManager.AppSettings["PASSWORD"];

        // フォントフォルダのアクセス権を変更するか
        public static bool securityFlag = bool.TryParse(ConfigurationManager.AppSettings["securityFlag"], out bool flag) && flag;

        // %ProgramData%\WOFF (Path.Combine: Path.GetDirectoryName of an installed font equals InstallPath)
        public static string ManufacturerPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WOFF");

        /// <summary>
        /// Static fields initialise in textual order, so ManufacturerPath must stay declared above.
        /// Otherwise it is still null here and Path.Combine throws.
        /// </summary>
        public static string BasePath = Path.Combine(ManufacturerPath, "FontInstaller");

        public static string InstallPath = Path.Combine(BasePath, "Fonts");

        public static string tempPath = Path.Combine(BasePath, "Temp");

        public static string cachePath = Path.Combine(BasePath, "Cache");

        public static string pendingUpdatePath = Path.Combine(BasePath, "PendingUpdate");

        public static string logsPath = Path.Combine(BasePath, "Logs");

        /// <summary>
        /// アプリケーションフォルダ作成
        /// </summary>
        public static void AppFolderCreate()
        {
            // CreateDirectory also creates missing parents and does nothing for folders that
            // already exist, so this can run on every start.
            foreach (var path in new[] { BasePath, InstallPath, tempPath, cachePath, pendingUpdatePath, logsPath })
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
