/*
 * Lists each product in the setting file as one row of a details-view ListView, showing its name,
 * serial number, expiry and fonts used against the limit. The Load handler reads the settings once
 * and passes each product's serial number to ProductInfoUtil.GetProductInfo. The back button sets
 * isFormBack, so closing skips FormCloseCheck.
 */
using NordeRex;
using System;
using System.Windows.Forms;

namespace BribeBex
{
    /// <summary>
    /// ご利用状況確認画面
    /// </summary>
    public class UseConditionForm : BaseForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView lvProducts;
        private System.Windows.Forms.ColumnHeader colProductName;
        private System.Windows.Forms.ColumnHeader colSerialNo;
        private System.Windows.Forms.ColumnHeader colExpirationLimit;
        private System.Windows.Forms.ColumnHeader colFonts;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// ご利用状況確認画面初期化
        /// </summary>
        public UseConditionForm()
        {
            InitializeComponent();

            this.Text = APP_NAME;
            this.BackColor = FORM_BACK_COLOR;
        }

        /// <summary>
        /// 設定ファイルの製品ごとにライセンス情報を表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UseConditionForm_Load(object sender, EventArgs e)
        {
            var settingConfig = new FontInstallerSetting.SettingAction().Read();
            try
            {
                // Rows are added in setting-file order; an exception ends the loop, keeps the rows
                // already added and shows the message.
                foreach (var product in settingConfig.productInfos)
                {
                    var productInfo = ProductInfoUtil.GetProductInfo(product.serialNo);
                    // The four strings match, in order, the four columns added in
                    // InitializeComponent; the last reads e.g. "3 / 10" for FontsUsed 3 and
                    // FontsLimit 10.
                    lvProducts.Items.Add(new ListViewItem(new[] {
                        productInfo.ProductName,
                        productInfo.SerialNo,
                        productInfo.ExpirationLimit,
                        $"{productInfo.FontsUsed} / {productInfo.FontsLimit}"
                    }));
                }
            }
            catch (Exception ex)
            {
                OpenMessageError(ex.Message, "エラー");
            }
        }

        /// <summary>
        /// 戻るボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, EventArgs e)
        {
            // Marks this close as a deliberate return so the FormClosing handler skips
            // FormCloseCheck.
            isFormBack = true;
            Close();
        }

        private void UseConditionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!isFormBack)
            {
                // Closes from elsewhere, such as the title bar, are passed to FormCloseCheck with
                // the event args.
                FormCloseCheck(sender, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region フォームデザイナで生成されたコード

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UseConditionForm));
            this.label1 = new System.Windows.Forms.Label();
            this.lvProducts = new System.Windows.Forms.ListView();
            this.colProductName = new System.Windows.Forms.ColumnHeader();
            this.colSerialNo = new System.Windows.Forms.ColumnHeader();
            this.colExpirationLimit = new System.Windows.Forms.ColumnHeader();
            this.colFonts = new System.Windows.Forms.ColumnHeader();
            this.btnBack = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("メイリオ", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.label1.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.label1.Location = new System.Drawing.Point(50, 75);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.label1.Text = "ご利用状況確認";
            // 
            // colProductName - colFonts
            // 
            this.colProductName.Text = "製品名";
            this.colProductName.Width = 220;
            this.colSerialNo.Text = "シリアル番号";
            this.colSerialNo.Width = 180;
            this.colExpirationLimit.Text = "有効期限";
            this.colExpirationLimit.Width = 180;
            this.colFonts.Text = "使用書体数 / 上限";
            this.colFonts.Width = 116;
            // 
            // lvProducts
            // 
            this.lvProducts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colProductName, this.colSerialNo, this.colExpirationLimit, this.colFonts });
            this.lvProducts.Font = new System.Drawing.Font("メイリオ", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lvProducts.FullRowSelect = true;
            this.lvProducts.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvProducts.Location = new System.Drawing.Point(50, 110);
            this.lvProducts.MultiSelect = false;
            this.lvProducts.Name = "lvProducts";
            this.lvProducts.Size = new System.Drawing.Size(700, 400);
            this.lvProducts.TabIndex = 1;
            this.lvProducts.View = System.Windows.Forms.View.Details;
            // 
            // btnBack
            // 
            this.btnBack.BackColor = System.Drawing.Color.Transparent;
            this.btnBack.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnBack.BackgroundImage")));
            this.btnBack.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnBack.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnBack.FlatAppearance.BorderSize = 0;
            this.btnBack.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btnBack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btnBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnBack.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnBack.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.btnBack.Location = new System.Drawing.Point(50, 530);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(120, 40);
            this.btnBack.TabIndex = 2;
            this.btnBack.Text = "戻　る";
            this.btnBack.UseVisualStyleBackColor = false;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.BackgroundImage = global::BribeBex.Properties.Resources.logo;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.Location = new System.Drawing.Point(40, 25);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(135, 30);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // UseConditionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = global::BribeBex.Properties.Resources.background;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.lvProducts);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "UseConditionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UseConditionForm_FormClosing);
            this.Load += new System.EventHandler(this.UseConditionForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
