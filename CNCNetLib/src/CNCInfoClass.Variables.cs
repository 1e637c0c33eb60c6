/*
 * Sends command packets to a remote controller over the class's TCP connection and reads back one
 * reply for each: W_CUTTERMAGA, C_CUTTERMAGA, W_LOCKCUTTERMAGA, W_UNLOCKCUTTERMAGA, R_SYSVAR,
 * R_USERVAR, W_USERVAR, C_USERVAR and R_EQUIPVAR. Two local helpers also scale a value by 25.4 and
 * format a number to a set count of decimals. Every network method follows one pattern: check
 * LocalIP and RemoteIP, hold CMDSemaphore for the whole exchange, build the packet with
 * CommonClass.MakePacket, write it, read the reply, parse it with ParsePacket, and release the
 * semaphore in finally. Each parsed reply also refreshes the shared fields mAlarm, mResetAct and
 * m_bRunning. Results are int codes: the controller's own Int32 result on a matching reply, the
 * number carried by an ERR reply, or the local codes -1, -9, -38 and -999.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        /// <summary>
        /// Sends W_CUTTERMAGA with a 6-byte payload of MagaID, SetID and CutterID, two bytes each
        /// in BitConverter's machine byte order. It returns the controller's result code or one of
        /// the local failure codes.
        /// </summary>
        public int WRITE_magazine_info(UInt16 MagaID, UInt16 SetID, Int16 CutterID)
        {
            // Every path that reaches the final return overwrites res first: a matching reply, an
            // ERR reply, a mismatch, a short read or an exception.
            int res = 0;
            // This check runs before the semaphore is taken, so returning -1 here needs no
            // Release.
            if (LocalIP == null || RemoteIP == null) return -1;
            CommonClass mNetClass = new CommonClass();
            try
            {
                // The semaphore is held until finally, so this write and its reply read do not
                // interleave with another method that also waits on CMDSemaphore for the same
                // stream.
                CMDSemaphore.WaitOne();
                // This -1 is returned from inside try, so finally still releases the semaphore
                // taken just above.
                if (m_TcpClient == null || m_TcpClient.Connected == false) return -1;
                String CMD1 = "W_CUTTERMAGA";
                // SendBUf holds the outgoing packet and is then reused for the incoming reply. The
                // result code is later read straight from it rather than from RecDataBytes.
                Byte[] SendBUf = new Byte[4096], CMD = new Byte[512], DataBytes = new Byte[2048];
                Byte[] RecCMD = new Byte[512], RecDataBytes = new Byte[2048];
                Byte[] ReceiveBuf = new Byte[4096];
                UInt16 RecCMDLen = 0, DataBytesLen = 0;
                UInt32 ResCode = 0, Options = 0;
                int iSendLength = 0;

                // ReadTimeout makes the Read below throw instead of blocking when the controller
                // stays silent. The exception lands in the catch and becomes -1.
                NetworkStream mTcpClientStream = (NetworkStream)m_TcpClient.GetStream();
                mTcpClientStream.ReadTimeout = mTimeout;
                Array.Clear(CMD, 0, CMD.Length);
                // CMD is replaced by the exact ASCII bytes of CMD1, so CMD.Length is the command
                // length (12 for W_CUTTERMAGA). MakePacket receives that length, and it later
                // locates the result.
                CMD = Encoding.ASCII.GetBytes(CMD1);
                Array.Clear(DataBytes, 0, DataBytes.Length);
                // DataBytesLen doubles as the write offset: the three fields go to offsets 0, 2
                // and 4, and the length ends at 6.
                Array.Copy(BitConverter.GetBytes(MagaID), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                Array.Copy(BitConverter.GetBytes(SetID), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                Array.Copy(BitConverter.GetBytes(CutterID), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                // The two zeros are passed unchanged by every method in this file. The return
                // value is the count of bytes in SendBUf to write.
                iSendLength = mNetClass.MakePacket(SendBUf, CMD, (UInt16)CMD.Length, DataBytes, 0, 0, DataBytesLen);

                mTcpClientStream.Write(SendBUf, 0, iSendLength);

                // A single Read of at most 4000 bytes fills SendBUf. The reply must be longer than
                // MinPacketSize, otherwise the method returns -9 without parsing.
                if (mTcpClientStream.Read(SendBUf, 0, 4000) > MinPacketSize)
                {
                    // After this call, RecCMDLen and DataBytesLen are treated as the reply's
                    // command and data lengths, so the request length in DataBytesLen is
                    // overwritten. The out arguments refresh mAlarm, mResetAct and m_bRunning on
                    // every parsed reply.
                    mNetClass.ParsePacket(SendBUf, RecCMD, ref RecCMDLen, RecDataBytes, ref ResCode, ref Options, ref DataBytesLen, out mAlarm, out mResetAct, out m_bRunning);
                    // The reply counts as a normal answer only when its command name equals,
                    // case-sensitively, the command just sent.
                    if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), CMD1) == 0)//正常回覆
                    {
                        // The Int32 result sits right after the fixed header and the echoed
                        // command name, for example at HEADER_SIZE + 12 for W_CUTTERMAGA.
                        int iReadIndex = CommonClass.HEADER_SIZE + CMD.Length;
                        // A matching reply with no data has no result to read, so -999 is
                        // returned. Returning here still runs finally.
                        if (DataBytesLen == 0) return -999;
                        else
                            res = BitConverter.ToInt32(SendBUf, iReadIndex);
                        iReadIndex += 4;
                    }
                    else if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), "ERR") == 0)//錯誤訊息
                    {
                        // An ERR reply carries its code as ASCII decimal text in the data bytes;
                        // for example, the characters "-5" give -5. Text that is not a number
                        // makes Convert throw, which becomes -1.
                        res = Convert.ToInt32(Encoding.ASCII.GetString(RecDataBytes, 0, DataBytesLen));
                    }
                    else
                        res = -38;//回覆訊息不匹配
                }
                else
                    res = -9;
            }
            catch
            {
                // Any exception gives -1. This includes a Read timeout, a closed stream, or a
                // reply too short for the BitConverter read.
                res = -1;
            }
            finally
            {
                // This runs on every exit once the try is entered, including the early -1 and -999
                // returns.
                CMDSemaphore.Release();
            }
            return res;
        }

        /// <summary>
        /// Sends C_CUTTERMAGA with only MagaID as a 2-byte payload. Reply handling and return codes
        /// are the same as in WRITE_magazine_info.
        /// </summary>
        public int RESET_magazine_info(UInt16 MagaID)
        {
            int res = 0;
            if (LocalIP == null || RemoteIP == null) return -1;
            CommonClass mNetClass = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient == null || m_TcpClient.Connected == false) return -1;
                String CMD1 = "C_CUTTERMAGA";
                Byte[] SendBUf = new Byte[4096], CMD = new Byte[512], DataBytes = new Byte[2048];
                Byte[] RecCMD = new Byte[512], RecDataBytes = new Byte[2048];
                Byte[] ReceiveBuf = new Byte[4096];
                UInt16 RecCMDLen = 0, DataBytesLen = 0;
                UInt32 ResCode = 0, Options = 0;
                int iSendLength = 0;

                NetworkStream mTcpClientStream = (NetworkStream)m_TcpClient.GetStream();
                mTcpClientStream.ReadTimeout = mTimeout;
                Array.Clear(CMD, 0, CMD.Length);
                CMD = Encoding.ASCII.GetBytes(CMD1);
                Array.Clear(DataBytes, 0, DataBytes.Length);
                // The payload is exactly 2 bytes, so MakePacket gets a DataBytesLen of 2.
                Array.Copy(BitConverter.GetBytes(MagaID), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                iSendLength = mNetClass.MakePacket(SendBUf, CMD, (UInt16)CMD.Length, DataBytes, 0, 0, DataBytesLen);

                mTcpClientStream.Write(SendBUf, 0, iSendLength);

                if (mTcpClientStream.Read(SendBUf, 0, 4000) > MinPacketSize)
                {
                    mNetClass.ParsePacket(SendBUf, RecCMD, ref RecCMDLen, RecDataBytes, ref ResCode, ref Options, ref DataBytesLen, out mAlarm, out mResetAct, out m_bRunning);
                    if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), CMD1) == 0)//正常回覆
                    {
                        // C_CUTTERMAGA is also 12 bytes long, so the result is at HEADER_SIZE +
                        // 12.
                        int iReadIndex = CommonClass.HEADER_SIZE + CMD.Length;
                        if (DataBytesLen == 0) return -999;
                        else
                            res = BitConverter.ToInt32(SendBUf, iReadIndex);
                        iReadIndex += 4;
                    }
                    else if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), "ERR") == 0)//錯誤訊息
                    {
                        res = Convert.ToInt32(Encoding.ASCII.GetString(RecDataBytes, 0, DataBytesLen));
                    }
                    else
                        res = -38;//回覆訊息不匹配
                }
                else
                    res = -9;
            }
            catch
            {
                res = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return res;
        }

        /// <summary>
        /// Sends W_LOCKCUTTERMAGA with MagaID and SetID as a 4-byte payload. The flow and return
        /// codes otherwise match WRITE_magazine_info.
        /// </summary>
        public int WRITE_lock_magazine(UInt16 MagaID, UInt16 SetID)
        {
            int res = 0;
            if (LocalIP == null || RemoteIP == null) return -1;
            CommonClass mNetClass = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient == null || m_TcpClient.Connected == false) return -1;
                String CMD1 = "W_LOCKCUTTERMAGA";
                Byte[] SendBUf = new Byte[4096], CMD = new Byte[512], DataBytes = new Byte[2048];
                Byte[] RecCMD = new Byte[512], RecDataBytes = new Byte[2048];
                Byte[] ReceiveBuf = new Byte[4096];
                UInt16 RecCMDLen = 0, DataBytesLen = 0;
                UInt32 ResCode = 0, Options = 0;
                int iSendLength = 0;

                NetworkStream mTcpClientStream = (NetworkStream)m_TcpClient.GetStream();
                mTcpClientStream.ReadTimeout = mTimeout;
                Array.Clear(CMD, 0, CMD.Length);
                CMD = Encoding.ASCII.GetBytes(CMD1);
                Array.Clear(DataBytes, 0, DataBytes.Length);
                Array.Copy(BitConverter.GetBytes(MagaID), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                // SetID goes at offset 2, so DataBytesLen ends at 4.
                Array.Copy(BitConverter.GetBytes(SetID), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                iSendLength = mNetClass.MakePacket(SendBUf, CMD, (UInt16)CMD.Length, DataBytes, 0, 0, DataBytesLen);

                mTcpClientStream.Write(SendBUf, 0, iSendLength);

                if (mTcpClientStream.Read(SendBUf, 0, 4000) > MinPacketSize)
                {
                    mNetClass.ParsePacket(SendBUf, RecCMD, ref RecCMDLen, RecDataBytes, ref ResCode, ref Options, ref DataBytesLen, out mAlarm, out mResetAct, out m_bRunning);
                    if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), CMD1) == 0)//正常回覆
                    {
                        // The result is at HEADER_SIZE + 16, since W_LOCKCUTTERMAGA is 16 bytes
                        // long.
                        int iReadIndex = CommonClass.HEADER_SIZE + CMD.Length;
                        if (DataBytesLen == 0) return -999;
                        else
                            res = BitConverter.ToInt32(SendBUf, iReadIndex);
                        iReadIndex += 4;
                    }
                    else if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), "ERR") == 0)//錯誤訊息
                    {
                        res = Convert.ToInt32(Encoding.ASCII.GetString(RecDataBytes, 0, DataBytesLen));
                    }
                    else
                        res = -38;//回覆訊息不匹配
                }
                else
                    res = -9;
            }
            catch
            {
                res = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return res;
        }

        /// <summary>
        /// Sends W_UNLOCKCUTTERMAGA with the same MagaID and SetID payload as WRITE_lock_magazine;
        /// only the command name differs.
        /// </summary>
        public int WRITE_unlock_magazine(UInt16 MagaID, UInt16 SetID)
        {
            int res = 0;
            if (LocalIP == null || RemoteIP == null) return -1;
            CommonClass mNetClass = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient == null || m_TcpClient.Connected == false) return -1;
                String CMD1 = "W_UNLOCKCUTTERMAGA";
                Byte[] SendBUf = new Byte[4096], CMD = new Byte[512], DataBytes = new Byte[2048];
                Byte[] RecCMD = new Byte[512], RecDataBytes = new Byte[2048];
                Byte[] ReceiveBuf = new Byte[4096];
                UInt16 RecCMDLen = 0, DataBytesLen = 0;
                UInt32 ResCode = 0, Options = 0;
                int iSendLength = 0;

                NetworkStream mTcpClientStream = (NetworkStream)m_TcpClient.GetStream();
                mTcpClientStream.ReadTimeout = mTimeout;
                Array.Clear(CMD, 0, CMD.Length);
                CMD = Encoding.ASCII.GetBytes(CMD1);
                Array.Clear(DataBytes, 0, DataBytes.Length);
                Array.Copy(BitConverter.GetBytes(MagaID), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                Array.Copy(BitConverter.GetBytes(SetID), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                iSendLength = mNetClass.MakePacket(SendBUf, CMD, (UInt16)CMD.Length, DataBytes, 0, 0, DataBytesLen);

                mTcpClientStream.Write(SendBUf, 0, iSendLength);

                if (mTcpClientStream.Read(SendBUf, 0, 4000) > MinPacketSize)
                {
                    mNetClass.ParsePacket(SendBUf, RecCMD, ref RecCMDLen, RecDataBytes, ref ResCode, ref Options, ref DataBytesLen, out mAlarm, out mResetAct, out m_bRunning);
                    if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), CMD1) == 0)//正常回覆
                    {
                        // W_UNLOCKCUTTERMAGA is 18 bytes long, so the result is at HEADER_SIZE +
                        // 18.
                        int iReadIndex = CommonClass.HEADER_SIZE + CMD.Length;
                        if (DataBytesLen == 0) return -999;
                        else
                            res = BitConverter.ToInt32(SendBUf, iReadIndex);
                        iReadIndex += 4;
                    }
                    else if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), "ERR") == 0)//錯誤訊息
                    {
                        res = Convert.ToInt32(Encoding.ASCII.GetString(RecDataBytes, 0, DataBytesLen));
                    }
                    else
                        res = -38;//回覆訊息不匹配
                }
                else
                    res = -9;
            }
            catch
            {
                res = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return res;
        }

        /// <summary>
        /// A purely local conversion with no network use. Unit 0 returns the value unchanged; Unit
        /// 1 divides by 25.4 when Mode is 0 and multiplies when Mode is 1. Any other Unit or Mode
        /// returns -17 with TransferValue at 0. Example: 50.8 with Unit 1 and Mode 0 gives 2, and 2
        /// with Unit 1 and Mode 1 gives 50.8.
        /// </summary>
        public int TransferUnit(float value, UInt16 Unit, UInt16 Mode, out float TransferValue)
        {
            int res = 0;
            // Set first because an out parameter must be assigned on every return, including the
            // -17 ones.
            TransferValue = 0.0f;
            try
            {
                if (Mode == 0)
                {
                    // The division and multiplication run in double, since 25.4 is a double
                    // literal, and are then cast back to float. The result therefore carries float
                    // rounding; for example, 1 becomes about 0.03937008.
                    if (Unit == 0)
                    { TransferValue = value; }
                    else if (Unit == 1)
                    { TransferValue = (float)(value / 25.4); }
                    else return -17;
                }
                else if (Mode == 1)
                {
                    if (Unit == 0)
                    { TransferValue = value; }
                    else if (Unit == 1)
                    { TransferValue = (float)(value * 25.4); }
                    else return -17;
                }
                else
                    return -17;
            }
            catch
            {
                res = -17;
            }
            return res;
        }

        /// <summary>
        /// Double counterpart of the float overload, with the same Unit and Mode rules and the same
        /// -17 code, but without the float cast.
        /// </summary>
        public int TransferUnit(double value, UInt16 Unit, UInt16 Mode, out double TransferValue)
        {
            int res = 0;
            // The float literal 0.0f widens to 0.0 here.
            TransferValue = 0.0f;
            try
            {
                if (Mode == 0)
                {
                    if (Unit == 0)
                    { TransferValue = value; }
                    else if (Unit == 1)
                    { TransferValue = value / 25.4; }
                    else return -17;
                }
                else if (Mode == 1)
                {
                    if (Unit == 0)
                    { TransferValue = value; }
                    else if (Unit == 1)
                    { TransferValue = value * 25.4; }
                    else return -17;
                }
                else
                    return -17;
            }
            catch
            {
                res = -17;
            }
            return res;
        }

        /// <summary>
        /// Formats value with one more decimal than DecPoint asks for, then cuts that last
        /// character off. The shown digits are therefore cut rather than rounded, apart from a
        /// carry from the extra digit. With DecPoint 2, 1.2368 becomes "1.237" and then "1.23",
        /// while 1.2396 becomes "1.240" and then "1.24".
        /// </summary>
        public String TransferToString(double value, UInt16 DecPoint)
        {
            String mValue = "";
            String resValue = "";
            // Values of magnitude 1e10 or more return an empty string before any formatting.
            if (value <= -1e10 || value >= 1e10)
                return resValue;
            try
            {
                // DecPoint 0, 1, 2, 4 and 5 map to f1, f2, f3, f5 and f6. DecPoint 3 and every
                // value above 5 fall to f4, so all of those give three decimals.
                switch (DecPoint)
                {
                    case 0: mValue = value.ToString("f1"); break;
                    case 1: mValue = value.ToString("f2"); break;
                    case 2: mValue = value.ToString("f3"); break;
                    case 4: mValue = value.ToString("f5"); break;
                    case 5: mValue = value.ToString("f6"); break;
                    default: mValue = value.ToString("f4"); break;
                }
                // With DecPoint 0 the decimal separator is removed along with the extra digit: 3.7
                // becomes "3.7" and then "3". Otherwise only the extra digit goes: -0.04 with
                // DecPoint 1 becomes "-0.04" and then "-0.0".
                if (DecPoint != 0)
                    resValue = mValue.Substring(0, mValue.Length - 1);
                else
                    resValue = mValue.Substring(0, mValue.Length - 2);
            }
            catch
            {
                // An exception during formatting gives an empty string, the same result as an
                // out-of-range value.
                resValue = "";
            }
            return resValue;
        }

        /// <summary>
        /// Float counterpart of the double overload, with identical DecPoint mapping and cutting.
        /// The range check uses float literals.
        /// </summary>
        public String TransferToString(float value, UInt16 DecPoint)
        {
            String mValue = "";
            String resValue = "";
            if (value <= -1e10f || value >= 1e10f)
                return resValue;
            try
            {
                switch (DecPoint)
                {
                    case 0: mValue = value.ToString("f1"); break;
                    case 1: mValue = value.ToString("f2"); break;
                    case 2: mValue = value.ToString("f3"); break;
                    case 4: mValue = value.ToString("f5"); break;
                    case 5: mValue = value.ToString("f6"); break;
                    default: mValue = value.ToString("f4"); break;
                }
                if (DecPoint != 0)
                    resValue = mValue.Substring(0, mValue.Length - 1);
                else
                    resValue = mValue.Substring(0, mValue.Length - 2);
            }
            catch
            {
                resValue = "";
            }
            return resValue;
        }

        /// <summary>
        /// Sends R_SYSVAR with an empty payload. On a zero result it unpacks a list of system
        /// variables, then a list of per-axis variables, into the out arrays. All outs are preset
        /// to 0 or null, so the caller gets null arrays back with any failure code.
        /// </summary>
        public int READ_system_variable(out UInt16 SysVarNum, out UInt16 AxisVarNum, out UInt16[] SysVarChannel, out UInt16[] SysVarID, out UInt16[] SysVarType, out byte[,] SysVarValue, out UInt16[] AxisVarChannel, out UInt16[] AxisNum, out UInt16[] AxisVarID, out UInt16[] AxisVarType, out UInt16[,] AxisID, out byte[,,] AxisVarValue)
        {
            int res = 0;
            SysVarNum = 0;
            AxisVarNum = 0;
            SysVarChannel = null; SysVarID = null; SysVarType = null; SysVarValue = null;
            AxisVarChannel = null; AxisNum = null; AxisVarID = null; AxisVarType = null; AxisID = null; AxisVarValue = null;
            // The outs are already assigned, so this early -1 leaves them at 0 and null.
            if (LocalIP == null || RemoteIP == null) return -1;
            CommonClass mNetClass = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                // Returns -1 with all outs still null; finally releases the semaphore.
                if (m_TcpClient == null || m_TcpClient.Connected == false) return -1;
                String CMD1 = "R_SYSVAR";
                Byte[] SendBUf = new Byte[4096], CMD = new Byte[512], DataBytes = new Byte[2048];
                Byte[] RecCMD = new Byte[512], RecDataBytes = new Byte[2048];
                Byte[] ReceiveBuf = new Byte[4096];
                UInt16 RecCMDLen = 0, DataBytesLen = 0;
                UInt32 ResCode = 0, Options = 0;
                int iSendLength = 0;

                NetworkStream mTcpClientStream = (NetworkStream)m_TcpClient.GetStream();
                mTcpClientStream.ReadTimeout = mTimeout;
                Array.Clear(CMD, 0, CMD.Length);
                CMD = Encoding.ASCII.GetBytes(CMD1);
                Array.Clear(DataBytes, 0, DataBytes.Length);
                // The payload is empty, so MakePacket gets a DataBytesLen of 0.
                DataBytesLen = 0;
                iSendLength = mNetClass.MakePacket(SendBUf, CMD, (UInt16)CMD.Length, DataBytes, 0, 0, DataBytesLen);

                mTcpClientStream.Write(SendBUf, 0, iSendLength);

                // Unlike the other methods, this reply is taken through ReadPacket rather than one
                // Read of up to 4000 bytes. SendBUf is passed by ref, so whatever array ReadPacket
                // leaves in it is the one that ParsePacket and the index reads below use.
                if (mNetClass.ReadPacket(mTcpClientStream, ref SendBUf) > MinPacketSize)
                {
                    mNetClass.ParsePacket(SendBUf, RecCMD, ref RecCMDLen, RecDataBytes, ref ResCode, ref Options, ref DataBytesLen, out mAlarm, out mResetAct, out m_bRunning);
                    if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), CMD1) == 0)//正常回覆
                    {
                        // R_SYSVAR is 8 bytes long, so the result is at HEADER_SIZE + 8.
                        int iReadIndex = CommonClass.HEADER_SIZE + CMD.Length;
                        if (DataBytesLen == 0) return -999;
                        else
                            res = BitConverter.ToInt32(SendBUf, iReadIndex);
                        iReadIndex += 4;
                        // The lists are decoded only for a zero result. Any other controller
                        // result is returned with the outs still 0 and null.
                        if (res == 0)
                        {
                            // Two counts follow the result: system entries first, then axis
                            // entries. Everything after them is read in sequence, with iReadIndex
                            // as the cursor.
                            SysVarNum = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                            AxisVarNum = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                            SysVarChannel = new UInt16[SysVarNum];
                            SysVarID = new UInt16[SysVarNum];
                            SysVarType = new UInt16[SysVarNum];
                            // Each system value is kept as 8 raw bytes in its own row. The type
                            // code read alongside it is returned separately and is not applied
                            // here.
                            SysVarValue = new Byte[SysVarNum, 8];
                            // Each system entry is 13 bytes: channel (2), ID (2), type (1 byte,
                            // widened to UInt16) and value (8). For example, 3 entries take 39
                            // bytes after the two counts.
                            for (UInt16 i = 0; i < SysVarNum; i++)
                            {
                                SysVarChannel[i] = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                                SysVarID[i] = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                                SysVarType[i] = SendBUf[iReadIndex]; iReadIndex += 1;
                                // Buffer.BlockCopy counts bytes in the row-major storage of the
                                // [SysVarNum, 8] array, so row i starts at byte i * 8.
                                Buffer.BlockCopy(SendBUf, iReadIndex, SysVarValue, i * 8, 8);
                                iReadIndex += 8;
                            }
                            AxisVarChannel = new UInt16[AxisVarNum];
                            AxisNum = new UInt16[AxisVarNum];
                            AxisVarID = new UInt16[AxisVarNum];
                            AxisVarType = new UInt16[AxisVarNum];
                            // There is room for 9 axes per axis entry. An AxisNum above 9 indexes
                            // past these arrays and throws, and the method returns -1.
                            AxisID = new UInt16[AxisVarNum, 9];
                            AxisVarValue = new Byte[AxisVarNum, 9, 8];
                            // Each axis entry is a 7-byte head followed by 10 bytes per axis. The
                            // head holds the axis count, channel, ID and a one-byte type; each
                            // axis holds an ID (2) and a value (8). For example, AxisNum 3 takes 7
                            // + 30 = 37 bytes.
                            for (UInt16 i = 0; i < AxisVarNum; i++)
                            {
                                // AxisNum comes first in the reply, ahead of the channel, which
                                // differs from the order of the out parameters.
                                AxisNum[i] = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                                AxisVarChannel[i] = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                                AxisVarID[i] = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                                AxisVarType[i] = SendBUf[iReadIndex]; iReadIndex += 1;
                                for (UInt16 j = 0; j < AxisNum[i]; j++)
                                {
                                    AxisID[i, j] = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                                    // The byte offset into the [AxisVarNum, 9, 8] array for row i
                                    // and axis j is (i * 9 + j) * 8; for example, i 1 and j 2 give
                                    // 88. Slots beyond AxisNum[i] keep the zeros of the new array.
                                    Buffer.BlockCopy(SendBUf, iReadIndex, AxisVarValue, (i * 9 + j) * 8, 8);
                                    iReadIndex += 8;
                                }
                            }

                        }
                    }
                    else if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), "ERR") == 0)//錯誤訊息
                    {
                        // ERR text is converted to a number as in the write methods, and all out
                        // arrays stay null.
                        res = Convert.ToInt32(Encoding.ASCII.GetString(RecDataBytes, 0, DataBytesLen));
                    }
                    else
                        res = -38;//回覆訊息不匹配
                }
                else
                    res = -9;
            }
            catch
            {
                // A decode that runs past the end of SendBUf also lands here as -1. This happens
                // when the counts are larger than the reply, and some out arrays may then already
                // be allocated and partly filled.
                res = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return res;
        }

        /// <summary>
        /// Sends R_USERVAR with an empty payload. On a zero result it returns VarNum pairs of
        /// register and value.
        /// </summary>
        public int READ_user_variable(out UInt16 VarNum, out UInt16[] VarReg, out UInt16[] VarValue)
        {
            int res = 0;
            VarNum = 0;
            VarValue = null;
            VarReg = null;
            if (LocalIP == null || RemoteIP == null) return -1;
            CommonClass mNetClass = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient == null || m_TcpClient.Connected == false) return -1;
                String CMD1 = "R_USERVAR";
                Byte[] SendBUf = new Byte[4096], CMD = new Byte[512], DataBytes = new Byte[2048];
                Byte[] RecCMD = new Byte[512], RecDataBytes = new Byte[2048];
                Byte[] ReceiveBuf = new Byte[4096];
                UInt16 RecCMDLen = 0, DataBytesLen = 0;
                UInt32 ResCode = 0, Options = 0;
                int iSendLength = 0;

                NetworkStream mTcpClientStream = (NetworkStream)m_TcpClient.GetStream();
                mTcpClientStream.ReadTimeout = mTimeout;
                Array.Clear(CMD, 0, CMD.Length);
                CMD = Encoding.ASCII.GetBytes(CMD1);
                Array.Clear(DataBytes, 0, DataBytes.Length);
                DataBytesLen = 0;
                iSendLength = mNetClass.MakePacket(SendBUf, CMD, (UInt16)CMD.Length, DataBytes, 0, 0, DataBytesLen);

                mTcpClientStream.Write(SendBUf, 0, iSendLength);

                // Uses a single Read of up to 4000 bytes, not the ReadPacket call used by
                // READ_system_variable.
                if (mTcpClientStream.Read(SendBUf, 0, 4000) > MinPacketSize)
                {
                    mNetClass.ParsePacket(SendBUf, RecCMD, ref RecCMDLen, RecDataBytes, ref ResCode, ref Options, ref DataBytesLen, out mAlarm, out mResetAct, out m_bRunning);
                    if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), CMD1) == 0)//正常回覆
                    {
                        // R_USERVAR is 9 bytes long, so the result is at HEADER_SIZE + 9.
                        int iReadIndex = CommonClass.HEADER_SIZE + CMD.Length;
                        if (DataBytesLen == 0) return -999;
                        else
                            res = BitConverter.ToInt32(SendBUf, iReadIndex);
                        iReadIndex += 4;
                        if (res == 0)
                        {
                            // After the count, each entry is 4 bytes, register then value. For
                            // example, a VarNum of 3 takes 2 + 12 bytes after the result.
                            VarNum = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                            VarValue = new UInt16[VarNum];
                            VarReg = new UInt16[VarNum];
                            for (UInt16 i = 0; i < VarNum; i++)
                            {
                                VarReg[i] = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                                VarValue[i] = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                            }
                        }
                    }
                    else if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), "ERR") == 0)//錯誤訊息
                    {
                        res = Convert.ToInt32(Encoding.ASCII.GetString(RecDataBytes, 0, DataBytesLen));
                    }
                    else
                        res = -38;//回覆訊息不匹配
                }
                else
                    res = -9;
            }
            catch
            {
                // A count larger than the reply can hold makes a BitConverter read throw, which
                // gives -1 here.
                res = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return res;
        }

        /// <summary>
        /// Sends W_USERVAR with Action 0 ahead of VarID and VarReg. WRITE_user_variable_value sends
        /// the same command with Action 1, so that first payload field is the only thing that tells
        /// the two requests apart.
        /// </summary>
        public int WRITE_user_variable_register(UInt16 VarID, UInt16 VarReg)
        {
            int res = 0;
            UInt16 Action = 0;
            if (LocalIP == null || RemoteIP == null) return -1;
            CommonClass mNetClass = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient == null || m_TcpClient.Connected == false) return -1;
                String CMD1 = "W_USERVAR";
                Byte[] SendBUf = new Byte[4096], CMD = new Byte[512], DataBytes = new Byte[2048];
                Byte[] RecCMD = new Byte[512], RecDataBytes = new Byte[2048];
                Byte[] ReceiveBuf = new Byte[4096];
                UInt16 RecCMDLen = 0, DataBytesLen = 0;
                UInt32 ResCode = 0, Options = 0;
                int iSendLength = 0;

                NetworkStream mTcpClientStream = (NetworkStream)m_TcpClient.GetStream();
                mTcpClientStream.ReadTimeout = mTimeout;
                Array.Clear(CMD, 0, CMD.Length);
                CMD = Encoding.ASCII.GetBytes(CMD1);
                Array.Clear(DataBytes, 0, DataBytes.Length);
                // The payload holds Action, VarID and VarReg at offsets 0, 2 and 4, six bytes in
                // all.
                Array.Copy(BitConverter.GetBytes(Action), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                Array.Copy(BitConverter.GetBytes(VarID), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                Array.Copy(BitConverter.GetBytes(VarReg), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                iSendLength = mNetClass.MakePacket(SendBUf, CMD, (UInt16)CMD.Length, DataBytes, 0, 0, DataBytesLen);

                mTcpClientStream.Write(SendBUf, 0, iSendLength);

                if (mTcpClientStream.Read(SendBUf, 0, 4000) > MinPacketSize)
                {
                    mNetClass.ParsePacket(SendBUf, RecCMD, ref RecCMDLen, RecDataBytes, ref ResCode, ref Options, ref DataBytesLen, out mAlarm, out mResetAct, out m_bRunning);
                    if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), CMD1) == 0)//正常回覆
                    {
                        // W_USERVAR is 9 bytes long, so the result is at HEADER_SIZE + 9.
                        int iReadIndex = CommonClass.HEADER_SIZE + CMD.Length;
                        if (DataBytesLen == 0) return -999;
                        else
                            res = BitConverter.ToInt32(SendBUf, iReadIndex);
                        iReadIndex += 4;
                    }
                    else if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), "ERR") == 0)//錯誤訊息
                    {
                        res = Convert.ToInt32(Encoding.ASCII.GetString(RecDataBytes, 0, DataBytesLen));
                    }
                    else
                        res = -38;//回覆訊息不匹配
                }
                else
                    res = -9;
            }
            catch
            {
                res = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return res;
        }

        /// <summary>
        /// Same W_USERVAR request as WRITE_user_variable_register, but with Action 1 and SetValue
        /// in the third field.
        /// </summary>
        public int WRITE_user_variable_value(UInt16 VarID, UInt16 SetValue)
        {
            int res = 0;
            UInt16 Action = 1;
            if (LocalIP == null || RemoteIP == null) return -1;
            CommonClass mNetClass = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient == null || m_TcpClient.Connected == false) return -1;
                String CMD1 = "W_USERVAR";
                Byte[] SendBUf = new Byte[4096], CMD = new Byte[512], DataBytes = new Byte[2048];
                Byte[] RecCMD = new Byte[512], RecDataBytes = new Byte[2048];
                Byte[] ReceiveBuf = new Byte[4096];
                UInt16 RecCMDLen = 0, DataBytesLen = 0;
                UInt32 ResCode = 0, Options = 0;
                int iSendLength = 0;

                NetworkStream mTcpClientStream = (NetworkStream)m_TcpClient.GetStream();
                mTcpClientStream.ReadTimeout = mTimeout;
                Array.Clear(CMD, 0, CMD.Length);
                CMD = Encoding.ASCII.GetBytes(CMD1);
                Array.Clear(DataBytes, 0, DataBytes.Length);
                // Offsets 0, 2 and 4 hold Action (1), VarID and SetValue.
                Array.Copy(BitConverter.GetBytes(Action), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                Array.Copy(BitConverter.GetBytes(VarID), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                Array.Copy(BitConverter.GetBytes(SetValue), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                iSendLength = mNetClass.MakePacket(SendBUf, CMD, (UInt16)CMD.Length, DataBytes, 0, 0, DataBytesLen);

                mTcpClientStream.Write(SendBUf, 0, iSendLength);

                if (mTcpClientStream.Read(SendBUf, 0, 4000) > MinPacketSize)
                {
                    mNetClass.ParsePacket(SendBUf, RecCMD, ref RecCMDLen, RecDataBytes, ref ResCode, ref Options, ref DataBytesLen, out mAlarm, out mResetAct, out m_bRunning);
                    if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), CMD1) == 0)//正常回覆
                    {
                        int iReadIndex = CommonClass.HEADER_SIZE + CMD.Length;
                        if (DataBytesLen == 0) return -999;
                        else
                            res = BitConverter.ToInt32(SendBUf, iReadIndex);
                        iReadIndex += 4;
                    }
                    else if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), "ERR") == 0)//錯誤訊息
                    {
                        res = Convert.ToInt32(Encoding.ASCII.GetString(RecDataBytes, 0, DataBytesLen));
                    }
                    else
                        res = -38;//回覆訊息不匹配
                }
                else
                    res = -9;
            }
            catch
            {
                res = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return res;
        }

        /// <summary>
        /// Sends C_USERVAR with only VarID as a 2-byte payload. Return codes match the other write
        /// methods.
        /// </summary>
        public int DELETE_user_variable(UInt16 VarID)
        {
            int res = 0;
            if (LocalIP == null || RemoteIP == null) return -1;
            CommonClass mNetClass = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient == null || m_TcpClient.Connected == false) return -1;
                String CMD1 = "C_USERVAR";
                Byte[] SendBUf = new Byte[4096], CMD = new Byte[512], DataBytes = new Byte[2048];
                Byte[] RecCMD = new Byte[512], RecDataBytes = new Byte[2048];
                Byte[] ReceiveBuf = new Byte[4096];
                UInt16 RecCMDLen = 0, DataBytesLen = 0;
                UInt32 ResCode = 0, Options = 0;
                int iSendLength = 0;

                NetworkStream mTcpClientStream = (NetworkStream)m_TcpClient.GetStream();
                mTcpClientStream.ReadTimeout = mTimeout;
                Array.Clear(CMD, 0, CMD.Length);
                CMD = Encoding.ASCII.GetBytes(CMD1);
                Array.Clear(DataBytes, 0, DataBytes.Length);
                Array.Copy(BitConverter.GetBytes(VarID), 0, DataBytes, DataBytesLen, 2);
                DataBytesLen += 2;
                iSendLength = mNetClass.MakePacket(SendBUf, CMD, (UInt16)CMD.Length, DataBytes, 0, 0, DataBytesLen);

                mTcpClientStream.Write(SendBUf, 0, iSendLength);

                if (mTcpClientStream.Read(SendBUf, 0, 4000) > MinPacketSize)
                {
                    mNetClass.ParsePacket(SendBUf, RecCMD, ref RecCMDLen, RecDataBytes, ref ResCode, ref Options, ref DataBytesLen, out mAlarm, out mResetAct, out m_bRunning);
                    if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), CMD1) == 0)//正常回覆
                    {
                        // C_USERVAR is 9 bytes long, so the result is at HEADER_SIZE + 9.
                        int iReadIndex = CommonClass.HEADER_SIZE + CMD.Length;
                        if (DataBytesLen == 0) return -999;
                        else
                            res = BitConverter.ToInt32(SendBUf, iReadIndex);
                        iReadIndex += 4;
                    }
                    else if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), "ERR") == 0)//錯誤訊息
                    {
                        res = Convert.ToInt32(Encoding.ASCII.GetString(RecDataBytes, 0, DataBytesLen));
                    }
                    else
                        res = -38;//回覆訊息不匹配
                }
                else
                    res = -9;
            }
            catch
            {
                res = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return res;
        }

        /// <summary>
        /// Sends R_EQUIPVAR. Decoding is the same as in READ_user_variable, a count followed by
        /// register and value pairs; only the command differs.
        /// </summary>
        public int READ_equip_variable(out UInt16 VarNum, out UInt16[] VarReg, out UInt16[] VarValue)
        {
            int res = 0;
            VarNum = 0;
            VarValue = null;
            VarReg = null;
            if (LocalIP == null || RemoteIP == null) return -1;
            CommonClass mNetClass = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient == null || m_TcpClient.Connected == false) return -1;
                String CMD1 = "R_EQUIPVAR";
                Byte[] SendBUf = new Byte[4096], CMD = new Byte[512], DataBytes = new Byte[2048];
                Byte[] RecCMD = new Byte[512], RecDataBytes = new Byte[2048];
                Byte[] ReceiveBuf = new Byte[4096];
                UInt16 RecCMDLen = 0, DataBytesLen = 0;
                UInt32 ResCode = 0, Options = 0;
                int iSendLength = 0;

                NetworkStream mTcpClientStream = (NetworkStream)m_TcpClient.GetStream();
                mTcpClientStream.ReadTimeout = mTimeout;
                Array.Clear(CMD, 0, CMD.Length);
                CMD = Encoding.ASCII.GetBytes(CMD1);
                Array.Clear(DataBytes, 0, DataBytes.Length);
                DataBytesLen = 0;
                iSendLength = mNetClass.MakePacket(SendBUf, CMD, (UInt16)CMD.Length, DataBytes, 0, 0, DataBytesLen);

                mTcpClientStream.Write(SendBUf, 0, iSendLength);

                // As in READ_user_variable, one Read of up to 4000 bytes supplies everything
                // decoded below.
                if (mTcpClientStream.Read(SendBUf, 0, 4000) > MinPacketSize)
                {
                    mNetClass.ParsePacket(SendBUf, RecCMD, ref RecCMDLen, RecDataBytes, ref ResCode, ref Options, ref DataBytesLen, out mAlarm, out mResetAct, out m_bRunning);
                    if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), CMD1) == 0)//正常回覆
                    {
                        // R_EQUIPVAR is 10 bytes long, so the result is at HEADER_SIZE + 10.
                        int iReadIndex = CommonClass.HEADER_SIZE + CMD.Length;
                        if (DataBytesLen == 0) return -999;
                        else
                            res = BitConverter.ToInt32(SendBUf, iReadIndex);
                        iReadIndex += 4;
                        if (res == 0)
                        {
                            // Same layout as READ_user_variable: a 2-byte count, then 4 bytes per
                            // entry.
                            VarNum = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                            VarValue = new UInt16[VarNum];
                            VarReg = new UInt16[VarNum];
                            for (UInt16 i = 0; i < VarNum; i++)
                            {
                                VarReg[i] = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                                VarValue[i] = BitConverter.ToUInt16(SendBUf, iReadIndex); iReadIndex += 2;
                            }
                        }
                    }
                    else if (String.Compare(Encoding.ASCII.GetString(RecCMD, 0, RecCMDLen), "ERR") == 0)//錯誤訊息
                    {
                        res = Convert.ToInt32(Encoding.ASCII.GetString(RecDataBytes, 0, DataBytesLen));
                    }
                    else
                        res = -38;//回覆訊息不匹配
                }
                else
                    res = -9;
            }
            catch
            {
                // Covers timeouts and reads past the end of the buffer. Any arrays assigned before
                // the exception stay assigned in the outs.
                res = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return res;
        }
    }
}
