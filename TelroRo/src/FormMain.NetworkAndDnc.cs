/*
 * Configures Windows network adapters through WMI and reads their settings back, tracks connected
 * DNC hosts by remote address, frames and receives packets on sockets, resolves shared file names,
 * and indexes a DNC text file by line so a window of its lines can be shown. GetAdaptors pairs WMI
 * adapter configurations with NetworkInterface objects by MAC address and calls GetNetConfig for
 * each match. ReceivePacket reads a fixed 13-byte header through ReceiveFully, sizes the rest with
 * ParseHeader, and then hands the whole packet to ParsePacket. Share-list entries are six
 * comma-separated fields ending in the full local path, and the name resolvers match on the first
 * field. InitialFileDNC must fill the offset list before DispCurrentDNC can seek into the file
 * with it.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Management;
using Microsoft.Win32;

using TelroRo;
using CompressGCode;

namespace TelroRo {
    public partial class FormMain : System.Windows.Forms.Form {

        /// <summary>
        /// Applies a static configuration to the adapter whose WMI Index is strAdaptor, which is
        /// concatenated straight into the object path. Three WMI methods run in order: address and
        /// mask first, then the gateway, then DNS. Each step gets a fresh parameter object from
        /// GetMethodParameters, and the return values of InvokeMethod are not read.
        /// </summary>
        public void SetNetConfig(string strIP, string strSubmask, string strGateway, string strDNS1, string strDNS2, string strAdaptor) {
            ManagementObject mo = new ManagementObject("Win32_NetworkAdapterConfiguration.INDEX=" + strAdaptor);
            ManagementBaseObject newIP = mo.GetMethodParameters("EnableStatic");
            newIP["IPAddress"] = new string[] { strIP };
            newIP["SubnetMask"] = new string[] { strSubmask };
            mo.InvokeMethod("EnableStatic", newIP, null);

            newIP = mo.GetMethodParameters("SetGateways");
            newIP["DefaultIPGateway"] = new string[] { strGateway };
            mo.InvokeMethod("SetGateways", newIP, null);

            newIP = mo.GetMethodParameters("SetDNSServerSearchOrder");
            // The array order is the resolver search order, so strDNS1 is queried before strDNS2.
            newIP["DNSServerSearchOrder"] = new string[] { strDNS1, strDNS2 };
            mo.InvokeMethod("SetDNSServerSearchOrder", newIP, null);
        }

        /// <summary>
        /// Returns a NET_ADAPTORS filled from the WMI configuration with the given Index.
        /// Array-valued properties keep only their first element. Any field whose property comes
        /// back null or empty keeps its default value.
        /// </summary>
        public NET_ADAPTORS GetNetConfig(string strAdaptorIndex)
        {
            NET_ADAPTORS adaptors;
            adaptors = new NET_ADAPTORS();
            // Names the root\CIMV2 scope explicitly, unlike the other ManagementObject
            // constructions here, which use the default scope.
            ManagementObject mo = new ManagementObject("root\\CIMV2", "Win32_NetworkAdapterConfiguration.INDEX=" + strAdaptorIndex, null);
            LogToFile("GetNetConfig");
            adaptors.strMAC = mo.GetPropertyValue("MACAddress").ToString();
            adaptors.bDHCPEnabled = (Boolean)mo.GetPropertyValue("DHCPEnabled");

            // IPAddress can hold several addresses, but only element 0 is stored.
            String[] addresses = (String[])mo.GetPropertyValue("IPAddress");
            if (addresses != null && addresses.Length != 0) {
                adaptors.strIP = addresses[0];
                LogToFile(adaptors.strIP);
            }
           

            String[] subnetMasks = (String[])mo.GetPropertyValue("IPSubnet");
            if (subnetMasks != null && subnetMasks.Length != 0) {
                adaptors.strMask = subnetMasks[0];
                LogToFile(adaptors.strMask);
            }
               
            
            String[] ips = (String[])mo.GetPropertyValue("DefaultIPGateway");
            if (ips != null && ips.Length != 0) adaptors.strGateway = ips[0];

            String[] DNSS = (String[])mo.GetPropertyValue("DNSServerSearchOrder");
            if (DNSS != null && DNSS.Length != 0) {
                adaptors.strDN1 = DNSS[0];
               
            }
            // A second DNS server is recorded only when the list has at least two entries.
            if (DNSS != null && DNSS.Length > 1) {
                adaptors.strDN2 = DNSS[1];
              
            }
            return adaptors;
        }

        /// <summary>
        /// Switches the adapter to DHCP and then releases and renews the lease, so a new address is
        /// requested at once instead of at lease expiry. EnableDHCP runs first so that the release
        /// and renew act on the DHCP configuration.
        /// </summary>
        public void StartDHCP(string strAdaptorIndex) 
        {
            ManagementObject mo = new ManagementObject("Win32_NetworkAdapterConfiguration.INDEX=" + strAdaptorIndex);
            mo.InvokeMethod("EnableDHCP", null);
            mo.InvokeMethod("ReleaseDHCPLease", null);
            mo.InvokeMethod("RenewDHCPLease", null);
        }

        /// <summary>
        /// Lists the names of IP-enabled adapters in the combo box. For each WMI configuration it
        /// scans every NetworkInterface for one with the same MAC. On a match it adds the interface
        /// name to the combo and appends the adapter's Index and its GetNetConfig result. The combo
        /// and m_listNetAdaptors are cleared and refilled together, so item i in the combo
        /// corresponds to entry i in m_listNetAdaptors.
        /// </summary>
        private void GetAdaptors(ComboBox combo) 
        {
            combo.Items.Clear();
            NetworkInterface[] objCards = NetworkInterface.GetAllNetworkInterfaces();
            String strV4Stack = "Select * from Win32_NetworkAdapterConfiguration where IPEnabled=True";
            ManagementObjectSearcher searcherV4Stack = new ManagementObjectSearcher(strV4Stack);
            m_listNetAdaptors.Clear();
            foreach (ManagementObject queryObj in searcherV4Stack.Get())
            {
                foreach (NetworkInterface objCard in objCards)
                {
                    // WMI reports the MAC with colons. Stripping them turns "00:1A:2B:3C:4D:5E"
                    // into "001A2B3C4D5E", the form PhysicalAddress.ToString produces. The
                    // comparison is case-sensitive.
                    if (String.Compare(Regex.Replace(queryObj["MACAddress"].ToString(), ":", "").Trim(), objCard.GetPhysicalAddress().ToString()) == 0)
                    {
                        combo.Items.Add(objCard.Name.ToString());
                        m_listNetAdaptorsIndex.Add(Convert.ToUInt32(queryObj["Index"]));
                        m_listNetAdaptors.Add(GetNetConfig(Convert.ToUInt32(queryObj["Index"]).ToString()));
                    }
                }
            }
            // Selects the first adapter when any were found. An empty combo is left with no
            // selection.
            if (combo.Items.Count > 0) combo.SelectedIndex = 0;
        }

        /// <summary>
        /// Linear, exact string search for the address among the connected DNC hosts.
        /// </summary>
        private bool IsDNCRunning(string strIP) {
            for (int i = 0; i < m_listDNCHosts.Count; i++) {
                if (m_listDNCHosts[i] == strIP) return true;
            }
            return false;
        }

        /// <summary>
        /// True when at least one DNC host is registered.
        /// </summary>
        private bool IsDNCRunning() {
            if (m_listDNCHosts.Count > 0) return true;
            else return false;
        }


        /// <summary>
        /// Registers the peer by IP address only, with the port dropped, so several connections
        /// from one machine count as one host. An address that is already listed is not added
        /// again.
        /// </summary>
        private void AddDNCHost(Socket socket) {
            IPEndPoint ipep = (IPEndPoint)socket.RemoteEndPoint;
            IPAddress remoteip = ipep.Address;
            string strip = remoteip.ToString();
           
            if (!IsDNCRunning(strip)) m_listDNCHosts.Add(strip);
            
        }

        /// <summary>
        /// Removes the first entry equal to the peer address. AddDNCHost never stores duplicates,
        /// so this removes the only one. A missing address is ignored.
        /// </summary>
        private void RemoveDNCHost(Socket socket) {
            IPEndPoint ipep = (IPEndPoint)socket.RemoteEndPoint;
            IPAddress remoteip = ipep.Address;
            string strip = remoteip.ToString();
     
            for (int i = 0; i < m_listDNCHosts.Count; i++) {
                if (m_listDNCHosts[i] == strip) {
                    m_listDNCHosts.RemoveAt(i);
                    return;
                }
            }

        }

        /// <summary>
        /// Sends a reply whose header is "ACK" plus a NUL terminator (header length 4) and whose
        /// data length is 0. MakePacket frames these bytes into sendBuffer and returns the byte
        /// count to send. A send failure is logged and not rethrown.
        /// </summary>
        private void CmdACK(Socket stream) {
            byte[] cmdHeaderBuf = new byte[512];
            byte[] cmdDataBuf = new byte[2048];
            byte[] sendBuffer = new byte[4000];
            int nSend = 0;
            cmdHeaderBuf[0] = (byte)'A';
            cmdHeaderBuf[1] = (byte)'C';
            cmdHeaderBuf[2] = (byte)'K';
            cmdHeaderBuf[3] = 0;
            try {
                nSend = MakePacket(sendBuffer, cmdHeaderBuf, 4, cmdDataBuf, 0, 0, 0);
                stream.Send(sendBuffer, nSend, SocketFlags.None);
            } catch (Exception exp) {
                LogToFile(exp.Message);
            }
        }

        /// <summary>
        /// Same framing as CmdACK, but the header is "ERR" plus a NUL terminator.
        /// </summary>
        private void CmdERROR(Socket stream) {
            byte[] cmdHeaderBuf = new byte[512];
            byte[] cmdDataBuf = new byte[2048];
            byte[] sendBuffer = new byte[4000];
            int nSend = 0;
            cmdHeaderBuf[0] = (byte)'E';
            cmdHeaderBuf[1] = (byte)'R';
            cmdHeaderBuf[2] = (byte)'R';
            cmdHeaderBuf[3] = 0;
            try {
                nSend = MakePacket(sendBuffer, cmdHeaderBuf, 4, cmdDataBuf, 0, 0, 0);
                stream.Send(sendBuffer, nSend, SocketFlags.None);
            } catch (Exception exp) {
                LogToFile(exp.Message);
            }
        }

        /// <summary>
        /// Returns 1 once a full packet parses, and -1 on a short read, a bad header, a stop
        /// request or a packet larger than the buffer. The buffer is cleared on entry.
        /// </summary>
        private int ReceivePacket(Socket socket, byte[] PacketBuf) {
            int Recived = 0;
            int ReciveCount = 0;

            byte[] cmdHeaderBuf = new byte[512];
            byte[] cmdDataBuf = new byte[3048];

            ushort HeaderSize = 0;

            ushort DataSize = 0;

            uint filesize = 0;
            uint ndoffset = 0;

            byte chNumSeq;
            byte chIsCompressed;

            Array.Clear(PacketBuf, 0, PacketBuf.Length);
            // When ParsePacket rejects what was read, the loop goes round again and reads another
            // 13-byte header after the bytes already held. Data therefore keeps accumulating until
            // a parse succeeds, the buffer is full, the stream ends, or a stop is requested.
            while (ReciveCount < PacketBuf.Length && !m_bShareFileThreadStop) {

                // Reads the 13-byte fixed header first. Fewer than 13 bytes before the connection
                // closes ends the loop with -1.
                Recived = ReceiveFully(socket, PacketBuf, ReciveCount, 13);

                ReciveCount += Recived;
                if (Recived == 13) {

                   

                    if (ParseHeader(PacketBuf, cmdHeaderBuf, ref HeaderSize, cmdDataBuf, ref filesize, ref ndoffset, ref DataSize, out chNumSeq, out chIsCompressed)) {
                        // This checks the buffer before the second read so it cannot overrun. The
                        // 5 is a trailer counted beyond the header and data. Example: with 13
                        // bytes held, HeaderSize 20 and DataSize 1000, the packet needs 13 + 1025
                        // = 1038 bytes of PacketBuf.
                        if (ReciveCount + HeaderSize + DataSize + 5 > PacketBuf.Length) break;

                        // ReceiveFully can return fewer bytes than requested if the peer closes or
                        // a stop is requested. In that case ParsePacket sees a partial packet.
                        Recived = ReceiveFully(socket, PacketBuf, ReciveCount, HeaderSize + DataSize + 5);
                        ReciveCount += Recived;

                        if (ParsePacket(PacketBuf, cmdHeaderBuf, ref HeaderSize, cmdDataBuf, ref filesize, ref ndoffset, ref DataSize, out chNumSeq, out chIsCompressed)){
                            return 1;
                        }
 
                        
                    }
                    else {
                        break;
                    }
                }
                else {
                    break;
                }
            }
            return -1;
        }

        /// <summary>
        /// Loops because Socket.Receive may return fewer bytes than asked for. A return of 0 means
        /// the peer closed the connection, which ends the loop, as does the stop flag. The result
        /// is the count actually stored at buf[offset..], which can be less than size.
        /// </summary>
        private int ReceiveFully(Socket socket, byte[] buf, int offset, int size) {
            int total = 0;
            while (total < size && !m_bShareFileThreadStop) {
                int n = socket.Receive(buf, offset + total, size - total, SocketFlags.None);
                if (n <= 0) break;
                total += n;
            }
            return total;
        }

        /// <summary>
        /// Takes the last backslash-separated segment of str and compares it case-insensitively
        /// with the first field of each six-field share entry. The first match returns its sixth
        /// field, the full local path; no match returns "". For example, "N:\PARTS" looks up
        /// "PARTS". The lock is the same one AddLocalFileToShareList holds while it edits
        /// m_listShare.
        /// </summary>
        private string GetShareFileFullName(string str, List<string> list) {
            lock (m_objShareListSync) {
                string strFullName = "";
                String[] words = str.Split('\\');
                if (words.Length != 0) {
                    for (int i = 0; i < list.Count; i++) {
                        string[] words2 = list[i].Split(',');
                        if (words2.Length == 6) {
                            if (words2[0].ToUpper() == words[words.Length - 1].ToUpper()) {
                                strFullName = words2[5];
                                break;
                            }
                        }
                    }
                }
                return strFullName;
            }
        }

        /// <summary>
        /// For "N:\share\file" (three or more segments), segment 1 picks the share entry and the
        /// last segment is the file name, so any segments in between are ignored. For "N:\file"
        /// (two segments), the file is placed in m_strSharedRoot. Any other shape, no matching
        /// share, or a name that escapes its base all give "".
        /// </summary>
        private string GetNetToNetDstFileFullName(string str, List<string> list) {
            string strFullName = "";
            string[] words = str.Split('\\');
            if (words.Length > 2) {
                for (int i = 0; i < list.Count; i++) {
                    string[] words2 = list[i].Split(',');
                    if (words2.Length == 6) {
                        if (words2[0].ToUpper() == words[1].ToUpper()) {
                            strFullName = CombineInsideBase(words2[5], words[words.Length - 1]);
                            break;
                        }
                    }
                }
            }
            else if (words.Length == 2) {
                strFullName = CombineInsideBase(m_strSharedRoot, words[1]);
            }
            return strFullName;
        }

        /// <summary>
        /// Joins strBase and strName with exactly one backslash. The result is returned only if its
        /// normalized full path still lies under the normalized base. For example, a name "..\x.nc"
        /// resolves above the base and yields "". The trailing backslash on strRoot stops
        /// "C:\AB\..." from passing as inside "C:\A". A GetFullPath exception, such as one caused
        /// by invalid path characters, also yields "". The joined string is returned as built, not
        /// in its normalized form.
        /// </summary>
        private static string CombineInsideBase(string strBase, string strName) {
            string strCombined = strBase.TrimEnd('\\') + "\\" + strName;
            try {
                string strRoot = Path.GetFullPath(strBase.TrimEnd('\\') + "\\");
                string strFull = Path.GetFullPath(strCombined);
                if (!strFull.StartsWith(strRoot, StringComparison.OrdinalIgnoreCase)) return "";
            } catch (Exception) {
                return "";
            }
            return strCombined;
        }

        /// <summary>
        /// Expects exactly one comma, as "prefix,path", and anything else gives "". The path part
        /// is resolved the same way as in GetNetToNetDstFileFullName: share plus last segment for
        /// three or more segments, or the shared root for two.
        /// </summary>
        private string GetRETRFileFullName(string str, List<string> list) {
            string strFullName = "";
            string[] words = str.Split(',');
            
            if (words.Length == 2) {
                string[] words2 = words[1].Split('\\');
                if (words2.Length >2) {
                 
                    for (int i = 0; i < list.Count; i++) {
                        string[] words3 = list[i].Split(',');
                        if (words3.Length == 6) {
                            if (words3[0].ToUpper() == words2[1].ToUpper()) {
                                strFullName = CombineInsideBase(words3[5], words2[words2.Length - 1]);
                                break;
                            }
                        }
                    }

                }
                else if (words2.Length == 2) {
                    strFullName = CombineInsideBase(m_strSharedRoot, words2[1]);
                }
            }
            return strFullName;
        }

        /// <summary>
        /// Rebuilds list in place. A two-segment directory such as "N:\" gives a copy of the whole
        /// share list. Deeper paths list the top level of the share named by segment 1, with
        /// non-hidden subdirectories first and then non-hidden files. Segments past the share name
        /// are not used to descend.
        /// </summary>
        private string GetShareFileListSnap(string strDir, List<string> list) {
            String[] words = strDir.Split('\\');//分割目录中第一级目录和二级目录
            string wordsDir = "";
            list.Clear();
            if (words.Length == 2) {
                foreach (string strItem in m_listShare) {
                    list.Add(strItem);
                }
            }
            else if (words.Length > 2) {
                string strFullName = GetShareFileFullName(words[1], m_listShare);
                if (strFullName != "") {
                    DirectoryInfo di = new DirectoryInfo(strFullName);
                    DirectoryInfo[] directories = di.GetDirectories();
                    for (int i = 0; i < directories.Length; i++) {
                        if ((directories[i].Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) {
                            // Packs the write time in the MS-DOS layout. The date holds year minus
                            // 1980 in bits 9 and up, the month in bits 5-8 and the day in bits
                            // 0-4; a year offset of 20, month 3 and day 15 gives 10240 + 96 + 15 =
                            // 10351. The time holds hour<<11 | minute<<5 | seconds/2, so seconds
                            // have 2-second resolution.
                            int dwDate = ((directories[i].LastWriteTime.Year - 1980) << 9) | (directories[i].LastWriteTime.Month << 5) | (directories[i].LastWriteTime.Day);
                            int dwTime = (directories[i].LastWriteTime.Hour << 11) | (directories[i].LastWriteTime.Minute << 5) | ((directories[i].LastWriteTime.Second / 2));
                            // Each entry is name, size ("0" for directories), attribute (16 for a
                            // directory, 32 for a file, matching the Windows directory and archive
                            // flags), packed date, packed time, and full path.
                            list.Add(directories[i].Name + "," + "0" + "," + "16" + "," + Convert.ToString(dwDate) + "," + Convert.ToString(dwTime) + "," + directories[i].FullName);
                        }
                    }

                    FileInfo[] fileInfos = di.GetFiles();
                    for (int i = 0; i < fileInfos.Length; i++) {
                        if ((fileInfos[i].Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) {
                            int dwDate = ((fileInfos[i].LastWriteTime.Year - 1980) << 9) | (fileInfos[i].LastWriteTime.Month << 5) | (fileInfos[i].LastWriteTime.Day);
                            int dwTime = (fileInfos[i].LastWriteTime.Hour << 11) | (fileInfos[i].LastWriteTime.Minute << 5) | ((fileInfos[i].LastWriteTime.Second / 2));
                            list.Add(fileInfos[i].Name + "," + Convert.ToString(fileInfos[i].Length) + "," + "32" + "," + Convert.ToString(dwDate) + "," + Convert.ToString(dwTime) + "," + fileInfos[i].FullName);
                        } 
                    }
                }
            }
            return wordsDir;
        }

        /// <summary>
        /// Adds strFile to the share list unless IsAlreadyInShareList reports it for the same type,
        /// then sends the updated root listing to m_strRemoteIPPort. The connect, send and close
        /// all run inside the lock, so other share-list readers wait for the network exchange. A
        /// failed connect leaves the local entry added but sends nothing.
        /// </summary>
        private void AddLocalFileToShareList(string strFile, string strFullName) {
            lock (m_objShareListSync) {
                FileInfo fi = new FileInfo(strFullName);
                // FileInfo also reports attributes for a directory path. The Directory flag
                // selects a size of 0 and type 16; otherwise the file's Length and type 32 are
                // recorded.
                if ((fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory) {
                    if (!IsAlreadyInShareList(strFile, "16")) {
                        int dwDate = ((fi.LastWriteTime.Year - 1980) << 9) | (fi.LastWriteTime.Month << 5) | (fi.LastWriteTime.Day);
                        int dwTime = (fi.LastWriteTime.Hour << 11) | (fi.LastWriteTime.Minute << 5) | ((fi.LastWriteTime.Second / 2));
                        m_listShare.Add(strFile + "," + "0" + "," + "16" + "," + Convert.ToString(dwDate) + "," + Convert.ToString(dwTime) + "," + strFullName);
                    }
                }
                else {
                    if (!IsAlreadyInShareList(strFile, "32")) {
                        int dwDate = ((fi.LastWriteTime.Year - 1980) << 9) | (fi.LastWriteTime.Month << 5) | (fi.LastWriteTime.Day);
                        int dwTime = (fi.LastWriteTime.Hour << 11) | (fi.LastWriteTime.Minute << 5) | ((fi.LastWriteTime.Second / 2));
                        m_listShare.Add(strFile + "," + Convert.ToString(fi.Length) + "," + "32" + "," + Convert.ToString(dwDate) + "," + Convert.ToString(dwTime) + "," + strFullName);
                    }
                }
                if (ConnectTo(m_strRemoteIPPort, false)) {
                    CmdUpdateList("N:\\");
                    CloseConnect();
                }
            }
        }



        /// <summary>
        /// Splits on both backslash and colon and returns the second part only when there are
        /// exactly two parts. For example, "name:value" gives "value"; any other shape gives "".
        /// </summary>
        private string GetIPFromInfo(string str) {
            char[] delimiters = { '\\', ':' };
            string[] words = str.Split(delimiters);
            if (words.Length == 2) return words[1];
            else return "";
        }

        /// <summary>
        /// Fills listDNC so that entry k is the byte offset where line k starts. The list begins
        /// with 0 and gains one entry per line, so Count equals nTotalLines + 1. Offsets assume one
        /// byte per character and a two-byte CRLF ending on every line: lines "G00" and "M30" give
        /// 0, 5, 10.
        /// </summary>
        private void InitialFileDNC(string strName, StreamReader fsDNC, List<long> listDNC, out int nTotalLines) {
            Stream s = fsDNC.BaseStream;
            listDNC.Clear();

            string strLineDNC = "";
            int nLines = 0;
            long nlineoffset = 0;
            // Rewinds the base stream so the offsets count from the file start, and puts the
            // position back at the end. Buffered reader data is not discarded here.
            long lPos = s.Position;
            s.Seek(0, SeekOrigin.Begin);
            listDNC.Add(0);
            while (!fsDNC.EndOfStream) {
                strLineDNC = fsDNC.ReadLine();
                nlineoffset += strLineDNC.Length + 2;
                listDNC.Add(nlineoffset);
                nLines++;

            }

            // Shows the total line count before it is returned through nTotalLines.
            SetLabelText(Convert.ToString(nLines), labelTotalLines);
            nTotalLines = nLines;
            s.Position = lPos;

        }


        /// <summary>
        /// Shows up to m_nlistBoxDNCItems lines starting at zero-based line nLines, and the line
        /// label shows nLines + 1. Each length is the difference of consecutive offsets, so it
        /// includes the line break bytes. Reads are capped at 256 bytes to fit buf. The base stream
        /// is read directly by seeking, and its position is put back afterward.
        /// </summary>
        private void DispCurrentDNC(string strName, StreamReader fsDNC, int nLines, List<long> listDNC) {
            byte[] buf = new byte[260];
            Stream s = fsDNC.BaseStream;
            int len = 0;
            long lPos = s.Position;
            try {
                SetLabelText(strName, labelFileName);
                SetLabelText(Convert.ToString(nLines + 1), labelLineNum);
                ListBoxBeginUpdate(listBoxDNC);
                ListBoxClear(listBoxDNC);
                if (m_nlistBoxDNCItems > 0) {
                    for (int i = 0; i < m_nlistBoxDNCItems; i++) {
                        // Stops at the last line, since reading line i needs its end offset at
                        // index i + 1.
                        if (nLines + 1 + i >= listDNC.Count) break;
                        len = (int)(listDNC[nLines + i + 1] - listDNC[nLines + i]);
                        s.Seek(listDNC[nLines + i], SeekOrigin.Begin);
                        if (len >= 256) {
                            s.Read(buf, 0, 256);
                            Encoding en = Encoding.ASCII;
                            ListBoxAdd(en.GetString(buf, 0, 256), listBoxDNC);
                        }
                        else {
                            s.Read(buf, 0, len);
                            Encoding en = Encoding.ASCII;
                            ListBoxAdd(en.GetString(buf, 0, (int)(listDNC[nLines + 1 + i] - listDNC[nLines + i])), listBoxDNC);
                        }
                    }
                }
                // Highlights the first row, which is the current line.
                ListBoxSelect(0, listBoxDNC);
                ListBoxEndUpdate(listBoxDNC);

            }
            catch (Exception exp) {
                LogToFile(exp.Message);
            }
            // This runs outside the try block, so the stream position is restored even after a
            // logged exception.
            s.Position = lPos;


        }








    }
}
