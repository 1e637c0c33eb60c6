// FormMain's fields, start and close, local file list, messages, packet parsing and controller file-service requests.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CNCNetLib;
using CNCNetLib.CommonCommands;
using CNCNetwork.Properties;

namespace TelroRo
{
    public partial class FormMain : Form
    {
        private const int MAX_SOCKET_CONNECTIONS = 16;
        /// <summary>
        /// In a .NET custom format, "/" and ":" become the current culture's date and time
        /// separators, so a culture with "." separators shows dots. The same format serves both the
        /// list views and the log lines.
        /// </summary>
        private const string DATE_FORMAT = "yyyy/MM/dd HH:mm:ss";

        private List<string> m_LangDesc = new List<string>();
        private List<NET_ADAPTORS> m_listNetInfo = new List<NET_ADAPTORS>();
        private int m_nCurNetInfo = 0;
        private int m_nlistBoxDNCItems = 0;
        private int m_CurTabPage = 0;
        // Local folder shown in listView1, ending with a separator; "" shows the drives.
        private string m_strCurDir = "";
        /// <summary>
        /// Holds "ip:port" of the chosen controller, built when a host is entered. ConnectTo splits
        /// it on ':'.
        /// </summary>
        private string m_strRemoteIPPort = "";
        // Remote folder shown in listView2: " \ip" for a controller's root, then "\folder"...; "" shows the hosts.
        private string m_strCurRemoteDir = "";
        /// <summary>
        /// The local address passed to CommonClass.ConnectTo and shown beside each share.
        /// </summary>
        private string m_thisIP = "";
        private int m_thisPort = 0;
        private string m_strSharedRoot = "";
        private string m_SelectedHost = "";
        private List<string> m_listShare = new List<string>();
        private List<string> m_listDNCHosts = new List<string>();
        private List<string> m_listDNCFiles = new List<string>();
        private List<NET_ADAPTORS> m_listNetAdaptors = new List<NET_ADAPTORS>();
        private List<uint> m_listNetAdaptorsIndex = new List<uint>();
        /// <summary>
        /// Volatile so the status worker, on its own thread, sees the false written at closing.
        /// m_bShareFileThreadStop plays the same role for the listener.
        /// </summary>
        private volatile bool m_bbackgroundWorkerStatusThread = false;
        private volatile bool m_bbackgroundWorkerStatusStop = true;
        private volatile bool m_bShareFileThreadStop = false;
        /// <summary>
        /// Lock object for m_listShare.
        /// </summary>
        private readonly object m_objShareListSync = new object();
        private volatile bool m_bThreadRunning = false;
        private volatile bool m_bAccepted = false;
        private volatile int m_nCurrDNCConnections = 0;
        private Socket m_Socket = null;
        private FormEditor frmEditor = null;
        // Connection to the controller's file service (ConnectTo/CloseConnect).
        private TcpClient m_Client = null;
        /// <summary>
        /// Serializes appends to the log file, so lines written from the UI thread and from workers
        /// do not interleave.
        /// </summary>
        private object m_LogLock = new object();

        #region Start and close
        public FormMain()
        {
            InitializeComponent();
            // listView2 images: 0 folder, 1 file, 2 "..", 3 host
            foreach (Color color in new Color[] { Color.Gold, Color.White, Color.LightGreen, Color.SteelBlue })
            {
                // Each 16x16 icon is a colour-filled box with a black border. Images are added in
                // array order, and that position is the index that listView2 items use;
                // IntoRemoteDirectory relies on index 0 meaning a folder.
                Bitmap bmp = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.FillRectangle(new SolidBrush(color), 1, 3, 13, 10);
                    g.DrawRectangle(Pens.Black, 1, 3, 13, 10);
                }
                imageList1.Images.Add(bmp);
            }
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            foreach (FontFamily family in FontFamily.Families)
                comboBoxFontName.Items.Add(family.Name);
            foreach (int nSize in new int[] { 8, 9, 10, 11, 12, 14, 16, 18, 20 })
                comboBoxFontSize.Items.Add(nSize.ToString());
            comboBoxFontSize.Text = Settings.Default.FontSize.ToString();
            comboBoxFontName.Text = Settings.Default.FontName;
            // Set first so SetControlFont reaches every control. GlobalParam.font is also the font
            // DialogLayout gives each dialog.
            GlobalParam.font = new Font(Settings.Default.FontName, Settings.Default.FontSize);
            SetControlFont(this, GlobalParam.font);
            // Set after SetControlFont, which would otherwise overwrite it. The message box keeps
            // the chosen family at a fixed bold 16 pt.
            textBoxCNCMsg.Font = new Font(GlobalParam.font.Name, 16f, FontStyle.Bold);
            // Counts fully visible rows by integer division: a 200-pixel box with 13-pixel items
            // holds 15. The check avoids dividing by a zero item height.
            if (listBoxDNC.ItemHeight > 0)
                m_nlistBoxDNCItems = listBoxDNC.Height / listBoxDNC.ItemHeight;

