using System;
using System.Text;
using System.Net.Sockets;
using System.Management;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        /*************************************READ_port_info*************************************/
        //
        // Summary:
        //     Read all port information
        //
        //
        //
        // Parameters:
        //   PortNum:
        //     Total number of ports = the logical axis number set in CNC
        //    
        //   PortID:
        //     All port ID index
        // 
        //   IsEnable:
        //     If the port is enable or not
        //
        //   ChannelID:
        //     The channel associated with each port
        //
        //   AxisID:
        //     The axis number associated with each port
        //
        //   AxisTypeID:
        //     Define the type of the axis
        //        0: Linear1
        //        1: Linear2
        //        2: Rotary1
        //        3: Rotary2
        //        4: Rotary3
        //        5: Rotary4
        //        6: Rotary5
        //        7: Linear3
        //        8: SinglePitch
        //        9: MultiPitch
        //
        //
        // Returns:
        //     0: successful
        //     others: Errors in CNC
        //     -1: Function was not called in this package
        //     -9: Receive packet failed
        //     -38: Receive unexpected response
        //     -999 CNetData is empty
        //

        public int READ_port_info(out UInt16 PortNum, out UInt16[] PortID, out bool[] IsEnable, out Int16[] ChannelID, out Int16[] AxisID, out Int16[] AxisTypeID)
        {
            Int32 ret = 0;

            PortNum = 0;
            PortID = null;
            IsEnable = null;
            ChannelID = null;
            AxisID = null;
            AxisTypeID = null;

            // The out values are reset before the first return, so on any failure the caller gets
            // zero counts and null arrays.
            if ((LocalIP == null) || (RemoteIP == null))
            {
                return (-1);
            }

            CommonClass lcComClass = new CommonClass();

            try
            {

                // Every command on the shared TCP link is serialised by this semaphore, so one
                // request and its reply cannot interleave with another call's. It is taken inside
                // the try so that the finally always releases it, including on the -999 early
                // return.
                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    //Assation
                    String sCMDType = "R_PORT_INFO";  //READ command type

                    Byte[] ByteCNetPacks = new Byte[4096];    // Store the entire packet to be sent through tcp
                    Byte[] ByteCNetCMD = new Byte[512];    //Store the header packet content
                    Byte[] ByteCNetData = new Byte[2048]; //Store the Data packet content
                    Byte[] ByteCNetCMDRes = new Byte[512];    //Store the response header packet
                    Byte[] ByteCNetDataRes = new Byte[2048]; //Store the response Data packet
                    Byte[] RbuffTmp = new Byte[4096]; //Store the entire response packet

                    UInt16 rusCMDLen = 0;       //Length of the cmd received
                    UInt16 rusDataLen = 0;      //Length of the data received         
                    UInt32 ruiMCID = 0;       // CNC MC ID
                    UInt32 ruiPCID = 0;       // CNC PC ID

                    Int32 iNetTestPacket = 0;    //Packet to be sent
                    Int32 iListCounter = 0;

                    //Send Command
                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    //Initial the Memory
                    Array.Clear(ByteCNetCMD, 0, ByteCNetCMD.Length);              //Clean
                    // ByteCNetCMD is replaced by an array exactly as long as the command text, so
                    // its Length is the text length and not 512. MakePacket and the reply offset
                    // further down both depend on that.
                    ByteCNetCMD = Encoding.ASCII.GetBytes(sCMDType);              //Assign CMD Type;

                    Array.Clear(ByteCNetData, 0, ByteCNetData.Length);   //Clean data packet

                    iNetTestPacket = lcComClass.MakePacket(ByteCNetPacks, ByteCNetCMD, ((UInt16)ByteCNetCMD.Length),
                        ByteCNetData, ruiMCID, ruiPCID, rusDataLen);

                    ns.Write(ByteCNetPacks, 0, iNetTestPacket);

                    // The reply must fit in one Read call and be longer than 18 bytes, otherwise
                    // the call returns -9. Reads are capped at 4000 bytes of the 4096-byte buffer,
                    // so any longer reply is cut off.
                    if (ns.Read(ByteCNetPacks, 0, 4000) > MinPacketSize)
                    {
                        //Receive Command and data
                        lcComClass.ParsePacket(ByteCNetPacks, ByteCNetCMDRes, ref rusCMDLen,
                            ByteCNetDataRes, ref ruiMCID, ref ruiPCID, ref rusDataLen, out mAlarm, out mResetAct, out m_bRunning);


                        // A reply named after a different command is not this call's answer. In
                        // that case only "ERR" is accepted, and anything else gives -38.
                        if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), sCMDType) == 0)
                        {
                            // The reply is read from the raw packet buffer, not from
                            // ByteCNetDataRes. The payload is taken to start 13 bytes past the
                            // start of the packet plus the command text length. The text length is
                            // the same for the request and the reply because the names matched
                            // just above. For "R_PORT_INFO" (11 bytes), the Int32 status sits at
                            // offset 24, PortNum at 28 and the first port record at 30.
                            iListCounter = CommonClass.HEADER_SIZE + ByteCNetCMD.Length;

                            // An empty data part means the CNC sent no status word, so -999 is
                            // returned before any offset is read.
                            if (rusDataLen == 0) // CNC internal error
                                return -999;

                            ret = BitConverter.ToInt32(ByteCNetPacks, iListCounter);
                            iListCounter += 4;

                            // Port data follows only when the status is 0. A non-zero CNC status
                            // is passed back unchanged and the arrays stay null.
                            if (ret == 0)
                            {
                                //Get port info
                                PortNum = BitConverter.ToUInt16(ByteCNetPacks, iListCounter);
                                iListCounter += 2;

                                // A PortNum of 0 yields empty arrays, not null, on success.
                                PortID  = new UInt16[PortNum];
                                IsEnable  = new bool[PortNum];
                                ChannelID = new Int16[PortNum];
                                AxisID = new Int16[PortNum];
                                AxisTypeID = new Int16[PortNum];


                                // Each port record is 4 bytes: enable, channel, axis and axis
                                // type, one byte each. For 6 ports the records fill offsets 30 to
                                // 53.
                                for (int i=0 ; i<PortNum; i++)
                                {
                                    // PortID is the record index and is not read from the wire.
                                    PortID[i] = (UInt16) i;
                                    // ToBoolean treats any non-zero byte as true.
                                    IsEnable[i] = BitConverter.ToBoolean(ByteCNetPacks, iListCounter);
                                    iListCounter++;
                                    // Channel, axis and type are single bytes widened to Int16, so
                                    // they only ever hold 0 to 255.
                                    ChannelID[i] = ByteCNetPacks[iListCounter];
                                    iListCounter++;
                                    AxisID[i] = ByteCNetPacks[iListCounter];
                                    iListCounter++;
                                    AxisTypeID[i] = ByteCNetPacks[iListCounter];
                                    iListCounter++;
                                }
                                                                       
                            }

                        }
                        else if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), "ERR") == 0)
                        {
                            // On "ERR" the data part carries the error code as ASCII digits. Text
                            // that does not parse throws, and the catch then turns it into -1.
                            ret = Convert.ToInt32(Encoding.ASCII.GetString(ByteCNetDataRes, 0, rusDataLen));
                        }
                        else
                            ret = -38;
                    }
                    else
                        ret = -9; //Receive packet failed

                }
                else
                    ret = -1; //Local not exist


            }
            catch
            {
                // Any exception, including a read timeout after mTimeout, is reported as -1. That
                // is the same code as "no connection".
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return (ret);
        }

        /*************************************READ_RIO_Status*************************************/
        //
        // Summary:
        //     Read RIO Status
        //
        //
        //
        // Parameters:
        //   IO_Num:
        //     Total number of IO supported
        //
        //   RIO_Status:
        //     RIO Status
        //
        //
        // Returns:
        //     0: successful
        //     others: Errors in CNC
        //     -1: Function was not called in this package
        //     -9: Receive packet failed
        //     -38: Receive unexpected response
        //     -999 CNetData is empty
        //

        public int READ_RIO_Status(out UInt16 IO_Num, out bool[] RIO_Status)
        {
            Int32 ret = 0;

            // The count and the array are cleared up front, so every failure path leaves IO_Num 0
            // and RIO_Status null.
            IO_Num = 0;
            RIO_Status = null;

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return (-1);
            }

            CommonClass lcComClass = new CommonClass();

            try
            {

                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    //Assation
                    String sCMDType = "R_RIO_STATUS";  //READ command type

                    Byte[] ByteCNetPacks = new Byte[4096];    // Store the entire packet to be sent through tcp
                    Byte[] ByteCNetCMD = new Byte[512];    //Store the header packet content
                    Byte[] ByteCNetData = new Byte[2048]; //Store the Data packet content
                    Byte[] ByteCNetCMDRes = new Byte[512];    //Store the response header packet
                    Byte[] ByteCNetDataRes = new Byte[2048]; //Store the response Data packet
                    Byte[] RbuffTmp = new Byte[4096]; //Store the entire response packet

                    UInt16 rusCMDLen = 0;       //Length of the cmd received
                    UInt16 rusDataLen = 0;      //Length of the data received         
                    UInt32 ruiMCID = 0;       // CNC MC ID
                    UInt32 ruiPCID = 0;       // CNC PC ID

                    Int32 iNetTestPacket = 0;    //Packet to be sent
                    Int32 iListCounter = 0;

                    //Send Command
                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    //Initial the Memory
                    Array.Clear(ByteCNetCMD, 0, ByteCNetCMD.Length);              //Clean
                    ByteCNetCMD = Encoding.ASCII.GetBytes(sCMDType);              //Assign CMD Type;

                    Array.Clear(ByteCNetData, 0, ByteCNetData.Length);   //Clean data packet

                    iNetTestPacket = lcComClass.MakePacket(ByteCNetPacks, ByteCNetCMD, ((UInt16)ByteCNetCMD.Length),
                        ByteCNetData, ruiMCID, ruiPCID, rusDataLen);

                    ns.Write(ByteCNetPacks, 0, iNetTestPacket);

                    if (ns.Read(ByteCNetPacks, 0, 4000) > MinPacketSize)
                    {
                        //Receive Command and data
                        lcComClass.ParsePacket(ByteCNetPacks, ByteCNetCMDRes, ref rusCMDLen,
                            ByteCNetDataRes, ref ruiMCID, ref ruiPCID, ref rusDataLen, out mAlarm, out mResetAct, out m_bRunning);


                        if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), sCMDType) == 0)
                        {
                            // For "R_RIO_STATUS" (12 bytes), the status is at offset 25, the count
                            // at 29 and the first flag at 31.
                            iListCounter = CommonClass.HEADER_SIZE + ByteCNetCMD.Length;

                            // Without a data part there is no status word to read, so the call
                            // stops here with -999.
                            if (rusDataLen == 0) // CNC internal error
                                return -999;

                            ret = BitConverter.ToInt32(ByteCNetPacks, iListCounter);
                            iListCounter += 4;

                            if (ret == 0)
                            {
                                //Get RIO status
                                IO_Num = BitConverter.ToUInt16(ByteCNetPacks, iListCounter);
                                iListCounter += 2;

                                // Each I/O status is one byte. A count of 0 gives an empty array
                                // on success.
                                RIO_Status = new bool[IO_Num];

                                for (int i = 0; i < IO_Num; i++)
                                {
                                    RIO_Status[i] = BitConverter.ToBoolean(ByteCNetPacks, iListCounter);
                                    iListCounter++;
                                }
                                
                            }

                        }
                        else if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), "ERR") == 0)
                        {
                            // The error code comes as ASCII text in the data part. Non-numeric
                            // text ends up as -1 through the catch.
                            ret = Convert.ToInt32(Encoding.ASCII.GetString(ByteCNetDataRes, 0, rusDataLen));
                        }
                        else
                            ret = -38;
                    }
                    else
                        ret = -9; //Receive packet failed

                }
                else
                    ret = -1; //Local not exist


            }
            catch
            {
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return (ret);
        }


        /*************************************READ_RIO_setting_single*************************************/
        //
        // Summary:
        //     Read RIO setting
        //
        //
        //
        // Parameters:
        //   IO_ID:
        //     The index of IO _id.
        //
        //   IsEnable:
        //     Mark to show if this function is enable
        //
        //   RIOType:
        //      Mark to show the type of remote IO
        //        0: Digital Input
        //        1: Home
        //        2: Over Travel +
        //        3: Over Travel -
        //        4: Jump Skip
        //        5: Jump Stop
        //        6: Probe
        //        7: Cutter Disable
        //        10:RIO_EMG
        //        11: RIO_IO_RESET
        //        12: RIO_Servo_Off
        //        15: IN_Timing_Read
        //        16: RIO_SINGLE_RUN
        //        20: Digital Output
        //        22: Pause & Error
        //        23: Low Lubricated Oil
        //        24: Cooler Low Level
        //
        //   Polarity:
        //     Marks a bit mask. This is a 32-bit integer; the 
        //     highest bit is the sign bit. It can be read as a value.
        //     0: 0, normal open
        //     1: 1, normal close
        //     2: both
        //
        //   IsDisc:
        //     Marks the bit decay function, if enabled remains this bit for a period of time, 
        //     and then decays to 0
        //
        // Returns:
        //     0: successful
        //     others: Errors in CNC
        //     -1: Function was not called in this package
        //     -9: Receive packet failed
        //     -38: Receive unexpected response
        //     -17: Invalid parameter
        //     -999 CNetData is empty
        //

        public int READ_RIO_setting_single(UInt16 IO_ID, out bool IsEnable, out Int16 RIOType, out UInt32 Polarity, out bool IsDisc)
        {
            Int32 ret = 0;

            IsEnable = false;
            RIOType = 0;
            Polarity = 0;
            IsDisc = false;

            // Only indices 0 to 7 are accepted, matching the 8 records that WRITE_RIO_setting_all
            // sends. The check runs before the semaphore is taken, so no release is needed.
            if (IO_ID > 7)
            {
                return -17;
            }

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return (-1);
            }

            CommonClass lcComClass = new CommonClass();

            try
            {

                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    //Assation
                    String sCMDType = "R_RIO_SETTING_S";  //READ command type

                    Byte[] ByteCNetPacks = new Byte[4096];    // Store the entire packet to be sent through tcp
                    Byte[] ByteCNetCMD = new Byte[512];    //Store the header packet content
                    Byte[] ByteCNetData = new Byte[2048]; //Store the Data packet content
                    Byte[] ByteCNetCMDRes = new Byte[512];    //Store the response header packet
                    Byte[] ByteCNetDataRes = new Byte[2048]; //Store the response Data packet
                    Byte[] RbuffTmp = new Byte[4096]; //Store the entire response packet

                    UInt16 rusCMDLen = 0;       //Length of the cmd received
                    UInt16 rusDataLen = 0;      //Length of the data received         
                    UInt32 ruiMCID = 0;       // CNC MC ID
                    UInt32 ruiPCID = 0;       // CNC PC ID

                    Int32 iNetTestPacket = 0;    //Packet to be sent
                    Int32 iListCounter = 0;

                    //Send Command
                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    //Initial the Memory
                    Array.Clear(ByteCNetCMD, 0, ByteCNetCMD.Length);              //Clean
                    ByteCNetCMD = Encoding.ASCII.GetBytes(sCMDType);              //Assign CMD Type;

                    Array.Clear(ByteCNetData, 0, ByteCNetData.Length);   //Clean data packet

                    //Assign Data
                    Array.Copy(BitConverter.GetBytes(IO_ID), 0, ByteCNetData, rusDataLen, sizeof(UInt16));
                    rusDataLen += sizeof(UInt16);

                    iNetTestPacket = lcComClass.MakePacket(ByteCNetPacks, ByteCNetCMD, ((UInt16)ByteCNetCMD.Length),
                        ByteCNetData, ruiMCID, ruiPCID, rusDataLen);

                    ns.Write(ByteCNetPacks, 0, iNetTestPacket);

                    if (ns.Read(ByteCNetPacks, 0, 4000) > MinPacketSize)
                    {
                        //Receive Command and data
                        lcComClass.ParsePacket(ByteCNetPacks, ByteCNetCMDRes, ref rusCMDLen,
                            ByteCNetDataRes, ref ruiMCID, ref ruiPCID, ref rusDataLen, out mAlarm, out mResetAct, out m_bRunning);


                        if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), sCMDType) == 0)
                        {
                            // For "R_RIO_SETTING_S" (15 bytes), the status is at offset 28 and the
                            // setting starts at 32.
                            iListCounter = CommonClass.HEADER_SIZE + ByteCNetCMD.Length;

                            // An empty data part returns -999 with all outputs still at their
                            // defaults.
                            if (rusDataLen == 0) // CNC internal error
                                return -999;

                            ret = BitConverter.ToInt32(ByteCNetPacks, iListCounter);
                            iListCounter += 4;

                            if (ret == 0)
                            {
                                //Get RIO setting
                                IsEnable = BitConverter.ToBoolean(ByteCNetPacks, iListCounter);
                                iListCounter++;
                                RIOType = BitConverter.ToInt16(ByteCNetPacks, iListCounter);
                                iListCounter += 2;
                                Polarity = BitConverter.ToUInt32(ByteCNetPacks, iListCounter);
                                iListCounter += 4;
                                IsDisc = BitConverter.ToBoolean(ByteCNetPacks, iListCounter);
                                iListCounter++;
                            }

                        }
                        else if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), "ERR") == 0)
                        {
                            ret = Convert.ToInt32(Encoding.ASCII.GetString(ByteCNetDataRes, 0, rusDataLen));
                        }
                        else
                            ret = -38;
                    }
                    else
                        ret = -9; //Receive packet failed

                }
                else
                    ret = -1; //Local not exist


            }
            catch
            {
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return (ret);
        }

        /*************************************READ_RIO_setting_all*************************************/
        //
        // Summary:
        //     Read RIO setting
        //
        //
        //
        // Parameters:
        //   IO_Num:
        //     Total num of IO supported
        //
        //   IsEnable:
        //     Mark to show if this function is enable
        //
        //   RIOType:
        //      Mark to show the type of remote IO
        //
        //   Polarity:
        //     Marks a bit mask. This is a 32-bit integer; the 
        //     highest bit is the sign bit. It can be read as a value.
        //
        //   IsDisc:
        //     Marks the bit decay function, if enabled remains this bit for a period of time, 
        //     and then decays to 0
        //
        // Returns:
        //     0: successful
        //     others: Errors in CNC
        //     -1: Function was not called in this package
        //     -9: Receive packet failed
        //     -38: Receive unexpected response
        //     -999 CNetData is empty
        //

        public int READ_RIO_setting_all(out UInt16 IO_Num, out bool[] IsEnable, out Int16[] RIOType, 
            out UInt32[] Polarity, out bool[] IsDisc)
        {
            Int32 ret = 0;

            IO_Num = 0;
            IsEnable = null;
            RIOType = null;
            Polarity = null;
            IsDisc = null;

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return (-1);
            }

            CommonClass lcComClass = new CommonClass();

            try
            {

                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    //Assation
                    String sCMDType = "R_RIO_SETTING_A";  //READ command type

                    Byte[] ByteCNetPacks = new Byte[4096];    // Store the entire packet to be sent through tcp
                    Byte[] ByteCNetCMD = new Byte[512];    //Store the header packet content
                    Byte[] ByteCNetData = new Byte[2048]; //Store the Data packet content
                    Byte[] ByteCNetCMDRes = new Byte[512];    //Store the response header packet
                    Byte[] ByteCNetDataRes = new Byte[2048]; //Store the response Data packet
                    Byte[] RbuffTmp = new Byte[4096]; //Store the entire response packet

                    UInt16 rusCMDLen = 0;       //Length of the cmd received
                    UInt16 rusDataLen = 0;      //Length of the data received         
                    UInt32 ruiMCID = 0;       // CNC MC ID
                    UInt32 ruiPCID = 0;       // CNC PC ID

                    Int32 iNetTestPacket = 0;    //Packet to be sent
                    Int32 iListCounter = 0;

                    //Send Command
                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    //Initial the Memory
                    Array.Clear(ByteCNetCMD, 0, ByteCNetCMD.Length);              //Clean
                    // The request carries no data, so rusDataLen stays 0 when the packet is built.
                    ByteCNetCMD = Encoding.ASCII.GetBytes(sCMDType);              //Assign CMD Type;

                    Array.Clear(ByteCNetData, 0, ByteCNetData.Length);   //Clean data packet

                    iNetTestPacket = lcComClass.MakePacket(ByteCNetPacks, ByteCNetCMD, ((UInt16)ByteCNetCMD.Length),
                        ByteCNetData, ruiMCID, ruiPCID, rusDataLen);

                    ns.Write(ByteCNetPacks, 0, iNetTestPacket);

                    if (ns.Read(ByteCNetPacks, 0, 4000) > MinPacketSize)
                    {
                        //Receive Command and data
                        lcComClass.ParsePacket(ByteCNetPacks, ByteCNetCMDRes, ref rusCMDLen,
                            ByteCNetDataRes, ref ruiMCID, ref ruiPCID, ref rusDataLen, out mAlarm, out mResetAct, out m_bRunning);


                        if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), sCMDType) == 0)
                        {
                            // For "R_RIO_SETTING_A" (15 bytes), the status is at offset 28, the
                            // count at 32 and the first record at 34.
                            iListCounter = CommonClass.HEADER_SIZE + ByteCNetCMD.Length;

                            if (rusDataLen == 0) // CNC internal error
                                return -999;

                            ret = BitConverter.ToInt32(ByteCNetPacks, iListCounter);
                            iListCounter += 4;

                            if (ret == 0)
                            {
                                //Get RIO setting
                                IO_Num = BitConverter.ToUInt16(ByteCNetPacks, iListCounter);
                                iListCounter += 2;

                                // All four arrays share the one count, so index i refers to the
                                // same I/O in each of them.
                                IsEnable = new bool[IO_Num];
                                RIOType = new Int16[IO_Num];
                                Polarity = new UInt32[IO_Num];
                                IsDisc = new bool[IO_Num];

                                // The records use the same 8-byte layout as the single read. With
                                // 8 entries they cover offsets 34 to 97.
                                for (int i = 0; i < IO_Num; i++)
                                {
                                    IsEnable[i] = BitConverter.ToBoolean(ByteCNetPacks, iListCounter);
                                    iListCounter++;
                                    RIOType[i] = BitConverter.ToInt16(ByteCNetPacks, iListCounter);
                                    iListCounter += 2;
                                    Polarity[i] = BitConverter.ToUInt32(ByteCNetPacks, iListCounter);
                                    iListCounter += 4;
                                    IsDisc[i] = BitConverter.ToBoolean(ByteCNetPacks, iListCounter);
                                    iListCounter++;
                                }

                            }

                        }
                        else if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), "ERR") == 0)
                        {
                            ret = Convert.ToInt32(Encoding.ASCII.GetString(ByteCNetDataRes, 0, rusDataLen));
                        }
                        else
                            ret = -38;
                    }
                    else
                        ret = -9; //Receive packet failed

                }
                else
                    ret = -1; //Local not exist


            }
            catch
            {
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return (ret);
        }

        /*************************************WRITE_RIO_setting_single*************************************/
        //
        // Summary:
        //     Write RIO setting
        //
        //
        //
        // Parameters:
        //   IO_ID:
        //     The index of IO _id.
        //
        //   IsEnable:
        //     Mark to show if this function is enable
        //
        //   RIOType:
        //      Mark to show the type of remote IO
        //        0: Digital Input
        //        1: Home
        //        2: Over Travel +
        //        3: Over Travel -
        //        4: Jump Skip
        //        5: Jump Stop
        //        6: Probe
        //        7: Cutter Disable
        //        10:RIO_EMG
        //        11: RIO_IO_RESET
        //        12: RIO_Servo_Off
        //        15: IN_Timing_Read
        //        16: RIO_SINGLE_RUN
        //        20: Digital Output
        //        22: Pause & Error
        //        23: Low Lubricated Oil
        //        24: Cooler Low Level
        //
        //   Polarity:
        //     Marks a bit mask. This is a 32-bit integer; the 
        //     highest bit is the sign bit. It can be read as a value.
        //     0: 0, normal open
        //     1: 1, normal close
        //     2: both
        //
        //   IsDisc:
        //     Marks the bit decay function, if enabled remains this bit for a period of time, 
        //     and then decays to 0
        //
        // Returns:
        //     0: successful
        //     others: Errors in CNC
        //     -1: Function was not called in this package
        //     -9: Receive packet failed
        //     -38: Receive unexpected response
        //     -17: Invalid parameter
        //     -999 CNetData is empty
        //

        public int WRITE_RIO_setting_single(UInt16 IO_ID, bool IsEnable, Int16 RIOType, UInt32 Polarity, bool IsDisc)
        {
            Int32 ret = 0;

            // The index range 0 to 7 matches the single read, so an index rejected there is also
            // rejected here.
            if (IO_ID > 7)
            {
                return -17;
            }

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return (-1);
            }

            CommonClass lcComClass = new CommonClass();

            try
            {

                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    //Assation
                    String sCMDType = "W_RIO_SETTING_S";  //WRITE command type

                    Byte[] ByteCNetPacks = new Byte[4096];    // Store the entire packet to be sent through tcp
                    Byte[] ByteCNetCMD = new Byte[512];    //Store the header packet content
                    Byte[] ByteCNetData = new Byte[2048]; //Store the Data packet content
                    Byte[] ByteCNetCMDRes = new Byte[512];    //Store the response header packet
                    Byte[] ByteCNetDataRes = new Byte[2048]; //Store the response Data packet
                    Byte[] RbuffTmp = new Byte[4096]; //Store the entire response packet

                    UInt16 rusCMDLen = 0;       //Length of the cmd received
                    UInt16 rusDataLen = 0;      //Length of the data received         
                    UInt32 ruiMCID = 0;       // CNC MC ID
                    UInt32 ruiPCID = 0;       // CNC PC ID

                    Int32 iNetTestPacket = 0;    //Packet to be sent
                    Int32 iListCounter = 0;     //counter

                    //Send Command
                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    //Initial the Memory
                    Array.Clear(ByteCNetCMD, 0, ByteCNetCMD.Length);              //Clean
                    ByteCNetCMD = Encoding.ASCII.GetBytes(sCMDType);              //Assign CMD Type;

                    Array.Clear(ByteCNetData, 0, ByteCNetData.Length);   //Clean data packet

                    //Assign Data
                    Array.Copy(BitConverter.GetBytes(IO_ID), 0, ByteCNetData, rusDataLen, sizeof(UInt16));
                    rusDataLen += sizeof(UInt16);
                    // Booleans travel as exactly 0 or 1 and not as any non-zero byte.
                    ByteCNetData[rusDataLen++] = (IsEnable == true) ? (Byte)(1) : (Byte)(0);                   
                    Array.Copy(BitConverter.GetBytes(RIOType), 0, ByteCNetData, rusDataLen, sizeof(Int16));
                    rusDataLen += sizeof(Int16);
                    Array.Copy(BitConverter.GetBytes(Polarity), 0, ByteCNetData, rusDataLen, sizeof(UInt32));
                    rusDataLen += sizeof(UInt32);
                    ByteCNetData[rusDataLen++] = (IsDisc == true) ? (Byte)(1) : (Byte)(0);

                    iNetTestPacket = lcComClass.MakePacket(ByteCNetPacks, ByteCNetCMD, ((UInt16)ByteCNetCMD.Length),
                        ByteCNetData, ruiMCID, ruiPCID, rusDataLen);

                    ns.Write(ByteCNetPacks, 0, iNetTestPacket);

                    if (ns.Read(ByteCNetPacks, 0, 4000) > MinPacketSize)
                    {
                        //Receive Command and data
                        lcComClass.ParsePacket(ByteCNetPacks, ByteCNetCMDRes, ref rusCMDLen,
                            ByteCNetDataRes, ref ruiMCID, ref ruiPCID, ref rusDataLen, out mAlarm, out mResetAct, out m_bRunning);


                        if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), sCMDType) == 0)
                        {
                            // A write reply holds only the Int32 status, at offset 28 for
                            // "W_RIO_SETTING_S".
                            iListCounter = CommonClass.HEADER_SIZE + ByteCNetCMD.Length;

                            // A missing status is reported as -999 even though the write may
                            // already have reached the CNC.
                            if (rusDataLen == 0) // CNC internal error
                                return -999;

                            ret = BitConverter.ToInt32(ByteCNetPacks, iListCounter);
                            iListCounter += 4;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), "ERR") == 0)
                        {
                            ret = Convert.ToInt32(Encoding.ASCII.GetString(ByteCNetDataRes, 0, rusDataLen));
                        }
                        else
                            ret = -38;
                    }
                    else
                        ret = -9; //Receive packet failed

                }
                else
                    ret = -1; //Local not exist


            }
            catch
            {
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return (ret);
        }

        /*************************************WRITE_RIO_setting_all*************************************/
        //
        // Summary:
        //     Write RIO setting
        //
        //
        //
        // Parameters:
        //   IsEnable:
        //     Mark to show if this function is enable
        //
        //   RIOType:
        //      Mark to show the type of remote IO
        //        0: Digital Input
        //        1: Home
        //        2: Over Travel +
        //        3: Over Travel -
        //        4: Jump Skip
        //        5: Jump Stop
        //        6: Probe
        //        7: Cutter Disable
        //        10:RIO_EMG
        //        11: RIO_IO_RESET
        //        12: RIO_Servo_Off
        //        15: IN_Timing_Read
        //        16: RIO_SINGLE_RUN
        //        20: Digital Output
        //        22: Pause & Error
        //        23: Low Lubricated Oil
        //        24: Cooler Low Level
        //
        //   Polarity:
        //     Marks a bit mask. This is a 32-bit integer; the 
        //     highest bit is the sign bit. It can be read as a value.
        //
        //   IsDisc:
        //     Marks the bit decay function, if enabled remains this bit for a period of time, and
        //     then decays to 0
        //
        // Returns:
        //     0: successful
        //     others: Errors in CNC
        //     -1: Function was not called in this package
        //     -9: Receive packet failed
        //     -38: Receive unexpected response
        //     -17: Invalid parameter
        //     -999 CNetData is empty
        //

        public int WRITE_RIO_setting_all(bool[] IsEnable, Int16[] RIOType, UInt32[] Polarity, bool[] IsDisc)
        {
            Int32 ret = 0;

            // Exactly 8 records are always sent. Callers must pass arrays of length 8 and nothing
            // shorter or longer.
            int iNum = 8;

            // verify
            if (IsEnable == null || RIOType == null || Polarity == null || IsDisc == null)
            {
                return (-17);
            }

            if (IsEnable.Length != iNum || RIOType.Length != iNum || Polarity.Length != iNum || IsDisc.Length != iNum)
            {
                return (-17);
            }

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return (-1);
            }

            CommonClass lcComClass = new CommonClass();

            try
            {

                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    //Assation
                    String sCMDType = "W_RIO_SETTING_A";  //WRITE command type

                    Byte[] ByteCNetPacks = new Byte[4096];    // Store the entire packet to be sent through tcp
                    Byte[] ByteCNetCMD = new Byte[512];    //Store the header packet content
                    Byte[] ByteCNetData = new Byte[2048]; //Store the Data packet content
                    Byte[] ByteCNetCMDRes = new Byte[512];    //Store the response header packet
                    Byte[] ByteCNetDataRes = new Byte[2048]; //Store the response Data packet
                    Byte[] RbuffTmp = new Byte[4096]; //Store the entire response packet

                    UInt16 rusCMDLen = 0;       //Length of the cmd received
                    UInt16 rusDataLen = 0;      //Length of the data received         
                    UInt32 ruiMCID = 0;       // CNC MC ID
                    UInt32 ruiPCID = 0;       // CNC PC ID

                    Int32 iNetTestPacket = 0;    //Packet to be sent
                    Int32 iListCounter = 0;     //counter

                    //Send Command
                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    //Initial the Memory
                    Array.Clear(ByteCNetCMD, 0, ByteCNetCMD.Length);              //Clean
                    ByteCNetCMD = Encoding.ASCII.GetBytes(sCMDType);              //Assign CMD Type;

                    Array.Clear(ByteCNetData, 0, ByteCNetData.Length);   //Clean data packet

                    //Assign Data
                    Array.Copy(BitConverter.GetBytes(iNum), 0, ByteCNetData, rusDataLen, sizeof(UInt16));
                    rusDataLen += sizeof(UInt16);

                    // Each entry adds 8 bytes after the 2-byte count: 2 + 8 × 8 = 66 data bytes in
                    // total.
                    for (int i = 0; i < iNum; i++)
                    {
                        ByteCNetData[rusDataLen++] = (IsEnable[i] == true) ? (Byte)(1) : (Byte)(0);
                        Array.Copy(BitConverter.GetBytes(RIOType[i]), 0, ByteCNetData, rusDataLen, sizeof(Int16));
                        rusDataLen += sizeof(Int16);
                        Array.Copy(BitConverter.GetBytes(Polarity[i]), 0, ByteCNetData, rusDataLen, sizeof(UInt32));
                        rusDataLen += sizeof(UInt32);
                        ByteCNetData[rusDataLen++] = (IsDisc[i] == true) ? (Byte)(1) : (Byte)(0);
                    }

                    iNetTestPacket = lcComClass.MakePacket(ByteCNetPacks, ByteCNetCMD, ((UInt16)ByteCNetCMD.Length),
                        ByteCNetData, ruiMCID, ruiPCID, rusDataLen);


                    ns.Write(ByteCNetPacks, 0, iNetTestPacket);

                    if (ns.Read(ByteCNetPacks, 0, 4000) > MinPacketSize)
                    {
                        //Receive Command and data
                        lcComClass.ParsePacket(ByteCNetPacks, ByteCNetCMDRes, ref rusCMDLen,
                            ByteCNetDataRes, ref ruiMCID, ref ruiPCID, ref rusDataLen, out mAlarm, out mResetAct, out m_bRunning);


                        if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), sCMDType) == 0)
                        {
                            // For "W_RIO_SETTING_A" (15 bytes), the Int32 status is at offset 28.
                            iListCounter = CommonClass.HEADER_SIZE + ByteCNetCMD.Length;

                            if (rusDataLen == 0) // CNC internal error
                                return -999;

                            ret = BitConverter.ToInt32(ByteCNetPacks, iListCounter);
                            iListCounter += 4;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), "ERR") == 0)
                        {
                            ret = Convert.ToInt32(Encoding.ASCII.GetString(ByteCNetDataRes, 0, rusDataLen));
                        }
                        else
                            ret = -38;
                    }
                    else
                        ret = -9; //Receive packet failed

                }
                else
                    ret = -1; //Local not exist


            }
            catch
            {
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return (ret);
        }


        /*************************************READ_RIO_home_limit*************************************/
        //
        // Summary:
        //     Read RIO home or limit
        //
        //
        //
        // Parameters:
        //   Channel:
        //     CNC Channel
        //
        //   Port_Num:
        //     The total num of port
        //
        //   Homelimit:
        //     Mark to RIO home or limit
        //
        // Returns:
        //     0: successful
        //     others: Errors in CNC
        //     -1: Function was not called in this package
        //     -9: Receive packet failed
        //     -38: Receive unexpected response
        //     -999 CNetData is empty
        //

        public int READ_RIO_home_limit(UInt16 Channel, out UInt16 Port_Num, out bool[] Homelimit)
        {
            Int32 ret = 0;

            // The count and array are cleared first, so a failure returns Port_Num 0 and Homelimit
            // null.
            Port_Num = 0;
            Homelimit = null;

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return (-1);
            }

            CommonClass lcComClass = new CommonClass();

            try
            {

                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    //Assation
                    String sCMDType = "R_RIO_HOME_LIMIT";  //READ command type

                    Byte[] ByteCNetPacks = new Byte[4096];    // Store the entire packet to be sent through tcp
                    Byte[] ByteCNetCMD = new Byte[512];    //Store the header packet content
                    Byte[] ByteCNetData = new Byte[2048]; //Store the Data packet content
                    Byte[] ByteCNetCMDRes = new Byte[512];    //Store the response header packet
                    Byte[] ByteCNetDataRes = new Byte[2048]; //Store the response Data packet
                    Byte[] RbuffTmp = new Byte[4096]; //Store the entire response packet

                    UInt16 rusCMDLen = 0;       //Length of the cmd received
                    UInt16 rusDataLen = 0;      //Length of the data received         
                    UInt32 ruiMCID = 0;       // CNC MC ID
                    UInt32 ruiPCID = 0;       // CNC PC ID

                    Int32 iNetTestPacket = 0;    //Packet to be sent
                    Int32 iListCounter = 0;     //counter

                    //Send Command
                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    //Initial the Memory
                    Array.Clear(ByteCNetCMD, 0, ByteCNetCMD.Length);              //Clean
                    ByteCNetCMD = Encoding.ASCII.GetBytes(sCMDType);              //Assign CMD Type;

                    Array.Clear(ByteCNetData, 0, ByteCNetData.Length);   //Clean data packet

                    //Assign Data
                    Array.Copy(BitConverter.GetBytes(Channel), 0, ByteCNetData, rusDataLen, sizeof(UInt16));
                    rusDataLen += sizeof(UInt16);

                    iNetTestPacket = lcComClass.MakePacket(ByteCNetPacks, ByteCNetCMD, ((UInt16)ByteCNetCMD.Length),
                        ByteCNetData, ruiMCID, ruiPCID, rusDataLen);

                    ns.Write(ByteCNetPacks, 0, iNetTestPacket);

                    if (ns.Read(ByteCNetPacks, 0, 4000) > MinPacketSize)
                    {
                        //Receive Command and data
                        lcComClass.ParsePacket(ByteCNetPacks, ByteCNetCMDRes, ref rusCMDLen,
                            ByteCNetDataRes, ref ruiMCID, ref ruiPCID, ref rusDataLen, out mAlarm, out mResetAct, out m_bRunning);


                        if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), sCMDType) == 0)
                        {
                            // For "R_RIO_HOME_LIMIT" (16 bytes), the status is at offset 29, the
                            // count at 33 and the flags from 35.
                            iListCounter = CommonClass.HEADER_SIZE + ByteCNetCMD.Length;

                            if (rusDataLen == 0) // CNC internal error
                                return -999;

                            ret = BitConverter.ToInt32(ByteCNetPacks, iListCounter);
                            iListCounter += 4;

                            if (ret == 0)
                            {
                                //Get RIO setting
                                Port_Num = BitConverter.ToUInt16(ByteCNetPacks, iListCounter);
                                iListCounter += 2;

                                // There is one byte per port. The count comes from the CNC and not
                                // from a fixed size, even though the write side always sends 9.
                                Homelimit = new bool[Port_Num];

                                for (int i = 0; i < Port_Num; i++)
                                {
                                    Homelimit[i] = BitConverter.ToBoolean(ByteCNetPacks, iListCounter);
                                    iListCounter++;
                                }

                            }

                        }
                        else if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), "ERR") == 0)
                        {
                            ret = Convert.ToInt32(Encoding.ASCII.GetString(ByteCNetDataRes, 0, rusDataLen));
                        }
                        else
                            ret = -38;
                    }
                    else
                        ret = -9; //Receive packet failed

                }
                else
                    ret = -1; //Local not exist


            }
            catch
            {
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return (ret);
        }


        /*************************************WRITE_RIO_home_limit*************************************/
        //
        // Summary:
        //     Write RIO home or limit
        //
        //
        //
        // Parameters:
        //   Channel:
        //     CNC Channel
        //
        //   Homelimit:
        //     Mark to RIO home or limit
        //
        // Returns:
        //     0: successful
        //     others: Errors in CNC
        //     -1: Function was not called in this package
        //     -9: Receive packet failed
        //     -38: Receive unexpected response
        //     -17: Invalid parameter
        //     -999 CNetData is empty
        //

        public int WRITE_RIO_home_limit(UInt16 Channel, bool[] Homelimit)
        {
            Int32 ret = 0;

            // Exactly 9 flags are written, so the array must have length 9 or the call returns
            // -17.
            int iNum = 9;

            // verify
            if (Homelimit == null)
            {
                return (-17);
            }

            if (Homelimit.Length != iNum)
            {
                return (-17);
            }

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return (-1);
            }

            CommonClass lcComClass = new CommonClass();

            try
            {

                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    //Assation
                    String sCMDType = "W_RIO_HOME_LIMIT";  //WRITE command type

                    Byte[] ByteCNetPacks = new Byte[4096];    // Store the entire packet to be sent through tcp
                    Byte[] ByteCNetCMD = new Byte[512];    //Store the header packet content
                    Byte[] ByteCNetData = new Byte[2048]; //Store the Data packet content
                    Byte[] ByteCNetCMDRes = new Byte[512];    //Store the response header packet
                    Byte[] ByteCNetDataRes = new Byte[2048]; //Store the response Data packet
                    Byte[] RbuffTmp = new Byte[4096]; //Store the entire response packet

                    UInt16 rusCMDLen = 0;       //Length of the cmd received
                    UInt16 rusDataLen = 0;      //Length of the data received         
                    UInt32 ruiMCID = 0;       // CNC MC ID
                    UInt32 ruiPCID = 0;       // CNC PC ID

                    Int32 iNetTestPacket = 0;    //Packet to be sent
                    Int32 iListCounter = 0;     //counter

                    //Send Command
                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    //Initial the Memory
                    Array.Clear(ByteCNetCMD, 0, ByteCNetCMD.Length);              //Clean
                    ByteCNetCMD = Encoding.ASCII.GetBytes(sCMDType);              //Assign CMD Type;

                    Array.Clear(ByteCNetData, 0, ByteCNetData.Length);   //Clean data packet

                    //Assign Data
                    Array.Copy(BitConverter.GetBytes(Channel), 0, ByteCNetData, rusDataLen, sizeof(UInt16));
                    rusDataLen += sizeof(UInt16);
                    // Only the low 2 bytes of the Int32 count are copied, which gives the UInt16 9
                    // on a little-endian machine.
                    Array.Copy(BitConverter.GetBytes(iNum), 0, ByteCNetData, rusDataLen, sizeof(UInt16));
                    rusDataLen += sizeof(UInt16);

                    for (int i = 0; i < iNum; i++)
                    {
                        ByteCNetData[rusDataLen++] = (Homelimit[i] == true) ? (Byte)(1) : (Byte)(0);
                    }

                    iNetTestPacket = lcComClass.MakePacket(ByteCNetPacks, ByteCNetCMD, ((UInt16)ByteCNetCMD.Length),
                        ByteCNetData, ruiMCID, ruiPCID, rusDataLen);


                    ns.Write(ByteCNetPacks, 0, iNetTestPacket);

                    if (ns.Read(ByteCNetPacks, 0, 4000) > MinPacketSize)
                    {
                        //Receive Command and data
                        lcComClass.ParsePacket(ByteCNetPacks, ByteCNetCMDRes, ref rusCMDLen,
                            ByteCNetDataRes, ref ruiMCID, ref ruiPCID, ref rusDataLen, out mAlarm, out mResetAct, out m_bRunning);


                        if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), sCMDType) == 0)
                        {
                            // For "W_RIO_HOME_LIMIT" (16 bytes), the Int32 status is at offset 29.
                            iListCounter = CommonClass.HEADER_SIZE + ByteCNetCMD.Length;

                            if (rusDataLen == 0) // CNC internal error
                                return -999;

                            ret = BitConverter.ToInt32(ByteCNetPacks, iListCounter);
                            iListCounter += 4;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), "ERR") == 0)
                        {
                            ret = Convert.ToInt32(Encoding.ASCII.GetString(ByteCNetDataRes, 0, rusDataLen));
                        }
                        else
                            ret = -38;
                    }
                    else
                        ret = -9; //Receive packet failed

                }
                else
                    ret = -1; //Local not exist


            }
            catch
            {
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return (ret);
        }

        /*************************************READ_RIO_filter*************************************/
        //
        // Summary:
        //     Read RIO filter level
        //
        // Parameters:
        //     Filter level:
        //       0:No Filiter
        //       1:64us
        //       2:130us
        //       3:260us
        //       4:520us
        //       5:1030us
        //
        // Returns:
        //     0: successful
        //     others: Errors in CNC
        //     -1: Function was not called in this package
        //     -9: Receive packet failed
        //     -38: Receive unexpected response
        //     -999 CNetData is empty
        //

        public int READ_RIO_filter(out UInt16 FilterLevel)
        {
            Int32 ret = 0;

            // FilterLevel stays 0 on every failure path. 0 is also the valid "no filter" level, so
            // callers must check the return code.
            FilterLevel = 0;

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return (-1);
            }

            CommonClass lcComClass = new CommonClass();

            try
            {

                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    //Assation
                    String sCMDType = "R_RIO_FILTER";  //READ command type

                    Byte[] ByteCNetPacks = new Byte[4096];    // Store the entire packet to be sent through tcp
                    Byte[] ByteCNetCMD = new Byte[512];    //Store the header packet content
                    Byte[] ByteCNetData = new Byte[2048]; //Store the Data packet content
                    Byte[] ByteCNetCMDRes = new Byte[512];    //Store the response header packet
                    Byte[] ByteCNetDataRes = new Byte[2048]; //Store the response Data packet
                    Byte[] RbuffTmp = new Byte[4096]; //Store the entire response packet

                    UInt16 rusCMDLen = 0;       //Length of the cmd received
                    UInt16 rusDataLen = 0;      //Length of the data received         
                    UInt32 ruiMCID = 0;       // CNC MC ID
                    UInt32 ruiPCID = 0;       // CNC PC ID

                    Int32 iNetTestPacket = 0;    //Packet to be sent
                    Int32 iListCounter = 0;

                    //Send Command
                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    //Initial the Memory
                    Array.Clear(ByteCNetCMD, 0, ByteCNetCMD.Length);              //Clean
                    ByteCNetCMD = Encoding.ASCII.GetBytes(sCMDType);              //Assign CMD Type;

                    Array.Clear(ByteCNetData, 0, ByteCNetData.Length);   //Clean data packet

                    iNetTestPacket = lcComClass.MakePacket(ByteCNetPacks, ByteCNetCMD, ((UInt16)ByteCNetCMD.Length),
                        ByteCNetData, ruiMCID, ruiPCID, rusDataLen);

                    ns.Write(ByteCNetPacks, 0, iNetTestPacket);

                    if (ns.Read(ByteCNetPacks, 0, 4000) > MinPacketSize)
                    {
                        //Receive Command and data
                        lcComClass.ParsePacket(ByteCNetPacks, ByteCNetCMDRes, ref rusCMDLen,
                            ByteCNetDataRes, ref ruiMCID, ref ruiPCID, ref rusDataLen, out mAlarm, out mResetAct, out m_bRunning);


                        if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), sCMDType) == 0)
                        {
                            // For "R_RIO_FILTER" (12 bytes), the status is at offset 25 and the
                            // 2-byte level at 29.
                            iListCounter = CommonClass.HEADER_SIZE + ByteCNetCMD.Length;

                            if (rusDataLen == 0) // CNC internal error
                                return -999;

                            ret = BitConverter.ToInt32(ByteCNetPacks, iListCounter);
                            iListCounter += 4;

                            //Get RIO filter level
                            FilterLevel = BitConverter.ToUInt16(ByteCNetPacks, iListCounter);
                            iListCounter += 2;

                        }
                        else if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), "ERR") == 0)
                        {
                            ret = Convert.ToInt32(Encoding.ASCII.GetString(ByteCNetDataRes, 0, rusDataLen));
                        }
                        else
                            ret = -38;
                    }
                    else
                        ret = -9; //Receive packet failed

                }
                else
                    ret = -1; //Local not exist


            }
            catch
            {
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return (ret);
        }


        /*************************************WRITE_RIO_filter*************************************/
        //
        // Summary:
        //     Write RIO filter level
        //
        // Parameters:
        //     Filter level:
        //       0:No Filiter
        //       1:64us
        //       2:130us
        //       3:260us
        //       4:520us
        //       5:1030us
        //
        // Returns:
        //     0: successful
        //     others: Errors in CNC
        //     -1: Function was not called in this package
        //     -9: Receive packet failed
        //     -38: Receive unexpected response
        //     -17: Invalid parameter
        //     -999 CNetData is empty
        //

        public int WRITE_RIO_filter(UInt16 FilterLevel)
        {
            Int32 ret = 0;

            // Only levels 0 to 5 from the table above are accepted, and this is checked before the
            // link is used.
            if (FilterLevel > 5)
            {
                return -17;
            }

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return (-1);
            }

            CommonClass lcComClass = new CommonClass();

            try
            {

                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    //Assation
                    String sCMDType = "W_RIO_FILTER";  //WRITE command type

                    Byte[] ByteCNetPacks = new Byte[4096];    // Store the entire packet to be sent through tcp
                    Byte[] ByteCNetCMD = new Byte[512];    //Store the header packet content
                    Byte[] ByteCNetData = new Byte[2048]; //Store the Data packet content
                    Byte[] ByteCNetCMDRes = new Byte[512];    //Store the response header packet
                    Byte[] ByteCNetDataRes = new Byte[2048]; //Store the response Data packet
                    Byte[] RbuffTmp = new Byte[4096]; //Store the entire response packet

                    UInt16 rusCMDLen = 0;       //Length of the cmd received
                    UInt16 rusDataLen = 0;      //Length of the data received         
                    UInt32 ruiMCID = 0;       // CNC MC ID
                    UInt32 ruiPCID = 0;       // CNC PC ID

                    Int32 iNetTestPacket = 0;    //Packet to be sent
                    Int32 iListCounter = 0;

                    //Send Command
                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    //Initial the Memory
                    Array.Clear(ByteCNetCMD, 0, ByteCNetCMD.Length);              //Clean
                    ByteCNetCMD = Encoding.ASCII.GetBytes(sCMDType);              //Assign CMD Type;

                    Array.Clear(ByteCNetData, 0, ByteCNetData.Length);   //Clean data packet
                    // The request data is the 2-byte level alone.
                    Array.Copy(BitConverter.GetBytes(FilterLevel), 0, ByteCNetData, rusDataLen, sizeof(UInt16));
                    rusDataLen += sizeof(UInt16);

                    iNetTestPacket = lcComClass.MakePacket(ByteCNetPacks, ByteCNetCMD, ((UInt16)ByteCNetCMD.Length),
                        ByteCNetData, ruiMCID, ruiPCID, rusDataLen);

                    ns.Write(ByteCNetPacks, 0, iNetTestPacket);

                    if (ns.Read(ByteCNetPacks, 0, 4000) > MinPacketSize)
                    {
                        //Receive Command and data
                        lcComClass.ParsePacket(ByteCNetPacks, ByteCNetCMDRes, ref rusCMDLen,
                            ByteCNetDataRes, ref ruiMCID, ref ruiPCID, ref rusDataLen, out mAlarm, out mResetAct, out m_bRunning);


                        if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), sCMDType) == 0)
                        {
                            // For "W_RIO_FILTER" (12 bytes), the Int32 status is at offset 25.
                            iListCounter = CommonClass.HEADER_SIZE + ByteCNetCMD.Length;

                            if (rusDataLen == 0) // CNC internal error
                                return -999;

                            ret = BitConverter.ToInt32(ByteCNetPacks, iListCounter);
                            iListCounter += 4;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), "ERR") == 0)
                        {
                            ret = Convert.ToInt32(Encoding.ASCII.GetString(ByteCNetDataRes, 0, rusDataLen));
                        }
                        else
                            ret = -38;
                    }
                    else
                        ret = -9; //Receive packet failed

                }
                else
                    ret = -1; //Local not exist


            }
            catch
            {
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return (ret);
        }

        /*************************************READ_magazine_info*************************************/
        //
        // Summary:
        //     Read magazine_info
        //
        // Parameters:
        //     MagaID: The index of the knife magazine
        //       For CNC MC, the value is 0
        //       For CNC Multiple Chanel, the value range is 0..1
        //     CutterNum: Total number of available knife slots
        //     CMDCutterID: Location CMD
        //     StandbyCutterID: Standby position knife ID
        //     StandbyMagaID: Standby position knife magazine ID
        //     SPCutterID: The special knife ID
        //     CutterID: The knife ID information
        //
        // Returns:
        //     0: successful
        //     others: Errors in CNC
        //     -1: Function was not called in this package
        //     -9: Receive packet failed
        //     -38: Receive unexpected response
        //     -17: Invalid parameter
        //     -999 CNetData is empty

        public int READ_magazine_info(UInt16 MagaID, out UInt16 CutterNum, out UInt16 CMDCutterID, out UInt16 StandbyCutterID,
            out UInt16 StandbyMagaID, out Int16 SPCutterID, out Int16[] CutterID)
        {
            Int32 ret = 0;
            CutterNum = 0;
            CMDCutterID = 0;
            StandbyCutterID = 0;
            StandbyMagaID = 0;
            SPCutterID = 0;
            CutterID = null;

            // Only magazines 0 and 1 pass this check. Whether 1 exists depends on the CNC, which
            // answers through its status.
            if (MagaID != 0 && MagaID != 1)
            {
                return -17;
            }

            if ((LocalIP == null) || (RemoteIP == null))
            {
                return (-1);
            }

            CommonClass lcComClass = new CommonClass();

            try
            {

                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    //Assation
                    String sCMDType = "R_CUTTERMAGA";  //READ command type

                    Byte[] ByteCNetPacks = new Byte[4096];    // Store the entire packet to be sent through tcp
                    Byte[] ByteCNetCMD = new Byte[512];    //Store the header packet content
                    Byte[] ByteCNetData = new Byte[2048]; //Store the Data packet content
                    Byte[] ByteCNetCMDRes = new Byte[512];    //Store the response header packet
                    Byte[] ByteCNetDataRes = new Byte[2048]; //Store the response Data packet
                    Byte[] RbuffTmp = new Byte[4096]; //Store the entire response packet

                    UInt16 rusCMDLen = 0;       //Length of the cmd received
                    UInt16 rusDataLen = 0;      //Length of the data received         
                    UInt32 ruiMCID = 0;       // CNC MC ID
                    UInt32 ruiPCID = 0;       // CNC PC ID

                    Int32 iNetTestPacket = 0;    //Packet to be sent
                    Int32 iListCounter = 0;

                    //Send Command
                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = mTimeout;

                    //Initial the Memory
                    Array.Clear(ByteCNetCMD, 0, ByteCNetCMD.Length);              //Clean
                    ByteCNetCMD = Encoding.ASCII.GetBytes(sCMDType);              //Assign CMD Type;

                    Array.Clear(ByteCNetData, 0, ByteCNetData.Length);   //Clean data packet
                    // The request data is the 2-byte magazine index.
                    Array.Copy(BitConverter.GetBytes(MagaID), 0, ByteCNetData, rusDataLen, sizeof(UInt16));
                    rusDataLen += sizeof(UInt16);

                    iNetTestPacket = lcComClass.MakePacket(ByteCNetPacks, ByteCNetCMD, ((UInt16)ByteCNetCMD.Length),
                        ByteCNetData, ruiMCID, ruiPCID, rusDataLen);

                    ns.Write(ByteCNetPacks, 0, iNetTestPacket);

                    if (ns.Read(ByteCNetPacks, 0, 4000) > MinPacketSize)
                    {
                        //Receive Command and data
                        lcComClass.ParsePacket(ByteCNetPacks, ByteCNetCMDRes, ref rusCMDLen,
                            ByteCNetDataRes, ref ruiMCID, ref ruiPCID, ref rusDataLen, out mAlarm, out mResetAct, out m_bRunning);


                        if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), sCMDType) == 0)
                        {
                            // For "R_CUTTERMAGA" (12 bytes), the status is at offset 25, the five
                            // header fields at 29 to 38 and the slot IDs from 39.
                            iListCounter = CommonClass.HEADER_SIZE + ByteCNetCMD.Length;

                            if (rusDataLen == 0) // CNC internal error
                                return -999;

                            ret = BitConverter.ToInt32(ByteCNetPacks, iListCounter);
                            iListCounter += 4;

                            // The header fields and slot list are filled only when the status is
                            // 0. Otherwise every output keeps its default.
                            if (ret == 0)
                            {
                                CutterNum = BitConverter.ToUInt16(ByteCNetPacks, iListCounter);
                                iListCounter += 2;
                                CMDCutterID = BitConverter.ToUInt16(ByteCNetPacks, iListCounter);
                                iListCounter += 2;
                                StandbyCutterID = BitConverter.ToUInt16(ByteCNetPacks, iListCounter);
                                iListCounter += 2;
                                StandbyMagaID = BitConverter.ToUInt16(ByteCNetPacks, iListCounter);
                                iListCounter += 2;
                                // SPCutterID is signed, unlike the three ID fields before it, so
                                // negative values from the CNC are kept.
                                SPCutterID = BitConverter.ToInt16(ByteCNetPacks, iListCounter);
                                iListCounter += 2;

                                // Each slot is a signed 2-byte ID. With 24 slots the list covers
                                // offsets 39 to 86. A CutterNum of 0 gives an empty array.
                                CutterID = new Int16[CutterNum];

                                for (int i = 0; i < CutterNum; i++)
                                {
                                    CutterID[i] = BitConverter.ToInt16(ByteCNetPacks, iListCounter);
                                    iListCounter += 2;
                                }
                            }

                        }
                        else if (String.Compare(Encoding.ASCII.GetString(ByteCNetCMDRes, 0, rusCMDLen), "ERR") == 0)
                        {
                            // The "ERR" code is parsed from ASCII text. A parse failure becomes -1
                            // through the catch.
                            ret = Convert.ToInt32(Encoding.ASCII.GetString(ByteCNetDataRes, 0, rusDataLen));
                        }
                        else
                            ret = -38;
                    }
                    else
                        ret = -9; //Receive packet failed

                }
                else
                    ret = -1; //Local not exist


            }
            catch
            {
                // Exceptions from the socket or from parsing all map to -1. The semaphore is still
                // released by the finally.
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return (ret);
        }
    }
}
