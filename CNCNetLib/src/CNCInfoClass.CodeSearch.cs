/*
 * Sends request packets to a CNC controller over one shared TCP connection and decodes the binary
 * replies. The values read back are variable-monitor data for axes, HMI and MLC variables,
 * code-search line number, coordinates and status, and the controller host name; two requests
 * start a code search or set the host name. Every method follows the same sequence: check the
 * endpoints, optionally check permissions, take CMDSemaphore, build a packet with
 * CommonClass.MakePacket, write it, read the reply into the same buffer, and parse it with
 * ParsePacket. Each parse also refreshes the shared mAlarm, mResetAct and m_bRunning fields. The
 * two axis/HMI monitor reads reassemble replies that span several packets; every other method
 * decodes a single reply in place.
 */
using System;
using System.Management;
using System.Text;
using System.Net.Sockets;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        /// <summary>
        /// Requests per-axis monitor variables and returns, for each of AxisNum axes, its ID plus
        /// Type0_Num ushort, Type1_Num float and Type2_Num double values. The reply may arrive in
        /// several chunks, which are joined in bufData before decoding. Every out parameter is
        /// reset first, so on any failure the caller gets zero counts and null arrays.
        /// </summary>
        public int READ_Variable_MONITOR_AxisVar(ushort Channel, out ushort AxisNum, out ushort[] AxisID, out ushort Type0_Num, out ushort Type1_Num, out ushort Type2_Num,
                                                             out ushort[,] Type0_Value, out float[,] Type1_Value, out double[,] Type2_Value)
        {
            int rc = 0;
            byte[] bufData;
            bool bEnd = false;

            int recv_size = 20480;

            Channel = 0;

            AxisNum = 0;
            AxisID = null;
            
            Type0_Num = 0;
            Type1_Num = 0;
            Type2_Num = 0;
            Type0_Value = null;
            Type1_Value = null;
            Type2_Value = null;


            // Missing endpoints fail with -1 before the semaphore is taken, so no traffic is sent.
            if ((LocalIP == null) || (RemoteIP == null))
            {
                return -1;
            }


            // Reassembly buffer for the chunked reply; if the chunks add up to more than 20480
            // bytes, Array.Copy throws and the catch turns that into -1.
            bufData = new byte[recv_size];
            CommonClass commCls = new CommonClass();


            try
            {
                // Serialises all commands on the shared connection so that one request's reply
                // chunks cannot interleave with another's; the finally block releases it on every
                // path.
                CMDSemaphore.WaitOne();

                // A dropped or missing client skips all I/O and ends in the outer else with -1.
                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {


                    string str = "S_VARMON_AXISVAR";

                    byte[] sendbuf = new byte[4096];
                    byte[] TempCmd = new byte[512];
                    byte[] DataField = new byte[2048];
                    byte[] rcmdbuf = new byte[512];
                    byte[] recvbuf = new byte[4096];

                    ushort strchk_ref = 0;

                    ushort sProcessedLength = 0;

                    uint totalLength = 0;
                    uint recvBits = 0;

                    int len = 0;

                    uint copiedLength = 0;

                    int index = 0;
           

                    // A read that outlasts mTimeout makes NetworkStream.Read throw an IOException,
                    // which the catch maps to -1.
                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = this.mTimeout;

                    Array.Clear(TempCmd, 0, TempCmd.Length);
                    TempCmd = Encoding.ASCII.GetBytes(str);

                    Array.Clear(DataField, 0, DataField.Length);
                    // The data field is just the two-byte Channel value, so sProcessedLength
                    // becomes 2 and MakePacket sends a 2-byte body.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, DataField, sProcessedLength, 2);
                    sProcessedLength += 2;


                    // sendbuf holds the outgoing packet and is then reused as the receive buffer
                    // for every reply read below.
                    len = commCls.MakePacket(sendbuf, TempCmd, (ushort)TempCmd.Length, DataField, 0, 0, sProcessedLength);

                    stream.Write(sendbuf, 0, len);

                    
                    // A reply of MinPacketSize bytes or fewer, including 0 when the peer closes,
                    // gives -9.
                    if (stream.Read(sendbuf, 0, 4000) > MinPacketSize)
                    {

                        // ParsePacket splits the raw reply into the command name (rcmdbuf, length
                        // strchk_ref), this chunk's payload (recvbuf, length sProcessedLength) and
                        // the announced total size (totalLength).
                        commCls.ParsePacket(sendbuf, rcmdbuf, ref strchk_ref, recvbuf, ref totalLength, ref recvBits, ref sProcessedLength, out mAlarm, out mResetAct, out m_bRunning);


                        // Only a reply echoing this command with a non-zero total starts
                        // reassembly; a matching echo that announces totalLength 0 falls through
                        // to the final else and yields -38.
                        if (((str.CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0) && (totalLength != 0))
                        {
                            Array.Copy(recvbuf, (long)0, bufData, (long)copiedLength, (long)sProcessedLength);

                            copiedLength += sProcessedLength;

                            // The ACK asks the controller for the next chunk. For example, with
                            // totalLength 6000 and chunks of 3000, the first chunk leaves
                            // copiedLength at 3000, so an ACK is sent and the loop below fetches
                            // the second chunk.
                            if (copiedLength == totalLength) bEnd = true;
                            else commCls.CmdACK(stream);

                            // Each pass reads one more chunk; the loop ends when the total is
                            // reached, on an ACK with zero length, on an ERR, on an unknown reply,
                            // or on a short read.
                            while ((!bEnd) && (copiedLength < totalLength))
                            {
                            
                                if (stream.Read(sendbuf, 0, 4000) > MinPacketSize)
                                {
                             

                                    commCls.ParsePacket(sendbuf, rcmdbuf, ref strchk_ref, recvbuf, ref totalLength, ref recvBits, ref sProcessedLength, out mAlarm, out mResetAct, out m_bRunning);

                                    // An ACK carrying zero length ends the transfer early with rc
                                    // still 0, so whatever bytes were copied so far are decoded.
                                    if ((("ACK".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0) && (totalLength == 0))
                                        break;
                                
                                    else if ((str.CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                                    {
                                        // Chunks are appended in arrival order at copiedLength;
                                        // the protocol carries no offsets, so the order of the
                                        // reads defines the layout.
                                        Array.Copy(recvbuf, (long)0, bufData, (long)copiedLength, (long)sProcessedLength);

                                        copiedLength += sProcessedLength;

                                        // Reaching or passing totalLength stops without sending
                                        // another ACK; only chunks that leave data outstanding are
                                        // acknowledged.
                                        if (!(copiedLength < totalLength)) { bEnd = true; break; }
                  
                                        else commCls.CmdACK(stream);
                   
                                    }
                                    else if (("ERR".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                                    {
                                        // ERR payloads are decimal ASCII text holding the
                                        // controller's error number; non-numeric text makes
                                        // Convert.ToInt32 throw, which ends as -1.
                                        rc = Convert.ToInt32(Encoding.ASCII.GetString(recvbuf, 0, sProcessedLength));

                                        break;
                                    }
                                    else
                                    {
                                        // Any reply name other than this command, ACK or ERR
                                        // mid-transfer aborts with -38.
                                        rc = -38;
                                        break;
                                    }
                                }
                                else { rc = -1; break; }
                            }
                        }
                        else if (("ACK".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)  bEnd = true;
                
                        else if (("ERR".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                            rc = Convert.ToInt32(Encoding.ASCII.GetString(recvbuf, 0, sProcessedLength));

                        else rc = -38;
                    }
                    else rc = -9;


                    // The first four bytes of the joined payload are the controller's own status
                    // code. After a bare ACK reply nothing was copied, so this reads the zeroed
                    // buffer as 0 and all counts decode as 0, giving empty arrays.
                    if (rc == 0)
                    {
                        rc = BitConverter.ToInt32(bufData, index);
                        index += 4;
                    }
                

                    // Header after the status: four ushorts, namely AxisNum, Type0_Num, Type1_Num
                    // and Type2_Num, making the fixed part 12 bytes.
                    if (rc == 0)
                    {
                        AxisNum = BitConverter.ToUInt16(bufData, index);
                        index += 2;
                        Type0_Num = BitConverter.ToUInt16(bufData, index);
                        index += 2;
                        Type1_Num = BitConverter.ToUInt16(bufData, index);
                        index += 2;
                        Type2_Num = BitConverter.ToUInt16(bufData, index);
                        index += 2;

                        // Arrays are sized from the decoded counts, so a zero count gives an empty
                        // array rather than null.
                        AxisID = new ushort[AxisNum];  
                        Type0_Value = new ushort[AxisNum, Type0_Num];
                        Type1_Value = new float[AxisNum, Type1_Num];
                        Type2_Value = new double[AxisNum, Type2_Num];
                       

 
                        // Each axis record is 2 + 2·Type0_Num + 4·Type1_Num + 8·Type2_Num bytes.
                        // With 3 axes and counts 2, 1, 2, each record is 2+4+4+16=26 bytes, and
                        // the payload is 12+78=90 bytes.
                        for (ushort i = 0; i < AxisNum; i++)
                        {
                            AxisID[i] = BitConverter.ToUInt16(bufData, index);
                            index += 2;  
                
                            for (ushort j = 0; j < Type0_Num; j++)
                            {
                                Type0_Value[i, j] = BitConverter.ToUInt16(bufData, index);
                                index += 2;
                            }

                            for (ushort j = 0; j < Type1_Num; j++)
                            {
                                Type1_Value[i, j] = BitConverter.ToSingle(bufData, index);
                                index += 4;
                            }

                            for (ushort j = 0; j < Type2_Num; j++)
                            {
                                Type2_Value[i, j] = BitConverter.ToDouble(bufData, index);
                                index += 8;
                            }

                        }
                    }

                   
                }
                else rc = -1;
            }
            catch { rc = -1; }
            finally { CMDSemaphore.Release(); }

            return rc;
        }



        /// <summary>
        /// Requests HMI monitor variables as four typed lists: ushorts, uints, 24-byte raw records
        /// and 32-byte ASCII strings. The transfer and reassembly logic matches
        /// READ_Variable_MONITOR_AxisVar, but the request carries an empty data field.
        /// </summary>
        public int READ_Variable_MONITOR_HMIVar(out ushort Type0_Num, out ushort Type1_Num, out ushort Type2_Num, out ushort Type3_Num,
                                                            out ushort[] Type0_Value, out uint[] Type1_Value, out byte[,] Type2_Value, out string[] Type3_Value)
        {
            int rc = 0;
            byte[] bufData;
            bool bEnd = false;

            int recv_size = 20480;

            Type0_Num = 0;
            Type1_Num = 0;
            Type2_Num = 0;
            Type3_Num = 0;

            Type0_Value = null;
            Type1_Value = null;
            Type2_Value = null;
            Type3_Value = null;
 

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return -1;
            }

            // Same 20480-byte limit on the joined reply as the axis read; overflow throws inside
            // the try and becomes -1.
            bufData = new byte[recv_size];
            CommonClass commCls = new CommonClass();


            try
            {
                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    string str = "S_VARMON_HMIVAR";

                    byte[] sendbuf = new byte[4096];
                    byte[] TempCmd = new byte[512];
                    byte[] DataField = new byte[2048];
                    byte[] rcmdbuf = new byte[512];
                    byte[] recvbuf = new byte[4096];

                    ushort strchk_ref = 0;

                    ushort sProcessedLength = 0;

                    uint totalLength = 0;
                    uint recvBits = 0;

                    int len = 0;

                    uint copiedLength = 0;

                    int index = 0;
      


                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = this.mTimeout;

                    Array.Clear(TempCmd, 0, TempCmd.Length);
                    TempCmd = Encoding.ASCII.GetBytes(str);

                    Array.Clear(DataField, 0, DataField.Length);


                    // sProcessedLength is still 0 here, so the request has a command name and no
                    // body.
                    len = commCls.MakePacket(sendbuf, TempCmd, (ushort)TempCmd.Length, DataField, 0, 0, sProcessedLength);


                    stream.Write(sendbuf, 0, len);

                  
                    // Short or empty first reads give -9; timeouts throw and become -1.
                    if (stream.Read(sendbuf, 0, 4000) > MinPacketSize)
                    {
 

                        commCls.ParsePacket(sendbuf, rcmdbuf, ref strchk_ref, recvbuf, ref totalLength, ref recvBits, ref sProcessedLength, out mAlarm, out mResetAct, out m_bRunning);


                        // A matching reply must announce a non-zero total to be accepted;
                        // otherwise it falls through to the ACK, ERR or -38 checks below.
                        if (((str.CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0) && (totalLength != 0))
                        {
                            Array.Copy(recvbuf, (long)0, bufData, (long)copiedLength, (long)sProcessedLength);

                            copiedLength += sProcessedLength;

                            if (copiedLength == totalLength) bEnd = true;
                            else commCls.CmdACK(stream);

                            // Chunks are pulled one at a time, with an ACK after each one that
                            // leaves data outstanding; an ACK with zero length ends the transfer
                            // early with rc 0.
                            while ((!bEnd) && (copiedLength < totalLength))
                            {
                     
                                if (stream.Read(sendbuf, 0, 4000) > MinPacketSize)
                                {
                                    commCls.ParsePacket(sendbuf, rcmdbuf, ref strchk_ref, recvbuf, ref totalLength, ref recvBits, ref sProcessedLength, out mAlarm, out mResetAct, out m_bRunning);

                                    if ((("ACK".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0) && (totalLength == 0))
                                        break;

                                    else if ((str.CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                                    {
                                        Array.Copy(recvbuf, (long)0, bufData, (long)copiedLength, (long)sProcessedLength);

                                        copiedLength += sProcessedLength;

                                        if (!(copiedLength < totalLength)) { bEnd = true; break; }

                                        else commCls.CmdACK(stream);

                                    }
                                    else if (("ERR".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                                    {
                                        rc = Convert.ToInt32(Encoding.ASCII.GetString(recvbuf, 0, sProcessedLength));

                                        break;
                                    }
                                    else
                                    {
                                        rc = -38;
                                        break;
                                    }
                                }
                                else { rc = -1; break; }
                            }
                        }
                        else if (("ACK".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0) bEnd = true;

                        else if (("ERR".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                            rc = Convert.ToInt32(Encoding.ASCII.GetString(recvbuf, 0, sProcessedLength));

                        else rc = -38;
                    }
                    else rc = -9;

                    
                    // Controller status is the first int of the joined payload; a non-zero value
                    // is returned as is and skips decoding.
                    if (rc == 0)
                    {
                        rc = BitConverter.ToInt32(bufData, index);
                        index += 4;
                    }
                    

                    if (rc == 0)
                    {
                        // Four ushort counts follow the status, so list data starts at byte 12.
                        Type0_Num = BitConverter.ToUInt16(bufData, index);
                        index += 2;
                        Type1_Num = BitConverter.ToUInt16(bufData, index);
                        index += 2;
                        Type2_Num = BitConverter.ToUInt16(bufData, index);
                        index += 2;
                        Type3_Num = BitConverter.ToUInt16(bufData, index);
                        index += 2;


                        // Type2 rows are sizeof(ushort)*12 = 24 bytes wide.
                        Type0_Value = new ushort[Type0_Num];  
                        Type1_Value = new uint[Type1_Num];
                        // Each Type2 entry is kept as raw bytes and not interpreted here.
                        Type2_Value = new byte[Type2_Num, sizeof(ushort) * 12];
                        Type3_Value = new string[Type3_Num];
                        

                        for (ushort i = 0; i < Type0_Num; i++)
                        {
                            Type0_Value[i] = BitConverter.ToUInt16(bufData, index);
                            index += 2;
                        }

                        for (ushort i = 0; i < Type1_Num; i++)
                        {
                            Type1_Value[i] = BitConverter.ToUInt32(bufData, index);
                            index += 4;
                        }
                        for (ushort i = 0; i < Type2_Num; i++)
                        {
                            // BlockCopy treats the 2-D byte array as a flat row-major block, so
                            // offset i*24 is the start of row i. With counts 1, 2, 1, 1 the
                            // payload is 12 + 2 + 8 + 24 + 32 = 78 bytes.
                            Buffer.BlockCopy(bufData, index, Type2_Value, i * sizeof(ushort) * 12, sizeof(ushort) * 12);
                            index += (sizeof(ushort) * 12);
                        }
                        for (ushort i = 0; i < Type3_Num; i++)
                        {
                            // Each string field is a fixed 32 bytes; unlike the host-name read,
                            // trailing zero bytes are not cut off and remain in the string as '\0'
                            // characters.
                            Type3_Value[i] = Encoding.ASCII.GetString(bufData, index, 32);

                            index += 32;
                        }
                        


                       
                    }
                 
                }
                else rc = -1;

            }
            catch { rc = -1; }
            finally { CMDSemaphore.Release(); }

            return rc;
        }




        /// <summary>
        /// Reads the MLC monitor variables as a single reply: a status int, a ushort count, then
        /// that many ushorts. No chunk reassembly is done, so the whole reply must arrive in one
        /// read of up to 4000 bytes.
        /// </summary>
        public int READ_Variable_MONITOR_MLCVar(out ushort VarNum, out ushort[] MLCVar)
        {
            int rc = 0;

            VarNum = 0;
            MLCVar = null;


            if ((LocalIP == null) || (RemoteIP == null))
            {
                return -1;
            }

  
            CommonClass commCls = new CommonClass();


            try
            {
                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    string str = "S_VARMON_MLCVAR";

                    byte[] sendbuf = new byte[4096];
                    byte[] TempCmd = new byte[512];
                    byte[] DataField = new byte[2048];
                    byte[] rcmdbuf = new byte[512];
                    byte[] recvbuf = new byte[2048];

                    ushort strchk_ref = 0;

                    ushort sProcessedLength = 0;

                    uint totalLength = 0;
                    uint recvBits = 0;

                    int len = 0;
             

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = this.mTimeout;

                    Array.Clear(TempCmd, 0, TempCmd.Length);
                    TempCmd = Encoding.ASCII.GetBytes(str);

                    Array.Clear(DataField, 0, DataField.Length);


                    len = commCls.MakePacket(sendbuf, TempCmd, (ushort)TempCmd.Length, DataField, 0, 0, sProcessedLength);

                    stream.Write(sendbuf, 0, len);
         


                    // One read only; a reply of MinPacketSize bytes or fewer gives -9.
                    if (stream.Read(sendbuf, 0, 4000) > MinPacketSize)
                    {
                      

                        commCls.ParsePacket(sendbuf, rcmdbuf, ref strchk_ref, recvbuf, ref totalLength, ref recvBits, ref sProcessedLength, out mAlarm, out mResetAct, out m_bRunning);


                        if ((str.CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                        {

                            // The payload is read straight out of the raw packet in sendbuf,
                            // starting after the fixed header and the echoed command name, whose
                            // length equals the request's name length.
                            int index = CommonClass.HEADER_SIZE + TempCmd.Length;

                            // An empty payload returns -999 directly; the finally block still
                            // releases the semaphore.
                            if (sProcessedLength == 0) return -999;

                            // A non-zero controller status is returned unchanged, and VarNum and
                            // MLCVar keep their reset values.
                            rc = BitConverter.ToInt32(sendbuf, index);
                            index += 4;
                      

                            if (rc == 0)
                            {
                                VarNum = BitConverter.ToUInt16(sendbuf, index);
                                index += 2;

                                // If VarNum values would run past the end of sendbuf, BitConverter
                                // throws and the catch returns -1.
                                MLCVar = new ushort[VarNum];

                                for (ushort i = 0; i < VarNum; i++)
                                {
                                    MLCVar[i] = BitConverter.ToUInt16(sendbuf, index);
                                    index += 2;
                                }
                            }

                        }
                        else if (("ERR".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                            rc = Convert.ToInt32(Encoding.ASCII.GetString(recvbuf, 0, sProcessedLength));

                        else rc = -38;
                    }
                    else rc = -9;
                }
                else rc = -1;
            }
            catch { rc = -1; }
            finally { CMDSemaphore.Release(); }

            return rc;
        }




        /// <summary>
        /// Reads the line number reported for the code search as a signed 32-bit value. This reply
        /// carries no status field, so rc stays 0 on success.
        /// </summary>
        public int READ_CodeSearch_LineNo(ushort Channel, out int LineNo)
        {
            int rc = 0;
            ushort chk_cmode = 1; //Command Mode
            

            LineNo = 0;

            Channel = 0;

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return -1;
            }

            // The permission check runs before the semaphore and the socket; any negative result
            // becomes -32 without sending anything.
            rc = Check_current_permission(chk_cmode);
            if (rc < 0) return -32;



            CommonClass commCls = new CommonClass();


            try
            {
                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
            

                    string str = "R_CODESEARCH_LINENO";

                    byte[] sendbuf = new byte[4096];
                    byte[] TempCmd = new byte[512];
                    byte[] DataField = new byte[2048];
                    byte[] rcmdbuf = new byte[512];
                    byte[] recvbuf = new byte[2048];

                    ushort strchk_ref = 0;

                    ushort sProcessedLength = 0;

                    uint totalLength = 0;
                    uint recvBits = 0;

                    int len = 0;
     


                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = this.mTimeout;

                    Array.Clear(TempCmd, 0, TempCmd.Length);
                    TempCmd = Encoding.ASCII.GetBytes(str);


                    Array.Clear(DataField, 0, DataField.Length);
                    // The only request body is the two-byte channel value.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, DataField, sProcessedLength, 2);
                    sProcessedLength += 2;



                    len = commCls.MakePacket(sendbuf, TempCmd, (ushort)TempCmd.Length, DataField, 0, 0, sProcessedLength);

                    stream.Write(sendbuf, 0, len);


                    if (stream.Read(sendbuf, 0, 4000) > MinPacketSize)
                    {
                        commCls.ParsePacket(sendbuf, rcmdbuf, ref strchk_ref, recvbuf, ref totalLength, ref recvBits, ref sProcessedLength, out mAlarm, out mResetAct, out m_bRunning);


                        if ((str.CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                        {

                          
                            // The payload starts right after the header and the echoed command
                            // name inside the raw receive buffer.
                            int index = CommonClass.HEADER_SIZE + TempCmd.Length;

                            if (sProcessedLength == 0) return -999;

                            // The first four payload bytes are the line number itself.
                            LineNo = BitConverter.ToInt32(sendbuf, index);
                            index += 4;
                        }
                        else if (("ERR".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                            rc = Convert.ToInt32(Encoding.ASCII.GetString(recvbuf, 0, sProcessedLength));

                        else rc = -38;
                    }
                    else rc = -9;
                }
                else rc = -1;
            }
            catch { rc = -1; }
            finally { CMDSemaphore.Release(); }


            return rc;
        }



        /// <summary>
        /// Reads five coordinate sets for each axis in Unit 0 or 1. Argument checks come first:
        /// missing endpoints give -1, any other Unit gives -17, and a failed permission check gives
        /// -32, all before any I/O.
        /// </summary>
        public int READ_CodeSearch_POSITION(ushort Channel, ushort Unit, out ushort AxisNum, out ushort[] AxisID,
                                                                    out double[] Coor_Mach, out double[] Coor_Abs, out double[] Coor_Rel, out double[] Coor_Res, out double[] Coor_Offset)
        {
            int rc = 0;
            ushort chk_cmode = 1; //Command Mode

            AxisNum = 0;
            AxisID = null;
            Coor_Mach = Coor_Abs = Coor_Rel = Coor_Res = Coor_Offset = null;

            Channel = 0;

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return -1;
            }

            // The Unit check runs before the permission call, so an invalid Unit never reaches the
            // controller.
            if ((Unit != 0) && (Unit != 1)) return -17;

            rc = Check_current_permission(chk_cmode);
            if (rc < 0) return -32;



            CommonClass commCls = new CommonClass();


            try
            {
                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    string str = "R_CODESEARCH_COORD";

                    byte[] sendbuf = new byte[4000];
                    byte[] TempCmd = new byte[512];
                    byte[] DataField = new byte[2048];
                    byte[] rcmdbuf = new byte[512];
                    byte[] recvbuf = new byte[2048];


                    ushort strchk_ref = 0;

                    ushort sProcessedLength = 0;

                    uint totalLength = 0;
                    uint recvBits = 0;

                    int len = 0;

                 

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = this.mTimeout;

                    Array.Clear(TempCmd, 0, TempCmd.Length);
                    TempCmd = Encoding.ASCII.GetBytes(str);



                    Array.Clear(DataField, 0, DataField.Length);
                    // Request body: the channel, then the unit, two bytes each, so
                    // sProcessedLength ends at 4.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, DataField, sProcessedLength, 2);
                    sProcessedLength += 2;
                    // Unit is sent in the same two-byte little-endian form BitConverter produces
                    // on the usual platforms.
                    Array.Copy(BitConverter.GetBytes(Unit), 0, DataField, sProcessedLength, 2);
                    sProcessedLength += 2;

                    len = commCls.MakePacket(sendbuf, TempCmd, (ushort)TempCmd.Length, DataField, 0, 0, sProcessedLength);

                    stream.Write(sendbuf, 0, len);
     


                    if (stream.Read(sendbuf, 0, 4000) > MinPacketSize)
                    {

                
                        commCls.ParsePacket(sendbuf, rcmdbuf, ref strchk_ref, recvbuf, ref totalLength, ref recvBits, ref sProcessedLength, out mAlarm, out mResetAct, out m_bRunning);


                        if ((str.CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                        {

                            // The reply has no status int; AxisNum is the first payload field.
                            int index = CommonClass.HEADER_SIZE + TempCmd.Length;

                            if (sProcessedLength == 0) return -999;


                            // Each axis record is 42 bytes: a ushort ID followed by machine,
                            // absolute, relative, remaining and offset doubles. Four axes
                            // therefore need 2 + 4·42 = 170 payload bytes.
                            AxisNum = BitConverter.ToUInt16(sendbuf, index);
                            index += 2;
     

                            AxisID = new ushort[AxisNum];
                            Coor_Mach = new double[AxisNum];
                            Coor_Abs = new double[AxisNum];
                            Coor_Rel = new double[AxisNum];
                            Coor_Res = new double[AxisNum];
                            Coor_Offset = new double[AxisNum];


                            // The loop reads in record order, so the i-th element of every output
                            // array belongs to AxisID[i].
                            for (int i = 0; i < AxisNum; i++)
                            {
                                AxisID[i] = BitConverter.ToUInt16(sendbuf, index);
                                index += 2;
                                Coor_Mach[i] = BitConverter.ToDouble(sendbuf, index);
                                index += 8;
                                Coor_Abs[i] = BitConverter.ToDouble(sendbuf, index);
                                index += 8;
                                Coor_Rel[i] = BitConverter.ToDouble(sendbuf, index);
                                index += 8;
                                Coor_Res[i] = BitConverter.ToDouble(sendbuf, index);
                                index += 8;
                                Coor_Offset[i] = BitConverter.ToDouble(sendbuf, index);
                                index += 8;
                            }
                        }
                        else if (("ERR".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                            rc = Convert.ToInt32(Encoding.ASCII.GetString(recvbuf, 0, sProcessedLength));

                        else rc = -38;
                    }
                    else rc = -9;
                }
                else rc = -1;
            }
            catch { rc = -1; }
            finally { CMDSemaphore.Release(); }

            return rc;
        }



        /// <summary>
        /// Starts a code search for a label number. SearchStr must parse with int.TryParse and be
        /// at most 10 characters, so "1234" or "-12" pass while "N10" is rejected with -17.
        /// Argument and permission checks run before any I/O.
        /// </summary>
        public int WRITE_CodeSearch_Exec(ushort Channel, string SearchStr)
        {
            int rc = 0;
            int temp_label_no = 0;
            ushort chk_cmode = 1; //Command Mode

            Channel = 0;


            //Max. Character limit check
            if (SearchStr.Length > 10) return -17;


            //Only Numeral check
            if (!(int.TryParse(SearchStr, out temp_label_no)) || (SearchStr.Length > 10))
            {
                return -17;
            }

            // The endpoint check comes after string validation, so invalid input returns -17 even
            // with no connection set up.
            if ((LocalIP == null) || (RemoteIP == null))
            {
                return -1;
            }

            rc = Check_current_permission(chk_cmode);
            if (rc < 0) return -32;



            CommonClass commCls = new CommonClass();


            try
            {
                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    string str = "W_CODESEARCH_RUN";

                    byte[] sendbuf = new byte[4096];
                    byte[] TempCmd = new byte[512];
                    byte[] DataField = new byte[2048];
                    byte[] rcmdbuf = new byte[512];
                    byte[] recvbuf = new byte[2048];

                    ushort strchk_ref = 0;

                    ushort sProcessedLength = 0;


                    uint totalLength = 0;
                    uint recvBits = 0;

                    int len = 0;
         

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = this.mTimeout;

                    Array.Clear(TempCmd, 0, TempCmd.Length);
                    TempCmd = Encoding.ASCII.GetBytes(str);

                    Array.Clear(DataField, 0, DataField.Length);
                    Array.Copy(BitConverter.GetBytes(Channel), 0, DataField, sProcessedLength, 2);
                    sProcessedLength += 2;
                    // DataField was cleared, so a shorter string is zero-padded. "1234" fills four
                    // bytes and leaves six zeros.
                    Array.Copy(Encoding.ASCII.GetBytes(SearchStr), 0, DataField, sProcessedLength, SearchStr.Length);
                    // The search field is a fixed 10 bytes whatever the string length, so the body
                    // is always 12 bytes: 2 for the channel and 10 for the search text.
                    sProcessedLength += 10;

                    len = commCls.MakePacket(sendbuf, TempCmd, (ushort)TempCmd.Length, DataField, 0, 0, sProcessedLength);


                    stream.Write(sendbuf, 0, len);


                    if (stream.Read(sendbuf, 0, 4000) > MinPacketSize)
                    {
                      
                        commCls.ParsePacket(sendbuf, rcmdbuf, ref strchk_ref, recvbuf, ref totalLength, ref recvBits, ref sProcessedLength, out mAlarm, out mResetAct, out m_bRunning);

                        if ((str.CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                        {
                            int index = CommonClass.HEADER_SIZE + TempCmd.Length;

                            if (sProcessedLength == 0) return -999;

                            // The controller's int status becomes the return value; 0 means the
                            // controller accepted the request.
                            rc = BitConverter.ToInt32(sendbuf, index);
                            index += 4;
          
                        }
                        else if (("ERR".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                            rc = Convert.ToInt32(Encoding.ASCII.GetString(recvbuf, 0, sProcessedLength));

                        else rc = -38;
                    }
                    else rc = -9;
                }
                else rc = -1;
            }
            catch { rc = -1; }
            finally { CMDSemaphore.Release(); }


            return rc;
        }



        /// <summary>
        /// Returns the code-search status straight from the controller as the method result, so
        /// values other than the negative error codes used here are status data.
        /// </summary>
        public int READ_CodeSearch_Status(ushort Channel)
        {
            int rc = 0;
            ushort chk_cmode = 1; //Command Mode

            Channel = 0;

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return -1;
            }

            rc = Check_current_permission(chk_cmode);
            if (rc < 0) return -32;



            CommonClass commCls = new CommonClass();


            try
            {
                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    string str = "R_CODESEARCH_STATUS";

                    byte[] sendbuf = new byte[4096];
                    byte[] TempCmd = new byte[512];
                    byte[] DataField = new byte[2048];
                    byte[] rcmdbuf = new byte[512];
                    byte[] recvbuf = new byte[2048];

                    ushort strchk_ref = 0;

                    ushort sProcessedLength = 0;


                    uint totalLength = 0;
                    uint recvBits = 0;

                    int len = 0;
          

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = this.mTimeout;

                    Array.Clear(TempCmd, 0, TempCmd.Length);
                    TempCmd = Encoding.ASCII.GetBytes(str);

                    Array.Clear(DataField, 0, DataField.Length);
                    Array.Copy(BitConverter.GetBytes(Channel), 0, DataField, sProcessedLength, 2);
                    sProcessedLength += 2;

                    len = commCls.MakePacket(sendbuf, TempCmd, (ushort)TempCmd.Length, DataField, 0, 0, sProcessedLength);

                    stream.Write(sendbuf, 0, len);

              

                    if (stream.Read(sendbuf, 0, 4000) > MinPacketSize)
                    {
                        

                        commCls.ParsePacket(sendbuf, rcmdbuf, ref strchk_ref, recvbuf, ref totalLength, ref recvBits, ref sProcessedLength, out mAlarm, out mResetAct, out m_bRunning);


                        if ((str.CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                        {
                            int index = CommonClass.HEADER_SIZE + TempCmd.Length;

                            if (sProcessedLength == 0) return -999;

                            // Any integer the controller sends is returned unchanged, including
                            // positive values.
                            rc = BitConverter.ToInt32(sendbuf, index);
                            index += 4;
                            
                        }
                        else if (("ERR".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                            rc = Convert.ToInt32(Encoding.ASCII.GetString(recvbuf, 0, sProcessedLength));

                        else rc = -38;
                    }
                    else rc = -9;
                }
                else rc = -1;
            }
            catch { rc = -1; }
            finally { CMDSemaphore.Release(); }

            return rc;
        }



        /// <summary>
        /// Reads the controller host name as an 8-byte ASCII field after a status int. strName
        /// stays null unless the status is 0.
        /// </summary>
        public int READ_CNC_HostName(out string strName)
        {
            int rc = 0;
            strName = null;

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return -1;
            }


            CommonClass commCls = new CommonClass();


            try
            {
                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    
                    string str = "R_CNC_HOSTNAME";

                    byte[] sendbuf = new byte[4096];
                    byte[] TempCmd = new byte[512];
                    byte[] DataField = new byte[2048];
                    byte[] rcmdbuf = new byte[512];
                    byte[] recvbuf = new byte[2048];

                    ushort strchk_ref = 0;

                    ushort sProcessedLength = 0;


                    uint totalLength = 0;
                    uint recvBits = 0;

                    int len = 0;
            

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = this.mTimeout;

                    Array.Clear(TempCmd, 0, TempCmd.Length);
                    TempCmd = Encoding.ASCII.GetBytes(str);

                    Array.Clear(DataField, 0, DataField.Length);

                    len = commCls.MakePacket(sendbuf, TempCmd, (ushort)TempCmd.Length, DataField, 0, 0, sProcessedLength);

                    stream.Write(sendbuf, 0, len);
     


                    if (stream.Read(sendbuf, 0, 4000) > MinPacketSize)
                    {


                        commCls.ParsePacket(sendbuf, rcmdbuf, ref strchk_ref, recvbuf, ref totalLength, ref recvBits, ref sProcessedLength, out mAlarm, out mResetAct, out m_bRunning);


                        if ((str.CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                        {


                            
                            int index = CommonClass.HEADER_SIZE + TempCmd.Length;

                            if (sProcessedLength == 0) return -999;

                            // A non-zero status is returned and the name field is not read.
                            rc = BitConverter.ToInt32(sendbuf, index);
                            index += 4;
                          

                            if (rc == 0)
                            {
                                // The fixed 8-byte field is cut at its first NUL, so "CNC01"
                                // followed by three zero bytes gives "CNC01"; eight characters
                                // with no NUL give all eight.
                                strName = (Encoding.ASCII.GetString(sendbuf, index, 8)).Split('\0')[0];
                                index += 8;
         
                            }
                           
                        }
                        else if (("ERR".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                            rc = Convert.ToInt32(Encoding.ASCII.GetString(recvbuf, 0, sProcessedLength));

                        else rc = -38;
                    }
                    else rc = -9;
                }
                else rc = -1;
            }
            catch { rc = -1; }
            finally { CMDSemaphore.Release(); }

            return rc;
        }




        /// <summary>
        /// Sets the controller host name to 1 to 8 characters; null, empty or longer names return
        /// -17 before anything else is checked.
        /// </summary>
        public int WRITE_CNC_HostName(string strName)
        {
            int rc = 0;


            
            // The length limit matches the 8-byte name field in the request body.
            if (strName == null || strName.Length < 1 || strName.Length > 8)
            {
                return -17;
            }

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return -1;
            }



            CommonClass commCls = new CommonClass();


            try
            {
                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                   
                    string str = "W_CNC_HOSTNAME";

                    byte[] sendbuf = new byte[4096];
                    byte[] TempCmd = new byte[512];
                    byte[] DataField = new byte[2048];
                    byte[] rcmdbuf = new byte[512];
                    byte[] recvbuf = new byte[2048];

                    ushort strchk_ref = 0;

                    ushort sProcessedLength = 0;


                    uint totalLength = 0;
                    uint recvBits = 0;

                    int len = 0;
             

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = this.mTimeout;

                    Array.Clear(TempCmd, 0, TempCmd.Length);
                    TempCmd = Encoding.ASCII.GetBytes(str);

                    Array.Clear(DataField, 0, DataField.Length);
                    // Encoding.ASCII yields one byte per character, so strName.Length bytes cover
                    // the whole name; non-ASCII characters become '?'.
                    Array.Copy(Encoding.ASCII.GetBytes(strName), 0, DataField, sProcessedLength, strName.Length);
                    // The body is always the full 8-byte field, with unused bytes left zero from
                    // the Array.Clear above.
                    sProcessedLength += 8;



                    len = commCls.MakePacket(sendbuf, TempCmd, (ushort)TempCmd.Length, DataField, 0, 0, sProcessedLength);

                    stream.Write(sendbuf, 0, len);
    


                    if (stream.Read(sendbuf, 0, 4000) > MinPacketSize)
                    {

            

                        commCls.ParsePacket(sendbuf, rcmdbuf, ref strchk_ref, recvbuf, ref totalLength, ref recvBits, ref sProcessedLength, out mAlarm, out mResetAct, out m_bRunning);


                        if ((str.CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                        {
                            int index = CommonClass.HEADER_SIZE + TempCmd.Length;

                            if (sProcessedLength == 0) return -999;

                            // The controller's int status is the result; 0 means the name was
                            // accepted.
                            rc = BitConverter.ToInt32(sendbuf, index);
                            index += 4;


                            if (rc == 0)
                            {
                                strName = (Encoding.ASCII.GetString(sendbuf, index, 8)).Split('\0')[0];
                                index += 8;
                            }
                        }
                        else if (("ERR".CompareTo(Encoding.ASCII.GetString(rcmdbuf, 0, strchk_ref))) == 0)
                            rc = Convert.ToInt32(Encoding.ASCII.GetString(recvbuf, 0, sProcessedLength));

                        else rc = -38;
                    }
                    else rc = -9;
                }
                else rc = -1;
            }
            catch { rc = -1; }
            finally { CMDSemaphore.Release(); }

            return rc;
        }
    }
}
