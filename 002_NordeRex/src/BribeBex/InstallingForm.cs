/*
 * Shows a progress window while the fonts of one or more products are installed or uninstalled on
 * a BackgroundWorker thread. Load totals the fonts and starts the worker. DoWork runs execInstall
 * or execUninstall, and these push percentages through ReportProgress to the bar and label on the
 * UI thread. A failing worker method leaves its text in _lastThreadErrMessage. RunWorkerCompleted
 * treats any final bar value other than 100 as failure, shows that text and closes back to a
 * selection form; on success it opens InstalledForm or UninstalledForm instead.
 */
using BribeBex.Properties;
using NordeRex;
using NordeRex.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using FontInstallerSetting;

namespace BribeBex
{
    public class InstallingForm : BaseForm
    {
        /// <summary>
        /// Set by the constructors and read by Load, DoWork and RunWorkerCompleted to pick the
        /// uninstall wording, the work to run and the next form.
        /// </summary>
        private bool IsUninstallMode;

        /// <summary>
        /// Written on the worker thread by execInstall or execUninstall, and read on the UI thread
        /// in RunWorkerCompleted after the worker has finished.
        /// </summary>
        private string _lastThreadErrMessage = "";

        /// <summary>
        /// The products to work on. The single-product constructor wraps its argument in a
        /// one-element array, so every loop here deals only with arrays.
        /// </summary>
        private ProductInfo[] selectProductInfo;

        private int loopCnt = 0;

        private System.ComponentModel.IContainer components = null;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// Once the form is disposed, an empty CreateParams is returned without touching the base.
        /// Otherwise one extra window-class style bit is ORed onto the base values.
        /// </summary>
        protected override CreateParams CreateParams
        {
            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
            get
            {
                if (IsDisposed)
                {
                    return new CreateParams();
                }

                CreateParams cp = base.CreateParams;
                cp.ClassStyle |= 0x200;
                return cp;
            }
        }

        /// <summary>
        /// Text is set after InitializeComponent, so APP_NAME replaces the title that the designer
        /// code assigns.
        /// </summary>
        public InstallingForm()
        {
            InitializeComponent();

            Text = BaseForm.APP_NAME;
            BackColor = BaseForm.FORM_BACK_COLOR;
        }

        public InstallingForm(ProductInfo product_info, bool IsUninstall = false) : this()
        {
            IsUninstallMode = IsUninstall;

            selectProductInfo = new ProductInfo[1];
            selectProductInfo[0] = product_info;
        }

        public InstallingForm(ProductInfo[] product_info, bool IsUninstall = false) : this()
        {
            IsUninstallMode = IsUninstall;

            selectProductInfo = product_info;
        }

        /// <summary>
        /// The designer text is the install message, so only uninstall mode swaps it here. The
        /// worker is started last, after the bar has its 0–100 range.
        /// </summary>
        private void InstallingForm_Load(object sender, EventArgs e)
        {
            if (IsUninstallMode == true)
            {
                lblMessage.Text = "書体のアンインストール中です。PCの電源を切らないでください。";
            }

            foreach (ProductInfo product_info in selectProductInfo)
            {
                loopCnt += product_info.FontInfos.Length;
            }
            // The font total of all products: with 2 products of 3 and 5 fonts, loopCnt is 8.
            // execInstall divides by it only while it installs a font, so it is nonzero then.

            lblProgress.Text = "0% 完了";
            progressBar.Value = 0;
            progressBar.Minimum = 0;
            progressBar.Maximum = 100;

            backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread, so it touches no controls directly; ReportProgress carries
        /// percentages over to ProgressChanged. The report of 100 is the success signal that
        /// RunWorkerCompleted later reads back from the bar.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            backgroundWorker1.ReportProgress(0);

            bool r = false;

            if (IsUninstallMode == true)
            {
                r = execUninstall();
            }
            else
            {
                r = execInstall();
            }

            if (r == false)
            {
                // エラー

                Invoke(new MethodInvoker(delegate()
                { }));
            }

            if (r == true)
            {
                // 成功

                backgroundWorker1.ReportProgress(100);
            }
        }

