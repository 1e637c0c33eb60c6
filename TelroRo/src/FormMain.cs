/*
 * Drives the main window's non-designer behaviour: loading UI text from language files, applying
 * font and language choices, renaming and deleting local files, creating remote folders, checking
 * machine permission, and a background loop that polls the selected machine's working flag once a
 * second. GetLang reads Languages.txt for the saved index and the list of XML files, fills
 * CLangGlobal.m_dictLanguage from the chosen XML, and then relabels controls from that dictionary;
 * most message text in this class is read from the same dictionary. The status worker and
 * CheckPerm both take the machine host from m_strRemoteIPPort and the local address from m_thisIP,
 * which the local IP combo box keeps current. CheckPerm caches a granted permission in
 * GlobalVar.m_bPassPerm, so later calls skip the unlock and login steps.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net.Sockets;
using System.Xml;
using CNCNetLib;
using TelroRo;
using System.Management;
using System.Threading;
using System.Resources;
using CompressGCode;

namespace TelroRo
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Reloads the UI language in two stages. First, Languages.txt gives the saved language
        /// index on its first line, parsed with Convert.ToInt16, so a non-numeric line ends in the
        /// error box. The lines after it are "name=file" pairs; a line with no '=' or with several
        /// is skipped, so comboBoxLanguage and m_LangDesc stay at matching indexes. Any failure in
        /// this stage shows the path and returns before the dictionary is touched.
        /// </summary>
        void GetLang()
        {
            StreamReader dataIn = null;
            string filePath = null;

            try
            {
                string strTemp = "";
                filePath = Application.StartupPath + "\\Language\\Languages.txt";
                dataIn = new StreamReader(filePath);

                comboBoxLanguage.Items.Clear();
                m_LangDesc.Clear();

                strTemp = dataIn.ReadLine();
                if (strTemp != null)
                    CNCNetwork.Properties.Settings.Default.m_nCurLanSel = Convert.ToInt16(strTemp);

                // Reading stops at end of stream rather than on a null line, so a trailing empty
                // line has no '=' and is skipped.
                while (dataIn.EndOfStream == false)
                {
                    string[] strLangTemp = dataIn.ReadLine().Split('=');
                    if (strLangTemp.Length == 2)
                    {
                        comboBoxLanguage.Items.Add(strLangTemp[0]);
                        m_LangDesc.Add(strLangTemp[1]);
                    }
                }

                //目前選擇的語言
                if (comboBoxLanguage.Items.Count > CNCNetwork.Properties.Settings.Default.m_nCurLanSel)
                {
                    // The saved index is applied only when it is below the item count; an index at
                    // or above the count leaves the selection unchanged, and the XML lookup below
                    // then fails into its catch.
                    comboBoxLanguage.SelectedIndex = CNCNetwork.Properties.Settings.Default.m_nCurLanSel;
                }
            }
            catch
            {
                MessageBox.Show("Access File Error : " + filePath);
                return;
            }
            finally
            {
                // Closing in finally runs on both the success path and the early return from the
                // catch.
                if (dataIn != null) dataIn.Close();
            }


            //切換語言            
            try
            {                
                // Comments and whitespace are skipped so that only element nodes reach the switch
                // below.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreWhitespace = true;
                settings.ValidationType = ValidationType.None;

                // The XML file name is taken from m_LangDesc at the saved index, relative to the
                // Language folder; an index outside the list throws and lands in the catch below.
                XmlReader reader = XmlReader.Create(Application.StartupPath + "\\Language\\" + m_LangDesc[CNCNetwork.Properties.Settings.Default.m_nCurLanSel], settings);
                // The dictionary is cleared before filling, so keys from the previous language
                // don't survive; if reading fails midway, the dictionary holds only the entries
                // read so far.
                CLangGlobal.m_dictLanguage.Clear();                
                while (reader.Read())
                {
                    XmlNodeType nType = reader.NodeType;
                    switch (nType)
                    {
                        case XmlNodeType.Element:
                            if (reader.LocalName == "string")
                            {
                                string strkey = "";
                                string strvalue = "";                                
                                // Only <string> elements with exactly two attributes are used. The
                                // first attribute is taken as the key and the second as the text,
                                // by position rather than by name. A repeated key makes Add throw,
                                // which ends loading at that point and shows the error box.
                                if (reader.AttributeCount ==2)
                                {
                                    strkey = reader.GetAttribute(0);
                                    strvalue = reader.GetAttribute(1);                                    
                                    CLangGlobal.m_dictLanguage.Add(strkey, strvalue);
                                }
                            }
                            break;
                    }
                }
                reader.Close();

                //修改介面
                tabControl1.TabPages[0].Text = CLangGlobal.m_dictLanguage["0"]; //檔案管理
                // Labels are assigned in order, and each lookup throws if its key is absent, so a
                // language file missing a key updates every control before that key and leaves the
                // rest with their old text.
                tabControl1.TabPages[1].Text = CLangGlobal.m_dictLanguage["1"]; //設定
                tabControl1.TabPages[2].Text = CLangGlobal.m_dictLanguage["2"]; //語系
                tabControl1.TabPages[3].Text = CLangGlobal.m_dictLanguage["3"]; //功能
                tabControl1.TabPages[4].Text = CLangGlobal.m_dictLanguage["4"]; //關於
                listView1.Columns[0].Text = CLangGlobal.m_dictLanguage["5"]; //檔名
                listView1.Columns[1].Text = CLangGlobal.m_dictLanguage["6"]; //大小
                listView1.Columns[2].Text = CLangGlobal.m_dictLanguage["7"]; //(修改)日期
                listView2.Columns[0].Text = CLangGlobal.m_dictLanguage["8"]; //檔名
                listView2.Columns[1].Text = CLangGlobal.m_dictLanguage["9"]; //大小
                listView2.Columns[2].Text = CLangGlobal.m_dictLanguage["10"]; //(修改)日期
                buttonEdit.Text = CLangGlobal.m_dictLanguage["11"]; //開啟
                buttonSearchCNC.Text = CLangGlobal.m_dictLanguage["12"]; //搜尋
                buttonRename.Text = CLangGlobal.m_dictLanguage["13"]; //重新命名
                buttonrRenameLocal.Text = CLangGlobal.m_dictLanguage["13"]; //重新命名
                buttonDeleteLocalIP.Text = CLangGlobal.m_dictLanguage["14"]; //刪除
                buttonDelete.Text = CLangGlobal.m_dictLanguage["14"]; //刪除
                buttonDeleteLocal.Text = CLangGlobal.m_dictLanguage["14"]; //刪除
                listViewLocalShare.Columns[0].Text = CLangGlobal.m_dictLanguage["15"]; //名稱
                listViewLocalShare.Columns[1].Text = CLangGlobal.m_dictLanguage["16"]; //類型
                listViewLocalShare.Columns[2].Text = CLangGlobal.m_dictLanguage["17"]; //路徑
                listViewRemoteShare.Columns[0].Text = CLangGlobal.m_dictLanguage["18"]; //名稱
                listViewRemoteShare.Columns[1].Text = CLangGlobal.m_dictLanguage["19"]; //路徑
                listViewRemoteShare.Columns[2].Text = CLangGlobal.m_dictLanguage["20"]; //IP
                listViewRemoteShare.Columns[3].Text = CLangGlobal.m_dictLanguage["21"]; //OS
                label2.Text = CLangGlobal.m_dictLanguage["22"]; //設計名稱：
                labelLabelFileName.Text = CLangGlobal.m_dictLanguage["23"]; //工件名稱：
                label5.Text = CLangGlobal.m_dictLanguage["24"]; //使用者帳戶：
                labelLabelLineNum.Text = CLangGlobal.m_dictLanguage["25"]; //程式列數：
                label1.Text = CLangGlobal.m_dictLanguage["26"]; ; //源碼PG列數
                buttonBrowse.Text = CLangGlobal.m_dictLanguage["27"];//檢視
                label6.Text = CLangGlobal.m_dictLanguage["28"];  //設定本機Ethernet IP Address：
                checkBoxDHCP.Text = CLangGlobal.m_dictLanguage["29"];  //自動取得IP Address
                label3.Text = CLangGlobal.m_dictLanguage["30"];  //本機Ethernet IP Address：
                label7.Text = CLangGlobal.m_dictLanguage["31"];  //Subnet Mask：
                label8.Text = CLangGlobal.m_dictLanguage["32"];  //Gateway：
                buttonBackupIP.Text = CLangGlobal.m_dictLanguage["33"];  //確定修改本機IP
                // With no stored network configurations, the switch and delete buttons are
                // disabled; otherwise the switch caption also shows the 1-based position. For
                // example, m_nCurNetInfo 0 with 3 entries gives the key 34 text followed by
                // "(1/3)".
                if (m_listNetInfo.Count == 0)
                {
                    buttonSwitchConfig.Enabled = false;
                    buttonDeleteLocalIP.Enabled = false;
                    buttonSwitchConfig.Text = CLangGlobal.m_dictLanguage["34"]; //切換
                }
                else
                {
                    buttonSwitchConfig.Enabled = true;
                    buttonDeleteLocalIP.Enabled = true;
                    buttonSwitchConfig.Text = CLangGlobal.m_dictLanguage["34"] + "(" + (m_nCurNetInfo + 1).ToString() + "/" + m_listNetInfo.Count.ToString() + ")"; //Change IP
                }

                buttonReconnect.Text = CLangGlobal.m_dictLanguage["35"]; //重新連線
                groupBox1.Text = CLangGlobal.m_dictLanguage["36"]; //本機
                buttonRemoteRefresh.Text = CLangGlobal.m_dictLanguage["37"]; //刷新
                groupBox2.Text = CLangGlobal.m_dictLanguage["38"]; //遠端
                buttonLangApply.Text = CLangGlobal.m_dictLanguage["50"]; //確定
                groupBoxLanguage.Text = CLangGlobal.m_dictLanguage["60"]; //語言選擇                
                buttonAdvance.Text = CLangGlobal.m_dictLanguage["81"]; //進階設定
                labelFontName.Text = CLangGlobal.m_dictLanguage["88"]; //字型
                labelFontSize.Text = CLangGlobal.m_dictLanguage["89"]; //大小
                btnEnterIPAddress.Text = CLangGlobal.m_dictLanguage["97"]; //輸入遠端主機IP
                btnEncryption.Text = CLangGlobal.m_dictLanguage["100"]; //程式加密
            }
            catch
            {
                // The message names the Languages.txt path held from the first stage, since
                // filePath is not reassigned to the XML file.
                MessageBox.Show("Access File Error : " + filePath);
                return;
            }
        }

        /// <summary>
        /// Changing the selection does nothing by itself; buttonLangApply_Click reads SelectedIndex
        /// when the user confirms.
        /// </summary>
        private void comboBoxLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Saves the language index and font choice to the application settings and applies the
        /// font to the controls through SetControlFont. It writes the index into both Languages.txt
        /// files and recomputes m_nlistBoxDNCItems as the number of whole rows that fit (e.g. a
        /// 200-pixel list with 16-pixel rows gives 12). It then calls GetLang, which reads the
        /// index back from the first line of Language\Languages.txt, so the file must be written
        /// before that call.
        /// </summary>
        private void buttonLangApply_Click(object sender, EventArgs e)
        {
            //儲存語言選擇
            CNCNetwork.Properties.Settings.Default.m_nCurLanSel = comboBoxLanguage.SelectedIndex;
            CNCNetwork.Properties.Settings.Default.FontName = comboBoxFontName.Text;
            // Convert.ToInt32 throws on non-numeric text; the font combo boxes suppress typed
            // keys, so their text normally comes from their list items.
            CNCNetwork.Properties.Settings.Default.FontSize = Convert.ToInt32(comboBoxFontSize.Text);
            CNCNetwork.Properties.Settings.Default.Save();

            //切換字型            
            GlobalParam.font = new Font(CNCNetwork.Properties.Settings.Default.FontName, CNCNetwork.Properties.Settings.Default.FontSize);
            SetControlFont(this, GlobalParam.font);            
            GlobalParam.font = new Font(CNCNetwork.Properties.Settings.Default.FontName, CNCNetwork.Properties.Settings.Default.FontSize);
            // The status message box keeps the chosen font family but uses a fixed 16-point bold
            // size, whatever size was chosen.
            textBoxCNCMsg.Font = new Font(GlobalParam.font.Name, 16f, FontStyle.Bold); //顯示機台狀態


            //Language資料夾            
            FileStream fs = null;
            StreamWriter dataWriter = null;
            try
            {                        
                string strLang = Application.StartupPath + "\\Language\\Languages.txt";
                // FileMode.Open requires the file to exist and does not truncate it, so the writer
                // overwrites only the bytes it writes at the start, and the language lines after
                // them stay in place.
                fs = File.Open(strLang, FileMode.Open);
                dataWriter = new StreamWriter(fs, Encoding.UTF8);
                // StreamWriter has no byte overload, so the cast value is written as its decimal
                // digits; for example, index 2 becomes the text "2".
                dataWriter.Write((byte)CNCNetwork.Properties.Settings.Default.m_nCurLanSel);
                dataWriter.Close();
                fs.Close();

                //TextEditLanguage資料夾                 
                strLang = Application.StartupPath + "\\TextEditLanguage\\Languages.txt";
                fs = File.Open(strLang, FileMode.Open);
                dataWriter = new StreamWriter(fs, Encoding.UTF8);
                dataWriter.Write((byte)CNCNetwork.Properties.Settings.Default.m_nCurLanSel);
                dataWriter.Close();
                fs.Close();
            }
            catch
            {
            }
            finally
            {
                // The finally closes the writer if an exception left it open; closing it a second
                // time after a normal run has no effect.
                if (dataWriter != null)
                {
                    dataWriter.Close();
                }
            }

            //修改清單
            if(listBoxDNC.ItemHeight > 0)
                m_nlistBoxDNCItems = listBoxDNC.Height / listBoxDNC.ItemHeight;            
            
            //切換語言
            GetLang();
        }

        /// <summary>
        /// Selecting the fifth tab (index 4) opens the about dialog instead of staying there.
        /// Setting SelectedIndex back to 0 raises this handler again inside the first call, which
        /// records 0; the outer call then records 0 too, so m_CurTabPage never ends up holding 4.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {            
            if (tabControl1.SelectedIndex == 4)
            {
                FormAbout frm = new FormAbout();
                frm.ShowDialog();
                tabControl1.SelectedIndex = 0;
            }
            m_CurTabPage = tabControl1.SelectedIndex;            
        }

        /// <summary>
        /// Deletion needs a current local directory and at least one selected item.
        /// DeleteSelectedFiles is called only after the user answers Yes to the key 77 warning.
        /// </summary>
        private void buttonDeleteLocal_Click(object sender, EventArgs e)
        {            
            if (m_strCurDir != "")
            {
                if (listView1.SelectedItems.Count > 0)
                {
                    if (MessageBox.Show(CLangGlobal.m_dictLanguage["77"], "", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        DeleteSelectedFiles();
                    }                                        
                }
            }
        }

        /// <summary>
        /// Renames the first selected entry in the local list. m_strCurDir is joined to names by
        /// plain concatenation, so paths are only correct when it ends with a separator, e.g.
        /// "C:\jobs\" + "a.NC".
        /// </summary>
        private void buttonRenameLocal_Click(object sender, EventArgs e)
        {
            if (m_strCurDir != "")
            {
                if (listView1.SelectedItems.Count > 0)
                {
                    FormRename frm = new FormRename();
                    frm.SetFileName(listView1.SelectedItems[0].Text);
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        //檢查檔名是否存在
                        if (File.Exists(m_strCurDir + frm.GetFileName()))
                        {
                            MessageBox.Show(CLangGlobal.m_dictLanguage["58"]);
                        }
                        else if (Directory.Exists(m_strCurDir + frm.GetFileName()))
                        {
                            MessageBox.Show(CLangGlobal.m_dictLanguage["59"]);
                        }
                        else
                        {                           
                            FileInfo file = new FileInfo(m_strCurDir + listView1.SelectedItems[0].Text);
                            // The attribute test decides between Directory.Move and File.Move;
                            // FileInfo reports the Directory flag when the path names a folder.
                            if ((file.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                            {
                                try
                                {
                                    // The move runs only when IsVisibleDirectory returns true for
                                    // the target path; otherwise the key 85 message is shown and
                                    // nothing changes. Move exceptions, such as a folder in use,
                                    // are shown as their message text.
                                    if (!IsVisibleDirectory(m_strCurDir + frm.GetFileName()))
                                    {
                                        MessageBox.Show(CLangGlobal.m_dictLanguage["85"]);
                                    }
                                    else
                                        Directory.Move(m_strCurDir + listView1.SelectedItems[0].Text, m_strCurDir + frm.GetFileName());
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // For files, the move runs only when IsVisibleFile returns
                                    // true for the target path; otherwise the key 86 message is
                                    // shown.
                                    if (!IsVisibleFile(m_strCurDir + frm.GetFileName()))
                                    {
                                        MessageBox.Show(CLangGlobal.m_dictLanguage["86"]);
                                    }
                                    else
                                        File.Move(m_strCurDir + listView1.SelectedItems[0].Text, m_strCurDir + frm.GetFileName());
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                }
                            }
                        }
                        // The list is reloaded after every confirmed dialog, including refused or
                        // failed renames.
                        UpdateLocalListView(listView1, m_strCurDir);
                    }
                }
            }
            
        }        

        /// <summary>
        /// Runs on the worker thread until m_bbackgroundWorkerStatusThread turns false, polling
        /// once a second. m_bbackgroundWorkerStatusStop is false while the loop runs and is set
        /// true only after the final Disconnect, so it signals that the connection has been closed.
        /// </summary>
        private void backgroundWorkerProgress_DoWork(object sender, DoWorkEventArgs e)
        {
            m_bbackgroundWorkerStatusStop = false;
            CNCInfoClass cnc = null;
            bool bWorking;
            bool bAlarm;
            // Both start empty, so the first pass with a machine selected disconnects the new
            // object and then connects with the current local and remote addresses.
            string strLastConnectIP = string.Empty;
            string strIP = string.Empty;
            while (m_bbackgroundWorkerStatusThread) //一直執行
            {                
                // With no machine selected, the status message is hidden and the loop just sleeps.
                if (m_strRemoteIPPort.CompareTo(string.Empty) == 0) //未選IP
                {
                    CNCMsgHide();
                    Thread.Sleep(1000);
                }
                else
                {
                    if(cnc == null)
                    {
                        cnc = new CNCInfoClass();
                    }                                        
                    // A change of m_thisIP or of the host part forces a disconnect; the IsConnect
                    // check below then reconnects with the new pair on the same pass.
                    if (strLastConnectIP.CompareTo(m_thisIP) != 0)
                    {
                        //切換本機IP
                        strLastConnectIP = m_thisIP;
                        cnc.Disconnect();
                    }                    
                    string[] strTemp = m_strRemoteIPPort.Split(':');
                    if (strIP.CompareTo(strTemp[0]) != 0)
                    {                        
                        //切換機台IP
                        strIP = strTemp[0];
                        cnc.Disconnect();
                    }
                    if (cnc.IsConnect() == false)
                    {
                        // A negative SetConnectInfo result skips Connect, and the pass ends after
                        // the sleep with no status change.
                        if (cnc.SetConnectInfo(strLastConnectIP, strIP, 3000) >= 0)
                        {
                            cnc.Connect();
                        }  
                    }
                    if (cnc.IsConnect() == true)
                    {
                        // A failed flag read leaves the message as it was. The run flag is checked
                        // again before each UI call, so a stop request made during the read does
                        // not change the message afterwards.
                        if (cnc.READ_CNCFlag(out bWorking, out bAlarm) >= 0)
                        {
                            if (bWorking)
                            {
                                if (m_bbackgroundWorkerStatusThread)
                                {
                                    CNCMsgText(CLangGlobal.m_dictLanguage["74"]);
                                    CNCMsgShow();
                                }
                            }
                            else
                            {
                                if (m_bbackgroundWorkerStatusThread)
                                    CNCMsgHide();
                            }                            
                        }
                    }                     
                    Thread.Sleep(1000);
                }                                                
            }
            // Disconnect is called only if a connection object was created, which happens only
            // once a machine has been selected.
            if (cnc != null)
                cnc.Disconnect();
            m_bbackgroundWorkerStatusStop = true;
        }

        private void buttonDeleteLocalIP_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Message number 32769 restores the window to its normal state and briefly makes it
        /// topmost, which brings it in front of other windows without keeping it there.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg) //手動解析Message
            {
                case 32769:
                    this.WindowState = FormWindowState.Normal;
                    this.TopMost = true;
                    this.TopMost = false;
                    break;
            }
            base.WndProc(ref m); //未處理的MSG在繼續往下傳
        }

        /// <summary>
        /// Previews the chosen font. Empty text falls back to Tahoma at size 9, so the preview can
        /// be built before both boxes have a value.
        /// </summary>
        private void comboBoxFontName_SelectedIndexChanged(object sender, EventArgs e)
        {
            labelPreviewFont.Font = new Font(comboBoxFontName.Text == "" ? "Tahoma" : comboBoxFontName.Text, Convert.ToInt32(comboBoxFontSize.Text == "" ? "9" : comboBoxFontSize.Text));
        }

        /// <summary>
        /// Gives the same preview as the font name handler and keeps it in step when the size
        /// changes.
        /// </summary>
        private void comboBoxFontSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            labelPreviewFont.Font = new Font(comboBoxFontName.Text == "" ? "Tahoma" : comboBoxFontName.Text, Convert.ToInt32(comboBoxFontSize.Text == "" ? "9" : comboBoxFontSize.Text));
        }

        /// <summary>
        /// Creates a folder in the current remote directory. The path is trimmed of trailing
        /// backslashes and split on backslashes; fewer than two parts, e.g. "A\" giving just "A",
        /// means the method returns without doing anything.
        /// </summary>
        private void RemoteNewFolder(Object sender, EventArgs e)
        {
            if (m_strCurRemoteDir.TrimEnd(new char[] { '\\' }).Split(new char[] { '\\' }).Length < 2)
                return;
            FormNewFolder frm = new FormNewFolder();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                // The progress message is stopped around the failure box and then restarted, so
                // the single MsgThreadStop at the end still pairs with an active message.
                MsgThreadStart(CLangGlobal.m_dictLanguage["57"]); //建立資料夾中，請稍後...;
                if (ConnectTo(m_strRemoteIPPort, false))
                {
                    // The displayed directory is turned into the path sent to CmdMKD. The new name
                    // is appended directly, so the result is only correct when that path ends with
                    // its separator.
                    string strRemoteCurPath = GetRealRemotePath(GetRemotePath(m_strCurRemoteDir));
                    string strFolder = strRemoteCurPath + frm.m_strName;
                    if (!CmdMKD(strFolder))
                    {
                        MsgThreadStop();
                        MessageBox.Show(CLangGlobal.m_dictLanguage["70"]);
                        MsgThreadStart(CLangGlobal.m_dictLanguage["57"]);
                    }
                    // The list is refreshed after a fresh ConnectTo whether or not the folder was
                    // created.
                    if (ConnectTo(m_strRemoteIPPort, false))
                    {
                        UpdateRemoteListView(m_strCurRemoteDir);                        
                    }
                }
                MsgThreadStop();
            }
        }

        /// <summary>
        /// Split always returns at least one part, so any non-empty remote directory is reconnected
        /// and re-listed, while an empty one reloads the host list.
        /// </summary>
        private void RefreshRemote(Object sender, EventArgs e)
        {
            MsgThreadStart(CLangGlobal.m_dictLanguage["54"]);
            if (m_strCurRemoteDir != "" && m_strCurRemoteDir.TrimEnd(new char[] { '\\' }).Split('\\').Length >= 1)            
            {
                ConnectTo(m_strRemoteIPPort, false);
                UpdateRemoteListView(m_strCurRemoteDir);
            }
            else
            {
                RefreshRemoteHostListView();
            }
            MsgThreadStop();                       
        }
        /// <summary>
        /// Reloads the local list for m_strCurDir between the start and stop of the progress
        /// message.
        /// </summary>
        private void RefreshLocal(Object sender, EventArgs e)
        {
            MsgThreadStart(CLangGlobal.m_dictLanguage["54"]);
            UpdateLocalListView(listView1, m_strCurDir);
            MsgThreadStop();
        }

        /// <summary>
        /// Builds the remote context menu fresh on each right click. Refresh is always offered; new
        /// folder is offered only when the current directory splits into two or three parts, e.g.
        /// "A\B" or "A\B\C" but not "A" or "A\B\C\D".
        /// </summary>
        private void listView2_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                m_popupMenu.MenuItems.Clear();
                m_popupMenu.MenuItems.Add(CLangGlobal.m_dictLanguage["71"], new EventHandler(RefreshRemote));
                if (m_strCurRemoteDir != "" && m_strCurRemoteDir.TrimEnd(new char[] { '\\' }).Split('\\').Length >= 2 && m_strCurRemoteDir.TrimEnd(new char[] { '\\' }).Split('\\').Length <= 3 ) //允許建立資產目錄
                    m_popupMenu.MenuItems.Add(CLangGlobal.m_dictLanguage["65"], new EventHandler(RemoteNewFolder));                
                
                m_popupMenu.Show(listView2, e.Location);
            }
        }

        /// <summary>
        /// The local list's right-click menu has only the refresh entry.
        /// </summary>
        private void listView1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                m_popupMenu.MenuItems.Clear();
                m_popupMenu.MenuItems.Add(CLangGlobal.m_dictLanguage["71"], new EventHandler(RefreshLocal));
                m_popupMenu.Show(listView1, e.Location);
            }
        }

        /// <summary>
        /// Suppressing every key stops typing into the host box, so its value only comes from its
        /// list.
        /// </summary>
        private void comboBoxDNCHosts_KeyDown(object sender, KeyEventArgs e)
        {
            e.SuppressKeyPress = true;
        }

        #region Network Config        
        private void backgroundWorkerStatus_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        private void comboBoxAdaptors_KeyPress(object sender, KeyPressEventArgs e)
        {
            
        }

        /// <summary>
        /// Typed keys are blocked so the adapter box only takes list values.
        /// </summary>
        private void comboBoxAdaptors_KeyDown(object sender, KeyEventArgs e)
        {
            e.SuppressKeyPress = true;
        }
        #endregion

        private void comboBoxLanguage_KeyDown(object sender, KeyEventArgs e)
        {
            e.SuppressKeyPress = true;
        }

        private void comboBoxFontName_KeyDown(object sender, KeyEventArgs e)
        {
            e.SuppressKeyPress = true;
        }

        /// <summary>
        /// The language, font name and font size boxes block typing the same way, which keeps the
        /// size text numeric for buttonLangApply_Click.
        /// </summary>
        private void comboBoxFontSize_KeyDown(object sender, KeyEventArgs e)
        {
            e.SuppressKeyPress = true;
        }

        /// <summary>
        /// Opens the advanced settings dialog modally; nothing from it is read back here.
        /// </summary>
        private void buttonAdvance_Click(object sender, EventArgs e)
        {
            FormAdvance frm = new FormAdvance();
            frm.ShowDialog();
        }

        private void listView1_MouseDown(object sender, MouseEventArgs e)
        {
            
        }

        private void listView2_DragEnter(object sender, DragEventArgs e)
        {
            
        }

        private void listView2_DragDrop(object sender, DragEventArgs e)
        {
               
        }

        /// <summary>
        /// In the local, remote and share lists, Enter moves into the selected directory through
        /// the matching helper.
        /// </summary>
        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
                IntoLocalDirectory();
        }

        private void listView2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
                IntoRemoteDirectory();
        }

        private void listViewLocalShare_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
                IntoLocalShareDirectory();
        }

        /// <summary>
        /// Checks that the user holds permission on the selected machine and returns 1 if so. Other
        /// results are -1 for no machine, no connection or a failed unlock, -2 when the password
        /// dialog is cancelled, -3 when the login path is refused, or the negative code from
        /// IsBseries. A true GlobalVar.m_bPassPerm returns 1 at once, so a granted permission is
        /// not checked again while that flag stays set.
        /// </summary>
        private int CheckPerm()
        {            
            int iRtn = 1;
            if (m_strRemoteIPPort == "")
            {
                MessageBox.Show(CLangGlobal.m_dictLanguage["28"]);
                return -1;
            }
            if (GlobalVar.m_bPassPerm)
                return iRtn;
            int iRet;
            bool bnewP = false;
            // These start empty, so the comparisons below always copy m_thisIP and the host part
            // of m_strRemoteIPPort; a new CNCInfoClass is connected on every call.
            string strLastConnectIP = string.Empty;
            string strIP = string.Empty;
            CNCInfoClass cnc = new CNCInfoClass();
            if (strLastConnectIP.CompareTo(m_thisIP) != 0)
            {
                //切換本機IP
                strLastConnectIP = m_thisIP;
            }

            string[] strTemp = m_strRemoteIPPort.Split(':');
            if (strIP.CompareTo(strTemp[0]) != 0)
            {
                //切換機台IP
                strIP = strTemp[0];
            }
            if (cnc.IsConnect() == false)
            {
                if (cnc.SetConnectInfo(strLastConnectIP, strIP, 3000) >= 0)
                {
                    cnc.Connect();
                }
            }
            if (cnc.IsConnect() == true)
            {
                //檢查機台型號
                int iRes = cnc.IsBseries();
                // IsBseries chooses the check. Its B-series code selects the unlock path, any
                // other non-negative value selects the ConnectTo login path, and a negative value
                // is returned as the result after disconnecting.
                if (iRes == (int)APIReturnCode.API_RET_BSERIES_CNC)
                {
                    bnewP = true;
                }
                else if (iRes >= 0)
                {
                    bnewP = false;
                }
                else
                {
                    cnc.Disconnect();
                    iRtn = iRes;
                    return iRtn;
                }
            }
            else
            {
                iRtn = -1;
                return iRtn;
            }

            if (bnewP)
            {
                #region "A-B machine"
                try
                {
                    ushort CNC_Perm;
                    // A permission level of 1 or more needs no unlock, and iRtn stays 1 without
                    // setting m_bPassPerm, so the next call checks again. A failed permission read
                    // gives -1.
                    if (cnc.READ_current_permission(out CNC_Perm) >= 0)
                    {
                        if (CNC_Perm < 1)
                        {
                            #region "Check privilege1,2 default password"
                            // With a stored account and password, levels 1, 2 and 16 are tried in
                            // that order, and the first success grants access; if all three fail,
                            // the same three are tried once more. Example: stored credentials
                            // rejected at 1 and 2 but accepted at 16 give iRtn 1 and m_bPassPerm
                            // true with no dialog.
                            if (GlobalVar.m_strUserAccount.CompareTo(string.Empty) != 0 && GlobalVar.m_strUserPWD.CompareTo(string.Empty) != 0)
                            {
                                int ichk = cnc.UnLockPermission((ushort)1, GlobalVar.m_strUserAccount, GlobalVar.m_strUserPWD);
                                if (ichk < 0) //OP
                                {
                                    ichk = cnc.UnLockPermission((ushort)2, GlobalVar.m_strUserAccount, GlobalVar.m_strUserPWD);
                                    if (ichk < 0)
                                    {
                                        ichk = cnc.UnLockPermission((ushort)16, GlobalVar.m_strUserAccount, GlobalVar.m_strUserPWD); //MI
                                        if (ichk < 0)
                                        {
                                            GlobalVar.m_bPassPerm = false;
                                            ichk = cnc.UnLockPermission((ushort)1, GlobalVar.m_strUserAccount, GlobalVar.m_strUserPWD);
                                            if (ichk < 0) //OP
                                            {
                                                ichk = cnc.UnLockPermission((ushort)2, GlobalVar.m_strUserAccount, GlobalVar.m_strUserPWD);
                                                if (ichk < 0)
                                                {
                                                    ichk = cnc.UnLockPermission((ushort)16, GlobalVar.m_strUserAccount, GlobalVar.m_strUserPWD);
                                                    if (ichk < 0)
                                                    {
                                                        GlobalVar.m_bPassPerm = false;
                                                        iRtn = -1;
                                                    }
                                                    else
                                                    {
                                                        GlobalVar.m_bPassPerm = true;
                                                    }
                                                }
                                                else
                                                {
                                                    iRtn = 1;
                                                    GlobalVar.m_bPassPerm = true;
                                                }
                                            }
                                            else
                                            {
                                                iRtn = 1;
                                                GlobalVar.m_bPassPerm = true;
                                            }
                                        }
                                        else
                                        {
                                            iRtn = 1;
                                            GlobalVar.m_bPassPerm = true;
                                        }
                                    }
                                    else
                                    {
                                        iRtn = 1;
                                        GlobalVar.m_bPassPerm = true;
                                    }
                                }
                                else
                                {
                                    iRtn = 1;
                                    GlobalVar.m_bPassPerm = true;
                                }

                                // If the stored credentials failed all six tries, the password
                                // dialog is shown and its outcome replaces the -1 set above.
                                // Cancel gives -2; otherwise the credentials in GlobalVar get one
                                // more pass through levels 1, 2 and 16, with the key 103 message
                                // and -1 if all fail.
                                if (!GlobalVar.m_bPassPerm)
                                {
                                    FormCheckPWD frmPwd = new FormCheckPWD(bnewP);
                                    if (frmPwd.ShowDialog() != DialogResult.OK)
                                    {
                                        iRtn = -2;
                                    }
                                    else
                                    {
                                        ichk = cnc.UnLockPermission((ushort)1, GlobalVar.m_strUserAccount, GlobalVar.m_strUserPWD);
                                        if (ichk < 0) //OP
                                        {
                                            ichk = cnc.UnLockPermission((ushort)2, GlobalVar.m_strUserAccount, GlobalVar.m_strUserPWD);
                                            if (ichk < 0)
                                            {
                                                ichk = cnc.UnLockPermission((ushort)16, GlobalVar.m_strUserAccount, GlobalVar.m_strUserPWD); //MI
                                                if (ichk < 0)
                                                {
                                                    GlobalVar.m_bPassPerm = false;
                                                    MessageBox.Show(CLangGlobal.m_dictLanguage["103"]);
                                                    iRtn = -1;
                                                }
                                                else
                                                {
                                                    iRtn = 1;
                                                    GlobalVar.m_bPassPerm = true;
                                                }
                                            }
                                            else
                                            {
                                                iRtn = 1;
                                                GlobalVar.m_bPassPerm = true;
                                            }
                                        }
                                        else
                                        {
                                            iRtn = 1;
                                            GlobalVar.m_bPassPerm = true;
                                        }
                                    }
                                    frmPwd.Dispose();
                                    GC.Collect();
                                }
                            }
                            #endregion
                            #region "Try UnLockPermission"
                            else
                            {
                                // Without both a stored account and a password, the dialog is
                                // shown straight away, followed by the same level 1, 2, 16
                                // sequence with the same results.
                                FormCheckPWD frmPwd = new FormCheckPWD(bnewP);
                                if (frmPwd.ShowDialog() != DialogResult.OK)
                                {
                                    iRtn = -2;
                                }
                                else
                                {
                                    int ichk = cnc.UnLockPermission((ushort)1, GlobalVar.m_strUserAccount, GlobalVar.m_strUserPWD);
                                    if (ichk < 0) //OP
                                    {
                                        ichk = cnc.UnLockPermission((ushort)2, GlobalVar.m_strUserAccount, GlobalVar.m_strUserPWD);
                                        if (ichk < 0)
                                        {
                                            ichk = cnc.UnLockPermission((ushort)16, GlobalVar.m_strUserAccount, GlobalVar.m_strUserPWD); //MI
                                            if (ichk < 0)
                                            {
                                                GlobalVar.m_bPassPerm = false;
                                                MessageBox.Show(CLangGlobal.m_dictLanguage["103"]);
                                                iRtn = -1;
                                            }
                                            else
                                            {
                                                iRtn = 1;
                                                GlobalVar.m_bPassPerm = true;
                                            }
                                        }
                                        else
                                        {
                                            iRtn = 1;
                                            GlobalVar.m_bPassPerm = true;
                                        }
                                    }
                                    else
                                    {
                                        iRtn = 1;
                                        GlobalVar.m_bPassPerm = true;
                                    }
                                }
                                frmPwd.Dispose();
                                GC.Collect();
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        iRtn = -1;
                    }
                }
                catch
                {
                    iRtn = -1;                    
                }
                finally
                {
                    // The A-B path uses its own CNCInfoClass connection, which is always closed
                    // here; the Oi path closes it and its ConnectTo in its own finally.
                    cnc.Disconnect();
                }


                #endregion
            }
            else
            {
                #region "Oi machine"
                try
                {
                    // This path opens a ConnectTo session. CMD_CHKCNCPERM returning 0 skips the
                    // login, and iRtn stays 1 without setting m_bPassPerm.
                    if (ConnectTo(m_strRemoteIPPort, false))
                    {
                        iRet = CMD_CHKCNCPERM();
                        if (iRet != 0)
                        {
                            #region "Login"                            
                            FormCheckPWD frmPwd = new FormCheckPWD();
                            if (frmPwd.ShowDialog() != DialogResult.OK)
                            {
                                iRtn = -2;
                            }
                            else
                            {
                                // Only the password is checked, first with CMD_CHKUSERPERM and
                                // then with CMD_CHKMachinePERM; a result of 1 from either grants
                                // access, and if both fail the key 95 message is shown and -3 is
                                // returned.
                                if (CMD_CHKUSERPERM(GlobalVar.m_strUserPWD) != 1)  //OP
                                {
                                    if (CMD_CHKMachinePERM(GlobalVar.m_strUserPWD) != 1) //MI
                                    {
                                        MessageBox.Show(CLangGlobal.m_dictLanguage["95"]);
                                        iRtn = -3;
                                        GlobalVar.m_bPassPerm = false;
                                    }
                                    else
                                    {
                                        GlobalVar.m_bPassPerm = true;
                                    }
                                }
                                else
                                {
                                    GlobalVar.m_bPassPerm = true;
                                }
                            }
                            #endregion
                        }
                    }
                    else
                        iRtn = -1;
                }
                catch
                {
                    iRtn = -1;
                }
                finally
                {
                    // Both the ConnectTo session and the CNCInfoClass connection opened for the
                    // model check are closed on every outcome of this path.
                    CloseConnect();
                    cnc.Disconnect();
                }

                #endregion
            }            
            return iRtn;            
        }

        private void listView2_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Set the ListViewItemSorter property to a new ListViewItemComparer object.
            ListViewItemComparer lvic = new ListViewItemComparer(e.Column);
            // The comparer's direction comes from Sorting before it is flipped. On an Ascending
            // list, a click sorts ascending and leaves Sorting at Descending, so the next click
            // sorts descending. Assigning the comparer sorts the items once, and it is cleared
            // right after.
            lvic.bAscending = listView2.Sorting == SortOrder.Ascending;
            if (lvic.bAscending)
            {
                listView2.Sorting = SortOrder.Descending;
            }
            else
            {
                listView2.Sorting = SortOrder.Ascending;
            }
            listView2.ListViewItemSorter = lvic;
            listView2.ListViewItemSorter = null;
        }

        private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Set the ListViewItemSorter property to a new ListViewItemComparer object.
            ListViewItemComparer lvic = new ListViewItemComparer(e.Column);
            // Uses the same direction toggle as listView2_ColumnClick, applied to the local list.
            lvic.bAscending = listView1.Sorting == SortOrder.Ascending;
            if (lvic.bAscending)
            {
                listView1.Sorting = SortOrder.Descending;
            }
            else
            {
                listView1.Sorting = SortOrder.Ascending;
            }
            listView1.ListViewItemSorter = lvic;
            listView1.ListViewItemSorter = null;
        }

        private void btnEnterIPAddress_Click(object sender, EventArgs e)
        {
            FormInputIPAddress frm = new FormInputIPAddress();
            frm.ShowDialog();
            if (frm.cncIPAddress != "")
            {
                string strIPAddr = " \\" + frm.cncIPAddress;
                m_strCurRemoteDir = "";
                m_strRemoteIPPort = "";
                textBoxCNC.Text = "";
                listView2.Items.Clear();
                comboBoxDNCHosts.Items.Clear();
                listBoxCNC.Items.Clear();
                listBoxCNC.Update();
                comboBoxDNCHosts.Items.Add("");
                ListViewItem item = listView2.Items.Add(strIPAddr, 3);                
                ListViewItemComparer lvic = new ListViewItemComparer();
                listView2.Sorting = SortOrder.Descending;
                listView2.ListViewItemSorter = lvic;
                listView2.ListViewItemSorter = null;
            }
        }

        /// <summary>
        /// Compresses a chosen .NC or .CNC file through CompressGCodeClass; a nonzero result from
        /// the compressor shows nothing.
        /// </summary>
        private void btnEncryption_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDlg = new OpenFileDialog();
            fileDlg.Title = "Select file";
            fileDlg.InitialDirectory = @"C:\";            
            fileDlg.Filter = "NC files (*.*)|*.NC;*.CNC";
            if (fileDlg.ShowDialog() == DialogResult.OK)
            {
                CompressGCodeClass cmsC = new CompressGCodeClass();
                // A return of 0 means success. The reported name keeps only the file name's text
                // before the first dot; for example "C:\jobs\part.A.NC" is shown as "part.DCF".
                if (cmsC.CompressFileToCPRS(fileDlg.FileName) == 0)
                {
                    string strName = Path.GetFileName(fileDlg.FileName).Split('.')[0] + ".DCF";
                    MessageBox.Show(strName + " " + CLangGlobal.m_dictLanguage["101"]);                    
                }
            }
        }

        /// <summary>
        /// Stores the picked local address in m_thisIP, which the status worker compares on each
        /// pass to reconnect from the new address. It also fills the mask, gateway and DHCP box
        /// from GetNetConfig for that address.
        /// </summary>
        private void cmb_LocalIP_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_thisIP = cmb_LocalIP.Text.ToString();
            CNCNetClass netC = new CNCNetClass();
            string strData, strMask, strGate;
            bool bDHCP;
            netC.GetNetConfig(m_thisIP, out strData, out strMask, out strGate, out bDHCP);
            textBoxMask.Text = strMask;
            textBoxGateway.Text = strGate;
            if (bDHCP)
                checkBoxDHCP.Checked = true;
            else
                checkBoxDHCP.Checked = false;
        }

        private void cmb_LocalIP_TextChanged(object sender, EventArgs e)
        {
            // Typed text also updates m_thisIP, so an address that is not in the list still takes
            // effect.
            m_thisIP = cmb_LocalIP.Text.ToString();            
        }

        /// <summary>
        /// Designer disposal: components holds the non-control components the designer created and
        /// is disposed only when disposing is true, before the base class releases the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

}