            cmb_LocalIP.Items.AddRange(new CNCNetClass().GetCurrentIPAddress());
            if (cmb_LocalIP.Items.Count > 0)
                cmb_LocalIP.SelectedIndex = 0;
            m_thisPort = Settings.Default.SharePort;
            // The shared root must exist, because Directory.GetFileSystemEntries throws for a
            // missing folder and nothing here catches it.
            m_strSharedRoot = textBoxSharedRoot.Text = Settings.Default.SharedRoot;
            // The shares (N:\) are the visible folders and files of the shared root.
            foreach (string strPath in Directory.GetFileSystemEntries(m_strSharedRoot))
                if ((File.GetAttributes(strPath) & FileAttributes.Hidden) == 0)
                    AddLocalFileToShareList(Path.GetFileName(strPath), strPath);
            UpdateRemoteShareListView();
            // An empty combo box never drops down under Mono; the "" item lets the host list open.
            comboBoxDNCHosts.Items.Add("");

            GetLang();
            GetAdaptors(comboBoxAdaptors);
            // The personal folder with exactly one trailing separator. Every m_strCurDir value
            // keeps this form so names can be appended directly.
            m_strCurDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            UpdateLocalListView(listView1, m_strCurDir);

            // Set before RunWorkerAsync, so the flag is already true when the worker first reads
            // it.
            m_bbackgroundWorkerStatusThread = true;
            backgroundWorkerStatus.RunWorkerAsync();
            // IsBackground lets the process end without waiting for the listener.
            Thread listen = new Thread(ShareFileListenThread);
            listen.IsBackground = true;
            listen.Start();
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The status loop and the listener test these flags about once a second.
            m_bbackgroundWorkerStatusThread = false;
            m_bShareFileThreadStop = true;
            // Releases the controller socket before exit.
            CloseConnect();
        }
        #endregion

