/*
 * Reads a CNC controller's alarm history and cutter data over the class's open TCP connection, and
 * can also clear the alarm history; each call is one command and reply exchange. Every method
 * builds a request with CommonClass.MakePacket, writes it, and decodes the reply with ParsePacket,
 * which also updates the shared mAlarm, mResetAct and m_bRunning fields from each packet it
 * parses. Exchanges are serialised by CMDSemaphore, which is taken before the stream is used and
 * released in a finally block, so returns from inside the try still free it. Large replies arrive
 * as several packets: the first header gives the total size, each chunk is appended to one buffer,
 * and CmdACK goes back after every chunk until the total is reached. The range and cutter reads
 * first query the current item count and reject out-of-range requests before they take the
 * semaphore.
 */
namespace CNCNetLib
{
    using System;
    using System.Net.Sockets;

    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        // 히스토리 알람 모두 가져오기
        public int READ_alm_history_all(out ushort AlarmCount, out ushort[] AlarmCode, out ushort[] AlarmType, out ushort[] AlarmDataLen,
            out ushort[,] AlarmData, out byte[,] AlarmMsgBytes, out string[] AlarmDateTime)
        {
            // Reads the whole alarm history with R_ALARMHISTORY_ALL into parallel arrays, one
            // entry per 104-byte record. It returns 0 on success, the controller's code from an
            // ERR reply, or a negative local code. loop records that the chunked transfer has
            // finished, either because all bytes are in or because the reply ended the exchange
            // early.
            bool loop = false;
            Int32 ret = 0;

            // Every out array starts null and AlarmCount starts at zero, so each early return and
            // error path that happens before decoding leaves the caller with nulls.
            AlarmType = null;
            AlarmCount = 0;
            AlarmCode = null;
            AlarmDataLen = null;
            AlarmData = null;
            AlarmMsgBytes = null;
            AlarmDateTime = null;

            // If either endpoint address is missing, the call fails with -1 before any permission
            // check or I/O.
            if ( LocalIP == null || RemoteIP == null )
                return -1;

            // A non-zero result from CheckPermOnWorking is returned unchanged, and nothing is
            // sent.
            ret = CheckPermOnWorking();
            if ( ret != 0 )
                return ret;

            // CommonClass provides the packet framing used below: MakePacket for the request,
            // ParsePacket for each reply, and CmdACK between chunks.
            CommonClass cc = new CommonClass();

            try
            {
                // The semaphore is held for the whole exchange, so no other command of this class
                // can put its packets on the same stream in between. The finally block releases it
                // on every way out of the try, including the early return for an oversized reply.
                CMDSemaphore.WaitOne();
                // If the client is missing or disconnected, the else branch at the bottom gives
                // -1.
                if ( m_TcpClient != null && m_TcpClient.Connected == true )
                {
                    String sCmd = "R_ALARMHISTORY_ALL";
                    // bTxBuffer first holds the framed request and is then reused to receive every
                    // reply packet. Each read is capped at 4000 bytes, which is its length.
                    byte[] bTxBuffer = new byte[4 * 1000]; // 4K
                    byte[] bCmdBuffer = new byte[512];
                    byte[] bTxData = new byte[2 * 1024];
                    byte[] bRxCmd = new byte[512];
                    byte[] bRxData = new byte[2 * 1024];
                    // bData is allocated from the first reply's reqSize and collects the payloads
                    // of all packets in order.
                    byte[] bData = null;
                    ushort cmdLen = 0;
                    ushort rxSize = 0;
                    // reqSize is the total payload announced by the reply header, rxSize is the
                    // payload size of the current packet, and totalSize is the number of bytes
                    // gathered so far.
                    uint reqSize = 0;
                    uint recvSize = 0;
                    // ptr walks bData from record to record during decoding.
                    int ptr = 0;
                    uint totalSize = 0;
                    int nTxSize = 0;

                    NetworkStream ns = m_TcpClient.GetStream();
                    // With ReadTimeout set, a Read that waits longer than mTimeout throws
                    // IOException, and the catch below turns that into -1.
                    ns.ReadTimeout = mTimeout;

                    Array.Clear(bCmdBuffer, 0, bCmdBuffer.Length);
                    // The command name is sent as its ASCII bytes. bCmdBuffer is replaced by an
                    // array of exactly that length, and MakePacket is given that length as the
                    // command length.
                    bCmdBuffer = System.Text.Encoding.ASCII.GetBytes ( sCmd );

                    Array.Clear(bTxData, 0, bTxData.Length);

                    // This request carries no parameters, so the data buffer stays cleared.
                    // nTxSize is the framed length that MakePacket wrote into bTxBuffer, and only
                    // that many bytes are written.
                    nTxSize = cc.MakePacket(bTxBuffer, bCmdBuffer, (ushort)bCmdBuffer.Length, bTxData, 0, 0, 0);
                    ns.Write(bTxBuffer, 0, nTxSize);

                    // A single Read is taken as one whole reply packet. A read no longer than
                    // MinPacketSize counts as no reply and gives -9.
                    if ( ns.Read(bTxBuffer, 0, (4*1000)) > MinPacketSize)
                    {
                        // ParsePacket splits the packet into the reply's command name (bRxCmd,
                        // cmdLen), this packet's payload (bRxData, rxSize) and the announced total
                        // (reqSize). On every reply it also updates mAlarm, mResetAct and
                        // m_bRunning.
                        cc.ParsePacket(
                            bTxBuffer,
                            bRxCmd,
                            ref cmdLen,
                            bRxData,
                            ref reqSize,
                            ref recvSize,
                            ref rxSize,
                            out mAlarm,
                            out mResetAct,
                            out m_bRunning
                            );

                        // The announced size is capped at 65535 records of 104 bytes, which is
                        // 6,815,640 bytes, before bData is allocated, so the record count derived
                        // later fits in a ushort. A larger value returns -1, and the finally block
                        // still releases the semaphore.
                        if (reqSize > ushort.MaxValue * (2 + 2 + 2 + 64 + (7 * 2) + 20))
                            return -1;

                        bData = new byte[reqSize];

                        // Only a reply that echoes R_ALARMHISTORY_ALL carries history data. ERR
                        // and any other name are handled by the outer else branches.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd ) == 0 )
                        {
                            // 명령어 확인
                            if (reqSize == 0)
                            {
                                // An empty history counts as success with zero bytes: ret stays 0,
                                // the loop is skipped, and the decoder builds zero-length arrays.
                                loop = true;
                            }
                            else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd) == 0 && reqSize != 0)
                            {
                                // The first packet's payload goes to the start of bData.
                                Array.Copy(bRxData, 0, bData, totalSize, rxSize);
                                totalSize += rxSize;

                                if (totalSize == reqSize)
                                    loop = true;
                                else // 다음 패킷이 있는 경우에 ACK를 보낸다.
                                    cc.CmdACK(ns);

                                // Each pass reads one more packet. The loop ends on the last
                                // chunk, on an ACK with zero size, on an ERR reply, on an unknown
                                // name or on a short read. Example: reqSize 312 arriving as 208
                                // and then 104 bytes sends one ACK after the first chunk and
                                // finishes with totalSize 312.
                                while (!loop && totalSize < reqSize)     // 루핑 진입점
                                {
                                    if (ns.Read(bTxBuffer, 0, (4 * 1000)) > MinPacketSize)
                                    {
                                        cc.ParsePacket(
                                            bTxBuffer,
                                            bRxCmd,
                                            ref cmdLen,
                                            bRxData,
                                            ref reqSize,
                                            ref recvSize,
                                            ref rxSize,
                                            out mAlarm,
                                            out mResetAct,
                                            out m_bRunning
                                            );
                                        // reqSize is passed by ref again, so this test sees the
                                        // value left by this packet's parse. Breaking here keeps
                                        // ret at 0, and the decoder then reads any records that
                                        // lie past totalSize from the zero-filled tail of bData.
                                        if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ACK") == 0 && reqSize == 0)
                                            break;

                                        // A later data chunk is appended at totalSize, and an ACK
                                        // goes back only while bytes are still missing.
                                        if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd) == 0 )
                                        {
                                            Array.Copy(bRxData, 0, bData, totalSize, rxSize);
                                            totalSize += rxSize;
                                            if (totalSize >= reqSize)
                                            {
                                                loop = true;
                                            }
                                            else
                                                cc.CmdACK(ns);
                                        }
                                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR") == 0 )
                                        {
                                            // An ERR reply carries its error code as ASCII digits
                                            // in the payload. Text that is not a number makes
                                            // Convert.ToInt32 throw, and the catch turns that into
                                            // -1.
                                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                                            break;
                                        }
                                        else
                                        {
                                            // -38 marks a reply whose name is none of the request,
                                            // ACK or ERR.
                                            ret = -38;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // A short or empty read in the middle of a transfer gives
                                        // -9, the same code as a missing first reply.
                                        ret = -9;
                                        break;
                                    }
                                }
                            }
                            else if ( String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ACK") == 0)
                                loop = true;
                            else if ( String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR") == 0 )
                                ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                            else
                                ret = -38;
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR") == 0 )
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                        else
                            ret = -38;
                    }
                    else
                        ret = -9;

                    // Decoding runs only while ret is still 0, so on any error code the out
                    // parameters stay null.
                    if (ret == 0)
                    {
                        // Each record is 104 bytes: type, code and data length as three ushorts,
                        // seven ushort data words, 20 bytes of date-time text and a 64-byte
                        // message. Integer division drops a partial trailing record. For example,
                        // reqSize 312 gives AlarmCount 3, and so would 315.
                        AlarmCount = (ushort)(reqSize / (2 + 2 + 2 + 64 + (7*2) + 20));
                        AlarmType = new ushort[AlarmCount];
                        AlarmCode = new ushort[AlarmCount];
                        AlarmDataLen = new ushort[AlarmCount];
                        // Messages are left undecoded, as one 64-byte row per alarm.
                        AlarmMsgBytes = new byte[AlarmCount, 64]; // 64 bytes
                        AlarmDateTime = new string[AlarmCount];
                        AlarmData = new ushort[AlarmCount, 7];

                        // i1 is a byte offset into AlarmMsgBytes. Buffer.BlockCopy treats a
                        // two-dimensional array as its flat row-major storage, so row i starts at
                        // byte i*64.
                        int i1=0;

                        for ( int i = 0; i < AlarmCount; i++ )
                        {
                            // Fields are read in wire order with BitConverter, which uses the
                            // host's byte order.
                            AlarmType[i] = BitConverter.ToUInt16(bData, ptr);
                            ptr += 2;
                            AlarmCode[i] = BitConverter.ToUInt16(bData, ptr);
                            ptr += 2;
                            AlarmDataLen[i] = BitConverter.ToUInt16(bData, ptr);
                            ptr += 2;

                            for (int j = 0; j < 7; j++)
                            {
                                AlarmData[i, j] = BitConverter.ToUInt16(bData, ptr);
                                ptr += 2;
                            }
                            // The date-time field is a fixed 20 bytes and is cut at its first NUL,
                            // so padding after the text never reaches the string.
                            AlarmDateTime[i] = System.Text.Encoding.ASCII.GetString(bData, ptr, 20).Split('\0')[0];
                            ptr += 20;

                            // This copies the alarm's 64 message bytes into row i of
                            // AlarmMsgBytes.
                            Buffer.BlockCopy(bData, ptr, AlarmMsgBytes, i1, 64);
                            ptr += 64; // 64 bytes
                            i1 += 64; // 64 bytes
                        }
                    }
                }
                else
                    ret = -1;
            }
            catch
            {
                // Any exception in the exchange or in decoding becomes -1. That includes a read
                // timeout, a closed socket and malformed ERR text.
                ret = -1;
            }
            finally
            {
                // The semaphore is released on every path out of the try, including the returns
                // inside it.
                CMDSemaphore.Release();
            }
            return ret;
        }



