/*
 * Sends part-count writes and alarm queries to a remote controller over the shared m_TcpClient
 * connection. Each public method first requires LocalIP and RemoteIP. It takes CMDSemaphore,
 * frames an ASCII command with CommonClass.MakePacket, writes it, and reads the reply into the
 * same 4000-byte buffer. ParsePacket then decodes the reply and also refreshes the shared mAlarm,
 * mResetAct and m_bRunning fields. The reply's command name picks the outcome: an echo of the sent
 * command is decoded, ERR yields the controller's number, and anything else gives -38. Long alarm
 * lists arrive in several frames, which are acknowledged with CmdACK and joined into 104-byte
 * records.
 */
using System;
using System.Net;//소켓 사용  
using System.Net.Sockets;//소켓 사용  
using System.Threading;
using System.Text;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        //==============================================================================
        public int WRITE_part_count(ushort target_part_count, ushort finish_part_count)
        {
            // Result code: 0 on success, 1 when the controller accepted the write while running,
            // -1 for missing endpoints, no connection or any exception, -9 for a reply no longer
            // than MinPacketSize, -38 for an unexpected reply command, or the number the
            // controller sent back with ERR.
            int retVal = 0;
            // A null endpoint fails with -1 before the semaphore is taken and before anything is
            // sent.
            if (LocalIP == null || RemoteIP == null) return -1;
            // A nonzero result from CheckPermOnWorking is handed straight back, so the write is
            // not sent unless it returns 0.
            retVal = CheckPermOnWorking();
            if (retVal != 0) return retVal;
            //
            CommonClass MyTcpudpClass = new CommonClass();

            // The finally below releases CMDSemaphore on every way out of this try: a decoded
            // reply, a rejected one, or a caught exception.
            try
            {
                // Only one of the commands sharing CMDSemaphore can run at a time, so their
                // request and reply frames cannot interleave on the single stream.
                CMDSemaphore.WaitOne();
                // Connected reports the state as of the last socket operation. A dropped peer can
                // still pass this check and then fail in Write or Read, and the catch turns that
                // failure into -1.
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    // The reply must echo this exact name to count as an answer to this command.
                    string cmdString = "W_PARTCOUNT";
                    //
                    byte[] txBuff = new byte[4000]; //전송 버퍼
                    byte[] txCMD = new byte[512]; //전송 CMD 버퍼                    
                    // ParsePacket writes the reply payload here; its first four bytes are the
                    // controller's status.
                    byte[] txData = new byte[2048];

                    // ParsePacket fills this with the reply's command name, and rCMDLen gives that
                    // name's length.
                    byte[] rxCMD = new byte[512]; //수신 CMD 버퍼                    
                    // Despite its name, this buffer carries the outgoing payload in this method:
                    // the two counts are packed into it before MakePacket.
                    byte[] rxData = new byte[2048];
                    //
                    ushort rCMDLen = 0;
                    // This is the outgoing payload length while packing. ParsePacket later
                    // overwrites it with the reply payload length, which the ERR branch uses.
                    ushort rPartDataLen = 0;
                    // Both totals are filled by ParsePacket but are not consulted in this
                    // single-frame exchange.
                    uint rPacketDataLen = 0;
                    uint rTotalRemaining = 0;
                    // Frame length returned by MakePacket; only that many bytes of txBuff are
                    // written.
                    int BuffLen = 0;
                    //+ Send                //==========================================================                    
                    NetworkStream myStream = m_TcpClient.GetStream();
                    // Once mTimeout milliseconds pass with no data, Read throws an IOException,
                    // which the catch reports as -1.
                    myStream.ReadTimeout = mTimeout;
                    //
                    Array.Clear(txCMD, 0, txCMD.Length);
                    // GetBytes returns a new array sized to the command, so txCMD.Length equals
                    // the command length passed to MakePacket.
                    txCMD = System.Text.Encoding.ASCII.GetBytes(cmdString);
                    //
                    Array.Clear(rxData, 0, rxData.Length);
                    #region [ WRITE ]
                    // Payload layout: target count in bytes 0-1 and finish count in bytes 2-3,
                    // each in BitConverter's machine byte order. For example, target 100 and
                    // finish 40 on a little-endian machine give 64 00 28 00, so rPartDataLen ends
                    // at 4.
                    Array.Copy(BitConverter.GetBytes(target_part_count), 0, rxData, rPartDataLen, 2);
                    rPartDataLen += 2;
                    //
                    Array.Copy(BitConverter.GetBytes(finish_part_count), 0, rxData, rPartDataLen, 2);
                    rPartDataLen += 2;
                    #endregion
                    //
                    BuffLen = MyTcpudpClass.MakePacket(txBuff,
                                                       txCMD, (ushort)txCMD.Length,
                                                       rxData, 0, 0, rPartDataLen);
                    // Sends the built frame, then expects exactly one reply frame, which is read
                    // back into the same txBuff.
                    myStream.Write(txBuff, 0, BuffLen);
                    //+ Receive
                    if (myStream.Read(txBuff, 0, 4000) > MinPacketSize)
                    {
                        // ParsePacket splits the frame into command name and payload, and it
                        // updates mAlarm, mResetAct and m_bRunning on every reply it parses.
                        MyTcpudpClass.ParsePacket(txBuff, rxCMD, ref rCMDLen, txData, ref rPacketDataLen, ref rTotalRemaining, ref rPartDataLen,
                            out mAlarm, out mResetAct, out m_bRunning);
                        //
                        if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), cmdString) == 0)       // comare command
                        {
                            // The status is the first four payload bytes as an Int32. A zero
                            // status becomes 1 when the parsed running flag is set; nonzero
                            // statuses pass through unchanged.
                            retVal = BitConverter.ToInt32(txData, 0);
                            if ((retVal == 0) && (m_bRunning)) retVal = 1;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ERR") == 0)     // comare command
                        {
                            // An ERR reply carries a decimal number as ASCII text; for example, a
                            // 2-byte payload "-5" gives -5. Text that is not a number makes
                            // Convert throw, and the catch returns -1.
                            retVal = Convert.ToInt32(Encoding.ASCII.GetString(txData, 0, rPartDataLen));
                        }
                        else retVal = -38;
                    }
                    else retVal = -9;
                    //
                }
                else retVal = -1;
            }
            catch { retVal = -1; }
            finally { CMDSemaphore.Release(); }

            return retVal;
        }
        //==============================================================================
        public int CLEAR_part_count()
        {
            // Same result codes as WRITE_part_count, plus -999 when the matching reply carries an
            // empty payload.
            int retVal = 0;
            if (LocalIP == null || RemoteIP == null) return -1;
            // As with the write, the clear is not sent unless CheckPermOnWorking returns 0.
            retVal = CheckPermOnWorking();
            if (retVal != 0) return retVal;
            //
            CommonClass MyTcpudpClass = new CommonClass();

            try
            {
                // Waits for any other command using CMDSemaphore to finish before touching the
                // stream.
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    // Sent with an empty payload; the command name alone says what to do.
                    string cmdString = "C_PARTCOUNT";
                    //
                    byte[] txBuff = new byte[4000]; //전송 버퍼
                    byte[] txCMD = new byte[512]; //전송 CMD 버퍼                    
                    byte[] txData = new byte[2048];

                    byte[] rxCMD = new byte[512]; //수신 CMD 버퍼                    
                    byte[] rxData = new byte[2048];
                    //
                    ushort rCMDLen = 0;
                    // A zero length makes MakePacket build a frame with no payload. ParsePacket
                    // then replaces this value with the reply's payload length.
                    ushort rPartDataLen = 0;
                    uint rPacketDataLen = 0;
                    uint rTotalRemaining = 0;
                    int BuffLen = 0;
                    //+ Send                //==========================================================                    
                    NetworkStream myStream = m_TcpClient.GetStream();
                    // A timeout here surfaces as an exception and therefore as -1.
                    myStream.ReadTimeout = mTimeout;
                    //
                    Array.Clear(txCMD, 0, txCMD.Length);
                    txCMD = System.Text.Encoding.ASCII.GetBytes(cmdString);
                    //
                    Array.Clear(rxData, 0, rxData.Length);
                    // rPartDataLen is still 0 at this point, so the frame holds only the command
                    // name.
                    BuffLen = MyTcpudpClass.MakePacket(txBuff,
                                                       txCMD, (ushort)txCMD.Length,
                                                       rxData, 0, 0, rPartDataLen);
                    myStream.Write(txBuff, 0, BuffLen);
                    //+ Receive
                    if (myStream.Read(txBuff, 0, 4000) > MinPacketSize)
                    {
                        // The reply payload goes to txData, and rPartDataLen becomes its length.
                        MyTcpudpClass.ParsePacket(txBuff, rxCMD, ref rCMDLen, txData, ref rPacketDataLen, ref rTotalRemaining, ref rPartDataLen,
                            out mAlarm, out mResetAct, out m_bRunning);
                        //
                        if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), cmdString) == 0)       // comare command
                        {
                            int rBuffLength = CommonClass.HEADER_SIZE + txCMD.Length;
                            //
                            if (rPartDataLen == 0) return -999;
                            // Only a nonzero payload length reaches this line. The return -999
                            // above exits from inside the try, and the finally still releases the
                            // semaphore. As in the write, a zero status with the running flag set
                            // becomes 1.
                            retVal = BitConverter.ToInt32(txData, 0);
                            if ((retVal == 0) && (m_bRunning)) retVal = 1;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ERR") == 0)     // comare command
                        {
                            // Same ERR handling as the write: ASCII decimal text from txData, and
                            // -1 if it does not parse.
                            retVal = Convert.ToInt32(Encoding.ASCII.GetString(txData, 0, rPartDataLen));
                        }
                        else retVal = -38;
                    }
                    else retVal = -9;
                    //
                }
                else retVal = -1;
            }
            catch { retVal = -1; }
            finally { CMDSemaphore.Release(); }

            return retVal;
        }
        //==============================================================================
        public int READ_current_alarm_count(out uint AlarmCount)
        {
            // On a decoded matching reply, returns the controller's status together with the
            // count. Otherwise returns -1, -9, -38, -999 or an ERR code, and AlarmCount stays 0.
            int retVal = 0;
            // The out value is set before the early return so that every exit has it assigned.
            AlarmCount = 0;
            // Unlike the write commands, this read does not call CheckPermOnWorking.
            if (LocalIP == null || RemoteIP == null) return -1;
            //
            CommonClass MyTcpudpClass = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    // The command is 16 ASCII characters, so txCMD.Length below is 16.
                    string cmdString = "R_ALARMCUR_COUNT";
                    //
                    byte[] txBuff = new byte[4000]; //전송 버퍼
                    byte[] txCMD = new byte[512]; //전송 CMD 버퍼                    
                    byte[] txData = new byte[2048];

                    byte[] rxCMD = new byte[512]; //수신 CMD 버퍼                    
                    byte[] rxData = new byte[2048];
                    //
                    ushort rCMDLen = 0;
                    ushort rPartDataLen = 0;
                    uint rPacketDataLen = 0;
                    uint rTotalRemaining = 0;
                    int BuffLen = 0;
                    //+ Send                //==========================================================                    
                    NetworkStream myStream = m_TcpClient.GetStream();
                    myStream.ReadTimeout = mTimeout;
                    //
                    Array.Clear(txCMD, 0, txCMD.Length);
                    txCMD = System.Text.Encoding.ASCII.GetBytes(cmdString);
                    //
                    Array.Clear(rxData, 0, rxData.Length);
                    // Empty payload: the query is the command name alone.
                    BuffLen = MyTcpudpClass.MakePacket(txBuff,
                                                       txCMD, (ushort)txCMD.Length,
                                                       rxData, 0, 0, 0);
                    myStream.Write(txBuff, 0, BuffLen);
                    //+ Receive
                    if (myStream.Read(txBuff, 0, 4000) > MinPacketSize)
                    {
                        // The parsed payload also lands in txData, but the values below are taken
                        // from the raw frame in txBuff.
                        MyTcpudpClass.ParsePacket(txBuff, rxCMD, ref rCMDLen, txData, ref rPacketDataLen, ref rTotalRemaining, ref rPartDataLen,
                            out mAlarm, out mResetAct, out m_bRunning);
                        //
                        if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), cmdString) == 0)       // comare command
                        {
                            // Offset of the payload inside the received frame, taken as the header
                            // followed by the echoed command name: HEADER_SIZE + 16 for this
                            // command.
                            int rBuffLength = CommonClass.HEADER_SIZE + txCMD.Length;
                            //
                            if (rPartDataLen == 0) return -999;

                            // Bytes [off, off+4) hold the status and [off+4, off+8) hold the
                            // count, both 32-bit in machine order. For example, 00 00 00 00 03 00
                            // 00 00 gives status 0 and three alarms. Unlike the write commands,
                            // the running flag does not change a zero status here.
                            retVal = BitConverter.ToInt32(txBuff, rBuffLength);
                            rBuffLength += 4;

                            AlarmCount = BitConverter.ToUInt32(txBuff, rBuffLength);
                            rBuffLength += 4;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ERR") == 0)     // comare command
                        {
                            // The ERR code text is read from the parsed payload in txData, not
                            // from the raw frame.
                            retVal = Convert.ToInt32(Encoding.ASCII.GetString(txData, 0, rPartDataLen));
                        }
                        else retVal = -38;
                    }
                    else retVal = -9;
                    //
                }
                else retVal = -1;
            }
            catch { retVal = -1; }
            finally { CMDSemaphore.Release(); }

            return retVal;
        }
        //==============================================================================
        public int READ_history_alarm_count(out uint AlarmCount)
        {
            // Same result codes and out behaviour as READ_current_alarm_count.
            int retVal = 0;
            AlarmCount = 0;
            if (LocalIP == null || RemoteIP == null) return -1;
            //
            CommonClass MyTcpudpClass = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    // Also 16 characters long, so the status and count offsets match the
                    // current-alarm count exactly.
                    string cmdString = "R_ALARMHIS_COUNT";
                    //
                    byte[] txBuff = new byte[4000]; //전송 버퍼
                    byte[] txCMD = new byte[512]; //전송 CMD 버퍼                    
                    byte[] txData = new byte[2048];

                    byte[] rxCMD = new byte[512]; //수신 CMD 버퍼                    
                    byte[] rxData = new byte[2048];
                    //
                    ushort rCMDLen = 0;
                    ushort rPartDataLen = 0;
                    uint rPacketDataLen = 0;
                    uint rTotalRemaining = 0;
                    int BuffLen = 0;
                    //+ Send                //==========================================================                    
                    NetworkStream myStream = m_TcpClient.GetStream();
                    myStream.ReadTimeout = mTimeout;
                    //
                    Array.Clear(txCMD, 0, txCMD.Length);
                    txCMD = System.Text.Encoding.ASCII.GetBytes(cmdString);
                    //
                    Array.Clear(rxData, 0, rxData.Length);
                    BuffLen = MyTcpudpClass.MakePacket(txBuff,
                                                       txCMD, (ushort)txCMD.Length,
                                                       rxData, 0, 0, 0);
                    myStream.Write(txBuff, 0, BuffLen);
                    //+ Receive
                    if (myStream.Read(txBuff, 0, 4000) > MinPacketSize)
                    {
                        MyTcpudpClass.ParsePacket(txBuff, rxCMD, ref rCMDLen, txData, ref rPacketDataLen, ref rTotalRemaining, ref rPartDataLen,
                            out mAlarm, out mResetAct, out m_bRunning);
                        //
                        if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), cmdString) == 0)       // comare command
                        {
                            // HEADER_SIZE + 16, the same offset as the current-alarm count reply.
                            int rBuffLength = CommonClass.HEADER_SIZE + txCMD.Length;
                            //
                            if (rPartDataLen == 0) return -999;

                            // Status is followed by a 32-bit count at the next four bytes, read
                            // from the raw frame.
                            retVal = BitConverter.ToInt32(txBuff, rBuffLength);
                            rBuffLength += 4;

                            AlarmCount = BitConverter.ToUInt32(txBuff, rBuffLength);
                            rBuffLength += 4;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ERR") == 0)     // comare command
                        {
                            // An ERR code is parsed from the txData payload.
                            retVal = Convert.ToInt32(Encoding.ASCII.GetString(txData, 0, rPartDataLen));
                        }
                        else retVal = -38;
                    }
                    else retVal = -9;
                    //
                }
                else retVal = -1;
            }
            catch { retVal = -1; }
            finally { CMDSemaphore.Release(); }

            return retVal;
        }
        //==============================================================================
        public int READ_alm_current_NEW(out ushort AlarmCount, out ushort[] AlarmCode,
            out ushort[] AlarmDataLen, out ushort[,] AlarmData, out string[] AlarmMsg, out string[] AlarmDateTime)
        {
            // Set once every byte announced by the first reply has been copied. Until then the
            // loop keeps reading frames.
            bool _LastFrameRead = false;
            int retVal = 0;
            // Byte offset of the next field while decoding the joined records; each record
            // advances it by 104.
            ushort SingleCount = 0;
            // Receives each record's first 16-bit field, which is read only to keep the following
            // fields aligned and is not returned.
            ushort[] _AlarmCode = null;
            // All out parameters are set first, so the early returns leave a count of 0 and null
            // arrays.
            AlarmCount = 0;
            AlarmCode = null;
            AlarmDataLen = null;
            AlarmData = null;
            AlarmMsg = null;
            AlarmDateTime = null;
            //
            if (LocalIP == null || RemoteIP == null) return -1;
            //
            CommonClass MyTcpudpClass = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    // This reply can span several frames, which are joined before decoding.
                    string cmdString = "R_ALARMCURRENT_NEW";
                    //
                    byte[] txBuff = new byte[4000]; //전송 버퍼
                    byte[] txCMD = new byte[512]; //전송 CMD 버퍼                    
                    byte[] txData = new byte[2048];

                    byte[] rxCMD = new byte[512]; //수신 CMD 버퍼                    
                    // Payload of one frame as written by ParsePacket.
                    byte[] rxData = new byte[4096];
                    // Holds the whole alarm list joined from every frame; it is sized from the
                    // total length announced in the first reply.
                    byte[] rxData2 = null;
                    //
                    ushort rCMDLen = 0;
                    ushort rPartDataLen = 0;
                    uint rPacketDataLen = 0;
                    uint rTotalRemaining = 0;
                    // Count of payload bytes already copied into rxData2; each new frame is
                    // appended at this offset.
                    uint rRecvDataOffset = 0;
                    int BuffLen = 0;
                    //+ Send                //==========================================================                    
                    NetworkStream myStream = m_TcpClient.GetStream();
                    myStream.ReadTimeout = mTimeout;
                    //
                    Array.Clear(txCMD, 0, txCMD.Length);
                    txCMD = System.Text.Encoding.ASCII.GetBytes(cmdString);
                    //
                    Array.Clear(txData, 0, txData.Length);
                    // The query carries no payload.
                    BuffLen = MyTcpudpClass.MakePacket(txBuff,
                                                       txCMD, (ushort)txCMD.Length,
                                                       txData, 0, 0, 0);
                    myStream.Write(txBuff, 0, BuffLen);
                    // Waits 100 ms after sending before the first Read.
                    Thread.Sleep(100);
                    //+ Receive
                    if (myStream.Read(txBuff, 0, 4000) > MinPacketSize)
                    {
                        // As used here, rPacketDataLen is the total payload across all frames,
                        // rPartDataLen is the bytes of this frame held in rxData, and
                        // rTotalRemaining is not consulted.
                        MyTcpudpClass.ParsePacket(txBuff, rxCMD, ref rCMDLen, rxData, ref rPacketDataLen, ref rTotalRemaining, ref rPartDataLen,
                            out mAlarm, out mResetAct, out m_bRunning);
                        // Caps the announced total at 65535 records of 0x68 (104) bytes, the most
                        // a ushort AlarmCount can count. For example, 6815640 bytes passes and one
                        // more byte returns -9. The return is inside the try, so the finally still
                        // releases the semaphore.
                        if (rPacketDataLen > (uint)ushort.MaxValue * 0x68) return -9;
                        // Allocated before the command check, so even an ERR reply gets a buffer
                        // sized from its announced length.
                        rxData2 = new byte[rPacketDataLen];
                        //
                        if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), cmdString) == 0)       // comare command
                        {
                            if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), cmdString) == 0)
                            {
                                // The first frame's part goes to offset 0 of the joined buffer.
                                Array.Copy(rxData, 0, rxData2, rRecvDataOffset, (int)rPartDataLen);
                                rRecvDataOffset += rPartDataLen;
                                //
                                if (rRecvDataOffset == rPacketDataLen)
                                {
                                    // A list that fits in one frame is complete now. Otherwise
                                    // CmdACK asks the controller for the next frame, and the loop
                                    // reads it.
                                    _LastFrameRead = true;
                                }
                                else MyTcpudpClass.CmdACK(myStream);
                                //
                                while (!_LastFrameRead && rRecvDataOffset < rPacketDataLen)
                                {
                                    // Each further frame is taken from one Read; a reply no longer
                                    // than MinPacketSize ends the loop with -9.
                                    if (myStream.Read(txBuff, 0, 4000) > MinPacketSize)
                                    {
                                        // Each frame refreshes rPacketDataLen and rPartDataLen.
                                        // The record count below is computed from the last
                                        // rPacketDataLen seen.
                                        MyTcpudpClass.ParsePacket(txBuff, rxCMD, ref rCMDLen, rxData, ref rPacketDataLen, ref rTotalRemaining, ref rPartDataLen,
                                            out mAlarm, out mResetAct, out m_bRunning);
                                        //
                                        if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ACK") == 0)   // comare command
                                        {
                                            // An ACK from the controller ends the transfer here
                                            // with retVal still 0. Whatever was copied so far is
                                            // decoded, and bytes of rxData2 that were never
                                            // written stay zero.
                                            break;
                                        }
                                        else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), cmdString) == 0)       // comare command
                                        {
                                            // Appends this frame at the running offset. For
                                            // example, with a 312-byte total split 200 + 112, the
                                            // second part lands at offset 200 and the offset
                                            // reaches 312.
                                            Array.Copy(rxData, 0, rxData2, rRecvDataOffset, (int)rPartDataLen);
                                            rRecvDataOffset += rPartDataLen;
                                            // Reaching the announced total ends the loop without
                                            // another ACK; short of it, CmdACK requests the next
                                            // frame.
                                            if (rRecvDataOffset >= rPacketDataLen)
                                            {
                                                _LastFrameRead = true;
                                                break;
                                            }
                                            else MyTcpudpClass.CmdACK(myStream);
                                        }
                                        else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ERR") == 0)     // comare command
                                        {
                                            // ERR during the transfer ends it. The code is parsed
                                            // from this frame's payload, and no records are
                                            // decoded because retVal is nonzero.
                                            retVal = Convert.ToInt32(Encoding.ASCII.GetString(rxData, 0, (int)rPartDataLen));
                                            break;
                                        }
                                        else
                                        {
                                            // Any other command name aborts the transfer with -38.
                                            retVal = -38;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        retVal = -9;
                                        break;
                                    }
                                }
                            }
                            else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ACK") == 0)   // comare command
                            {
                                _LastFrameRead = true;
                            }
                            else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ERR") == 0)     // comare command
                            {
                                retVal = Convert.ToInt32(Encoding.ASCII.GetString(rxData, 0, (int)rPartDataLen));
                            }
                            else retVal = -38;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ERR") == 0)     // comare command
                        {
                            // The first reply is ERR: its payload sits in rxData here, not txData.
                            retVal = Convert.ToInt32(Encoding.ASCII.GetString(rxData, 0, (int)rPartDataLen));
                        }
                        else retVal = -38;
                    }
                    else retVal = -9;
                    //
                    //
                    if (retVal == 0)
                    {
                        // Record count is total bytes divided by 104, rounded down, so a trailing
                        // partial record is ignored; for example, 312 bytes give 3 records. A zero
                        // total with an empty frame yields empty arrays rather than null.
                        AlarmCount = (ushort)(rPacketDataLen / 0x68);
                        _AlarmCode = new ushort[AlarmCount];
                        AlarmCode = new ushort[AlarmCount];
                        AlarmDataLen = new ushort[AlarmCount];
                        AlarmMsg = new string[AlarmCount];
                        AlarmDateTime = new string[AlarmCount];
                        // Seven 16-bit data words per record.
                        AlarmData = new ushort[AlarmCount, 7];
                        //
                        for (int i = 0; i < AlarmCount; i++)
                        {
                            // Record layout, 104 bytes: 2 skipped, 2 code, 2 data length, 7×2 data
                            // words, 20 ASCII date-time, 64 ASCII message.
                            _AlarmCode[i] = BitConverter.ToUInt16(rxData2, SingleCount);
                            SingleCount += 2;
                            AlarmCode[i] = BitConverter.ToUInt16(rxData2, SingleCount);
                            SingleCount += 2;
                            AlarmDataLen[i] = BitConverter.ToUInt16(rxData2, SingleCount);
                            SingleCount += 2;
                            for (int j = 0; j < 7; j++)
                            {
                                AlarmData[i, j] = BitConverter.ToUInt16(rxData2, SingleCount);
                                SingleCount += 2;
                            }
                            // Text fields have a fixed width; the first NUL and everything after
                            // it are dropped, so "A1\0\0…" becomes "A1".
                            AlarmDateTime[i] = Encoding.ASCII.GetString(rxData2, SingleCount, 20).Split('\0')[0];
                            SingleCount += 20;
                            // The 64-byte message is trimmed at its first NUL in the same way.
                            AlarmMsg[i] = Encoding.ASCII.GetString(rxData2, SingleCount, 64).Split('\0')[0];
                            SingleCount += 64;
                        }
                    }
                    //
                }
                else retVal = -1;
            }
            catch { retVal = -1; }
            finally { CMDSemaphore.Release(); }

            return retVal;
        }
        //==============================================================================
        // Keeps reading from the stream until at least 'need' bytes of the reply are in buf.
        private static int ReadReplyAtLeast(NetworkStream nt, byte[] buf, int have, int need)
        {
            // need is an absolute index into buf, not a count still to read. For example, with
            // have 60 and need 100, the loop asks for up to 40 more bytes. need must not exceed
            // buf.Length, or Read throws.
            while (have < need)
            {
                int n = nt.Read(buf, have, need - have);
                // Read returns 0 only after the peer closes the connection. Throwing here lets the
                // caller's catch report -1 instead of looping forever, and an expired ReadTimeout
                // also throws from Read.
                if (n <= 0)
                    throw new System.IO.IOException();
                have += n;
            }
            // Returns need once the loop has run, or have unchanged when it already covered need.
            // Callers store the result so the next top-up continues from there.
            return have;
        }
        //==============================================================================
        public int READ_alm_current(out ushort AlarmCount, out ushort[] AlarmCode,
            out ushort[] AlarmType, out ushort[] AlarmDataLen, out ushort[,] AlarmData, out byte[,] AlarmMsgBytes, out string[] AlarmDateTime)
        {
            // The whole list must arrive in one reply frame that fits the 4000-byte txBuff.
            // ReadReplyAtLeast tops that frame up when the first Read returns only part of it.
            int retVal = 0;
            AlarmCount = 0;
            AlarmType = null;
            AlarmCode = null;
            AlarmDataLen = null;
            AlarmData = null;
            AlarmMsgBytes = null;
            // All outs are assigned first, so failures leave a count of 0 and null arrays.
            AlarmDateTime = null;
            //
            if (LocalIP == null || RemoteIP == null) return -1;
            //
            CommonClass MyTcpudpClass = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    // The command is 14 characters, so the payload starts at HEADER_SIZE + 14 in
                    // txBuff.
                    string cmdString = "R_ALARMCURRENT";
                    //
                    byte[] txBuff = new byte[4000]; //전송 버퍼
                    byte[] txCMD = new byte[512]; //전송 CMD 버퍼                    
                    byte[] txData = new byte[4096];

                    byte[] rxCMD = new byte[512]; //수신 CMD 버퍼                    
                    byte[] rxData = new byte[4096];
                    //
                    ushort rCMDLen = 0;
                    ushort rPartDataLen = 0;
                    uint rPacketDataLen = 0;
                    uint rTotalRemaining = 0;
                    int BuffLen = 0;
                    //+ Send                //==========================================================                    
                    NetworkStream myStream = m_TcpClient.GetStream();
                    myStream.ReadTimeout = mTimeout;
                    //
                    Array.Clear(txCMD, 0, txCMD.Length);
                    txCMD = System.Text.Encoding.ASCII.GetBytes(cmdString);
                    //
                    Array.Clear(txData, 0, txData.Length);
                    BuffLen = MyTcpudpClass.MakePacket(txBuff,
                                                       txCMD, (ushort)txCMD.Length,
                                                       txData, 0, 0, 0);
                    myStream.Write(txBuff, 0, BuffLen);
                    //+ Receive
                    int rRecvLen = myStream.Read(txBuff, 0, 4000);
                    // rRecvLen holds how many bytes are already in txBuff, so the top-ups below
                    // append after them.
                    if (rRecvLen > MinPacketSize)
                    {
                        // The parsed payload goes to rxData, which is where the ERR branch reads
                        // its code.
                        MyTcpudpClass.ParsePacket(txBuff, rxCMD, ref rCMDLen, rxData, ref rPacketDataLen, ref rTotalRemaining, ref rPartDataLen,
                            out mAlarm, out mResetAct, out m_bRunning);
                        //
                        if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), cmdString) == 0)       // comare command
                        {
                            // Offset of the 32-bit count within the raw frame: header plus the
                            // echoed command name.
                            int rBuffLength = CommonClass.HEADER_SIZE + txCMD.Length;
                            //
                            if (rPartDataLen == 0) return -9;
                            // Makes sure the 4-byte count is in the buffer before it is decoded,
                            // even when the first Read stopped short of it.
                            rRecvLen = ReadReplyAtLeast(myStream, txBuff, rRecvLen, rBuffLength + 4);
                            // Only the low 16 bits of the 32-bit count are kept; for example,
                            // 65537 becomes 1.
                            AlarmCount = (ushort)BitConverter.ToInt32(txBuff, rBuffLength);
                            rBuffLength += 4;
                            // Waits for count × 104 record bytes; for example, 3 alarms need 312
                            // bytes after the count. If that end lies past 4000, Read gets an
                            // out-of-range count and throws, and the method returns -1.
                            rRecvLen = ReadReplyAtLeast(myStream, txBuff, rRecvLen, rBuffLength + AlarmCount * 104);
                            //
                            AlarmType = new ushort[AlarmCount];
                            AlarmCode = new ushort[AlarmCount];
                            AlarmDataLen = new ushort[AlarmCount];
                            // Messages are kept as raw bytes, one 64-byte row per alarm, with no
                            // text decoding or NUL trimming.
                            AlarmMsgBytes = new byte[AlarmCount, 64];
                            AlarmDateTime = new string[AlarmCount];
                            AlarmData = new ushort[AlarmCount, 7];
                            // Byte offset into AlarmMsgBytes. A 2-D byte array is laid out row by
                            // row, so row i starts at i×64.
                            int MsgCount = 0;
                            //
                            for (int i = 0; i < AlarmCount; i++)
                            {
                                // Record layout, 104 bytes: type, code and data length as 16-bit
                                // values, 7 data words, 20-byte ASCII date-time, then a 64-byte
                                // message.
                                AlarmType[i] = BitConverter.ToUInt16(txBuff, rBuffLength);
                                rBuffLength += 2;
                                AlarmCode[i] = BitConverter.ToUInt16(txBuff, rBuffLength);
                                rBuffLength += 2;
                                AlarmDataLen[i] = BitConverter.ToUInt16(txBuff, rBuffLength);
                                rBuffLength += 2;
                                for (int j = 0; j < 7; j++)
                                {
                                    AlarmData[i, j] = BitConverter.ToUInt16(txBuff, rBuffLength);
                                    rBuffLength += 2;
                                }
                                // The date-time text is trimmed at its first NUL.
                                AlarmDateTime[i] = Encoding.ASCII.GetString(txBuff, rBuffLength, 20).Split('\0')[0];
                                rBuffLength += 20;
                                // BlockCopy counts offsets in bytes, which for a byte array equals
                                // the flat index, so the 64 bytes fill row i.
                                Buffer.BlockCopy(txBuff, rBuffLength, AlarmMsgBytes, MsgCount, 64);
                                rBuffLength += 64;
                                MsgCount += 64;

                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ERR") == 0)     // comare command
                        {
                            // The ERR code is parsed from rxData, where this method has
                            // ParsePacket place the payload.
                            retVal = Convert.ToInt32(Encoding.ASCII.GetString(rxData, 0, rPartDataLen));
                        }
                        else retVal = -38;
                    }
                    else retVal = -9;
                    //
                }
                else retVal = -1;
            }
            catch { retVal = -1; }
            finally { CMDSemaphore.Release(); }

            return retVal;
        }
        //==============================================================================
        public int READ_alm_current(out ushort AlarmCount, out ushort[] AlarmCode,
            out ushort[] AlarmDataLen, out ushort[,] AlarmData, out string[] AlarmMsg, out string[] AlarmDateTime)
        {
            // Same exchange and record layout as the overload above, but messages come back as
            // trimmed strings and the type values are not returned.
            int retVal = 0;
            AlarmCount = 0;
            // Local only: filled for each record to step past the type field, then discarded.
            ushort[] AlarmType = null;
            AlarmCode = null;
            AlarmDataLen = null;
            AlarmData = null;
            AlarmMsg = null;
            AlarmDateTime = null;
            //
            if (LocalIP == null || RemoteIP == null) return -1;
            //
            CommonClass MyTcpudpClass = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    // 14 characters, giving a payload offset of HEADER_SIZE + 14.
                    string cmdString = "R_ALARMCURRENT";
                    //
                    byte[] txBuff = new byte[4000]; //전송 버퍼
                    byte[] txCMD = new byte[512]; //전송 CMD 버퍼                    
                    byte[] txData = new byte[4096];

                    byte[] rxCMD = new byte[512]; //수신 CMD 버퍼                    
                    byte[] rxData = new byte[4096];
                    //
                    ushort rCMDLen = 0;
                    ushort rPartDataLen = 0;
                    uint rPacketDataLen = 0;
                    uint rTotalRemaining = 0;
                    //
                    int BuffLen = 0;
                    //+ Send                //==========================================================                    
                    NetworkStream myStream = m_TcpClient.GetStream();
                    myStream.ReadTimeout = mTimeout;
                    //
                    Array.Clear(txCMD, 0, txCMD.Length);
                    txCMD = System.Text.Encoding.ASCII.GetBytes(cmdString);
                    //
                    Array.Clear(rxData, 0, rxData.Length);
                    BuffLen = MyTcpudpClass.MakePacket(txBuff,
                                                       txCMD, (ushort)txCMD.Length,
                                                       rxData, 0, 0, 0);
                    myStream.Write(txBuff, 0, BuffLen);
                    //+ Receive
                    int rRecvLen = myStream.Read(txBuff, 0, 4000);
                    // rRecvLen is the byte count the top-up calls below continue from.
                    if (rRecvLen > MinPacketSize)
                    {
                        // In this overload the payload goes to txData, so the ERR branch reads
                        // from txData.
                        MyTcpudpClass.ParsePacket(txBuff, rxCMD, ref rCMDLen, txData, ref rPacketDataLen, ref rTotalRemaining, ref rPartDataLen,
                            out mAlarm, out mResetAct, out m_bRunning);
                        //
                        if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), cmdString) == 0)       // comare command
                        {
                            // Offset of the 32-bit alarm count in the raw frame.
                            int rBuffLength = CommonClass.HEADER_SIZE + txCMD.Length;
                            //
                            if (rPartDataLen == 0) return -9;
                            // Guarantees the count bytes have arrived before they are read.
                            rRecvLen = ReadReplyAtLeast(myStream, txBuff, rRecvLen, rBuffLength + 4);
                            // Truncated to 16 bits, as in the other overload.
                            AlarmCount = (ushort)BitConverter.ToInt32(txBuff, rBuffLength);
                            rBuffLength += 4;
                            // Record bytes must fit within the 4000-byte buffer; a larger list
                            // makes Read throw and the method return -1.
                            rRecvLen = ReadReplyAtLeast(myStream, txBuff, rRecvLen, rBuffLength + AlarmCount * 104);
                            //
                            AlarmType = new ushort[AlarmCount];
                            AlarmCode = new ushort[AlarmCount];
                            AlarmDataLen = new ushort[AlarmCount];
                            AlarmMsg = new string[AlarmCount];
                            AlarmDateTime = new string[AlarmCount];
                            AlarmData = new ushort[AlarmCount, 7];
                            //
                            for (int i = 0; i < AlarmCount; i++)
                            {
                                // Type, code and data length are consecutive 16-bit fields at the
                                // start of each 104-byte record.
                                AlarmType[i] = BitConverter.ToUInt16(txBuff, rBuffLength);
                                rBuffLength += 2;
                                AlarmCode[i] = BitConverter.ToUInt16(txBuff, rBuffLength);
                                rBuffLength += 2;
                                AlarmDataLen[i] = BitConverter.ToUInt16(txBuff, rBuffLength);
                                rBuffLength += 2;
                                for (int j = 0; j < 7; j++)
                                {
                                    AlarmData[i, j] = BitConverter.ToUInt16(txBuff, rBuffLength);
                                    rBuffLength += 2;
                                }
                                // The fixed 20-byte date-time is trimmed at its first NUL.
                                AlarmDateTime[i] = Encoding.ASCII.GetString(txBuff, rBuffLength, 20).Split('\0')[0];
                                rBuffLength += 20;
                                // The message is decoded as ASCII and cut at the first NUL, unlike
                                // the raw bytes returned by the other overload.
                                AlarmMsg[i] = Encoding.ASCII.GetString(txBuff, rBuffLength, 64).Split('\0')[0];
                                rBuffLength += 64;
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ERR") == 0)     // comare command
                        {
                            // The ERR code is parsed from the txData payload.
                            retVal = Convert.ToInt32(Encoding.ASCII.GetString(txData, 0, rPartDataLen));
                        }
                        else retVal = -38;
                    }
                    else retVal = -9;
                    //
                }
                else retVal = -1;
            }
            catch { retVal = -1; }
            finally { CMDSemaphore.Release(); }

            return retVal;
        }
        //==============================================================================
        public int READ_alm_history_all(out ushort AlarmCount, out ushort[] AlarmCode,
            out ushort[] AlarmDataLen, out ushort[,] AlarmData, out string[] AlarmMsg, out string[] AlarmDateTime)
        {
            // Marks that the joined payload is complete, or that the transfer ended without more
            // data.
            bool _LastFrameRead = false;
            int retVal = 0;
            // Byte offset into the joined records while decoding; each record advances it by 104.
            int SingleCount = 0;
            // Holds each record's first 16-bit field, which is skipped and not returned.
            ushort[] _AlarmCode = null;
            // Outs are preset, so the early returns give a count of 0 and null arrays.
            AlarmCount = 0;
            AlarmCode = null;
            AlarmDataLen = null;
            AlarmData = null;
            AlarmMsg = null;
            AlarmDateTime = null;
            //
            if (LocalIP == null || RemoteIP == null) return -1;
            // Unlike the current-alarm readers, the history is read only when CheckPermOnWorking
            // returns 0.
            retVal = CheckPermOnWorking();
            if (retVal != 0) return retVal;
            //
            CommonClass MyTcpudpClass = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    // Multi-frame reply, joined in the same way as R_ALARMCURRENT_NEW.
                    string cmdString = "R_ALARMHISTORY_ALL";
                    //
                    byte[] txBuff = new byte[4000]; //전송 버퍼
                    byte[] txCMD = new byte[512]; //전송 CMD 버퍼                    
                    byte[] txData = new byte[2048];

                    byte[] rxCMD = new byte[512]; //수신 CMD 버퍼                    
                    byte[] rxData = new byte[2048];
                    //
                    ushort rCMDLen = 0;
                    ushort rPartDataLen = 0;
                    uint rPacketDataLen = 0;
                    uint rTotalRemaining = 0;
                    // Bytes already appended to rxData2 from earlier frames.
                    uint rRecvDataOffset = 0;
                    int BuffLen = 0;

                    // Sized later from the total announced in the first reply.
                    byte[] rxData2 = null;
                    //+ Send                //==========================================================                    
                    NetworkStream myStream = m_TcpClient.GetStream();
                    myStream.ReadTimeout = mTimeout;
                    //
                    Array.Clear(txCMD, 0, txCMD.Length);
                    txCMD = System.Text.Encoding.ASCII.GetBytes(cmdString);
                    //
                    Array.Clear(txData, 0, txData.Length);
                    BuffLen = MyTcpudpClass.MakePacket(txBuff,
                                                       txCMD, (ushort)txCMD.Length,
                                                       txData, 0, 0, 0);
                    // The request has an empty payload, so BuffLen covers only the header and
                    // command name.
                    myStream.Write(txBuff, 0, BuffLen);
                    //+ Receive
                    if (myStream.Read(txBuff, 0, 4000) > MinPacketSize)
                    {
                        // The first frame gives the total length in rPacketDataLen and this
                        // frame's part in rxData.
                        MyTcpudpClass.ParsePacket(txBuff, rxCMD, ref rCMDLen, rxData, ref rPacketDataLen, ref rTotalRemaining, ref rPartDataLen,
                            out mAlarm, out mResetAct, out m_bRunning);
                        // Same cap as the current list: at most 65535 records of 104 bytes,
                        // otherwise -9.
                        if (rPacketDataLen > (uint)ushort.MaxValue * 0x68) return -9;
                        // Allocated before the command is checked; a zero total gives an empty
                        // buffer.
                        rxData2 = new byte[rPacketDataLen];
                        //
                        if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), cmdString) == 0)       // comare command
                        {
                            // An announced total of zero means there is no history. The transfer
                            // ends without an ACK, and the decoder below yields a count of 0 and
                            // empty arrays.
                            if (rPacketDataLen == 0)
                            {
                                _LastFrameRead = true;
                            }
                            else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), cmdString) == 0 && rPacketDataLen != 0)
                            {
                                // The first frame's part is copied to the start of the joined
                                // buffer.
                                Array.Copy(rxData, 0, rxData2, rRecvDataOffset, (int)rPartDataLen);
                                rRecvDataOffset += rPartDataLen;
                                //
                                if (rRecvDataOffset == rPacketDataLen)
                                {
                                    // A history that fits in one frame is done; otherwise CmdACK
                                    // requests the next frame.
                                    _LastFrameRead = true;
                                }
                                else MyTcpudpClass.CmdACK(myStream);
                                //
                                while (!_LastFrameRead && rRecvDataOffset < rPacketDataLen)
                                {
                                    // One Read per further frame; a reply no longer than
                                    // MinPacketSize ends with -9.
                                    if (myStream.Read(txBuff, 0, 4000) > MinPacketSize)
                                    {
                                        // Each frame refreshes the lengths; the count below uses
                                        // the last rPacketDataLen parsed.
                                        MyTcpudpClass.ParsePacket(txBuff, rxCMD, ref rCMDLen, rxData, ref rPacketDataLen, ref rTotalRemaining, ref rPartDataLen,
                                            out mAlarm, out mResetAct, out m_bRunning);
                                        //
                                        if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ACK") == 0 && rPacketDataLen == 0)
                                        {
                                            // Only an ACK announcing a zero total ends the
                                            // transfer here, so the decoder then sees a count of
                                            // 0. An ACK that carries a length falls through to
                                            // -38.
                                            break;
                                        }
                                        else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), cmdString) == 0)       // comare command
                                        {
                                            // Appends this frame after the bytes already joined.
                                            Array.Copy(rxData, 0, rxData2, rRecvDataOffset, (int)rPartDataLen);
                                            rRecvDataOffset += rPartDataLen;
                                            // The transfer is complete once the announced total is
                                            // reached; otherwise the next frame is acknowledged.
                                            if (rRecvDataOffset >= rPacketDataLen)
                                            {
                                                _LastFrameRead = true;
                                                break;
                                            }
                                            else MyTcpudpClass.CmdACK(myStream);
                                        }
                                        else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ERR") == 0)     // comare command
                                        {
                                            // ERR mid-transfer: its numeric code is returned and
                                            // no records are decoded.
                                            retVal = Convert.ToInt32(Encoding.ASCII.GetString(rxData, 0, (int)rPartDataLen));
                                            break;
                                        }
                                        else
                                        {
                                            // An unexpected command name aborts with -38.
                                            retVal = -38;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // A reply no longer than MinPacketSize mid-transfer aborts
                                        // with -9.
                                        retVal = -9;
                                        break;
                                    }
                                }
                            }
                            else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ACK") == 0)   // comare command
                            {
                                _LastFrameRead = true;
                            }
                            else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ERR") == 0)     // comare command
                            {
                                retVal = Convert.ToInt32(Encoding.ASCII.GetString(rxData, 0, (int)rPartDataLen));
                            }
                            else retVal = -38;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(rxCMD, 0, rCMDLen), "ERR") == 0)     // comare command
                        {
                            // The first reply is ERR; its code comes from rxData.
                            retVal = Convert.ToInt32(Encoding.ASCII.GetString(rxData, 0, (int)rPartDataLen));
                        }
                        else retVal = -38;
                    }
                    else retVal = -9;
                    //
                    //
                    if (retVal == 0)
                    {
                        // Whole 104-byte records only; for example, 520 bytes give 5 records.
                        AlarmCount = (ushort)(rPacketDataLen / 0x68);
                        _AlarmCode = new ushort[AlarmCount];
                        AlarmCode = new ushort[AlarmCount];
                        AlarmDataLen = new ushort[AlarmCount];
                        AlarmMsg = new string[AlarmCount];
                        AlarmDateTime = new string[AlarmCount];
                        // Seven data words per record, matching the layout decoded below.
                        AlarmData = new ushort[AlarmCount, 7];
                        //
                        for (int i = 0; i < AlarmCount; i++)
                        {
                            // Layout per record: 2 skipped, 2 code, 2 data length, 7×2 data words,
                            // 20 ASCII date-time, 64 ASCII message.
                            _AlarmCode[i] = BitConverter.ToUInt16(rxData2, SingleCount);
                            SingleCount += 2;
                            AlarmCode[i] = BitConverter.ToUInt16(rxData2, SingleCount);
                            SingleCount += 2;
                            AlarmDataLen[i] = BitConverter.ToUInt16(rxData2, SingleCount);
                            SingleCount += 2;
                            for (int j = 0; j < 7; j++)
                            {
                                AlarmData[i, j] = BitConverter.ToUInt16(rxData2, SingleCount);
                                SingleCount += 2;
                            }
                            // Fixed-width text trimmed at the first NUL.
                            AlarmDateTime[i] = Encoding.ASCII.GetString(rxData2, SingleCount, 20).Split('\0')[0];
                            SingleCount += 20;
                            // The message is trimmed the same way, and the offset then moves to
                            // the next record.
                            AlarmMsg[i] = Encoding.ASCII.GetString(rxData2, SingleCount, 64).Split('\0')[0];
                            SingleCount += 64;
                        }
                    }
                    //
                }
                else retVal = -1;
            }
            catch { retVal = -1; }
            finally { CMDSemaphore.Release(); }

            return retVal;
        }
    }
}