        #region Local files
        private void UpdateLocalListView(ListView listView, string strDir)
        {
            // BeginUpdate and EndUpdate sit outside the try, so drawing resumes even after an
            // error. An exception such as a denied folder shows its message and leaves the rows
            // added so far.
            listView.BeginUpdate();
            listView.Items.Clear();
            try
            {
                if (strDir == "")
                {
                    // At the drive level each row has only the drive name, with no size or date.
                    foreach (DriveInfo drive in DriveInfo.GetDrives())
                        listView.Items.Add(drive.Name);
                }
                else
                {
                    // ".." heads every folder listing, roots included. IntoLocalDirectory turns it
                    // into the parent folder or, at a root, the drive list.
                    listView.Items.Add("..");
                    DirectoryInfo di = new DirectoryInfo(strDir);
                    foreach (DirectoryInfo dir in di.GetDirectories())
                    {
                        // Hidden folders and files are left out, the same rule Load applies to the
                        // shared root.
                        if ((dir.Attributes & FileAttributes.Hidden) == 0)
                            listView.Items.Add(new ListViewItem(new string[] { dir.Name, "", dir.LastWriteTime.ToString(DATE_FORMAT) }));
                    }
                    foreach (FileInfo file in di.GetFiles())
                    {
                        if ((file.Attributes & FileAttributes.Hidden) == 0)
                            listView.Items.Add(new ListViewItem(new string[] { file.Name, file.Length.ToString(), file.LastWriteTime.ToString(DATE_FORMAT) }));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            listView.EndUpdate();
        }

        private void IntoLocalDirectory()
        {
            if (listView1.SelectedItems.Count == 0)
                return;
            string strName = listView1.SelectedItems[0].Text;
            char sep = Path.DirectorySeparatorChar;
            if (m_strCurDir == "")
            {
                // Entering from the drive list: the separator is trimmed and put back once, so
                // "C:\" stays "C:\" and "/" stays "/".
                m_strCurDir = strName.TrimEnd(sep) + sep;
            }
            else if (strName == "..")
            {
                // Going up from "C:\Data\" gives "C:\". At a root, Parent is null, which leads
                // back to the drive list.
                DirectoryInfo parent = new DirectoryInfo(m_strCurDir).Parent;
                m_strCurDir = parent == null ? "" : parent.FullName.TrimEnd(sep) + sep;
            }
            else if (Directory.Exists(m_strCurDir + strName))
            {
                // A subfolder is appended with a separator, keeping the trailing-separator form.
                m_strCurDir += strName + sep;
            }
            else
            {
                // Files, and folders that no longer exist, leave the view unchanged.
                return;
            }
            UpdateLocalListView(listView1, m_strCurDir);
        }

        private void IntoLocalShareDirectory()
        {
            if (listViewLocalShare.SelectedItems.Count == 0)
                return;
            // Column 2 of the local share list holds the entry's full path, which is the sixth
            // field of the share entry.
            string strPath = listViewLocalShare.SelectedItems[0].SubItems[2].Text;
            // Only a folder switches the local view; a shared file is not opened.
            if (Directory.Exists(strPath))
            {
                m_strCurDir = strPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                UpdateLocalListView(listView1, m_strCurDir);
                tabControl1.SelectedIndex = 0;
            }
        }

        private void DeleteSelectedFiles()
        {
            foreach (ListViewItem item in listView1.SelectedItems)
            {
                string strPath = m_strCurDir + item.Text;
                try
                {
                    // A folder is deleted with all its contents. ".." is skipped so the parent
                    // folder is never removed, and a name that is neither a folder nor a file is
                    // passed over.
                    if (Directory.Exists(strPath) && item.Text != "..")
                        Directory.Delete(strPath, true);
                    else if (File.Exists(strPath))
                        File.Delete(strPath);
                }
                catch (Exception ex)
                {
                    // Each failure is shown, and the loop goes on with the remaining items.
                    MessageBox.Show(ex.Message);
                }
            }
            // The view is refreshed once, after all deletions.
            UpdateLocalListView(listView1, m_strCurDir);
        }

        /// <summary>
        /// Judges the name only (the path may not exist yet): not empty, no character Windows
        /// refuses in a name, and not hidden (a leading dot).
        /// </summary>
        private bool IsVisibleFile(string strPath)
        {
            string strName = Path.GetFileName(strPath);
            // "O1000.NC" passes, while "a:b.nc", ".bak" and "   " fail. A path ending in a
            // separator has an empty name and also fails.
            return strName.Trim() != "" && strName.IndexOfAny("\\/:*?\"<>|".ToCharArray()) < 0 && !strName.StartsWith(".");
        }

        private bool IsVisibleDirectory(string strPath)
        {
            // Folders are judged by the same name rules as files.
            return IsVisibleFile(strPath);
        }
        #endregion

        #region Network adapter
        /// <summary>
        /// Applies the typed IP, mask and gateway (the adapter's DNS kept), or DHCP, to the chosen
        /// adapter, then shows what the adapter holds.
        /// </summary>
        private void buttonBackupIP_Click(object sender, EventArgs e)
        {
            // An adapter must be chosen: with SelectedIndex -1 the list indexers throw
            // ArgumentOutOfRangeException. The combo box, m_listNetAdaptorsIndex and
            // m_listNetAdaptors must line up by position.
            int nSel = comboBoxAdaptors.SelectedIndex;
            string strIndex = m_listNetAdaptorsIndex[nSel].ToString();
            // With DHCP on, the typed IP, mask and gateway are not used.
            if (checkBoxDHCP.Checked)
                StartDHCP(strIndex);
            else
                SetNetConfig(cmb_LocalIP.Text, textBoxMask.Text, textBoxGateway.Text, m_listNetAdaptors[nSel].strDN1, m_listNetAdaptors[nSel].strDN2, strIndex);
            // Reads back what the adapter now holds rather than showing the typed values.
            NET_ADAPTORS adaptor = GetNetConfig(strIndex);
            // The IP first: choosing a listed one shows that interface's settings, which the rest replaces.
            cmb_LocalIP.Text = adaptor.strIP;
            textBoxMask.Text = adaptor.strMask;
            textBoxGateway.Text = adaptor.strGateway;
            checkBoxDHCP.Checked = adaptor.bDHCPEnabled;
        }
        #endregion

        #region Messages and thread-safe control updates
        private void RunOnUI(MethodInvoker method)
        {
            // Invoke is synchronous: a worker thread calling this waits until the UI thread has
            // run the method. On the UI thread the method runs directly.
            if (InvokeRequired)
                Invoke(method);
            else
                method();
        }

        private void SetControlFont(Control control, Font font)
        {
            control.Font = font;
            // Recursive, so every nested control gets the font, not only the direct children.
            foreach (Control child in control.Controls)
                SetControlFont(child, font);
        }

        private void CNCMsgText(string strMsg)
        {
            RunOnUI(delegate { textBoxCNCMsg.Text = strMsg; });
        }

        private void CNCMsgShow()
        {
            RunOnUI(delegate { textBoxCNCMsg.Visible = true; });
        }

        private void CNCMsgHide()
        {
            RunOnUI(delegate { textBoxCNCMsg.Visible = false; });
        }

        /// <summary>
        /// Shows the wait message in the status box before work that blocks the window.
        /// </summary>
        private void MsgThreadStart(string strMsg)
        {
            CNCMsgText(strMsg);
            CNCMsgShow();
            // Repaints the box at once. The caller goes on to block the UI thread, so a queued
            // paint would not appear until the work ends.
            textBoxCNCMsg.Update();
            // The cursor is set directly rather than through RunOnUI, so MsgThreadStart and
            // MsgThreadStop belong on the UI thread.
            Cursor = Cursors.WaitCursor;
        }

        private void MsgThreadStop()
        {
            CNCMsgHide();
            Cursor = Cursors.Default;
        }

        private void LogToFile(string strMsg)
        {
            lock (m_LogLock)
            {
                try
                {
                    // Appends one "time message" line to TelroRo.log in the temp folder. Any I/O
                    // error is ignored, so logging never throws into its caller.
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), "TelroRo.log"), DateTime.Now.ToString(DATE_FORMAT) + " " + strMsg + "\r\n");
                }
                catch
                {
                }
            }
        }

