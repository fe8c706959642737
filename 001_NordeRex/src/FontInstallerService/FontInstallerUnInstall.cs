/*
 * Removes what the font service installed when the program runs for uninstall. First each
 * configured product's fonts are unregistered; then the temp, cache, pending-update and log
 * folders, the settings file and the base folders are deleted. FolderUninstall runs after
 * FontUninstall because it deletes the settings file that ReadConfig needs. Paths that cannot be
 * deleted now are queued for deletion at the next restart through the Win32 MoveFileEx call.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NordeRex.Model;
using NLog;
using NordeRex;
using System.Net.NetworkInformation;

namespace FontInstallerService
{
    class FontInstallerUnInstall
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Values of the Win32 MoveFileEx flags. Only MOVEFILE_DELAY_UNTIL_REBOOT is used, with a
        /// null new name, which asks Windows to delete the path at the next restart.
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

        /// <summary>
        /// Checked anew on each read, so the two checks in FontUninstall can disagree.
        /// </summary>
        private bool isNetworkAvailable
        {
            get
            {
                return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            }
        }

        public void unInstall()
        {
            FontUninstall();
            FolderUninstall();

        }

        private void FontUninstall()
        {
            logger.Info("FontUninstall()");
            List<ProductInfo> productModels = new List<ProductInfo>();
            FontInstallerSetting.SettingType config = ReadConfig();

            // Without readable settings there is no product list, so the removal falls back to
            // UninstallWithoutConfig.
            if (config == null)
            {
                FontInstallWithRegistry.UninstallWithoutConfig();
            }
            else
            {
                foreach (var product in config.productInfos)
                {
                    try
                    {
                        ProductInfo productModel = null;

                        // When online, the server license supplies the full font data. When
                        // offline, only font names come from config, so FontFileName and FontType
                        // stay unset for the UnRegisterFont calls below.
                        if (isNetworkAvailable)
                        {
                            productModel = FontUtil.GetProductLisence(product.serialToken);
                            productModels.Add(productModel);
                        }
                        else
                        {
                            productModel = new ProductInfo();
                            productModel.SerialToken = product.serialToken;
                            productModel.FontInfos = new ProductInfo.FontInfo[product.fontInfos.Length];
                            for (int i = 0; i < product.fontInfos.Length; i++)
                            {
                                productModel.FontInfos[i] = new ProductInfo.FontInfo();
                                productModel.FontInfos[i].FontName = product.fontInfos[i].fontName;
                            }
                            productModels.Add(productModel);
                            // 登録名のフォント形式が設定に無いので、インストールフォルダのフォントは設定なしで外す
                            FontInstallWithRegistry.UninstallWithoutConfig();
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex.Message);
                        // ライセンスを取得できない製品のフォントも設定なしで外す
                        FontInstallWithRegistry.UninstallWithoutConfig();
                    }
                }
                // Runs after the whole product loop, over the products that were added either from
                // the server or built offline.
                productModels.ForEach(product =>
                {
                    foreach (var font in product.FontInfos)
                    {
                        try
                        {
                            FontInstallWithRegistry.UnRegisterFont(font.FontName, font.FontFileName, font.FontType);
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex.Message);
                        }
                    }
                    // SelectFont is called with the emptied list only if the network is available
                    // at this moment.
                    if (isNetworkAvailable)
                    {
                        product.FontInfos = new ProductInfo.FontInfo[0];
                        try
                        {
                            FontUtil.SelectFont(product);
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex.Message);
                        }
                    }
                });
            }

            logger.Info("FontUninstall End");
        }

        private FontInstallerSetting.SettingType ReadConfig()
        {
            FontInstallerSetting.SettingAction settingAction
                        = new FontInstallerSetting.SettingAction();
            FontInstallerSetting.SettingType config = null;
            // Tries five times with a one-second pause after each try, successes included, and
            // keeps the last result. It therefore always takes about five seconds, and a failed
            // last try returns null even after an earlier success.
            for (var i = 0; i < 5; i++)
            {
                try
                {
                    config = settingAction.Read();
                }
                catch
                {
                    config = null;
                }
                System.Threading.Thread.Sleep(1000);
            }

            return config;
        }

        private void FolderUninstall()
        {
            logger.Info("FolderUninstall Start");
            // Tempディレクトリ内のファイル削除
            CleanUp(Setting.tempPath);
            // Cacheディレクトリ内のファイル削除
            CleanUp(Setting.cachePath);
            // フォント更新待ちフォルダ内のファイル削除
            CleanUp(Setting.pendingUpdatePath);
            // Log内のファイル削除
            NLog.LogManager.Shutdown();
            // NLog is shut down just before this so its log files are released and can be deleted.
            // No logging follows in this method.
            CleanUp(Setting.logsPath);
            // FontInstallerのconfigファイル削除
            FontInstallerSetting.SettingAction settingAction
                                = new FontInstallerSetting.SettingAction();
            // The settings file is deleted only after FontUninstall has finished with it.
            settingAction.delete();
            // パスが"%ProgramData%\WOFF\PELSALIA-FontInstaller"ならFontInstallerフォルダを削除
            CleanUp(Setting.BasePath);
            // パスが"%ProgramData%\WOFF"ならWOFFを削除
            // NOTE: BasePathが削除された後だと、存在しないパスエラーになるケースがあるためここで呼ぶ
            CleanUp(Setting.ManufacturerPath);
        }


        /// <summary>
        /// Works depth-first. Each file is made writable and deleted, subfolders are cleaned
        /// recursively, and then the folder itself is deleted, which succeeds only when it is
        /// empty. Anything that cannot be deleted is queued with MoveFileEx for the next restart. A
        /// missing folder skips the file work but still reaches Directory.Delete.
        /// </summary>
        private void CleanUp(string targetDirectoryPath)
        {
            if (Directory.Exists(targetDirectoryPath))
            {
                string[] files = Directory.GetFiles(targetDirectoryPath);

                foreach (string file in files)
                {
                    try
                    {
                        // 読み取り専用属性を削除
                        File.SetAttributes(file, FileAttributes.Normal);
                        // ファイル削除
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                        MoveFileEx(file, null, MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
                    }
                }
                string[] subDirectories = Directory.GetDirectories(targetDirectoryPath);
                foreach (var subDirectory in subDirectories)
                {
                    CleanUp(subDirectory);
                }
            }

            try
            {
                Directory.Delete(targetDirectoryPath, false);
            }
            catch (Exception)
            {
                MoveFileEx(targetDirectoryPath, null, MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
            }
        }
    }
}