        // 알람 히스토리의 모든 알람 삭제
        public int CLEAR_alm_history()
        {
            // Sends C_ALARMHISTORY and returns the controller's 32-bit result. It gives 1 instead
            // of 0 when the same reply shows m_bRunning set, and otherwise uses the usual local
            // and ERR codes.
            Int32 ret = 0;

            // The address and permission checks match the full history read and run in the same
            // order, before any I/O.
            if (LocalIP == null || RemoteIP == null)
                return -1;
            ret = CheckPermOnWorking();
            if (ret != 0)
                return ret;

            CommonClass cc = new CommonClass();
            try
            {
                // The semaphore is held only for this single request and reply.
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    String sCmd = "C_ALARMHISTORY";
                    byte[] bTxBuffer = new byte[4 * 1000]; // 4K
                    byte[] bCmdBuffer = new byte[512];
                    byte[] bTxData = new byte[2 * 1024];
                    byte[] bRxCmd = new byte[512];
                    byte[] bRxData = new byte[2 * 1024];
                    ushort cmdLen = 0;
                    ushort rxSize = 0;
                    uint reqSize = 0;
                    uint recvSize = 0;
                    int nTxSize = 0;

                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    // 1) request
                    Array.Clear(bCmdBuffer, 0, bCmdBuffer.Length);
                    bCmdBuffer = System.Text.Encoding.ASCII.GetBytes(sCmd);
                    
                    Array.Clear(bTxData, 0, bTxData.Length);

                    // rxSize is still 0 here, so the clear request goes out with an empty data
                    // section.
                    nTxSize = cc.MakePacket(bTxBuffer, bCmdBuffer, (ushort)bCmdBuffer.Length, bTxData, 0, 0, rxSize);
                    ns.Write(bTxBuffer, 0, nTxSize);

                    // 2. Process
                    if (ns.Read(bTxBuffer, 0, (4 * 1000)) > MinPacketSize)
                    {
                        // Parsing this reply also updates m_bRunning, and the result check below
                        // depends on that value.
                        cc.ParsePacket(
                            bTxBuffer,
                            bRxCmd,
                            ref cmdLen,
                            bRxData,
                            ref reqSize,
                            ref recvSize,
                            ref rxSize,
                            out mAlarm,
                            out mResetAct,
                            out m_bRunning
                            );

                        if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd) == 0 )
                        {
                            // The result is read straight from the received packet, not from
                            // bRxData. It sits after the header and the echoed command name, and
                            // because the echo equals the request, its length is
                            // bCmdBuffer.Length.
                            int ptr = CommonClass.HEADER_SIZE + (int)(bCmdBuffer.Length);

                            // An echo with no payload returns -999, and the finally block still
                            // releases the semaphore.
                            if (rxSize == 0)
                                return -999;

                            // The first four payload bytes hold the controller's result as an
                            // Int32 in host byte order.
                            ret = BitConverter.ToInt32(bTxBuffer, ptr);

                            // A zero result while m_bRunning is set, as just updated by
                            // ParsePacket, is reported to the caller as 1.
                            if (ret == 0 && m_bRunning)
                                ret = 1;
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR") == 0 )
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                        else
                            ret = -38;
                    }
                    else
                        ret = -9;
                }
                else
                    ret = -1;
            }
            catch
            {
                // Timeouts, socket failures and unparsable ERR text all become -1.
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return ret;
        }



        // 알람 히스토리 정보 가져오기
        public int READ_alm_history(ushort AlarmIndex, ushort AlarmLength, out ushort AlarmCount, out ushort[] AlarmCode,
            out ushort[] AlarmDataLen, out ushort[,] AlarmData, out string[] AlarmMsg, out string[] AlarmDateTime)
        {
            bool loop = false; ;
            // Reads AlarmLength alarms starting at AlarmIndex with R_ALARMHISTORY_RANGE and
            // decodes each 64-byte message into a string. It returns 0, -17 for a range outside
            // the history, an ERR code, or a negative local code.
            Int32 ret = 0;
            UInt32 cnt = 0;
            // Alarm types are decoded into this local array only so the walk through each record
            // stays aligned. This overload does not return them.
            ushort[] AlarmType = null;

            AlarmCount = 0;
            AlarmCode = null;
            AlarmDataLen = null;
            AlarmData = null;
            AlarmMsg = null;
            AlarmDateTime = null;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            // The current history length is queried first, outside CMDSemaphore, and a failure is
            // returned as it is.
            ret = READ_history_alarm_count(out cnt);
            if (ret == 0)
            {
                // cnt is unsigned, so cnt - 1 wraps to UInt32.MaxValue when cnt is 0, and then
                // only the two length tests can reject. Example: cnt 10, AlarmIndex 8 and
                // AlarmLength 3 give 11 > 10 and -17, while index 9 with length 1 passes.
                if (AlarmIndex > (cnt - 1) || AlarmLength > cnt || (AlarmIndex + AlarmLength) > cnt)
                    return -17; // 정상이 아닌 경우 에러 ...
            }
            else
                return ret;

            CommonClass cc = new CommonClass();
            try
            {
                // The semaphore is taken only after the count query has returned.
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    String sCmd = "R_ALARMHISTORY_RANGE";
                    byte[] bTxBuffer = new byte[4 * 1000]; // 4K
                    byte[] bCmdBuffer = new byte[512];
                    byte[] bTxData = new byte[2 * 1024];
                    byte[] bRxCmd = new byte[512];
                    byte[] bRxData = new byte[2 * 1024];
                    byte[] bData = null ;
                    ushort cmdLen = 0;
                    ushort rxSize = 0;
                    uint reqSize = 0;
                    uint recvSize = 0;
                    uint totalSize = 0;
                    int nTxSize = 0;

                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    Array.Clear(bCmdBuffer, 0, bCmdBuffer.Length);
                    bCmdBuffer = System.Text.Encoding.ASCII.GetBytes(sCmd);
                    Array.Clear(bTxData, 0, bTxData.Length);
                    // The request payload is AlarmIndex followed by AlarmLength, two bytes each in
                    // BitConverter's host byte order. rxSize counts the bytes written and ends at
                    // 4, which MakePacket receives as the data length.
                    Array.Copy(BitConverter.GetBytes(AlarmIndex), 0, bTxData, rxSize, sizeof(ushort));
                    rxSize += sizeof(ushort);
                    Array.Copy(BitConverter.GetBytes(AlarmLength), 0, bTxData, rxSize, sizeof(ushort));
                    rxSize += sizeof(ushort);

                    nTxSize = cc.MakePacket(bTxBuffer, bCmdBuffer, (ushort)bCmdBuffer.Length, bTxData, 0, 0, rxSize);
                    ns.Write(bTxBuffer, 0, nTxSize);

                    // 2. Process
                    if (ns.Read(bTxBuffer, 0, (4 * 1000)) > MinPacketSize)
                    {
                        // Parsing overwrites rxSize with the reply's payload size.
                        cc.ParsePacket(
                            bTxBuffer,
                            bRxCmd,
                            ref cmdLen,
                            bRxData,
                            ref reqSize,
                            ref recvSize,
                            ref rxSize,
                            out mAlarm,
                            out mResetAct,
                            out m_bRunning
                            );

                        // This is the same 104-byte-record cap as in the full read, checked before
                        // bData is allocated.
                        if (reqSize > ushort.MaxValue * (2 + 2 + 2 + 64 + (7 * 2) + 20))
                            return -1;

                        bData = new byte[reqSize];

                        // Inside this echo branch the ACK and ERR alternatives cannot match,
                        // because the name already equals sCmd. An echo that announces reqSize 0
                        // therefore ends with -38.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd ) == 0 )
                        {
                            // 명령어 확인
                            if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd) == 0 && reqSize != 0)
                            {
                                // The first chunk fills bData from offset 0.
                                Array.Copy(bRxData, 0, bData, totalSize, rxSize);
                                totalSize += rxSize;

                                if (totalSize == reqSize)
                                    loop = true;
                                else // 다음 패킷이 있는 경우에 ACK를 보낸다.
                                    cc.CmdACK(ns);

                                // This is the same chunk loop as in the full read: append, ACK
                                // while bytes are missing, and stop on the total, a zero-size ACK,
                                // ERR, an unknown reply or a short read.
                                while (!loop && totalSize < reqSize)     // 루핑 진입점
                                {
                                    if (ns.Read(bTxBuffer, 0, (4 * 1000)) > MinPacketSize)
                                    {
                                        cc.ParsePacket(
                                            bTxBuffer,
                                            bRxCmd,
                                            ref cmdLen,
                                            bRxData,
                                            ref reqSize,
                                            ref recvSize,
                                            ref rxSize,
                                            out mAlarm,
                                            out mResetAct,
                                            out m_bRunning
                                            );
                                        // Ending on a zero-size ACK keeps ret at 0, so any records
                                        // past totalSize decode from zeros.
                                        if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ACK") == 0 && reqSize == 0)
                                            break;

                                        if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd ) == 0 )
                                        {
                                            Array.Copy(bRxData, 0, bData, totalSize, rxSize);
                                            totalSize += rxSize;
                                            if (totalSize >= reqSize)
                                                loop = true;
                                            else
                                                cc.CmdACK(ns);
                                        }
                                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR") == 0)
                                        {
                                            // The ERR payload is parsed as a decimal code, and
                                            // non-numeric text ends in the catch as -1.
                                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                                            break;
                                        }
                                        else
                                        {
                                            ret = -38;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // -9 marks a short read in the middle of the transfer.
                                        ret = -9;
                                        break;
                                    }
                                }
                            }
                            else if ( String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ACK") == 0)
                                loop = true;
                            else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR") == 0)
                                ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                            else
                                ret = -38;
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR") == 0)
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                        else
                            ret = -38;
                    }
                    else
                        ret = -9;

                    // Decoding uses the same 104-byte layout as the full read. AlarmCount comes
                    // from reqSize, not from AlarmLength.
                    if (ret == 0)
                    {
                        // 읽어낸 데이터 개수
                        AlarmCount = (ushort)(reqSize / (2 + 2 + 2 + 64 + (7 * 2) + 20));
                        AlarmType = new ushort[AlarmCount];
                        AlarmCode = new ushort[AlarmCount];
                        AlarmDataLen = new ushort[AlarmCount];
                        AlarmMsg = new string[AlarmCount];
                        AlarmDateTime = new string[AlarmCount];
                        AlarmData = new ushort[AlarmCount, 7];
                        // ptr1 is the byte offset into bData for the current record field.
                        int ptr1 = 0;

                        for (int i = 0; i < AlarmCount; i++)
                        {
                            AlarmType[i] = BitConverter.ToUInt16(bData, ptr1);
                            ptr1 += 2;
                            AlarmCode[i] = BitConverter.ToUInt16(bData, ptr1);
                            ptr1 += 2;
                            AlarmDataLen[i] = BitConverter.ToUInt16(bData, ptr1);
                            ptr1 += 2;
                            for (int j = 0; j < 7; j++)
                            {
                                AlarmData[i, j] = BitConverter.ToUInt16(bData, ptr1);
                                ptr1 += 2;
                            }
                            // This is the 20-byte date-time, cut at its first NUL.
                            AlarmDateTime[i] = System.Text.Encoding.ASCII.GetString(bData, ptr1, 20).Split('\0')[0];
                            ptr1 += 20;
                            // In this overload the 64-byte message becomes ASCII text, cut at its
                            // first NUL. Bytes above 127 come out as '?' under the .NET ASCII
                            // decoder.
                            AlarmMsg[i] = System.Text.Encoding.ASCII.GetString(bData, ptr1, 64).Split('\0')[0];
                            ptr1 += 64;
                        }
                    }
                }
                else
                    ret = -1;
            }
            catch
            {
                // Any exception, including a timeout or malformed ERR text, gives -1.
                ret = -1;
            }
            finally
            {
                // The semaphore is released on all paths, including the oversized-reply return
                // inside the try.
                CMDSemaphore.Release();
            }

            return ret;
        }



        // 알람 히스토리 읽기 (n - ushort []<100><64>)
        public int READ_alm_history(ushort AlarmIndex, ushort AlarmLength, out ushort AlarmCount, out ushort[] AlarmCode,
            out ushort[] AlarmType, out ushort[] AlarmDataLen, out ushort[,] AlarmData, out byte[,] AlarmMsgBytes, out string[] AlarmDateTime)
        {
            bool loop = false; ;
            // This is the same range read as the string overload, but it also returns alarm types
            // and keeps each message as 64 raw bytes.
            Int32 ret = 0;
            UInt32 cnt = 0;

            AlarmType = null;
            AlarmCount = 0;
            AlarmCode = null;
            AlarmDataLen = null;
            AlarmData = null;
            AlarmMsgBytes = null;
            AlarmDateTime = null;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            // The count query and range check match the string overload and run before
            // CMDSemaphore is taken. Example: with cnt 5, AlarmIndex 5 fails the first test
            // because 5 > 4.
            ret = READ_history_alarm_count(out cnt);
            if (ret == 0) {
                if (AlarmIndex > ( cnt - 1) || AlarmLength > cnt || ( AlarmIndex + AlarmLength) > cnt )
                    return -17; // 정상이 아닌 경우 에러 ...
            }
            else
                return ret;

            CommonClass cc = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    String sCmd = "R_ALARMHISTORY_RANGE";
                    byte[] bTxBuffer = new byte[4 * 1000]; // 4K
                    byte[] bCmdBuffer = new byte[512];
                    byte[] bTxData = new byte[2 * 1024];
                    byte[] bRxCmd = new byte[512];
                    byte[] bRxData = new byte[2 * 1024];
                    byte[] bData = null;
                    ushort cmdLen = 0;
                    ushort rxSize = 0;
                    uint reqSize = 0;
                    uint recvSize = 0;
                    int ptr = 0;
                    uint totalSize = 0;
                    int nTxSize = 0;

                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    Array.Clear(bCmdBuffer, 0, bCmdBuffer.Length);
                    bCmdBuffer = System.Text.Encoding.ASCII.GetBytes(sCmd);
                    Array.Clear(bTxData, 0, bTxData.Length);
                    // The request payload is AlarmIndex then AlarmLength, 4 bytes in total, and
                    // rxSize carries that length into MakePacket.
                    Array.Copy(BitConverter.GetBytes(AlarmIndex), 0, bTxData, rxSize, sizeof(ushort));
                    rxSize += sizeof(ushort);
                    Array.Copy(BitConverter.GetBytes(AlarmLength), 0, bTxData, rxSize, sizeof(ushort));
                    rxSize += sizeof(ushort);

                    nTxSize = cc.MakePacket(bTxBuffer, bCmdBuffer, (ushort)bCmdBuffer.Length, bTxData, 0, 0, rxSize);
                    ns.Write(bTxBuffer, 0, nTxSize);

                    // 2. Process
                    if (ns.Read(bTxBuffer, 0, (4 * 1000)) > MinPacketSize)
                    {
                        // Parsing replaces rxSize with the reply's payload size and updates the
                        // shared status fields.
                        cc.ParsePacket(
                            bTxBuffer,
                            bRxCmd,
                            ref cmdLen,
                            bRxData,
                            ref reqSize,
                            ref recvSize,
                            ref rxSize,
                            out mAlarm,
                            out mResetAct,
                            out m_bRunning
                            );

                        // Oversized announcements are rejected before allocation, which keeps
                        // AlarmCount within a ushort.
                        if (reqSize > ushort.MaxValue * (2 + 2 + 2 + 64 + (7 * 2) + 20))
                            return -1;

                        bData = new byte[reqSize];

                        // As in the string overload, an echo that announces reqSize 0 ends with
                        // -38, because the ACK and ERR branches below cannot match an echoed name.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd ) == 0 )
                        {
                            // 명령어 확인
                            if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd) == 0 && reqSize != 0)
                            {
                                // The first chunk lands at offset 0 of bData.
                                Array.Copy(bRxData, 0, bData, totalSize, rxSize);
                                totalSize += rxSize;

                                if (totalSize == reqSize)
                                    loop = true;
                                else // 다음 패킷이 있는 경우에 ACK를 보낸다.
                                    cc.CmdACK(ns);

                                // The chunk loop is shared in form with the other alarm reads.
                                // Each ACK is sent only while totalSize is below reqSize.
                                while (!loop && totalSize < reqSize)     // 루핑 진입점
                                {
                                    if (ns.Read(bTxBuffer, 0, (4 * 1000)) > MinPacketSize)
                                    {
                                        cc.ParsePacket(
                                            bTxBuffer,
                                            bRxCmd,
                                            ref cmdLen,
                                            bRxData,
                                            ref reqSize,
                                            ref recvSize,
                                            ref rxSize,
                                            out mAlarm,
                                            out mResetAct,
                                            out m_bRunning
                                            );
                                        // A zero-size ACK stops the transfer with ret still 0.
                                        if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ACK") == 0 && reqSize == 0)
                                            break;

                                        if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd ) == 0 )
                                        {
                                            Array.Copy(bRxData, 0, bData, totalSize, rxSize);
                                            totalSize += rxSize;
                                            if (totalSize >= reqSize)
                                            {
                                                loop = true;
                                            }
                                            else
                                                cc.CmdACK(ns);
                                        }
                                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR") == 0)
                                        {
                                            // An ERR code is parsed from the ASCII payload.
                                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                                            break;
                                        }
                                        else
                                        {
                                            ret = -38;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // -9 marks a short read in the middle of the transfer.
                                        ret = -9;
                                        break;
                                    }
                                }
                            }
                            else if ( String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ACK") == 0 )
                                loop = true;
                            else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR") == 0 )
                                ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                            else
                                ret = -38;
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR") == 0 )
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                        else
                            ret = -38;
                    }
                    else
                        ret = -9;

                    if (ret == 0)
                    {
                        // The record count comes from reqSize, the same as in the other alarm
                        // reads. For example, 104 bytes give one alarm.
                        AlarmCount = (ushort)(reqSize / (2 + 2 + 2 + 64 + (7 * 2) + 20));
                        AlarmType = new ushort[AlarmCount];
                        AlarmCode = new ushort[AlarmCount];
                        AlarmDataLen = new ushort[AlarmCount];
                        AlarmMsgBytes = new byte[AlarmCount, 64]; // 64 bytes
                        AlarmDateTime = new string[AlarmCount];
                        AlarmData = new ushort[AlarmCount, 7];

                        // i1 is the flat byte offset of row i in AlarmMsgBytes and advances by 64
                        // per alarm.
                        int i1=0;

                        for ( int i = 0; i < AlarmCount; i++ )
                        {
                            AlarmType[i] = BitConverter.ToUInt16(bData, ptr);
                            ptr += 2;
                            AlarmCode[i] = BitConverter.ToUInt16(bData, ptr);
                            ptr += 2;
                            AlarmDataLen[i] = BitConverter.ToUInt16(bData, ptr);
                            ptr += 2;

                            for (int j = 0; j < 7; j++)
                            {
                                AlarmData[i, j] = BitConverter.ToUInt16(bData, ptr);
                                ptr += 2;
                            }
                            // The date-time text is cut at its first NUL within its 20 bytes.
                            AlarmDateTime[i] = System.Text.Encoding.ASCII.GetString(bData, ptr, 20).Split('\0')[0];
                            ptr += 20;

                            // The raw message bytes are copied without any decoding.
                            Buffer.BlockCopy(bData, ptr, AlarmMsgBytes, i1, 64);
                            ptr += 64; // 64 bytes
                            i1 += 64; // 64 bytes
                        }
                    }
                }
                else
                    ret = -1;
            }
            catch
            {
                // Exceptions from I/O, ERR parsing or decoding become -1.
                ret = -1;
            }
            finally
            {
                // The semaphore is released on every path out of the try.
                CMDSemaphore.Release();
            }

            return ret;
        }




        /// <summary> 
        /// 커터 관련 정보 
        /// </summary>
        /// <param name="CuttertTitle"> 제목</param>
        public int READ_cutter_title(out String[] CuttertTitle)
        {
            // Reads cutter column titles with R_CUTTER_TITLE from a single reply packet. It makes
            // no permission check and attempts no multi-packet transfer.
            Int32 ret = 0;

            CuttertTitle = null;

            // A missing endpoint address gives -1 before any I/O.
            if (LocalIP == null || RemoteIP == null)
                return -1;

            CommonClass cc = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    String sCmd = "R_CUTTER_TITLE";
                    // This buffer is 4096 bytes, but each read below asks for at most 4000.
                    byte[] bTxBuffer = new byte[4 * 1024]; // 4K
                    byte[] bCmdBuffer = new byte[512];
                    byte[] bTxData = new byte[2 * 1024];
                    byte[] bRxCmd = new byte[512];
                    byte[] bRxData = new byte[2 * 1024];
                    ushort cmdLen = 0;
                    ushort rxSize = 0;
                    uint reqSize = 0;
                    uint recvSize = 0;
                    int nTxSize = 0;

                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    // 1. Request
                    Array.Clear(bCmdBuffer, 0, bCmdBuffer.Length);
                    bCmdBuffer = System.Text.Encoding.ASCII.GetBytes(sCmd);
                    Array.Clear(bTxData, 0, bTxData.Length);

                    // No parameters are sent.
                    nTxSize = cc.MakePacket(bTxBuffer, bCmdBuffer, (ushort)bCmdBuffer.Length, bTxData, 0, 0, 0);
                    ns.Write(bTxBuffer, 0, nTxSize);

                    // 2. Process
                    if (ns.Read(bTxBuffer, 0, (4 * 1000)) > MinPacketSize)
                    {
                        // One packet carries the whole title table.
                        cc.ParsePacket(
                            bTxBuffer,
                            bRxCmd,
                            ref cmdLen,
                            bRxData,
                            ref reqSize,
                            ref recvSize,
                            ref rxSize,
                            out mAlarm,
                            out mResetAct,
                            out m_bRunning
                            );


                        if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd ) == 0)
                        {
                            // Title data is read from the raw packet just past the header and the
                            // echoed command name, not from bRxData.
                            int ptr = CommonClass.HEADER_SIZE + (int)(bCmdBuffer.Length);

                            // An echo with no payload returns -999 after the semaphore is released
                            // in finally.
                            if (rxSize == 0)
                                return -999;
                            if (rxSize > 0)
                            {
                                ushort titleLen = 0;
                                ushort titleCnt = 0;
                                // The layout is the title count and then the width of each title,
                                // both ushorts, followed by titleCnt fixed-width fields. Example:
                                // count 3 and width 16 read three 16-byte fields after the 4-byte
                                // prefix, each cut at its first NUL.
                                titleCnt = BitConverter.ToUInt16(bTxBuffer, ptr); ptr += 2;
                                titleLen = BitConverter.ToUInt16(bTxBuffer, ptr); ptr += 2;

                                // A count of 0 gives an empty array rather than null.
                                CuttertTitle = new String[titleCnt];
                                for (int i = 0; i < titleCnt; i++)
                                {
                                    // A table that runs past the end of bTxBuffer makes GetString
                                    // throw, which ends as -1.
                                    CuttertTitle[i] = System.Text.Encoding.ASCII.GetString(bTxBuffer, ptr, titleLen).Split('\0')[0];
                                    ptr += titleLen;
                                }
                            }
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR" ) == 0)
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                        else
                            ret = -38;
                    }
                    else
                        ret = -9;
                }
                else
                    ret = -1;
            }
            catch
            {
                // Timeouts, socket errors and malformed tables become -1.
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return ret;
        }

        public int READ_cutter_count(out ushort cutter_count)
        {
            // Returns the cutter count reported by R_CUTTERCOUNT. READ_cutter calls this before
            // its own exchange to validate the requested range.
            Int32 ret = 0;

            cutter_count = 0;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            CommonClass cc = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    String sCmd = "R_CUTTERCOUNT";
                    byte[] bTxBuffer = new byte[4 * 1024]; // 4K
                    byte[] bCmdBuffer = new byte[512];
                    byte[] bTxData = new byte[2 * 1024];
                    byte[] bRxCmd = new byte[512];
                    byte[] bRxData = new byte[2 * 1024];
                    ushort cmdLen = 0;
                    ushort rxSize = 0;
                    uint reqSize = 0;
                    uint recvSize = 0;
                    int nTxSize = 0;

                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    // 1. Request
                    Array.Clear(bCmdBuffer, 0, bCmdBuffer.Length);
                    bCmdBuffer = System.Text.Encoding.ASCII.GetBytes(sCmd);
                    Array.Clear(bTxData, 0, bTxData.Length);

                    // The request carries an empty data section.
                    nTxSize = cc.MakePacket(bTxBuffer, bCmdBuffer, (ushort)bCmdBuffer.Length, bTxData, 0, 0, 0);
                    ns.Write(bTxBuffer, 0, nTxSize);

                    // 2. Process
                    if (ns.Read(bTxBuffer, 0, (4 * 1000)) > MinPacketSize)
                    {
                        cc.ParsePacket(
                            bTxBuffer,
                            bRxCmd,
                            ref cmdLen,
                            bRxData,
                            ref reqSize,
                            ref recvSize,
                            ref rxSize,
                            out mAlarm,
                            out mResetAct,
                            out m_bRunning
                            );


                        if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd ) == 0 )
                        {
                            // The count is the first ushort after the header and the echoed
                            // command name in the raw packet.
                            int ptr = CommonClass.HEADER_SIZE + (int)(bCmdBuffer.Length);

                            // An echo without payload returns -999 and leaves cutter_count at 0.
                            if (rxSize == 0)
                                return -999;

                            cutter_count = BitConverter.ToUInt16(bTxBuffer, ptr); ptr += 2;
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR" ) == 0 )
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                        else
                            ret = -38;
                    }
                    else
                        ret = -9;
                }
                else
                    ret = -1;
            }
            catch
            {
                // Any exception, including a read timeout, becomes -1.
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return ret;
        }

        // Unit = 0 : line 1
        // Unit = 1 : line 2
        public int READ_cutter(ushort Unit, ushort Index, ushort Length, out double[,] CutterData)
        {
            // Reads Length cutters starting at Index from line Unit as a table of doubles, one row
            // per cutter and one column per register. The reply is gathered over as many packets
            // as the header announces.
            Int32 ret = 0;
            // max .. 128 register x 2 + 4096
            byte[] cutter_dump = null;
            bool loop = false;
            // max_data_size is 128*128*8 + 2 = 131,074 bytes: a 2-byte register count plus room
            // for 128 cutters of 128 doubles each.
            uint max_data_size = (uint)(128 * 128 * sizeof(double) + sizeof(ushort)); // max 128 tool  x 128 register (충분)
            ushort cutter_cnt = 0;

            CutterData = null;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            // 1. Tool Count
            ret = READ_cutter_count(out cutter_cnt);
            // The count query runs before CMDSemaphore is taken, and its failure is returned
            // unchanged.
            if (ret != 0)
                return ret;

            // Example: with 20 cutters, Index 18 and Length 3 reach 21 > 20 and return -17. Length
            // 0 and any Unit above 1 are rejected too.
            if (Index >= cutter_cnt || Length == 0 || (Index + Length) > cutter_cnt || Unit > 1)
                return -17;

            // The dump buffer is allocated only after the request has passed validation.
            cutter_dump = new byte[max_data_size];

            CommonClass cc = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    String sCmd = "R_CNCCUTTER";
                    byte[] bTxBuffer = new byte[4 * 1000]; // 4K
                    byte[] bCmdBuffer = new byte[512];
                    byte[] bTxData = new byte[2 * 1024];
                    byte[] bRxCmd = new byte[512];
                    byte[] bRxData = new byte[2 * 1024];
                    ushort cmdLen = 0;
                    ushort rxSize = 0;
                    uint reqSize = 0;
                    uint recvSize = 0;
                    uint totalSize = 0;
                    int nTxSize = 0;

                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    // 1. Request
                    Array.Clear(bCmdBuffer, 0, bCmdBuffer.Length);
                    bCmdBuffer = System.Text.Encoding.ASCII.GetBytes(sCmd);
                    Array.Clear(bTxData, 0, bTxData.Length);

                    // The payload is Unit, Index and Length as three ushorts. rxSize ends at 6 and
                    // is passed as the data length.
                    Array.Copy(BitConverter.GetBytes(Unit), 0, bTxData, rxSize, sizeof(ushort));							rxSize += sizeof(ushort);
                    Array.Copy(BitConverter.GetBytes(Index), 0, bTxData, rxSize, sizeof(ushort));							rxSize += sizeof(ushort);
                    Array.Copy(BitConverter.GetBytes(Length), 0, bTxData, rxSize, sizeof(ushort));							rxSize += sizeof(ushort);

                    // The framed request is written in one call, with nTxSize as its length.
                    nTxSize = cc.MakePacket(bTxBuffer, bCmdBuffer, (ushort)bCmdBuffer.Length, bTxData, 0, 0, rxSize);
                    ns.Write(bTxBuffer, 0, nTxSize);

                    // 2. Process
                    if (ns.Read(bTxBuffer, 0, (4 * 1000)) > MinPacketSize)
                    {
                        // The first reply announces the total dump size in reqSize.
                        cc.ParsePacket(
                            bTxBuffer,
                            bRxCmd,
                            ref cmdLen,
                            bRxData,
                            ref reqSize,
                            ref recvSize,
                            ref rxSize,
                            out mAlarm,
                            out mResetAct,
                            out m_bRunning
                            );

                        // Data is accepted only from an echo with a non-zero total. A bare ACK
                        // ends the exchange with nothing gathered.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd ) == 0 && reqSize != 0) {
                            // Chunks are appended into cutter_dump. A total beyond its 131,074
                            // bytes makes Array.Copy throw, and the catch turns that into -1.
                            Array.Copy(bRxData, 0, cutter_dump, totalSize, rxSize);
                            totalSize += rxSize;

                            if (totalSize == reqSize)
                                loop = true;
                            else // 다음 패킷이 있는 경우에 ACK를 보낸다.
                                cc.CmdACK(ns);

                            // This is the same chunk loop as in the alarm reads: append each
                            // echoed chunk and send an ACK until totalSize reaches reqSize.
                            while (!loop && totalSize < reqSize)     // 루핑 진입점
                            {
                                if (ns.Read(bTxBuffer, 0, (4 * 1000)) > MinPacketSize)
                                {
                                    cc.ParsePacket(
                                        bTxBuffer,
                                        bRxCmd,
                                        ref cmdLen,
                                        bRxData,
                                        ref reqSize,
                                        ref recvSize,
                                        ref rxSize,
                                        out mAlarm,
                                        out mResetAct,
                                        out m_bRunning
                                        );
                                    // A zero-size ACK ends the loop, keeping whatever data has
                                    // arrived so far.
                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ACK") == 0 && reqSize == 0)
                                        break;

                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), sCmd ) == 0 )
                                    {
                                        Array.Copy(bRxData, 0, cutter_dump, totalSize, rxSize);
                                        totalSize += rxSize;
                                        if (totalSize >= reqSize)
                                        {
                                            loop = true;
                                        }
                                        else
                                            cc.CmdACK(ns);
                                    }
                                    else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR" ) == 0 )
                                    {
                                        // The ERR code is parsed from the ASCII payload.
                                        ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                                        break;
                                    }
                                    else
                                    {
                                        ret = -38;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A short read in the middle of the transfer returns -1 here,
                                    // not the -9 used by the alarm reads.
                                    ret = -1;
                                    break;
                                }
                            }
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ACK" ) == 0)
                            loop = true;
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(bRxCmd, 0, cmdLen), "ERR") == 0)
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bRxData, 0, rxSize));
                        else
                            ret = -38;
                    }
                    else
                        ret = -9;

                    // This is checked before ret, so when no bytes arrived the method returns -23
                    // even if ret already holds an ERR code, -38 or -9.
                    if (totalSize == 0)
                        return -23;

                    if (ret == 0)
                    {
                        int i1=0;
                        // The dump starts with the register count per cutter, followed by the
                        // doubles listed cutter by cutter.
                        ushort reg_cnt = BitConverter.ToUInt16(cutter_dump, i1);
                        i1 += 2;

                        // The size is computed in long so that Length * reg_cnt * 8 cannot
                        // overflow int. Example: Length 3 and reg_cnt 40 need 2 + 960 = 962 bytes,
                        // well inside the 131,074-byte buffer. The check is against the buffer's
                        // length, not against totalSize.
                        if (i1 + (long)Length * reg_cnt * 8 > cutter_dump.Length)
                            return -1;

                        // Rows are cutters and columns are registers. Each value is an 8-byte
                        // double read with BitConverter in host byte order.
                        CutterData = new double[Length,reg_cnt];
                        for ( int i = 0; i < Length; i++ ) {
                            for ( int j = 0; j < reg_cnt; j++ ) {
                                CutterData[i ,j] = BitConverter.ToDouble(cutter_dump, i1);
                                i1 += 8;
                            }
                        }
                    }
                }
                else
                    ret = -1;
            }
            catch
            {
                // Any exception, including an over-long reply or a timeout, becomes -1.
                ret = -1;
            }
            finally
            {
                // The semaphore is released on every path, including the returns for -23 and for a
                // dump too short for the table.
                CMDSemaphore.Release();
            }

            return ret;
        }
    }
}
