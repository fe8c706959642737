using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;

namespace NordeRex
{
    /// <summary>
    /// レジストリを使ったフォントのインストールとアンインストール
    /// </summary>
    class FontInstallWithRegistry
    {
        /// <summary>
        /// ファイルの移動/削除参考：　https://www.pinvoke.net/default.aspx/kernel32/MoveFileEx.html
        /// </summary>
        internal enum MoveFileFlags
        {
            MOVEFILE_REPLACE_EXISTING = 0x00000001,
            MOVEFILE_COPY_ALLOWED = 0x00000002,
            MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,
            MOVEFILE_WRITE_THROUGH = 0x00000008
        }
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        // レジストリのフォントリストのパス
        private static string REGKEY_SOFTWARE_ALLUSER = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";

        /// <summary>
        /// フォントのインストール
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="fontName"></param>
        /// <param name="count"></param>
        /// <param name="font_type"></param>
        public static void RegisterFont(string sourcePath, string fontName, int count, string font_type)
        {
            Trace.WriteLine($"RegisterFont: sourcePath:{sourcePath} fontName:{fontName} fontType:{font_type}");

            // ファイルのインストール
            string DestinationPath = Path.Combine(Setting.InstallPath, Path.GetFileName(sourcePath));
            MoveFile(sourcePath, DestinationPath);

#if !DEBUG
            // レジストリへの記入
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(REGKEY_SOFTWARE_ALLUSER, true))
            {
                if (regKey == null)
                {
                    return;
                }
                var value_name = fontName + font_type + count.ToString();
                regKey.SetValue(value_name, DestinationPath);
            }
#endif
        }

        public static void PendingUpdate(string sourceFile)
        {
            string DestinationPath = Path.Combine(Setting.InstallPath, Path.GetFileName(sourceFile));
            MoveFile(sourceFile, DestinationPath);
        }



        /// <summary>
        /// フォントのアンインストール
        /// </summary>
        /// <param name="fontName"></param>
        /// <param name="fontFileName"></param>
        /// <param name="font_type"></param>
        public static void UnRegisterFont(string fontName, string fontFileName, string font_type)
        {
            Trace.WriteLine($"UnRegisterFont fontName:{fontName} fontFileName:{fontFileName}");

            // レジストリの削除
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(REGKEY_SOFTWARE_ALLUSER, true))
            {
                if (regKey == null)
                {
                    return;
                }
                var fontFileNameList = fontFileName.Split('|');
                int count = 0;
                foreach (var file in fontFileNameList)
                {
                    // フォントファイルの削除
                    if (!String.IsNullOrEmpty(fontFileName))
                    {
                        DeleteFile(file);
                    }

                    var value_name = fontName + font_type + (count++).ToString();
                    regKey.DeleteValue(value_name, false);
                }

            }
        }

        public static void UninstallWithoutConfig()
        {
            string folderName = Setting.InstallPath;
            try
            {
                // フォント削除
                string[] allFile = Directory.GetFiles(folderName);
                foreach (var fileName in allFile)
                {
                    // 削除できないファイルがあっても残りのファイルは続ける
                    try
                    {
                        DeleteFile(fileName);
                    }
                    catch (System.Exception ex)
                    {
                        Trace.WriteLine(ex);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            // レジストリ削除
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(REGKEY_SOFTWARE_ALLUSER, true))
            {
                if (regKey != null)
                {
                    foreach (var regValueName in regKey.GetValueNames())
                    {
                        var regValue = regKey.GetValue(regValueName);
                        if (regValue is string stringData && stringData != string.Empty &&
                            Path.GetDirectoryName(stringData)!.Equals(Setting.InstallPath))
                        {
                            regKey.DeleteValue(regValueName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// フォントフォルダに移動
        /// </summary>
        /// <param name="sourceFont">移動元のフォント</param>
        /// <param name="DestinationFont">移動先のフォント</param>
        private static void MoveFile(string sourceFont, string DestinationFont)
        {
            try
            {
                Trace.WriteLine($"MoveFile START:{sourceFont} {DestinationFont}");
                // インストール済みの場合は元ファイルを削除する
                if (System.IO.File.Exists(DestinationFont))
                {
                    System.IO.File.Delete(sourceFont);
                }
                else
                {
                    // ファイルを移動させる
                    System.IO.File.Move(sourceFont, DestinationFont, true);

                    // ファイルが移動できたら対象は隠しファイルにする
                    FileInfo fi = new(DestinationFont);
                    fi.Attributes = fi.Attributes | FileAttributes.Hidden;
                    Trace.WriteLine($"MoveFile END:{sourceFont} {DestinationFont}");
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
                throw new MoveFontException(ex.Message);
            }
        }

        /// <summary>
        /// フォントファイルの削除　再起動時に削除されるよう予約する
        /// </summary>
        /// <param name="fontFileName"></param>
        private static void DeleteFile(string fontFileName)
        {
            Trace.WriteLine($"DeleteFile:{fontFileName}");
            string DestinationFont = Path.Combine(Setting.InstallPath, fontFileName);

            if (!IsInInstallPath(DestinationFont))
            {
                Trace.WriteLine($"DeleteFile skipped (outside install folder):{DestinationFont}");
                return;
            }

            if (File.Exists(DestinationFont))
            {
                Trace.WriteLine($"MoveFileEx:{DestinationFont}");

                // 再起動時の削除を予約
                if (!MoveFileEx(DestinationFont, null, MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT))
                {
                    // 予約できなかった場合はエラーコードを取得し、エラーの場合は例外を投げる
                    int lasterror = Marshal.GetLastWin32Error();
                    if (lasterror > 0)
                    {
                        throw new System.Exception($"DeleteFile({DestinationFont}):GetLastWin32Error:{lasterror}");
                    }
                }
            }
        }

        /// <summary>
        /// パスがインストールフォルダ内にあるかどうか
        /// </summary>
        /// <param name="path"></param>
        private static bool IsInInstallPath(string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(Setting.InstallPath) ? "." : Setting.InstallPath);
            if (!Path.EndsInDirectorySeparator(basePath))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// フォルダのアクセス権を管理者権限や特定のアカウント以外のアクセス権を削除
        /// </summary>
        public static void ChangeACL()
        {
            // セキュリティフラグが無効なら終了する
            if (!Setting.securityFlag)
            {
                return;
            }

            // ディレクトリ指定
            var dirInfo = new DirectoryInfo(Setting.InstallPath);

            // ACL取得
            var security = dirInfo.GetAccessControl();
            // ACLからアクセスルール一覧取得
            var rules = security.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
            // 削除しないユーザー
            var saveUsers = new string[] { "NT AUTHORITY\\SYSTEM", "BUILTIN\\Administrators" };

            foreach (FileSystemAccessRule rule in rules)
            {
                // 削除しないユーザー以外を削除
                if (0 > Array.IndexOf(saveUsers, rule.IdentityReference.Value))
                {
                    security.RemoveAccessRule(rule);
                }
            }
            // セキュリティ設定変更
            dirInfo.SetAccessControl(security);

            // 継承されたアクセスルール削除
            security.SetAccessRuleProtection(true, false);
            dirInfo.SetAccessControl(security);

            foreach (var saveUser in saveUsers)
            {
                // "フルコントロール"のアクセスルールを再作成:"
                security.ResetAccessRule(new FileSystemAccessRule(
                    new System.Security.Principal.NTAccount(saveUser),
                    FileSystemRights.FullControl,
                    InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
                dirInfo.SetAccessControl(security);
            }

        }
    }

}
