/*
 * Runs a small TCP file-sharing server inside the main form. A listener thread accepts connections
 * and starts one worker thread per client. Each worker reads framed command packets, carries them
 * out against shared files and replies with a packet built by MakePacket. Commands cover listing
 * shared names; opening files as numeric handles, then seeking, reading, writing and closing them;
 * copying, deleting and sizing; bulk transfer in both directions; and DNC progress reports that
 * drive the editor and the display. Workers and the listener share form fields such as the stop
 * flag, the accepted flag, the connection count, the DNC host list and the DNC file list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Management;

namespace TelroRo
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Serves one accepted client until the stop flag is set, a receive returns nothing or
        /// fails, or a handler's exception breaks the loop; objSocket must be a connected Socket.
        /// Each iteration decodes the command and data as text with GlobalVar.StringEncoding and
        /// picks a branch by exact string match. An unknown command gets no reply, and the loop
        /// reads the next packet.
        /// </summary>
        private void ShareFileThread(object objSocket)
        {
            int i = 0;
            // ReadBuffer holds the reply command bytes and WriteBuffer the reply data. Both are
            // sliced by the sizes passed to MakePacket, so stale bytes beyond those sizes are
            // never sent.
            Byte[] ReadBuffer = new Byte[512];
            Byte[] WriteBuffer = new Byte[4000];
            byte[] CmdBuffer = new byte[512];
            byte[] DataBuffer = new byte[4000];
            // recvBuffer is both the receive buffer and the buffer MakePacket writes each reply
            // into. The request must therefore be decoded into szCmd and szData before a reply is
            // built.
            byte[] recvBuffer = new byte[4000];
            List<string> szList = new List<string>();
            // Line-number index of the file being shown for DNC progress. InitialFileDNC fills it,
            // and DispCurrentDNC reuses it while curFileName stays the same.
            List<long> lineNoList = new List<long>();
            Socket socket = (Socket)objSocket;
            IPEndPoint remoteIpEndPoint = socket.RemoteEndPoint as IPEndPoint;
            IPAddress HostIP = remoteIpEndPoint.Address;
            int totalLines = 0;
            string curFileName = "";
            // Handles given to clients are 1000 plus a slot index, so slot 0 is handle 1000 and
            // the last slot, 2023, is handle 3023. curHandle is where the search for a free slot
            // starts on the next open.
            int curHandle = 1000;
            int MAX_OPENED_FILE = 2024;
            // Slot tables for this connection only. A non-null reader marks an open handle, and
            // the path keeps the client's name for it so the form-wide DNC file list can be
            // rebuilt.
            StreamReader[] PlainFileStream = new StreamReader[MAX_OPENED_FILE];
            string[] PlainFilePath = new string[MAX_OPENED_FILE];
            int nCurFileIndex = 0;
            ushort usCmdSize = 0;
            ushort usDataSize = 0;
            uint ulTotalDataLen = 0;
            uint ulPacketID = 0;
            int nRc = 0;
            byte ucExtra1, ucExtra2;
            // Tells the listener, which waits up to five seconds on this flag, that the worker has
            // started. The connection count goes up here and down at the end of the method.
            m_bAccepted = true;
            m_nCurrDNCConnections++;
            LogToFile(HostIP.ToString() + " connected.");
            // Every way out of this loop, including a handler's break, runs the cleanup that
            // follows it.
            while (!m_bShareFileThreadStop && socket != null)
            {
                try
                {
                    // A return of zero or less reaches the final else and ends the session.
                    nRc = ReceivePacket(socket, recvBuffer);
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    // A would-block error switches the socket to blocking mode and the loop
                    // carries on; any other socket error ends the session.
                    if (ex.SocketErrorCode == System.Net.Sockets.SocketError.WouldBlock)
                    {
                        socket.Blocking = true;
                    }
                    else
                        break;
                }
                if (nRc > 0)
                {
                    // Splits the received frame into command bytes, data bytes and header fields.
                    // usCmdSize and usDataSize are overwritten by each branch's reply code, so
                    // they describe the request only until then.
                    ParsePacket(recvBuffer, CmdBuffer, ref usCmdSize, DataBuffer, ref ulTotalDataLen, ref ulPacketID, ref usDataSize, out ucExtra1, out ucExtra2);
                    System.Text.Encoding ascii = GlobalVar.StringEncoding;
                    string szCmd = ascii.GetString(CmdBuffer, 0, (int)usCmdSize);
                    string szData = ascii.GetString(DataBuffer, 0, (int)usDataSize);
                    // Keep-alive: answers ACK with no data.
                    if (szCmd == "NOOP")
                    {
                        try
                        {
                            Array.Copy(ascii.GetBytes("ACK"), ReadBuffer, ascii.GetByteCount("ACK"));
                            usCmdSize = (ushort)ascii.GetByteCount("ACK");
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, 0, 0, 0);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);
                        }
                        catch (Exception ex)
                        {
                            LogToFile("NOOP" + ex.Message);
                            break;
                        }
                    }
                    else if (szCmd == "NetFindFirst")
                    {
                        try
                        {
                            // Takes a fresh snapshot of the share list matching szData. The index
                            // is left at 2 after the reply so NetFindNext returns szList[1] next.
                            // Later NetFileOpen, NetFileRemove and STOR resolve names against this
                            // same list.
                            nCurFileIndex = 1;
                            szList.Clear();
                            GetShareFileListSnap(szData, szList);
                            if (szList.Count > 0)
                            {
                                // With entries, the reply reuses the request's command bytes and
                                // size, so it comes back as NetFindFirst carrying the first name.
                                // With no entries it is ACK with empty data.
                                Array.Copy(CmdBuffer, ReadBuffer, usCmdSize);
                                Array.Copy(ascii.GetBytes(szList[0]), WriteBuffer, ascii.GetByteCount(szList[0]));
                                usDataSize = (ushort)ascii.GetByteCount(szList[0]);
                            }
                            else
                            {
                                Array.Copy(ascii.GetBytes("ACK"), ReadBuffer, ascii.GetByteCount("ACK"));
                                usCmdSize = (ushort)ascii.GetByteCount("ACK");
                                Array.Copy(ascii.GetBytes(""), WriteBuffer, ascii.GetByteCount(""));
                                usDataSize = (ushort)ascii.GetByteCount("");
                            }
                            // The data size is passed as both the total length and this packet's
                            // size, because the whole answer fits in one packet.
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, usDataSize, 0, usDataSize);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);
                            nCurFileIndex++;
                        }
                        catch (Exception ex)
                        {
                            LogToFile("NetFindFirst" + ex.Message);
                            break;
                        }
                    }
                    else if (szCmd == "NetFindNext")
                    {
                        try
                        {
                            // nCurFileIndex is one-based. For a list of three names, First returns
                            // szList[0], then Next returns [1] and [2], and the fourth call finds
                            // 4 > 3 and answers ERR with no data.
                            if (szList.Count >= nCurFileIndex)
                            {
                                Array.Copy(CmdBuffer, ReadBuffer, usCmdSize);
                                string tmpFileName = szList[nCurFileIndex - 1];
                                Array.Copy(ascii.GetBytes(tmpFileName), WriteBuffer, ascii.GetByteCount(tmpFileName));
                                nCurFileIndex++;
                                usDataSize = (ushort)ascii.GetByteCount(tmpFileName);
                            }
                            else
                            {
                                Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                                usCmdSize = (ushort)ascii.GetByteCount("ERR");
                                usDataSize = 0;
                            }
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, usDataSize, 0, usDataSize);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);
                        }
                        catch (Exception ex)
                        {
                            LogToFile("NetFindNext" + ex.Message);
                            break;
                        }
                    }
                    else if (szCmd == "NetFindClose")
                    {
                        try
                        {
                            // A listing holds nothing open, so closing it only acknowledges.
                            Array.Copy(ascii.GetBytes("ACK"), ReadBuffer, ascii.GetByteCount("ACK"));
                            usCmdSize = (ushort)ascii.GetByteCount("ACK");
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, 0, 0, 0);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);
                        }
                        catch (Exception ex)
                        {
                            LogToFile("NetFindClose" + ex.Message);
                            break;
                        }
                    }
                    else if (szCmd == "NetFileOpen")
                    {
                        try
                        {
                            // Searches the slot table from curHandle, wrapping from the last slot
                            // back to slot 0, until it finds an empty slot. Slots closed earlier
                            // are reused once the search wraps round to them.
                            Array.Clear(ReadBuffer, 0, ReadBuffer.Length);
                            while (PlainFileStream[curHandle - 1000] != null)
                            {
                                curHandle++;
                                if (curHandle >= 1000 + MAX_OPENED_FILE)
                                    curHandle = 1000;
                            }
                            // The name is resolved against the last NetFindFirst listing. A file
                            // that does not exist gets ERR carrying the current handle text, and
                            // no slot is taken.
                            if (File.Exists(GetShareFileFullName(szData, szList)))
                            {
                                StreamReader sr = new StreamReader(GetShareFileFullName(szData, szList));
                                PlainFileStream[curHandle - 1000] = sr;
                                // Stores the client's name as sent, not the resolved full name;
                                // the rebuild below resolves each stored name again against the
                                // current listing.
                                PlainFilePath[curHandle - 1000] = szData;
                                // Rebuilds the form-wide list of DNC files from every open slot of
                                // this connection. The editor then recomputes whether the file it
                                // shows is one of them.
                                m_listDNCFiles.Clear();
                                foreach (string path in PlainFilePath)
                                {
                                    if (path != "" && path != null)
                                    {
                                        m_listDNCFiles.Add(GetShareFileFullName(path, szList));
                                    }
                                }
                                if (frmEditor != null)
                                    frmEditor.m_bDNCFile = IsDNCFileOpened(frmEditor.m_strCurFilePath);
                                Array.Copy(ascii.GetBytes("ACK"), ReadBuffer, ascii.GetByteCount("ACK"));
                                usCmdSize = (ushort)ascii.GetByteCount("ACK");
                                // The reply data is the handle as decimal text; for example, the
                                // first open on a connection answers ACK "1000". curHandle then
                                // moves past it, so the next search starts at the following slot.
                                Array.Copy(ascii.GetBytes(System.Convert.ToString(curHandle)), WriteBuffer, ascii.GetByteCount(System.Convert.ToString(curHandle)));
                                usDataSize = (ushort)ascii.GetByteCount(System.Convert.ToString(curHandle));
                                curHandle++;
                                if (curHandle >= 1000 + MAX_OPENED_FILE)
                                    curHandle = 1000;
                                nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, usDataSize, 0, usDataSize);
                               socket.Send(recvBuffer, nRc, SocketFlags.None);
                            }
                            else
                            {
                                Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                                usCmdSize = (ushort)ascii.GetByteCount("ERR");
                                Array.Copy(ascii.GetBytes(System.Convert.ToString(curHandle)), WriteBuffer, ascii.GetByteCount(System.Convert.ToString(curHandle)));
                                usDataSize = (ushort)ascii.GetByteCount(System.Convert.ToString(curHandle));
                                nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, usDataSize, 0, usDataSize);
                               socket.Send(recvBuffer, nRc, SocketFlags.None);
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception while opening still sends ERR to the client, but then
                            // ends the session.
                            LogToFile("NetFileOpen" + ex.Message);
                            Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                            usCmdSize = (ushort)ascii.GetByteCount("ERR");
                            Array.Copy(ascii.GetBytes(System.Convert.ToString(curHandle)), WriteBuffer, ascii.GetByteCount(System.Convert.ToString(curHandle)));
                            usDataSize = (ushort)ascii.GetByteCount(System.Convert.ToString(curHandle));
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, usDataSize, 0, usDataSize);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);
                            break;
                        }
                    }
                    else if (szCmd == "NetFileClose")
                    {
                        try
                        {
                            // The data is the handle as decimal text. Values under 1000 get the
                            // generic error reply from CmdERROR, and out-of-range or unopened
                            // slots get ERR.
                            uint nHandle = Convert.ToUInt32(szData);
                            if (nHandle >= 1000)
                            {
                                nHandle -= 1000;
                                if (nHandle >= 0 && nHandle < MAX_OPENED_FILE && PlainFileStream[nHandle] != null)
                                {
                                    PlainFileStream[nHandle].Close();
                                    PlainFileStream[nHandle] = null;
                                    // The rebuild below skips an empty path, which drops this file
                                    // from the DNC list.
                                    PlainFilePath[nHandle] = "";
                                    GC.Collect();
                                    m_listDNCFiles.Clear();
                                    foreach (string path in PlainFilePath)
                                    {
                                        if (path != "" && path != null)
                                        {
                                            m_listDNCFiles.Add(GetShareFileFullName(path, szList));
                                        }
                                    }

                                    if (frmEditor != null)
                                        frmEditor.m_bDNCFile = IsDNCFileOpened(frmEditor.m_strCurFilePath);

                                    Array.Copy(ascii.GetBytes("ACK"), ReadBuffer, ascii.GetByteCount("ACK"));
                                    usCmdSize = (ushort)ascii.GetByteCount("ACK");
                                    nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, 0, 0, 0);
                                   socket.Send(recvBuffer, nRc, SocketFlags.None);
                                }
                                else
                                {
                                    Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                                    usCmdSize = (ushort)ascii.GetByteCount("ERR");
                                    nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, 0, 0, 0);
                                   socket.Send(recvBuffer, nRc, SocketFlags.None);
                                }
                            }
                            else
                                CmdERROR(socket);
                        }
                        catch (Exception ex)
                        {
                            LogToFile("NetFileClose" + ex.Message);
                            break;
                        }
                    }
                    else if (szCmd == "NetFileSeek")
                    {
                        try
                        {
                            // Data is "handle,offset,origin". Origin 1 seeks from the current
                            // position, 2 from the end, and anything else from the start; for
                            // example, "1000,200,0" moves slot 0 to byte 200. Any field count
                            // other than three gets ERR.
                            string[] strData = szData.Split(new char[] { ',' });
                            if (strData.Length == 3)
                            {
                                // The subtraction is unsigned, so a handle below 1000 wraps to a
                                // very large value and fails the slot-range test, which gives ERR.
                                // NetFileRead, NetFileWrite and NetFileLength parse handles the
                                // same way.
                                uint nHandle = Convert.ToUInt32(strData[0]) - 1000;
                                if (nHandle < MAX_OPENED_FILE && PlainFilePath[nHandle] != null)
                                {
                                    if (GetShareFileFullName(PlainFilePath[nHandle], m_listShare) == ""){ }
                                }
                                if (nHandle >= 0 && nHandle < MAX_OPENED_FILE && PlainFileStream[nHandle] != null)
                                {
                                    // The seek acts on the underlying stream. NetFileRead and
                                    // NetFileWrite use that same stream, so they start at the new
                                    // position.
                                    Stream plainFileStream = PlainFileStream[nHandle].BaseStream;
                                    if (strData[2] == "1")
                                    {
                                        plainFileStream.Seek(Convert.ToUInt32(strData[1]), SeekOrigin.Current);
                                    }
                                    else if (strData[2] == "2")
                                    {
                                        plainFileStream.Seek(Convert.ToUInt32(strData[1]), SeekOrigin.End);
                                    }
                                    else
                                    {
                                        plainFileStream.Seek(Convert.ToUInt32(strData[1]), SeekOrigin.Begin);
                                    }

                                    Array.Copy(ascii.GetBytes("ACK"), ReadBuffer, ascii.GetByteCount("ACK"));
                                    usCmdSize = (ushort)ascii.GetByteCount("ACK");
                                }
                                else
                                {
                                    Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                                    usCmdSize = (ushort)ascii.GetByteCount("ERR");
                                }
                            }
                            else
                            {
                                Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                                usCmdSize = (ushort)ascii.GetByteCount("ERR");
                            }
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, 0, 0, 0);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);

                        }
                        catch (Exception ex)
                        {
                            LogToFile("NetFileSeek" + ex.Message);
                            break;
                        }
                    }
                    else if (szCmd == "NetFileRead")
                    {
                        try
                        {
                            int iByteCount = 0;
                            // Data is "handle,count". Bytes are read straight from the base stream
                            // into WriteBuffer, so a count above its 4000 bytes makes Read throw
                            // and ends the session. A short read near the end of the file sends
                            // only what was read.
                            string[] strData = szData.Split(new char[] { ',' });
                            uint nHandle = Convert.ToUInt32(strData[0]) - 1000;
                            if (nHandle >= 0 && nHandle < MAX_OPENED_FILE && PlainFileStream[nHandle] != null)
                            {
                                Stream plainFileStream = PlainFileStream[nHandle].BaseStream;
                                iByteCount = plainFileStream.Read(WriteBuffer, 0, Convert.ToInt32(strData[1]));
                                Array.Copy(ascii.GetBytes("NetFileRead"), ReadBuffer, ascii.GetByteCount("NetFileRead"));
                                usCmdSize = (ushort)ascii.GetByteCount("NetFileRead");
                                usDataSize = (ushort)iByteCount;
                            }
                            else
                            {
                                Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                                usCmdSize = (ushort)ascii.GetByteCount("ERR");
                            }
                            // iByteCount stays 0 on the ERR path, so that reply carries no data.
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, (ushort)iByteCount, 0, (ushort)iByteCount);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);
                        }
                        catch (Exception ex)
                        {
                            LogToFile("NetFileRead" + ex.Message);
                            break;
                        }
                    }
                    else if (szCmd == "NetFileWrite")
                    {
                        try
                        {
                            // Data is "handle," followed by the raw bytes to write; only the
                            // handle text is taken from the decoded string.
                            string[] strData = szData.Split(new char[] { ',' });
                            uint nHandle = Convert.ToUInt32(strData[0]) - 1000;
                            if (nHandle >= 0 && nHandle < MAX_OPENED_FILE && PlainFileStream[nHandle] != null)
                            {
                                Stream plainFileStream = PlainFileStream[nHandle].BaseStream;
                                if (!plainFileStream.CanWrite)
                                {
                                    // Opened for reading: the first write reopens the file for writing at the same position.
                                    string strPath = ((FileStream)plainFileStream).Name;
                                    long lPos = plainFileStream.Position;
                                    PlainFileStream[nHandle].Close();
                                    PlainFileStream[nHandle] = new StreamReader(new FileStream(strPath, FileMode.Open, FileAccess.ReadWrite));
                                    plainFileStream = PlainFileStream[nHandle].BaseStream;
                                    plainFileStream.Position = lPos;
                                }
                                // Skips the handle text and its comma in the raw data bytes. For
                                // data "1000,ABC" with usDataSize 8, the write starts at offset 5
                                // and writes 3 bytes.
                                plainFileStream.Write(DataBuffer, strData[0].Length + 1, usDataSize - strData[0].Length - 1);
                                Array.Copy(ascii.GetBytes("ACK"), ReadBuffer, ascii.GetByteCount("ACK"));
                                usCmdSize = (ushort)ascii.GetByteCount("ACK");
                                usDataSize = 0;
                            }
                            else
                            {
                                Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                                usCmdSize = (ushort)ascii.GetByteCount("ERR");
                            }
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, 0, 0, 0);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);
                        }
                        catch (Exception ex)
                        {
                            LogToFile("NetFileWrite" + ex.Message);
                            break;
                        }
                    }
                    else if (szCmd == "NetFileLength")
                    {
                        try
                        {
                            // Replies under the command name NetFileLength with the file length in
                            // bytes as decimal text.
                            uint nHandle = Convert.ToUInt32(szData) - 1000;
                            if (nHandle >= 0 && nHandle < MAX_OPENED_FILE && PlainFileStream[nHandle] != null)
                            {
                                Stream plainFileStream = PlainFileStream[nHandle].BaseStream;
                                Array.Copy(ascii.GetBytes("NetFileLength"), ReadBuffer, ascii.GetByteCount("NetFileLength"));
                                usCmdSize = (ushort)ascii.GetByteCount("NetFileLength");
                                Array.Copy(ascii.GetBytes(System.Convert.ToString(plainFileStream.Length)), WriteBuffer, ascii.GetByteCount(System.Convert.ToString(plainFileStream.Length)));
                                usDataSize = (ushort)ascii.GetByteCount(System.Convert.ToString(plainFileStream.Length));
                            }
                            else
                            {
                                Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                                usCmdSize = (ushort)ascii.GetByteCount("ERR");
                                usDataSize = 0;
                            }
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, usDataSize, 0, usDataSize);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);

                        }
                        catch (Exception ex)
                        {
                            // Unlike most handlers, an exception here is only logged, and the
                            // session continues without a reply.
                            LogToFile("NetFileLength" + ex.Message);
                        }
                    }
                    else if (szCmd == "NetDNCStatus")
                    {
                        try
                        {
                        int nHandle, nCurPos;
                        // Data is "path,position,handle". Only the part of the path before any '#'
                        // is used to identify the file being displayed.
                        string[] strData = szData.Split(new char[] { ',' });
                        // Here the handle is signed, so a value below 1000 becomes negative and
                        // fails the >= 0 test.
                        nHandle = Convert.ToInt32(strData[2]) - 1000;
                        nCurPos = Convert.ToInt32(strData[1]);
                        if (nHandle >= 0 && nHandle < MAX_OPENED_FILE && PlainFileStream[nHandle] != null)
                        {
                            Array.Copy(ascii.GetBytes("ACK"), ReadBuffer, ascii.GetByteCount("ACK"));
                            usCmdSize = (ushort)ascii.GetByteCount("ACK");
                            usDataSize = 0;
                        }
                        else
                        {
                            Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                            usCmdSize = (ushort)ascii.GetByteCount("ERR");
                            usDataSize = 0;
                        }
                        // The reply goes out before any display work and only reports whether the
                        // handle is open.
                        nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, usDataSize, 0, usDataSize);
                       socket.Send(recvBuffer, nRc, SocketFlags.None);
                        string[] strFilePath = strData[0].Split(new char[] { '#' });
                        // The display is updated only while tab page 2 is current and the client's
                        // address equals the address of the host selected on the form.
                        if (nHandle >= 0 && nHandle < MAX_OPENED_FILE &&
                            PlainFileStream[nHandle] != null && m_CurTabPage == 2)
                        {
                            if (HostIP.ToString() == GetIPFromInfo(m_SelectedHost))
                            {
                                // The line index is rebuilt only when it is empty or the reported
                                // file has changed; otherwise the stored index and totalLines are
                                // reused for each position report.
                                if (lineNoList.Count == 0 || curFileName != strFilePath[0])
                                {
                                    InitialFileDNC(strFilePath[0], PlainFileStream[nHandle], lineNoList, out totalLines);
                                    curFileName = strFilePath[0];
                                }
                                DispCurrentDNC(strFilePath[0], PlainFileStream[nHandle], nCurPos, lineNoList);
                                // totalLines comes from the last InitialFileDNC call and is shown
                                // again after every display update.
                                SetLabelText(Convert.ToString(totalLines), labelTotalLines);
                            }
                            else if (lineNoList.Count > 0)
                            {
                                // A report from a host that is not selected drops this
                                // connection's index, so it is rebuilt when that host is selected
                                // again.
                                lineNoList.Clear();
                                GC.Collect();
                            }
                        }
                        }
                        catch (Exception ex)
                        {
                            LogToFile("NetDNCStatus" + ex.Message);
                            break;
                        }
                    }
                    else if (szCmd == "NetInitialDNC")
                    {
                        try
                        {
                            int nHandle, nCurPos;
                            string[] strData = szData.Split(new char[] { ',' });
                            // Data is "path,position,handle". A valid handle registers this socket
                            // as a DNC host before the ACK is sent.
                            nHandle = Convert.ToInt32(strData[2]) - 1000;
                            nCurPos = Convert.ToInt32(strData[1]);
                            if (nHandle >= 0 && nHandle < MAX_OPENED_FILE && PlainFileStream[nHandle] != null)
                            {
                                Array.Copy(ascii.GetBytes("ACK"), ReadBuffer, ascii.GetByteCount("ACK"));
                                usCmdSize = (ushort)ascii.GetByteCount("ACK");
                                usDataSize = 0;
                                AddDNCHost(socket);
                            }
                            else
                            {
                                Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                                usCmdSize = (ushort)ascii.GetByteCount("ERR");
                                usDataSize = 0;
                            }
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, usDataSize, 0, usDataSize);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);
                            // Builds the line index afresh and shows the starting position for the
                            // selected host, without the tab-page test that NetDNCStatus applies.
                            if (nHandle >= 0 && nHandle < MAX_OPENED_FILE && PlainFileStream[nHandle] != null)
                            {
                                if (HostIP.ToString() == GetIPFromInfo(m_SelectedHost))
                                {
                                    InitialFileDNC(strData[0], PlainFileStream[nHandle], lineNoList, out totalLines);
                                    curFileName = strData[0];
                                    DispCurrentDNC(strData[0], PlainFileStream[nHandle], nCurPos, lineNoList);
                                }
                            }
                            LogToFile("NetInitialDNC");

                        }
                        catch (Exception ex)
                        {
                            LogToFile("NetInitialDNC" + ex.Message);
                            break;
                        }
                    }
                    else if (szCmd == "NetUninitialDNC")
                    {
                        try
                        {
                            int nHandle;
                            string[] strData = szData.Split(new char[] { ',' });
                            // The handle is the second data field. The line index is cleared
                            // whatever the handle is, and only a valid handle removes this socket
                            // from the DNC hosts.
                            nHandle = Convert.ToInt32(strData[1]) - 1000;
                            lineNoList.Clear();
                            if (nHandle >= 0 && nHandle < MAX_OPENED_FILE && PlainFileStream[nHandle] != null)
                            {
                                Array.Copy(ascii.GetBytes("ACK"), ReadBuffer, ascii.GetByteCount("ACK"));
                                usCmdSize = (ushort)ascii.GetByteCount("ACK");
                                usDataSize = 0;
                                RemoveDNCHost(socket);
                            }
                            else
                            {
                                Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                                usCmdSize = (ushort)ascii.GetByteCount("ERR");
                                usDataSize = 0;
                            }
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, usDataSize, 0, usDataSize);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);
                            LogToFile("NetUninitialDNC");
                        }
                        catch (Exception ex)
                        {
                            LogToFile("NetUninitialDNC" + ex.Message);
                            break;
                        }
                        // Runs after a successful or rejected request, but an exception breaks the
                        // loop before reaching it.
                        GC.Collect();
                    }
                    else if (szCmd == "CopyFile")
                    {
                        try
                        {
                            string[] strData;
                            // Data is "source,destination". Both names resolve against the
                            // form-wide share list, and an existing destination is overwritten.
                            strData = szData.Split(new char[] { ',' });
                            string SrcFileName = GetShareFileFullName(strData[0], m_listShare);
                            string DstFileName = GetNetToNetDstFileFullName(strData[1], m_listShare);
                            // The last backslash-separated part of the destination path becomes
                            // the name added to the share list.
                            strData = DstFileName.Split(new char[] { '\\' });
                            File.Copy(SrcFileName, DstFileName, true);
                            Array.Copy(ascii.GetBytes("ACK"), ReadBuffer, ascii.GetByteCount("ACK"));
                            usCmdSize = (ushort)ascii.GetByteCount("ACK");
                            usDataSize = 0;
                            // The ACK is built here but sent only after the share list has been
                            // updated, broadcast and redrawn.
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, usDataSize, 0, usDataSize);

                            AddLocalFileToShareList(strData[strData.Length - 1], DstFileName);
                            BroadcastUpdateList("UpdateList", "N:\\");
                            UpdateRemoteShareListView();
                            socket.Send(recvBuffer, nRc, SocketFlags.None);
                        }
                        catch (Exception ex)
                        {
                            // Any failure, including a missing data field, sends ERR and ends the
                            // session.
                            Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                            usCmdSize = (ushort)ascii.GetByteCount("ERR");
                            usDataSize = 0;
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, usDataSize, 0, usDataSize);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);
                            LogToFile("CopyFile" + ex.Message);
                            break;
                        }
                    }
                    else if (szCmd == "NetGetDiskFreeSpace")
                    {
                        try
                        {
                            Array.Copy(ascii.GetBytes("NetGetDiskFreeSpace"), ReadBuffer, ascii.GetByteCount("NetGetDiskFreeSpace"));
                            usCmdSize = (ushort)ascii.GetByteCount("NetGetDiskFreeSpace");
                            // Reports free space on the drive holding the shared root, in
                            // kilobytes by integer division: 5,242,880 bytes become "5120".
                            DriveInfo di = new DriveInfo(textBoxSharedRoot.Text);
                            Array.Copy(ascii.GetBytes(System.Convert.ToString(di.AvailableFreeSpace/1024)), WriteBuffer, ascii.GetByteCount(System.Convert.ToString(di.AvailableFreeSpace/1024)));
                            usDataSize = (ushort)ascii.GetByteCount(System.Convert.ToString(di.AvailableFreeSpace/1024));
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, usDataSize, 0, usDataSize);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);
                        }
                        catch (Exception ex)
                        {
                            Array.Copy(ascii.GetBytes("ERR"), ReadBuffer, ascii.GetByteCount("ERR"));
                            usCmdSize = (ushort)ascii.GetByteCount("ERR");
                            usDataSize = 0;
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, usDataSize, 0, usDataSize);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);
                            LogToFile("NetGetDiskFreeSpace" + ex.Message);
                            break;
                        }
                    }
                    else if (szCmd == "NetFileRemove")
                    {
                        try
                        {
                            // Deletes the file resolved against the last NetFindFirst listing and
                            // answers ACK. A failure ends the session without a reply.
                            File.Delete(GetShareFileFullName(szData, szList));
                            Array.Copy(ascii.GetBytes("ACK"), ReadBuffer, ascii.GetByteCount("ACK"));
                            usCmdSize = (ushort)ascii.GetByteCount("ACK");
                            nRc = MakePacket(recvBuffer, ReadBuffer, usCmdSize, WriteBuffer, 0, 0, 0);
                           socket.Send(recvBuffer, nRc, SocketFlags.None);
                        }
                        catch (Exception ex)
                        {
                            LogToFile("NetFileRemove" + ex.Message);
                            break;
                        }
                    }
                    else if (szCmd == "STOR")
                    {
                        // Sends the named file, resolved against the last NetFindFirst listing, to
                        // the client. It is read as raw bytes through the reader's base stream, in
                        // 3000-byte chunks, each waited on for an ACK.
                        StreamReader plainFile = null;
                        Stream plainFileStream = null;
                        FileInfo plainFileInfo = null;
                        try
                        {
                            plainFile = new StreamReader(GetShareFileFullName(szData, szList));
                            plainFileStream = plainFile.BaseStream;
                            plainFileInfo = new FileInfo(GetShareFileFullName(szData, szList));
                            // Wraps the connected socket in a TcpClient to get a NetworkStream,
                            // whose DataAvailable is polled below.
                            TcpClient tcpClient = new TcpClient();
                            tcpClient.Client = socket;
                            NetworkStream clientStream = tcpClient.GetStream();
                            // ReadFile first holds the size text for the opening reply, then each
                            // chunk's bytes.
                            byte[] ReadFile = new byte[4000];
                            int PacketSize = 3000;
                            Array.Copy(ascii.GetBytes("ACK"), ReadBuffer, ascii.GetByteCount("ACK"));
                            Array.Copy(ascii.GetBytes(System.Convert.ToString(plainFileInfo.Length)), ReadFile, ascii.GetByteCount(System.Convert.ToString(plainFileInfo.Length)));
                            // The opening reply is ACK, with the file size as its total-length
                            // field and that size as text for its data. A 7000-byte file gives
                            // total 7000 and data "7000".
                            nRc = MakePacket(recvBuffer, ReadBuffer, (ushort)ascii.GetByteCount("ACK"), ReadFile, (uint)plainFileInfo.Length, 0, (ushort)ascii.GetByteCount(System.Convert.ToString(plainFileInfo.Length)));
                            clientStream.Write(recvBuffer, 0, nRc);
                            if (ReceivePacket(socket, recvBuffer) > 0)
                            {
                                ParsePacket(recvBuffer, CmdBuffer, ref usCmdSize, DataBuffer, ref ulTotalDataLen, ref ulPacketID, ref usDataSize, out ucExtra1, out ucExtra2);
                                // The transfer starts only if the client answers ACK with a total
                                // length of 0. Any other answer skips it, and the loop reads the
                                // next command.
                                if (CmdBuffer[0] == 'A' && CmdBuffer[1] == 'C' && CmdBuffer[2] == 'K' && ulTotalDataLen == 0)
                                {
                                    Array.Copy(ascii.GetBytes("STOR"), ReadBuffer, ascii.GetByteCount("STOR"));
                                    // Full chunks carry the command STOR, the file size as total
                                    // and the chunk number as packet ID. A 7000-byte file sends
                                    // chunks 0 and 1 of 3000 bytes here, and the remaining 1000
                                    // bytes as chunk 2 below.
                                    for (i = 0; i < plainFileInfo.Length / PacketSize; i++)
                                    {
                                        plainFileStream.Read(ReadFile, 0, PacketSize);
                                        // The command size is passed as 4, the length of "STOR"
                                        // copied into ReadBuffer.
                                        nRc = MakePacket(recvBuffer, ReadBuffer, 4, ReadFile, (uint)plainFileInfo.Length, (uint)i, (ushort)PacketSize);
                                        clientStream.Write(recvBuffer, 0, nRc);
                                        // Waits with no time limit for the client's reply to each
                                        // chunk. Anything but ACK with total 0 stops the loop, and
                                        // each accepted chunk is followed by a 500 ms pause.
                                        while (!clientStream.DataAvailable){Thread.Sleep(5);}
                                        if (ReceivePacket(socket, recvBuffer) > 0)
                                        {
                                            ParsePacket(recvBuffer, CmdBuffer, ref usCmdSize, DataBuffer, ref ulTotalDataLen, ref ulPacketID, ref usDataSize, out ucExtra1, out ucExtra2);
                                            if (!(CmdBuffer[0] == 'A' && CmdBuffer[1] == 'C' && CmdBuffer[2] == 'K' && ulTotalDataLen == 0))
                                                break;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                        Thread.Sleep(500);
                                    }
                                    // The remainder is the length mod 3000, so an exact multiple
                                    // skips this block. An empty file still gets one STOR packet
                                    // with no data and packet ID 0.
                                    if (plainFileInfo.Length == 0 || (plainFileInfo.Length % PacketSize) != 0)
                                    {
                                        Array.Copy(ascii.GetBytes("STOR"), ReadBuffer, ascii.GetByteCount("STOR"));
                                        plainFileStream.Read(ReadFile, 0, (int)(plainFileInfo.Length % PacketSize));
                                        nRc = MakePacket(recvBuffer, ReadBuffer, 4, ReadFile, (uint)plainFileInfo.Length, (uint)i, (ushort)(plainFileInfo.Length % PacketSize));
                                       socket.Send(recvBuffer, nRc, SocketFlags.None);
                                        if (ReceivePacket(socket, recvBuffer) > 0)
                                        {
                                            ParsePacket(recvBuffer, CmdBuffer, ref usCmdSize, DataBuffer, ref ulTotalDataLen, ref ulPacketID, ref usDataSize, out ucExtra1, out ucExtra2);
                                            if (CmdBuffer[0] == 'A' && CmdBuffer[1] == 'C' && CmdBuffer[2] == 'K' && ulTotalDataLen == 0)
                                            { }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (plainFileStream != null) plainFileStream.Close();
                            LogToFile("STOR" + ex.Message);
                            break;
                        }
                        // The base stream is closed on both the normal and the error path. After
                        // an error, the session ends once it is closed.
                        if (plainFileStream != null) plainFileStream.Close();
                        plainFileInfo = null;
                        plainFile = null;
                    }
                    else if (szCmd == "RETR")
                    {
                        // Receives a file from the client and writes it to the path
                        // GetRETRFileFullName resolves, creating or overwriting that file.
                        StreamWriter plainFile = null;
                        Stream plainFileStream = null;
                        bool bError = false;
                        try
                        {
                            plainFile = new StreamWriter(GetRETRFileFullName(szData, m_listShare));
                            plainFileStream = plainFile.BaseStream;
                            int getBytes = 0;
                            // The ACK lets the client start. Nothing is written unless the first
                            // packet is RETR with a non-zero total length.
                            CmdACK(socket);
                            if (ReceivePacket(socket, recvBuffer) > 0)
                            {
                                ParsePacket(recvBuffer, CmdBuffer, ref usCmdSize, DataBuffer, ref ulTotalDataLen, ref ulPacketID, ref usDataSize, out ucExtra1, out ucExtra2);
                                // Only the first four command bytes are compared, so any command
                                // beginning with RETR is accepted here.
                                if (CmdBuffer[0] == 'R' && CmdBuffer[1] == 'E' && CmdBuffer[2] == 'T' && CmdBuffer[3] == 'R' && ulTotalDataLen != 0)
                                {
                                    CmdACK(socket);
                                    plainFileStream.Write(DataBuffer, 0, (int)usDataSize);
                                    getBytes += usDataSize;
                                    // Each further packet is written and acknowledged until the
                                    // byte count reaches the announced total. For a 7000-byte
                                    // total sent as 3000, 3000 and 1000, getBytes goes 3000, 6000,
                                    // 7000, and the last chunk closes the file before its ACK. An
                                    // ACK with total 0 from the client stops early.
                                    while (getBytes != ulTotalDataLen)
                                    {
                                        if (ReceivePacket(socket, recvBuffer) > 0)
                                        {
                                            ParsePacket(recvBuffer, CmdBuffer, ref usCmdSize, DataBuffer, ref ulTotalDataLen, ref ulPacketID, ref usDataSize, out ucExtra1, out ucExtra2);
                                            if (CmdBuffer[0] == 'A' && CmdBuffer[1] == 'C' && CmdBuffer[2] == 'K' && ulTotalDataLen == 0)
                                            {
                                                break;
                                            }
                                            plainFileStream.Write(DataBuffer, 0, (int)usDataSize);
                                            getBytes += usDataSize;
                                            if (getBytes == ulTotalDataLen)
                                            {
                                                plainFile.Close();
                                                CmdACK(socket);
                                                break;
                                            }
                                            CmdACK(socket);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            bError = true;
                            LogToFile("RETR" + ex.Message);
                        }
                        finally
                        {
                            // Runs on success and failure alike, so the file is closed and the
                            // remote share view refreshed even when the transfer failed.
                            if (plainFileStream != null) plainFileStream.Close();
                            plainFile = null;
                            string[] strData = szData.Split(new char[] { ',' });
                            // When the request data has two comma-separated fields, the last
                            // backslash-separated part of the second is added to the share list
                            // under the received file's path.
                            if (strData.Length == 2 && plainFileStream != null)
                            {
                                string[] strFileName = strData[1].Split(new char[] { '\\' });
                                if (strFileName.Length > 1)
                                {
                                    AddLocalFileToShareList(strFileName[strFileName.Length - 1], GetRETRFileFullName(szData, m_listShare));
                                }
                            }
                            UpdateRemoteShareListView();
                        }
                        // An error ends the session only after the finally block has closed the
                        // file and refreshed the view.
                        if (bError)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    break;
                }
            }
            // Closes every file this connection still has open, whatever ended the loop.
            for (int i1 = 0; i1 < MAX_OPENED_FILE; i1++)
            {
                if (PlainFileStream[i1] != null)
                {
                    PlainFileStream[i1].Close();
                    PlainFileStream[i1] = null;
                }
            }
            if (socket != null)
            {
                // A reset socket has no remote end point any more; the address was taken at the start.
                m_listDNCHosts.Remove(HostIP.ToString());
                socket.Close();
                socket = null;
            }
            // Runs on every exit from the loop, balancing the increment at the start.
            m_nCurrDNCConnections--;
            GC.Collect();
            LogToFile(HostIP.ToString() + " closed connection.");
        }
        /// <summary>
        /// Runs the accept loop until the stop flag is set; m_bThreadRunning is true for its
        /// lifetime. Any exception, such as failing to bind m_thisIP and m_thisPort, is logged, and
        /// the listener is recreated after a one-second pause.
        /// </summary>
        private void ShareFileListenThread()
        {
            int nSleepCounter = 0;
            m_bThreadRunning = true;
            while (!m_bShareFileThreadStop)
            {
                try
                {
                    LogToFile("Listen to>"+ m_thisIP + ":" +m_thisPort);
                    // m_thisIP must parse as an IP address and m_thisPort as an integer. A bad
                    // value throws, is caught below, and is tried again each second.
                    TcpListener tcpListener = new TcpListener(IPAddress.Parse(m_thisIP),Convert.ToInt32(m_thisPort));
                    tcpListener.Start();
                    while (!m_bShareFileThreadStop)
                    {
                        // The test is <=, so a client is still accepted when the count equals
                        // MAX_SOCKET_CONNECTIONS. Above that, the loop only sleeps a second at a
                        // time.
                        if (m_nCurrDNCConnections <= MAX_SOCKET_CONNECTIONS)
                        {
                            // Polls for a pending connection once a second so the stop flag is
                            // checked regularly. The counter compares its old value, so a
                            // collection runs after every twelve idle seconds.
                            while (!tcpListener.Pending() && !m_bShareFileThreadStop)
                            {
                                Thread.Sleep(1000);
                                if (nSleepCounter++ > 10)
                                {
                                    nSleepCounter = 0;
                                    GC.Collect();
                                }
                            }
                            if (m_bShareFileThreadStop)
                            {
                                break;
                            }
                            // m_bAccepted is cleared before the worker starts, and the worker sets
                            // it as it begins.
                            m_Socket = tcpListener.AcceptSocket();
                            m_bAccepted = false;
                            // Each client gets its own thread running ShareFileThread, with the
                            // accepted socket as its argument.
                            Thread t = new Thread(new ParameterizedThreadStart(ShareFileThread));
                            // A connected controller must not keep the program running after its window closes.
                            t.IsBackground = true;
                            t.Start(m_Socket);
                            // m_Socket only carries the socket into Start; the worker keeps its
                            // own reference.
                            m_Socket = null;
                            // Waits up to five seconds for the worker to flag itself started. This
                            // also gives it time to raise the connection count before the next
                            // limit check.
                            int nWaitCounter = 5;
                            while (!m_bAccepted && nWaitCounter > 0)
                            {
                                Thread.Sleep(1000);
                                nWaitCounter--;
                            }
                        }
                        else Thread.Sleep(1000);
                    }
                    // Reached only once the stop flag is set; stopping the listener releases the
                    // port.
                    tcpListener.Stop();
                    tcpListener = null;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    LogToFile("ShareFileListenThread:" + ex.Message);
                }
                finally
                {
                    GC.Collect();
                }
            }
            m_bThreadRunning = false;
        }
        /// <summary>
        /// Frames one packet into PacketBuf and returns its length. The layout is a 0xFF start byte
        /// (13 header bytes in all), the command bytes, the data bytes, four zero bytes and a 0xAA
        /// end byte, so the length is 18 plus the command and data sizes; "ACK" with data "1000"
        /// gives 25. Header fields are little-endian: command size in 2 bytes, total data length in
        /// 4, packet ID in 4 and this packet's data size in 2.
        /// </summary>
        private int MakePacket(byte[] PacketBuf, byte[] byteCmd, ushort nCmdSize, byte[] byteData, uint nTotalDataLen, uint nPacketID, ushort nDataSize)
        {
            int PacketLen;
            PacketLen = 0;
            // Clears the first 4000 bytes, which is the size of every caller's buffer, so command
            // plus data must stay within 3982 bytes.
            Array.Clear(PacketBuf, 0, 4000);
            PacketBuf[PacketLen++] = 0xFF;
            PacketBuf[PacketLen++] = (byte)(nCmdSize % 256);
            PacketBuf[PacketLen++] = (byte)(nCmdSize / 256);
            PacketBuf[PacketLen++] = (byte)(nTotalDataLen % 256);
            // The byte casts keep only the low 8 bits, so each division picks out one byte: a
            // total of 7000 (0x1B58) is written as 0x58, 0x1B, 0, 0.
            PacketBuf[PacketLen++] = (byte)(nTotalDataLen / 256);
            PacketBuf[PacketLen++] = (byte)(nTotalDataLen / (256 * 256));
            PacketBuf[PacketLen++] = (byte)(nTotalDataLen / (256 * 256 * 256));
            PacketBuf[PacketLen++] = (byte)(nPacketID % 256);
            PacketBuf[PacketLen++] = (byte)(nPacketID / 256);
            PacketBuf[PacketLen++] = (byte)(nPacketID / (256 * 256));
            PacketBuf[PacketLen++] = (byte)(nPacketID / (256 * 256 * 256));
            PacketBuf[PacketLen++] = (byte)(nDataSize % 256);
            PacketBuf[PacketLen++] = (byte)(nDataSize / 256);
            Array.Copy(byteCmd, 0, PacketBuf, PacketLen, nCmdSize);
            PacketLen += nCmdSize;
            Array.Copy(byteData, 0, PacketBuf, PacketLen, nDataSize);
            PacketLen += nDataSize;
            // The four zero bytes and the 0xAA end byte close every frame.
            PacketBuf[PacketLen++] = 0;
            PacketBuf[PacketLen++] = 0;
            PacketBuf[PacketLen++] = 0;
            PacketBuf[PacketLen++] = 0;
            PacketBuf[PacketLen++] = 0xAA;
            return PacketLen;
        }
    }
}
