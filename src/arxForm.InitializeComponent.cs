using System;
using System.Drawing;
using System.Windows.Forms;

namespace ARchive_neXt
{
    public partial class arxForm : System.Windows.Forms.Form
    {

        #region Windows UI Code

        //NOTE: The following procedure is required by the Windows Form Designer.
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(arxForm));
            this.mnuMain = new System.Windows.Forms.MenuStrip();
            this.tsmiFile = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsFile = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiExit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsOptions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiPrefs = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.stsMain = new System.Windows.Forms.StatusStrip();
            this.tspbProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.tsslProgressMessage = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsslImgHeight = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsslImgWidth = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsddZoom = new System.Windows.Forms.ToolStripDropDownButton();
            this.cmsZoom = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmi1600 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi800 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi400 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi200 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi100 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi75 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi50 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi25 = new System.Windows.Forms.ToolStripMenuItem();
            this.spcMain = new System.Windows.Forms.SplitContainer();
            this.tvwMain = new System.Windows.Forms.TreeView();
            this.rtbRSSTestBox = new System.Windows.Forms.RichTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pbxModelViewer = new System.Windows.Forms.PictureBox();
            this.tbcModel = new System.Windows.Forms.TabControl();
            this.tbpSpec = new System.Windows.Forms.TabPage();
            this.rtbModelSpecs = new System.Windows.Forms.RichTextBox();
            this.cmsTextViewer = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSelectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiWordWrap = new System.Windows.Forms.ToolStripMenuItem();
            this.tbpView = new System.Windows.Forms.TabPage();
            this.pbxImageViewer = new System.Windows.Forms.PictureBox();
            this.cmsImages = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiExport = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiExportAs = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsImagesAs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiBMP = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiGIF = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiJPG = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPNG = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiTGA = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiTIF = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiConvert = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiImagesExportRawData = new System.Windows.Forms.ToolStripMenuItem();
            this.tbcMain = new System.Windows.Forms.TabControl();
            this.tbpText = new System.Windows.Forms.TabPage();
            this.rtbTextViewer = new System.Windows.Forms.RichTextBox();
            this.tsmiExportAllAs = new System.Windows.Forms.ToolStripMenuItem();
            this.fbdBrowseFolders = new System.Windows.Forms.FolderBrowserDialog();
            this.sfdSaveFile = new System.Windows.Forms.SaveFileDialog();
            this.cmsAllImages = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiExportAll = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsExport = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiExportFile = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsModels = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiModelsExportAs = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsModelsAs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiARX = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOBJ = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiX = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiModelsExportRawData = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiModelsExportAllAs = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsAllModels = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmsSkeletons = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiExportSkeleton = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSkeletonsExportRawData = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsAllSkeletons = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiSkeletonsExportAllAs = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsSkeletonsAs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.skeletonToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuMain.SuspendLayout();
            this.cmsFile.SuspendLayout();
            this.cmsOptions.SuspendLayout();
            this.stsMain.SuspendLayout();
            this.cmsZoom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spcMain)).BeginInit();
            this.spcMain.Panel1.SuspendLayout();
            this.spcMain.Panel2.SuspendLayout();
            this.spcMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxModelViewer)).BeginInit();
            this.tbcModel.SuspendLayout();
            this.tbpSpec.SuspendLayout();
            this.cmsTextViewer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxImageViewer)).BeginInit();
            this.cmsImages.SuspendLayout();
            this.cmsImagesAs.SuspendLayout();
            this.tbcMain.SuspendLayout();
            this.tbpText.SuspendLayout();
            this.cmsAllImages.SuspendLayout();
            this.cmsExport.SuspendLayout();
            this.cmsModels.SuspendLayout();
            this.cmsModelsAs.SuspendLayout();
            this.cmsAllModels.SuspendLayout();
            this.cmsSkeletons.SuspendLayout();
            this.cmsAllSkeletons.SuspendLayout();
            this.cmsSkeletonsAs.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiFile,
            this.tsmiOptions,
            this.tsmiAbout});
            this.mnuMain.Location = new System.Drawing.Point(0, 0);
            this.mnuMain.Name = "mnuMain";
            this.mnuMain.Padding = new System.Windows.Forms.Padding(6, 3, 0, 3);
            this.mnuMain.Size = new System.Drawing.Size(1264, 24);
            this.mnuMain.TabIndex = 0;
            this.mnuMain.Text = "menuStrip1";
            // 
            // tsmiFile
            // 
            this.tsmiFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiFile.DropDown = this.cmsFile;
            this.tsmiFile.Name = "tsmiFile";
            this.tsmiFile.Size = new System.Drawing.Size(40, 18);
            this.tsmiFile.Text = "&File";
            // 
            // cmsFile
            // 
            this.cmsFile.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsFile.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiExit});
            this.cmsFile.Name = "cmsFile";
            this.cmsFile.OwnerItem = this.tsmiFile;
            this.cmsFile.ShowImageMargin = false;
            this.cmsFile.Size = new System.Drawing.Size(109, 26);
            // 
            // tsmiExit
            // 
            this.tsmiExit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiExit.Name = "tsmiExit";
            this.tsmiExit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F4 | System.Windows.Forms.Keys.Alt)));
            this.tsmiExit.Size = new System.Drawing.Size(108, 22);
            this.tsmiExit.Text = "Exit";
            this.tsmiExit.Click += new System.EventHandler(this.tsmiExit_Click);
            // 
            // tsmiOptions
            // 
            this.tsmiOptions.DropDown = this.cmsOptions;
            this.tsmiOptions.Name = "tsmiOptions";
            this.tsmiOptions.Size = new System.Drawing.Size(61, 18);
            this.tsmiOptions.Text = "&Options";
            // 
            // cmsOptions
            // 
            this.cmsOptions.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsOptions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiPrefs});
            this.cmsOptions.Name = "cmsOptions";
            this.cmsOptions.OwnerItem = this.tsmiOptions;
            this.cmsOptions.ShowImageMargin = false;
            this.cmsOptions.Size = new System.Drawing.Size(114, 26);
            this.cmsOptions.Text = "Preferences";
            // 
            // tsmiPrefs
            // 
            this.tsmiPrefs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiPrefs.Name = "tsmiPrefs";
            this.tsmiPrefs.Size = new System.Drawing.Size(113, 22);
            this.tsmiPrefs.Text = "Preferences";
            this.tsmiPrefs.Click += new System.EventHandler(this.tsmiPrefs_Click);
            // 
            // tsmiAbout
            // 
            this.tsmiAbout.Name = "tsmiAbout";
            this.tsmiAbout.Size = new System.Drawing.Size(51, 18);
            this.tsmiAbout.Text = "&About";
            this.tsmiAbout.Click += new System.EventHandler(this.tsmiAbout_Click);
            // 
            // stsMain
            // 
            this.stsMain.AllowMerge = false;
            this.stsMain.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.stsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tspbProgress,
            this.tsslProgressMessage,
            this.tsslImgHeight,
            this.tsslImgWidth,
            this.tsddZoom});
            this.stsMain.Location = new System.Drawing.Point(0, 657);
            this.stsMain.Name = "stsMain";
            this.stsMain.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.stsMain.Size = new System.Drawing.Size(1264, 24);
            this.stsMain.TabIndex = 1;
            this.stsMain.Text = "statusStrip1";
            // 
            // tspbProgress
            // 
            this.tspbProgress.Name = "tspbProgress";
            this.tspbProgress.Size = new System.Drawing.Size(100, 18);
            this.tspbProgress.Step = 1;
            // 
            // tsslProgressMessage
            // 
            this.tsslProgressMessage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsslProgressMessage.Name = "tsslProgressMessage";
            this.tsslProgressMessage.Size = new System.Drawing.Size(0, 19);
            this.tsslProgressMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tsslImgHeight
            // 
            this.tsslImgHeight.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsslImgHeight.Name = "tsslImgHeight";
            this.tsslImgHeight.Size = new System.Drawing.Size(83, 19);
            this.tsslImgHeight.Text = "tsslImgHeight";
            this.tsslImgHeight.Visible = false;
            // 
            // tsslImgWidth
            // 
            this.tsslImgWidth.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsslImgWidth.Name = "tsslImgWidth";
            this.tsslImgWidth.Size = new System.Drawing.Size(80, 19);
            this.tsslImgWidth.Text = "tsslImgWidth";
            this.tsslImgWidth.Visible = false;
            // 
            // tsddZoom
            // 
            this.tsddZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsddZoom.DropDown = this.cmsZoom;
            this.tsddZoom.Image = ((System.Drawing.Image)(resources.GetObject("tsddZoom.Image")));
            this.tsddZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsddZoom.Name = "tsddZoom";
            this.tsddZoom.Size = new System.Drawing.Size(80, 22);
            this.tsddZoom.Text = "Zoom 100%";
            this.tsddZoom.Visible = false;
            // 
            // cmsZoom
            // 
            this.cmsZoom.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsZoom.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmi1600,
            this.tsmi800,
            this.tsmi400,
            this.tsmi200,
            this.tsmi100,
            this.tsmi75,
            this.tsmi50,
            this.tsmi25});
            this.cmsZoom.Name = "cmsZoom";
            this.cmsZoom.OwnerItem = this.tsddZoom;
            this.cmsZoom.ShowCheckMargin = true;
            this.cmsZoom.ShowImageMargin = false;
            this.cmsZoom.Size = new System.Drawing.Size(108, 180);
            // 
            // tsmi1600
            // 
            this.tsmi1600.CheckOnClick = true;
            this.tsmi1600.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmi1600.Name = "tsmi1600";
            this.tsmi1600.Size = new System.Drawing.Size(107, 22);
            this.tsmi1600.Tag = "16";
            this.tsmi1600.Text = "1600%";
            this.tsmi1600.Click += new System.EventHandler(this.tsmiZoom_Click);
            // 
            // tsmi800
            // 
            this.tsmi800.CheckOnClick = true;
            this.tsmi800.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmi800.Name = "tsmi800";
            this.tsmi800.Size = new System.Drawing.Size(107, 22);
            this.tsmi800.Tag = "8";
            this.tsmi800.Text = "800%";
            this.tsmi800.Click += new System.EventHandler(this.tsmiZoom_Click);
            // 
            // tsmi400
            // 
            this.tsmi400.CheckOnClick = true;
            this.tsmi400.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmi400.Name = "tsmi400";
            this.tsmi400.Size = new System.Drawing.Size(107, 22);
            this.tsmi400.Tag = "4";
            this.tsmi400.Text = "400%";
            this.tsmi400.Click += new System.EventHandler(this.tsmiZoom_Click);
            // 
            // tsmi200
            // 
            this.tsmi200.CheckOnClick = true;
            this.tsmi200.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmi200.Name = "tsmi200";
            this.tsmi200.Size = new System.Drawing.Size(107, 22);
            this.tsmi200.Tag = "2";
            this.tsmi200.Text = "200%";
            this.tsmi200.Click += new System.EventHandler(this.tsmiZoom_Click);
            // 
            // tsmi100
            // 
            this.tsmi100.Checked = true;
            this.tsmi100.CheckOnClick = true;
            this.tsmi100.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmi100.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmi100.Name = "tsmi100";
            this.tsmi100.Size = new System.Drawing.Size(107, 22);
            this.tsmi100.Tag = "1";
            this.tsmi100.Text = "100%";
            this.tsmi100.Click += new System.EventHandler(this.tsmiZoom_Click);
            // 
            // tsmi75
            // 
            this.tsmi75.CheckOnClick = true;
            this.tsmi75.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmi75.Name = "tsmi75";
            this.tsmi75.Size = new System.Drawing.Size(107, 22);
            this.tsmi75.Tag = ".75";
            this.tsmi75.Text = "75%";
            this.tsmi75.Click += new System.EventHandler(this.tsmiZoom_Click);
            // 
            // tsmi50
            // 
            this.tsmi50.CheckOnClick = true;
            this.tsmi50.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmi50.Name = "tsmi50";
            this.tsmi50.Size = new System.Drawing.Size(107, 22);
            this.tsmi50.Tag = ".5";
            this.tsmi50.Text = "50%";
            this.tsmi50.Click += new System.EventHandler(this.tsmiZoom_Click);
            // 
            // tsmi25
            // 
            this.tsmi25.CheckOnClick = true;
            this.tsmi25.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmi25.Name = "tsmi25";
            this.tsmi25.Size = new System.Drawing.Size(107, 22);
            this.tsmi25.Tag = ".25";
            this.tsmi25.Text = "25%";
            this.tsmi25.Click += new System.EventHandler(this.tsmiZoom_Click);
            // 
            // spcMain
            // 
            this.spcMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spcMain.Location = new System.Drawing.Point(0, 24);
            this.spcMain.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.spcMain.Name = "spcMain";
            // 
            // spcMain.Panel1
            // 
            this.spcMain.Panel1.Controls.Add(this.tvwMain);
            // 
            // spcMain.Panel2
            // 
            this.spcMain.Panel2.AutoScroll = true;
            this.spcMain.Panel2.BackColor = System.Drawing.Color.CornflowerBlue;
            this.spcMain.Panel2.Controls.Add(this.rtbRSSTestBox);
            this.spcMain.Panel2.Controls.Add(this.label1);
            this.spcMain.Panel2.Controls.Add(this.pbxModelViewer);
            this.spcMain.Panel2.Controls.Add(this.tbcModel);
            this.spcMain.Panel2.Controls.Add(this.pbxImageViewer);
            this.spcMain.Panel2.Controls.Add(this.tbcMain);
            this.spcMain.Size = new System.Drawing.Size(1264, 633);
            this.spcMain.SplitterDistance = 418;
            this.spcMain.TabIndex = 2;
            // 
            // tvwMain
            // 
            this.tvwMain.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tvwMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvwMain.Location = new System.Drawing.Point(0, 0);
            this.tvwMain.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tvwMain.Name = "tvwMain";
            this.tvwMain.ShowNodeToolTips = true;
            this.tvwMain.Size = new System.Drawing.Size(418, 633);
            this.tvwMain.TabIndex = 0;
            this.tvwMain.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwMain_BeforeExpand);
            this.tvwMain.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwMain_BeforeSelect);
            this.tvwMain.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwMain_AfterSelect);
            this.tvwMain.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvwMain_NodeMouseClick);
            this.tvwMain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.arxForm_KeyDown);
            // 
            // rtbRSSTestBox
            // 
            this.rtbRSSTestBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtbRSSTestBox.Location = new System.Drawing.Point(211, 3);
            this.rtbRSSTestBox.Name = "rtbRSSTestBox";
            this.rtbRSSTestBox.Size = new System.Drawing.Size(628, 312);
            this.rtbRSSTestBox.TabIndex = 5;
            this.rtbRSSTestBox.Text = "";
            this.rtbRSSTestBox.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 608);
            this.label1.Margin = new System.Windows.Forms.Padding(10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(42, 15);
            this.label1.TabIndex = 4;
            this.label1.Text = "label1";
            this.label1.Visible = false;
            // 
            // pbxModelViewer
            // 
            this.pbxModelViewer.BackColor = System.Drawing.Color.CornflowerBlue;
            this.pbxModelViewer.Location = new System.Drawing.Point(106, 3);
            this.pbxModelViewer.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.pbxModelViewer.Name = "pbxModelViewer";
            this.pbxModelViewer.Size = new System.Drawing.Size(100, 100);
            this.pbxModelViewer.TabIndex = 2;
            this.pbxModelViewer.TabStop = false;
            this.pbxModelViewer.Visible = false;
            // 
            // tbcModel
            // 
            this.tbcModel.Appearance = System.Windows.Forms.TabAppearance.Buttons;
            this.tbcModel.Controls.Add(this.tbpSpec);
            this.tbcModel.Controls.Add(this.tbpView);
            this.tbcModel.Location = new System.Drawing.Point(2, 215);
            this.tbcModel.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tbcModel.Name = "tbcModel";
            this.tbcModel.SelectedIndex = 0;
            this.tbcModel.Size = new System.Drawing.Size(204, 100);
            this.tbcModel.TabIndex = 3;
            this.tbcModel.Visible = false;
            this.tbcModel.SelectedIndexChanged += new System.EventHandler(this.tbcModel_SelectedIndexChanged);
            // 
            // tbpSpec
            // 
            this.tbpSpec.Controls.Add(this.rtbModelSpecs);
            this.tbpSpec.Location = new System.Drawing.Point(4, 27);
            this.tbpSpec.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tbpSpec.Name = "tbpSpec";
            this.tbpSpec.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tbpSpec.Size = new System.Drawing.Size(196, 69);
            this.tbpSpec.TabIndex = 0;
            this.tbpSpec.Tag = "text";
            this.tbpSpec.Text = "Model Specs";
            this.tbpSpec.UseVisualStyleBackColor = true;
            // 
            // rtbModelSpecs
            // 
            this.rtbModelSpecs.BackColor = System.Drawing.SystemColors.Window;
            this.rtbModelSpecs.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbModelSpecs.ContextMenuStrip = this.cmsTextViewer;
            this.rtbModelSpecs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbModelSpecs.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtbModelSpecs.Location = new System.Drawing.Point(2, 3);
            this.rtbModelSpecs.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.rtbModelSpecs.Name = "rtbModelSpecs";
            this.rtbModelSpecs.ReadOnly = true;
            this.rtbModelSpecs.Size = new System.Drawing.Size(192, 63);
            this.rtbModelSpecs.TabIndex = 0;
            this.rtbModelSpecs.Text = "";
            this.rtbModelSpecs.WordWrap = false;
            // 
            // cmsTextViewer
            // 
            this.cmsTextViewer.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsTextViewer.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiCopy,
            this.tsmiSelectAll,
            this.tsmiWordWrap});
            this.cmsTextViewer.Name = "cmsTextViewer";
            this.cmsTextViewer.ShowCheckMargin = true;
            this.cmsTextViewer.ShowImageMargin = false;
            this.cmsTextViewer.Size = new System.Drawing.Size(177, 70);
            // 
            // tsmiCopy
            // 
            this.tsmiCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiCopy.Enabled = false;
            this.tsmiCopy.Name = "tsmiCopy";
            this.tsmiCopy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control)));
            this.tsmiCopy.Size = new System.Drawing.Size(176, 22);
            this.tsmiCopy.Text = "Copy";
            // 
            // tsmiSelectAll
            // 
            this.tsmiSelectAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiSelectAll.Enabled = false;
            this.tsmiSelectAll.Name = "tsmiSelectAll";
            this.tsmiSelectAll.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Control)));
            this.tsmiSelectAll.Size = new System.Drawing.Size(176, 22);
            this.tsmiSelectAll.Text = "Select All";
            // 
            // tsmiWordWrap
            // 
            this.tsmiWordWrap.CheckOnClick = true;
            this.tsmiWordWrap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiWordWrap.Name = "tsmiWordWrap";
            this.tsmiWordWrap.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.W | System.Windows.Forms.Keys.Control)));
            this.tsmiWordWrap.Size = new System.Drawing.Size(176, 22);
            this.tsmiWordWrap.Text = "Word Wrap";
            this.tsmiWordWrap.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tsmiWordWrap.Click += new System.EventHandler(this.tsmiWordWrap_Click);
            // 
            // tbpView
            // 
            this.tbpView.Location = new System.Drawing.Point(4, 25);
            this.tbpView.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tbpView.Name = "tbpView";
            this.tbpView.Size = new System.Drawing.Size(196, 71);
            this.tbpView.TabIndex = 1;
            this.tbpView.Text = "3D View";
            this.tbpView.UseVisualStyleBackColor = true;
            // 
            // pbxImageViewer
            // 
            this.pbxImageViewer.BackColor = System.Drawing.Color.CornflowerBlue;
            this.pbxImageViewer.ContextMenuStrip = this.cmsImages;
            this.pbxImageViewer.Location = new System.Drawing.Point(2, 3);
            this.pbxImageViewer.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.pbxImageViewer.Name = "pbxImageViewer";
            this.pbxImageViewer.Size = new System.Drawing.Size(100, 100);
            this.pbxImageViewer.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbxImageViewer.TabIndex = 1;
            this.pbxImageViewer.TabStop = false;
            this.pbxImageViewer.Visible = false;
            // 
            // cmsImages
            // 
            this.cmsImages.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsImages.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiExport,
            this.tsmiExportAs,
            this.tsmiImagesExportRawData});
            this.cmsImages.Name = "cmsImages";
            this.cmsImages.ShowImageMargin = false;
            this.cmsImages.Size = new System.Drawing.Size(138, 70);
            // 
            // tsmiExport
            // 
            this.tsmiExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiExport.Name = "tsmiExport";
            this.tsmiExport.Size = new System.Drawing.Size(137, 22);
            this.tsmiExport.Tag = "exp";
            this.tsmiExport.Text = "Export";
            this.tsmiExport.Click += new System.EventHandler(this.tsmiExportImages_Click);
            this.tsmiExport.MouseHover += new System.EventHandler(this.tsmiExport_Click_Hover);
            // 
            // tsmiExportAs
            // 
            this.tsmiExportAs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiExportAs.DropDown = this.cmsImagesAs;
            this.tsmiExportAs.Name = "tsmiExportAs";
            this.tsmiExportAs.Size = new System.Drawing.Size(137, 22);
            this.tsmiExportAs.Text = "Export As";
            this.tsmiExportAs.Click += new System.EventHandler(this.tsmiExportAs_Click_Hover);
            this.tsmiExportAs.MouseHover += new System.EventHandler(this.tsmiExportAs_Click_Hover);
            // 
            // cmsImagesAs
            // 
            this.cmsImagesAs.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsImagesAs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiBMP,
            this.tsmiGIF,
            this.tsmiJPG,
            this.tsmiPNG,
            this.tsmiTGA,
            this.tsmiTIF,
            this.toolStripMenuItem1,
            this.tsmiConvert});
            this.cmsImagesAs.Name = "cmsImagesAs";
            this.cmsImagesAs.OwnerItem = this.tsmiExportAllAs;
            this.cmsImagesAs.ShowImageMargin = false;
            this.cmsImagesAs.Size = new System.Drawing.Size(231, 164);
            // 
            // tsmiBMP
            // 
            this.tsmiBMP.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiBMP.Name = "tsmiBMP";
            this.tsmiBMP.Size = new System.Drawing.Size(230, 22);
            this.tsmiBMP.Tag = "bmp";
            this.tsmiBMP.Text = "Windows Bitmap (.BMP)";
            this.tsmiBMP.Click += new System.EventHandler(this.tsmiExportImages_Click);
            // 
            // tsmiGIF
            // 
            this.tsmiGIF.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiGIF.Name = "tsmiGIF";
            this.tsmiGIF.Size = new System.Drawing.Size(230, 22);
            this.tsmiGIF.Tag = "gif";
            this.tsmiGIF.Text = "Compuserve GIF (.GIF)";
            this.tsmiGIF.Click += new System.EventHandler(this.tsmiExportImages_Click);
            // 
            // tsmiJPG
            // 
            this.tsmiJPG.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiJPG.Name = "tsmiJPG";
            this.tsmiJPG.Size = new System.Drawing.Size(230, 22);
            this.tsmiJPG.Tag = "jpg";
            this.tsmiJPG.Text = "JPEG File Interchange (.JPG)";
            this.tsmiJPG.Click += new System.EventHandler(this.tsmiExportImages_Click);
            // 
            // tsmiPNG
            // 
            this.tsmiPNG.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiPNG.Name = "tsmiPNG";
            this.tsmiPNG.Size = new System.Drawing.Size(230, 22);
            this.tsmiPNG.Tag = "png";
            this.tsmiPNG.Text = "Portable Network Graphics (.PNG)";
            this.tsmiPNG.Click += new System.EventHandler(this.tsmiExportImages_Click);
            // 
            // tsmiTGA
            // 
            this.tsmiTGA.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiTGA.Name = "tsmiTGA";
            this.tsmiTGA.Size = new System.Drawing.Size(230, 22);
            this.tsmiTGA.Tag = "tga";
            this.tsmiTGA.Text = "TARGA (.TGA)";
            this.tsmiTGA.Click += new System.EventHandler(this.tsmiExportImages_Click);
            // 
            // tsmiTIF
            // 
            this.tsmiTIF.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiTIF.Name = "tsmiTIF";
            this.tsmiTIF.Size = new System.Drawing.Size(230, 22);
            this.tsmiTIF.Tag = "tif";
            this.tsmiTIF.Text = "Tagged Image File (.TIF)";
            this.tsmiTIF.Click += new System.EventHandler(this.tsmiExportImages_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(227, 6);
            // 
            // tsmiConvert
            // 
            this.tsmiConvert.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiConvert.Enabled = false;
            this.tsmiConvert.Name = "tsmiConvert";
            this.tsmiConvert.Size = new System.Drawing.Size(230, 22);
            this.tsmiConvert.Tag = "dds";
            this.tsmiConvert.Text = "Convert DX10 to DXT5 (.DDS)";
            this.tsmiConvert.Click += new System.EventHandler(this.tsmiExportImages_Click);
            // 
            // tsmiImagesExportRawData
            // 
            this.tsmiImagesExportRawData.Name = "tsmiImagesExportRawData";
            this.tsmiImagesExportRawData.Size = new System.Drawing.Size(137, 22);
            this.tsmiImagesExportRawData.Text = "Export Raw Data";
            this.tsmiImagesExportRawData.Click += new System.EventHandler(this.tsmiExportFile_Click);
            this.tsmiImagesExportRawData.MouseHover += new System.EventHandler(this.tsmiExport_Click_Hover);
            // 
            // tbcMain
            // 
            this.tbcMain.Appearance = System.Windows.Forms.TabAppearance.Buttons;
            this.tbcMain.Controls.Add(this.tbpText);
            this.tbcMain.Location = new System.Drawing.Point(2, 109);
            this.tbcMain.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tbcMain.Name = "tbcMain";
            this.tbcMain.SelectedIndex = 0;
            this.tbcMain.Size = new System.Drawing.Size(204, 100);
            this.tbcMain.TabIndex = 0;
            this.tbcMain.Visible = false;
            // 
            // tbpText
            // 
            this.tbpText.Controls.Add(this.rtbTextViewer);
            this.tbpText.Location = new System.Drawing.Point(4, 27);
            this.tbpText.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tbpText.Name = "tbpText";
            this.tbpText.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tbpText.Size = new System.Drawing.Size(196, 69);
            this.tbpText.TabIndex = 0;
            this.tbpText.Tag = "text";
            this.tbpText.Text = "Text View";
            this.tbpText.UseVisualStyleBackColor = true;
            // 
            // rtbTextViewer
            // 
            this.rtbTextViewer.BackColor = System.Drawing.SystemColors.Window;
            this.rtbTextViewer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbTextViewer.ContextMenuStrip = this.cmsTextViewer;
            this.rtbTextViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbTextViewer.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtbTextViewer.Location = new System.Drawing.Point(2, 3);
            this.rtbTextViewer.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.rtbTextViewer.Name = "rtbTextViewer";
            this.rtbTextViewer.ReadOnly = true;
            this.rtbTextViewer.Size = new System.Drawing.Size(192, 63);
            this.rtbTextViewer.TabIndex = 0;
            this.rtbTextViewer.Text = "";
            this.rtbTextViewer.WordWrap = false;
            // 
            // tsmiExportAllAs
            // 
            this.tsmiExportAllAs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiExportAllAs.DropDown = this.cmsImagesAs;
            this.tsmiExportAllAs.Name = "tsmiExportAllAs";
            this.tsmiExportAllAs.Size = new System.Drawing.Size(116, 22);
            this.tsmiExportAllAs.Text = "Export All As";
            this.tsmiExportAllAs.Click += new System.EventHandler(this.tsmiExportAllAs_Click_Hover);
            this.tsmiExportAllAs.MouseHover += new System.EventHandler(this.tsmiExportAllAs_Click_Hover);
            // 
            // cmsAllImages
            // 
            this.cmsAllImages.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsAllImages.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiExportAll,
            this.tsmiExportAllAs});
            this.cmsAllImages.Name = "cmsAllImages";
            this.cmsAllImages.ShowImageMargin = false;
            this.cmsAllImages.Size = new System.Drawing.Size(117, 48);
            // 
            // tsmiExportAll
            // 
            this.tsmiExportAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiExportAll.Name = "tsmiExportAll";
            this.tsmiExportAll.Size = new System.Drawing.Size(116, 22);
            this.tsmiExportAll.Tag = "expall";
            this.tsmiExportAll.Text = "Export All";
            this.tsmiExportAll.Click += new System.EventHandler(this.tsmiExportImages_Click);
            this.tsmiExportAll.MouseHover += new System.EventHandler(this.tsmiExportAll_Click_Hover);
            // 
            // cmsExport
            // 
            this.cmsExport.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsExport.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiExportFile});
            this.cmsExport.Name = "cmsExport";
            this.cmsExport.ShowImageMargin = false;
            this.cmsExport.Size = new System.Drawing.Size(138, 26);
            // 
            // tsmiExportFile
            // 
            this.tsmiExportFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiExportFile.Name = "tsmiExportFile";
            this.tsmiExportFile.Size = new System.Drawing.Size(137, 22);
            this.tsmiExportFile.Text = "Export Raw Data";
            this.tsmiExportFile.Click += new System.EventHandler(this.tsmiExportFile_Click);
            this.tsmiExportFile.MouseHover += new System.EventHandler(this.tsmiExport_Click_Hover);
            // 
            // cmsModels
            // 
            this.cmsModels.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsModels.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiModelsExportAs,
            this.tsmiModelsExportRawData});
            this.cmsModels.Name = "cmsModels";
            this.cmsModels.ShowImageMargin = false;
            this.cmsModels.Size = new System.Drawing.Size(138, 48);
            // 
            // tsmiModelsExportAs
            // 
            this.tsmiModelsExportAs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiModelsExportAs.DropDown = this.cmsModelsAs;
            this.tsmiModelsExportAs.Name = "tsmiModelsExportAs";
            this.tsmiModelsExportAs.Size = new System.Drawing.Size(137, 22);
            this.tsmiModelsExportAs.Text = "Export As";
            this.tsmiModelsExportAs.Click += new System.EventHandler(this.tsmiExportAs_Click_Hover);
            this.tsmiModelsExportAs.MouseHover += new System.EventHandler(this.tsmiExportAs_Click_Hover);
            // 
            // cmsModelsAs
            // 
            this.cmsModelsAs.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsModelsAs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiARX,
            this.tsmiOBJ,
            this.tsmiX});
            this.cmsModelsAs.Name = "cmsModelsAs";
            this.cmsModelsAs.OwnerItem = this.tsmiModelsExportAllAs;
            this.cmsModelsAs.ShowImageMargin = false;
            this.cmsModelsAs.Size = new System.Drawing.Size(161, 70);
            // 
            // tsmiARX
            // 
            this.tsmiARX.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiARX.Name = "tsmiARX";
            this.tsmiARX.Size = new System.Drawing.Size(160, 22);
            this.tsmiARX.Tag = "arx";
            this.tsmiARX.Text = "ARchive_neXt (.ARX)";
            this.tsmiARX.Click += new System.EventHandler(this.tsmiExportModels_Click);
            // 
            // tsmiOBJ
            // 
            this.tsmiOBJ.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiOBJ.Name = "tsmiOBJ";
            this.tsmiOBJ.Size = new System.Drawing.Size(160, 22);
            this.tsmiOBJ.Tag = "obj";
            this.tsmiOBJ.Text = "Wavefront OBJ (.OBJ)";
            this.tsmiOBJ.Click += new System.EventHandler(this.tsmiExportModels_Click);
            // 
            // tsmiX
            // 
            this.tsmiX.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiX.Enabled = false;
            this.tsmiX.Name = "tsmiX";
            this.tsmiX.Size = new System.Drawing.Size(160, 22);
            this.tsmiX.Tag = "x";
            this.tsmiX.Text = "DirectX (.X)";
            this.tsmiX.Click += new System.EventHandler(this.tsmiExportModels_Click);
            // 
            // tsmiModelsExportRawData
            // 
            this.tsmiModelsExportRawData.Name = "tsmiModelsExportRawData";
            this.tsmiModelsExportRawData.Size = new System.Drawing.Size(137, 22);
            this.tsmiModelsExportRawData.Text = "Export Raw Data";
            this.tsmiModelsExportRawData.Click += new System.EventHandler(this.tsmiExportFile_Click);
            this.tsmiModelsExportRawData.MouseHover += new System.EventHandler(this.tsmiExport_Click_Hover);
            // 
            // tsmiModelsExportAllAs
            // 
            this.tsmiModelsExportAllAs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiModelsExportAllAs.DropDown = this.cmsModelsAs;
            this.tsmiModelsExportAllAs.Name = "tsmiModelsExportAllAs";
            this.tsmiModelsExportAllAs.Size = new System.Drawing.Size(116, 22);
            this.tsmiModelsExportAllAs.Text = "Export All As";
            this.tsmiModelsExportAllAs.Click += new System.EventHandler(this.tsmiExportAllAs_Click_Hover);
            this.tsmiModelsExportAllAs.MouseHover += new System.EventHandler(this.tsmiExportAllAs_Click_Hover);
            // 
            // cmsAllModels
            // 
            this.cmsAllModels.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsAllModels.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiModelsExportAllAs});
            this.cmsAllModels.Name = "cmsAllModels";
            this.cmsAllModels.ShowImageMargin = false;
            this.cmsAllModels.Size = new System.Drawing.Size(117, 26);
            // 
            // cmsSkeletons
            // 
            this.cmsSkeletons.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsSkeletons.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiExportSkeleton,
            this.tsmiSkeletonsExportRawData});
            this.cmsSkeletons.Name = "cmsSkeletons";
            this.cmsSkeletons.ShowImageMargin = false;
            this.cmsSkeletons.Size = new System.Drawing.Size(174, 48);
            // 
            // tsmiExportSkeleton
            // 
            this.tsmiExportSkeleton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiExportSkeleton.Name = "tsmiExportSkeleton";
            this.tsmiExportSkeleton.Size = new System.Drawing.Size(173, 22);
            this.tsmiExportSkeleton.Tag = "arxs";
            this.tsmiExportSkeleton.Text = "Export Skeleton (.ARXS)";
            this.tsmiExportSkeleton.Click += new System.EventHandler(this.tsmiExportSkeleton_Click);
            this.tsmiExportSkeleton.MouseHover += new System.EventHandler(this.tsmiExport_Click_Hover);
            // 
            // tsmiSkeletonsExportRawData
            // 
            this.tsmiSkeletonsExportRawData.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiSkeletonsExportRawData.Name = "tsmiSkeletonsExportRawData";
            this.tsmiSkeletonsExportRawData.Size = new System.Drawing.Size(173, 22);
            this.tsmiSkeletonsExportRawData.Text = "Export Raw Data";
            this.tsmiSkeletonsExportRawData.Click += new System.EventHandler(this.tsmiExportFile_Click);
            this.tsmiSkeletonsExportRawData.MouseHover += new System.EventHandler(this.tsmiExport_Click_Hover);
            // 
            // cmsAllSkeletons
            // 
            this.cmsAllSkeletons.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsAllSkeletons.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiSkeletonsExportAllAs});
            this.cmsAllSkeletons.Name = "cmsAllSkeletons";
            this.cmsAllSkeletons.ShowImageMargin = false;
            this.cmsAllSkeletons.Size = new System.Drawing.Size(117, 26);
            // 
            // tsmiSkeletonsExportAllAs
            // 
            this.tsmiSkeletonsExportAllAs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiSkeletonsExportAllAs.DropDown = this.cmsSkeletonsAs;
            this.tsmiSkeletonsExportAllAs.Name = "tsmiSkeletonsExportAllAs";
            this.tsmiSkeletonsExportAllAs.Size = new System.Drawing.Size(116, 22);
            this.tsmiSkeletonsExportAllAs.Text = "Export All As";
            this.tsmiSkeletonsExportAllAs.Click += new System.EventHandler(this.tsmiExportAllAs_Click_Hover);
            this.tsmiSkeletonsExportAllAs.MouseHover += new System.EventHandler(this.tsmiExportAllAs_Click_Hover);
            // 
            // cmsSkeletonsAs
            // 
            this.cmsSkeletonsAs.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsSkeletonsAs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.skeletonToolStripMenuItem});
            this.cmsSkeletonsAs.Name = "cmsSkeletonsAs";
            this.cmsSkeletonsAs.OwnerItem = this.tsmiSkeletonsExportAllAs;
            this.cmsSkeletonsAs.ShowImageMargin = false;
            this.cmsSkeletonsAs.Size = new System.Drawing.Size(138, 26);
            // 
            // skeletonToolStripMenuItem
            // 
            this.skeletonToolStripMenuItem.Name = "skeletonToolStripMenuItem";
            this.skeletonToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.skeletonToolStripMenuItem.Tag = "arxs";
            this.skeletonToolStripMenuItem.Text = "Skeleton (.ARXS)";
            this.skeletonToolStripMenuItem.Click += new System.EventHandler(this.tsmiExportSkeleton_Click);
            // 
            // arxForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(1264, 681);
            this.Controls.Add(this.spcMain);
            this.Controls.Add(this.stsMain);
            this.Controls.Add(this.mnuMain);
            this.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "arxForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ARchive_neXt";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.arxForm_FormClosing);
            this.Load += new System.EventHandler(this.arxForm_Load);
            this.mnuMain.ResumeLayout(false);
            this.mnuMain.PerformLayout();
            this.cmsFile.ResumeLayout(false);
            this.cmsOptions.ResumeLayout(false);
            this.stsMain.ResumeLayout(false);
            this.stsMain.PerformLayout();
            this.cmsZoom.ResumeLayout(false);
            this.spcMain.Panel1.ResumeLayout(false);
            this.spcMain.Panel2.ResumeLayout(false);
            this.spcMain.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spcMain)).EndInit();
            this.spcMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbxModelViewer)).EndInit();
            this.tbcModel.ResumeLayout(false);
            this.tbpSpec.ResumeLayout(false);
            this.cmsTextViewer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbxImageViewer)).EndInit();
            this.cmsImages.ResumeLayout(false);
            this.cmsImagesAs.ResumeLayout(false);
            this.tbcMain.ResumeLayout(false);
            this.tbpText.ResumeLayout(false);
            this.cmsAllImages.ResumeLayout(false);
            this.cmsExport.ResumeLayout(false);
            this.cmsModels.ResumeLayout(false);
            this.cmsModelsAs.ResumeLayout(false);
            this.cmsAllModels.ResumeLayout(false);
            this.cmsSkeletons.ResumeLayout(false);
            this.cmsAllSkeletons.ResumeLayout(false);
            this.cmsSkeletonsAs.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