        private void SetLabelText(string strText, Label label)
        {
            RunOnUI(delegate { label.Text = strText; });
        }

        private void ListBoxBeginUpdate(ListBox listBox)
        {
            // Passes the method group itself, so this can be called from any thread.
            RunOnUI(listBox.BeginUpdate);
        }

        private void ListBoxEndUpdate(ListBox listBox)
        {
            RunOnUI(listBox.EndUpdate);
        }

        private void ListBoxClear(ListBox listBox)
        {
            RunOnUI(listBox.Items.Clear);
        }

        private void ListBoxAdd(string strItem, ListBox listBox)
        {
            RunOnUI(delegate { listBox.Items.Add(strItem); });
        }

        private void ListBoxSelect(int nIndex, ListBox listBox)
        {
            RunOnUI(delegate
            {
                // An index past the end is ignored instead of throwing.
                if (nIndex < listBox.Items.Count)
                    listBox.SelectedIndex = nIndex;
            });
        }
        #endregion

        #region Share list
        // The caller holds m_objShareListSync.
        private bool IsAlreadyInShareList(string strName, string strAttr)
        {
            foreach (string strItem in m_listShare)
            {
                // Each entry has six comma-separated fields: name first, attribute third, path
                // sixth.
                string[] words = strItem.Split(',');
                // Names compare without regard to case, so "Main.NC" matches "MAIN.NC", while the
                // attribute must match exactly. An entry that does not split into six fields, such
                // as a name containing a comma, never matches.
                if (words.Length == 6 && words[0].ToUpper() == strName.ToUpper() && words[2] == strAttr)
                    return true;
            }
            return false;
        }

