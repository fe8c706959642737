namespace BribeBex
{
    partial class ReissurePasswordForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReissurePasswordForm));
            label2 = new Label();
            txtIDMailaddress = new TextBox();
            btnSendMail = new Button();
            btnBack = new Button();
            label3 = new Label();
            label4 = new Label();
            label1 = new Label();
            label5 = new Label();
            pictureBox1 = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.BackColor = Color.Transparent;
            label2.Font = new Font("メイリオ", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            label2.ForeColor = SystemColors.HighlightText;
            label2.Location = new Point(50, 193);
            label2.Name = "label2";
            label2.Size = new Size(122, 24);
            label2.TabIndex = 1;
            label2.Text = "メールアドレス";
            // 
            // txtIDMailaddress
            // 
            txtIDMailaddress.Font = new Font("メイリオ", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            txtIDMailaddress.Location = new Point(210, 188);
            txtIDMailaddress.Name = "txtIDMailaddress";
            txtIDMailaddress.Size = new Size(540, 31);
            txtIDMailaddress.TabIndex = 1;
            // 
            // btnSendMail
            // 
            btnSendMail.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnSendMail.BackColor = Color.Transparent;
            btnSendMail.BackgroundImage = (Image)resources.GetObject("btnSendMail.BackgroundImage");
            btnSendMail.BackgroundImageLayout = ImageLayout.Stretch;
            btnSendMail.FlatAppearance.BorderColor = Color.Black;
            btnSendMail.FlatAppearance.BorderSize = 0;
            btnSendMail.FlatAppearance.MouseDownBackColor = Color.Gray;
            btnSendMail.FlatAppearance.MouseOverBackColor = Color.Gray;
            btnSendMail.FlatStyle = FlatStyle.Flat;
            btnSendMail.Font = new Font("メイリオ", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            btnSendMail.ForeColor = SystemColors.Window;
            btnSendMail.Location = new Point(630, 330);
            btnSendMail.Name = "btnSendMail";
            btnSendMail.Size = new Size(120, 40);
            btnSendMail.TabIndex = 2;
            btnSendMail.Text = "送　信";
            btnSendMail.UseVisualStyleBackColor = false;
            btnSendMail.Click += btnSendMail_Click;
            // 
            // btnBack
            // 
            btnBack.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnBack.BackColor = Color.Transparent;
            btnBack.BackgroundImage = (Image)resources.GetObject("btnBack.BackgroundImage");
            btnBack.BackgroundImageLayout = ImageLayout.Stretch;
            btnBack.FlatAppearance.BorderColor = Color.Black;
            btnBack.FlatAppearance.BorderSize = 0;
            btnBack.FlatAppearance.MouseDownBackColor = Color.Gray;
            btnBack.FlatAppearance.MouseOverBackColor = Color.Gray;
            btnBack.FlatStyle = FlatStyle.Flat;
            btnBack.Font = new Font("メイリオ", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            btnBack.ForeColor = SystemColors.Window;
            btnBack.Location = new Point(50, 330);
            btnBack.Name = "btnBack";
            btnBack.Size = new Size(120, 40);
            btnBack.TabIndex = 3;
            btnBack.Text = "戻　る";
            btnBack.UseVisualStyleBackColor = false;
            btnBack.Click += btnBack_Click;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.BackColor = Color.Transparent;
            label3.Font = new Font("メイリオ", 10F, FontStyle.Regular, GraphicsUnit.Pixel);
            label3.ForeColor = SystemColors.HighlightText;
            label3.Location = new Point(50, 100);
            label3.Name = "label3";
            label3.Size = new Size(318, 21);
            label3.TabIndex = 9;
            label3.Text = "登録済みのメールアドレスを入力してください。";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.BackColor = Color.Transparent;
            label4.Font = new Font("メイリオ", 10F, FontStyle.Regular, GraphicsUnit.Pixel);
            label4.ForeColor = SystemColors.HighlightText;
            label4.Location = new Point(50, 124);
            label4.Name = "label4";
            label4.Size = new Size(374, 21);
            label4.TabIndex = 10;
            label4.Text = "パスワード変更手続きのご案内をメールでお送りします。";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.BackColor = Color.Transparent;
            label1.Font = new Font("メイリオ", 14F, FontStyle.Regular, GraphicsUnit.Pixel);
            label1.ForeColor = Color.Red;
            label1.Location = new Point(47, 152);
            label1.Name = "label1";
            label1.Size = new Size(544, 28);
            label1.TabIndex = 11;
            label1.Text = "メールアドレスに登録がない場合はメールが送信されません。";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.BackColor = Color.Transparent;
            label5.Font = new Font("メイリオ", 10F, FontStyle.Regular, GraphicsUnit.Pixel);
            label5.ForeColor = Color.Red;
            label5.Location = new Point(50, 148);
            label5.Name = "label5";
            label5.Size = new Size(402, 21);
            label5.TabIndex = 11;
            label5.Text = "メールアドレスに登録がない場合はメールが送信されません。";
            // 
            // pictureBox1
            // 
            pictureBox1.BackColor = Color.Transparent;
            pictureBox1.BackgroundImage = Properties.Resources.logo;
            pictureBox1.BackgroundImageLayout = ImageLayout.Stretch;
            pictureBox1.Location = new Point(40, 25);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(135, 30);
            pictureBox1.TabIndex = 12;
            pictureBox1.TabStop = false;
            // 
            // ReissurePasswordForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackgroundImage = Properties.Resources.background;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = new Size(800, 400);
            Controls.Add(pictureBox1);
            Controls.Add(label5);
            Controls.Add(label4);
            Controls.Add(label3);
            Controls.Add(btnSendMail);
            Controls.Add(btnBack);
            Controls.Add(txtIDMailaddress);
            Controls.Add(label2);
            DoubleBuffered = true;
            ForeColor = SystemColors.HighlightText;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "ReissurePasswordForm";
            Padding = new Padding(47, 100, 47, 27);
            StartPosition = FormStartPosition.CenterScreen;
            Text = "pelsalia font インストーラー";
            FormClosing += ReissurePasswordForm_FormClosing;
            Load += ReissurePasswordForm_Load;
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        private Label label2;
        private TextBox txtIDMailaddress;
        private Button btnSendMail;
        private Button btnBack;
        private Label label3;
        private Label label4;
        private Label label1;
        private Label label5;
        private PictureBox pictureBox1;
    }
}
