using System.Drawing;
using System.Windows.Forms;

namespace AGInterfaces
{
    public partial class IMPORT
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.statusStrip = new StatusStrip();
            this.lbStatus = new ToolStripStatusLabel();
            this.pbrImport = new ToolStripProgressBar();
            this.splitContainer1 = new SplitContainer();
            this.treeBrands = new TreeView();
            this.imageListBrands = new ImageList(this.components);
            this.tree = new TreeView();
            this.btnFolder = new Button();
            this.txtFolder = new TextBox();
            this.cbCoords = new ComboBox();
            this.btnExpand = new Button();
            this.lbSelect = new Label();
            this.cbSelect = new ComboBox();
            this.btnExpandFields = new Button();
            this.btnConvert = new Button();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.gbGeneric = new GroupBox();
            this.ckbWorkStatus = new CheckBox();
            this.ckbSubfolders = new CheckBox();
            this.ckbAtts = new CheckBox();
            this.ckbCvtInnerRingsRate = new CheckBox();
            this.ckbGenerateSHP = new CheckBox();
            this.ckbCoverages = new CheckBox();
            this.lbCoverageWidth = new Label();
            this.txtCoverageWidth = new TextBox();
            this.ckbLinesSHP = new CheckBox();
            this.lbDistLiga = new Label();
            this.txtDistLiga = new TextBox();
            this.gbPercent = new GroupBox();
            this.trackBar = new TrackBar();
            this.txt100 = new Label();
            this.txt90 = new Label();
            this.txt80 = new Label();
            this.txt70 = new Label();
            this.txt60 = new Label();
            this.txt50 = new Label();
            this.txt40 = new Label();
            this.txt30 = new Label();
            this.txt20 = new Label();
            this.txt10 = new Label();
            this.gbJD = new GroupBox();
            this.ckbPerfil = new CheckBox();
            this.cbPerfil = new ComboBox();
            this.gbOrgs = new GroupBox();
            this.cbxOrgs = new ComboBox();
            this.btnAuthOrgs = new Button();
            this.btnLimpaLogin = new Button();
            this.ckbLandmarks = new CheckBox();
            this.toolTip1 = new ToolTip(this.components);
            this.ttPerfil = new ToolTip(this.components);
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new ToolStripItem[] { this.lbStatus, this.pbrImport });
            this.lbStatus.Spring = true;
            this.lbStatus.TextAlign = ContentAlignment.MiddleLeft;
            this.pbrImport.Size = new Size(200, 16);
            // 
            // imageListBrands: blank placeholders at the icon indexes PopolateBrands uses (0-27)
            // 
            this.imageListBrands.ImageSize = new Size(24, 24);
            for (int i = 0; i < 28; i++)
            {
                this.imageListBrands.Images.Add(new Bitmap(24, 24));
            }
            // 
            // treeBrands
            // 
            this.treeBrands.Dock = DockStyle.Left;
            this.treeBrands.Width = 230;
            this.treeBrands.HideSelection = false;
            this.treeBrands.ImageList = this.imageListBrands;
            this.treeBrands.AfterSelect += new TreeViewEventHandler(this.treeBrands_AfterSelect);
            // 
            // folder row
            // 
            this.btnFolder.Location = new Point(240, 8);
            this.btnFolder.Size = new Size(40, 24);
            this.btnFolder.Text = "...";
            this.btnFolder.Click += new System.EventHandler(this.btnFolder_Click);
            this.txtFolder.Location = new Point(286, 9);
            this.txtFolder.Size = new Size(246, 22);
            this.txtFolder.ReadOnly = true;
            this.txtFolder.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbCoords.Location = new Point(538, 9);
            this.cbCoords.Size = new Size(150, 22);
            this.cbCoords.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbCoords.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnExpand.Location = new Point(694, 8);
            this.btnExpand.Size = new Size(40, 24);
            this.btnExpand.Text = ">>";
            this.btnExpand.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnExpand.Click += new System.EventHandler(this.btnExpand_Click);
            // 
            // tree
            // 
            this.tree.Location = new Point(240, 40);
            this.tree.Size = new Size(494, 578);
            this.tree.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tree.CheckBoxes = true;
            this.tree.BeforeExpand += new TreeViewCancelEventHandler(this.tree_BeforeExpand);
            this.tree.AfterCheck += new TreeViewEventHandler(this.tree_AfterCheck);
            this.tree.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.tree_NodeMouseClick);
            // 
            // bottom row
            // 
            this.lbSelect.Location = new Point(240, 630);
            this.lbSelect.AutoSize = true;
            this.lbSelect.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.cbSelect.Location = new Point(300, 626);
            this.cbSelect.Size = new Size(120, 22);
            this.cbSelect.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbSelect.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.cbSelect.SelectedIndexChanged += new System.EventHandler(this.cbSelect_SelectedIndexChanged);
            this.btnExpandFields.Location = new Point(426, 625);
            this.btnExpandFields.Size = new Size(30, 24);
            this.btnExpandFields.Text = "+";
            this.btnExpandFields.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnExpandFields.Click += new System.EventHandler(this.btnExpandFields_Click);
            this.btnConvert.Location = new Point(462, 625);
            this.btnConvert.Size = new Size(90, 24);
            this.btnConvert.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnConvert.Click += new System.EventHandler(this.btnConvert_Click);
            this.btnOK.Location = new Point(558, 625);
            this.btnOK.Size = new Size(86, 24);
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            this.btnCancel.Location = new Point(650, 625);
            this.btnCancel.Size = new Size(84, 24);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // gbGeneric
            // 
            this.gbGeneric.Dock = DockStyle.Top;
            this.gbGeneric.Height = 250;
            this.ckbWorkStatus.SetBounds(10, 20, 440, 22);
            this.ckbSubfolders.SetBounds(10, 44, 440, 22);
            this.ckbAtts.SetBounds(10, 68, 440, 22);
            this.ckbCvtInnerRingsRate.SetBounds(10, 92, 440, 22);
            this.ckbGenerateSHP.SetBounds(10, 116, 440, 22);
            this.ckbCoverages.SetBounds(10, 140, 220, 22);
            this.ckbCoverages.CheckedChanged += new System.EventHandler(this.ckbLinesSHP_CheckedChanged);
            this.lbCoverageWidth.SetBounds(236, 143, 140, 20);
            this.txtCoverageWidth.SetBounds(380, 140, 70, 22);
            this.txtCoverageWidth.Enabled = false;
            this.txtCoverageWidth.TextChanged += new System.EventHandler(this.txtCoverageWidth_TextChanged);
            this.txtCoverageWidth.KeyPress += new KeyPressEventHandler(this.txtCoverageWidth_KeyPress);
            this.txtCoverageWidth.Leave += new System.EventHandler(this.txtCoverageWidth_Leave);
            this.ckbLinesSHP.SetBounds(10, 164, 220, 22);
            this.ckbLinesSHP.CheckedChanged += new System.EventHandler(this.ckbLinesSHP_CheckedChanged);
            this.lbDistLiga.SetBounds(236, 191, 140, 20);
            this.txtDistLiga.SetBounds(380, 188, 70, 22);
            this.txtDistLiga.Text = "2.5";
            this.txtDistLiga.Enabled = false;
            this.txtDistLiga.TextChanged += new System.EventHandler(this.txtDistLiga_TextChanged);
            this.txtDistLiga.KeyPress += new KeyPressEventHandler(this.txtDistLiga_KeyPress);
            this.txtDistLiga.Leave += new System.EventHandler(this.txtDistLiga_Leave);
            this.gbGeneric.Controls.AddRange(new Control[] { this.ckbWorkStatus, this.ckbSubfolders, this.ckbAtts, this.ckbCvtInnerRingsRate, this.ckbGenerateSHP, this.ckbCoverages, this.lbCoverageWidth, this.txtCoverageWidth, this.ckbLinesSHP, this.lbDistLiga, this.txtDistLiga });
            // 
            // gbPercent: trackBar value v keeps (10 - v) * 10 percent of the points
            // 
            this.gbPercent.Dock = DockStyle.Top;
            this.gbPercent.Height = 90;
            this.trackBar.SetBounds(10, 20, 440, 40);
            this.trackBar.Minimum = 0;
            this.trackBar.Maximum = 9;
            this.trackBar.ValueChanged += new System.EventHandler(this.trackBar_ValueChanged);
            Label[] percents = { this.txt100, this.txt90, this.txt80, this.txt70, this.txt60, this.txt50, this.txt40, this.txt30, this.txt20, this.txt10 };
            for (int i = 0; i < percents.Length; i++)
            {
                percents[i].Text = (100 - i * 10).ToString();
                percents[i].SetBounds(12 + i * 47, 62, 40, 18);
            }
            this.gbPercent.Controls.Add(this.trackBar);
            this.gbPercent.Controls.AddRange(percents);
            // 
            // gbJD
            // 
            this.gbJD.Dock = DockStyle.Top;
            this.gbJD.Height = 80;
            this.ckbPerfil.SetBounds(10, 20, 440, 22);
            this.ckbPerfil.CheckedChanged += new System.EventHandler(this.ckbPerfil_CheckedChanged);
            this.cbPerfil.SetBounds(10, 46, 440, 22);
            this.cbPerfil.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbPerfil.SelectedIndexChanged += new System.EventHandler(this.cbPerfil_SelectedIndexChanged);
            this.gbJD.Controls.AddRange(new Control[] { this.ckbPerfil, this.cbPerfil });
            // 
            // gbOrgs
            // 
            this.gbOrgs.Dock = DockStyle.Top;
            this.gbOrgs.Height = 110;
            this.cbxOrgs.SetBounds(10, 20, 300, 22);
            this.cbxOrgs.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxOrgs.SelectedIndexChanged += new System.EventHandler(this.cbxOrgs_SelectedIndexChanged);
            this.btnAuthOrgs.SetBounds(316, 19, 134, 24);
            this.btnAuthOrgs.Text = "+";
            this.btnAuthOrgs.Click += new System.EventHandler(this.btnAuthOrgs_Click);
            this.btnLimpaLogin.SetBounds(10, 48, 300, 24);
            this.btnLimpaLogin.Click += new System.EventHandler(this.btnLimpaLogin_Click);
            this.ckbLandmarks.SetBounds(10, 78, 440, 22);
            this.gbOrgs.Controls.AddRange(new Control[] { this.cbxOrgs, this.btnAuthOrgs, this.btnLimpaLogin, this.ckbLandmarks });
            // 
            // splitContainer1: Panel1 brands, folder and contents; Panel2 the options
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Size = new Size(1232, 660);
            this.splitContainer1.SplitterDistance = 746;
            this.splitContainer1.Panel1.Controls.AddRange(new Control[] { this.tree, this.btnFolder, this.txtFolder, this.cbCoords, this.btnExpand, this.lbSelect, this.cbSelect, this.btnExpandFields, this.btnConvert, this.btnOK, this.btnCancel, this.treeBrands });
            this.splitContainer1.Panel2.Controls.AddRange(new Control[] { this.gbOrgs, this.gbJD, this.gbPercent, this.gbGeneric });
            // 
            // IMPORT
            // 
            this.Size = new Size(1248, 720);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip);
            this.Name = "IMPORT";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.CancelButton = this.btnCancel;
            this.FormClosing += new FormClosingEventHandler(this.IMPORT_FormClosing);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
