/*
 * Lets the user pick installed fonts to remove, grouped by product in a checkbox tree. On load it
 * reads the setting file and fetches each product's licence by serial token. Only fonts that the
 * setting file lists and the licence marks active ("1") become child nodes, and products left with
 * no fonts are dropped. The uninstall button gathers the checked fonts per product into
 * ProductInfo copies and hands them to InstallingForm. If control comes back to this form by name,
 * the tree is rebuilt.
 */
using NordeRex;
using NordeRex.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace BribeBex
{
	/// <summary>
	/// アンインストール書体選択画面
	/// </summary>
	public class UninstallFontForm : BaseForm
	{
		private IContainer components = null;

		private Label label2;

		private Label label3;

		private TreeViewEx tvFont;

		private Button btnUninstall;

		private Button btnBack;

		private PictureBox pictureBox1;

		public UninstallFontForm()
		{
			InitializeComponent();
			Text = APP_NAME;
			BackColor = FORM_BACK_COLOR;
		}

		private void UninstallFontForm_Load(object sender, EventArgs e)
		{
			// Check boxes are switched on before LoadFonts fills the tree.
			tvFont.CheckBoxes = true;
			LoadFonts();
		}

		/// <summary>
		/// 設定ファイルの製品ごとに、このPCにインストール済みの書体を表示する。
		/// 書体名は設定ファイルから、詳細はサーバのライセンス情報から取得する。
		/// </summary>
		private void LoadFonts()
		{
			// Clearing first lets LoadFonts run again after a return from InstallingForm without
			// duplicating nodes.
			tvFont.Nodes.Clear();
			try
			{
				var settingConfig = new FontInstallerSetting.SettingAction().Read();
				foreach (var setting in settingConfig.productInfos ?? new FontInstallerSetting.SettingType.ProductInfo[0])
				{
					ProductInfo license = FontUtil.GetProductLisence(setting.serialToken);
					// The licence and font objects are kept in Tag so that btnUninstall_Click can
					// rebuild the selection from the tree alone.
					TreeNode productNode = new TreeNode(license.ProductName) { Tag = license };
					foreach (var settingFont in setting.fontInfos ?? new FontInstallerSetting.SettingType.FontInfo[0])
					{
						// サーバで非アクティブの書体はアンインストール済み
						ProductInfo.FontInfo font = license.FontInfos.FirstOrDefault(f => f != null && f.FontName == settingFont.fontName && f.Active == "1");
						if (font != null)
						{
							productNode.Nodes.Add(new TreeNode(font.FontName) { Tag = font });
						}
					}
					// A product whose listed fonts are all inactive or missing on the server gets
					// no node.
					if (productNode.Nodes.Count > 0)
					{
						tvFont.Nodes.Add(productNode);
					}
				}
			}
			catch (Exception ex)
			{
				// An error stops filling partway; nodes already added stay and are still expanded
				// below.
				OpenMessageError(ex.Message, "エラー");
			}
			tvFont.ExpandAll();
		}

		private void tvFont_AfterCheck(object sender, TreeViewEventArgs e)
		{
			// 製品のチェックはその書体すべてに反映する
			foreach (TreeNode node in e.Node.Nodes)
			{
				// Setting Checked on a child raises AfterCheck for that child too; font nodes have
				// no children, so the recursion stops there.
				node.Checked = e.Node.Checked;
			}
		}

		private void btnUninstall_Click(object sender, EventArgs e)
		{
			// 製品ごとにチェックした書体だけを渡す
			List<ProductInfo> products = new List<ProductInfo>();
			foreach (TreeNode productNode in tvFont.Nodes)
			{
				// Only the font nodes' check marks are read, never the product node's own.
				ProductInfo.FontInfo[] fonts = productNode.Nodes.Cast<TreeNode>().Where(n => n.Checked).Select(n => (ProductInfo.FontInfo)n.Tag).ToArray();
				if (fonts.Length > 0)
				{
					// FontInfos is replaced on the Clone result, not on the Tag object; e.g. a
					// product with fonts A, B, C where only B is checked goes on with FontInfos
					// holding just B.
					ProductInfo product = ((ProductInfo)productNode.Tag).Clone();
					product.FontInfos = fonts;
					products.Add(product);
				}
			}
			if (products.Count == 0)
			{
				OpenMessageWarning("アンインストールする書体を選択してください。", "注意");
				return;
			}
			// The form is disposed once openDialog returns, before returnValueFormName is checked
			// below.
			using (InstallingForm form = new InstallingForm(products.ToArray(), true))
			{
				openDialog(form, this);
			}
			// エラーでこの画面に戻った場合は一覧を取り直す
			if (returnValueFormName == Name && !IsDisposed)
			{
				LoadFonts();
			}
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			isFormBack = true;
			Close();
		}

		private void UninstallFontForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (!isFormBack)
			{
				FormCloseCheck(sender, e);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.tvFont = new BribeBex.TreeViewEx();
			this.btnUninstall = new System.Windows.Forms.Button();
			this.btnBack = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			base.SuspendLayout();
			this.label2.AutoSize = true;
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Font = new System.Drawing.Font("メイリオ", 14f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 128);
			this.label2.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label2.Location = new System.Drawing.Point(50, 70);
			this.label2.Name = "label2";
			this.label2.TabIndex = 1;
			this.label2.Text = "アンインストール";
			this.label3.AutoSize = true;
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Font = new System.Drawing.Font("メイリオ", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.label3.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label3.Location = new System.Drawing.Point(50, 105);
			this.label3.Name = "label3";
			this.label3.TabIndex = 2;
			this.label3.Text = "このPCからアンインストールする書体を選択してください。";
			this.tvFont.Font = new System.Drawing.Font("メイリオ", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.tvFont.Location = new System.Drawing.Point(50, 135);
			this.tvFont.Name = "tvFont";
			this.tvFont.Size = new System.Drawing.Size(700, 370);
			this.tvFont.TabIndex = 3;
			this.tvFont.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(tvFont_AfterCheck);
			this.btnUninstall.BackColor = System.Drawing.Color.Transparent;
			this.btnUninstall.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnUninstall.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
			this.btnUninstall.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
			this.btnUninstall.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnUninstall.Font = new System.Drawing.Font("メイリオ", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.btnUninstall.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.btnUninstall.Location = new System.Drawing.Point(630, 530);
			this.btnUninstall.Name = "btnUninstall";
			this.btnUninstall.Size = new System.Drawing.Size(120, 40);
			this.btnUninstall.TabIndex = 4;
			this.btnUninstall.Text = "アンインストール";
			this.btnUninstall.UseVisualStyleBackColor = false;
			this.btnUninstall.Click += new System.EventHandler(btnUninstall_Click);
			this.btnBack.BackColor = System.Drawing.Color.Transparent;
			this.btnBack.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnBack.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
			this.btnBack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
			this.btnBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnBack.Font = new System.Drawing.Font("メイリオ", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.btnBack.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.btnBack.Location = new System.Drawing.Point(50, 530);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new System.Drawing.Size(120, 40);
			this.btnBack.TabIndex = 5;
			this.btnBack.Text = "戻　る";
			this.btnBack.UseVisualStyleBackColor = false;
			this.btnBack.Click += new System.EventHandler(btnBack_Click);
			this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox1.BackgroundImage = BribeBex.Properties.Resources.logo;
			this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pictureBox1.Location = new System.Drawing.Point(40, 25);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(135, 30);
			this.pictureBox1.TabIndex = 6;
			this.pictureBox1.TabStop = false;
			base.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackgroundImage = BribeBex.Properties.Resources.background;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			base.ClientSize = new System.Drawing.Size(800, 600);
			base.Controls.Add(this.pictureBox1);
			base.Controls.Add(this.tvFont);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.btnUninstall);
			base.Controls.Add(this.btnBack);
			base.Controls.Add(this.label2);
			this.DoubleBuffered = true;
			this.ForeColor = System.Drawing.SystemColors.HighlightText;
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			base.MaximizeBox = false;
			base.Name = "UninstallFontForm";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(UninstallFontForm_FormClosing);
			base.Load += new System.EventHandler(UninstallFontForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