        /// <summary>
        /// Runs on the UI thread. The same percentage drives both the bar and the "% 完了" label.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
            lblProgress.Text = e.ProgressPercentage.ToString() + "% 完了";
        }

        /// <summary>
        /// Success is judged from the bar, not from a result value. DoWork reports 100 only after a
        /// true result, and the reports from execUninstall itself stay below 100.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if(progressBar.Value != 100)
            {
                // The failing mode decides which form name goes into BaseForm.returnValueFormName
                // before this form closes itself.
                OpenMessageError(_lastThreadErrMessage, "エラー");

                if (IsUninstallMode == true)
                {
                    BaseForm.returnValueFormName = "UninstallFontForm";
                }
                else
                {
                    BaseForm.returnValueFormName = "SelectFontForm";
                }
                
                this.isFormBack = true;
                this.returnValue = true;
                BaseForm.isCloseClick = false;
                this.Close();
                return;
            }

            // On success, the result form that matches the mode is opened through openDialog, with
            // this form passed along.
            BaseForm f = null;
            if (IsUninstallMode == true)
            {
                f = new UninstalledForm();
            }
            else
            {
                f = new InstalledForm();
            }
            this.openDialog(f, this);
        }

        /// <summary>
        /// Reads the settings once. Then, for each font of each selected product, it skips the
        /// font, installs it from an encrypted cache file, or downloads it, and it saves the
        /// settings after every font. fontName tracks the font in progress so that the catch blocks
        /// can name it; it is still empty if a license lookup fails first.
        /// </summary>
        private bool execInstall()
        {
            string fontName = "";
            try
            {
                SettingAction sa = new SettingAction();
                SettingType mapSetting = sa.Read();

                // Fonts that are already active on the server license, with every file present
                // under InstallPath, are skipped below. Dictionary.Add throws on a font name met
                // twice, which ends in the last catch and fails the run.
                Dictionary<string, ProductInfo.FontInfo> updateFontName = new Dictionary<string, ProductInfo.FontInfo>();
                // 追加インストールした製品の既存インストール済み書体をアップデート対象にする
                foreach (ProductInfo info in selectProductInfo)
                {
                    ProductInfo license = FontUtil.GetProductLisence(info.SerialToken);
                    foreach (ProductInfo.FontInfo i in license.FontInfos)
                    {
                        if (i.Active == "1" && hasFontFile(i.FontFileName) == "1")
                        {
                            updateFontName.Add(i.FontName,  i);
                        }
                    }
                }

                int p = 0;

                foreach (ProductInfo product in selectProductInfo)
                {
                    foreach (ProductInfo.FontInfo font in product.FontInfos)
                    {
                        Trace.WriteLine(string.Format("Installing start:{0}", font.FontName));
                        fontName = font.FontName;

                        // A skipped font does not advance p, so its share of the progress is never
                        // shown. With 8 fonts and 2 skipped, the last per-font report is 100 * 6 /
                        // 8 = 75, and DoWork then supplies 100.
                        if (updateFontName.ContainsKey(font.FontName) == true)
                        {
                            // 更新なし
                            continue;
                        }

                        // 書体の更新
                        SettingType.ProductInfo si = mapSetting?.productInfos?.Where(r => r.serialToken == product.SerialToken).FirstOrDefault();
                        SettingType.FontInfo sf = si?.fontInfos?.Where(r => r.fontName == font.FontName).FirstOrDefault();

                        var f = string.Format("{0}\\{1}{2}", Setting.cachePath,
                            sf?.catchZipFile, ".enc");
                        // The ?. chain lets a missing settings object, product entry or font entry
                        // give sf == null. string.IsNullOrEmpty then sends that font to the
                        // download branch. A cache entry "abc" is looked up as cachePath\abc.enc.
                        if(string.IsNullOrEmpty(sf?.catchZipFile) || System.IO.File.Exists(f) == false)
                        {
                            // ダウンロードから更新
                            Trace.WriteLine(string.Format("Install from download"));
                            FontResourceUtil.DownloadFont(mapSetting, font.FontName, product.SerialToken, font.Salt, font.UpdateDate, font.FontType);
                            FontInstallWithRegistry.ChangeACL();
                        }
                        else
                        {
                            Trace.WriteLine(string.Format("Install from cache"));
                            var infile = string.Format("{0}\\{1}{2}", Setting.cachePath, 
                                sf.catchZipFile, ".enc");
                            var outfile = string.Format("{0}\\{1}", Setting.tempPath, sf.catchZipFile);
                            // The decrypted file goes to tempPath under the cache entry's name
                            // without ".enc". It is deleted after its contents are unpacked and
                            // registered.
                            var zipfile = FontsDecrypt.DecryptFontDataFromFile(infile, outfile, font.Salt);
                            FontsDecrypt.UnzipFile(zipfile);

                            int fIndex = 0;
                            // Every file left at the top level of the pending-update folder is
                            // registered under this font's name, each under the next fIndex.
                            foreach (var fname in Directory.GetFiles(Setting.pendingUpdatePath, "*.*", SearchOption.TopDirectoryOnly))
                            {
                                FontInstallWithRegistry.RegisterFont(fname, font.FontName, fIndex++, font.FontType);
                                FontInstallWithRegistry.ChangeACL();
                            }

                            File.Delete(zipfile);
                        }
                        // A font with no settings entry gets a new one, with an empty cache name
                        // and the current local time plus offset, appended to its product's list.
                        if (sf == null)
                        {
                            sf = new SettingType.FontInfo(); 
                            sf.fontName = font.FontName;
                            sf.fontFileName = font.FontFileName;
                            sf.fontUpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
                            sf.catchZipFile = "";
                            si.fontInfos = si.fontInfos.Append(sf);
                        }

                        // Saving inside the loop keeps each finished font recorded even if a later
                        // font fails.
                        sa.save(mapSetting);

                        // 表示チェック
                        FontUtil.SelectFont(font.FontName, product.SerialToken, false);

                        // Integer division: for example, p = 3 and loopCnt = 8 gives 300 / 8 = 37.
                        // This report never supplies the final 100; only DoWork sends that, on
                        // success.
                        var complete = 100 * (++p) / loopCnt;
                        backgroundWorker1.ReportProgress(complete);
                        Trace.WriteLine(string.Format("Installing end:{0}", font.FontName));
                    }
                }
            }
            catch (DownloadFontException ex)
            {
                // The first two exception types pass on their own message text. Every later catch
                // writes fixed text that names fontName, with a hint that fits the failure:
                // storage, connection, or both. The general Exception catch has to stay last,
                // because C# rejects a catch placed after a more general one.
                Trace.WriteLine(ex);
                _lastThreadErrMessage = ex.Message;
                return false;
            }
            catch (BadResponseException ex)
            {
                Trace.WriteLine(ex);
                _lastThreadErrMessage = ex.Message;
                return false;
            }
            catch (MoveFontException ex)
            {
                Trace.WriteLine(ex);
                _lastThreadErrMessage = "「" + fontName + "」をインストール中にエラーが発生しました。\nファイルの書き込み権限やストレージの空き容量を確認して再度お試しください。";
                return false;
            }
            catch (WebException ex)
            {
                Trace.WriteLine(ex);
                _lastThreadErrMessage = "「" + fontName + "」をインストール中にエラーが発生しました。\nインターネット接続を確認して再度お試しください。";
                return false;
            }
            catch (ProtocolViolationException ex)
            {
                Trace.WriteLine(ex);
                _lastThreadErrMessage = "「" + fontName + "」をインストール中にエラーが発生しました。\nインターネット接続を確認して再度お試しください。";
                return false;
            }
            catch (IOException ex)
            {
                Trace.WriteLine(ex);
                _lastThreadErrMessage = "「" + fontName + "」をインストール中にエラーが発生しました。\nストレージの空き容量を確認して再度お試しください。";
                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                _lastThreadErrMessage = "「" + fontName + "」をインストール中にエラーが発生しました。\nインターネット接続やストレージの空き容量を確認して再度お試しください。";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fetches the licenses of every product in the settings before removing anything, so a
        /// network failure returns false with nothing unregistered. Then the fonts of the selected
        /// products are unregistered, except names that are still active in some product that is
        /// not being uninstalled.
        /// </summary>
        private bool execUninstall()
        {
            // The 10 shown here is replaced by 0 when the first product's report below is sent.
            backgroundWorker1.ReportProgress(10, "");

            int p = 0;

            SettingAction sa = new SettingAction();
            SettingType mapSetting = sa.Read();

            // サーバからライセンス情報の取得
            Dictionary<string, ProductInfo> licenseInfo = new Dictionary<string, ProductInfo>();
            foreach (SettingType.ProductInfo pi in mapSetting.productInfos)
            {
                try
                {
                    ProductInfo license = FontUtil.GetProductLisence(pi.serialToken);

                    // When products share a serial, the first license fetched is kept.
                    if (licenseInfo.ContainsKey(license.SerialToken) == false)
                    {
                        licenseInfo.Add(license.SerialToken, license);
                    }
                }
                catch (WebException)
                {
                    _lastThreadErrMessage = "アンインストール中にエラーが発生しました。\nインターネット接続を確認して再度お試しください。";
                    return false;
                }
                catch (Exception ex)
                {
                    _lastThreadErrMessage = ex.Message;
                    return false;
                }
            }

            // 削除しない書体リスト取得
            List<string> undelFontNames = new List<string>();
            // For example, uninstalling product A, whose font X is also active under kept product
            // B, puts X in this list. X stays registered, while A's record of X is still dropped.
            foreach (var licenseProduct in licenseInfo.Values)
            {
                if (selectProductInfo.Where(dp => dp.SerialToken == licenseProduct.SerialToken).Any() == false)
                {
                    licenseProduct.FontInfos.ToList().ForEach(f =>
                    {
                        // アクティブの書体を抽出
                        if (f.Active == "1")
                        {
                            undelFontNames.Add(f.FontName);
                        }
                    });
                }
            }
            undelFontNames = undelFontNames.Distinct().ToList();

            // 削除書体のアンインストール
            foreach (ProductInfo product in selectProductInfo)
            {
                ProductInfo license = licenseInfo[product.SerialToken];

                // Computed before p is incremented, so each report is the share of products
                // already done. With 4 products the reports are 0, 25, 50 and 75.
                int d = 100 * p / selectProductInfo.Length;
                p++;
                backgroundWorker1.ReportProgress(d, "");

                foreach (ProductInfo.FontInfo deleteF in product.FontInfos)
                {
                    try
                    {
                        // The font is removed from the license whether or not it gets
                        // unregistered, and inactive entries are dropped after it. This trimmed
                        // license is what FontUtil.SelectFont(license) receives below.
                        List<ProductInfo.FontInfo> fontInfos = license.FontInfos.ToList();
                        fontInfos.RemoveAll(r => r.FontName == deleteF.FontName);
                        license.FontInfos = fontInfos.ToArray();

                        // 削除しない書体リストに存在するかチェック
                        if (undelFontNames.Contains(deleteF.FontName) == false)
                        {
                            Trace.WriteLine(string.Format("Uninstall font name:{0} font filename:{1}", deleteF.FontName, deleteF.FontFileName));
                            FontInstallWithRegistry.UnRegisterFont(deleteF.FontName, deleteF.FontFileName, deleteF.FontType);

                            // 表示チェック
                            FontUtil.SelectFont(deleteF.FontName, product.SerialToken, true);
                        }

                        // 非アクティブの書体情報削除
                        fontInfos.RemoveAll(r => r.Active == "0");
                        license.FontInfos = fontInfos.ToArray();
                    }
                    catch (Exception)
                    {
                        // A failure on one font is shown through Invoke on the UI thread, and the
                        // loop moves on to the next font.
                        Invoke(new MethodInvoker(() =>
                        {
                            ShowErr($"ファイル削除に失敗しました。(ファイル名：{deleteF.FontName})");
                        }));
                    }
                }

                // デバイスにファイルが存在しない書体情報は非アクティブにする
                try
                {
                    FontUtil.SelectFont(license);
                }
                catch (Exception ex)
                {
                    // A failure here stops the whole uninstall, so the remaining products are not
                    // processed.
                    Invoke(new MethodInvoker(() =>
                    {
                        ShowErr(ex.Message);
                    }));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Closing is handed to BaseForm's FormCloseCheck with the same arguments.
        /// </summary>
        private void InstallingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.FormCloseCheck(sender, e);
        }

        /// <summary>
        /// Returns "1" only when every "|"-separated name in FontFileName exists under InstallPath,
        /// matching the "1"/"0" strings used for Active. For "a.otf|b.otf", a missing b.otf gives
        /// "0". An empty name checks a path ending in InstallPath's separator, for which
        /// File.Exists returns false.
        /// </summary>
        private string hasFontFile(string FontFileName)
        {
            bool findF = true;
            foreach (var n in FontFileName.Split("|"))
            {
                if (System.IO.File.Exists(string.Format("{0}\\{1}", Setting.InstallPath, n)) == false)
                {
                    findF = false;
                    break;
                }
            }

            if(findF == false)
            {
                return "0";
            }

            return "1";
        }

        /// <summary>
        /// Releases the designer container, which owns timer1, before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. WorkerReportsProgress must stay true, because ReportProgress throws
        /// InvalidOperationException otherwise. The three worker events connect DoWork,
        /// ProgressChanged and RunWorkerCompleted to this form's handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallingForm));
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.lblMessage = new System.Windows.Forms.Label();
            this.lblProgress = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.BackColor = System.Drawing.Color.Transparent;
            this.lblMessage.Font = new System.Drawing.Font("メイリオ", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblMessage.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.lblMessage.Location = new System.Drawing.Point(50, 100);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(434, 23);
            this.lblMessage.TabIndex = 7;
            this.lblMessage.Text = "書体のインストール中です。PCの電源を切らないでください。";
            // 
            // lblProgress
            // 
            this.lblProgress.AutoSize = true;
            this.lblProgress.BackColor = System.Drawing.Color.Transparent;
            this.lblProgress.Font = new System.Drawing.Font("メイリオ", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblProgress.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.lblProgress.Location = new System.Drawing.Point(125, 220);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(95, 23);
            this.lblProgress.TabIndex = 15;
            this.lblProgress.Text = "XXX % 完了";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(125, 250);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(550, 15);
            this.progressBar.TabIndex = 16;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.BackgroundImage = global::BribeBex.Properties.Resources.logo;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.Location = new System.Drawing.Point(40, 25);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(135, 30);
            this.pictureBox1.TabIndex = 17;
            this.pictureBox1.TabStop = false;
            // 
            // InstallingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = global::BribeBex.Properties.Resources.background;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(800, 400);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.lblMessage);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "InstallingForm";
            this.Padding = new System.Windows.Forms.Padding(47, 100, 47, 0);
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Nova Type インストーラー";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.InstallingForm_FormClosing);
            this.Load += new System.EventHandler(this.InstallingForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
