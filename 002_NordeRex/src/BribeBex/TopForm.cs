/*
 * Top menu of the font installer. The constructor makes sure the app folder and settings file
 * exist. Load starts a one-shot timer whose tick reads the settings, builds expiry notices for
 * each registered serial, shows them in batches of five, then saves the launch time. Each
 * activation rereads the settings to enable or disable the buttons. The buttons open the license
 * dialog or a login screen in the matching mode, and any exception is shown as an error dialog.
 */
using NordeRex;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BribeBex
{
    /// <summary>
    /// Members used here but not declared in this class, such as APP_NAME, openMessageOk,
    /// openDialog, isCloseClick and FormCloseCheck, come from BaseForm.
    /// </summary>
    public class TopForm : BaseForm
    {

        /// <summary>
        /// 有効期限日数 期限切れ
        /// </summary>
        private const int EXPIRED_NUM = -1;

        /// <summary>
        /// Added as the last line of every expiry notification, after the batch of product lines.
        /// </summary>
        private const string STATUS_MESSAGE = "\n\r有効期限については「ご利用状況確認」からもご確認いただけます。";

        /// <summary>
        /// コンポーネント変数
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button btnInstall;
        private System.Windows.Forms.Button btnUseCondition;
        private System.Windows.Forms.Button btnChangeRegistedInfo;
        private System.Windows.Forms.Button btnUnInstall;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.PictureBox pictureBox1;


        /// <summary>
        /// トップ画面クラス初期化
        /// </summary>
        public TopForm()
        {
            // The title and back colour set below replace the values the designer code assigns.
            InitializeComponent();

            // タイトル表示
            this.Text = APP_NAME;

            // 背景色
            this.BackColor = FORM_BACK_COLOR;

            //紐づくアプリフォルダがない場合は紐づくアプリフォルダを生成
            NordeRex.Setting.AppFolderCreate();

            // 起動時に設定ファイルが無ければ作成
            var settingAction = new FontInstallerSetting.SettingAction();
            // This runs before Load, so the settings file already exists when the timer tick and
            // Activated read it.
            settingAction.create();
        }


        /// <summary>
        /// トップ画面ロード
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TopForm_Load(object sender, EventArgs e)
        {
            // 有効期限メッセージ出力
            var timer = new System.Windows.Forms.Timer()
            {
                Interval = 100
            };
            // The check runs from the timer tick and not inside Load, so it starts only after Load
            // has returned.
            timer.Tick += ExpirationDateMsgTimerTick;
            timer.Start();
        }

        /// <summary>
        /// 有効期限メッセージ出力
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExpirationDateMsgTimerTick(object sender, EventArgs e)
        {

            // タイマー処理を終了
            var timer = sender as System.Windows.Forms.Timer;
            // The sender is the timer created in TopForm_Load; stopping and disposing it on the
            // first tick makes the check run once per form instance.
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
            }

            // 設定ファイル読み込み
            FontInstallerSetting.SettingAction settingAction = new FontInstallerSetting.SettingAction();
            // Exceptions from Read are not caught here, unlike the per-product lookups below.
            var settingConfig = settingAction.Read();

            // 有効期限通知メッセージ
            var msgListDic = new Dictionary<int, List<string>>();

            // 最終ランチ日時を取得
            DateTime lastAppLaunch;
            // If the stored launch time is missing or unparsable, it is treated as one day ago.
            // The "already expired last time" test below then suppresses only products that
            // expired more than a day before that.
            if (!DateTime.TryParse(settingConfig.lastAppLaunch, out lastAppLaunch))
            {
                // 昨日を設定
                lastAppLaunch = DateTime.Now.AddDays(-1);
            }

            // Any exception while fetching or parsing one product is swallowed by the empty catch,
            // so that product gets no notice and the others are still checked.
            for (var i = 0; i < settingConfig.productInfos.Length; i++)
            {
                try
                {
                    // 製品情報を取得
                    NordeRex.Model.ProductInfo productInfo = ProductInfoUtil.GetProductInfo(settingConfig.productInfos[i].serialNo);

                    if (productInfo.serialDelFlag || productInfo.productDelFlag)
                    {
                        // シリアル _ 改フォント削除フラグが有効であれば改フォントの期限切れはチェックしない
                        continue;
                    }
                    // 有効期限
                    DateTime dt = DateTime.MinValue;
                    //現在日付と有効期限を比較
                    if (DateTime.TryParse(productInfo.ExpirationLimit, out dt))
                    {

                        // TimeSpan.Days truncates toward zero. Expiry at midnight three days ahead
                        // gives 3. An expiry time of noon yesterday gives -0.5 days, so Days is 0
                        // and it is handled as expiring today.
                        var ts = dt - DateTime.Today;

                        // Products 31 or more days away produce no notice.
                        if (ts.Days > 30)
                        {//30日以上の場合何もしない
                            continue;
                        }
                        else if (ts.Days < 0)
                        {//期限切れ
                         // ※前回起動時に既に期限切れであれば通知しない

                            if ((lastAppLaunch - dt).Days > 0)
                            {
                                // If the previous launch was at least one whole day after the
                                // expiry, the expired notice was already shown then, so it is not
                                // repeated.
                                continue;
                            }

                            var msg = string.Format("{0}({1})の有効期限が過ぎました。",
                                                        productInfo.SerialNo,
                                                        productInfo.ProductName
                                                        );
                            // Every expired product shares the key -1, so in the descending sort
                            // below expired notices come after all the remaining-day notices.
                            if (msgListDic.ContainsKey(EXPIRED_NUM))
                            {
                                msgListDic[EXPIRED_NUM].Add(msg);
                            }
                            else
                            {
                                msgListDic.Add(EXPIRED_NUM, new List<string>() { msg });
                            }
                        }
                        else
                        {
                            var msg = string.Empty;
                            // Notices are raised only on days 30, 15 and 10, and on each of the
                            // last seven days. For example, 12 or 20 days left leave msg empty.
                            if (ts.Days == 30 || ts.Days == 15 || ts.Days == 10 || (ts.Days >= 1 && ts.Days <= 7))
                            {
                                msg = string.Format("{0}({1})の有効期限まで残り{2}日です。",
                                                            productInfo.SerialNo,
                                                            productInfo.ProductName,
                                                            ts.Days
                                                            );
                            }
                            else if (ts.Days == 0)
                            {
                                // ライセンスの期限が当日のものは別メッセージで表示
                                msg = string.Format("{0}({1})本日の23:59までとなります。",
                                                            productInfo.SerialNo,
                                                            productInfo.ProductName
                                                            );
                            }

                            // Days without a notice leave msg empty and add nothing to the
                            // dictionary.
                            if (!string.IsNullOrWhiteSpace(msg))
                            {
                                if (msgListDic.ContainsKey(ts.Days))
                                {
                                    msgListDic[ts.Days].Add(msg);
                                }
                                else
                                {
                                    msgListDic.Add(ts.Days, new List<string>() { msg });
                                }
                            }
                        }
                    }

                }
                catch
                {
                }
            }

            // Messages are flushed in groups of five, sorted from most days left to expired. With
            // seven messages, the first dialog shows five lines plus STATUS_MESSAGE, and the
            // leftover two are shown by the block after the loop.
            var msgList = new List<string>();
            // 残り日数が多いものから表示
            msgListDic.Keys.OrderByDescending(key => key).ToList().ForEach(key =>
            {

                // １つの通知に５つまで表示するように
                msgListDic[key].ForEach(val =>
                {

                    msgList.Add(val);
                    // The count is checked right after each add, so it reaches 5 before
                    // STATUS_MESSAGE makes it 6, and Clear resets it for the next batch.
                    if (msgList.Count == 5)
                    {

                        //有効期限に関して下部に表示させる文章はここに記載。
                        msgList.Add(STATUS_MESSAGE); 

                        openMessageOk(string.Join(Environment.NewLine, msgList), "通知");
                        msgList.Clear();
                    }
                });
            });

            // 残りがあったら出す
            if (0 < msgList.Count)
            {

                //有効期限に関して下部に表示させる文章はここに記載。
                msgList.Add(STATUS_MESSAGE);

                openMessageOk(string.Join(Environment.NewLine, msgList), "通知");
                msgList.Clear();
            }

            // 最終ランチを更新
            settingConfig.lastAppLaunch = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            // The launch time is saved even when no notice was shown. The next run compares
            // expiries against this time.
            settingAction.save(settingConfig);
        }


        /// <summary>
        /// インストールボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInstall_Click(object sender, EventArgs e)
        {
            // The dialog is disposed when openDialog returns, so no state can be read from it
            // afterwards.
            using (var useLicenseForm = new UseLicenseForm())
            {
                openDialog(useLicenseForm, this);
            };
        }

        /// <summary>
        /// ご利用状況確認ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUseCondition_Click(object sender, EventArgs e)
        {
            try
            {
                // A failure to open the login screen is shown as an error dialog instead of ending
                // the app.
                ScreenManager.OpenLogin(LoginForm.LoginModeType.UseCondition, this);
            }
            catch (Exception ex)
            {
                OpenMessageError(ex.Message, "エラー");
            }
        }


        /// <summary>
        /// 登録情報変更ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnChangeRegistedInfo_Click(object sender, EventArgs e)
        {
            try
            {
                ScreenManager.OpenLogin(LoginForm.LoginModeType.InputUserInfo, this);
            }
            catch (Exception ex)
            {
                OpenMessageError(ex.Message, "エラー");
            }
        }

        /// <summary>
        /// アンインストールボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUnInstall_Click(object sender, EventArgs e)
        {
            try
            {
                ScreenManager.OpenLogin(LoginForm.LoginModeType.Uninstall, this);
            }
            catch (Exception ex)
            {
                OpenMessageError(ex.Message, "エラー");
            }
        }

        /// <summary>
        /// アクティベート
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TopForm_Activated(object sender, EventArgs e)
        {
            //設定ファイルを読み込み
            FontInstallerSetting.SettingAction settingAction = new FontInstallerSetting.SettingAction();
            // The settings are reread on every activation, so returning from a login or install
            // dialog picks up a newly saved or cleared access token.
            var settingConfig = settingAction.Read();

            // ログインしていない場合、ご利用状況、登録情報の変更を無効化
            if (string.IsNullOrEmpty(settingConfig.accessToken))
            {
                btnUseCondition.Enabled = false;
                btnChangeRegistedInfo.Enabled = false;
                btnUnInstall.Enabled = false;
            }
            else
            {
                btnUseCondition.Enabled = true;
                // Changing registered info also needs at least one product with installed fonts,
                // decided by IsFontInstalled.
                btnChangeRegistedInfo.Enabled = IsFontInstalled(settingConfig);
                btnUnInstall.Enabled = true;
            }

            // Both Activated and Shown set isCloseClick back to true.
            isCloseClick = true;
        }

        /// <summary>
        /// Returns true as soon as any product has a non-empty fontInfos array. A null config, null
        /// productInfos, an empty product list, or only null or empty font arrays give false.
        /// </summary>
        private bool IsFontInstalled(FontInstallerSetting.SettingType config)
        {
            if (config == null || config.productInfos == null)
            {
                return false;
            }

            for (var i = 0; i < config.productInfos.Length; i++)
            {
                if (config.productInfos[i].fontInfos != null && config.productInfos[i].fontInfos.Length > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 閉じる処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TopForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The closing decision is left entirely to the base class's FormCloseCheck.
            FormCloseCheck(sender, e);
        }

        private void TopForm_Shown(object sender, EventArgs e)
        {
            isCloseClick = true;
        }

        /// <summary>
        /// リソースをクリーンアップする。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、それ以外の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region フォームデザイナで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。 
        /// このメソッドの内容を     
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TopForm));
            this.btnInstall = new System.Windows.Forms.Button();
            this.btnUseCondition = new System.Windows.Forms.Button();
            this.btnChangeRegistedInfo = new System.Windows.Forms.Button();
            this.btnUnInstall = new System.Windows.Forms.Button();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnInstall
            // 
            this.btnInstall.BackColor = System.Drawing.Color.Transparent;
            this.btnInstall.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnInstall.BackgroundImage")));
            this.btnInstall.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnInstall.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnInstall.FlatAppearance.BorderSize = 0;
            this.btnInstall.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btnInstall.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btnInstall.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnInstall.Font = new System.Drawing.Font("メイリオ", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.btnInstall.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.btnInstall.Location = new System.Drawing.Point(70, 120);
            this.btnInstall.Margin = new System.Windows.Forms.Padding(2);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(320, 230);
            this.btnInstall.TabIndex = 3;
            this.btnInstall.Text = "新規・追加インストール\r\n年間ライセンス更新";
            this.btnInstall.UseVisualStyleBackColor = false;
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // btnUseCondition
            // 
            this.btnUseCondition.BackColor = System.Drawing.Color.Transparent;
            this.btnUseCondition.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnUseCondition.BackgroundImage")));
            this.btnUseCondition.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnUseCondition.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnUseCondition.FlatAppearance.BorderSize = 0;
            this.btnUseCondition.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btnUseCondition.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btnUseCondition.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUseCondition.Font = new System.Drawing.Font("メイリオ", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnUseCondition.ForeColor = System.Drawing.SystemColors.Window;
            this.btnUseCondition.Location = new System.Drawing.Point(430, 120);
            this.btnUseCondition.Margin = new System.Windows.Forms.Padding(2);
            this.btnUseCondition.Name = "btnUseCondition";
            this.btnUseCondition.Size = new System.Drawing.Size(300, 60);
            this.btnUseCondition.TabIndex = 4;
            this.btnUseCondition.Text = "ご利用状況確認";
            this.btnUseCondition.UseVisualStyleBackColor = false;
            this.btnUseCondition.Click += new System.EventHandler(this.btnUseCondition_Click);
            // 
            // btnChangeRegistedInfo
            // 
            this.btnChangeRegistedInfo.BackColor = System.Drawing.Color.Transparent;
            this.btnChangeRegistedInfo.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnChangeRegistedInfo.BackgroundImage")));
            this.btnChangeRegistedInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnChangeRegistedInfo.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnChangeRegistedInfo.FlatAppearance.BorderSize = 0;
            this.btnChangeRegistedInfo.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btnChangeRegistedInfo.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btnChangeRegistedInfo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnChangeRegistedInfo.Font = new System.Drawing.Font("メイリオ", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnChangeRegistedInfo.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.btnChangeRegistedInfo.Location = new System.Drawing.Point(430, 205);
            this.btnChangeRegistedInfo.Margin = new System.Windows.Forms.Padding(2);
            this.btnChangeRegistedInfo.Name = "btnChangeRegistedInfo";
            this.btnChangeRegistedInfo.Size = new System.Drawing.Size(300, 60);
            this.btnChangeRegistedInfo.TabIndex = 5;
            this.btnChangeRegistedInfo.Text = "登録情報変更";
            this.btnChangeRegistedInfo.UseVisualStyleBackColor = false;
            this.btnChangeRegistedInfo.Click += new System.EventHandler(this.btnChangeRegistedInfo_Click);
            // 
            // btnUnInstall
            // 
            this.btnUnInstall.BackColor = System.Drawing.Color.Transparent;
            this.btnUnInstall.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnUnInstall.BackgroundImage")));
            this.btnUnInstall.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnUnInstall.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnUnInstall.FlatAppearance.BorderSize = 0;
            this.btnUnInstall.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btnUnInstall.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btnUnInstall.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUnInstall.Font = new System.Drawing.Font("メイリオ", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnUnInstall.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.btnUnInstall.Location = new System.Drawing.Point(430, 290);
            this.btnUnInstall.Margin = new System.Windows.Forms.Padding(2);
            this.btnUnInstall.Name = "btnUnInstall";
            this.btnUnInstall.Size = new System.Drawing.Size(300, 60);
            this.btnUnInstall.TabIndex = 6;
            this.btnUnInstall.Text = "アンインストール";
            this.btnUnInstall.UseVisualStyleBackColor = false;
            this.btnUnInstall.Click += new System.EventHandler(this.btnUnInstall_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.BackgroundImage = global::BribeBex.Properties.Resources.logo;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.Location = new System.Drawing.Point(50, 35);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(216, 48);
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // TopForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = global::BribeBex.Properties.Resources.background;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(800, 400);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnUnInstall);
            this.Controls.Add(this.btnChangeRegistedInfo);
            this.Controls.Add(this.btnUseCondition);
            this.Controls.Add(this.btnInstall);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "TopForm";
            this.Padding = new System.Windows.Forms.Padding(68, 120, 68, 48);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "pelsalia font インストーラー";
            this.Activated += new System.EventHandler(this.TopForm_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TopForm_FormClosing);
            this.Load += new System.EventHandler(this.TopForm_Load);
            this.Shown += new System.EventHandler(this.TopForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
