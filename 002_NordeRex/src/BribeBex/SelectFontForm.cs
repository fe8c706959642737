/*
 * Builds a font-selection screen from the licence fetched for a serial token, groups fonts by
 * typeface in a checkbox tree and keeps a running count of fonts that count against the licence
 * limit. Load copies the licence onto productInfo, works out each font's installed state from
 * files on disk, colours the nodes and seeds fontsSelected. Each check change in the typeface tree
 * updates the hidden list lbFontDetail, the count label and a read-only tree of checked fonts.
 * Confirm packs the listed fonts into a cloned ProductInfo and hands it to the confirmation form.
 */
using NordeRex.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace BribeBex
{
	public class SelectFontForm : BaseForm
	{
		/// <summary>
		/// Licence as returned for the serial token; checkLisence and the confirm step read its
		/// flags and Salt.
		/// </summary>
		private ProductInfo lisenceInfo;

		/// <summary>
		/// Number of fonts counted against FontsLimit, shown as "count/limit" and compared with the
		/// limit on each change and on confirm.
		/// </summary>
		private int fontsSelected;

		/// <summary>
		/// Set while a child's change updates its parent's Checked, so the handler run for the
		/// parent returns at once instead of pushing the state back down to the children.
		/// </summary>
		private bool isBlockingEvent;

		private IContainer components = null;

		private Label label2;

		private Button btnConfirm;

		private Button btnBack;

		private Label label3;

		private Label lblSelectedCount;

		private TreeViewEx tvFontType;

		private ListBox lbFontDetail;

		private Label lblSelectionInfo1;

		private Label lblSelectionInfo2;

		private Label lblSelectionInfo3;

		private Label lblSelectionInfo4;

		private TreeViewEx tvFontDetail;

		private PictureBox pictureBox1;

		/// <summary>
		/// Replaced by the constructor argument; Load then overwrites its fields from the licence.
		/// </summary>
		private ProductInfo productInfo = new ProductInfo();

		public SelectFontForm(ProductInfo productInfo)
		{
			InitializeComponent();
			Text = APP_NAME;
			BackColor = FORM_BACK_COLOR;
			this.productInfo = productInfo;
		}

		private void SelectFontForm_Load(object sender, EventArgs e)
		{
			tvFontType.CheckBoxes = true;
			tvFontDetail.CheckBoxes = false;
			try
			{
				lisenceInfo = new ProductInfo();
				lisenceInfo = NordeRex.FontUtil.GetProductLisence(productInfo.SerialToken);
			}
			catch
			{
			}
			productInfo.ProductName = lisenceInfo.ProductName;
			productInfo.SerialToken = lisenceInfo.SerialToken;
			productInfo.Term = lisenceInfo.Term;
			productInfo.FontsLimit = lisenceInfo.FontsLimit;
			productInfo.FontsUsed = lisenceInfo.FontsUsed;
			productInfo.ExpirationLimit = lisenceInfo.ExpirationLimit;
			productInfo.RequestDate = lisenceInfo.RequestDate;
			productInfo.ActivateDate = lisenceInfo.ActivateDate;
			productInfo.InstallCount = lisenceInfo.InstallCount;
			productInfo.FontType = lisenceInfo.FontType;
			productInfo.OS = lisenceInfo.OS;
			productInfo.ProductUpdateDate = lisenceInfo.ProductUpdateDate;
			productInfo.Salt = lisenceInfo.Salt;
			TreeNode faceNode = null;
			int selectedCount = 0;
			// Fills productInfo.FontInfos by index, so it must already hold at least as many
			// entries as the licence.
			for (int i = 0; i < lisenceInfo.FontInfos.Length; i++)
			{
				productInfo.FontInfos[i].FontFileName = lisenceInfo.FontInfos[i].FontFileName;
				productInfo.FontInfos[i].FontName = lisenceInfo.FontInfos[i].FontName;
				productInfo.FontInfos[i].Typeface = lisenceInfo.FontInfos[i].Typeface;
				productInfo.FontInfos[i].FontType = lisenceInfo.FontInfos[i].FontType;
				productInfo.FontInfos[i].Selected = lisenceInfo.FontInfos[i].Selected;
				productInfo.FontInfos[i].Salt = lisenceInfo.FontInfos[i].Salt;
				productInfo.FontInfos[i].UpdateDate = lisenceInfo.FontInfos[i].UpdateDate;
				if (productInfo.FontInfos[i].Selected == "1")
				{
					selectedCount++;
				}
				// An "active" flag stays "1" only if every file of the font exists locally;
				// otherwise it is rewritten to "0" before the copy below.
				if (lisenceInfo.FontInfos[i].Active == "1")
				{
					lisenceInfo.FontInfos[i].Active = hasFontFile(lisenceInfo.FontInfos[i].FontFileName);
				}
				productInfo.FontInfos[i].Active = lisenceInfo.FontInfos[i].Active;
				string typeface = lisenceInfo.FontInfos[i].Typeface;
				bool found = false;
				for (int j = 0; j < tvFontType.Nodes.Count; j++)
				{
					if (typeface == tvFontType.Nodes[j].Text)
					{
						found = true;
						faceNode = tvFontType.Nodes[j];
						break;
					}
				}
				if (!found)
				{
					faceNode = new TreeNode(typeface);
					tvFontType.Nodes.Add(faceNode);
				}
				TreeNode fontNode = new TreeNode(lisenceInfo.FontInfos[i].FontName);
				faceNode.Nodes.Add(fontNode);
			}
			tvFontType.ExpandAll();
			if (tvFontType.Nodes.Count > 0)
			{
				tvFontType.Nodes[0].EnsureVisible();
			}
			// The hidden list starts with the fonts that are still active after the file check.
			for (int k = 0; k < lisenceInfo.FontInfos.Length; k++)
			{
				if (Convert.ToInt32(lisenceInfo.FontInfos[k].Active) == 1)
				{
					lbFontDetail.Items.Add(lisenceInfo.FontInfos[k].FontName);
				}
			}
			int fontsUsed = 0;
			int.TryParse(productInfo.FontsUsed, out fontsUsed);
			// Fonts flagged selected are taken out of the used count here and added back in the
			// loop below, so a font that is both selected and used is not counted twice; e.g.
			// FontsUsed "5" with 2 selected gives 3, and a negative result is clamped to 0.
			fontsSelected = Math.Max(fontsUsed - selectedCount, 0);
			foreach (TreeNode node in tvFontType.Nodes)
			{
				foreach (TreeNode fontNode in node.Nodes)
				{
					// Tag true means checking the node adds to fontsSelected; selected or active
					// fonts get false because they are already counted.
					fontNode.Tag = true;
					if (checkLisence(fontNode.Text))
					{
						fontNode.Tag = false;
						fontNode.ForeColor = System.Drawing.Color.Blue;
					}
					// Active fonts start checked: lime green if also selected, gray if not. Blue
					// is left only on selected fonts that are not active.
					if (checkLisence(fontNode.Text, "active"))
					{
						fontNode.Tag = false;
						fontNode.Checked = true;
						if (System.Drawing.Color.Blue == fontNode.ForeColor)
						{
							fontNode.ForeColor = System.Drawing.Color.LimeGreen;
						}
						else
						{
							fontNode.ForeColor = System.Drawing.Color.Gray;
						}
					}
					if (!(bool)fontNode.Tag)
					{
						fontsSelected++;
					}
				}
			}
			lblSelectedCount.Text = $"{fontsSelected}/{productInfo.FontsLimit}";
		}

		/// <summary>
		/// Returns true if any licence entry with this name has the flag for mode ("selected" or
		/// "active") equal to 1; any other mode, or no licence, gives false.
		/// </summary>
		private bool checkLisence(string fontName, string mode = "selected")
		{
			if (lisenceInfo == null)
			{
				return false;
			}
			for (int i = 0; i < lisenceInfo.FontInfos.Length; i++)
			{
				if (!(lisenceInfo.FontInfos[i].FontName == fontName))
				{
					continue;
				}
				bool isSet = false;
				switch (mode)
				{
				case "selected":
					isSet = Convert.ToInt32(lisenceInfo.FontInfos[i].Selected) == 1;
					break;
				case "active":
					isSet = Convert.ToInt32(lisenceInfo.FontInfos[i].Active) == 1;
					break;
				}
				if (isSet)
				{
					return true;
				}
			}
			return false;
		}

		private void btnConfirm_Click(object sender, EventArgs e)
		{
			// Refuses to continue when no font is listed, and refuses when the count is above a
			// numeric limit.
			if (lisenceInfo != null && lbFontDetail.Items.Count == 0)
			{
				OpenMessageWarning("書体を選択してください。", "注意");
				return;
			}
			// FONTS_UNLIMITED_TEXT means there is no limit. Any other value is parsed as an integer
			// and compared with the running count.
			if (this.productInfo.FontsLimit != ProductInfo.FONTS_UNLIMITED_TEXT && int.Parse(this.productInfo.FontsLimit) < fontsSelected)
			{
				OpenMessageWarning("選択できる書式数を超えています。\n\n青色表示のものは認証済みのため、\n未選択状態でも選択できる書式数から差し引かれます。", "注意");
				return;
			}
			// The clone carries only the listed fonts, in list order, with FontsUsed set to their
			// count; each entry is taken from this.productInfo by name.
			ProductInfo productInfo = this.productInfo.Clone();
			productInfo.FontsUsed = lbFontDetail.Items.Count.ToString();
			productInfo.FontInfos = new ProductInfo.FontInfo[lbFontDetail.Items.Count];
			productInfo.Salt = lisenceInfo.Salt;
			for (int i = 0; i < lbFontDetail.Items.Count; i++)
			{
				for (int j = 0; j < this.productInfo.FontInfos.Length; j++)
				{
					if (this.productInfo.FontInfos[j].FontName == lbFontDetail.Items[i].ToString())
					{
						productInfo.FontInfos[i] = this.productInfo.FontInfos[j];
						break;
					}
				}
			}
			using SelectFontConfirmForm form = new SelectFontConfirmForm(productInfo);
			openDialog(form, this);
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			isFormBack = true;
			Close();
		}

		private void tvFontType_BeforeCheck(object sender, TreeViewCancelEventArgs e)
		{
		}

		private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
		{
			// Returns the detail-tree typeface row matching the node's parent text, adding one if
			// it is missing.
			Func<TreeNode, TreeNode> findFaceNode = (TreeNode node) => {
				TreeNode faceNode = null;
				foreach (TreeNode faceNodeItem in tvFontDetail.Nodes)
				{
					if (node.Parent.Text == faceNodeItem.Text)
					{
						faceNode = faceNodeItem;
						break;
					}
				}
				if (faceNode == null)
				{
					faceNode = tvFontDetail.Nodes.Add(node.Parent.Text);
				}
				return faceNode;
			};
			Action<TreeNode> actionAdd = delegate(TreeNode node)
			{
				TreeNode faceNode = findFaceNode(node);
				if (faceNode != null)
				{
					TreeNode fontNode = null;
					foreach (TreeNode child in faceNode.Nodes)
					{
						if (child.Text == node.Text)
						{
							fontNode = child;
						}
					}
					if (fontNode == null)
					{
						fontNode = faceNode.Nodes.Add(node.Text);
					}
					tvFontDetail.ExpandAll();
				}
			};
			Action<TreeNode> actionRemove = delegate(TreeNode node)
			{
				TreeNode faceNode = findFaceNode(node);
				if (faceNode != null)
				{
					foreach (TreeNode child in faceNode.Nodes)
					{
						if (child.Text == node.Text)
						{
							faceNode.Nodes.Remove(child);
							break;
						}
					}
					if (faceNode.Nodes.Count == 0)
					{
						tvFontDetail.Nodes.Remove(faceNode);
					}
					tvFontDetail.ExpandAll();
				}
			};
			if (isBlockingEvent)
			{
				return;
			}
			// A typeface row's new state is pushed down to each of its fonts.
			foreach (TreeNode node in e.Node.Nodes)
			{
				if (node.Checked != e.Node.Checked)
				{
					node.Checked = e.Node.Checked;
				}
			}
			// For a font row, the parent becomes checked when all siblings are checked and
			// unchecked when none are; a mixed set leaves it unchanged.
			if (1 == e.Node.Level)
			{
				isBlockingEvent = true;
				bool allChecked = true;
				bool anyChecked = false;
				foreach (TreeNode sibling in e.Node.Parent.Nodes)
				{
					allChecked &= sibling.Checked;
					anyChecked |= sibling.Checked;
				}
				if (allChecked)
				{
					e.Node.Parent.Checked = true;
				}
				else if (!anyChecked)
				{
					e.Node.Parent.Checked = false;
				}
				isBlockingEvent = false;
			}
			// Typeface rows and gray or lime-green (active) fonts stop here, so they never change
			// the list or the count.
			if (e.Node.Level == 0 || System.Drawing.Color.Gray == e.Node.ForeColor || System.Drawing.Color.LimeGreen == e.Node.ForeColor)
			{
				return;
			}
			if (e.Node.Checked)
			{
				// Removing before adding keeps the name in the list only once when a checked node
				// is set again.
				lbFontDetail.Items.Remove(e.Node.Text);
				lbFontDetail.Items.Add(e.Node.Text);
				if ((bool)e.Node.Tag)
				{
					fontsSelected++;
				}
				actionAdd(e.Node);
			}
			else
			{
				lbFontDetail.Items.Remove(e.Node.Text);
				if ((bool)e.Node.Tag)
				{
					fontsSelected--;
				}
				actionRemove(e.Node);
			}
			lblSelectedCount.Text = $"{fontsSelected}/{productInfo.FontsLimit}";
			lblSelectedCount.ForeColor = System.Drawing.SystemColors.HighlightText;
			// The label turns red while a numeric limit is exceeded; the unlimited marker text is
			// never parsed.
			if (productInfo.FontsLimit != ProductInfo.FONTS_UNLIMITED_TEXT && int.Parse(productInfo.FontsLimit) < fontsSelected)
			{
				lblSelectedCount.ForeColor = System.Drawing.Color.Red;
			}
			int faceIndex = 0;
			int changedFaceIndex = 0;
			// The detail tree is rebuilt from the checked state each time. changedFaceIndex is the
			// index of the changed font's typeface among the typeface rows of the detail tree.
			tvFontDetail.Nodes.Clear();
			foreach (TreeNode faceNode in tvFontType.Nodes)
			{
				TreeNode detailFaceNode = new TreeNode(faceNode.Text);
				foreach (TreeNode fontNode in faceNode.Nodes)
				{
					if (fontNode.Checked)
					{
						detailFaceNode.Nodes.Add(new TreeNode(fontNode.Text));
					}
					if (fontNode == e.Node)
					{
						changedFaceIndex = faceIndex;
					}
				}
				if (0 < detailFaceNode.Nodes.Count)
				{
					tvFontDetail.Nodes.Add(detailFaceNode);
					tvFontDetail.ExpandAll();
					faceIndex++;
				}
			}
			// Scrolls the detail tree to the changed font's typeface row when that index is within
			// range.
			if (tvFontDetail.Nodes.Count > 0 && tvFontDetail.Nodes.Count > changedFaceIndex)
			{
				tvFontDetail.Nodes[changedFaceIndex].EnsureVisible();
			}
		}

		private void tvFontType_DoubleClick(object sender, EventArgs e)
		{
		}

		private void tvFontType_MouseClick(object sender, MouseEventArgs e)
		{
		}

		private void tvFontType_MouseDoubleClick(object sender, MouseEventArgs e)
		{
		}

		private void tvFontType_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
		}

		private void tvFontType_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
		}

		private void SelectFontForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The back button sets isFormBack before Close, so going back skips FormCloseCheck.
			if (!isFormBack)
			{
				FormCloseCheck(sender, e);
			}
		}

		/// <summary>
		/// FontFileName may list several files separated by "|"; each is looked for under the
		/// install path, and the result uses the same "1"/"0" text as the licence flags.
		/// </summary>
		private string hasFontFile(string FontFileName)
		{
			bool allExist = true;
			string[] fileNames = FontFileName.Split("|");
			foreach (string path in fileNames)
			{
				if (!System.IO.File.Exists($"{NordeRex.Setting.InstallPath}\\{path}"))
				{
					allExist = false;
					break;
				}
			}
			if (!allExist)
			{
				return "0";
			}
			return "1";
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BribeBex.SelectFontForm));
			this.label2 = new System.Windows.Forms.Label();
			this.btnConfirm = new System.Windows.Forms.Button();
			this.btnBack = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.lblSelectedCount = new System.Windows.Forms.Label();
			this.tvFontType = new BribeBex.TreeViewEx();
			this.lbFontDetail = new System.Windows.Forms.ListBox();
			this.lblSelectionInfo1 = new System.Windows.Forms.Label();
			this.lblSelectionInfo2 = new System.Windows.Forms.Label();
			this.lblSelectionInfo3 = new System.Windows.Forms.Label();
			this.lblSelectionInfo4 = new System.Windows.Forms.Label();
			this.tvFontDetail = new BribeBex.TreeViewEx();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			base.SuspendLayout();
			this.label2.AutoSize = true;
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Font = new System.Drawing.Font("メイリオ", 14f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 128);
			this.label2.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label2.Location = new System.Drawing.Point(50, 75);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 28);
			this.label2.TabIndex = 1;
			this.label2.Text = "書体選択";
			this.btnConfirm.BackColor = System.Drawing.Color.Transparent;
			this.btnConfirm.BackgroundImage = (System.Drawing.Image)resources.GetObject("btnConfirm.BackgroundImage");
			this.btnConfirm.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.btnConfirm.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.btnConfirm.FlatAppearance.BorderSize = 0;
			this.btnConfirm.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
			this.btnConfirm.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
			this.btnConfirm.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnConfirm.Font = new System.Drawing.Font("メイリオ", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.btnConfirm.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.btnConfirm.Location = new System.Drawing.Point(630, 530);
			this.btnConfirm.Name = "btnConfirm";
			this.btnConfirm.Size = new System.Drawing.Size(120, 40);
			this.btnConfirm.TabIndex = 6;
			this.btnConfirm.Text = "確認画面";
			this.btnConfirm.UseVisualStyleBackColor = false;
			this.btnConfirm.Click += new System.EventHandler(btnConfirm_Click);
			this.btnBack.BackColor = System.Drawing.Color.Transparent;
			this.btnBack.BackgroundImage = (System.Drawing.Image)resources.GetObject("btnBack.BackgroundImage");
			this.btnBack.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.btnBack.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.btnBack.FlatAppearance.BorderSize = 0;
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
			this.label3.AutoSize = true;
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Font = new System.Drawing.Font("メイリオ", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.label3.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label3.Location = new System.Drawing.Point(420, 75);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(193, 24);
			this.label3.TabIndex = 7;
			this.label3.Text = "選択中の書体/選択可能数";
			this.lblSelectedCount.AutoSize = true;
			this.lblSelectedCount.BackColor = System.Drawing.Color.Transparent;
			this.lblSelectedCount.Font = new System.Drawing.Font("メイリオ", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.lblSelectedCount.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.lblSelectedCount.Location = new System.Drawing.Point(668, 75);
			this.lblSelectedCount.Name = "lblSelectedCount";
			this.lblSelectedCount.Size = new System.Drawing.Size(57, 24);
			this.lblSelectedCount.TabIndex = 8;
			this.lblSelectedCount.Text = "99/99";
			this.lblSelectedCount.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			this.tvFontType.Font = new System.Drawing.Font("メイリオ", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.tvFontType.Location = new System.Drawing.Point(50, 110);
			this.tvFontType.Name = "tvFontType";
			this.tvFontType.Size = new System.Drawing.Size(330, 360);
			this.tvFontType.TabIndex = 9;
			this.tvFontType.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(tvFontType_BeforeCheck);
			this.tvFontType.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(treeView1_AfterCheck);
			this.tvFontType.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(tvFontType_NodeMouseClick);
			this.tvFontType.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(tvFontType_NodeMouseDoubleClick);
			this.tvFontType.DoubleClick += new System.EventHandler(tvFontType_DoubleClick);
			this.tvFontType.MouseClick += new System.Windows.Forms.MouseEventHandler(tvFontType_MouseClick);
			this.tvFontType.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(tvFontType_MouseDoubleClick);
			this.lbFontDetail.Font = new System.Drawing.Font("メイリオ", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.lbFontDetail.FormattingEnabled = true;
			this.lbFontDetail.ItemHeight = 23;
			this.lbFontDetail.Location = new System.Drawing.Point(420, 110);
			this.lbFontDetail.Name = "lbFontDetail";
			this.lbFontDetail.Size = new System.Drawing.Size(330, 280);
			this.lbFontDetail.TabIndex = 10;
			this.lbFontDetail.Visible = false;
			this.lblSelectionInfo1.AutoSize = true;
			this.lblSelectionInfo1.BackColor = System.Drawing.Color.Transparent;
			this.lblSelectionInfo1.Font = new System.Drawing.Font("メイリオ", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.lblSelectionInfo1.ForeColor = System.Drawing.Color.LawnGreen;
			this.lblSelectionInfo1.Location = new System.Drawing.Point(50, 480);
			this.lblSelectionInfo1.Name = "lblSelectionInfo1";
			this.lblSelectionInfo1.Size = new System.Drawing.Size(32, 18);
			this.lblSelectionInfo1.TabIndex = 11;
			this.lblSelectionInfo1.Text = "緑字";
			this.lblSelectionInfo2.AutoSize = true;
			this.lblSelectionInfo2.BackColor = System.Drawing.Color.Transparent;
			this.lblSelectionInfo2.Font = new System.Drawing.Font("メイリオ", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.lblSelectionInfo2.Location = new System.Drawing.Point(73, 480);
			this.lblSelectionInfo2.Name = "lblSelectionInfo2";
			this.lblSelectionInfo2.Size = new System.Drawing.Size(227, 18);
			this.lblSelectionInfo2.TabIndex = 13;
			this.lblSelectionInfo2.Text = "：このPCにインストールされています。";
			this.lblSelectionInfo3.AutoSize = true;
			this.lblSelectionInfo3.BackColor = System.Drawing.Color.Transparent;
			this.lblSelectionInfo3.Font = new System.Drawing.Font("メイリオ", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.lblSelectionInfo3.ForeColor = System.Drawing.Color.DodgerBlue;
			this.lblSelectionInfo3.Location = new System.Drawing.Point(50, 495);
			this.lblSelectionInfo3.Name = "lblSelectionInfo3";
			this.lblSelectionInfo3.Size = new System.Drawing.Size(32, 18);
			this.lblSelectionInfo3.TabIndex = 14;
			this.lblSelectionInfo3.Text = "青字";
			this.lblSelectionInfo4.AutoSize = true;
			this.lblSelectionInfo4.BackColor = System.Drawing.Color.Transparent;
			this.lblSelectionInfo4.Font = new System.Drawing.Font("メイリオ", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.lblSelectionInfo4.Location = new System.Drawing.Point(73, 495);
			this.lblSelectionInfo4.Name = "lblSelectionInfo4";
			this.lblSelectionInfo4.Size = new System.Drawing.Size(635, 18);
			this.lblSelectionInfo4.TabIndex = 15;
			this.lblSelectionInfo4.Text = "：書体選択済み。インストールされていないか、別PCにインストール中です。選択しても選択可能数は減りません。";
			this.tvFontDetail.Font = new System.Drawing.Font("メイリオ", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			this.tvFontDetail.Location = new System.Drawing.Point(420, 110);
			this.tvFontDetail.Name = "tvFontDetail";
			this.tvFontDetail.Size = new System.Drawing.Size(330, 360);
			this.tvFontDetail.TabIndex = 16;
			this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox1.BackgroundImage = BribeBex.Properties.Resources.logo;
			this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pictureBox1.Location = new System.Drawing.Point(40, 25);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(135, 30);
			this.pictureBox1.TabIndex = 17;
			this.pictureBox1.TabStop = false;
			base.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackgroundImage = BribeBex.Properties.Resources.background;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			base.ClientSize = new System.Drawing.Size(800, 600);
			base.Controls.Add(this.pictureBox1);
			base.Controls.Add(this.tvFontDetail);
			base.Controls.Add(this.lblSelectionInfo3);
			base.Controls.Add(this.lblSelectionInfo4);
			base.Controls.Add(this.lblSelectionInfo1);
			base.Controls.Add(this.lblSelectionInfo2);
			base.Controls.Add(this.lbFontDetail);
			base.Controls.Add(this.tvFontType);
			base.Controls.Add(this.lblSelectedCount);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.btnConfirm);
			base.Controls.Add(this.btnBack);
			base.Controls.Add(this.label2);
			this.DoubleBuffered = true;
			this.ForeColor = System.Drawing.SystemColors.HighlightText;
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.Name = "SelectFontForm";
			base.Padding = new System.Windows.Forms.Padding(47, 75, 47, 27);
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "pelsalia font インストーラー";
			base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(SelectFontForm_FormClosing);
			base.Load += new System.EventHandler(SelectFontForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
