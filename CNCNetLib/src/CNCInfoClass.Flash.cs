/*
 * Moves data between the host and the controller over the shared TcpClient m_TcpClient. It
 * downloads a flash area and three other data sets into local files, uploads a flash area from a
 * byte array or from a file, and sends a software reset command. Each method checks LocalIP and
 * RemoteIP, then takes CMDSemaphore so that only one command uses the connection at a time. It
 * builds a request with CommonClass.MakePacket, writes it, and decodes every reply of at most 4000
 * bytes with CommonClass.ParsePacket, which also refreshes mAlarm, mResetAct and m_bRunning. The
 * reply marker decides the outcome: the echoed command carries data or a result, ACK continues or
 * ends a transfer, ERR carries a numeric code and any other marker gives -38. Every exception
 * becomes -1, and the semaphore taken inside the try is released in its finally block.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.IO;

namespace CNCNetLib
{
    /// <summary>
    /// Class:  CNCInfoClass
    ///         Class for GetInfo, DLAlarm and ClearAlarm of CNC.
    ///         
    /// </summary>
    public partial class CNCInfoClass:IDisposable , ICNCInfo {
        /// <summary>
        /// 下載FLASH中指定資料。透過已建立的TCP連線發送下載命令，CNC接收到該命令後，將對應的FLASH流資料發回並寫入檔案。
        /// 如果失敗，則回傳相應的錯誤碼。
        /// 當Percent==100，表下載完成。
        /// </summary>
        /// <param name="FileType">存取資料類型</param>
        /// <param name="strFileName">檔案名稱</param>
        /// <param name="Percent">outputs : 存取目前檔案交換百分比</param>
        /// <returns>成功返回0</returns>
        ///         1. 所有其他絕對值大於100的返回值: 所鎖定的資料區發生錯誤。例如 : 若回傳-9003代表FixTop警報刷新失敗。
        ///             錯誤碼對照詳細規格書。若對應不到字串則回傳-38 (unknown error)
        ///         2. 連線錯誤。
        ///             -1: ConnectError 連線失敗( Connetc error )
        ///             -9: RecvError 接收逾時( Time out )
        public int DL_FLASH(ushort FileType, string strFileName, ref int Percent) {
            //SendData、RecvData分別是發送和接收資料區，m_TcpClient是主程式管理的TCP連線的句柄

            int iRet = 0;                         //返回值
            // Set only when the received byte count reaches the total the controller announced; it
            // ends the receive loop but never changes the return value.
            bool DLCompleted = false;             //下載完成狀態

            // Declared before the try so the finally block can close the file on every path,
            // including an exception thrown after it was opened.
            FileStream DLFile = null;
            // Reset before any check, so every early return leaves Percent at 0; it is raised only
            // inside the block loop further down.
            Percent = 0;

            //如果軸端IP or NC端IP is null傳回連線錯誤
            if (LocalIP == null || RemoteIP == null)
            {
                // This return comes before CMDSemaphore is taken and outside the try, so no
                // release is needed or performed for this case.
                return -1;
            }

            // A new CommonClass for each call builds the request and parses the replies; the
            // instance is local and is dropped when the method returns.
            CommonClass cComClass = new CommonClass();
            // Any exception in this block ends in the catch below with -1. That includes a read
            // that exceeds ReadTimeout, a file that cannot be created, and an ERR payload that is
            // not a number.
            try
            {
                //Decrease counter.
                CMDSemaphore.WaitOne();

                // Deleting first makes OpenOrCreate start from an empty file, so no bytes from an
                // older, longer file remain after the new data. Because this runs before the
                // connection check, a -1 for a closed link still leaves an empty file behind.
                File.Delete(strFileName);
                DLFile = new FileStream(strFileName, FileMode.OpenOrCreate);

                //執行封包收送
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    // The request marker; data replies are recognised by the controller echoing
                    // this same marker back.
                    const String strCommand = "R_HMIFLASH";// 讀取HMI FLASH相關資料
                    // Shared by the request and by every reply. Each Read overwrites it from
                    // offset 0, so a reply has to be parsed before the next Read.
                    byte[] CMDBuff = new byte[4000];      //發送buffer
                    byte[] CMDMarker = new byte[1024 / 2];//Command marker
                    byte[] CMDData = new byte[1024 * 2];  //Command原始資料資料部分
                    byte[] RecvMarker = new byte[1024 / 2];//接收封包Marker
                    byte[] RecvData = new byte[1024 * 2]; //接收封包資料部分(不含protocol的Command data)

                    ushort RecvMarkerLen = 0;             //接收資料區Marker長度
                    ushort RecvDataLen = 0;               //接收資料區資料長度
                    // Filled by ParsePacket from every reply, so a later packet can replace the
                    // total. A reply of ACK that sets it to 0 ends the receive loop.
                    uint MAXTotalLen = 0;                 //Command 欲傳送或接收的「資料」總長度
                    // Running sum of payload bytes written to the file; it is compared with
                    // MAXTotalLen to decide when the download is complete.
                    uint RecvTotalLen = 0;                //Command實際接收的「資料」總長度

                    int CMDBuffLen = 0;                  //發送資料長度
                    // Grows as fields are appended to CMDData; here it ends at 2, the size of
                    // FileType, and is passed to MakePacket as the payload length.
                    int BlockLen = 0;                     //Command data長度
                    uint RecvOffset = 0;                   //接收端offset


                    //初始化，生成Command data

                    var DLFileWR = new StreamWriter(DLFile);
                    // Writes go straight to the FileStream under the StreamWriter, so the received
                    // bytes reach the file without text encoding or StreamWriter buffering.
                    Stream DLFileStream = DLFileWR.BaseStream;
                    var NetStream = m_TcpClient.GetStream();
                    // With this timeout, a stalled Read throws an IOException and the catch
                    // returns -1. The -9 result comes only from a reply no longer than
                    // MinPacketSize, such as the 0 bytes of a closed connection.
                    NetStream.ReadTimeout = mTimeout;
                    NetStream.Flush();


                    Array.Clear(CMDMarker, 0, CMDMarker.Length);
                    // The marker is the ASCII bytes of the command. Its own length, 10 for
                    // R_HMIFLASH, is what MakePacket receives as the marker length.
                    CMDMarker = System.Text.Encoding.ASCII.GetBytes(strCommand);
                    Array.Clear(CMDData, 0, CMDData.Length);//Command data
                    // FileType fills the first two payload bytes in the machine's byte order, as
                    // BitConverter produces it, and tells the controller which data to send.
                    Array.Copy(BitConverter.GetBytes(FileType), 0, CMDData, BlockLen, 2);
                    BlockLen += 2;

                    //發送head+Command+data
                    CMDBuffLen = cComClass.MakePacket(CMDBuff, CMDMarker,
                                                (ushort)CMDMarker.Length,
                                                CMDData, 0, 0,
                                                (ushort)BlockLen);
                    //完成Command data

                    NetStream.Write(CMDBuff, 0, CMDBuffLen);

                    // One Read takes the whole first reply. A result of MinPacketSize bytes or
                    // fewer, including 0 when the peer closed the link, is reported as -9 without
                    // parsing.
                    if (NetStream.Read(CMDBuff, 0, 4000) <= MinPacketSize)
                    {
                        iRet = -9;
                    }
                    else
                    {
                        // Besides the marker, payload and lengths, this call overwrites the class
                        // fields mAlarm, mResetAct and m_bRunning from the reply, so those fields
                        // track every packet read here.
                        cComClass.ParsePacket(CMDBuff, RecvMarker, ref RecvMarkerLen, RecvData,
                                                        ref MAXTotalLen, ref RecvOffset,
                                                        ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

                        // Decision on the first reply: the echoed command means data follows, ERR
                        // carries an error number, and any other marker, ACK included, gives -38.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), strCommand) != 0)
                        {   //RecvMarker資料片段轉string, 和strCommand比較是否一致
                            if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                            {
                                // The ERR payload is ASCII digits, so "-9003" becomes -9003. An
                                // empty or non-numeric payload makes Convert.ToInt32 throw, which
                                // the catch turns into -1.
                                iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                            }
                            else
                            {
                                iRet = -38;
                            }
                        }
                        else
                        {
                            // Only a first reply with a non-zero announced total carries data. If
                            // it echoes the command with a total of 0, nothing is written and the
                            // call returns 0 with an empty file.
                            if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), strCommand) == 0 &&
                                MAXTotalLen != 0)
                            {
                                // The first block is written before any ACK is sent, so the file
                                // always begins with the payload of the first reply.
                                DLFileStream.Write(RecvData, 0, RecvDataLen);

                                RecvTotalLen = RecvTotalLen + RecvDataLen;

                                // A transfer that fits in the first reply finishes here with no
                                // ACK and no Percent update, so it returns 0 with Percent still 0.
                                // Otherwise CmdACK is sent before the next block is read.
                                if (RecvTotalLen == MAXTotalLen)
                                {
                                    DLCompleted = true;
                                }
                                else
                                    cComClass.CmdACK(NetStream);

                                // Each pass reads one reply. The loop ends on completion, a short
                                // read (-9), an ERR (its number), an unknown marker (-38), or an
                                // ACK carrying a zero total.
                                while (DLCompleted == false && RecvTotalLen < MAXTotalLen)
                                {
                                    if (NetStream.Read(CMDBuff, 0, 4000) <= MinPacketSize)
                                    {
                                        iRet = -9;
                                        break;
                                    }

                                    cComClass.ParsePacket(CMDBuff, RecvMarker, ref RecvMarkerLen, RecvData,
                                                            ref MAXTotalLen, ref RecvOffset,
                                                            ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

                                    // An ACK whose total is 0 ends the loop with iRet unchanged.
                                    // The call then returns 0 even though fewer bytes than first
                                    // announced were written.
                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ACK") == 0 &&
                                        MAXTotalLen == 0)
                                    {
                                        break;
                                    }

                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), strCommand) == 0)
                                    {
                                        RecvTotalLen = RecvTotalLen + RecvDataLen;
                                        DLFileStream.Write(RecvData, 0, RecvDataLen);
                                        // The product is formed in uint before the division: with
                                        // 1500 of 6000 bytes received, 150000 / 6000 gives 25.
                                        Percent = (int)(RecvTotalLen * 100u) / (int)MAXTotalLen;
                                        // Using >= rather than == also ends the loop when a block
                                        // overshoots the announced total. No ACK is sent after the
                                        // final block.
                                        if (RecvTotalLen >= MAXTotalLen)
                                        {
                                            DLCompleted = true;
                                            Percent = 100;
                                            break;
                                        }
                                        else
                                            cComClass.CmdACK(NetStream);
                                    }
                                    else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                                    {
                                        // An ERR in mid-transfer keeps the bytes already written;
                                        // finally closes the file but does not delete it.
                                        iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                                        break;
                                    }
                                    else
                                    {
                                        iRet = -38;
                                        break;
                                    }
                                }
                            }
                            else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ACK") == 0)
                                DLCompleted = true;
                            else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                                iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                        }
                    }

                }
                else
                {
                    // A null or disconnected TcpClient gives -1, and the finally block still
                    // closes the file and releases the semaphore.
                    iRet = -1;
                }
            }
            catch
            {
                //C.阻礙錯誤應有正確回應
                //連線中斷
                iRet = -1;
            }
            finally
            {
                // Runs on every path after the try began, including exceptions. The StreamWriter
                // is not closed separately, because every write went to the FileStream directly.
                if (DLFile != null)
                    DLFile.Close();

                //Increase counter.
                CMDSemaphore.Release();
            }

            return iRet;
        }
        /// <summary>
        /// 上傳FLASH中指定資料。透過已建立的TCP連線發送上傳命令，NC接收到該命令後，將把資料流寫入到對應的FLASH區。
        /// 如果失敗，則回傳相應的錯誤碼。
        /// 當Percent==100，表上傳完成。
        /// </summary>
        /// <param name="FileType">存取資料類型</param>
        /// <param name="DataBuff">暫存交換檔</param>
        /// <param name="Percent">上傳到NC端的百分比</param>
        /// <returns>成功返回0</returns>
        ///         1. 所有其他絕對值大於100的返回值: 所鎖定的資料區發生錯誤。例如 : 若回傳-9003代表FixTop警報刷新失敗。
        ///             錯誤碼對照詳細規格書。若對應不到字串則回傳-38 (unknown error)
        ///         2. 連線錯誤。
        ///             -1: ConnectError 連線失敗( Connetc error )
        ///             -9: RecvError 接收逾時( Time out )
        public int UL_FLASH(ushort FileType, byte[] DataBuff, ref int Percent) {
            //SendBuff、RecvBuff分別是發送和接收資料區，m_TcpClient是主程式管理的TCP連線的句柄
            bool ULCompleted = false;            //是否完成上傳
            // Stays 0 on success. It is set once by the first failure or result reply, after which
            // no more packets are exchanged.
            int iRet = 0;                       //返回值
            // Payload bytes per data packet. A 7000-byte buffer goes out as 3000, 3000 and 1000
            // bytes, with sequence numbers 0, 1 and 2.
            int PacketSize = 3000;              //每次傳送的資料塊大小

            Percent = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                // Returned before the semaphore is taken, so there is nothing to release.
                return -1;
            }
            CommonClass cComClass = new CommonClass();

            // Unlike the downloads, the not-connected and catch paths return directly from inside
            // the try; the finally still releases the semaphore on both.
            try
            {
                //Decrease counter.
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    byte[] CMDBuff = new byte[4000]; //發送buffer
                    byte[] CMDMarker = new byte[1024/2]; //Command marker
                    byte[] CMDData = new byte[1024 * 2];//Command原始資料資料部分
                    byte[] RecvMarker = new byte[1024 / 2]; //接收封包Marker 
                    byte[] RecvData = new byte[1024 * 2];//接收封包資料部分(不含protocol的Command)
                    byte[] TempDataBuffer = new byte[4000];//真正含資料的buffer

                    // Read inside the try, so a null DataBuff throws a NullReferenceException that
                    // the catch reports as -1.
                    long FileLength = DataBuff.Length;       //上傳FILE資料長度
                    // Serves both as the offset into DataBuff of the next block and as the count
                    // of bytes already written to the socket; comparing it with FileLength detects
                    // the last block.
                    uint SendTotalLen = 0;           //總計已發送的資料長度
                    int CMDBuffLen = 0;                   //發送資料長度
                    int BlockLen = 0;                     //Command塊長度
                    ushort RecvMarkerLen = 0;             //接收資料區Marker長度
                    ushort RecvDataLen = 0;               //接收資料區資料長度
                    // ParsePacket fills this from the replies, but the upload's progress and end
                    // are driven by FileLength and SendTotalLen.
                    uint MAXTotalLen = 0;                 //Command 欲傳送或接收的「資料」總長度
                    uint RecvOffset = 0;                   //接收端offset
                    uint Para1 = 0;                        //Command Para 1

                    System.Net.Sockets.NetworkStream NetStream = m_TcpClient.GetStream();
                    // As in the downloads, a Read that exceeds mTimeout throws and yields -1,
                    // while a reply of MinPacketSize bytes or fewer yields -9.
                    NetStream.ReadTimeout = mTimeout;
                    NetStream.Flush();

                    //初始化，生成Command data

                    Array.Clear(CMDMarker, 0, CMDMarker.Length);
                    // The header request and every data packet carry this same marker. A reply
                    // with this marker carries a result number rather than an acknowledgement.
                    CMDMarker = System.Text.Encoding.ASCII.GetBytes("W_HMIFLASH");
                    Array.Clear(CMDData, 0, CMDData.Length);
                    Para1 = 0;

                    // Header payload: FileType in bytes 0 and 1, then the upload length as a uint
                    // in bytes 2 to 5, both in the machine's byte order, leaving BlockLen at 6.
                    Array.Copy(BitConverter.GetBytes(FileType), 0, CMDData, BlockLen, 2);
                    BlockLen += 2;
                    Array.Copy(BitConverter.GetBytes((uint)FileLength), 0, CMDData, BlockLen, 4);
                    BlockLen += 4;

                    //發送Command
                    CMDBuffLen = cComClass.MakePacket(CMDBuff, CMDMarker,
                                                (ushort)CMDMarker.Length, CMDData,
                                                (uint)FileLength, Para1, (ushort)CMDData.Length);
                    // The header goes out first with FileLength as its total, Para1 as 0 and the
                    // full 2048-byte CMDData length. Bytes past the sixth stay zero from the clear
                    // above. Data blocks follow only if the controller answers with ACK.
                    NetStream.Write(CMDBuff, 0, CMDBuffLen);

                    //接收ACK
                    if (NetStream.Read(CMDBuff, 0, 4000) <= MinPacketSize)
                    {
                        // A short first reply stops the upload before any data is sent.
                        iRet = -9;
                    }
                    else
                    {
                        // As everywhere in this file, the parse also refreshes mAlarm, mResetAct
                        // and m_bRunning.
                        cComClass.ParsePacket(CMDBuff/*RecvData區塊*/, RecvMarker, ref RecvMarkerLen, RecvData,
                                                        ref MAXTotalLen, ref RecvOffset,
                                                        ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);
                        //解析資料部分，若為ACK則代表可以繼續上傳，否則代表出錯
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ACK") == 0)
                        {//Marker為ACK才繼續, 否則進入else 判斷為ERR或unkonwn(其餘)
                            //開始交換資料：生成Command buffer+檔案部分，發送後等待接收交換後的資料,並重復交換

                            int iDataPartSN = 0;//計數器

                            //如果FileLength為0字節，則緊接著發送一次空包除錯
                            if (FileLength == 0)
                            {
                                CMDBuffLen = cComClass.MakePacket(CMDBuff, CMDMarker,
                                                            (ushort)CMDMarker.Length, TempDataBuffer,
                                                            (uint)0, (uint)0, 0);
                            }

                            // Each pass sends one block and, unless it was the last, waits for a
                            // reply before the next. The last block is not followed by a read
                            // inside the loop; the confirmation read after the loop handles it.
                            while (ULCompleted == false)
                            {
                                // The block size is the smaller of the bytes left and PacketSize;
                                // with 1000 bytes left of a 7000-byte buffer, it is 1000.
                                if (FileLength - (long)SendTotalLen < PacketSize)
                                    BlockLen = (int)(FileLength - (long)SendTotalLen);
                                else
                                    BlockLen = PacketSize;

                                
                                // TempDataBuffer is reused for every block, so only its first
                                // BlockLen bytes belong to the current block.
                                Array.Copy(DataBuff, SendTotalLen, TempDataBuffer, 0, BlockLen);

                                // Every data packet carries the full FileLength as its total and
                                // the block sequence number as its parameter. iDataPartSN++ passes
                                // the current number and then raises it, so the first block goes
                                // out as 0.
                                CMDBuffLen = cComClass.MakePacket(CMDBuff, CMDMarker,
                                                            (ushort)CMDMarker.Length, TempDataBuffer,
                                                            (uint)FileLength, (uint)iDataPartSN++,
                                                            (ushort)BlockLen);

                                NetStream.Write(CMDBuff, 0, CMDBuffLen);
                                SendTotalLen += (uint)BlockLen;

                                // For a 7000-byte buffer: after the first block 300000 / 7000
                                // gives 42, after the second 600000 / 7000 gives 85, and the last
                                // block sets 100 below.
                                Percent = (int)(SendTotalLen * 100u) / (int)FileLength;
                                // Equality is reached exactly because BlockLen never exceeds the
                                // bytes left. Completion is judged by bytes sent, before the
                                // controller has answered the last block.
                                if (SendTotalLen == (uint)FileLength)
                                {
                                    ULCompleted = true;
                                    Percent = 100;
                                    break;
                                }

                                //解析封包，上下位資料交換
                                if (NetStream.Read(CMDBuff, 0, 4000) <= MinPacketSize)
                                {
                                    // A short reply mid-transfer leaves ULCompleted false, so the
                                    // confirmation read is skipped. The call returns -9 with
                                    // Percent at its last partial value.
                                    iRet = -9;
                                    break;
                                }

                                cComClass.ParsePacket(CMDBuff, RecvMarker, ref RecvMarkerLen, RecvData,
                                                        ref MAXTotalLen, ref RecvOffset,
                                                        ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

                                // ACK lets the next block go. A W_HMIFLASH or ERR reply ends the
                                // upload early with the number in its payload, and any other
                                // marker gives -38.
                                if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ACK") == 0)
                                {
                                    continue;
                                }
                                else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "W_HMIFLASH") == 0)
                                {
                                    // A W_HMIFLASH reply before the last block returns its number
                                    // without the confirmation read, so a 0 here reports success
                                    // while Percent is below 100.
                                    iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                                    break;
                                }
                                else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                                {
                                    iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                                    break;
                                }
                                else
                                {
                                    iRet = -38;
                                    break;
                                }
                            }
                            // Read once only after all blocks were sent; an ACK reply leaves iRet
                            // at 0, an ERR reply gives its number and a short read -9.
                            if (ULCompleted == true)
                            {
                                //接收最後一個Buffer完成確認，ACK不做處理
                                if (NetStream.Read(CMDBuff, 0, 4000) > MinPacketSize)
                                {
                                    // A reply that is neither ACK, ERR nor W_HMIFLASH is parsed here
                                    // but leaves iRet unchanged.
                                    cComClass.ParsePacket(CMDBuff, RecvMarker, ref RecvMarkerLen, RecvData,
                                                            ref MAXTotalLen, ref RecvOffset,
                                                            ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);
                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "W_HMIFLASH") == 0 || String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                                    {
                                        iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                                    }
                                }
                                else
                                {
                                    iRet = -9;
                                }
                            }
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                            iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                        else
                            iRet = -38;
                    }
                }
                else
                {
                    // Returns -1 directly; the finally block still runs and releases the
                    // semaphore.
                    return -1;
                }
            }
            catch
            {
                // Also reached when an ERR or W_HMIFLASH payload is not a decimal number, since
                // Convert.ToInt32 throws on it.
                return -1;
            }
            finally
            {
                //Increase counter.
                CMDSemaphore.Release();
            }

            return iRet;
        }
        /// <summary>
        /// 上傳FLASH中指定資料。透過已建立的TCP連線發送上傳命令，NC接收到該命令後，將把檔案資料流寫入到對應的FLASH區。
        /// 如果失敗，則回傳相應的錯誤碼。
        /// 當Percent==100，表上傳完成。
        /// </summary>
        /// <param name="FileType">存取資料類型</param>
        /// <param name="strFileName">上傳檔案名稱</param>
        /// <param name="Percent">上傳到NC端的百分比</param>
        /// <returns>成功返回0</returns>
        ///         1. 所有其他絕對值大於100的返回值: 所鎖定的資料區發生錯誤。例如 : 若回傳-9003代表FixTop警報刷新失敗。
        ///             錯誤碼對照詳細規格書。若對應不到字串則回傳-38 (unknown error)
        ///         2. 連線錯誤。
        ///             -1: ConnectError 連線失敗( Connetc error )
        ///             -9: RecvError 接收逾時( Time out )
        public int UL_FLASH(ushort FileType, string strFileName, ref int Percent) {

            //SendData、RecvData分別是發送和接收資料區，m_TcpClient是主程式管理的TCP連線的句柄

            bool ULCompleted = false;            //是否完成上傳
            int iRet = 0;                         //返回值
            int PacketSize = 3000;                //每次傳送的資料塊大小
            // Declared before the try so finally can close the file on every path, including
            // exceptions.
            FileStream DataStream = null;

            Percent = 0;
            //如果軸端IP or NC端IP is null傳回連線錯誤
            if (LocalIP == null || RemoteIP == null)
            {
                // Returned before the semaphore or the file is touched, so there is nothing to
                // release or close.
                return -1;
            }
            //控制與NC間交換開始、交煥過程中的進度、交換完成的事件和動作
            CommonClass cComClass = new CommonClass();

            try
            {
                //Decrease counter.
                CMDSemaphore.WaitOne();

                // The file is opened for reading before the connection check. A file that cannot
                // be opened throws, and the catch returns -1.
                DataStream = new FileStream(strFileName, FileMode.Open, FileAccess.Read);

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    byte[] CMDBuff = new byte[4000]; //發送buffer
                    byte[] CMDMarker = new byte[1024 / 2]; //Command marker
                    byte[] CMDData = new byte[1024 * 2];//Command原始資料資料部分
                    byte[] RecvMarker = new byte[1024 / 2]; //接收封包Marker 
                    byte[] RecvData = new byte[1024 * 2];//接收封包資料部分(不含protocol的Command)
                    byte[] TempDataBuffer = new byte[4000];//真正含資料的buffer

                    // The length is taken once from the open file, and exactly this many bytes are
                    // sent, read in order from the start.
                    long FileLength = DataStream.Length;  //上傳FILE資料長度
                    uint SendTotalLen = 0;           //總計已發送的資料長度
                    int CMDBuffLen = 0;                   //發送資料長度
                    int BlockLen = 0;                     //Command塊長度
                    ushort RecvMarkerLen = 0;             //接收資料區Marker長度
                    ushort RecvDataLen = 0;               //接收資料區資料長度
                    uint MAXTotalLen = 0;                 //Command 欲傳送或接收的「資料」總長度
                    uint RecvOffset = 0;                  //接收端Offset
                    uint Para1 = 0;                       //Command Para 1

                    StreamReader DataStreamRD = new StreamReader(DataStream);
                    // Blocks are read from the FileStream beneath the StreamReader, so the file
                    // bytes are sent unchanged, with no text decoding.
                    Stream DataStreamRDStream = DataStreamRD.BaseStream;

                    System.Net.Sockets.NetworkStream NetStream = m_TcpClient.GetStream();
                    NetStream.ReadTimeout = mTimeout;
                    NetStream.Flush();

                    //初始化，生成Command data

                    Array.Clear(CMDMarker, 0, CMDMarker.Length);
                    // Marker, header layout and reply handling match the byte-array overload; only
                    // the source of each block differs.
                    CMDMarker = System.Text.Encoding.ASCII.GetBytes("W_HMIFLASH");
                    Array.Clear(CMDData, 0, CMDData.Length);
                    Para1 = 0;

                    Array.Copy(BitConverter.GetBytes(FileType), 0, CMDData, BlockLen, 2);
                    BlockLen += 2;
                    Array.Copy(BitConverter.GetBytes((uint)FileLength), 0, CMDData, BlockLen, 4);
                    BlockLen += 4;

                    CMDBuffLen = cComClass.MakePacket(CMDBuff, CMDMarker,
                                                (ushort)CMDMarker.Length, CMDData,
                                                (uint)FileLength, Para1, (ushort)CMDData.Length);

                    // The header goes out first: FileType and the 4-byte length in the payload,
                    // FileLength as the packet total and Para1 as 0.
                    NetStream.Write(CMDBuff, 0, CMDBuffLen);

                    // A short first reply ends the call with -9 before any file data is read.
                    if (NetStream.Read(CMDBuff, 0, 4000) <= MinPacketSize)
                    {
                        iRet = -9;
                    }
                    else
                    {
                        // Like every parse here, this also refreshes mAlarm, mResetAct and
                        // m_bRunning from the reply.
                        cComClass.ParsePacket(CMDBuff/*RecvData區塊*/, RecvMarker, ref RecvMarkerLen, RecvData,
                                                        ref MAXTotalLen, ref RecvOffset,
                                                        ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

                        //解析資料部分，若為ACK則代表可以繼續上傳，否則代表出錯
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ACK") == 0)
                        {//Marker為ACK才繼續, 否則進入else 判斷為ERR或unkonwn(其餘)
                            //開始交換資料：生成Command buffer+檔案部分，發送後等待接收交換後的資料,並重復交換

                            int iDataPartSN = 0;//計數器

                            //如果FileLength為0字節，則緊接著發送一次空包除錯
                            if (FileLength == 0)
                            {
                                CMDBuffLen = cComClass.MakePacket(CMDBuff, CMDMarker,
                                                            (ushort)CMDMarker.Length, TempDataBuffer,
                                                            (uint)0, (uint)0, 0);
                            }

                            // Same loop as the byte-array overload, but each block is read from
                            // the file just before it is sent, so the file position advances in
                            // step with SendTotalLen.
                            while (ULCompleted == false)
                            {
                                if (FileLength - (long)SendTotalLen < PacketSize)
                                    BlockLen = (int)(FileLength - (long)SendTotalLen);
                                else
                                    BlockLen = PacketSize;

                                
                                DataStreamRDStream.Read(TempDataBuffer, 0, BlockLen);

                                CMDBuffLen = cComClass.MakePacket(CMDBuff, CMDMarker,
                                                            (ushort)CMDMarker.Length, TempDataBuffer,
                                                            (uint)FileLength, (uint)iDataPartSN++,
                                                            (ushort)BlockLen);

                                NetStream.Write(CMDBuff, 0, CMDBuffLen);
                                SendTotalLen += (uint)BlockLen;

                                // A 4500-byte file sends 3000 and then 1500 bytes; after the first
                                // block, 300000 / 4500 gives 66, and the second block sets 100.
                                Percent = (int)(SendTotalLen * 100u) / (int)FileLength;
                                if (SendTotalLen == (uint)FileLength)
                                {
                                    ULCompleted = true;
                                    Percent = 100;
                                    break;
                                }

                                //解析封包，上下位資料交換
                                if (NetStream.Read(CMDBuff, 0, 4000) <= MinPacketSize)
                                {
                                    // A short reply mid-transfer skips the confirmation read and
                                    // returns -9, with Percent left at its partial value.
                                    iRet = -9;
                                    break;
                                }

                                cComClass.ParsePacket(CMDBuff, RecvMarker, ref RecvMarkerLen, RecvData,
                                                        ref MAXTotalLen, ref RecvOffset,
                                                        ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

                                if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ACK") == 0)
                                {
                                    continue;
                                }
                                else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "W_HMIFLASH") == 0)
                                {   //接收到下位回應完成
                                    iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                                    break;
                                }
                                else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                                {
                                    iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                                    break;
                                }
                                else
                                {
                                    // A marker that is neither ACK, W_HMIFLASH nor ERR stops the
                                    // upload with -38, and the remaining file bytes are not sent.
                                    iRet = -38;
                                    break;
                                }
                            }

                            // Read once only after all blocks were sent; an ACK reply leaves iRet
                            // at 0, an ERR reply gives its number and a short read -9.
                            if (ULCompleted == true)
                            {
                                //接收最後一個Buffer完成確認，ACK不做處理
                                if (NetStream.Read(CMDBuff, 0, 4000) > MinPacketSize)
                                {
                                    // A reply that is neither ACK, ERR nor W_HMIFLASH is parsed here
                                    // but leaves iRet unchanged.
                                    cComClass.ParsePacket(CMDBuff, RecvMarker, ref RecvMarkerLen, RecvData,
                                                            ref MAXTotalLen, ref RecvOffset,
                                                            ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);
                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "W_HMIFLASH") == 0 || String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                                    {
                                        iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                                    }
                                }
                                else
                                {
                                    // The whole file went out, but the confirmation reply was too
                                    // short; Percent is already 100 when -9 is returned.
                                    iRet = -9;
                                }
                            }
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                            iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                        else
                            iRet = -38;
                    }

                }
                else
                {
                    // Returning here still runs finally, which closes the file that was opened
                    // above and releases the semaphore.
                    return -1;
                }
            }
            catch
            {
                return -1;
            }
            finally
            {
                // Closing the FileStream releases the file; the StreamReader needs no separate
                // close because only its base stream was read.
                if (DataStream != null)
                    DataStream.Close();

                //Increase counter.
                CMDSemaphore.Release();
            }

            return iRet;
        }

        /// <summary>
        /// 對NC等待5秒後斷電再上電
        /// </summary>
        /// <returns>成功返回0</returns>
        ///         1. 所有其他絕對值大於100的返回值: 所鎖定的資料區發生錯誤。例如 : 若回傳-9003代表FixTop警報刷新失敗。
        ///             錯誤碼對照詳細規格書。若對應不到字串則回傳-38 (unknown error)
        ///         2. 連線錯誤。
        ///             -1: ConnectError 連線失敗( Connetc error )
        ///             -9: RecvError 接收逾時( Time out )
        ///             -20: NC is not running command 指令錯誤，執行SW_RESET指令發送時機必須要在執行指令過程
        public int SW_RESET() {
            //SendData、RecvData分別是發送和接收資料區，m_TcpClient是主程式管理的TCP連線的句柄
            int iRet = 0;                        //返回值

            // Checked before the semaphore is taken, so this return leaves CMDSemaphore untouched.
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass cComClass = new CommonClass();
            try
            {
                //Decrease counter.
                CMDSemaphore.WaitOne();

                // Without a connected TcpClient, no packet is built and the result is -1.
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    // The reply has to echo this marker for the reset result word to be read.
                    const String strCommand = "SW_RESET";// 軟體復歸
                    byte[] CMDBuff = new byte[4000];      //發送buffer
                    byte[] CMDMarker = new byte[1024 / 2];//Command marker
                    byte[] CMDData = new byte[1024 * 2];  //Command原始資料資料部分
                    byte[] RecvMarker = new byte[1024 / 2];//接收封包Marker
                    byte[] RecvData = new byte[1024 * 2]; //接收封包資料部分(不含protocol的Command data)

                    ushort RecvMarkerLen = 0;             //接收資料區Marker長度
                    ushort RecvDataLen = 0;               //接收資料區資料長度

                    uint TotalLen = 0;                    //Command記錄當前傳送或接收的「資料」總長度
                    uint Offset = 0;                      //Command指定當前執行的「資料」位置

                    int CMDBuffLen = 0;                  //發送資料長度


                    // With the read timeout set, a missing reply throws and the catch maps it to
                    // -1 rather than -9.
                    System.Net.Sockets.NetworkStream NetStream = m_TcpClient.GetStream();
                    NetStream.ReadTimeout = mTimeout;
                    //初始化，生成Command data

                    Array.Clear(CMDMarker, 0, CMDMarker.Length);
                    // SW_RESET is 8 ASCII bytes, which is the marker length given to MakePacket.
                    CMDMarker = System.Text.Encoding.ASCII.GetBytes(strCommand);//復歸
                    Array.Clear(CMDData, 0, CMDData.Length);//Command

                    //發送head+Command+data
                    CMDBuffLen = cComClass.MakePacket(CMDBuff, CMDMarker,
                                                (ushort)CMDMarker.Length,
                                                CMDData, 0, 0,
                                                RecvDataLen);


                    // The request carries no payload: RecvDataLen is still 0 when MakePacket
                    // receives it as the data length.
                    NetStream.Write(CMDBuff, 0, CMDBuffLen);
                    // A single Read takes the reply; 0 bytes from a closed link, or any reply up
                    // to MinPacketSize bytes, gives -9.
                    if (NetStream.Read(CMDBuff, 0, 4000) <= MinPacketSize)
                    {
                        iRet = -9;
                    }
                    else
                    {
                        cComClass.ParsePacket(CMDBuff, RecvMarker, ref RecvMarkerLen, RecvData,
                                                        ref TotalLen, ref Offset,
                                                        ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);


                        // Any marker other than the echoed command is treated as an error reply:
                        // ERR yields its number and anything else -38.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), strCommand) != 0)
                        {   //RecvMarker資料片段轉string, 和strCommand比較是否一致
                            if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                            {
                                iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                            }
                            else
                            {
                                iRet = -38;
                            }
                        }
                        else
                        {
                            // An echoed command with an empty payload returns -999 at once, and
                            // the finally block still releases the semaphore.
                            if (RecvDataLen == 0)
                                return -999;

                            // The offset points into the raw reply in CMDBuff, not into RecvData,
                            // and grows with the marker length. For an 8-byte marker such as
                            // SW_RESET it is 8 + 2 + 8 + 2 + 1 = 21, so bytes 21 to 24 are read.
                            int Tmp = 8 + 2 + (int)RecvMarkerLen + 2 + 1;
                            // BitConverter reads those four bytes in the machine's byte order. Any
                            // non-zero value gives -20, and zero leaves the result at 0.
                            if (BitConverter.ToUInt32(CMDBuff, Tmp) != 0)
                                iRet = -20;
                        }
                    }
                }
                else
                {
                    iRet = -1;
                }
            }
            catch
            {
                //C.阻礙錯誤應有正確回應
                //連線中斷
                iRet = -1;
            }
            finally
            {
                //Increase counter.
                CMDSemaphore.Release();
            }
            return iRet;
        }

        /// <summary>
        /// 參數結構檔下載。透過已建立的TCP連線發送下載命令，CNC接收到該命令後，將對應的資料發回並寫入檔案。
        /// 如果失敗，則回傳相應的錯誤碼。
        /// </summary>
        /// <param name="strFileName">參數結構黨名稱</param>
        /// <returns>成功返回0</returns>
        ///         1. 所有其他絕對值大於100的返回值: 所鎖定的資料區發生錯誤。例如 : 若回傳-9003代表FixTop警報刷新失敗。
        ///             錯誤碼對照詳細規格書。若對應不到字串則回傳-38 (unknown error)
        ///         2. 連線錯誤。
        ///             -1: ConnectError 連線失敗( Connetc error )
        ///             -9: RecvError 接收逾時( Time out )
        public int DL_PARAMSTRUCT(string strFileName) {
            //SendData、RecvData分別是發送和接收資料區，m_TcpClient是主程式管理的TCP連線的句柄

            int iRet = 0;                         //返回值
            // Ends the receive loop once the byte count reaches the announced total; it plays no
            // part in the return value.
            bool DLCompleted = false;             //下載完成狀態

            // Declared before the try so finally can close the file whatever happens after it was
            // created.
            FileStream DLFile = null;

            //如果軸端IP or NC端IP is null傳回連線錯誤
            if (LocalIP == null || RemoteIP == null)
            {
                // Returned before the semaphore is taken and before the file is touched.
                return -1;
            }

            CommonClass cComClass = new CommonClass();
            try
            {
                //Decrease counter.
                CMDSemaphore.WaitOne();

                // Recreates the target file even if the request later fails, so an error result
                // can leave an empty or partly written file.
                File.Delete(strFileName);
                DLFile = new FileStream(strFileName, FileMode.OpenOrCreate);

                //執行封包收送
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    // Sent with no payload; the controller's data replies echo this marker.
                    const String strCommand = "DL_PARAMSTRUCT";// 讀取參數結構相關資料
                    byte[] CMDBuff = new byte[4000];      //發送buffer
                    byte[] CMDMarker = new byte[1024 / 2];//Command marker
                    byte[] CMDData = new byte[1024 * 2];  //Command原始資料資料部分
                    byte[] RecvMarker = new byte[1024 / 2];//接收封包Marker
                    byte[] RecvData = new byte[1024 * 2]; //接收封包資料部分(不含protocol的Command data)

                    ushort RecvMarkerLen = 0;             //接收資料區Marker長度
                    ushort RecvDataLen = 0;               //接收資料區資料長度

                    uint MAXTotalLen = 0;                 //Command 欲傳送或接收的「資料」總長度
                    uint RecvTotalLen = 0;                //Command實際接收的「資料」總長度

                    int CMDBuffLen = 0;                  //發送資料長度

                    uint RecvOffset = 0;                   //接收端offset


                    //初始化，生成Command data

                    var DLFileWR = new StreamWriter(DLFile);
                    Stream DLFileStream = DLFileWR.BaseStream;
                    // The same TcpClient stream serves every command in the class, which is why
                    // CMDSemaphore is held for the whole exchange.
                    var NetStream = m_TcpClient.GetStream();
                    // A reply slower than mTimeout throws, and the catch returns -1.
                    NetStream.ReadTimeout = mTimeout;
                    NetStream.Flush();


                    Array.Clear(CMDMarker, 0, CMDMarker.Length);
                    // DL_PARAMSTRUCT is 14 ASCII bytes, and MakePacket receives that length along
                    // with a payload length of 0.
                    CMDMarker = System.Text.Encoding.ASCII.GetBytes(strCommand);

                    //發送head+Command+data
                    CMDBuffLen = cComClass.MakePacket(CMDBuff, CMDMarker,
                                                (ushort)CMDMarker.Length,
                                                CMDData, 0, 0, 0);
                    //完成Command data

                    NetStream.Write(CMDBuff, 0, CMDBuffLen);

                    // A reply of MinPacketSize bytes or fewer gives -9, and the file stays empty.
                    if (NetStream.Read(CMDBuff, 0, 4000) <= MinPacketSize)
                    {
                        iRet = -9;
                    }
                    else
                    {
                        // This parse supplies MAXTotalLen, the total number of bytes the
                        // controller is about to send.
                        cComClass.ParsePacket(CMDBuff, RecvMarker, ref RecvMarkerLen, RecvData,
                                                        ref MAXTotalLen, ref RecvOffset,
                                                        ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

                        // First-reply decision: the echoed command starts the data, ERR gives its
                        // number, and any other marker, ACK included, gives -38.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), strCommand) != 0)
                        {   //RecvMarker資料片段轉string, 和strCommand比較是否一致
                            if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                            {
                                iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                            }
                            else
                            {
                                iRet = -38;
                            }
                        }
                        else
                        {
                            // A non-zero total means data follows. An echoed command announcing 0
                            // bytes ends with -38 from the final else, whereas DL_FLASH returns 0
                            // in that case.
                            if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), strCommand) == 0 &&
                                MAXTotalLen != 0)
                            {
                                DLFileStream.Write(RecvData, 0, RecvDataLen);

                                RecvTotalLen = RecvTotalLen + RecvDataLen;

                                if (RecvTotalLen == MAXTotalLen)
                                {
                                    DLCompleted = true;
                                }

                                // Unlike DL_FLASH, CmdACK follows the first block even when it
                                // already holds the whole total. Blocks inside the loop are
                                // acknowledged only while more remain.
                                cComClass.CmdACK(NetStream);

                                // Reads the remaining blocks until the total is reached. A short
                                // read gives -9, ERR gives its number, another marker gives -38,
                                // and an ACK with a zero total ends the loop with 0.
                                while (DLCompleted == false && RecvTotalLen < MAXTotalLen)
                                {
                                    if (NetStream.Read(CMDBuff, 0, 4000) <= MinPacketSize)
                                    {
                                        iRet = -9;
                                        break;
                                    }

                                    cComClass.ParsePacket(CMDBuff, RecvMarker, ref RecvMarkerLen, RecvData,
                                                            ref MAXTotalLen, ref RecvOffset,
                                                            ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

                                    // An ACK that resets the total to 0 stops the download early,
                                    // with the bytes received so far kept in the file.
                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ACK") == 0 &&
                                        MAXTotalLen == 0)
                                    {
                                        break;
                                    }

                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), strCommand) == 0)
                                    {
                                        RecvTotalLen = RecvTotalLen + RecvDataLen;
                                        DLFileStream.Write(RecvData, 0, RecvDataLen);
                                        // The final block is written before this check and is not
                                        // acknowledged, because the loop breaks before CmdACK.
                                        if (RecvTotalLen >= MAXTotalLen)
                                        {
                                            DLCompleted = true;
                                            break;
                                        }
                                        cComClass.CmdACK(NetStream);
                                    }
                                    else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                                    {
                                        // A non-numeric ERR payload makes this conversion throw,
                                        // and the catch returns -1 instead.
                                        iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                                        break;
                                    }
                                    else
                                    {
                                        iRet = -38;
                                        break;
                                    }
                                }
                            }
                            else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ACK") == 0)
                                DLCompleted = true;
                            else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                                iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                            else
                            {
                                iRet = -38;
                            }
                        }
                    }

                }
                else
                {
                    // The file was already recreated, so a disconnected client returns -1 and
                    // leaves an empty file.
                    iRet = -1;
                }
            }
            catch
            {
                //C.阻礙錯誤應有正確回應
                //連線中斷
                iRet = -1;
            }
            finally
            {
                // Closes the file on every path after the try began, including the early -9 and
                // -38 results.
                if (DLFile != null)
                    DLFile.Close();

                //Increase counter.
                CMDSemaphore.Release();
            }

            return iRet;
        }

        /// <summary>
        /// 參數群組檔下載。透過已建立的TCP連線發送下載命令，CNC接收到該命令後，將對應的資料發回並寫入檔案。
        /// 如果失敗，則回傳相應的錯誤碼。
        /// </summary>
        /// <param name="strFileName">參數群組檔名稱</param>
        /// <returns>成功返回0</returns>
        ///         1. 所有其他絕對值大於100的返回值: 所鎖定的資料區發生錯誤。例如 : 若回傳-9003代表FixTop警報刷新失敗。
        ///             錯誤碼對照詳細規格書。若對應不到字串則回傳-38 (unknown error)
        ///         2. 連線錯誤。
        ///             -1: ConnectError 連線失敗( Connetc error )
        ///             -9: RecvError 接收逾時( Time out )
        public int DL_PARAMGroup(string strFileName) {
            //SendData、RecvData分別是發送和接收資料區，m_TcpClient是主程式管理的TCP連線的句柄

            int iRet = 0;                         //返回值
            // Ends the receive loop once the announced total is reached; the return value comes
            // only from iRet.
            bool DLCompleted = false;             //下載完成狀態

            // Declared before the try so finally can close the file on every path.
            FileStream DLFile = null;

            //如果軸端IP or NC端IP is null傳回連線錯誤
            if (LocalIP == null || RemoteIP == null)
            {
                // Returned before the semaphore is taken and before the file is deleted or
                // created.
                return -1;
            }

            CommonClass cComClass = new CommonClass();
            try
            {
                //Decrease counter.
                CMDSemaphore.WaitOne();

                // The target file is emptied before the request is sent, so a failed download
                // leaves an empty or partial file rather than the previous contents.
                File.Delete(strFileName);
                DLFile = new FileStream(strFileName, FileMode.OpenOrCreate);

                //執行封包收送
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    // The marker sent is DL_PARAMSGROUP, 14 ASCII bytes. Data replies must echo it
                    // exactly, since String.Compare here is case-sensitive.
                    const String strCommand = "DL_PARAMSGROUP";// 讀取參數群組相關資料
                    byte[] CMDBuff = new byte[4000];      //發送buffer
                    byte[] CMDMarker = new byte[1024 / 2];//Command marker
                    byte[] CMDData = new byte[1024 * 2];  //Command原始資料資料部分
                    byte[] RecvMarker = new byte[1024 / 2];//接收封包Marker
                    byte[] RecvData = new byte[1024 * 2]; //接收封包資料部分(不含protocol的Command data)

                    ushort RecvMarkerLen = 0;             //接收資料區Marker長度
                    ushort RecvDataLen = 0;               //接收資料區資料長度

                    uint MAXTotalLen = 0;                 //Command 欲傳送或接收的「資料」總長度
                    uint RecvTotalLen = 0;                //Command實際接收的「資料」總長度

                    int CMDBuffLen = 0;                  //發送資料長度

                    uint RecvOffset = 0;                   //接收端offset


                    //初始化，生成Command data

                    var DLFileWR = new StreamWriter(DLFile);
                    Stream DLFileStream = DLFileWR.BaseStream;
                    var NetStream = m_TcpClient.GetStream();
                    // A reply slower than mTimeout throws, and the catch returns -1 rather than
                    // -9.
                    NetStream.ReadTimeout = mTimeout;
                    NetStream.Flush();


                    Array.Clear(CMDMarker, 0, CMDMarker.Length);
                    CMDMarker = System.Text.Encoding.ASCII.GetBytes(strCommand);

                    //發送head+Command+data
                    CMDBuffLen = cComClass.MakePacket(CMDBuff, CMDMarker,
                                                (ushort)CMDMarker.Length,
                                                CMDData, 0, 0, 0);
                    //完成Command data

                    NetStream.Write(CMDBuff, 0, CMDBuffLen);

                    // Only a reply longer than MinPacketSize is parsed; anything shorter gives -9.
                    if (NetStream.Read(CMDBuff, 0, 4000) <= MinPacketSize)
                    {
                        iRet = -9;
                    }
                    else
                    {
                        // Supplies the announced total in MAXTotalLen and refreshes mAlarm,
                        // mResetAct and m_bRunning.
                        cComClass.ParsePacket(CMDBuff, RecvMarker, ref RecvMarkerLen, RecvData,
                                                        ref MAXTotalLen, ref RecvOffset,
                                                        ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

                        // The echoed marker starts the data. ERR gives its number, and any other
                        // marker, ACK included, gives -38.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), strCommand) != 0)
                        {   //RecvMarker資料片段轉string, 和strCommand比較是否一致
                            if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                            {
                                iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                            }
                            else
                            {
                                iRet = -38;
                            }
                        }
                        else
                        {
                            // Same flow as DL_PARAMSTRUCT: a non-zero total starts the
                            // write-and-acknowledge cycle, and an echoed marker announcing 0 bytes
                            // returns -38.
                            if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), strCommand) == 0 &&
                                MAXTotalLen != 0)
                            {
                                DLFileStream.Write(RecvData, 0, RecvDataLen);

                                RecvTotalLen = RecvTotalLen + RecvDataLen;

                                if (RecvTotalLen == MAXTotalLen)
                                {
                                    DLCompleted = true;
                                }

                                // Sent after the first block in every case, including when that
                                // block already completes the total.
                                cComClass.CmdACK(NetStream);

                                // Continues block by block until RecvTotalLen reaches MAXTotalLen,
                                // or an early exit sets iRet.
                                while (DLCompleted == false && RecvTotalLen < MAXTotalLen)
                                {
                                    if (NetStream.Read(CMDBuff, 0, 4000) <= MinPacketSize)
                                    {
                                        iRet = -9;
                                        break;
                                    }

                                    cComClass.ParsePacket(CMDBuff, RecvMarker, ref RecvMarkerLen, RecvData,
                                                            ref MAXTotalLen, ref RecvOffset,
                                                            ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

                                    // An ACK carrying a zero total ends the download with 0 and
                                    // keeps what was written.
                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ACK") == 0 &&
                                        MAXTotalLen == 0)
                                    {
                                        break;
                                    }

                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), strCommand) == 0)
                                    {
                                        RecvTotalLen = RecvTotalLen + RecvDataLen;
                                        DLFileStream.Write(RecvData, 0, RecvDataLen);
                                        // With >=, a block that overshoots the total also
                                        // completes the download; the last block gets no ACK.
                                        if (RecvTotalLen >= MAXTotalLen)
                                        {
                                            DLCompleted = true;
                                            break;
                                        }
                                        cComClass.CmdACK(NetStream);
                                    }
                                    else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                                    {
                                        // An ERR reply stops the loop with its number, and the
                                        // partly written file is kept.
                                        iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                                        break;
                                    }
                                    else
                                    {
                                        iRet = -38;
                                        break;
                                    }
                                }
                            }
                            else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ACK") == 0)
                                DLCompleted = true;
                            else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                                iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                            else
                            {
                                iRet = -38;
                            }
                        }
                    }

                }
                else
                {
                    // A missing or disconnected client gives -1 after the file has already been
                    // recreated empty.
                    iRet = -1;
                }
            }
            catch
            {
                //C.阻礙錯誤應有正確回應
                //連線中斷
                iRet = -1;
            }
            finally
            {
                // Runs on every path after the try began and closes the file before the semaphore
                // is released.
                if (DLFile != null)
                    DLFile.Close();

                //Increase counter.
                CMDSemaphore.Release();
            }

            return iRet;
        }


        /// <summary>
        /// 伺服結構檔下載。透過已建立的TCP連線發送下載命令，CNC接收到該命令後，將對應的資料發回並寫入檔案。
        /// 如果失敗，則回傳相應的錯誤碼。
        /// </summary>
        /// <param name="strFileName">伺服結構檔名稱</param>
        /// <returns>成功返回0</returns>
        ///         1. 所有其他絕對值大於100的返回值: 所鎖定的資料區發生錯誤。例如 : 若回傳-9003代表FixTop警報刷新失敗。
        ///             錯誤碼對照詳細規格書。若對應不到字串則回傳-38 (unknown error)
        ///         2. 連線錯誤。
        ///             -1: ConnectError 連線失敗( Connetc error )
        ///             -9: RecvError 接收逾時( Time out )
        public int DL_ServoSTRUCT(string strFileName) {
            //SendData、RecvData分別是發送和接收資料區，m_TcpClient是主程式管理的TCP連線的句柄

            int iRet = 0;                         //返回值
            // Set when the received bytes reach the announced total; it only controls the loop.
            bool DLCompleted = false;             //下載完成狀態

            // Declared before the try so finally can close the file on every path.
            FileStream DLFile = null;

            //如果軸端IP or NC端IP is null傳回連線錯誤
            if (LocalIP == null || RemoteIP == null)
            {
                // Returned before the semaphore is taken and before the file is touched.
                return -1;
            }

            CommonClass cComClass = new CommonClass();
            try
            {
                //Decrease counter.
                CMDSemaphore.WaitOne();

                // Deleting first makes the new file start empty; this happens before the
                // connection check.
                File.Delete(strFileName);
                DLFile = new FileStream(strFileName, FileMode.OpenOrCreate);

                //執行封包收送
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    // DL_SERVOSTRUCT, 14 ASCII bytes, is sent with no payload. Unlike the method
                    // name, the marker is all upper case, and replies must echo it exactly.
                    const String strCommand = "DL_SERVOSTRUCT";// 讀取servo結構相關資料
                    byte[] CMDBuff = new byte[4000];      //發送buffer
                    byte[] CMDMarker = new byte[1024 / 2];//Command marker
                    byte[] CMDData = new byte[1024 * 2];  //Command原始資料資料部分
                    byte[] RecvMarker = new byte[1024 / 2];//接收封包Marker
                    byte[] RecvData = new byte[1024 * 2]; //接收封包資料部分(不含protocol的Command data)

                    ushort RecvMarkerLen = 0;             //接收資料區Marker長度
                    ushort RecvDataLen = 0;               //接收資料區資料長度

                    uint MAXTotalLen = 0;                 //Command 欲傳送或接收的「資料」總長度
                    uint RecvTotalLen = 0;                //Command實際接收的「資料」總長度

                    int CMDBuffLen = 0;                  //發送資料長度

                    uint RecvOffset = 0;                   //接收端offset


                    //初始化，生成Command data

                    var DLFileWR = new StreamWriter(DLFile);
                    Stream DLFileStream = DLFileWR.BaseStream;
                    var NetStream = m_TcpClient.GetStream();
                    // A reply slower than mTimeout throws, and the catch maps it to -1.
                    NetStream.ReadTimeout = mTimeout;
                    NetStream.Flush();


                    Array.Clear(CMDMarker, 0, CMDMarker.Length);
                    CMDMarker = System.Text.Encoding.ASCII.GetBytes(strCommand);

                    //發送head+Command+data
                    CMDBuffLen = cComClass.MakePacket(CMDBuff, CMDMarker,
                                                (ushort)CMDMarker.Length,
                                                CMDData, 0, 0, 0);
                    //完成Command data

                    NetStream.Write(CMDBuff, 0, CMDBuffLen);

                    // A first reply of MinPacketSize bytes or fewer gives -9 and leaves the file
                    // empty.
                    if (NetStream.Read(CMDBuff, 0, 4000) <= MinPacketSize)
                    {
                        iRet = -9;
                    }
                    else
                    {
                        // Reads the announced total into MAXTotalLen and refreshes mAlarm,
                        // mResetAct and m_bRunning.
                        cComClass.ParsePacket(CMDBuff, RecvMarker, ref RecvMarkerLen, RecvData,
                                                        ref MAXTotalLen, ref RecvOffset,
                                                        ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

                        // Any first-reply marker other than the echoed command ends the call: ERR
                        // with its number, everything else with -38.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), strCommand) != 0)
                        {   //RecvMarker資料片段轉string, 和strCommand比較是否一致
                            if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                            {
                                iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                            }
                            else
                            {
                                iRet = -38;
                            }
                        }
                        else
                        {
                            // An echoed marker with a non-zero total starts the data; with a zero
                            // total the call returns -38 from the final else.
                            if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), strCommand) == 0 &&
                                MAXTotalLen != 0)
                            {
                                DLFileStream.Write(RecvData, 0, RecvDataLen);

                                RecvTotalLen = RecvTotalLen + RecvDataLen;

                                if (RecvTotalLen == MAXTotalLen)
                                {
                                    DLCompleted = true;
                                }

                                // The first block is always acknowledged, even when it already
                                // completes the total.
                                cComClass.CmdACK(NetStream);

                                // Each pass reads and parses one reply until the total is reached
                                // or an exit sets iRet.
                                while (DLCompleted == false && RecvTotalLen < MAXTotalLen)
                                {
                                    if (NetStream.Read(CMDBuff, 0, 4000) <= MinPacketSize)
                                    {
                                        iRet = -9;
                                        break;
                                    }

                                    cComClass.ParsePacket(CMDBuff, RecvMarker, ref RecvMarkerLen, RecvData,
                                                            ref MAXTotalLen, ref RecvOffset,
                                                            ref RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

                                    // An ACK resetting the total to 0 ends the download with 0 and
                                    // keeps the bytes written.
                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ACK") == 0 &&
                                        MAXTotalLen == 0)
                                    {
                                        break;
                                    }

                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), strCommand) == 0)
                                    {
                                        RecvTotalLen = RecvTotalLen + RecvDataLen;
                                        DLFileStream.Write(RecvData, 0, RecvDataLen);
                                        // The final block is written, then the loop breaks without
                                        // sending an ACK for it.
                                        if (RecvTotalLen >= MAXTotalLen)
                                        {
                                            DLCompleted = true;
                                            break;
                                        }
                                        cComClass.CmdACK(NetStream);
                                    }
                                    else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                                    {
                                        // A non-numeric ERR payload throws here, and the catch
                                        // returns -1.
                                        iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                                        break;
                                    }
                                    else
                                    {
                                        iRet = -38;
                                        break;
                                    }
                                }
                            }
                            else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ACK") == 0)
                                DLCompleted = true;
                            else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvMarker, 0, RecvMarkerLen), "ERR") == 0)
                                iRet = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvData, 0, RecvDataLen));
                            else
                            {
                                iRet = -38;
                            }
                        }
                    }

                }
                else
                {
                    // A disconnected client gives -1 with the target file already recreated empty.
                    iRet = -1;
                }
            }
            catch
            {
                //C.阻礙錯誤應有正確回應
                //連線中斷
                iRet = -1;
            }
            finally
            {
                // Closes the file before the semaphore is released, on every path after the try
                // began.
                if (DLFile != null)
                    DLFile.Close();

                //Increase counter.
                CMDSemaphore.Release();
            }

            return iRet;
        }
    }
}
