/*
 * Sends commands to a controller over a TCP connection shared by the whole class, and decodes the
 * replies. The commands load, read and clear MDI lines, read the MDI load status and current file,
 * read and write servo gain parameters, and send gain position and gain jog requests. Every method
 * checks LocalIP/RemoteIP and takes CMDSemaphore before using the stream. It builds a packet with
 * CommonClass.MakePacket, writes it, reads a reply and decodes it with ParsePacket, which also
 * refreshes mAlarm, mResetAct and m_bRunning. The reply's command name picks the result: an echo
 * of the request carries the result in its data, "ERR" carries a decimal error code as text, and
 * any other name gives API_RET_RETURN_CMD_ERR. WRITE_MDI_Load streams its data in ACKed chunks,
 * and READ_MDI_code gathers several ACKed pieces and then decompresses them.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Management;
using System.Text;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable ,ICNCInfo
    {
        #region 伺服調整
        /// <summary>
        /// Sends up to 14 MDI lines to the controller in two phases. First a header packet
        /// announces the total size and waits for ACK. Then the data goes in chunks of at most
        /// MDIDataSec bytes, and each chunk needs an ACK before the next. Returns a controller code
        /// or an APIReturnCode value.
        /// </summary>
        public int WRITE_MDI_Load(ushort Cursor, string[] MDIBuffer)
        {
            // Starts as success and stays so only if the chunk loop ends on an ACK after the last
            // chunk; every failure branch overwrites it.
            int rtn = (int)APIReturnCode.API_RET_SUCCESS;
            // Doubles as the validation flag for over-long lines below and is later reset to drive
            // the chunk loop.
            bool sendFinish = true;

            // Staging buffer laid out as a 4-byte cursor followed by fixed 256-byte slots, one per
            // MDI line. At most 14 lines are allowed, so it holds at most 4 + 14 × 256 = 3588
            // bytes, well inside 10240.
            byte[] DataBuf = new byte[1024 * 10];
            // Grows by 4 for the cursor and by 256 for each array entry. For example, 3 lines give
            // 4 + 3 × 256 = 772 bytes.
            int TotalSize = 0;
            int sentSize = 0;
            // Largest data section sent in one chunk. A full 14-line load of 3588 bytes goes out
            // as 3000 bytes and then 588 bytes.
            int MDIDataSec = 3000;

            //1.檢查緩衝區
            if (Cursor >= 14 || MDIBuffer == null)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            // Cursor must be 0..13 and the array may hold at most 14 entries. An empty array
            // passes and sends only the 4-byte cursor.
            if (MDIBuffer.Length > 14)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR; 

            // Zeroing first means every slot is NUL-padded after its text, and a null entry leaves
            // its slot entirely zero.
            Array.Clear(DataBuf, 0, DataBuf.Length);
            //1.1BitConverter.GetBytes(Cursor)
            Array.Copy(BitConverter.GetBytes((int)Cursor), 0, DataBuf, TotalSize, sizeof(int));
            TotalSize += sizeof(int);
            //1.2將MDIBuffer複製到Dbuf
            foreach (string item in MDIBuffer)
            {
                // A null line still takes a full 256-byte slot, so each line's position in the
                // buffer stays fixed by its array index.
                if (item == null)
                    TotalSize += 0x100;
                else
                {
                    // A line longer than 256 characters rejects the whole call, not just that
                    // line. A line of exactly 256 fills its slot with no NUL after it.
                    if (item.Length > 256)
                    {
                        sendFinish = false;
                        break;
                    }
                    // Encoding.ASCII yields one byte per char, with '?' for anything outside
                    // ASCII, so item.Length is also the byte count copied.
                    Array.Copy(Encoding.ASCII.GetBytes(item), 0, DataBuf, TotalSize, item.Length);
                    TotalSize += 0x100;
                }
            }

            // Returns before the semaphore is taken, so no release is needed on this path.
            if (!sendFinish)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            //檢查封包大小
            sentSize = TotalSize;

            //2.檢查local IP和FANUC IP是否為空
            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            // Fresh helper per call that frames outgoing packets and splits incoming ones.
            CommonClass clsCmd = new CommonClass();

            // Any exception in the exchange ends up as API_RET_NETWORK_CONNECT_ERR. That includes
            // a read timeout, a bad numeric string in an ERR or result reply, and an out-of-range
            // copy.
            try
            {
                //3.取得存取CNCTCPClient權限
                CMDSemaphore.WaitOne();

                //4.檢查是否已連線
                if (this.m_TcpClient != null && this.m_TcpClient.Connected)
                {
                    string strCMD = "W_MDI_LOAD";
                    // Used both to frame outgoing packets and to receive replies, so each reply
                    // overwrites the packet just sent. Reads are capped at 4000 bytes.
                    byte[] SendBuf = new byte[4000];
                    byte[] bytCMD = new byte[512];
                    // Zeroed and passed as the data of the header packet, which declares no data
                    // length.
                    byte[] DataSection = new byte[256 * 8];
                    byte[] RevCMD = new byte[512];
                    byte[] RevData = new byte[2048];
                    byte[] PartBuf = new byte[MDIDataSec];

                    ushort RcvCMDLen = 0;
                    ushort RcvDataSecLen = 0x00;

                    int SendLen;

                    // SendPacketLen announces the total in the header packet but is passed by ref
                    // to ParsePacket and overwritten by the reply. RetPackLen keeps the total for
                    // the chunk loop.
                    uint SendPacketLen = (uint)TotalSize;
                    uint RetPackLen = (uint)TotalSize;

                    // Running count of bytes already sent from DataBuf; the loop ends when it
                    // equals RetPackLen.
                    uint SentPackLen1 = 0;
                    uint RcvPackLen1 = 0;

                    NetworkStream TCP_NetStream = this.m_TcpClient.GetStream();
                    // With this timeout set, a Read that waits too long throws instead of
                    // blocking, and the catch turns it into a connect error.
                    TCP_NetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(bytCMD, 0, bytCMD.Length);
                    // Replaces the cleared 512-byte array with exactly the command's bytes, so
                    // bytCMD.Length is the command length (10 here).
                    bytCMD = ASCIIEncoding.ASCII.GetBytes(strCMD);

                    Array.Clear(DataSection, 0, DataSection.Length);


                    // Header packet: total size TotalSize, packet index 0 and data length 0. It
                    // only announces how much data will follow.
                    SendLen = clsCmd.MakePacket(SendBuf, bytCMD, (ushort)bytCMD.Length
                        , DataSection, SendPacketLen, (uint)0, 0);

                    // Reset from its validation role; the loop below runs until the last chunk has
                    // been sent.
                    sendFinish = false;

                    TCP_NetStream.Write(SendBuf, 0, SendLen);
                    // A reply counts only if one Read returns more than MinPacketSize bytes.
                    // Anything shorter is treated as a transfer failure.
                    if (TCP_NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {
                        // Fills RevCMD/RcvCMDLen with the reply's command name and
                        // RevData/RcvDataSecLen with its data section. It also refreshes this
                        // instance's alarm, reset and running fields.
                        clsCmd.ParsePacket(SendBuf, RevCMD, ref RcvCMDLen, RevData
                            , ref SendPacketLen, ref RcvPackLen1, ref RcvDataSecLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);

                        // Only an ACK to the header starts the data phase. ERR yields the
                        // controller's numeric code, and any other reply yields
                        // API_RET_RETURN_CMD_ERR.
                        if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), "ACK") == 0)
                        {
                            // Chunk sequence number, sent as 0, 1, 2… through the post-increment
                            // in the chunk's MakePacket call.
                            int SendPacketIDX = 0;

                            if (RetPackLen == 0)
                                SendLen = clsCmd.MakePacket(SendBuf, bytCMD, (ushort)bytCMD.Length
                                        , DataBuf, 0, (uint)SendPacketIDX, (ushort)0);

                            // Each pass sends one chunk and reads one reply. An ACK continues, and
                            // the while test then stops once the final chunk has been
                            // acknowledged.
                            while (!sendFinish)
                            {
                                // Chunk length is the smaller of the remaining bytes and
                                // MDIDataSec. With 3588 bytes: first pass 3588 − 0 → 3000, second
                                // pass 3588 − 3000 = 588.
                                int nn = ((RetPackLen - SentPackLen1) < MDIDataSec) ? ((int)(RetPackLen - SentPackLen1)) : MDIDataSec;
                                // Always copies to the start of PartBuf; only the first nn bytes
                                // are declared as data in the packet built next.
                                Array.Copy(DataBuf, SentPackLen1, PartBuf, 0, nn);

                                // Every chunk repeats the full total RetPackLen along with its own
                                // index and length, so each packet is self-describing.
                                SendLen = clsCmd.MakePacket(SendBuf, bytCMD, (ushort)bytCMD.Length
                                        , PartBuf, RetPackLen, (uint)SendPacketIDX++, (ushort)nn);

                                // The chunk is written before its reply is read, so at most one
                                // chunk is unacknowledged at a time.
                                TCP_NetStream.Write(SendBuf, 0, SendLen);

                                // Advanced by the chunk length so the next Array.Copy starts where
                                // this one ended.
                                SentPackLen1 = SentPackLen1 + (uint)nn;

                                // Set before the reply is read, so the final chunk's reply is
                                // still checked: an ACK then exits through the while test with
                                // success.
                                if (SentPackLen1 == RetPackLen)
                                    sendFinish = true; //封包傳送完畢

                                // Each chunk's reply goes through the same size check; a short
                                // read aborts the loop with a transfer error.
                                if (TCP_NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                                {
                                    clsCmd.ParsePacket(SendBuf, RevCMD, ref RcvCMDLen, RevData
                                        , ref SendPacketLen, ref RcvPackLen1, ref RcvDataSecLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);

                                    // An ACK means the chunk was accepted; continue either sends
                                    // the next chunk or ends the loop if sendFinish is now set.
                                    if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), "ACK") == 0)
                                        continue;

                                    // The controller echoing W_MDI_LOAD ends the transfer early,
                                    // with its data section parsed as a decimal result code.
                                    if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), "W_MDI_LOAD") == 0)
                                    {
                                        rtn = Convert.ToInt32(ASCIIEncoding.ASCII.GetString(RevData, 0, RcvDataSecLen));
                                        break;
                                    }
                                    else if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), "ERR") == 0)
                                    {
                                        // ERR during the data phase ends the loop with the
                                        // controller's code; Convert.ToInt32 throws on non-numeric
                                        // text, which the catch maps to a connect error.
                                        rtn = Convert.ToInt32(ASCIIEncoding.ASCII.GetString(RevData, 0, RcvDataSecLen));
                                        break;
                                    }
                                    else
                                    {
                                        // Any other reply name stops sending the remaining chunks.
                                        rtn = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    // No usable reply to a chunk stops the loop with the chunks
                                    // sent so far.
                                    rtn = (int)APIReturnCode.API_RET_NETWORK_TRANSFER; //傳送資料逾時
                                    break;
                                }
                            }
                        }
                        else if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), "ERR") == 0)
                        {
                            // ERR in answer to the header means no data chunk was sent.
                            rtn = Convert.ToInt32(ASCIIEncoding.ASCII.GetString(RevData, 0, RcvDataSecLen));
                        }
                        else
                        {
                            // An unexpected reply to the header also skips the data phase.
                            rtn = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        // Header read returned MinPacketSize bytes or fewer.
                        rtn = (int)APIReturnCode.API_RET_NETWORK_TRANSFER; //傳送資料逾時
                    }
                }
                else
                {
                    // Reached when the client is null or not connected at the time the semaphore
                    // is held.
                    rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Covers stream, parse and conversion failures alike; the finally still releases
                // the semaphore.
                rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                //5.釋放CNCTCPClient權限
                CMDSemaphore.Release();
            }

            // Either 0 for success, an APIReturnCode error, or a code parsed from the controller's
            // reply.
            return rtn;
        }

        /// <summary>
        /// Reads the controller's MDI buffer with R_MDI_CODE. The reply may arrive split over
        /// several packets, each after an ACK, and is reassembled into DataSection and
        /// decompressed. Decompressed layout: int result, uint line number, then 14 slots of 256
        /// ASCII bytes, 3592 bytes in all. strCode stays null and LineNo 0 unless that final step
        /// runs.
        /// </summary>
        public int READ_MDI_code(out UInt32 LineNo, out string[] strCode)
        {
            int rtn = (int)APIReturnCode.API_RET_SUCCESS;
            // Allocated only after the first reply announces the total size, so it is exactly that
            // size.
            byte[] DataSection = null;
            byte[] DataBuf = null;
            // Set when the assembled byte count reaches the announced total, or when the first
            // reply is a bare ACK.
            bool recvAllData = false;

            // Upper bound on the announced total; a first reply claiming more than 10240 bytes
            // does not enter the receive branch.
            UInt32 nBufSize = 1024 * 10;
            UInt16 RcvDataSecLen = 0;
            LineNo = 0;
            strCode = null;

            //1.檢查local IP和FANUC IP是否為空
            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            DataBuf = new byte[nBufSize];

            // Helper for packet framing, ACKs and decompression in this call.
            CommonClass clsCmd = new CommonClass();

            try
            {
                //3.取得存取CNCTCPClient權限
                CMDSemaphore.WaitOne();

                //4.檢查是否已連線
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCMD = "R_MDI_CODE";
                    byte[] SendBuf = new byte[4000];
                    byte[] bytCMD = new byte[512];
                    byte[] bytData = new byte[2048];
                    byte[] RevData = new byte[512];
                    byte[] RevBuf = new byte[2048];

                    ushort CMDLen = 0;
                    ushort DataSecLen = 0x00;

                    uint RcvPackLen = 0;
                    uint SentPackLen = 0;
                    // Bytes assembled so far; after the exchange, zero means nothing was received
                    // and the call returns API_RET_RETURN_NULL.
                    uint LastCnt = 0;

                    int SendLen;
                    // Read position in the decompressed buffer, advanced field by field in layout
                    // order.
                    int nIndex = 0;

                    NetworkStream TCP_NetStream = this.m_TcpClient.GetStream();
                    TCP_NetStream.ReadTimeout = this.mTimeout;

                    //5.2取得目標命令及長度
                    Array.Clear(bytCMD, 0, bytCMD.Length);
                    // bytCMD becomes exactly the command bytes, so its length is the command
                    // length (10).
                    bytCMD = ASCIIEncoding.ASCII.GetBytes(strCMD);

                    // The request's data section is two bytes holding RcvDataSecLen, which is 0
                    // here.
                    Array.Clear(bytData, 0, bytData.Length);

                    Array.Copy(BitConverter.GetBytes(RcvDataSecLen), 0, bytData, DataSecLen, sizeof(UInt16));
                    // DataSecLen becomes 2 for the request, and ParsePacket later reuses it for
                    // each received piece's length.
                    DataSecLen += sizeof(UInt16);

                    //5.3打包送出
                    SendLen = clsCmd.MakePacket(SendBuf, bytCMD, (ushort)bytCMD.Length
                        , bytData, (uint)0, (uint)0, DataSecLen);

                    // One request, then the first piece of the reply is read with the same buffer.
                    TCP_NetStream.Write(SendBuf, 0, SendLen);
                    // As in the other commands, a single Read must exceed MinPacketSize to count
                    // as a reply.
                    if (TCP_NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {
                        //5.4接收資料
                        clsCmd.ParsePacket(SendBuf, RevData, ref CMDLen, RevBuf
                            , ref RcvPackLen, ref SentPackLen, ref DataSecLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);

                        //5.5接收訊息完成或解釋ERR
                        if (string.Compare(ASCIIEncoding.ASCII.GetString(RevData, 0, CMDLen), strCMD) == 0 && RcvPackLen != 0 && RcvPackLen <= nBufSize)
                        {
                            // Receive branch: the reply echoed R_MDI_CODE and announced a total
                            // from 1 to nBufSize bytes, and DataSection is sized to that total.
                            DataSection = new byte[RcvPackLen];

                            // First piece goes to offset 0. A piece that would run past the
                            // announced total makes Array.Copy throw, and the catch reports a
                            // connect error.
                            Array.Copy(RevBuf, 0, DataSection, LastCnt, DataSecLen);
                            LastCnt += DataSecLen;

                            // If the first piece already holds everything, no ACK is sent.
                            // Otherwise CmdACK asks for the next piece. For example, a 5000-byte
                            // total delivered as 3000 and then 2000 needs one ACK.
                            if (LastCnt == RcvPackLen)
                                recvAllData = true;
                            else
                                clsCmd.CmdACK(TCP_NetStream);


                            //5.6解決分包訊息超過nBufferSize的問題
                            while (!recvAllData)
                            {
                                // Stops if the count already reached the total, so a completed
                                // transfer never reads again.
                                if (LastCnt >= RcvPackLen)
                                    break;

                                // Each further piece arrives in its own Read; a short read ends
                                // the loop.
                                if (TCP_NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                                {
                                    //收取碼
                                    clsCmd.ParsePacket(SendBuf, RevData, ref CMDLen, RevBuf
                                        , ref RcvPackLen, ref SentPackLen, ref DataSecLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);

                                    // An ACK announcing a total of 0 ends the loop with rtn
                                    // unchanged, so whatever has been assembled goes on to
                                    // decompression.
                                    if (string.Compare(ASCIIEncoding.ASCII.GetString(RevData, 0, CMDLen), "ACK") == 0 && RcvPackLen == 0)
                                        break;
                                    else
                                    {
                                        //5.7因為要重複接收資料，反而要避免先前的error於此被清除，故更改條件
                                        if (string.Compare(ASCIIEncoding.ASCII.GetString(RevData, 0, CMDLen), strCMD) == 0)
                                        {

                                            // Pieces are appended in arrival order at the current
                                            // count; the packet index is not checked.
                                            Array.Copy(RevBuf, 0, DataSection, LastCnt, DataSecLen);
                                            LastCnt += DataSecLen;

                                            // Complete once the count reaches or passes the total
                                            // announced by the latest reply.
                                            if (!(LastCnt < RcvPackLen))
                                            {
                                                recvAllData = true;
                                                break;
                                            }

                                            //5.8發送封包，請求分包訊息
                                            clsCmd.CmdACK(TCP_NetStream);
                                            // Requests the next piece only after this one has been
                                            // stored.
                                            continue;
                                        }
                                        else if (string.Compare(ASCIIEncoding.ASCII.GetString(RevData, 0, CMDLen), "ERR") == 0)
                                        {
                                            // ERR mid-transfer keeps the controller's numeric
                                            // code, which then skips extraction.
                                            rtn = Convert.ToInt32(ASCIIEncoding.ASCII.GetString(RevBuf, 0, DataSecLen));
                                            break;
                                        }
                                        else
                                        {
                                            // Any other reply name aborts reassembly.
                                            rtn = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                            break;
                                        }

                                    }
                                }
                                else
                                {
                                    // A short read here reports a connect error, whereas a short
                                    // first read reports a transfer error.
                                    rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                                    break;
                                }

                            }
                        }
                        //回應ACK
                        else if (string.Compare(ASCIIEncoding.ASCII.GetString(RevData, 0, CMDLen), "ACK") == 0)
                        {
                            // A bare ACK as the first reply leaves LastCnt at 0, so the extraction
                            // step returns API_RET_RETURN_NULL.
                            recvAllData = true;
                        }
                        //回應ERR
                        else if (string.Compare(ASCIIEncoding.ASCII.GetString(RevData, 0, CMDLen), "ERR") == 0)
                        {
                            // The controller's numeric error text from the data section becomes
                            // the return value.
                            rtn = Convert.ToInt32(ASCIIEncoding.ASCII.GetString(RevBuf, 0, DataSecLen));
                        }
                        else
                        {
                            rtn = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        // First read returned MinPacketSize bytes or fewer.
                        rtn = (int)APIReturnCode.API_RET_NETWORK_TRANSFER; //傳送資料逾時
                    }

                    //6.提取MDI資料
                    if (rtn == (int)APIReturnCode.API_RET_SUCCESS)
                    {
                        // Returning from inside the try still runs the finally, so the semaphore
                        // is released.
                        if (LastCnt == 0)
                            return (int)APIReturnCode.API_RET_RETURN_NULL; //-23未定義錯誤

                        //---------解壓縮資料---------***
                        clsCmd.DecompressData(DataSection, out DataBuf);
                        //----------------------------***

                        rtn = BitConverter.ToInt32(DataBuf, nIndex);
                        // The first decompressed int replaces rtn with the controller's own
                        // result, and the rest is decoded whatever that value is.
                        nIndex += sizeof(Int32);

                        // Line number sits right after the 4-byte result, at offset 4.
                        LineNo = BitConverter.ToUInt32(DataBuf, nIndex);
                        nIndex += sizeof(UInt32);

                        // Always 14 entries, read from offsets 8, 264, 520 and so on. Decompressed
                        // data shorter than 3592 bytes makes GetString throw, which lands in the
                        // catch.
                        strCode = new string[14];
                        for (int i = 0; i < 14; i++)
                        {
                            strCode[i] = Encoding.ASCII.GetString(DataBuf, nIndex, 256);
                            // Keeps the text up to the first NUL; a slot filled with 256 non-NUL
                            // bytes keeps all 256 characters.
                            strCode[i] = strCode[i].Split('\0')[0];
                            nIndex += 256;
                        }
                    }
                }
                else
                {
                    // Client missing or disconnected while the semaphore is held.
                    rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }


            }
            catch
            {
                // Any thrown exception, including from decompression, gives a connect error while
                // out values keep whatever was set last.
                rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                //7.釋放CNCTCPClient權限
                CMDSemaphore.Release();
            }

            // 0, an APIReturnCode error, the controller's parsed code, or the result field from
            // the decompressed data.
            return rtn;
        }

        /// <summary>
        /// Sends C_MDI_CLEAR with an empty data section and returns the int result in the echoed
        /// reply. Unlike the other commands, it first requires CheckPermOnWorking to succeed.
        /// </summary>
        public int CLEAR_MDI()
        {
            int rtn = (int)APIReturnCode.API_RET_SUCCESS;

            //1.檢查local IP和FANUC IP是否為空
            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            // Checked before the semaphore is taken; any non-success code is returned as-is, and
            // the request is not sent.
            rtn = this.CheckPermOnWorking();

            if (rtn != (int)APIReturnCode.API_RET_SUCCESS)
                return rtn;

            // Per-call helper for building and parsing packets.
            CommonClass clsCmd = new CommonClass();

            try
            {
                //3.取得存取CNCTCPClient權限
                CMDSemaphore.WaitOne();

                //4.檢查是否已連線
                if (this.m_TcpClient != null && this.m_TcpClient.Connected)
                {
                    // The command carries no parameters; the reply's data starts with a 4-byte
                    // result.
                    string strCMD = "C_MDI_CLEAR";
                    byte[] SendBuf = new byte[1024 * 4];
                    byte[] bytCMD = new byte[512];
                    byte[] DataSection = new byte[2048];
                    byte[] RevCMD = new byte[512];
                    byte[] RevBuf = new byte[2048];

                    ushort RcvCMDLen = 0;
                    ushort RcvDataSecLen = 0x00;

                    uint RetPackLen = 0;
                    uint SentPackLen = 0;

                    int SendLen;

                    NetworkStream TCP_NetStream = this.m_TcpClient.GetStream();
                    // A timed-out Read throws, and the catch maps it to
                    // API_RET_NETWORK_CONNECT_ERR.
                    TCP_NetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(bytCMD, 0, bytCMD.Length);
                    bytCMD = ASCIIEncoding.ASCII.GetBytes(strCMD);

                    // Zeroed but sent with length RcvDataSecLen, which is 0, so the request has no
                    // data.
                    Array.Clear(DataSection, 0, DataSection.Length);

                    SendLen = clsCmd.MakePacket(SendBuf, bytCMD, (ushort)bytCMD.Length
                        , DataSection, 0, 0, RcvDataSecLen);

                    TCP_NetStream.Write(SendBuf, 0, SendLen);
                    // Reads at most 4000 bytes into a 4096-byte buffer, so the buffer never
                    // overflows.
                    if (TCP_NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {
                        // After this call RcvDataSecLen holds the reply's data length, replacing
                        // the 0 used for sending.
                        clsCmd.ParsePacket(SendBuf, RevCMD, ref RcvCMDLen, RevBuf
                            , ref RetPackLen, ref SentPackLen, ref RcvDataSecLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);

                        // Echoed command means success path; the result is read straight from the
                        // raw packet rather than from RevBuf.
                        if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), strCMD) == 0)
                        {
                            // Data begins right after the fixed header and the command name. For
                            // C_MDI_CLEAR that is HEADER_SIZE + 11.
                            int offset = CommonClass.HEADER_SIZE + strCMD.Length;
                            // A matching reply with no data section returns -999, which is outside
                            // the APIReturnCode values used here. The finally still releases the
                            // semaphore.
                            if (RcvDataSecLen == 0)
                                return -999;
                            // The 4-byte result is read from raw packet bytes in BitConverter's
                            // machine byte order.
                            rtn = BitConverter.ToInt32(SendBuf, offset);
                            offset += sizeof(Int32);
                        }
                        else if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), "ERR") == 0)
                        {
                            // ERR reply text is parsed as a decimal code; non-numeric text throws
                            // into the catch.
                            rtn = Convert.ToInt32(ASCIIEncoding.ASCII.GetString(RevBuf, 0, RcvDataSecLen));
                        }
                        else
                        {
                            // Neither the command nor ERR was echoed.
                            rtn = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }

                    }
                    else
                    {
                        // Reply shorter than or equal to MinPacketSize.
                        rtn = (int)APIReturnCode.API_RET_NETWORK_TRANSFER; //傳送資料逾時
                    }
                }
                else
                {
                    // Client missing or disconnected once the semaphore is held.
                    rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Any exception, including a failed conversion of ERR text, becomes a connect
                // error.
                rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                //5.釋放CNCTCPClient權限
                CMDSemaphore.Release();
            }
            // Result from the controller, a local APIReturnCode, or -999 from the empty-data case.
            return rtn;
        }

        /// <summary>
        /// Asks with R_MDI_LOAD_STATUS whether an MDI load is in effect. The reply carries an int
        /// result followed by one boolean byte, and LoadStatus stays false on every path that does
        /// not reach the decode.
        /// </summary>
        public int READ_MDI_Load_Status(out bool LoadStatus)
        {
            // Set first so every early return leaves a defined value.
            LoadStatus = false;

            int rtn = (int)APIReturnCode.API_RET_SUCCESS;


            //1.檢查local IP和FANUC IP是否為空
            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            // Per-call helper for building and parsing packets.
            CommonClass clsCmd = new CommonClass();

            try
            {
                //3.取得存取CNCTCPClient權限
                CMDSemaphore.WaitOne();

                //4.檢查是否已連線
                if (this.m_TcpClient != null && this.m_TcpClient.Connected)
                {
                    // Request has no data; the status is only in the reply.
                    string strCMD = "R_MDI_LOAD_STATUS";
                    byte[] SendBuf = new byte[1024 * 4];
                    byte[] bytCMD = new byte[512];
                    byte[] DataSection = new byte[2048];
                    byte[] RevCMD = new byte[512];
                    byte[] RevBuf = new byte[2048];

                    ushort RcvCMDLen = 0;
                    ushort RcvDataSecLen = 0x00;

                    uint RetPackLen = 0;
                    uint SentPackLen = 0;

                    int SendLen;

                    NetworkStream TCP_NetStream = this.m_TcpClient.GetStream();
                    // Timeout makes a stalled Read throw into the catch.
                    TCP_NetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(bytCMD, 0, bytCMD.Length);
                    bytCMD = ASCIIEncoding.ASCII.GetBytes(strCMD);

                    // Sent with zero length, so the request has no data.
                    Array.Clear(DataSection, 0, DataSection.Length);

                    SendLen = clsCmd.MakePacket(SendBuf, bytCMD, (ushort)bytCMD.Length
                        , DataSection, 0, 0, RcvDataSecLen);

                    TCP_NetStream.Write(SendBuf, 0, SendLen);
                    // Requires more than MinPacketSize bytes in one Read.
                    if (TCP_NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {
                        // RcvDataSecLen is overwritten with the reply's data length here.
                        clsCmd.ParsePacket(SendBuf, RevCMD, ref RcvCMDLen, RevBuf
                            , ref RetPackLen, ref SentPackLen, ref RcvDataSecLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);

                        // Only an echoed command carries the status fields.
                        if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), strCMD) == 0)
                        {
                            // Data starts after header and command name: HEADER_SIZE + 17 for
                            // R_MDI_LOAD_STATUS.
                            int offset = CommonClass.HEADER_SIZE + strCMD.Length;
                            // An echoed reply with no data returns -999 before LoadStatus is
                            // touched; the finally still releases the semaphore.
                            if (RcvDataSecLen == 0)
                                return -999;
                            // Controller result code, read from the raw packet bytes.
                            rtn = BitConverter.ToInt32(SendBuf, offset);
                            offset += sizeof(Int32);
                            // The status byte is decoded even when the result code is non-zero;
                            // any non-zero byte reads as true.
                            LoadStatus = BitConverter.ToBoolean(SendBuf, offset);
                        }
                        else if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), "ERR") == 0)
                        {
                            // ERR text becomes the numeric return code; LoadStatus stays false.
                            rtn = Convert.ToInt32(ASCIIEncoding.ASCII.GetString(RevBuf, 0, RcvDataSecLen));
                        }
                        else
                        {
                            // Unknown reply name; LoadStatus stays false.
                            rtn = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        // Short or empty reply.
                        rtn = (int)APIReturnCode.API_RET_NETWORK_TRANSFER; //傳送資料逾時
                    }
                }
                else
                {
                    // No usable client while the semaphore is held.
                    rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Exceptions map to a connect error with LoadStatus possibly already set.
                rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                //5.釋放CNCTCPClient權限
                CMDSemaphore.Release();
            }
            // Caller should check this before trusting LoadStatus.
            return rtn;
        }

        /// <summary>
        /// Reads which file MDI is using via R_MDI_CURRENT_FILE. The reply holds an int result, an
        /// int layer index and a 256-byte file name. Defaults of -1 and an empty string remain
        /// whenever the decode is not reached.
        /// </summary>
        public int READ_MDI_Current_File(out int LayerIndex, out string FileName)
        {
            // Sentinel values let callers tell a failed call from a real index 0 or name.
            LayerIndex = -1;
            FileName = string.Empty;

            int rtn = (int)APIReturnCode.API_RET_SUCCESS;

            //1.檢查local IP和FANUC IP是否為空
            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            // Per-call helper for building and parsing packets.
            CommonClass clsCmd = new CommonClass();

            try
            {
                //3.取得存取CNCTCPClient權限
                CMDSemaphore.WaitOne();

                //4.檢查是否已連線
                if (this.m_TcpClient != null && this.m_TcpClient.Connected)
                {
                    // Request carries no parameters.
                    string strCMD = "R_MDI_CURRENT_FILE";
                    byte[] SendBuf = new byte[1024 * 4];
                    byte[] bytCMD = new byte[512];
                    byte[] DataSection = new byte[2048];
                    byte[] RevCMD = new byte[512];
                    byte[] RevBuf = new byte[2048];

                    ushort RcvCMDLen = 0;
                    ushort RcvDataSecLen = 0x00;

                    uint RetPackLen = 0;
                    uint SentPackLen = 0;

                    int SendLen;

                    NetworkStream TCP_NetStream = this.m_TcpClient.GetStream();
                    // Timeout makes a stalled Read throw into the catch.
                    TCP_NetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(bytCMD, 0, bytCMD.Length);
                    bytCMD = ASCIIEncoding.ASCII.GetBytes(strCMD);

                    // Zeroed and sent with length 0.
                    Array.Clear(DataSection, 0, DataSection.Length);

                    SendLen = clsCmd.MakePacket(SendBuf, bytCMD, (ushort)bytCMD.Length
                        , DataSection, 0, 0, RcvDataSecLen);

                    TCP_NetStream.Write(SendBuf, 0, SendLen);
                    // One Read must exceed MinPacketSize.
                    if (TCP_NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {
                        // Reply data length replaces the 0 used for sending.
                        clsCmd.ParsePacket(SendBuf, RevCMD, ref RcvCMDLen, RevBuf
                            , ref RetPackLen, ref SentPackLen, ref RcvDataSecLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);

                        // Only the echoed command carries the file fields.
                        if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), strCMD) == 0)
                        {
                            // Fields start at HEADER_SIZE + 18, after the header and the
                            // 18-character command name.
                            int offset = CommonClass.HEADER_SIZE + strCMD.Length;
                            // Returns -999 with the defaults still in place; the finally still
                            // releases the semaphore.
                            if (RcvDataSecLen == 0)
                                return -999;
                            // Result code from the raw packet bytes.
                            rtn = BitConverter.ToInt32(SendBuf, offset);
                            offset += sizeof(Int32);
                            // Layer index follows the result, 4 bytes further on.
                            LayerIndex = BitConverter.ToInt32(SendBuf, offset);
                            offset += sizeof(Int32);
                            // The name is decoded with the instance's mFileSystemEncoding rather
                            // than ASCII and cut at the first NUL. A name filling all 256 bytes is
                            // kept whole.
                            FileName = mFileSystemEncoding.GetString(SendBuf, offset, 256).Split('\0')[0];
                        }
                        else if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), "ERR") == 0)
                        {
                            // ERR text becomes the numeric return code; outputs keep their
                            // defaults.
                            rtn = Convert.ToInt32(ASCIIEncoding.ASCII.GetString(RevBuf, 0, RcvDataSecLen));
                        }
                        else
                        {
                            // Unknown reply name; outputs keep their defaults.
                            rtn = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        // Short or empty reply.
                        rtn = (int)APIReturnCode.API_RET_NETWORK_TRANSFER; //傳送資料逾時
                    }
                }
                else
                {
                    // No usable client while the semaphore is held.
                    rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Exceptions map to a connect error.
                rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                //5.釋放CNCTCPClient權限
                CMDSemaphore.Release();
            }
            // Outputs are meaningful only when this is success.
            return rtn;
        }

        #region CNC ServoGainPara
        /// <summary>
        /// Sends a 2-byte Mode with R_GAIN_PAR and, when the controller reports success, reads one
        /// int per name in ServoGainPara. Para stays null on any other outcome.
        /// </summary>
        public int READ_Gain_Para(Int16 Mode, out int[] Para)
        {
            int rtn = (int)APIReturnCode.API_RET_SUCCESS;
            // Null signals to the caller that no values were decoded.
            Para = null;

            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            // Per-call helper for building and parsing packets.
            CommonClass clsCmd = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (this.m_TcpClient != null && this.m_TcpClient.Connected)
                {
                    // R_GAIN_PAR is 10 characters, so reply data starts at HEADER_SIZE + 10.
                    string strCMD = "R_GAIN_PAR";
                    byte[] SendBuf = new byte[1024 * 4];
                    byte[] bytCMD = new byte[512];
                    byte[] DataSection = new byte[2048];
                    byte[] RevCMD = new byte[512];
                    byte[] RevBuf = new byte[2048];

                    ushort RcvCMDLen = 0;
                    ushort RcvDataSecLen = 0x00;

                    uint RetPackLen = 0;
                    uint SentPackLen = 0;

                    int SendLen;

                    NetworkStream TCP_NetStream = this.m_TcpClient.GetStream();
                    // Timeout makes a stalled Read throw into the catch.
                    TCP_NetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(bytCMD, 0, bytCMD.Length);
                    bytCMD = ASCIIEncoding.ASCII.GetBytes(strCMD);

                    // Cleared so only the Mode bytes are meaningful in the data section.
                    Array.Clear(DataSection, 0, DataSection.Length);

                    // Mode is written at offset 0 as Int16 in BitConverter's machine byte order.
                    Array.Copy(BitConverter.GetBytes(Mode), 0, DataSection, RcvDataSecLen, sizeof(Int16));
                    // Data section length is 2 for the request; ParsePacket later overwrites this
                    // variable with the reply's length.
                    RcvDataSecLen += sizeof(Int16);

                    SendLen = clsCmd.MakePacket(SendBuf, bytCMD, (ushort)bytCMD.Length
                        , DataSection, 0, 0, RcvDataSecLen);

                    TCP_NetStream.Write(SendBuf, 0, SendLen);
                    // One Read must exceed MinPacketSize.
                    if (TCP_NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {
                        // After this, RcvDataSecLen is the reply's data length.
                        clsCmd.ParsePacket(SendBuf, RevCMD, ref RcvCMDLen, RevBuf
                            , ref RetPackLen, ref SentPackLen, ref RcvDataSecLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);

                        // Only the echoed command carries the parameter values.
                        if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), strCMD) == 0)
                        {
                            int offset = CommonClass.HEADER_SIZE + strCMD.Length;
                            // Echoed reply without data returns -999 and Para stays null; the
                            // finally still runs.
                            if (RcvDataSecLen == 0)
                                return -999;
                            // Controller result; the values are read only if it is success.
                            rtn = BitConverter.ToInt32(SendBuf, offset);
                            offset += sizeof(Int32);

                            if (rtn == (int)APIReturnCode.API_RET_SUCCESS)
                            {
                                // Array length follows the count of names in ServoGainPara, so
                                // adding a name to that enum changes how many ints are read.
                                Para = new int[Enum.GetNames(typeof(ServoGainPara)).Length];

                                for (int i = 0; i < Para.Length; i++)
                                {
                                    // Ints follow the result in enum order, each 4 bytes in
                                    // machine byte order.
                                    Para[i] = BitConverter.ToInt32(SendBuf, offset);
                                    offset += sizeof(Int32);
                                }
                            }
                        }
                        else if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), "ERR") == 0)
                        {
                            // ERR text becomes the numeric return code; Para stays null.
                            rtn = Convert.ToInt32(ASCIIEncoding.ASCII.GetString(RevBuf, 0, RcvDataSecLen));
                        }
                        else
                        {
                            // Unknown reply name; Para stays null.
                            rtn = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }

                    }
                    else
                    {
                        // Short or empty reply.
                        rtn = (int)APIReturnCode.API_RET_NETWORK_TRANSFER; //傳送資料逾時
                    }
                }
                else
                {
                    // No usable client while the semaphore is held.
                    rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Exceptions map to a connect error.
                rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            // Para is non-null only when this is success.
            return rtn;
        }

        /// <summary>
        /// Sends W_GAIN_PAR with a 2-byte Mode followed by the Para values as 4-byte ints, and
        /// returns the result from the echoed reply. Here Mode is UInt16, while READ_Gain_Para
        /// sends Int16.
        /// </summary>
        public int WRITE_Gain_Para(UInt16 Mode, int[] Para)
        {
            int rtn = (int)APIReturnCode.API_RET_SUCCESS;

            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            // Per-call helper for building and parsing packets.
            CommonClass clsCmd = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (this.m_TcpClient != null && this.m_TcpClient.Connected)
                {
                    // Command name of 10 characters; the reply's result starts at HEADER_SIZE +
                    // 10.
                    string strCMD = "W_GAIN_PAR";
                    byte[] SendBuf = new byte[1024 * 4];
                    byte[] bytCMD = new byte[512];
                    byte[] DataSection = new byte[2048];
                    byte[] RevCMD = new byte[512];
                    byte[] RevBuf = new byte[2048];

                    ushort RcvCMDLen = 0;
                    ushort RcvDataSecLen = 0x00;

                    uint RetPackLen = 0;
                    uint SentPackLen = 0;

                    int SendLen;

                    NetworkStream TCP_NetStream = this.m_TcpClient.GetStream();
                    // Timeout makes a stalled Read throw into the catch.
                    TCP_NetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(bytCMD, 0, bytCMD.Length);
                    bytCMD = ASCIIEncoding.ASCII.GetBytes(strCMD);

                    Array.Clear(DataSection, 0, DataSection.Length);

                    // Mode occupies data bytes 0–1.
                    Array.Copy(BitConverter.GetBytes(Mode), 0, DataSection, RcvDataSecLen, sizeof(UInt16));
                    RcvDataSecLen += sizeof(UInt16);

                    //┌以上傳送伺服放大參數種類
                    //│以下傳送對應伺服放大參數欲寫入的值
                    Buffer.BlockCopy(Para, 0, DataSection, RcvDataSecLen, sizeof(int) * Para.Length);
                    // Data length becomes 2 + 4 × Para.Length; for example 10 values give 42
                    // bytes. A null Para throws inside the try, and more than 511 values overflow
                    // the 2048-byte DataSection in BlockCopy; both paths end in the catch.
                    RcvDataSecLen += (ushort)(sizeof(int) * Para.Length);

                    SendLen = clsCmd.MakePacket(SendBuf, bytCMD, (ushort)bytCMD.Length
                        , DataSection, 0, 0, RcvDataSecLen);

                    TCP_NetStream.Write(SendBuf, 0, SendLen);
                    // One Read must exceed MinPacketSize.
                    if (TCP_NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {
                        // RcvDataSecLen now holds the reply's data length, not the request's.
                        clsCmd.ParsePacket(SendBuf, RevCMD, ref RcvCMDLen, RevBuf
                            , ref RetPackLen, ref SentPackLen, ref RcvDataSecLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);

                        // Only the echoed command carries the write result.
                        if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), strCMD) == 0)
                        {
                            int offset = CommonClass.HEADER_SIZE + strCMD.Length;
                            // Echoed reply without data returns -999; the finally still releases
                            // the semaphore.
                            if (RcvDataSecLen == 0)
                                return -999;
                            // Controller's result for the write, from the raw packet bytes.
                            rtn = BitConverter.ToInt32(SendBuf, offset);
                            offset += sizeof(Int32);
                        }
                        else if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), "ERR") == 0)
                        {
                            // ERR text becomes the numeric return code.
                            rtn = Convert.ToInt32(ASCIIEncoding.ASCII.GetString(RevBuf, 0, RcvDataSecLen));
                        }
                        else
                        {
                            // Unknown reply name.
                            rtn = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        // Short or empty reply.
                        rtn = (int)APIReturnCode.API_RET_NETWORK_TRANSFER; //傳送資料逾時
                    }
                }
                else
                {
                    // No usable client while the semaphore is held.
                    rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Exceptions, including data-section overflow, map to a connect error.
                rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            // The controller's result, or a local error code.
            return rtn;
        }

        /// <summary>
        /// Sends the caller's Para values with R_COMGAIN_PAR and, on success, overwrites the same
        /// array in place with the ints from the reply. On failure Para keeps its input values.
        /// </summary>
        public int READ_ComputeGain_Para(ref int[] Para)
        {
            int rtn = (int)APIReturnCode.API_RET_SUCCESS;

            //1.判斷輸出入陣列大小
            if (Para.Length != Enum.GetNames(typeof(ServoGainPara)).Length)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            //2.檢查local IP和FANUC IP是否為空
            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            // Per-call helper for building and parsing packets.
            CommonClass clsCmd = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (this.m_TcpClient != null && this.m_TcpClient.Connected)
                {
                    // R_COMGAIN_PAR is 13 characters, so reply data begins at HEADER_SIZE + 13.
                    string strCMD = "R_COMGAIN_PAR";
                    byte[] SendBuf = new byte[1024 * 4];
                    byte[] bytCMD = new byte[512];
                    byte[] DataSection = new byte[2048];
                    byte[] RevCMD = new byte[512];
                    byte[] RevBuf = new byte[2048];

                    ushort RcvCMDLen = 0;
                    ushort RcvDataSecLen = 0x00;

                    uint RetPackLen = 0;
                    uint SentPackLen = 0;

                    int SendLen;

                    NetworkStream TCP_NetStream = this.m_TcpClient.GetStream();
                    // Timeout makes a stalled Read throw into the catch.
                    TCP_NetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(bytCMD, 0, bytCMD.Length);
                    bytCMD = ASCIIEncoding.ASCII.GetBytes(strCMD);

                    // Cleared so bytes beyond the sent ints are zero.
                    Array.Clear(DataSection, 0, DataSection.Length);

                    // The whole array is sent as the request data, 4 bytes per value in machine
                    // byte order.
                    Buffer.BlockCopy(Para, 0, DataSection, RcvDataSecLen, sizeof(int) * Para.Length);
                    // Data length is 4 × the enum name count.
                    RcvDataSecLen += (ushort)(sizeof(int) * Para.Length);

                    SendLen = clsCmd.MakePacket(SendBuf, bytCMD, (ushort)bytCMD.Length
                        , DataSection, 0, 0, RcvDataSecLen);

                    TCP_NetStream.Write(SendBuf, 0, SendLen);
                    // One Read must exceed MinPacketSize.
                    if (TCP_NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {
                        // RcvDataSecLen now holds the reply's data length.
                        clsCmd.ParsePacket(SendBuf, RevCMD, ref RcvCMDLen, RevBuf
                            , ref RetPackLen, ref SentPackLen, ref RcvDataSecLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);

                        // Only the echoed command carries computed values.
                        if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), strCMD) == 0)
                        {
                            int offset = CommonClass.HEADER_SIZE + strCMD.Length;
                            // Echoed reply without data returns -999 with Para unchanged.
                            if (RcvDataSecLen == 0)
                                return -999;
                            // Controller result; values are copied back only on success.
                            rtn = BitConverter.ToInt32(SendBuf, offset);
                            offset += sizeof(Int32);

                            if (rtn == (int)APIReturnCode.API_RET_SUCCESS)
                            {

                                // Reads exactly as many ints as were sent, into the same
                                // positions.
                                for (int i = 0; i < Para.Length; i++)
                                {
                                    Para[i] = BitConverter.ToInt32(SendBuf, offset);
                                    offset += sizeof(Int32);
                                }
                            }
                        }
                        else if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), "ERR") == 0)
                        {
                            // ERR text becomes the numeric return code; Para keeps the input
                            // values.
                            rtn = Convert.ToInt32(ASCIIEncoding.ASCII.GetString(RevBuf, 0, RcvDataSecLen));
                        }
                        else
                        {
                            // Unknown reply name; Para unchanged.
                            rtn = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }

                    }
                    else
                    {
                        // Short or empty reply.
                        rtn = (int)APIReturnCode.API_RET_NETWORK_TRANSFER; //傳送資料逾時
                    }
                }
                else
                {
                    // No usable client while the semaphore is held.
                    rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Exceptions map to a connect error.
                rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            // Para holds computed values only when this is success.
            return rtn;
        }

        /// <summary>
        /// Sends only the 2-byte Index with W_GAIN_POSITION. On success Position is overwritten
        /// with the 8-byte double that follows the result in the reply; the incoming Position value
        /// is not sent.
        /// </summary>
        public int WRITE_Gain_Position(Int16 Index, ref double Position)
        {
            int rtn = (int)APIReturnCode.API_RET_SUCCESS;

            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            // Per-call helper for building and parsing packets.
            CommonClass clsCmd = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (this.m_TcpClient != null && this.m_TcpClient.Connected)
                {
                    // Command name of 15 characters, so reply data begins at HEADER_SIZE + 15.
                    string strCMD = "W_GAIN_POSITION";
                    byte[] SendBuf = new byte[1024 * 4];
                    byte[] bytCMD = new byte[512];
                    byte[] DataSection = new byte[2048];
                    byte[] RevCMD = new byte[512];
                    byte[] RevBuf = new byte[2048];

                    ushort RcvCMDLen = 0;
                    ushort RcvDataSecLen = 0x00;

                    uint RetPackLen = 0;
                    uint SentPackLen = 0;

                    int SendLen;

                    NetworkStream TCP_NetStream = this.m_TcpClient.GetStream();
                    // Timeout makes a stalled Read throw into the catch.
                    TCP_NetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(bytCMD, 0, bytCMD.Length);
                    bytCMD = ASCIIEncoding.ASCII.GetBytes(strCMD);

                    Array.Clear(DataSection, 0, DataSection.Length);

                    // Index occupies data bytes 0–1 as Int16.
                    Array.Copy(BitConverter.GetBytes(Index), 0, DataSection, RcvDataSecLen, sizeof(Int16));
                    // Request data length is 2.
                    RcvDataSecLen += sizeof(Int16);

                    SendLen = clsCmd.MakePacket(SendBuf, bytCMD, (ushort)bytCMD.Length
                        , DataSection, 0, 0, RcvDataSecLen);

                    TCP_NetStream.Write(SendBuf, 0, SendLen);
                    // One Read must exceed MinPacketSize.
                    if (TCP_NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {
                        // RcvDataSecLen now holds the reply's data length.
                        clsCmd.ParsePacket(SendBuf, RevCMD, ref RcvCMDLen, RevBuf
                            , ref RetPackLen, ref SentPackLen, ref RcvDataSecLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);

                        // Only the echoed command carries the position.
                        if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), strCMD) == 0)
                        {
                            int offset = CommonClass.HEADER_SIZE + strCMD.Length;
                            // Echoed reply without data returns -999 with Position unchanged.
                            if (RcvDataSecLen == 0)
                                return -999;
                            // Controller result; Position is updated only on success.
                            rtn = BitConverter.ToInt32(SendBuf, offset);
                            offset += sizeof(Int32);
                            if (rtn == (int)APIReturnCode.API_RET_SUCCESS)
                            {
                                // The double sits right after the 4-byte result.
                                Position = BitConverter.ToDouble(SendBuf, offset);
                                // Moves past 8 bytes, the same size as the double just read.
                                offset += sizeof(Int64);
                            }
                        }
                        else if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), "ERR") == 0)
                        {
                            // ERR text becomes the numeric return code; Position unchanged.
                            rtn = Convert.ToInt32(ASCIIEncoding.ASCII.GetString(RevBuf, 0, RcvDataSecLen));
                        }
                        else
                        {
                            // Unknown reply name; Position unchanged.
                            rtn = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }

                    }
                    else
                    {
                        // Short or empty reply.
                        rtn = (int)APIReturnCode.API_RET_NETWORK_TRANSFER; //傳送資料逾時
                    }
                }
                else
                {
                    // No usable client while the semaphore is held.
                    rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Exceptions map to a connect error.
                rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            // Position reflects the controller only when this is success.
            return rtn;
        }

        /// <summary>
        /// Sends W_GAIN_JOG with two one-byte flags, Direction then ActiveType, and returns the
        /// result from the echoed reply.
        /// </summary>
        public int WRITE_Gain_JOG(bool Direction, bool ActiveType)
        {
            int rtn = (int)APIReturnCode.API_RET_SUCCESS;

            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            // Per-call helper for building and parsing packets.
            CommonClass clsCmd = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (this.m_TcpClient != null && this.m_TcpClient.Connected)
                {
                    // Command name of 10 characters, so the reply's result starts at HEADER_SIZE +
                    // 10.
                    string strCMD = "W_GAIN_JOG";
                    byte[] SendBuf = new byte[1024 * 4];
                    byte[] bytCMD = new byte[512];
                    byte[] DataSection = new byte[2048];
                    byte[] RevCMD = new byte[512];
                    byte[] RevBuf = new byte[2048];

                    ushort RcvCMDLen = 0;
                    ushort RcvDataSecLen = 0x00;

                    uint RetPackLen = 0;
                    uint SentPackLen = 0;

                    int SendLen;

                    NetworkStream TCP_NetStream = this.m_TcpClient.GetStream();
                    // Timeout makes a stalled Read throw into the catch.
                    TCP_NetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(bytCMD, 0, bytCMD.Length);
                    bytCMD = ASCIIEncoding.ASCII.GetBytes(strCMD);

                    Array.Clear(DataSection, 0, DataSection.Length);

                    // BitConverter.GetBytes(bool) gives one byte, 1 or 0, so Direction is data
                    // byte 0.
                    Array.Copy(BitConverter.GetBytes(Direction), 0, DataSection, RcvDataSecLen, sizeof(bool));
                    RcvDataSecLen += sizeof(bool);

                    // ActiveType follows at byte 1, making a 2-byte data section.
                    Array.Copy(BitConverter.GetBytes(ActiveType), 0, DataSection, RcvDataSecLen, sizeof(bool));
                    RcvDataSecLen += sizeof(bool);

                    SendLen = clsCmd.MakePacket(SendBuf, bytCMD, (ushort)bytCMD.Length
                        , DataSection, 0, 0, RcvDataSecLen);

                    TCP_NetStream.Write(SendBuf, 0, SendLen);
                    // One Read must exceed MinPacketSize.
                    if (TCP_NetStream.Read(SendBuf, 0, 4000) > MinPacketSize)
                    {
                        // RcvDataSecLen now holds the reply's data length.
                        clsCmd.ParsePacket(SendBuf, RevCMD, ref RcvCMDLen, RevBuf
                            , ref RetPackLen, ref SentPackLen, ref RcvDataSecLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);

                        // Only the echoed command carries the jog result.
                        if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), strCMD) == 0)
                        {
                            int offset = CommonClass.HEADER_SIZE + strCMD.Length;
                            // Echoed reply without data returns -999; the finally still releases
                            // the semaphore.
                            if (RcvDataSecLen == 0)
                                return -999;
                            // Controller's result from the raw packet bytes.
                            rtn = BitConverter.ToInt32(SendBuf, offset);
                            offset += sizeof(Int32);
                        }
                        else if (string.Compare(ASCIIEncoding.ASCII.GetString(RevCMD, 0, RcvCMDLen), "ERR") == 0)
                        {
                            // ERR text becomes the numeric return code.
                            rtn = Convert.ToInt32(ASCIIEncoding.ASCII.GetString(RevBuf, 0, RcvDataSecLen));
                        }
                        else
                        {
                            // Unknown reply name.
                            rtn = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }

                    }
                    else
                    {
                        // Short or empty reply.
                        rtn = (int)APIReturnCode.API_RET_NETWORK_TRANSFER; //傳送資料逾時
                    }
                }
                else
                {
                    // No usable client while the semaphore is held.
                    rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Exceptions map to a connect error.
                rtn = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            // The controller's result, or a local error code.
            return rtn;
        }
        #endregion
        #endregion
    }
}
