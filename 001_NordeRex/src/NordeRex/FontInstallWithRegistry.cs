/*
 * Installs and removes font files for all users. Files are moved into Setting.InstallPath and
 * hidden, then listed as values under the machine-wide Fonts registry key, named from font name,
 * type and a running number. Removal deletes the same numbered values and queues the files for
 * deletion at the next restart through MoveFileEx, so removed files stay on disk until then. A
 * settings-free uninstall clears the folder and any value pointing into it, and ChangeACL can
 * limit the folder to SYSTEM and Administrators.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics;

namespace NordeRex
{
    class FontInstallWithRegistry
    {
        /// <summary>
        /// Values match the Win32 MOVEFILE_* flags taken by MoveFileEx; DeleteFile passes
        /// MOVEFILE_DELAY_UNTIL_REBOOT.
        /// </summary>
        internal enum MoveFileFlags : int
        {
            MOVEFILE_REPLACE_EXISTING = 0x00000001,
            MOVEFILE_COPY_ALLOWED = 0x00000002,
            MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,
            MOVEFILE_WRITE_THROUGH = 0x00000008,
        }

        /// <summary>
        /// SetLastError = true is what lets Marshal.GetLastWin32Error in DeleteFile read the
        /// failure code.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool MoveFileEx(
                                               string lpExistingFileName,
                                               string lpNewFileName,
                                               FontInstallWithRegistry.MoveFileFlags dwFlags);

        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE with write access, which needs administrator rights;
        /// without them OpenSubKey throws rather than returning null.
        /// </summary>
        readonly static string REGKEY_SOFTWARE_ALLUSER = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";

        /// <summary>
        /// The file is moved before the key is opened, so a missing key leaves the file in the
        /// install folder with no registry value. Example: fontName "12", font_type "A" and count 0
        /// give the value name "12A0", which holds the full destination path.
        /// </summary>
        public static void RegisterFont(string sourcePath, string fontName, int count, string font_type)
        {
            Trace.WriteLine(string.Format("RegisterFont: sourcePath:{0} fontName:{1} fontType:{2}", sourcePath, fontName, font_type));

            string Destination = Path.Combine(Setting.InstallPath, Path.GetFileName(sourcePath));
            MoveFile(sourcePath, Destination);

            using (RegistryKey subkey = Registry.LocalMachine.OpenSubKey(REGKEY_SOFTWARE_ALLUSER, true))
            {
                if (subkey == null)
                {
                    return;
                }
                string Kind_Font = fontName + font_type + count;
                subkey.SetValue(Kind_Font, Destination);

            }

        }

        /// <summary>
        /// Moves a file into the install folder under its own name without writing any registry
        /// value.
        /// </summary>
        public static void PendingUpdate(string sourceFile)
        {
            string Destination = Path.Combine(Setting.InstallPath, Path.GetFileName(sourceFile));
            MoveFile(sourceFile, Destination);

        }

        /// <summary>
        /// fontFileName holds names joined by '|' in registration order. The i-th name and the
        /// value fontName + font_type + i are removed together, counting from 0, which matches the
        /// numbers DownloadFont passes to RegisterFont. Example: "a.ttf|b.ttf" with "12" and "A"
        /// removes a.ttf with 12A0 and b.ttf with 12A1. The false argument makes an absent value a
        /// no-op.
        /// </summary>
        public static void UnRegisterFont(string fontName, string fontFileName, string font_type)
        {
            Trace.WriteLine(string.Format("UnRegisterFont fontName:{0} fontFileName:{1}", fontName, fontFileName));
            using (RegistryKey subkey = Registry.LocalMachine.OpenSubKey(REGKEY_SOFTWARE_ALLUSER, true))
            {
                if (subkey == null)
                {
                    return;
                }
                string[] tmp = fontFileName.Split('|');

                int cnt = 0;
                foreach (string v in tmp)
                {
                    if (!string.IsNullOrEmpty(fontFileName))
                    {
                        DeleteFile(v);
                    }

                    string Kind_Font = fontName + font_type + cnt++;
                    subkey.DeleteValue(Kind_Font, false);
                }
            }
        }

        /// <summary>
        /// Removes every file in the install folder, then every registry value whose path lies in
        /// that folder, without needing any settings. A file that fails is traced and the others
        /// still go, and the registry cleanup still runs.
        /// </summary>
        public static void UninstallWithoutConfig()
        {
            string dir = Setting.InstallPath;
            // The outer catch swallows a missing or unreadable folder, so the registry pass below
            // still runs.
            try
            {
                foreach (var file in Directory.GetFiles(dir))
                {
                    try
                    {
                        // file is a full path. Path.Combine in DeleteFile returns a rooted second
                        // argument unchanged, so the folder is not prefixed again.
                        DeleteFile(file);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e);
                    }
                }
            }
            catch (Exception)
            {
            }

            using (RegistryKey subkey = Registry.LocalMachine.OpenSubKey(REGKEY_SOFTWARE_ALLUSER, true))
            {
                if (subkey != null)
                {
                    // GetValueNames returns an array copy, so deleting values inside the loop does
                    // not disturb the iteration.
                    foreach (string name in subkey.GetValueNames())
                    {
                        Object value = subkey.GetValue(name);
                        // Exact, case-sensitive match of the directory against
                        // Setting.InstallPath, so entries written with a different casing or a
                        // trailing slash are kept. An empty value, which GetDirectoryName refuses,
                        // is kept too.
                        if (value is string && (string)value != string.Empty && Path.GetDirectoryName((string)value).Equals(Setting.InstallPath))
                        {
                            subkey.DeleteValue(name);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// If the destination already exists, the source is deleted and the existing file is kept
        /// as is. Otherwise the move overwrites and Hidden is added to the file's current
        /// attributes. Any failure is rethrown as MoveFontException carrying only the message.
        /// </summary>
        private static void MoveFile(string sourceFont, string DestinationFont)
        {
            try
            {
                Trace.WriteLine(string.Format("MoveFile START:{0} {1}", sourceFont, DestinationFont));
                if (File.Exists(DestinationFont))
                {
                    //すでにダウンロード済みのファイルの場合があるので、重複しないようにチェックして存在したらコピーしない。(同じこと)
                    File.Delete(sourceFont);
                }
                else
                {
                    File.Move(sourceFont, DestinationFont, true);
                    FileInfo fi = new FileInfo(DestinationFont);
                    fi.Attributes = fi.Attributes | System.IO.FileAttributes.Hidden; // NG | →コピー後に属性を付加しているので、変更しないように追加
                    Trace.WriteLine(string.Format("MoveFile END:{0} {1}", sourceFont, DestinationFont));
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                throw new MoveFontException(e.Message);
            }
        }
        /// <summary>
        /// fontFileName may be a bare name or a full path. A missing file is skipped silently. An
        /// existing file is not removed now: MoveFileEx with a null target and
        /// MOVEFILE_DELAY_UNTIL_REBOOT queues it for deletion at the next restart, and a failed
        /// call with a nonzero error code throws.
        /// </summary>
        private static void DeleteFile(String fontFileName)
        {
            Trace.WriteLine(string.Format("DeleteFile:{0}", fontFileName));
            string filePath = Path.Combine(Setting.InstallPath, fontFileName);
            if (File.Exists(filePath))
            {
                Trace.WriteLine(string.Format("MoveFileEx:{0}", filePath));
                if (!MoveFileEx(filePath, null, MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT))
                {
                    int errCode = Marshal.GetLastWin32Error();
                    if (errCode > 0)
                    {
                        throw new Exception(string.Format("DeleteFile({0}):GetLastWin32Error:{1}", filePath, errCode));
                    }
                }
            }

        }

        /// <summary>
        /// Does nothing unless Setting.securityFlag is set. It drops every rule whose identity is
        /// not SYSTEM or Administrators, turns off inheritance without copying inherited rules,
        /// then gives both accounts full control that new files in the folder inherit but
        /// subfolders do not. Each step is written with SetAccessControl right away.
        /// </summary>
        public static void ChangeACL()
        {
            if (!Setting.securityFlag) return;

            DirectoryInfo di = new DirectoryInfo(Setting.InstallPath);
            DirectorySecurity ds = di.GetAccessControl();
            // The two true arguments ask for both explicit and inherited rules, with identities
            // translated to NTAccount names so they can be compared with idList as strings.
            AuthorizationRuleCollection rules = ds.GetAccessRules(true, true, typeof(NTAccount));
            string[] idList = new string[] { @"NT AUTHORITY\SYSTEM", @"BUILTIN\Administrators" };
            foreach (FileSystemAccessRule rule in rules)
            {
                if (Array.IndexOf(idList, rule.IdentityReference.Value) < 0)
                {
                    ds.RemoveAccessRule(rule);
                }
            }
            di.SetAccessControl(ds);

            //継承無し
            ds.SetAccessRuleProtection(true, false);
            di.SetAccessControl(ds);

            foreach (string id in idList)
            {
                // ResetAccessRule removes any existing rule for the identity before adding this
                // one, so repeated calls leave one rule per account.
                ds.ResetAccessRule(new FileSystemAccessRule(
                    new NTAccount(id),
                    FileSystemRights.FullControl,
                    //ObjectInherit:ファイルは継承、フォルダはしない,フォルダは継承なしで以下ファイルも継承しない設定
                    InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));

                di.SetAccessControl(ds);
            }

        }
    }
}
