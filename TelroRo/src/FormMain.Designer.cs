// Controls, layout and event wiring of the main window.
namespace TelroRo
{
    partial class FormMain
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.textBoxCNCMsg = new System.Windows.Forms.TextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.listView1 = new System.Windows.Forms.ListView();
            this.buttonrRenameLocal = new System.Windows.Forms.Button();
            this.buttonDeleteLocal = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnEnterIPAddress = new System.Windows.Forms.Button();
            this.textBoxCNC = new System.Windows.Forms.TextBox();
            this.buttonSearchCNC = new System.Windows.Forms.Button();
            this.buttonReconnect = new System.Windows.Forms.Button();
            this.listView2 = new System.Windows.Forms.ListView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.buttonEdit = new System.Windows.Forms.Button();
            this.buttonRename = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.buttonRemoteRefresh = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.comboBoxAdaptors = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cmb_LocalIP = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.textBoxMask = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.textBoxGateway = new System.Windows.Forms.TextBox();
            this.checkBoxDHCP = new System.Windows.Forms.CheckBox();
            this.buttonBackupIP = new System.Windows.Forms.Button();
            this.buttonSwitchConfig = new System.Windows.Forms.Button();
            this.buttonDeleteLocalIP = new System.Windows.Forms.Button();
            this.labelSharedRoot = new System.Windows.Forms.Label();
            this.textBoxSharedRoot = new System.Windows.Forms.TextBox();
            this.listViewLocalShare = new System.Windows.Forms.ListView();
            this.listViewRemoteShare = new System.Windows.Forms.ListView();
            this.groupBoxLanguage = new System.Windows.Forms.GroupBox();
            this.comboBoxLanguage = new System.Windows.Forms.ComboBox();
            this.buttonLangApply = new System.Windows.Forms.Button();
            this.labelFontName = new System.Windows.Forms.Label();
            this.comboBoxFontName = new System.Windows.Forms.ComboBox();
            this.labelFontSize = new System.Windows.Forms.Label();
            this.comboBoxFontSize = new System.Windows.Forms.ComboBox();
            this.labelPreviewFont = new System.Windows.Forms.Label();
            this.listBoxCNC = new System.Windows.Forms.ListBox();
            this.comboBoxDNCHosts = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.labelLabelFileName = new System.Windows.Forms.Label();
            this.labelFileName = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.labelLabelLineNum = new System.Windows.Forms.Label();
            this.labelLineNum = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labelTotalLines = new System.Windows.Forms.Label();
            this.listBoxDNC = new System.Windows.Forms.ListBox();
            this.btnEncryption = new System.Windows.Forms.Button();
            this.buttonAdvance = new System.Windows.Forms.Button();
            this.backgroundWorkerStatus = new System.ComponentModel.BackgroundWorker();
            this.m_popupMenu = new System.Windows.Forms.ContextMenu();
            this.SuspendLayout();
            // 
            // textBoxCNCMsg: machine status, shown only while there is a message
            // 
            this.textBoxCNCMsg.Dock = System.Windows.Forms.DockStyle.Top;
            this.textBoxCNCMsg.ReadOnly = true;
            this.textBoxCNCMsg.ForeColor = System.Drawing.Color.Red;
            this.textBoxCNCMsg.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBoxCNCMsg.Visible = false;
            // 
            // tabControl1: 0 files, 1 settings, 2 language and DNC, 3 functions, 4 about
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.TabPages.AddRange(new System.Windows.Forms.TabPage[] { this.tabPage1, this.tabPage2, this.tabPage3, this.tabPage4, this.tabPage5 });
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1: local and remote files
            // 
            this.tabPage1.Controls.AddRange(new System.Windows.Forms.Control[] { this.groupBox1, this.groupBox2 });
            this.groupBox1.SetBounds(6, 6, 480, 525);
            this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] { this.listView1, this.buttonrRenameLocal, this.buttonDeleteLocal });
            this.listView1.SetBounds(8, 20, 464, 460);
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.FullRowSelect = true;
            this.listView1.HideSelection = false;
            this.listView1.Columns.Add("", 220);
            this.listView1.Columns.Add("", 80, System.Windows.Forms.HorizontalAlignment.Right);
            this.listView1.Columns.Add("", 140);
            this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
            this.listView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView1_KeyDown);
            this.listView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseDown);
            this.listView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseUp);
            this.buttonrRenameLocal.SetBounds(8, 487, 100, 32);
            this.buttonrRenameLocal.Click += new System.EventHandler(this.buttonRenameLocal_Click);
            this.buttonDeleteLocal.SetBounds(114, 487, 100, 32);
            this.buttonDeleteLocal.Click += new System.EventHandler(this.buttonDeleteLocal_Click);
            this.groupBox2.SetBounds(492, 6, 480, 525);
            this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] { this.btnEnterIPAddress, this.textBoxCNC, this.buttonSearchCNC, this.buttonReconnect, this.listView2, this.buttonEdit, this.buttonRename, this.buttonDelete, this.buttonBrowse, this.buttonRemoteRefresh });
            this.btnEnterIPAddress.SetBounds(8, 20, 150, 32);
            this.btnEnterIPAddress.Click += new System.EventHandler(this.btnEnterIPAddress_Click);
            this.textBoxCNC.SetBounds(164, 23, 130, 22);
            this.textBoxCNC.ReadOnly = true;
            this.buttonSearchCNC.SetBounds(300, 20, 84, 32);
            this.buttonReconnect.SetBounds(388, 20, 84, 32);
            this.listView2.SetBounds(8, 54, 464, 426);
            this.listView2.View = System.Windows.Forms.View.Details;
            this.listView2.FullRowSelect = true;
            this.listView2.HideSelection = false;
            this.listView2.AllowDrop = true;
            this.listView2.SmallImageList = this.imageList1;
            this.listView2.Columns.Add("", 220);
            this.listView2.Columns.Add("", 80, System.Windows.Forms.HorizontalAlignment.Right);
            this.listView2.Columns.Add("", 140);
            this.listView2.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView2_ColumnClick);
            this.listView2.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView2_DragDrop);
            this.listView2.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView2_DragEnter);
            this.listView2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView2_KeyDown);
            this.listView2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listView2_MouseUp);
            this.buttonEdit.SetBounds(8, 487, 88, 32);
            this.buttonRename.SetBounds(100, 487, 88, 32);
            this.buttonDelete.SetBounds(192, 487, 88, 32);
            this.buttonBrowse.SetBounds(284, 487, 88, 32);
            this.buttonRemoteRefresh.SetBounds(376, 487, 88, 32);
            this.buttonRemoteRefresh.Click += new System.EventHandler(this.RefreshRemote);
            // 
            // tabPage2: network adapter and shares
            // 
            this.tabPage2.Controls.AddRange(new System.Windows.Forms.Control[] { this.label6, this.comboBoxAdaptors, this.label3, this.cmb_LocalIP, this.label7, this.textBoxMask, this.label8, this.textBoxGateway, this.checkBoxDHCP, this.buttonBackupIP, this.buttonSwitchConfig, this.buttonDeleteLocalIP, this.labelSharedRoot, this.textBoxSharedRoot, this.listViewLocalShare, this.listViewRemoteShare });
            this.label6.SetBounds(8, 10, 380, 24);
            this.comboBoxAdaptors.SetBounds(8, 34, 372, 24);
            this.comboBoxAdaptors.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBoxAdaptors_KeyDown);
            this.comboBoxAdaptors.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.comboBoxAdaptors_KeyPress);
            this.label3.SetBounds(8, 68, 170, 24);
            this.cmb_LocalIP.SetBounds(180, 66, 200, 24);
            this.cmb_LocalIP.SelectedIndexChanged += new System.EventHandler(this.cmb_LocalIP_SelectedIndexChanged);
            this.cmb_LocalIP.TextChanged += new System.EventHandler(this.cmb_LocalIP_TextChanged);
            this.label7.SetBounds(8, 98, 170, 24);
            this.textBoxMask.SetBounds(180, 96, 200, 22);
            this.label8.SetBounds(8, 128, 170, 24);
            this.textBoxGateway.SetBounds(180, 126, 200, 22);
            this.checkBoxDHCP.SetBounds(8, 156, 372, 24);
            this.buttonBackupIP.SetBounds(8, 186, 160, 32);
            this.buttonBackupIP.Click += new System.EventHandler(this.buttonBackupIP_Click);
            this.buttonSwitchConfig.SetBounds(174, 186, 120, 32);
            this.buttonDeleteLocalIP.SetBounds(300, 186, 80, 32);
            this.buttonDeleteLocalIP.Click += new System.EventHandler(this.buttonDeleteLocalIP_Click);
            this.labelSharedRoot.SetBounds(8, 232, 40, 24);
            this.labelSharedRoot.Text = "N:\\";
            this.textBoxSharedRoot.SetBounds(50, 230, 330, 22);
            this.textBoxSharedRoot.ReadOnly = true;
            this.listViewLocalShare.SetBounds(392, 10, 580, 250);
            this.listViewLocalShare.View = System.Windows.Forms.View.Details;
            this.listViewLocalShare.FullRowSelect = true;
            this.listViewLocalShare.Columns.Add("", 150);
            this.listViewLocalShare.Columns.Add("", 80);
            this.listViewLocalShare.Columns.Add("", 320);
            this.listViewLocalShare.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewLocalShare_KeyDown);
            this.listViewRemoteShare.SetBounds(392, 270, 580, 255);
            this.listViewRemoteShare.View = System.Windows.Forms.View.Details;
            this.listViewRemoteShare.FullRowSelect = true;
            this.listViewRemoteShare.Columns.Add("", 150);
            this.listViewRemoteShare.Columns.Add("", 220);
            this.listViewRemoteShare.Columns.Add("", 110);
            this.listViewRemoteShare.Columns.Add("", 90);
            // 
            // tabPage3: language and font, and the DNC display
            // 
            this.tabPage3.Controls.AddRange(new System.Windows.Forms.Control[] { this.groupBoxLanguage, this.listBoxCNC, this.comboBoxDNCHosts, this.label2, this.labelLabelFileName, this.labelFileName, this.label5, this.labelLabelLineNum, this.labelLineNum, this.label1, this.labelTotalLines, this.listBoxDNC });
            this.groupBoxLanguage.SetBounds(8, 6, 370, 200);
            this.groupBoxLanguage.Controls.AddRange(new System.Windows.Forms.Control[] { this.comboBoxLanguage, this.buttonLangApply, this.labelFontName, this.comboBoxFontName, this.labelFontSize, this.comboBoxFontSize, this.labelPreviewFont });
            this.comboBoxLanguage.SetBounds(10, 24, 230, 24);
            this.comboBoxLanguage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBoxLanguage_KeyDown);
            this.comboBoxLanguage.SelectedIndexChanged += new System.EventHandler(this.comboBoxLanguage_SelectedIndexChanged);
            this.buttonLangApply.SetBounds(250, 22, 100, 32);
            this.buttonLangApply.Click += new System.EventHandler(this.buttonLangApply_Click);
            this.labelFontName.SetBounds(10, 62, 80, 24);
            this.comboBoxFontName.SetBounds(96, 60, 254, 24);
            this.comboBoxFontName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBoxFontName_KeyDown);
            this.comboBoxFontName.SelectedIndexChanged += new System.EventHandler(this.comboBoxFontName_SelectedIndexChanged);
            this.labelFontSize.SetBounds(10, 94, 80, 24);
            this.comboBoxFontSize.SetBounds(96, 92, 80, 24);
            this.comboBoxFontSize.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBoxFontSize_KeyDown);
            this.comboBoxFontSize.SelectedIndexChanged += new System.EventHandler(this.comboBoxFontSize_SelectedIndexChanged);
            this.labelPreviewFont.SetBounds(10, 124, 350, 66);
            this.labelPreviewFont.Text = "AaBbCc 123";
            this.listBoxCNC.SetBounds(8, 214, 370, 310);
            this.comboBoxDNCHosts.SetBounds(392, 8, 250, 24);
            this.comboBoxDNCHosts.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBoxDNCHosts_KeyDown);
            this.comboBoxDNCHosts.DropDown += new System.EventHandler(this.comboBoxDNCHosts_DropDown);
            this.comboBoxDNCHosts.SelectedIndexChanged += new System.EventHandler(this.comboBoxDNCHosts_SelectedIndexChanged);
            this.label2.SetBounds(392, 40, 160, 24);
            this.labelLabelFileName.SetBounds(392, 64, 160, 24);
            this.labelFileName.SetBounds(556, 64, 410, 24);
            this.label5.SetBounds(392, 88, 160, 24);
            this.labelLabelLineNum.SetBounds(392, 112, 160, 24);
            this.labelLineNum.SetBounds(556, 112, 120, 24);
            this.label1.SetBounds(392, 136, 160, 24);
            this.labelTotalLines.SetBounds(556, 136, 120, 24);
            this.listBoxDNC.SetBounds(392, 164, 580, 360);
            // 
            // tabPage4: functions
            // 
            this.tabPage4.Controls.AddRange(new System.Windows.Forms.Control[] { this.btnEncryption, this.buttonAdvance });
            this.btnEncryption.SetBounds(20, 20, 220, 32);
            this.btnEncryption.Click += new System.EventHandler(this.btnEncryption_Click);
            this.buttonAdvance.SetBounds(20, 62, 220, 32);
            this.buttonAdvance.Click += new System.EventHandler(this.buttonAdvance_Click);
            // 
            // backgroundWorkerStatus: the machine status poll
            // 
            this.backgroundWorkerStatus.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerProgress_DoWork);
            this.backgroundWorkerStatus.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerStatus_RunWorkerCompleted);
            // 
            // FormMain
            // 
            this.ClientSize = new System.Drawing.Size(990, 600);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.textBoxCNCMsg);
            this.Text = "TelroRo";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TextBox textBoxCNCMsg;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.Button buttonrRenameLocal;
        private System.Windows.Forms.Button buttonDeleteLocal;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btnEnterIPAddress;
        private System.Windows.Forms.TextBox textBoxCNC;
        private System.Windows.Forms.Button buttonSearchCNC;
        private System.Windows.Forms.Button buttonReconnect;
        private System.Windows.Forms.ListView listView2;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Button buttonEdit;
        private System.Windows.Forms.Button buttonRename;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Button buttonRemoteRefresh;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox comboBoxAdaptors;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmb_LocalIP;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox textBoxMask;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textBoxGateway;
        private System.Windows.Forms.CheckBox checkBoxDHCP;
        private System.Windows.Forms.Button buttonBackupIP;
        private System.Windows.Forms.Button buttonSwitchConfig;
        private System.Windows.Forms.Button buttonDeleteLocalIP;
        private System.Windows.Forms.Label labelSharedRoot;
        private System.Windows.Forms.TextBox textBoxSharedRoot;
        private System.Windows.Forms.ListView listViewLocalShare;
        private System.Windows.Forms.ListView listViewRemoteShare;
        private System.Windows.Forms.GroupBox groupBoxLanguage;
        private System.Windows.Forms.ComboBox comboBoxLanguage;
        private System.Windows.Forms.Button buttonLangApply;
        private System.Windows.Forms.Label labelFontName;
        private System.Windows.Forms.ComboBox comboBoxFontName;
        private System.Windows.Forms.Label labelFontSize;
        private System.Windows.Forms.ComboBox comboBoxFontSize;
        private System.Windows.Forms.Label labelPreviewFont;
        private System.Windows.Forms.ListBox listBoxCNC;
        private System.Windows.Forms.ComboBox comboBoxDNCHosts;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelLabelFileName;
        private System.Windows.Forms.Label labelFileName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label labelLabelLineNum;
        private System.Windows.Forms.Label labelLineNum;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelTotalLines;
        private System.Windows.Forms.ListBox listBoxDNC;
        private System.Windows.Forms.Button btnEncryption;
        private System.Windows.Forms.Button buttonAdvance;
        private System.ComponentModel.BackgroundWorker backgroundWorkerStatus;
        private System.Windows.Forms.ContextMenu m_popupMenu;
    }
}
