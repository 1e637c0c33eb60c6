/*
 * Sends single request/reply commands to a controller over the TCP connection held in m_TcpClient,
 * covering per-axis readings, servo and CNC parameter reads and writes, opening and closing a main
 * NC program, and reading or writing a channel's axis table. Each method builds a content body
 * with BitConverter, wraps it with MakePacket, writes it, reads the reply into the same buffer,
 * and decodes fields that follow the echoed command name. CMDSemaphore serialises these exchanges
 * on the shared stream. Every reply goes through ParsePacket, which also assigns the shared
 * mAlarm, mResetAct and m_bRunning fields. Results are the controller's Int32 code or local codes:
 * -1 (no endpoints, no connection or any exception), -9 (short reply), -38 (unexpected reply
 * name), -999 (empty success body), -17 (bad arguments) and -53 (mode refused).
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace CNCNetLib
{
    public partial class CNCInfoClass : System.IDisposable, ICNCInfo
    {
        #region CNC info CMD
        /// <summary>
        /// Sends R_SPINDLE_TEMP with a 2-byte channel and returns the controller's Int32 code,
        /// filling three parallel per-axis arrays from the reply. The out values are preset so that
        /// every early return leaves them defined: the arrays stay null and AxisCount stays 0
        /// unless the reply echoes the command and carries a body.
        /// </summary>
        public int READ_spindle_temperature(UInt16 Channel,  out UInt16 AxisCount, out UInt16[] AxisNr, out bool[] Result, out Int32[] AxisValue)
        {
            int ret = 0;
            string cmd = "R_SPINDLE_TEMP";
            CommonClass obj = new CommonClass();

            AxisValue = null;
            Result = null;
            AxisNr = null;
            AxisCount = 0;

            // This check runs before CMDSemaphore is taken, so the early return has nothing to
            // release.
            if (LocalIP == null || RemoteIP == null) return -1;

            //將含CMD Header、CMD Content 及 End ID的指令字串放進SendBuf et
            byte[] SendData = new byte[4096];        //傳送buffer(Header+CMD+content+END)
            byte[] SendCMD = new byte[512];          //指令buffer
            byte[] SendContent = new byte[2048];     //指令內容buffer(string to array) 

            byte[] rECV = new byte[512];             //回應buffer(CMD part of 回應)
            byte[] recvBuf = new byte[2048];         //回應buffer(CMD content of 回應)
            byte[] RecvData = new byte[4096];        //接收buffer(Header+CMD+content+END)
                        
            UInt16 rECVSize = 0;                     //實際回應CMD的長度
            UInt16 ContentSize = 0;                  //指令內容的長度
            uint reqLID = 0;                         //封包Sequence ID
            uint ackLID = 0;                         //對方的封包Sequence ID

            int SendLen = 0;                         //傳送封包長度
            
            try
            {  
                // Only one exchange at a time may use the shared stream; the finally block
                // releases the semaphore on every path after this point, including the return of
                // -999 from inside the try.
                CMDSemaphore.WaitOne();
                
                if (m_TcpClient != null && m_TcpClient.Connected)
                {                    
                    NetworkStream clientStream = m_TcpClient.GetStream();
                    // mTimeout bounds each Read; when it expires NetworkStream throws an
                    // IOException, which the catch turns into -1.
                    clientStream.ReadTimeout = mTimeout;

                    Array.Clear(SendCMD, 0, SendCMD.Length);
                    SendCMD = System.Text.Encoding.ASCII.GetBytes(cmd);

                    Array.Clear(SendContent, 0, SendContent.Length);
                    // The body is the channel as 2 bytes in the machine's byte order; ContentSize
                    // counts the bytes written so far and is handed to MakePacket as the body
                    // length.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    
                    // MakePacket assembles the packet in SendData and returns its length, which
                    // bounds the Write that follows.
                    SendLen = obj.MakePacket(SendData, SendCMD, (UInt16)SendCMD.Length, SendContent, 0, 0, ContentSize);

                    clientStream.Write(SendData, 0, SendLen);

                    // The reply is read back into SendData, overwriting the request; this single
                    // Read fills at most 4000 bytes and may return fewer than the controller sent.
                    int nRead = clientStream.Read(SendData, 0, 4000);
                    // A reply no longer than MinPacketSize is treated as too short and gives -9.
                    if (nRead > MinPacketSize)
                    {
                        // ParsePacket puts the reply's command name into rECV with its length in
                        // rECVSize and the body into recvBuf, and overwrites ContentSize with the
                        // reply body length. It also assigns mAlarm, mResetAct and m_bRunning, so
                        // every command refreshes these shared fields.
                        obj.ParsePacket(SendData, rECV, ref rECVSize, recvBuf, ref reqLID, ref ackLID, ref ContentSize, out mAlarm, out mResetAct, out m_bRunning);
                        // A reply carrying the same name is the success frame. "ERR" carries an
                        // ASCII decimal code in its body, parsed by Convert.ToInt32, and a
                        // non-numeric body throws and becomes -1. Any other name gives -38.
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), cmd) == 0)
                        {
                            // Fields are decoded from the raw packet in SendData, starting just
                            // past the header and the echoed name; with the 14-character
                            // R_SPINDLE_TEMP the code sits at HEADER_SIZE + 14.
                            int index = CommonClass.HEADER_SIZE + SendCMD.Length;
                            // An empty success body returns -999, and the finally block still
                            // releases the semaphore.
                            if(ContentSize == 0) return -999;
                            // ReadReplyAtLeast is given the bytes received so far and the end
                            // offset of the Int32 code plus UInt16 count (6 bytes); its return
                            // replaces nRead.
                            nRead = ReadReplyAtLeast(clientStream, SendData, nRead, index + 6);

                            ret = BitConverter.ToInt32(SendData, index); index += 4;
                            AxisCount = BitConverter.ToUInt16(SendData, index); index += 2;
                            // Each axis record is 7 bytes: a UInt16 axis number, an Int32 value
                            // and one flag byte. For example, AxisCount 3 needs bytes up to index
                            // + 21.
                            nRead = ReadReplyAtLeast(clientStream, SendData, nRead, index + 7 * AxisCount);
                            AxisNr = new ushort[AxisCount];
                            AxisValue = new int[AxisCount];
                            Result = new bool[AxisCount];

                            // The records are decoded whatever ret holds. Result[i] is true only
                            // when the flag byte is exactly 1, so 2 or 255 both read as false.
                            for (int i = 0; i < AxisCount; i++)
                            {
                                AxisNr[i] = BitConverter.ToUInt16(SendData, index); index += 2;                                
                                AxisValue[i] = BitConverter.ToInt32(SendData, index); index += 4;                                
                                Result[i] = SendData[index] == (byte)1 ? true : false; index += 1;                                
                            }
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), "ERR") == 0)
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(recvBuf, 0, ContentSize));                        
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
                // Any exception ends as -1, the same code as a missing connection. This covers a
                // closed socket, a read timeout, an offset past the buffer and an unparsable ERR
                // body.
                ret = -1;                
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return ret;
        }

        /// <summary>
        /// Sends W_SERPARA_S with a 12-byte body and returns the controller's Int32 code. Before
        /// sending, CheckPermOnWorking must return 0; any other value is passed back to the caller
        /// unchanged.
        /// </summary>
        public int WRITE_single_servo_parameter(Int16 Channel, Int16 AXNr, Int16 GroupID, Int16 ParaID, UInt32 Data)
        {
            int ret = 0;           
            string cmd = "W_SERPARA_S";
            CommonClass obj = new CommonClass();
            
            if (LocalIP == null || RemoteIP == null) return -1;
            // The permission check runs before the semaphore is taken, so a refusal never touches
            // the stream.
            if ((ret = CheckPermOnWorking()) != 0) return ret;

            //將含CMD Header、CMD Content 及 End ID的指令字串放進SendBuf et
            byte[] SendData = new byte[4096];        //傳送buffer(Header+CMD+content+END)
            byte[] SendCMD = new byte[512];          //指令buffer
            byte[] SendContent = new byte[2048];     //指令內容buffer(string to array) 

            byte[] rECV = new byte[512];             //回應buffer(CMD part of 回應)
            byte[] recvBuf = new byte[2048];         //回應buffer(CMD content of 回應)
            byte[] RecvData = new byte[4096];        //接收buffer(Header+CMD+content+END)
            
            UInt16 rECVSize = 0;                     //回應CMD的長度
            UInt16 ContentSize = 0;                  //指令內容的長度
            uint reqLID = 0;                         //封包Sequence ID
            uint ackLID = 0;                         //對方的封包Sequence ID

            int SendLen = 0;                         //傳送封包長度
            
            
            try
            {                
                CMDSemaphore.WaitOne();
                
                if (m_TcpClient != null && m_TcpClient.Connected)
                {                    
                    NetworkStream clientStream = m_TcpClient.GetStream();
                    clientStream.ReadTimeout = mTimeout;

                    Array.Clear(SendCMD, 0, SendCMD.Length);
                    SendCMD = System.Text.Encoding.ASCII.GetBytes(cmd);

                    Array.Clear(SendContent, 0, SendContent.Length);
                    // The body order differs from the parameter order: GroupID, ParaID, Channel
                    // and AXNr at 2 bytes each, then the 4-byte Data, giving ContentSize 12.
                    Array.Copy(BitConverter.GetBytes(GroupID), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    Array.Copy(BitConverter.GetBytes(ParaID), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    Array.Copy(BitConverter.GetBytes(AXNr), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    Array.Copy(BitConverter.GetBytes(Data), 0, SendContent, ContentSize, 4); ContentSize += 4;

                    SendLen = obj.MakePacket(SendData, SendCMD, (UInt16)SendCMD.Length, SendContent, 0, 0, ContentSize);

                    clientStream.Write(SendData, 0, SendLen);

                    // The only field decoded from the reply is the Int32 code right after the
                    // echoed name, so a single Read is all this method uses.
                    if (clientStream.Read(SendData, 0, 4000) > MinPacketSize)
                    {
                        obj.ParsePacket(SendData, rECV, ref rECVSize, recvBuf, ref reqLID, ref ackLID, ref ContentSize, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), cmd) == 0)
                        {
                            int index = CommonClass.HEADER_SIZE + SendCMD.Length;// 代表CMD的固定值(13) + 指令的長度
                            if (ContentSize == 0) return -999;

                            // With the 11-character W_SERPARA_S, the code is read at HEADER_SIZE +
                            // 11.
                            ret = BitConverter.ToInt32(SendData, index); index += 4;
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), "ERR") == 0)
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(recvBuf, 0, ContentSize));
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
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return ret;          
        }

        /// <summary>
        /// Sends R_CNCPARAM_SINGLE with a 10-byte body. When the controller's code is 0, it decodes
        /// the parameter's group, sub-group, channel, axis, type and raw value bytes. Every out
        /// value is preset, so any other result leaves zeros and a null Data.
        /// </summary>
        public int READ_CNCParameter_Single(UInt16 Channel, UInt32 ParaID, Int16 SubItem, Int16 AXNr, out UInt16 GroupID, out Int16 SubGroupID, out Int16 ParaChannel, out Int16 ParaAxis, out Int16 DataType, out UInt16 DataSize, out byte[] Data)
        {
            int ret = 0;
            string cmd = "R_CNCPARAM_SINGLE";
            CommonClass obj = new CommonClass();

            GroupID = 0;SubGroupID = 0;DataType = 0;DataSize = 0;ParaChannel = 0;ParaAxis = 0;Data = null;

            if (LocalIP == null || RemoteIP == null) return -1;

            //將含CMD Header、CMD Content 及 End ID的指令字串放進SendBuf et
            byte[] SendData = new byte[4096];        //傳送buffer(Header+CMD+content+END)
            byte[] SendCMD = new byte[512];          //指令buffer
            byte[] SendContent = new byte[2048];     //指令內容buffer(string to array) 

            byte[] rECV = new byte[512];             //回應buffer(CMD part of 回應)
            byte[] recvBuf = new byte[2048];         //回應buffer(CMD content of 回應)
            byte[] RecvData = new byte[4096];        //接收buffer(Header+CMD+content+END)
            
            UInt16 rECVSize = 0;                     //實際回應CMD的長度
            UInt16 ContentSize = 0;                  //指令內容的長度
            uint reqLID = 0;                         //封包Sequence ID
            uint ackLID = 0;                         //對方的封包Sequence ID

            int SendLen = 0;                         //傳送封包長度           
            
            try
            {                
                CMDSemaphore.WaitOne();
                
                if (m_TcpClient != null && m_TcpClient.Connected)
                {                    
                    NetworkStream clientStream = m_TcpClient.GetStream();
                    clientStream.ReadTimeout = mTimeout;

                    Array.Clear(SendCMD, 0, SendCMD.Length);
                    SendCMD = System.Text.Encoding.ASCII.GetBytes(cmd);

                    Array.Clear(SendContent, 0, SendContent.Length);
                    // Body layout: Channel 2, ParaID 4, SubItem 2, AXNr 2, for ContentSize 10.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    Array.Copy(BitConverter.GetBytes(ParaID), 0, SendContent, ContentSize, 4); ContentSize += 4;
                    Array.Copy(BitConverter.GetBytes(SubItem), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    Array.Copy(BitConverter.GetBytes(AXNr), 0, SendContent, ContentSize, 2); ContentSize += 2;    

                    SendLen = obj.MakePacket(SendData, SendCMD, (UInt16)SendCMD.Length, SendContent, 0, 0, ContentSize);

                    clientStream.Write(SendData, 0, SendLen);

                    if (clientStream.Read(SendData, 0, 4000) > MinPacketSize)
                    {
                        obj.ParsePacket(SendData, rECV, ref rECVSize, recvBuf, ref reqLID, ref ackLID, ref ContentSize, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), cmd) == 0)
                        {
                            int index = CommonClass.HEADER_SIZE + SendCMD.Length;
                            if (ContentSize == 0) return -999;

                            ret = BitConverter.ToInt32(SendData, index); index += 4;
                            // The descriptive fields follow only when the code is 0. A nonzero
                            // code is returned with the outs still at their preset values.
                            if (ret == 0)
                            {
                                // These first 2 bytes are stored in the local ParaID argument,
                                // which is passed by value. Decoding then moves on to GroupID at
                                // index + 2.
                                ParaID = BitConverter.ToUInt16(SendData, index); index += 2;
                                GroupID = BitConverter.ToUInt16(SendData, index); index += 2;
                                SubGroupID = BitConverter.ToInt16(SendData, index); index += 2;
                                ParaChannel = BitConverter.ToInt16(SendData, index); index += 2;
                                ParaAxis = BitConverter.ToInt16(SendData, index); index += 2;
                                // DataType and DataSize are single bytes, so DataSize ranges
                                // 0..255. The value bytes start 12 bytes after the code. For
                                // example, with DataSize 8, Data receives the 8 bytes that begin
                                // 16 bytes past the end of the echoed name.
                                DataType = SendData[index]; index += 1;
                                DataSize = SendData[index]; index += 1;
                                Data = new byte[DataSize];
                                Array.Copy(SendData, index, Data, 0, DataSize);
                            }
                            
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), "ERR") == 0)
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(recvBuf, 0, ContentSize));                        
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
                ret = -1;                
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return ret;
           
        }
        
        /// <summary>
        /// Writes one parameter value given as exactly 32 raw bytes. The preconditions are checked
        /// in order: endpoints set (else -1), Data non-null with length 32 (else -17),
        /// CheckPermOnWorking returning 0, and a mode from READ_status other than 0 or 2 (else
        /// -53). Only then is W_CNCPARAM_SINGLE sent with a 42-byte body.
        /// </summary>
        public int WRITE_CNCParameter_Single(UInt16 Channel, UInt32 ParaID, Int16 SubItem, Int16 AXNr, byte[] Data)
        {
            // BUF_SIZE equals the 32-byte length required of Data, so copying BUF_SIZE bytes never
            // reads past the end of Data.
            const int BUF_SIZE = 32;
            int ret = 0;
            string cmd = "W_CNCPARAM_SINGLE";
            CommonClass obj = new CommonClass();            

            if (LocalIP == null || RemoteIP == null) return -1;
            if (Data == null || Data.Length != 32)
                return -17;
            if ((ret = CheckPermOnWorking()) != 0) return ret;

            string strMainProg, strCurProg, strProgPath;
            int iCurSeq, iMDICur, iMode, iStatus;
            bool bIsAlarm, bIsWorking;
            byte cRestartAct;

            // The result of the status read is not checked. Only the mode decides
            // whether the write may proceed, and values 0 or 2 are refused with -53.
            ret = READ_status(Channel, out strMainProg, out strCurProg, out strProgPath, out iCurSeq, out iMDICur,out iMode, out iStatus, out bIsAlarm, out bIsWorking,out cRestartAct);

            // The status read happens before this method takes CMDSemaphore, so the mode is
            // checked outside the write's own locked section.
            if (iMode == 0 || iMode == 2)
                return -53;

            //將含CMD Header、CMD Content 及 End ID的指令字串放進SendBuf et
            byte[] SendData = new byte[4096];        //傳送buffer(Header+CMD+content+END)
            byte[] SendCMD = new byte[512];          //指令buffer
            byte[] SendContent = new byte[2048];     //指令內容buffer(string to array) 

            byte[] rECV = new byte[512];             //回應buffer(CMD part of 回應)
            byte[] recvBuf = new byte[2048];         //回應buffer(CMD content of 回應)
            byte[] RecvData = new byte[4096];        //接收buffer(Header+CMD+content+END)
            
            UInt16 rECVSize = 0;                     //回應CMD的長度
            UInt16 ContentSize = 0;                  //指令內容的長度
            uint reqLID = 0;                         //封包Sequence ID
            uint ackLID = 0;                         //對方的封包Sequence ID

            int SendLen = 0;                         //傳送封包長度

            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {

                    NetworkStream clientStream = m_TcpClient.GetStream();
                    clientStream.ReadTimeout = mTimeout;

                    Array.Clear(SendCMD, 0, SendCMD.Length);
                    SendCMD = System.Text.Encoding.ASCII.GetBytes(cmd);

                    Array.Clear(SendContent, 0, SendContent.Length);
                    // Body layout: Channel 2, ParaID 4, SubItem 2, AXNr 2, then the 32 Data bytes,
                    // for ContentSize 42.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    Array.Copy(BitConverter.GetBytes(ParaID), 0, SendContent, ContentSize, 4); ContentSize += 4;
                    Array.Copy(BitConverter.GetBytes(SubItem), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    Array.Copy(BitConverter.GetBytes(AXNr), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    Array.Copy(Data, 0, SendContent, ContentSize, BUF_SIZE); ContentSize += BUF_SIZE;                    

                    SendLen = obj.MakePacket(SendData, SendCMD, (UInt16)SendCMD.Length, SendContent, 0, 0, ContentSize);

                    clientStream.Write(SendData, 0, SendLen);

                    if (clientStream.Read(SendData, 0, 4000) > MinPacketSize)
                    {
                        obj.ParsePacket(SendData, rECV, ref rECVSize, recvBuf, ref reqLID, ref ackLID, ref ContentSize, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), cmd) == 0)
                        {
                            int index = CommonClass.HEADER_SIZE + SendCMD.Length;// 代表CMD的固定值(13) + 指令的長度
                            if (ContentSize == 0) return -999;

                            // Only the Int32 code is decoded; for the 17-character
                            // W_CNCPARAM_SINGLE it sits at HEADER_SIZE + 17.
                            ret = BitConverter.ToInt32(SendData, index); index += 4;
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), "ERR") == 0)
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(recvBuf, 0, ContentSize));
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
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return ret;
        }

        /// <summary>
        /// Sends S_WRITE_NC_MAIN with a channel and a file path, then returns the controller's
        /// Int32 code. A null or empty path gives -17. The send goes ahead only when the status
        /// read reports mode 1, else -53. The Channel argument goes into the body, while the mode
        /// gate always looks at channel 0.
        /// </summary>
        public int WRITE_nc_main(UInt16 Channel, string strFilePath)
        {
            int ret = 0;
            string cmd = "S_WRITE_NC_MAIN";
            CommonClass obj = new CommonClass();

            if (LocalIP == null || RemoteIP == null) return -1;
            if (strFilePath == null || strFilePath.Length == 0)
                return -17;

            string strMainProg, strCurProg, strProgPath;
            int iCurSeq, iMDICur, iMode, iStatus;
            bool bIsAlarm, bIsWorking;
            byte cRestartAct;

            // The status is always queried for channel 0, whatever Channel is passed. The open
            // request proceeds only when the mode equals 1.
            ret = READ_status(0, out strMainProg, out strCurProg, out strProgPath, out iCurSeq, out iMDICur, out iMode, out iStatus, out bIsAlarm, out bIsWorking,out cRestartAct);

            if (iMode != 1)
                return -53;

            //將含CMD Header、CMD Content 及 End ID的指令字串放進SendBuf et
            byte[] SendData = new byte[4096];        //傳送buffer(Header+CMD+content+END)
            byte[] SendCMD = new byte[512];          //指令buffer
            byte[] SendContent = new byte[2048];     //指令內容buffer(string to array) 

            byte[] rECV = new byte[512];             //回應buffer(CMD part of 回應)
            byte[] recvBuf = new byte[2048];         //回應buffer(CMD content of 回應)
            byte[] RecvData = new byte[4096];        //接收buffer(Header+CMD+content+END)
            
            UInt16 rECVSize = 0;                     //回應CMD的長度
            UInt16 ContentSize = 0;                  //指令內容的長度
            uint reqLID = 0;                         //封包Sequence ID
            uint ackLID = 0;                         //對方的封包Sequence ID

            int SendLen = 0;                         //傳送封包長度

            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    NetworkStream clientStream = m_TcpClient.GetStream();
                    clientStream.ReadTimeout = mTimeout;

                    // The path is upper-cased with the current culture before encoding, so "o1000"
                    // is sent as "O1000".
                    strFilePath = strFilePath.ToUpper();

                    Array.Clear(SendCMD, 0, SendCMD.Length);
                    SendCMD = System.Text.Encoding.ASCII.GetBytes(cmd);

                    Array.Clear(SendContent, 0, SendContent.Length);
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    // The path bytes use mFileSystemEncoding, not ASCII. They follow the channel
                    // with no length prefix or terminator, so the path length is carried only by
                    // ContentSize; for example, "O1000" in a single-byte encoding gives
                    // ContentSize 2 + 5 = 7.
                    byte[] pathbuf = mFileSystemEncoding.GetBytes(strFilePath);
                    // A path longer than the 2046 bytes left in SendContent makes Array.Copy
                    // throw, and the catch turns that into -1.
                    Array.Copy(pathbuf, 0, SendContent, ContentSize, pathbuf.Length); ContentSize += (UInt16)pathbuf.Length;

                    SendLen = obj.MakePacket(SendData, SendCMD, (UInt16)SendCMD.Length, SendContent, 0, 0, ContentSize);

                    clientStream.Write(SendData, 0, SendLen);

                    if (clientStream.Read(SendData, 0, 4000) > MinPacketSize)
                    {
                        obj.ParsePacket(SendData, rECV, ref rECVSize, recvBuf, ref reqLID, ref ackLID, ref ContentSize, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), cmd) == 0)
                        {
                            int index = CommonClass.HEADER_SIZE + SendCMD.Length;// 代表CMD的固定值(13) + 指令的長度
                            if (ContentSize == 0) return -999;

                            // The only reply field decoded is the Int32 code after the
                            // 15-character echoed name.
                            ret = BitConverter.ToInt32(SendData, index); index += 4;
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), "ERR") == 0)
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(recvBuf, 0, ContentSize));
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
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return ret;
          
        }

        /// <summary>
        /// Sends S_CLOSE_NC_MAIN with only the channel in a 2-byte body and returns the
        /// controller's code. It uses the same channel-0 mode-1 gate as opening a program, so the
        /// gate can refuse with -53 whatever Channel is passed.
        /// </summary>
        public int CLOSE_nc_main(UInt16 Channel)
        {
            int ret = 0;
            string cmd = "S_CLOSE_NC_MAIN";
            CommonClass obj = new CommonClass();

            if (LocalIP == null || RemoteIP == null) return -1;

            string strMainProg, strCurProg, strProgPath;
            int iCurSeq, iMDICur, iMode, iStatus;
            bool bIsAlarm, bIsWorking;
            byte cRestartAct;

            // As with opening, the status is read for channel 0 and must report mode 1,
            // otherwise -53 is returned.
            ret = READ_status(0, out strMainProg, out strCurProg, out strProgPath, out iCurSeq, out iMDICur, out iMode, out iStatus, out bIsAlarm, out bIsWorking,out cRestartAct);

            if (iMode != 1)
                return -53;
            
            //將含CMD Header、CMD Content 及 End ID的指令字串放進SendBuf et
            byte[] SendData = new byte[4096];        //傳送buffer(Header+CMD+content+END)
            byte[] SendCMD = new byte[512];          //指令buffer
            byte[] SendContent = new byte[2048];     //指令內容buffer(string to array) 

            byte[] rECV = new byte[512];             //回應buffer(CMD part of 回應)
            byte[] recvBuf = new byte[2048];         //回應buffer(CMD content of 回應)
            byte[] RecvData = new byte[4096];        //接收buffer(Header+CMD+content+END)

            UInt16 rECVSize = 0;                     //回應CMD的長度
            UInt16 ContentSize = 0;                  //指令內容的長度
            uint reqLID = 0;                         //封包Sequence ID
            uint ackLID = 0;                         //對方的封包Sequence ID

            int SendLen = 0;                         //傳送封包長度

            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    NetworkStream clientStream = m_TcpClient.GetStream();
                    clientStream.ReadTimeout = mTimeout;

                    Array.Clear(SendCMD, 0, SendCMD.Length);
                    SendCMD = System.Text.Encoding.ASCII.GetBytes(cmd);

                    Array.Clear(SendContent, 0, SendContent.Length);                    
                    // The body is just the channel, so ContentSize is 2.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SendContent, ContentSize, 2); ContentSize += 2;                                      

                    SendLen = obj.MakePacket(SendData, SendCMD, (UInt16)SendCMD.Length, SendContent, 0, 0, ContentSize);

                    clientStream.Write(SendData, 0, SendLen);

                    if (clientStream.Read(SendData, 0, 4000) > MinPacketSize)
                    {
                        obj.ParsePacket(SendData, rECV, ref rECVSize, recvBuf, ref reqLID, ref ackLID, ref ContentSize, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), cmd) == 0)
                        {
                            int index = CommonClass.HEADER_SIZE + SendCMD.Length;
                            // An empty success body returns -999; the semaphore is still released
                            // by the finally block.
                            if(ContentSize == 0) return -999;

                            ret = BitConverter.ToInt32(SendData, index); index += 4;
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), "ERR") == 0)
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(recvBuf, 0, ContentSize));                        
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
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return ret;
          
        }
        #endregion

        #region Channel Setting Command
        /// <summary>
        /// Sends R_CHANNEL_SETTING for one channel and, when the code is 0, decodes the channel's
        /// axis entries into five parallel arrays of length AxisNum. The out arrays stay null, and
        /// AxisNum stays 0, for a nonzero code or any failure.
        /// </summary>
        public int READ_channel_setting(ushort Channel, out UInt16 AxisNum, out UInt16[] AxisID, out bool[] IsEnable, out Int16[] AxisTypeID, out Int16[] PortID, out string[] AxisName)
        {
            int ret = 0;
            string cmd = "R_CHANNEL_SETTING";
            CommonClass obj = new CommonClass();

            AxisNum = 0;AxisID = null;IsEnable = null;AxisTypeID = null;PortID = null;AxisName = null;

            if (LocalIP == null || RemoteIP == null) return -1;

            //將含CMD Header、CMD Content 及 End ID的指令字串放進SendBuf et
            byte[] SendData = new byte[4096];        //傳送buffer(Header+CMD+content+END)
            byte[] SendCMD = new byte[512];          //指令buffer
            byte[] SendContent = new byte[2048];     //指令內容buffer(string to array) 

            byte[] rECV = new byte[512];             //回應buffer(CMD part of 回應)
            byte[] recvBuf = new byte[2048];         //回應buffer(CMD content of 回應)
            byte[] RecvData = new byte[4096];        //接收buffer(Header+CMD+content+END)
            
            UInt16 rECVSize = 0;                     //實際回應CMD的長度
            UInt16 ContentSize = 0;                  //指令內容的長度
            uint reqLID = 0;                         //封包Sequence ID
            uint ackLID = 0;                         //對方的封包Sequence ID

            int SendLen = 0;                         //傳送封包長度
                                    
            try
            {                
                CMDSemaphore.WaitOne();
                
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    NetworkStream clientStream = m_TcpClient.GetStream();
                    clientStream.ReadTimeout = mTimeout;

                    Array.Clear(SendCMD, 0, SendCMD.Length);
                    SendCMD = System.Text.Encoding.ASCII.GetBytes(cmd);

                    Array.Clear(SendContent, 0, SendContent.Length);
                    // The request body is the 2-byte channel only.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SendContent, ContentSize, 2); ContentSize += 2;

                    SendLen = obj.MakePacket(SendData, SendCMD, (UInt16)SendCMD.Length, SendContent, 0, 0, ContentSize);

                    clientStream.Write(SendData, 0, SendLen);

                    if (clientStream.Read(SendData, 0, 4000) > MinPacketSize)
                    {
                        obj.ParsePacket(SendData, rECV, ref rECVSize, recvBuf, ref reqLID, ref ackLID, ref ContentSize, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), cmd) == 0)
                        {
                            int index = CommonClass.HEADER_SIZE + SendCMD.Length;
                            if (ContentSize == 0) return -999;

                            // The code comes first, followed by the UInt16 entry count only when
                            // the code is 0.
                            ret = BitConverter.ToInt32(SendData, index); index += 4;
                            
                            if(ret == 0)
                            {
                                // Each entry is 8 bytes: an enable byte, a type byte, an Int16
                                // port and a 4-byte name. For example, AxisNum 11 covers 88 bytes
                                // after the count.
                                AxisNum = BitConverter.ToUInt16(SendData, index); index += 2;
                                AxisID = new ushort[AxisNum];
                                IsEnable = new bool[AxisNum];
                                AxisTypeID = new Int16[AxisNum];
                                PortID = new Int16[AxisNum];
                                AxisName = new String[AxisNum];

                                for (int i = 0; i < AxisNum; i++)
                                {
                                    // The axis number is not in the reply; entries are numbered by
                                    // position, 0 through AxisNum - 1.
                                    AxisID[i] = (ushort)i;
                                    // BitConverter.ToBoolean reads any nonzero byte as true. The
                                    // type is one unsigned byte widened to Int16, so it ranges
                                    // 0..255.
                                    IsEnable[i] = BitConverter.ToBoolean(SendData, index); index += 1;
                                    AxisTypeID[i] = SendData[index]; index += 1;                                    
                                    PortID[i] = BitConverter.ToInt16(SendData, index); index += 2;
                                    // The name is 4 ASCII bytes cut at the first NUL, so "X\0\0\0"
                                    // gives "X", while four non-NUL bytes are kept whole.
                                    AxisName[i] = System.Text.Encoding.ASCII.GetString(SendData, index, 4).Split(new char[] { (char)0x00 })[0]; index += 4;                                  
                                }

                            }
                            
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), "ERR") == 0)
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(recvBuf, 0, ContentSize));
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
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return ret;
        }

        /// <summary>
        /// Validates one axis entry and sends W_CHANNEL_SETTING_S with an 11-byte body, returning
        /// the controller's code. The argument checks run before the endpoint check, so bad
        /// arguments give -17 even without a connection. This method makes no permission or mode
        /// check.
        /// </summary>
        public int WRITE_channel_setting_single(UInt16 Channel, UInt16 AxisID, Boolean IsEnable, Int16 AxisTypeID, Int16 PortID, string AxisName)
        {
            int ret = 0;
            string cmd = "W_CHANNEL_SETTING_S";
            CommonClass obj = new CommonClass();

            // Accepted values: AxisID 0..10, AxisTypeID 0..2, and AxisName non-null with at most 2
            // characters; an empty name is allowed.
            if (AxisID > 10 || AxisTypeID < 0 || AxisTypeID < 0 || AxisTypeID > 2 || AxisName == null || AxisName.Length > 2)
                return -17;

            // PortID must be 0..10 for every axis except AxisID 10, for which any PortID is sent.
            if (AxisID != 10)
                if (PortID < 0 || PortID > 10)
                    return -17;

            if (LocalIP == null || RemoteIP == null) return -1;
           
            //將含CMD Header、CMD Content 及 End ID的指令字串放進SendBuf et
            byte[] SendData = new byte[4096];        //傳送buffer(Header+CMD+content+END)
            byte[] SendCMD = new byte[512];          //指令buffer
            byte[] SendContent = new byte[2048];     //指令內容buffer(string to array) 

            byte[] rECV = new byte[512];             //回應buffer(CMD part of 回應)
            byte[] recvBuf = new byte[2048];         //回應buffer(CMD content of 回應)
            byte[] RecvData = new byte[4096];        //接收buffer(Header+CMD+content+END)
            
            UInt16 rECVSize = 0;                     //回應CMD的長度
            UInt16 ContentSize = 0;                  //指令內容的長度
            uint reqLID = 0;                         //封包Sequence ID
            uint ackLID = 0;                         //對方的封包Sequence ID

            int SendLen = 0;                         //傳送封包長度

            try
            {
                CMDSemaphore.WaitOne();                
                
                if (m_TcpClient != null && m_TcpClient.Connected)
                {                     
                    NetworkStream clientStream = m_TcpClient.GetStream();
                    clientStream.ReadTimeout = mTimeout;

                    Array.Clear(SendCMD, 0, SendCMD.Length);
                    SendCMD = System.Text.Encoding.ASCII.GetBytes(cmd);

                    Array.Clear(SendContent, 0, SendContent.Length);
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    Array.Copy(BitConverter.GetBytes(AxisID), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    // The enable flag takes one byte, 1 or 0, between the 2-byte AxisID and the
                    // 2-byte type.
                    SendContent[ContentSize] = IsEnable? (byte)1 : (byte)0; ContentSize += 1;
                    Array.Copy(BitConverter.GetBytes(AxisTypeID), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    Array.Copy(BitConverter.GetBytes(PortID), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    // The name fills a fixed 2-byte slot; because SendContent was cleared, "Z"
                    // goes out as 'Z',0 and "" as two zeros. ContentSize grows by 2 in every case,
                    // so the body totals 2+2+1+2+2+2 = 11 bytes.
                    if (AxisName.Length > 0) Array.Copy(System.Text.Encoding.ASCII.GetBytes(AxisName), 0, SendContent, ContentSize, AxisName.Length);
                    ContentSize += 2;                    

                    SendLen = obj.MakePacket(SendData, SendCMD, (UInt16)SendCMD.Length, SendContent, 0, 0, ContentSize);

                    clientStream.Write(SendData, 0, SendLen);

                    if (clientStream.Read(SendData, 0, 4000) > MinPacketSize)
                    {
                        obj.ParsePacket(SendData, rECV, ref rECVSize, recvBuf, ref reqLID, ref ackLID, ref ContentSize, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), cmd) == 0)
                        {
                            int index = CommonClass.HEADER_SIZE + SendCMD.Length;// 代表CMD的固定值(13) + 指令的長度
                            if (ContentSize == 0) return -999;
                            // Only the Int32 code is decoded, read right after the 19-character
                            // echoed name.
                            ret = BitConverter.ToInt32(SendData, index); index += 4;
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), "ERR") == 0)
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(recvBuf, 0, ContentSize));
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
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return ret;
          
        }

        /// <summary>
        /// Sends W_CHANNEL_SETTING_A carrying every axis entry of one channel, taking the entry
        /// count from IsEnable. All four arrays must be non-null and equally long, else -17 is
        /// returned, and this check runs before the endpoint check.
        /// </summary>
        public int WRITE_channel_setting_all(UInt16 Channel, Boolean[] IsEnable, Int16[] AxisTypeID, Int16[] PortID, string[] AxisName)
        {
            int ret = 0;
            string cmd = "W_CHANNEL_SETTING_A";
            CommonClass obj = new CommonClass();
            UInt16 AxisNum = 0;

            if (IsEnable == null || AxisTypeID == null || PortID == null || AxisName == null)
                return -17;

            // The array length is cast to ushort and sent as the 2-byte count.
            AxisNum = (ushort)IsEnable.Length;
            if (AxisTypeID.Length != AxisNum || PortID.Length != AxisNum || AxisName.Length != AxisNum)
                return -17;
            
            if (LocalIP == null || RemoteIP == null) return -1;
          
            //將含CMD Header、CMD Content 及 End ID的指令字串放進SendBuf et
            byte[] SendData = new byte[4096];        //傳送buffer(Header+CMD+content+END)
            byte[] SendCMD = new byte[512];          //指令buffer
            byte[] SendContent = new byte[2048];     //指令內容buffer(string to array) 

            byte[] rECV = new byte[512];             //回應buffer(CMD part of 回應)
            byte[] recvBuf = new byte[2048];         //回應buffer(CMD content of 回應)
            byte[] RecvData = new byte[4096];        //接收buffer(Header+CMD+content+END)
            
            UInt16 rECVSize = 0;                     //回應CMD的長度
            UInt16 ContentSize = 0;                  //指令內容的長度
            uint reqLID = 0;                         //封包Sequence ID
            uint ackLID = 0;                         //對方的封包Sequence ID

            int SendLen = 0;                         //傳送封包長度

            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                                       
                    NetworkStream clientStream = m_TcpClient.GetStream();
                    clientStream.ReadTimeout = mTimeout;

                    Array.Clear(SendCMD, 0, SendCMD.Length);
                    SendCMD = System.Text.Encoding.ASCII.GetBytes(cmd);

                    Array.Clear(SendContent, 0, SendContent.Length);
                    Array.Copy(BitConverter.GetBytes(Channel), 0, SendContent, ContentSize, 2); ContentSize += 2;
                    // Body layout: channel 2, count 2, then 7 bytes per axis (enable 1, type 2,
                    // port 2, name 2). For example, 11 axes give 4 + 77 = 81 bytes.
                    Array.Copy(BitConverter.GetBytes(AxisNum), 0, SendContent, ContentSize, 2); ContentSize += 2;

                    for (int i = 0; i < AxisNum; i++)
                    { 
                        if(IsEnable[i])
                        {       
                            //0 ~ 8為實體軸，9~10及主軸
                            if (i < 9)
                            {
                                // Enabled entries at positions 0..8 need AxisTypeID 1 or 2, a
                                // non-null name of at most 2 characters, and PortID 0..10. The
                                // single-axis write also accepts type 0. Enabled entries at
                                // position 9 and up are sent without these checks.
                                if (AxisTypeID[i] < 1 || AxisTypeID[i] > 2 || AxisName[i] == null || AxisName[i].Length > 2)
                                    return -17;
                                if(PortID[i] < 0 || PortID[i] > 10)
                                    return -17;
                            }                        
                        }
                        else
                        {
                            // Disabled entries are overwritten in the caller's own arrays with
                            // type 0, empty name and port -1, so the caller sees these values
                            // after the call.
                            AxisTypeID[i] = 0; AxisName[i] = ""; PortID[i] = -1;                        
                        }

                        SendContent[ContentSize] = IsEnable[i]? (byte)1: (byte)0; ContentSize += 1;
                        Array.Copy(BitConverter.GetBytes(AxisTypeID[i]), 0, SendContent, ContentSize, 2); ContentSize += 2;
                        Array.Copy(BitConverter.GetBytes(PortID[i]), 0, SendContent, ContentSize, 2); ContentSize += 2;
                        // An enabled entry at position 9 or above with a null name throws
                        // NullReferenceException here, which the catch reports as -1; names take
                        // the same zero-padded 2-byte slot as in the single-axis write.
                        if (AxisName[i].Length > 0) Array.Copy(System.Text.Encoding.ASCII.GetBytes(AxisName[i]), 0, SendContent, ContentSize, AxisName[i].Length);
                        ContentSize += 2;                        

                    }

                    SendLen = obj.MakePacket(SendData, SendCMD, (UInt16)SendCMD.Length, SendContent, 0, 0, ContentSize);

                    clientStream.Write(SendData, 0, SendLen);

                    if (clientStream.Read(SendData, 0, 4000) > MinPacketSize)
                    {
                        obj.ParsePacket(SendData, rECV, ref rECVSize, recvBuf, ref reqLID, ref ackLID, ref ContentSize, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), cmd) == 0)
                        {
                            int index = CommonClass.HEADER_SIZE + SendCMD.Length;// 代表CMD的固定值(13) + 指令的長度
                            if (ContentSize == 0) return -999;
                            
                            // The only reply field decoded is the Int32 code after the
                            // 19-character echoed name.
                            ret = BitConverter.ToInt32(SendData, index); index += 4;
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(rECV, 0, rECVSize), "ERR") == 0)
                            ret = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(recvBuf, 0, ContentSize));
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
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return ret;          
        }
        #endregion
    }
}