        private bool IsDNCFileOpened(string strPath)
        {
            // Ordinal comparison ignoring case, so two paths that differ only in letter case count
            // as the same open file.
            return m_listDNCFiles.Exists(s => string.Equals(s, strPath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Lists the shared entries (N:\): with their type and path, and with this PC's IP and system.
        /// </summary>
        private void UpdateRemoteShareListView()
        {
            RunOnUI(delegate
            {
                listViewLocalShare.Items.Clear();
                listViewRemoteShare.Items.Clear();
                // Iterates a copy, so a change to m_listShare from another thread cannot break the
                // loop.
                foreach (string strItem in m_listShare.ToArray())
                {
                    string[] words = strItem.Split(',');
                    // Entries that do not split into six fields are left out of both views.
                    if (words.Length == 6)
                    {
                        // Attribute "16" is FileAttributes.Directory and shows as <DIR>; anything
                        // else shows its extension, for example ".NC" for "O1.NC". The path goes
                        // to column 2, where IntoLocalShareDirectory reads it.
                        listViewLocalShare.Items.Add(new ListViewItem(new string[] { words[0], words[2] == "16" ? "<DIR>" : Path.GetExtension(words[0]), words[5] }));
                        // The remote view shows the name, the path, this PC's IP and the OS
                        // version.
                        listViewRemoteShare.Items.Add(new ListViewItem(new string[] { words[0], words[5], m_thisIP, Environment.OSVersion.ToString() }));
                    }
                }
            });
        }

        /// <summary>
        /// The hosts running DNC with this PC, as " \ip" like the host list; the selected one is shown.
        /// </summary>
        private void comboBoxDNCHosts_DropDown(object sender, EventArgs e)
        {
            // The current text is kept across the rebuild of the items.
            string strSel = comboBoxDNCHosts.Text;
            comboBoxDNCHosts.Items.Clear();
            // The "" item goes first again, as at load.
            comboBoxDNCHosts.Items.Add("");
            foreach (string strIP in m_listDNCHosts.ToArray())
                comboBoxDNCHosts.Items.Add(" \\" + strIP);
            comboBoxDNCHosts.Text = strSel;
        }

        private void comboBoxDNCHosts_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The host is stored exactly as shown, including its " \" prefix.
            m_SelectedHost = comboBoxDNCHosts.Text;
        }
        #endregion

        #region Packets
        /// <summary>
        /// Reads the 13-byte header MakePacket writes; false unless it starts with 0xFF. The
        /// tail bytes are not read here (0).
        /// </summary>
        private bool ParseHeader(byte[] PacketBuf, byte[] byteCmd, ref ushort nCmdSize, byte[] byteData, ref uint nTotalDataLen, ref uint nPacketID, ref ushort nDataSize, out byte chNumSeq, out byte chIsCompressed)
        {
            // C# requires the out values to be set before the early return.
            chNumSeq = 0;
            chIsCompressed = 0;
            if (PacketBuf[0] != 0xFF)
                return false;
            // Frame layout: byte 0 is 0xFF, bytes 1–2 the command size, 3–6 the total length, 7–10
            // the packet id and 11–12 the data size. BitConverter reads them in the machine's byte
            // order, so bytes 05 00 at offset 1 give nCmdSize 5 on little-endian hardware.
            nCmdSize = BitConverter.ToUInt16(PacketBuf, 1);
            nTotalDataLen = BitConverter.ToUInt32(PacketBuf, 3);
            nPacketID = BitConverter.ToUInt32(PacketBuf, 7);
            nDataSize = BitConverter.ToUInt16(PacketBuf, 11);
            return true;
        }

        /// <summary>
        /// Inverse of MakePacket (CommonClass.ParsePacket, the library's framing): header, command
        /// and data (cut to the buffers), and the first two tail bytes; false unless the frame starts
        /// with 0xFF and ends with 0xAA.
        /// </summary>
        private bool ParsePacket(byte[] PacketBuf, byte[] byteCmd, ref ushort nCmdSize, byte[] byteData, ref uint nTotalDataLen, ref uint nPacketID, ref ushort nDataSize, out byte chNumSeq, out byte chIsCompressed)
        {
            bool bRunning;
            chNumSeq = chIsCompressed = 0;
            if (PacketBuf[0] != 0xFF)
                return false;
            new CommonClass().ParsePacket(PacketBuf, byteCmd, ref nCmdSize, byteData, ref nTotalDataLen, ref nPacketID, ref nDataSize, out chNumSeq, out chIsCompressed, out bRunning);
            // The end marker comes after the header, the command, the data and four more bytes.
            // With a 3-byte command and 10 data bytes it sits at HEADER_SIZE + 17. A frame shorter
            // than its sizes claim throws IndexOutOfRangeException here.
            return PacketBuf[CommonClass.HEADER_SIZE + nCmdSize + nDataSize + 4] == 0xAA;
        }
        #endregion

        #region Controller file service
        private bool ConnectTo(string strIPPort, bool bUnused)
        {
            // Any earlier connection is closed first, so m_Client holds at most one connection.
            CloseConnect();
            string[] words = strIPPort.Split(':');
            // The argument must be "host:port"; anything else gives false. A port that is not
            // numeric makes Convert.ToInt32 throw FormatException.
            if (words.Length != 2)
                return false;
            // Connect timeout of 3000 ms; null means the connection failed.
            m_Client = new CommonClass().ConnectTo(m_thisIP, words[0], Convert.ToInt32(words[1]), 3000);
            if (m_Client == null)
                return false;
            // A silent controller makes each Receive throw after 3 s. Command and
            // UpdateRemoteListView catch that.
            m_Client.Client.ReceiveTimeout = 3000;
            return true;
        }

        private void CloseConnect()
        {
            // Can be called with no connection; m_Client ends null either way.
            if (m_Client != null)
                m_Client.Close();
            m_Client = null;
        }

        /// <summary>
        /// Sends one request and returns the reply's command ("" when nothing valid came back).
        /// </summary>
        private string Command(TcpClient client, string strCmd, byte[] data, byte[] reply, out ushort usDataSize, out uint ulTotal)
        {
            usDataSize = 0;
            ulTotal = 0;
            try
            {
                // The request frame must fit in 4000 bytes. data must not be null, since its
                // Length gives the data size.
                byte[] buf = new byte[4000];
                byte[] cmd = GlobalVar.StringEncoding.GetBytes(strCmd);
                // The packet id and total are sent as 0. MakePacket returns the frame length, so
                // only that many bytes are sent.
                client.Client.Send(buf, MakePacket(buf, cmd, (ushort)cmd.Length, data, 0, 0, (ushort)data.Length), SocketFlags.None);
                return ReceiveReply(client.Client, reply, out usDataSize, out ulTotal);
            }
            catch (Exception ex)
            {
                // Any failure, including a null client, a timeout or a closed socket, is logged
                // and looks the same as no reply.
                LogToFile(strCmd + ex.Message);
                return "";
            }
        }

        private string ReceiveReply(Socket socket, byte[] reply, out ushort usDataSize, out uint ulTotal)
        {
            // A reply frame can take up to 4000 bytes, and its command up to 512.
            byte[] buf = new byte[4000];
            byte[] cmd = new byte[512];
            ushort usCmdSize = 0;
            uint ulPacketID = 0;
            byte ucExtra1, ucExtra2;
            usDataSize = 0;
            ulTotal = 0;
            // A zero or negative result from ReceivePacket gives no command.
            if (ReceivePacket(socket, buf) <= 0)
                return "";
            // The data lands in the caller's reply buffer. usDataSize gives its length and ulTotal
            // the frame's total-length field.
            ParsePacket(buf, cmd, ref usCmdSize, reply, ref ulTotal, ref ulPacketID, ref usDataSize, out ucExtra1, out ucExtra2);
            // Only the first usCmdSize bytes form the command.
            return GlobalVar.StringEncoding.GetString(cmd, 0, usCmdSize);
        }

        /// <summary>
        /// " \ip\A\B" gives "A\B": the folder on the controller below its root.
        /// </summary>
        private string GetRemotePath(string strDir)
        {
            // " \host\A\B\" trims to " \host\A\B" and splits into " ", "host", "A" and "B"; the
            // fields from the third on join to "A\B". " \host" alone has two fields and gives "".
            string[] words = strDir.TrimEnd('\\').Split('\\');
            return words.Length > 2 ? string.Join("\\", words, 2, words.Length - 2) : "";
        }

        /// <summary>
        /// The path as the controller takes it: "A\B\" ("" for its root), so a name can be appended.
        /// </summary>
        private string GetRealRemotePath(string strPath)
        {
            // "A\B" gives "A\B\". For the root the result is "", so the LIST request there is just
            // "*.*".
            return strPath == "" ? "" : strPath + "\\";
        }

        /// <summary>
        /// Lists the remote folder: LIST "path*.*", one "name,size,attr,date,time" entry per
        /// reply, each acknowledged, until an ACK with total 0.
        /// </summary>
        private void UpdateRemoteListView(string strDir)
        {
            listView2.BeginUpdate();
            listView2.Items.Clear();
            // ".." with image 2 always heads the list, even when the request fails.
            listView2.Items.Add("..", 2);
            byte[] reply = new byte[4000];
            ushort usSize;
            uint ulTotal;
            try
            {
                string strReply = Command(m_Client, Define_Commands.CLIENT_REQ_LIST, GlobalVar.StringEncoding.GetBytes(GetRealRemotePath(GetRemotePath(strDir)) + "*.*"), reply, out usSize, out ulTotal);
                // The loop ends on no reply, on ERR, or on ACK with a total of 0. Any other reply
                // carries one entry.
                while (strReply != "" && strReply != Define_Commands.CLIENT_REQ_ERROR && !(strReply == Define_Commands.CLIENT_ACK && ulTotal == 0))
                {
                    string[] words = GlobalVar.StringEncoding.GetString(reply, 0, usSize).Split(',');
                    // Entries with fewer than five fields are skipped but still acknowledged.
                    if (words.Length >= 5)
                    {
                        int nDate, nTime;
                        int.TryParse(words[3], out nDate);
                        int.TryParse(words[4], out nTime);
                        // Date and time are packed DOS-style. In the date, bits 9 and up are years
                        // after 1980, bits 5–8 the month and bits 0–4 the day. In the time, bits
                        // 11 and up are hours, bits 5–10 minutes and bits 0–4 two-second units, so
                        // 25541 = 12<<11 | 30<<5 | 5 reads 12:30:10. An unparsable field stays 0.
                        string strDate = string.Format("{0:0000}/{1:00}/{2:00} {3:00}:{4:00}:{5:00}", (nDate >> 9) + 1980, (nDate >> 5) & 15, nDate & 31, nTime >> 11, (nTime >> 5) & 63, (nTime & 31) * 2);
                        // Attribute "32" marks a file, shown with its size and image 1. Any other
                        // value is a folder, image 0, which IntoRemoteDirectory lets the user
                        // enter.
                        bool bFile = words[2] == "32";
                        listView2.Items.Add(new ListViewItem(new string[] { words[0], bFile ? words[1] : "", strDate }, bFile ? 1 : 0));
                    }
                    // Each entry is acknowledged before the next reply is read.
                    CmdACK(m_Client.Client);
                    strReply = ReceiveReply(m_Client.Client, reply, out usSize, out ulTotal);
                }
            }
            catch (Exception ex)
            {
                // A failure ends the listing with the rows received so far.
                LogToFile("LIST" + ex.Message);
            }
            listView2.EndUpdate();
        }

        /// <summary>
        /// The hosts: the chosen controller and those running DNC with this PC.
        /// </summary>
        private void RefreshRemoteHostListView()
        {
            List<string> hosts = new List<string>(m_listDNCHosts.ToArray());
            string strIP = m_strRemoteIPPort.Split(':')[0];
            // The chosen controller goes first unless it is already a DNC host. With no controller
            // chosen the split gives "" and nothing is added.
            if (strIP != "" && !hosts.Contains(strIP))
                hosts.Insert(0, strIP);
            listView2.Items.Clear();
            // Each host shows as " \ip" with image 3, which is the root form m_strCurRemoteDir
            // takes once the host is entered.
            foreach (string strHost in hosts)
                listView2.Items.Add(" \\" + strHost, 3);
        }

        private void IntoRemoteDirectory()
        {
            if (listView2.SelectedItems.Count == 0)
                return;
            ListViewItem item = listView2.SelectedItems[0];
            // At the host list, entering a host sets the controller address from the item and the
            // port from settings. A negative CheckPerm result stops before the folder changes, but
            // textBoxCNC and m_strRemoteIPPort already hold the new host.
            if (m_strCurRemoteDir == "")
            {
                textBoxCNC.Text = GetIPFromInfo(item.Text);
                m_strRemoteIPPort = textBoxCNC.Text + ":" + Settings.Default.CNCPort;
                if (CheckPerm() < 0)
                    return;
                m_strCurRemoteDir = item.Text;
            }
            else if (item.Text == "..")
            {
                // Going up, " \host\A" has three fields and becomes " \host", while " \host" has
                // two and becomes "", the host list.
                m_strCurRemoteDir = m_strCurRemoteDir.Split('\\').Length > 2 ? m_strCurRemoteDir.Substring(0, m_strCurRemoteDir.LastIndexOf('\\')) : "";
            }
            else if (item.ImageIndex == 0)
            {
                // Only folder rows (image 0) are entered; files do nothing.
                m_strCurRemoteDir += "\\" + item.Text;
            }
            else
            {
                return;
            }
            // Each move reconnects. If the connection fails, the list stays as it was while
            // m_strCurRemoteDir already holds the new folder.
            if (m_strCurRemoteDir == "")
                RefreshRemoteHostListView();
            else if (ConnectTo(m_strRemoteIPPort, false))
                UpdateRemoteListView(m_strCurRemoteDir);
        }

        private bool CmdMKD(string strFolder)
        {
            byte[] reply = new byte[4000];
            ushort usSize;
            uint ulTotal;
            // True only for an ACK reply; no reply or ERR gives false.
            return Command(m_Client, Define_Commands.CLIENT_REQ_MKD, GlobalVar.StringEncoding.GetBytes(strFolder), reply, out usSize, out ulTotal) == Define_Commands.CLIENT_ACK;
        }

        private bool CmdUpdateList(string strDir)
        {
            byte[] reply = new byte[4000];
            ushort usSize;
            uint ulTotal;
            // The same exchange as CmdMKD, with the "UpdateList" tag.
            return Command(m_Client, "UpdateList", GlobalVar.StringEncoding.GetBytes(strDir), reply, out usSize, out ulTotal) == Define_Commands.CLIENT_ACK;
        }

        /// <summary>
        /// Sends the request to every controller running DNC with this PC, each on its own connection.
        /// </summary>
        private void BroadcastUpdateList(string strCmd, string strDir)
        {
            byte[] reply = new byte[4000];
            ushort usSize;
            uint ulTotal;
            // Each host gets a fresh connection with 3 s connect and receive timeouts. Unreachable
            // hosts are skipped and replies are ignored, so the caller learns nothing of the
            // outcome.
            foreach (string strIP in m_listDNCHosts.ToArray())
            {
                TcpClient client = new CommonClass().ConnectTo(m_thisIP, strIP, Settings.Default.CNCPort, 3000);
                if (client != null)
                {
                    client.Client.ReceiveTimeout = 3000;
                    Command(client, strCmd, GlobalVar.StringEncoding.GetBytes(strDir), reply, out usSize, out ulTotal);
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Sends a permission request on the open connection; the reply echoes it with one byte,
        /// which is returned (-1 for any other reply).
        /// </summary>
        private int CmdPerm(string strCmd, byte[] data)
        {
            byte[] reply = new byte[4000];
            ushort usSize;
            uint ulTotal;
            // The reply must repeat the request tag and carry at least one data byte. Only that
            // first byte (0–255) is returned.
            if (Command(m_Client, strCmd, data, reply, out usSize, out ulTotal) == strCmd && usSize > 0)
                return reply[0];
            return -1;
        }

        // 0: the controller needs no login.
        private int CMD_CHKCNCPERM()
        {
            // The permission type is sent as a 2-byte ushort from BitConverter, in the machine's
            // byte order.
            return CmdPerm("CHKCNCPERM", BitConverter.GetBytes(Define_Commands.PERMISSON_TYPE_OP1));
        }

        // 1: the password is accepted at the user (OP) level.
        private int CMD_CHKUSERPERM(string strPWD)
        {
            // The password is sent as its bytes in GlobalVar.StringEncoding.
            return CmdPerm("CHKUSERPERM", GlobalVar.StringEncoding.GetBytes(strPWD));
        }

        // 1: the password is accepted at the machine (MI) level.
        private int CMD_CHKMachinePERM(string strPWD)
        {
            return CmdPerm("CHKMachinePERM", GlobalVar.StringEncoding.GetBytes(strPWD));
        }
        #endregion
    }
}
