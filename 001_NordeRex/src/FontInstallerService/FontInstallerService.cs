/*
 * Keeps the fonts installed on this machine in line with each product's license on the server, as
 * a hosted background service. StartAsync reads the settings, installs the files waiting in the
 * pending-update folder, and arms a one-shot timer. Each ExecProcessing pass then removes fonts
 * whose license changed, removes fonts of products that fail the license check, downloads newer
 * font versions, removes fonts of expired products, saves the settings, and arms the next one-shot
 * timer. ExecProcessing and StopAsync touch the timer field and isStopped only under a lock on
 * settingAction.
 */
using Microsoft.Extensions.Hosting;
using NordeRex;
using NordeRex.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FontInstallerService
{
    public class FontInstallerService : IHostedService, IDisposable
    {
        /// <summary>
        /// Reads and saves the settings file. The same instance is also the lock object for timer
        /// and isStopped, so it must never be replaced.
        /// </summary>
        private readonly FontInstallerSetting.SettingAction settingAction = new FontInstallerSetting.SettingAction();

        /// <summary>
        /// Selects how GetFontNamesToDelete splits products into a removal side and a keep side.
        /// Expired splits them by the time-limit flag, and Mismatch splits them by whether the
        /// product still has a serial token.
        /// </summary>
        private enum FontFindingMode
        {
            Expired = 0,
            Mismatch = 1
        }

        #region IHostedService メンバー
        /// <summary>
        /// Each timer here is one-shot with an infinite period. A further run exists only if
        /// ExecProcessing disposes this one and creates the next through SetTimer.
        /// </summary>
        private System.Threading.Timer timer;

        // 停止後は次のタイマーを仕掛けない（timer と共に lock (settingAction) で扱う）
        private bool isStopped;

        /// <summary>
        /// タイマー起動
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public System.Threading.Tasks.Task StartAsync(System.Threading.CancellationToken cancellationToken)
        {
            // Any failure in this block is swallowed and the host still sees a completed start. If
            // the failure comes before the timer is created, no pass is ever scheduled.
            try
            {
                // 設定データ取得
                ReadConfigXML();

                // The app folders must exist before the pending-update folder is listed below. The
                // settings read just above are not kept; every pass reads them again.
                NordeRex.Setting.AppFolderCreate();

                //更新待ちフォルダにあるフォントをインストール
                foreach (string file in Directory.GetFiles(
                        NordeRex.Setting.pendingUpdatePath, "*.*", SearchOption.TopDirectoryOnly))
                {
                    // Each pending file is tried on its own, so one that fails does not stop the
                    // rest or the service start.
                    try
                    {
                        NordeRex.FontInstallWithRegistry.PendingUpdate(file);
                    }
                    catch (Exception)
                    {
                    }
                }

                //タイマ作成
                timer = new System.Threading.Timer(
                        e => ExecProcessing(), null,
                        new TimeSpan(0, 0, 1),
                        System.Threading.Timeout.InfiniteTimeSpan);

                // The timer created above fires once after one second, and ExecProcessing then
                // waits a further ten seconds before doing any work.
                return System.Threading.Tasks.Task.CompletedTask;
            }
            catch (Exception)
            {
                return System.Threading.Tasks.Task.CompletedTask;
            }
        }

        /// <summary>
        /// タイマー停止
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public System.Threading.Tasks.Task StopAsync(System.Threading.CancellationToken cancellationToken)
        {
            // Change(-1, 0) only suspends the current timer. A pass already running still
            // finishes, but sets no new timer once isStopped is set.
            try
            {
                // timerを停止
                lock (settingAction)
                {
                    // Both writes sit under the same lock as the re-arm in ExecProcessing. If a
                    // running pass re-armed first, timer already holds the new timer and it is
                    // suspended here; otherwise that pass sees isStopped and creates none.
                    isStopped = true;
                    // timer is null here when StartAsync failed before creating one.
                    timer?.Change(-1, 0);
                }

                return System.Threading.Tasks.Task.CompletedTask;
            }
            catch (Exception)
            {
                return System.Threading.Tasks.Task.CompletedTask;
            }
        }

        /// <summary>
        /// 解放
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Disposes only the newest timer, because ExecProcessing disposed each earlier one
                // when it replaced it.
                timer?.Dispose();
            }
            catch (Exception)
            {
            }
        }
        #endregion


        #region 処理実行

        /// <summary>
        /// フォント管理機能メイン処理実行
        /// </summary>
        public void ExecProcessing()
        {
            // Declared outside the try so the next timer can still use this pass's update time. If
            // reading failed, it falls back to the one-day default.
            FontInstallerSetting.SettingType config = null;
            try
            {
                // Every pass, the first included, begins with a ten-second wait on the timer's
                // thread.
                System.Threading.Thread.Sleep(1000 * 10);
                // 設定データ取得
                config = ReadConfigXML();
                // A null config means the settings could not be read; the pass then only arms the
                // next timer. The order of the steps matters: DeleteMismatchProducts prunes and
                // saves config.productInfos, and the later steps work on that pruned list. The
                // final save keeps the dates FontInstall wrote.
                if (config != null)
                {
                    // ライセンス情報が変更された製品のフォントを削除
                    DeleteMismatchProducts(config);

                    // 無効製品のフォントを削除
                    DeleteDisabledProducts(config);

                    // サーバ上に存在する新しいバージョンをアップデート
                    UpdateNewFiles(config);

                    // 制限数を超えたフォントを削除
                    DeleteOverLimitFiles(config);

                    // 設定ファイル更新
                    SaveConfigXML(config);
                }
            }
            catch (Exception)
            {
            }

            // 次のタイマーを仕掛ける
            // Also after a step that throws past its own catch, so the passes go on.
            lock (settingAction)
            {
                // Disposes the timer that fired this pass before a new one takes its place in the
                // field.
                timer?.Dispose();
                if (!isStopped)
                {
                    // A null config here gives the one-day default in SetTimer.
                    SetTimer(config);
                }
            }
        }

        /// <summary>
        /// コンフィグ読込処理
        /// </summary>
        /// <returns></returns>
        private FontInstallerSetting.SettingType ReadConfigXML()
        {
            // Any read error becomes null, which ExecProcessing treats as "skip the work this
            // pass".
            try
            {
                return settingAction.Read();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// コンフィグ保存処理
        /// </summary>
        /// <param name="config"></param>
        private void SaveConfigXML(FontInstallerSetting.SettingType config)
        {
            // Save errors are swallowed. Each pass reads the file again, so changes that were not
            // saved, such as new font dates, are lost and those fonts are downloaded again.
            try
            {
                settingAction.save(config);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// コンフィグに設定された時間もしくは1日後にタイマーをセット
        /// </summary>
        /// <param name="config"></param>
        private void SetTimer(FontInstallerSetting.SettingType config)
        {
            try
            {
                // 更新時間セット
                TimeSpan updateTime;
                // updateTime is a time of day. Zero or a missing config becomes a one-day span,
                // which GetNextTimeSpan adds to today's midnight. The next run then falls between
                // 00:00 and 00:59 tomorrow.
                if (config != null)
                {
                    updateTime = config.updateTime;
                    if (updateTime == TimeSpan.Zero)
                    {
                        updateTime = new TimeSpan(1, 0, 0, 0);
                    }
                }
                else
                {
                    updateTime = new TimeSpan(1, 0, 0, 0);
                }

                var time = GetNextTimeSpan(updateTime);

                timer = new System.Threading.Timer(e => ExecProcessing(), null, time, System.Threading.Timeout.InfiniteTimeSpan);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// 次回処理開始までの時間を取得
        /// 本日設定時間を過ぎた場合は翌日の設定時間までを取得
        /// </summary>
        /// <param name="Time">設定時間</param>
        /// <returns></returns>
        private static TimeSpan GetNextTimeSpan(TimeSpan Time)
        {
            try
            {
                DateTime today = DateTime.Today + Time;
                DateTime dtNow = DateTime.Now;
                // Whole minutes from 0 to 59, since the upper bound is exclusive. The offset is
                // added only when the target time is still ahead today.
                int mRnd = new System.Random().Next(0, 60);

                TimeSpan ts = today - dtNow;
                // Example: with Time 03:00 and now 01:30, the result is 1h30m plus 0 to 59
                // minutes. With now 04:00, today's 03:00 has passed, so the result is tomorrow's
                // 03:00 minus now, which is 23h with no random offset.
                if (ts.TotalHours < 0)
                {
                    // 時刻を過ぎてしまった場合
                    ts = today.AddDays(1) - dtNow;
                    return ts;

                }
                else
                {
                    return (ts + new TimeSpan(0, mRnd, 0));
                }
            }
            catch (Exception)
            {
                // The fallback gives the span to today's set time, with no random offset and no
                // roll to the next day.
                DateTime dtTime1 = DateTime.Today + Time;
                DateTime dtNow1 = DateTime.Now;
                return (dtTime1 - dtNow1 + new TimeSpan(0, 0, 0));
            }
        }

        /// <summary>
        /// 製品ライセンス情報からフォント更新日が新しいものをインストール
        /// </summary>
        /// <param name="config">ローカル製品データ</param>
        /// <param name="productModel">サーバ製品データ</param>
        private static void FontInstall(
                FontInstallerSetting.SettingType config,
                ProductInfo productModel)
        {
            // Downloads every font in productModel.FontInfos, which GetUpdateProductModels has cut
            // down to the fonts that are newer on the server. It then records each font's server
            // date in the in-memory config. A null font list does nothing.
            try
            {
                if (productModel.FontInfos == null) { return; }

                foreach (ProductInfo.FontInfo font in productModel.FontInfos)
                {
                    // A font that fails keeps its old date, so the next pass downloads it again,
                    // and the other fonts still go on.
                    try
                    {
                        FontResourceUtil.DownloadFont(
                                config,
                                font.FontName,
                                productModel.SerialToken,
                                font.Salt,
                                font.UpdateDate,
                                productModel.FontType);
                        FontInstallerSetting.SettingAction.SetLocalFontUpdateTime(config, productModel, font);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// シリアルアウトしているフォントを削除
        /// </summary>
        /// <param name="config"></param>
        private void DeleteDisabledProducts(
                FontInstallerSetting.SettingType config)
        {
            // Only BadResponseException is caught here. Any other exception leaves this method,
            // and ExecProcessing then skips the remaining steps but still arms the next timer.
            try
            {
                // Fonts are collected first and unregistered after the loop. A server error on any
                // product therefore removes nothing in this pass.
                List<ProductInfo.FontInfo> fontDelList = new List<ProductInfo.FontInfo>();

                foreach (var product in config.productInfos)
                {
                    // Products without a serial token are skipped. The lookup below uses serialNo,
                    // not the token.
                    if (product.serialToken == null) { continue; }
                    ProductInfo productInfo = ProductInfoUtil.GetProductInfo(product.serialNo);

                    if (!ActivationUtil.ConfirmProductLisenceInfo(productInfo))
                    {
                        foreach (var font in productInfo.FontInfos)
                        {
                            fontDelList.Add(font);
                        }
                    }
                }

                // Distinct drops repeats by FontInfo equality, so a font shared by several failing
                // products is unregistered once.
                foreach (var font in fontDelList.Distinct())
                {
                    FontInstallWithRegistry.UnRegisterFont(font.FontName, font.FontFileName, font.FontType);
                }
            }
            catch (BadResponseException)
            {
            }
        }

        /// <summary>
        /// リネーム対象のフォントを削除
        /// </summary>
        /// <param name="config"></param>
        private void DeleteMismatchProducts(FontInstallerSetting.SettingType config)
        {
            try
            {
                // Each font is unregistered on its own, so one failure does not stop the rest.
                // UpdateConfig runs even when every unregister failed.
                GetMismatchedFontNames(config).ForEach(delFont =>
                {
                    try
                    {
                        FontInstallWithRegistry.UnRegisterFont(delFont.FontName, delFont.FontFileName, delFont.FontType);
                    }
                    catch (Exception)
                    {
                    }
                });
                UpdateConfig(config);
            }
            catch (Exception)
            {
            }

            // このメソッドでしか使わないので、super ad-hoc。
            void UpdateConfig(FontInstallerSetting.SettingType config)
            {
                // Rebuilds config.productInfos. A product is kept only if its lookup succeeds and
                // returns a non-empty token. Products with an empty token or a
                // BadResponseException are dropped from config for good, because the result is
                // saved at once.
                List<FontInstallerSetting.SettingType.ProductInfo> updateProducts = new List<FontInstallerSetting.SettingType.ProductInfo>();
                foreach (FontInstallerSetting.SettingType.ProductInfo productXML in config.productInfos)
                {
                    try
                    {
                        ProductInfo productInfo = ProductInfoUtil.GetProductInfo(productXML.serialNo);
                        if (string.Empty == productInfo.SerialToken) { continue; }

                        FontUtil.GetProductLisence(productInfo.SerialToken).FontInfos.ToList().
                            ForEach(lisenceFontInfo =>
                            {
                                if (lisenceFontInfo.Active == "0")
                                {
                                    // Example: with configured fonts A, B and C, and the license
                                    // listing B with Active "0", the product keeps A and C.
                                    productXML.fontInfos = productXML.fontInfos.Where(p => p.fontName != lisenceFontInfo.FontName).ToArray();
                                }
                            });
                        updateProducts.Add(productXML);
                    }
                    catch (BadResponseException)
                    {
                    }
                }

                config.productInfos = updateProducts.ToArray();
                // Saving here keeps the pruned list on disk even if a later step of the pass
                // fails.
                SaveConfigXML(config);
            }
        }

        /// <summary>
        /// 最新のフォント更新日のフォントをインストール
        /// </summary>
        /// <param name="config"></param>
        public void UpdateNewFiles(FontInstallerSetting.SettingType config)
        {
            try
            {
                // Each product is installed on its own, so a failure skips only that product's
                // remaining fonts.
                GetUpdateProductModels(config).ForEach(productModel =>
                {
                    try
                    {
                        FontInstall(config, productModel);
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 制限数を超えたフォントを削除
        /// </summary>
        /// <param name="config"></param>
        private static void DeleteOverLimitFiles(FontInstallerSetting.SettingType config)
        {
            try
            {
                // The expired-product fonts are unregistered one at a time, and failures are
                // ignored.
                GetOverLimitFiles(config).ForEach(delFont =>
                {
                    try
                    {
                        FontInstallWithRegistry.UnRegisterFont(delFont.FontName, delFont.FontFileName, delFont.FontType);
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        private static List<string> GetFontNames(ProductInfo product)
        {
            List<string> fontNames = new List<string>();
            foreach (var font in product.FontInfos)
            {
                fontNames.Add(font.FontName);
            }
            return fontNames;
        }

        /// <summary>
        /// アップデート対象のProductModelリストを返す
        /// </summary>
        /// <param name="config">ローカル設定</param>
        /// <returns>アップデート対象のProductModel</returns>
        public static List<ProductInfo> GetUpdateProductModels(
                FontInstallerSetting.SettingType config)
        {
            // For each product with a serial token, fetches its license and keeps the fonts whose
            // server date is later than the date stored in config. A server error skips only that
            // product; any other exception yields an empty list.
            try
            {
                Dictionary<string, ProductInfo> productModels =
                        new Dictionary<string, ProductInfo>();

                foreach (var product in config.productInfos)
                {
                    List<ProductInfo.FontInfo> fontInfos =
                            new List<ProductInfo.FontInfo>();

                    if (product.serialToken != null)
                    {
                        ProductInfo serverProductInfo;
                        try
                        {
                            serverProductInfo = FontUtil.GetProductLisence(product.serialToken);
                        }
                        catch (BadResponseException)
                        {
                            //サーバーからエラーが返ってきた場合は処理をスキップして次の製品へ
                            continue;
                        }

                        foreach (var font in serverProductInfo?.FontInfos)
                        {
                            string localDateTime =
                                    FontInstallerSetting.SettingAction.GetLocalFontUpdateTime(
                                            config,
                                            serverProductInfo.SerialToken,
                                            font.FontName);

                            // If either date does not parse, the font is not treated as newer.
                            if (IsUpdate(font.UpdateDate, localDateTime))
                            {
                                // FontInstall writes the new date into config once the download
                                // succeeds; ExecProcessing saves it at the end of the pass.
                                fontInfos.Add(font);

                                if (!productModels.ContainsKey(product.serialToken))
                                {
                                    productModels.Add(serverProductInfo.SerialToken, serverProductInfo);
                                }
                            }
                        }

                        // After the loop, the stored product's FontInfos is replaced with just the
                        // newer fonts, so FontInstall downloads nothing else.
                        if (productModels.ContainsKey(product.serialToken))
                        {
                            productModels[serverProductInfo.SerialToken].FontInfos =
                                    fontInfos.ToArray();
                        }
                    }
                }

                return productModels.Values.ToList();
            }
            catch (Exception)
            {
                Dictionary<string, ProductInfo> productModels =
                        new Dictionary<string, ProductInfo>();
                return productModels.Values.ToList();
            }

        }

        /// <summary>
        /// アンインストール対象のフォント名リストを返す
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        private static List<ProductInfo.FontInfo> GetOverLimitFiles(FontInstallerSetting.SettingType config)
        {
            return GetFontNamesToDelete(config, FontFindingMode.Expired);
        }

        /// <summary>
        /// リネーム対象のフォント名リストを返す
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        private static List<ProductInfo.FontInfo> GetMismatchedFontNames(FontInstallerSetting.SettingType config)
        {
            return GetFontNamesToDelete(config, FontFindingMode.Mismatch);
        }

        private static List<ProductInfo.FontInfo> GetFontNamesToDelete(
                FontInstallerSetting.SettingType config,
                FontFindingMode mode)
        {
            // Builds one ProductInfo per configured product. Products whose lookup gives an empty
            // token, or that carry a serial or product delete flag, get an empty SerialToken. The
            // rest are replaced by the server license, with serialNo copied back. Products that
            // throw BadResponseException are left out of both sides.
            try
            {
                List<ProductInfo> productInfos = new List<ProductInfo>();
                List<ProductInfo> serverProductModels;
                List<ProductInfo> localProductModels;
                List<ProductInfo.FontInfo> fontNamesToDelete = new List<ProductInfo.FontInfo>();

                foreach (var item in config.productInfos)
                {
                    try
                    {
                        ProductInfo productInfo = ProductInfoUtil.GetProductInfo(item.serialNo);
                        if (string.Empty == productInfo.SerialToken
                                || productInfo.serialDelFlag
                                || productInfo.productDelFlag)
                        {
                            productInfo.SerialToken = string.Empty;
                            productInfos.Add(productInfo);
                        }
                        else
                        {
                            productInfo = FontUtil.GetProductLisence(item.serialToken);
                            productInfo.SerialNo = item.serialNo;
                            productInfos.Add(productInfo);
                        }
                    }
                    catch (BadResponseException)
                    {
                        // 通信失敗などで取得できなかった場合はリストに入れずスキップ
                    }
                }

                // Expired: products flagged with TimeLimitOver "1" form the removal side, and all
                // others form the keep side.
                if (mode == FontFindingMode.Expired)
                {
                    localProductModels = productInfos?.Where(r => IsExpirationOver(r.TimeLimitOver)).ToList();
                    serverProductModels =
                        productInfos?.Where(r => !IsExpirationOver(r.TimeLimitOver)).ToList();
                }
                else
                {
                    // Mismatch: products whose token was cleared above form the removal side.
                    localProductModels = productInfos?.Where(r => string.Empty == r.SerialToken).ToList();
                    serverProductModels =
                        productInfos?.Where(r => string.Empty != r.SerialToken).ToList();
                }

                // A removal-side font is listed only if no keep-side product has a font of that
                // name with Active "1". Example: expired product P has fonts X and Y, and valid
                // product Q has X active; only Y is listed.
                localProductModels.ForEach(p =>
                {
                    p.FontInfos.ToList().ForEach(
                        f =>
                        {
                            if (IsDeleteOK(serverProductModels, f.FontName))
                            {
                                if (!fontNamesToDelete.Contains<ProductInfo.FontInfo>(f))
                                {
                                    fontNamesToDelete.Add(f);
                                }
                            }
                        });

                    // ローカルのProductInfo情報を削除する
                    p.FontInfos = new ProductInfo.FontInfo[0];
                    // SelectFont gets the product with its emptied font list. Its failures are
                    // ignored so the other products and the result are unaffected.
                    try
                    {
                        FontUtil.SelectFont(p);
                    }
                    catch (Exception)
                    {
                    }
                });

                // For each configured product whose token is on the keep side, fetches the license
                // again. Each configured font that is not active there is listed, unless another
                // keep-side product has it active. A BadResponseException here is not caught per
                // product, so the outer catch returns an empty list.
                if (mode == FontFindingMode.Mismatch)
                {
                    foreach (var productXML in config.productInfos)
                    {
                        var serverProductInfo =
                            serverProductModels.Where(p => p.SerialToken == productXML.serialToken).ToList();
                        if (serverProductModels.Where(p => p.SerialToken == productXML.serialToken).Count() != 0)
                        {
                            serverProductInfo.ForEach(i =>
                            {
                                ProductInfo productInfoNew =
                                    FontUtil.GetProductLisence(i.SerialToken);
                                List<string> lisenceFontInfo = new List<string>();
                                productInfoNew.FontInfos.ToList().ForEach(e =>
                                {
                                    if (e.Active == "1")
                                    {
                                        lisenceFontInfo.Add(e.FontName);
                                    }
                                });
                                foreach (var f in productXML.fontInfos)
                                {
                                    if (!lisenceFontInfo.Contains(f.fontName)
                                        && IsDeleteOK(serverProductModels, f.fontName))
                                    {
                                        // FontType is the product's, as RegisterFont was given it.
                                        ProductInfo.FontInfo deleteFontInfo = new ProductInfo.FontInfo();
                                        deleteFontInfo.FontName = f.fontName;
                                        deleteFontInfo.FontFileName = f.fontFileName;
                                        deleteFontInfo.FontType = i.FontType;
                                        if (!fontNamesToDelete.Contains(deleteFontInfo))
                                        {
                                            fontNamesToDelete.Add(deleteFontInfo);
                                        }
                                    }
                                }
                            });
                        }
                    }
                }

                return fontNamesToDelete;
            }
            catch (Exception)
            {
                // Any other error gives an empty list, so the callers remove nothing.
                var emptyList = new List<ProductInfo.FontInfo>();
                return emptyList;
            }
        }


        /// <summary>
        /// UpdateDateがlocalDataTimeより新しいか判定
        /// </summary>
        /// <param name="serverDateTime">YYYY/MM/DD</param>
        /// <param name="localDateTime">YYYY/MM/DD</param>
        /// <returns>UpdateDateがlocalDataTimeより新しいか</returns>
        private static bool IsUpdate(string serverDateTime, string localDateTime)
        {
            // Parsing uses the current culture. The comparison is strictly later-than, so an equal
            // date is not an update.
            if (DateTime.TryParse(serverDateTime, out DateTime serverUpdateDate) &&
                    DateTime.TryParse(localDateTime, out DateTime localUpdateDate))
            {
                return serverUpdateDate > localUpdateDate;
            }
            else
            {
                return false;
            }
        }

        private static bool IsExpirationOver(string TimeLimitOver)
        {
            // Only the exact string "1" counts as expired; null or any other value means the
            // product is still valid.
            return TimeLimitOver == "1";
        }

        private static bool IsDeleteOK(List<ProductInfo> safeProducts, string targetFontName)
        {
            // Counts fonts with this name and Active "1" across the keep-side products. Deletion
            // is allowed only at zero, which includes an empty list.
            int fontCount = 0;

            safeProducts.ForEach(safeP =>
            {
                fontCount += safeP.FontInfos
                        .Where(safeF => safeF.FontName == targetFontName && safeF.Active == "1").Count();
            });

            return fontCount == 0;
        }
        #endregion
    }
}
