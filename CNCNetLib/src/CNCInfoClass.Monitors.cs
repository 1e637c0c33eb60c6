/*
 * Sends single request-and-reply commands to a controller over the TcpClient held in m_TcpClient,
 * and turns each reply into a return code and out values. Every public method runs the same steps.
 * It checks that both addresses are set and takes CMDSemaphore. It builds an ASCII command name
 * plus a small binary payload with CommonClass.MakePacket, writes it, and reads the reply back
 * into the same buffer. CommonClass.ParsePacket then splits the reply and refreshes the shared
 * mAlarm, mResetAct and m_bRunning fields. A reply echoing the request name is decoded field by
 * field from a fixed offset; an ERR reply carries an ASCII error code.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Management;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        /// <summary>
        /// Sends S_Value and F_Value together in one W_SF_ALL request and returns the controller's
        /// status word. It returns -45 when either value is zero or above 60000. It returns -1 when
        /// an address is unset, the client is not connected or anything throws. Other results are
        /// -9 for a short reply, -38 for an unexpected reply name, -999 for a matching reply with
        /// no payload, or the code from an ERR reply.
        /// </summary>
        public int WRITE_SF_setting(uint S_Value, uint F_Value)
        {
            // Every branch below either overwrites this or returns, so the initial 0 is never
            // returned untouched.
            int ret = 0;

            // Both values must lie in 1..60000. For example, S_Value 0 or F_Value 60001 is refused
            // here, before any locking or network work.
            if (!(S_Value!=0 && S_Value<=60000 && F_Value!=0 && F_Value <= 60000))
                return -45;

            // This is checked before taking the semaphore, so a missing address returns at once
            // without waiting on other callers.
            if (LocalIP == null || RemoteIP == null)
                return -1;

            // Provides MakePacket and ParsePacket; a new instance is made for each call.
            CommonClass fn = new CommonClass();            
            try
            {                
                // Held across the write and the read so that this request and its reply are not
                // interleaved with another call's. The matching Release sits in finally, so every
                // exit frees it, including the return -999 inside this try.
                CMDSemaphore.WaitOne();

                // Only an existing, connected client is used; otherwise the call reports -1
                // without touching the stream.
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    // Command name sent on the wire; the reply must echo it exactly to be treated
                    // as a result.
                    string CMD = "W_SF_ALL";
                    // Used twice: MakePacket writes the outgoing packet here, then the reply is
                    // read into this same buffer and the result fields are decoded from it.
                    Byte[] sendBytes = new Byte[4096];
                    Byte[] CMDBytes = new Byte[512];
                    Byte[] sendPayload = new Byte[2048];
                    Byte[] recvCommand = new Byte[512];
                    // Filled by ParsePacket with the reply payload; only the ERR branch reads from
                    // it, while the success branch decodes sendBytes directly.
                    Byte[] recvPayload = new Byte[2048];
                    Byte[] recResultStr = new Byte[4096];

                    ushort commandLength = 0;
                    // First holds the length of the outgoing payload. Once passed by ref to
                    // ParsePacket, it holds the length of the received payload.
                    ushort payloadOffset = 0;
                    uint requestID = 0;
                    uint bodyFormat = 0;
                    // Number of bytes MakePacket placed in sendBytes; exactly that many are
                    // written to the stream.
                    int packetSize = 0;
                    

                    // The stream belongs to m_TcpClient and every method here uses it, which is
                    // why the semaphore is already held at this point.
                    NetworkStream sockStream = m_TcpClient.GetStream();
                    // mTimeout bounds each Read; when it expires the stream throws, and the catch
                    // below turns that into -1.
                    sockStream.ReadTimeout = mTimeout;

                    System.Array.Clear(CMDBytes, 0, CMDBytes.Length);
                    // ASCII bytes of the command name. Its length, 8 for W_SF_ALL, also fixes
                    // where the result begins in the reply.
                    CMDBytes = Encoding.ASCII.GetBytes(CMD);

                    // Zeroes the payload region so that only the bytes copied below carry data.
                    System.Array.Clear(sendPayload, 0, sendPayload.Length);
                    
                    // Copy 'S_Value' and 'F_Value' to 'sendPayload' buffer
                    System.Array.Copy(System.BitConverter.GetBytes(S_Value), 0, sendPayload, payloadOffset, 4);
                    // Payload layout is S then F, four bytes each in BitConverter's native byte
                    // order. payloadOffset therefore ends at 8 and goes to MakePacket as the
                    // payload length.
                    payloadOffset += 4;

                    System.Array.Copy(System.BitConverter.GetBytes(F_Value), 0, sendPayload, payloadOffset, 4);
                    payloadOffset += 4;

                    //  Make packet
                    packetSize = fn.MakePacket(sendBytes, CMDBytes, (ushort)CMDBytes.Length, sendPayload, 0, 0, payloadOffset);

                    // Send Packet
                    sockStream.Write(sendBytes, 0, packetSize);

                    // Receive Packet
                    if (sockStream.Read(sendBytes, 0, 4000) > MinPacketSize)
                    {
                        // Reached only when the single Read returned more than MinPacketSize
                        // bytes; a shorter or empty read falls through to -9. ParsePacket extracts
                        // the reply name, its length and its payload. It also overwrites mAlarm,
                        // mResetAct and m_bRunning from this reply.
                        fn.ParsePacket(sendBytes, recvCommand, ref commandLength, recvPayload, ref requestID, ref bodyFormat, ref payloadOffset, out mAlarm, out mResetAct, out m_bRunning);
                        // A reply echoing the request name carries a real result. Because the two
                        // names are equal, the reply's name has the same length as CMDBytes, which
                        // keeps the offset computed below valid.
                        if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), CMD) == 0)
                        {
                            // The result starts right after the header and the echoed command
                            // name, here HEADER_SIZE plus 8 bytes.
                            int sendOffset = (CommonClass.HEADER_SIZE + CMDBytes.Length);
                            // A matching reply with no payload has no status word to read.
                            // Returning here still runs the finally block.
                            if(payloadOffset==0)
                                return -999;

                            // The first four payload bytes are the controller's status for the
                            // write, returned to the caller unchanged.
                            ret = System.BitConverter.ToInt32(sendBytes, sendOffset);
                            sendOffset += 4;                            
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), "ERR") == 0)
                        {
                            // An ERR reply holds the error code as ASCII digits in its payload;
                            // for example, the text -20 becomes -20. Non-numeric text throws, and
                            // the catch turns it into -1.
                            ret = System.Convert.ToInt32(Encoding.ASCII.GetString(recvPayload, 0, payloadOffset));
                        }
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
                // Any exception, such as a read timeout, a closed socket or an unparsable ERR
                // code, is reported as -1; the specific cause is not kept.
                ret = -1;                
            }
            finally
            {                
                // Runs on every path after WaitOne, including the early returns inside the try, so
                // the next caller is not blocked.
                CMDSemaphore.Release();
            }

            // The value here is the controller's status, an ERR code, or one of the local codes
            // -1, -9 or -38.
            return ret;
        }

        /// <summary>
        /// Reads the spindle and feed limits with an R_SF_LIMIT request that has no payload. The
        /// four out values stay zero unless a matching reply has status 0. Return codes follow the
        /// same scheme as WRITE_SF_setting.
        /// </summary>
        public int READ_SF_Limit(                                    
                                   out int MinOfS,
                                   out int MaxOfS,
                                   out int MinOfF,
                                   out int MaxOfF)
        {
            int ret = 0;
            
            // out parameters must be assigned before any return, so all four start at 0 and stay 0
            // on every failure path.
            MaxOfF = MinOfF = MaxOfS = MinOfS = 0;


            if (LocalIP == null || RemoteIP == null)
                return -1;

            CommonClass fn = new CommonClass();
            try
            {                
                // Held for the whole exchange so that the reply read below belongs to this
                // request.
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    string CMD = "R_SF_LIMIT";
                    Byte[] sendBytes = new Byte[4096];
                    Byte[] CMDBytes = new Byte[512];
                    Byte[] sendPayload = new Byte[2048];
                    Byte[] recvCommand = new Byte[512];
                    Byte[] recvPayload = new Byte[2048];
                    Byte[] recResultStr = new Byte[4096];

                    ushort commandLength = 0;
                    ushort payloadOffset = 0;
                    // Stays 0 because this request sends only its command name.
                    ushort sendPayloadLength = 0;
                    uint requestID = 0;
                    uint bodyFormat = 0;
                    int packetSize = 0;


                    NetworkStream sockStream = m_TcpClient.GetStream();
                    sockStream.ReadTimeout = mTimeout;

                    System.Array.Clear(CMDBytes, 0, CMDBytes.Length);
                    CMDBytes = Encoding.ASCII.GetBytes(CMD);

                    System.Array.Clear(sendPayload, 0, sendPayload.Length);
                    
                    //  Make packet
                    packetSize = fn.MakePacket(sendBytes, CMDBytes, (ushort)CMDBytes.Length, sendPayload, 0, 0, sendPayloadLength);

                    // Send Packet
                    sockStream.Write(sendBytes, 0, packetSize);

                    // Receive Packet
                    if (sockStream.Read(sendBytes, 0, 4000) > MinPacketSize)
                    {
                        // As in every command here, parsing also refreshes mAlarm, mResetAct and
                        // m_bRunning.
                        fn.ParsePacket(sendBytes, recvCommand, ref commandLength, recvPayload, ref requestID, ref bodyFormat, ref payloadOffset, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), CMD) == 0)
                        {
                            // HEADER_SIZE plus 10 bytes for R_SF_LIMIT.
                            int sendOffset = (CommonClass.HEADER_SIZE + CMDBytes.Length);

                            // Without a payload there is no status word to read, and the limits
                            // stay 0.
                            if (payloadOffset == 0)
                                return -999;

                            // Status word; the limits follow it only when it is 0.
                            ret = System.BitConverter.ToInt32(sendBytes, sendOffset);
                            sendOffset += 4;

                            if (ret == 0)
                            {
                                // Wire order is max S, min S, max F, min F, each a four-byte int,
                                // which differs from the parameter order. For example, with the
                                // status at offset k, max S sits at k+4 and min F at k+16.
                                MaxOfS = System.BitConverter.ToInt32(sendBytes, sendOffset);
                                sendOffset += 4;

                                MinOfS = System.BitConverter.ToInt32(sendBytes, sendOffset);
                                sendOffset += 4;

                                MaxOfF = System.BitConverter.ToInt32(sendBytes, sendOffset);
                                sendOffset += 4;

                                MinOfF = System.BitConverter.ToInt32(sendBytes, sendOffset);
                                sendOffset += 4;  
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), "ERR") == 0)
                        {
                            // ERR text must parse as an integer; on an ERR reply the limits stay
                            // 0.
                            ret = System.Convert.ToInt32(Encoding.ASCII.GetString(recvPayload, 0, payloadOffset));
                        }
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
                // A timeout or socket failure here also leaves the limits at 0, since decoding had
                // not started.
                ret = -1;                

            }
            finally
            {                
                CMDSemaphore.Release();
            }

            return ret;
        }


        /// <summary>
        /// Sends S_KEY_RESET with no payload and returns the controller's status word, or one of
        /// the same local and ERR codes as the other commands.
        /// </summary>
        public int Reset_System()
        {
            int ret = 0;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            CommonClass fn = new CommonClass();            
            try
            {                
                CMDSemaphore.WaitOne();

                // The reset is only written on a connected client; otherwise the result is -1 and
                // nothing is sent.
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {                    
                    string CMD = "S_KEY_RESET";
                    Byte[] sendBytes = new Byte[4096];
                    Byte[] CMDBytes = new Byte[512];
                    Byte[] sendPayload = new Byte[2048];
                    Byte[] recvCommand = new Byte[512];
                    Byte[] recvPayload = new Byte[2048];
                    Byte[] recResultStr = new Byte[4096];

                    ushort commandLength = 0;
                    ushort payloadOffset = 0;
                    ushort sendPayloadLength = 0;
                    uint requestID = 0;
                    uint bodyFormat = 0;
                    int packetSize = 0;


                    NetworkStream sockStream = m_TcpClient.GetStream();
                    sockStream.ReadTimeout = mTimeout;

                    System.Array.Clear(CMDBytes, 0, CMDBytes.Length);
                    CMDBytes = Encoding.ASCII.GetBytes(CMD);

                    System.Array.Clear(sendPayload, 0, sendPayload.Length);

                    //  Make packet
                    packetSize = fn.MakePacket(sendBytes, CMDBytes, (ushort)CMDBytes.Length, sendPayload, 0, 0, sendPayloadLength);

                    // Send Packet
                    sockStream.Write(sendBytes, 0, packetSize);

                    // Receive Packet
                    if (sockStream.Read(sendBytes, 0, 4000) > MinPacketSize)
                    {
                        // After a reset reply, mAlarm, mResetAct and m_bRunning reflect the state
                        // reported in this reply.
                        fn.ParsePacket(sendBytes, recvCommand, ref commandLength, recvPayload, ref requestID, ref bodyFormat, ref payloadOffset, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), CMD) == 0)
                        {
                            // HEADER_SIZE plus 11 bytes for S_KEY_RESET.
                            int sendOffset = (CommonClass.HEADER_SIZE + CMDBytes.Length);

                            if (payloadOffset == 0)
                                return -999;

                            // Only the status word is taken; the reset reply has no other fields
                            // decoded.
                            ret = System.BitConverter.ToInt32(sendBytes, sendOffset);
                            sendOffset += 4;                            
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(Encoding.ASCII.GetString(recvPayload, 0, payloadOffset));
                        }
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
        /// Lists the remote I/O units reported by the controller. The reply holds a count followed
        /// by one enable flag, connect flag and type per unit. RIONum is 0 and all three arrays are
        /// null unless a matching reply has status 0.
        /// </summary>
        public int READ_RIO_MONITOR( out ushort RIONum, out bool[] IsEnable, out bool[] IsConnect, out ushort[] RIOType)
        {
            int ret = 0;

            // Out values start empty so that failure paths hand back null arrays rather than stale
            // data.
            RIONum = 0;
            IsEnable = null;
            IsConnect = null;
            RIOType = null;

            if (LocalIP == null || RemoteIP == null)
                return -1;


            CommonClass fn = new CommonClass();            
            try
            {                
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    string CMD = "S_RIOMONITOR";
                    Byte[] sendBytes = new Byte[4096];
                    Byte[] CMDBytes = new Byte[512];
                    Byte[] sendPayload = new Byte[2048];
                    Byte[] recvCommand = new Byte[512];
                    Byte[] recvPayload = new Byte[2048];
                    Byte[] recResultStr = new Byte[4096];

                    ushort commandLength = 0;
                    ushort payloadOffset = 0;
                    ushort sendPayloadLength = 0;
                    uint requestID = 0;
                    uint bodyFormat = 0;
                    int packetSize = 0;


                    NetworkStream sockStream = m_TcpClient.GetStream();
                    sockStream.ReadTimeout = mTimeout;

                    System.Array.Clear(CMDBytes, 0, CMDBytes.Length);
                    CMDBytes = Encoding.ASCII.GetBytes(CMD);

                    System.Array.Clear(sendPayload, 0, sendPayload.Length);

                    //  Make packet
                    sendPayloadLength = 0;
                    packetSize = fn.MakePacket(sendBytes, CMDBytes, (ushort)CMDBytes.Length, sendPayload, 0, 0, sendPayloadLength);

                    // Send Packet
                    sockStream.Write(sendBytes, 0, packetSize);

                    // Receive Packet
                    if (sockStream.Read(sendBytes, 0, 4000) > MinPacketSize)
                    {
                        fn.ParsePacket(sendBytes, recvCommand, ref commandLength, recvPayload, ref requestID, ref bodyFormat, ref payloadOffset, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), CMD) == 0)
                        {
                            int sendOffset = (CommonClass.HEADER_SIZE + CMDBytes.Length);

                            if (payloadOffset == 0)
                                return -999;

                            // Status word; the unit table is decoded only when it is 0, so a
                            // non-zero status leaves the arrays null.
                            ret = System.BitConverter.ToInt32(sendBytes, sendOffset);
                            sendOffset += 4;


                            if (ret == 0)
                            {
                                // Two-byte unit count right after the status word.
                                RIONum = System.BitConverter.ToUInt16(sendBytes, sendOffset);
                                sendOffset += 2;

                                // All three arrays get RIONum entries, so a count of 0 gives
                                // empty, non-null arrays.
                                IsEnable = new bool[RIONum];
                                IsConnect = new bool[RIONum];
                                RIOType = new ushort[RIONum];

                                // Each unit takes four bytes: enable, connect, then a two-byte
                                // type. For example, RIONum 3 uses 12 bytes after the count.
                                // ToBoolean treats any non-zero byte as true.
                                for (ushort i = 0; i < RIONum; i++)
                                {
                                    IsEnable[i] = System.BitConverter.ToBoolean(sendBytes, sendOffset);
                                    sendOffset += 1;

                                    IsConnect[i] = System.BitConverter.ToBoolean(sendBytes, sendOffset);
                                    sendOffset += 1;

                                    RIOType[i] = System.BitConverter.ToUInt16(sendBytes, sendOffset);
                                    sendOffset += 2;
                                }
                            }                            
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(Encoding.ASCII.GetString(recvPayload, 0, payloadOffset));
                        }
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
        /// Reads per-axis servo status into parallel arrays sharing one index. The arrays cover
        /// channel, axis, connection, servo-on, load, peak, machine coordinate, both home flags and
        /// encoder type. Unlike the other readers, it keeps reading the stream until every byte the
        /// entry count requires is present. Num is 0 and all arrays are null on any failure.
        /// </summary>
        public int READ_SERVO_MONITOR(out ushort Num, 
                                    out short[] Channel,
                                    out short[] AxisID,
                                    out bool[] IsConnect, 
                                    out bool[] IsServoOn, 
                                    out short[] Load, 
                                    out short[] Peak, 
                                    out double[] MechCoord, 
                                    out bool[] IsHome,
                                    out bool[] AbsHomeSet,                                    
                                    out ushort[] EncoderType)
        {
            int ret = 0;

            Num = 0;
            Channel = null;
            AxisID = null;
            IsConnect = null;
            IsServoOn = null;
            Load = null;
            Peak = null;
            MechCoord = null;
            IsHome = null;
            AbsHomeSet = null;
            EncoderType = null;

            if (LocalIP == null || RemoteIP == null)
                return -1;


            CommonClass fn = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    string CMD = "S_SRVOMONITOR";
                    // Bytes held in sendBytes so far. The first Read sets it, and the loop below
                    // adds each further read to it.
                    int recvLen = 0;
                    Byte[] sendBytes = new Byte[4096];
                    Byte[] CMDBytes = new Byte[512];
                    Byte[] sendPayload = new Byte[2048];
                    Byte[] recvCommand = new Byte[512];
                    Byte[] recvPayload = new Byte[2048];
                    Byte[] recResultStr = new Byte[4096];

                    ushort commandLength = 0;
                    ushort payloadOffset = 0;
                    ushort sendPayloadLength = 0;
                    uint requestID = 0;
                    uint bodyFormat = 0;
                    int packetSize = 0;


                    NetworkStream sockStream = m_TcpClient.GetStream();
                    sockStream.ReadTimeout = mTimeout;

                    System.Array.Clear(CMDBytes, 0, CMDBytes.Length);
                    CMDBytes = Encoding.ASCII.GetBytes(CMD);

                    System.Array.Clear(sendPayload, 0, sendPayload.Length);

                    //  Make packet
                    sendPayloadLength = 0;
                    packetSize = fn.MakePacket(sendBytes, CMDBytes, (ushort)CMDBytes.Length, sendPayload, 0, 0, sendPayloadLength);

                    // Send Packet
                    sockStream.Write(sendBytes, 0, packetSize);

                    // Receive Packet
                    if ((recvLen = sockStream.Read(sendBytes, 0, 4000)) > MinPacketSize)
                    {
                        // ParsePacket and the status read work on the first chunk only. The
                        // header, name, status and count must arrive in that chunk; only the entry
                        // table may come later.
                        fn.ParsePacket(sendBytes, recvCommand, ref commandLength, recvPayload, ref requestID, ref bodyFormat, ref payloadOffset, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), CMD) == 0)
                        {
                            int sendOffset = (CommonClass.HEADER_SIZE + CMDBytes.Length);

                            // Returning here still releases the semaphore through finally.
                            if (payloadOffset == 0)
                                return -999;

                            ret = System.BitConverter.ToInt32(sendBytes, sendOffset);
                            sendOffset += 4;                            

                            if (ret == 0)
                            {
                                // Number of entries; each occupies 22 bytes after this count.
                                Num = System.BitConverter.ToUInt16(sendBytes, sendOffset);
                                sendOffset += 2;

                                // Total bytes needed, measured from the buffer start. For example,
                                // with Num 4 the table is 88 bytes, so needLen is HEADER_SIZE + 13
                                // for the name + 4 for the status + 2 for the count + 88.
                                int needLen = sendOffset + Num * 22;
                                // Appends each read after the bytes already held. Each read may
                                // ask for at most 4000 - recvLen bytes, so a table ending past
                                // byte 4000 leads to a zero-length read and -9.
                                while (recvLen < needLen)
                                {
                                    int n = sockStream.Read(sendBytes, recvLen, 4000 - recvLen);
                                    if (n <= 0)
                                    {
                                        // Num is reset so the caller sees no entries. The arrays
                                        // are still null because they are allocated only after
                                        // this loop, and finally releases the semaphore.
                                        Num = 0;
                                        return -9;
                                    }
                                    recvLen += n;
                                }

                                // Created only once all entry bytes are present; Num 0 gives empty
                                // arrays.
                                Channel = new short[Num];
                                AxisID = new short[Num];
                                IsConnect = new bool[Num];
                                IsServoOn = new bool[Num];
                                Load = new short[Num];
                                Peak = new short[Num];
                                MechCoord = new double[Num];
                                IsHome = new bool[Num];
                                AbsHomeSet = new bool[Num];                                
                                EncoderType = new ushort[Num];

                                // Each entry is 22 bytes: channel 2, axis 2, connect 1, servo-on
                                // 1, load 2, peak 2, coordinate 8, home 1, absolute home set 1,
                                // encoder type 2. Any change to this layout must keep the 22 in
                                // needLen in step.
                                for (ushort i = 0; i < Num; i++)
                                {
                                    Channel[i] = System.BitConverter.ToInt16(sendBytes, sendOffset);
                                    sendOffset += 2;

                                    AxisID[i] = System.BitConverter.ToInt16(sendBytes, sendOffset);
                                    sendOffset += 2;

                                    IsConnect[i] = System.BitConverter.ToBoolean(sendBytes, sendOffset);
                                    sendOffset += 1;

                                    IsServoOn[i] = System.BitConverter.ToBoolean(sendBytes, sendOffset);
                                    sendOffset += 1;

                                    Load[i] = System.BitConverter.ToInt16(sendBytes, sendOffset);
                                    sendOffset += 2;

                                    Peak[i] = System.BitConverter.ToInt16(sendBytes, sendOffset);
                                    sendOffset += 2;

                                    // Eight-byte double in native byte order.
                                    MechCoord[i] = System.BitConverter.ToDouble(sendBytes, sendOffset);
                                    sendOffset += 8;

                                    IsHome[i] = System.BitConverter.ToBoolean(sendBytes, sendOffset);
                                    sendOffset += 1;

                                    AbsHomeSet[i] = System.BitConverter.ToBoolean(sendBytes, sendOffset);
                                    sendOffset += 1;


                                    // Last field of the entry; the offset now points at the next
                                    // entry's channel.
                                    EncoderType[i] = System.BitConverter.ToUInt16(sendBytes, sendOffset);
                                    sendOffset += 2;
                                }
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(Encoding.ASCII.GetString(recvPayload, 0, payloadOffset));
                        }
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
        /// Sends a W_HOME_SETTING request for one axis of one channel and returns the controller's
        /// status. The axis check and the permission check run before the address check and before
        /// the semaphore is taken.
        /// </summary>
        public int WRITE_home_setting(            
            ushort Channel,
            ushort AxisID)
        {
            int ret = 0;

            // Axis numbers above 9 are refused with -17; Channel is not range-checked here.
            if (AxisID > 9)
            {
                return -17;
            }

            // Any non-zero result from CheckPermOnWorking is passed back unchanged, and nothing is
            // sent.
            ret = CheckPermOnWorking();
            if (ret != 0)
            {
                return ret;
            }

            if (LocalIP == null || RemoteIP == null)
                return -1;

            CommonClass fn = new CommonClass();
            try
            {
                // Taken only after the axis and permission checks pass, so refused calls never
                // wait on other callers.
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    string CMD = "W_HOME_SETTING";
                    Byte[] sendBytes = new Byte[4096];
                    Byte[] CMDBytes = new Byte[512];
                    Byte[] sendPayload = new Byte[2048];
                    Byte[] recvCommand = new Byte[512];
                    Byte[] recvPayload = new Byte[2048];
                    Byte[] recResultStr = new Byte[4096];

                    ushort commandLength = 0;
                    ushort payloadOffset = 0;
                    ushort sendPayloadLength = 0;
                    uint requestID = 0;
                    uint bodyFormat = 0;
                    int packetSize = 0;


                    NetworkStream sockStream = m_TcpClient.GetStream();
                    sockStream.ReadTimeout = mTimeout;

                    System.Array.Clear(CMDBytes, 0, CMDBytes.Length);
                    CMDBytes = Encoding.ASCII.GetBytes(CMD);

                    System.Array.Clear(sendPayload, 0, sendPayload.Length);

                    // Payload is Channel then AxisID, two bytes each, giving a four-byte payload.
                    System.Array.Copy(BitConverter.GetBytes(Channel), 0, sendPayload, sendPayloadLength, 2);
                    sendPayloadLength += 2;

                    System.Array.Copy(BitConverter.GetBytes(AxisID), 0, sendPayload, sendPayloadLength, 2);
                    sendPayloadLength += 2;


                    //  Make packet
                    packetSize = fn.MakePacket(sendBytes, CMDBytes, (ushort)CMDBytes.Length, sendPayload, 0, 0, sendPayloadLength);

                    // Send Packet
                    sockStream.Write(sendBytes, 0, packetSize);

                    // Receive Packet
                    if (sockStream.Read(sendBytes, 0, 4000) > MinPacketSize)
                    {
                        fn.ParsePacket(sendBytes, recvCommand, ref commandLength, recvPayload, ref requestID, ref bodyFormat, ref payloadOffset, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), CMD) == 0)
                        {
                            // HEADER_SIZE plus 14 bytes for W_HOME_SETTING.
                            int sendOffset = (CommonClass.HEADER_SIZE + CMDBytes.Length);

                            if (payloadOffset == 0)
                                return -999;

                            // Status word of the write; no further fields are decoded.
                            ret = System.BitConverter.ToInt32(sendBytes, sendOffset);
                            sendOffset += 4;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(Encoding.ASCII.GetString(recvPayload, 0, payloadOffset));
                        }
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
        /// Reads two line numbers, LineNum and MDILineNum, with an R_NC_POINT request that has no
        /// payload. Both stay 0 unless a matching reply has status 0.
        /// </summary>
        public int READ_nc_pointer(
                                    out int LineNum,
                                    out int MDILineNum)
        {
            int ret = 0;

            LineNum = 0;
            MDILineNum = 0;
            

            if (LocalIP == null || RemoteIP == null)
                return -1;

            CommonClass fn = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    string CMD = "R_NC_POINT";
                    Byte[] sendBytes = new Byte[4096];
                    Byte[] CMDBytes = new Byte[512];
                    Byte[] sendPayload = new Byte[2048];
                    Byte[] recvCommand = new Byte[512];
                    Byte[] recvPayload = new Byte[2048];
                    Byte[] recResultStr = new Byte[4096];

                    ushort commandLength = 0;
                    ushort payloadOffset = 0;
                    ushort sendPayloadLength = 0;
                    uint requestID = 0;
                    uint bodyFormat = 0;
                    int packetSize = 0;


                    NetworkStream sockStream = m_TcpClient.GetStream();
                    sockStream.ReadTimeout = mTimeout;

                    System.Array.Clear(CMDBytes, 0, CMDBytes.Length);
                    CMDBytes = Encoding.ASCII.GetBytes(CMD);

                    System.Array.Clear(sendPayload, 0, sendPayload.Length);


                    //  Make packet
                    sendPayloadLength = 0;
                    packetSize = fn.MakePacket(sendBytes, CMDBytes, (ushort)CMDBytes.Length, sendPayload, 0, 0, sendPayloadLength);

                    // Send Packet
                    sockStream.Write(sendBytes, 0, packetSize);

                    // Receive Packet
                    if (sockStream.Read(sendBytes, 0, 4000) > MinPacketSize)
                    {
                        fn.ParsePacket(sendBytes, recvCommand, ref commandLength, recvPayload, ref requestID, ref bodyFormat, ref payloadOffset, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), CMD) == 0)
                        {
                            // HEADER_SIZE plus 10 bytes for R_NC_POINT.
                            int sendOffset = (CommonClass.HEADER_SIZE + CMDBytes.Length);

                            if (payloadOffset == 0)
                                return -999;

                            // Status word; the line numbers follow only when it is 0.
                            ret = System.BitConverter.ToInt32(sendBytes, sendOffset);
                            sendOffset += 4;

                            if (ret == 0)
                            {
                                // Two four-byte ints follow the status: LineNum first, then
                                // MDILineNum.
                                LineNum = System.BitConverter.ToInt32(sendBytes, sendOffset);
                                sendOffset += 4;
                                MDILineNum = System.BitConverter.ToInt32(sendBytes, sendOffset);
                                sendOffset += 4;
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(Encoding.ASCII.GetString(recvPayload, 0, payloadOffset));
                        }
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
        /// Reads the system variable monitor with an S_VARMON_SYSVAR request. The reply holds two
        /// counts, then a block of two-byte unsigned values and a block of four-byte floats. Both
        /// counts are 0 and both arrays null on every failure path.
        /// </summary>
        public int READ_Variable_MONITOR_SysVar(out ushort Type0_Num, out ushort Type1_Num,
                                    out ushort[] Type0_Value,                                    
                                    out float[] Type1_Value)
        {
            int ret = 0;

            Type0_Num = 0;
            Type1_Num = 0;
            Type0_Value = null;
            Type1_Value = null;

            if (LocalIP == null || RemoteIP == null)
                return -1;


            CommonClass fn = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    string CMD = "S_VARMON_SYSVAR";
                    Byte[] sendBytes = new Byte[4096];
                    Byte[] CMDBytes = new Byte[512];
                    Byte[] sendPayload = new Byte[2048];
                    Byte[] recvCommand = new Byte[512];
                    Byte[] recvPayload = new Byte[2048];
                    Byte[] recResultStr = new Byte[4096];

                    ushort commandLength = 0;
                    ushort payloadOffset = 0;
                    ushort sendPayloadLength = 0;
                    uint requestID = 0;
                    uint bodyFormat = 0;
                    int packetSize = 0;


                    NetworkStream sockStream = m_TcpClient.GetStream();
                    sockStream.ReadTimeout = mTimeout;

                    System.Array.Clear(CMDBytes, 0, CMDBytes.Length);
                    CMDBytes = Encoding.ASCII.GetBytes(CMD);

                    System.Array.Clear(sendPayload, 0, sendPayload.Length);

                    //  Make packet
                    sendPayloadLength = 0;
                    packetSize = fn.MakePacket(sendBytes, CMDBytes, (ushort)CMDBytes.Length, sendPayload, 0, 0, sendPayloadLength);

                    // Send Packet
                    sockStream.Write(sendBytes, 0, packetSize);

                    // Receive Packet
                    if (sockStream.Read(sendBytes, 0, 4000) > MinPacketSize)
                    {
                        fn.ParsePacket(sendBytes, recvCommand, ref commandLength, recvPayload, ref requestID, ref bodyFormat, ref payloadOffset, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), CMD) == 0)
                        {
                            // HEADER_SIZE plus 15 bytes for S_VARMON_SYSVAR.
                            int sendOffset = (CommonClass.HEADER_SIZE + CMDBytes.Length);

                            if (payloadOffset == 0)
                                return -999;

                            // Status word; counts and values follow only when it is 0.
                            ret = System.BitConverter.ToInt32(sendBytes, sendOffset);
                            sendOffset += 4;

                            if (ret == 0)
                            {
                                // Both counts come before any values, so the float block's
                                // position depends on Type0_Num.
                                Type0_Num = System.BitConverter.ToUInt16(sendBytes, sendOffset);
                                sendOffset += 2;

                                Type1_Num = System.BitConverter.ToUInt16(sendBytes, sendOffset);
                                sendOffset += 2;

                                // A count of 0 gives an empty array, not null.
                                Type0_Value = new ushort[Type0_Num];
                                Type1_Value = new float[Type1_Num];

                                // The blocks are consecutive, not interleaved. For example,
                                // Type0_Num 2 and Type1_Num 1 use 4 bytes of counts, 4 bytes of
                                // ushorts and 4 bytes of float: 12 bytes after the status.
                                for (ushort i = 0; i < Type0_Num; i++)
                                {
                                    Type0_Value[i] = System.BitConverter.ToUInt16(sendBytes, sendOffset);
                                    sendOffset += 2;
                                }

                                for (ushort i = 0; i < Type1_Num; i++)
                                {
                                    Type1_Value[i] = System.BitConverter.ToSingle(sendBytes, sendOffset);
                                    sendOffset += 4;
                                }
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(Encoding.ASCII.GetString(recvPayload, 0, payloadOffset));
                        }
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
        /// Reads the variable monitor for one channel. The request carries Channel as two bytes,
        /// and the reply has three counts followed by blocks of ushort, float and double values.
        /// Counts are 0 and arrays null unless a matching reply has status 0.
        /// </summary>
        public int READ_Variable_MONITOR_ChannelVar(
                                            ushort Channel,
                                            out ushort Type0_Num, out ushort Type1_Num, out ushort Type2_Num,                                          
                                            out ushort[] Type0_Value,
                                            out float[] Type1_Value,
                                            out double[] Type2_Value)
        {
            int ret = 0;            

            Type0_Num = 0;
            Type1_Num = 0;
            Type2_Num = 0;
            
            Type0_Value = null;
            Type1_Value = null;
            Type2_Value = null;

            if (LocalIP == null || RemoteIP == null)
                return -1;


            CommonClass fn = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    string CMD = "S_VARMON_CHVAR";
                    Byte[] sendBytes = new Byte[4096];
                    Byte[] CMDBytes = new Byte[512];
                    Byte[] sendPayload = new Byte[2048];
                    Byte[] recvCommand = new Byte[512];
                    Byte[] recvPayload = new Byte[2048];
                    Byte[] recResultStr = new Byte[4096];

                    ushort commandLength = 0;
                    ushort payloadOffset = 0;
                    ushort sendPayloadLength = 0;
                    uint requestID = 0;
                    uint bodyFormat = 0;
                    int packetSize = 0;


                    NetworkStream sockStream = m_TcpClient.GetStream();
                    sockStream.ReadTimeout = mTimeout;

                    System.Array.Clear(CMDBytes, 0, CMDBytes.Length);
                    CMDBytes = Encoding.ASCII.GetBytes(CMD);

                    System.Array.Clear(sendPayload, 0, sendPayload.Length);

                    // Channel is the only payload field, so sendPayloadLength ends at 2.
                    System.Array.Copy(BitConverter.GetBytes(Channel), 0, sendPayload, sendPayloadLength, 2);
                    sendPayloadLength += 2;

                    //  Make packet
                    packetSize = fn.MakePacket(sendBytes, CMDBytes, (ushort)CMDBytes.Length, sendPayload, 0, 0, sendPayloadLength);

                    // Send Packet
                    sockStream.Write(sendBytes, 0, packetSize);

                    // Receive Packet
                    if (sockStream.Read(sendBytes, 0, 4000) > MinPacketSize)
                    {
                        fn.ParsePacket(sendBytes, recvCommand, ref commandLength, recvPayload, ref requestID, ref bodyFormat, ref payloadOffset, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), CMD) == 0)
                        {
                            // HEADER_SIZE plus 14 bytes for S_VARMON_CHVAR.
                            int sendOffset = (CommonClass.HEADER_SIZE + CMDBytes.Length);

                            if (payloadOffset == 0)
                                return -999;

                            // Status word; counts and values follow only when it is 0.
                            ret = System.BitConverter.ToInt32(sendBytes, sendOffset);
                            sendOffset += 4;

                            if (ret == 0)
                            {
                                // All three counts are read first, so each block's position
                                // depends on every earlier count.
                                Type0_Num = System.BitConverter.ToUInt16(sendBytes, sendOffset);
                                sendOffset += 2;

                                Type1_Num = System.BitConverter.ToUInt16(sendBytes, sendOffset);
                                sendOffset += 2;

                                Type2_Num = System.BitConverter.ToUInt16(sendBytes, sendOffset);
                                sendOffset += 2;                                

                                // A count of 0 gives an empty array, not null.
                                Type0_Value = new ushort[Type0_Num];
                                Type1_Value = new float[Type1_Num];
                                Type2_Value = new double[Type2_Num];

                                for (ushort i = 0; i < Type0_Num; i++)
                                {
                                    Type0_Value[i] = System.BitConverter.ToUInt16(sendBytes, sendOffset);
                                    sendOffset += 2;
                                }

                                for (ushort i = 0; i < Type1_Num; i++)
                                {
                                    Type1_Value[i] = System.BitConverter.ToSingle(sendBytes, sendOffset);
                                    sendOffset += 4;
                                }

                                // For example, counts 1, 2 and 1 mean 6 bytes of counts, then 2
                                // bytes of ushort, 8 bytes of floats and 8 bytes of double: 24
                                // bytes after the status.
                                for (ushort i = 0; i < Type2_Num; i++)
                                {
                                    Type2_Value[i] = System.BitConverter.ToDouble(sendBytes, sendOffset);
                                    sendOffset += 8;
                                }
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(recvCommand, 0, commandLength), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(Encoding.ASCII.GetString(recvPayload, 0, payloadOffset));
                        }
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
                // Timeouts, socket failures and non-numeric ERR text all end here as -1, with
                // counts 0 and arrays null.
                ret = -1;
            }
            finally
            {                
                // Released on every path after WaitOne, including the -999 return above.
                CMDSemaphore.Release();
            }

            return ret;
        }        
    }
}
