// CNCInfoClass part: PLC address and macro variable reads/writes, single CNC/servo parameter reads, HMI information.
using System;
using System.Text;
using System.Net.Sockets;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        #region PLC address

        /// <summary>
        /// Returns the byte count the controller expects for a PLC address range, without any
        /// traffic: bit devices (types 2 and 3) are packed 16 to a word from DevStart, type 8 takes
        /// one word per address. A bad type, a zero count or a range past the type's last address
        /// (3071, 511, 1535) gives -17.
        /// </summary>
        public int READ_PLC_ADDR_BUFFSIZE(uint DevType, uint DevStart, uint DevNum)
        {
            uint lastAddr;

            switch (DevType)
            {
                case 2: lastAddr = 3071; break;
                case 3: lastAddr = 511; break;
                case 8: lastAddr = 1535; break;
                default: return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }

            if (DevNum == 0 || DevStart > lastAddr || DevNum > lastAddr - DevStart + 1)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            if (DevType == 8)
                return (int)DevNum * 2;
            return (int)((DevNum + 15) / 16) * 2;
        }

        /// <summary>
        /// Reads the READ_PLC_ADDR_BUFFSIZE bytes of a PLC address range. The reply may come in
        /// several packets carrying the total length, each but the last answered with ACK.
        /// RetArray stays null unless exactly that many bytes arrive (-23 otherwise).
        /// </summary>
        public int READ_PLC_ADDR(uint DevType, uint DevStart, uint DevNum, out byte[] RetArray)
        {
            int ret = 0;

            RetArray = null;

            int buffsize = READ_PLC_ADDR_BUFFSIZE(DevType, DevStart, DevNum);
            if (buffsize < 0)
                return buffsize;

            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            CommonClass CCMD = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                //Connect
                if ((m_TcpClient != null) && m_TcpClient.Connected)
                {
                    String snd_CMD = "R_PLC_ADDR";
                    byte[] tot_buff = new byte[4000]; //Total packet
                    byte[] C_CMD = Encoding.ASCII.GetBytes(snd_CMD);
                    byte[] s_DATA = PlcAddrHeader(DevType, DevStart, DevNum);
                    byte[] cCMD = new byte[512];
                    byte[] cDATA = new byte[2048];
                    byte[] fDATA = new byte[buffsize];

                    ushort cCMD_Len = 0;	//length of command received
                    ushort s_DATA_len = 0;	//length of data received
                    uint TDATALEN = 0;	//total data length
                    uint npacket = 0;	//Number of packets
                    uint recvCount = 0;	//bytes received so far
                    int len;

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;

                    len = CCMD.MakePacket(tot_buff, C_CMD, (ushort)C_CMD.Length, s_DATA, 0, 0, (ushort)s_DATA.Length);
                    stream.Write(tot_buff, 0, len);

                    do
                    {
                        if (stream.Read(tot_buff, 0, 4000) <= MinPacketSize)
                        {
                            ret = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                            break;
                        }

                        CCMD.ParsePacket(tot_buff, cCMD, ref cCMD_Len, cDATA, ref TDATALEN, ref npacket, ref s_DATA_len, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ERR") == 0)
                        {
                            ret = Convert.ToInt32(Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
                            break;
                        }
                        if (string.Compare(Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), snd_CMD) != 0)
                        {
                            ret = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                            break;
                        }

                        // More bytes than expected throw here and end as -1.
                        Array.Copy(cDATA, 0, fDATA, recvCount, s_DATA_len);
                        recvCount += s_DATA_len;
                        if (recvCount < TDATALEN)
                            CCMD.CmdACK(stream);
                    } while (recvCount < TDATALEN);

                    if (ret == 0)
                    {
                        if (recvCount == buffsize)
                            RetArray = fDATA;
                        else
                            ret = (int)APIReturnCode.API_RET_RETURN_NULL;
                    }
                }
                else
                {
                    ret = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                ret = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return ret;
        }

        /// <summary>
        /// Writes SetArray to a PLC address range like WRITE_PLC_ADDR_NoPerm, after the working
        /// state and user-1 permission checks, with its own command name.
        /// </summary>
        public int WRITE_PLC_ADDR(uint DevType, uint DevStart, uint DevNum, byte[] SetArray)
        {
            int ret = READ_PLC_ADDR_BUFFSIZE(DevType, DevStart, DevNum);
            if (ret < 0)
                return ret;
            if (SetArray == null || SetArray.Length != ret)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            if ((ret = CheckPermOnWorking()) != 0)
                return ret;
            // Only a negative answer refuses the write, as in WRITE_cutter.
            if (Check_current_permission((ushort)Permission.User_1) < 0)
                return (int)APIReturnCode.API_RET_USER1_PERM_ERR;

            return UploadCommand("W_PLC_ADDR", PlcAddrHeader(DevType, DevStart, DevNum), SetArray);
        }

        /// <summary>
        /// The customer write: WRITE_PLC_ADDR_NoPerm ("W_CUS_PLC_ADDR") once the working state
        /// check passes and the user-1 level answers its default-password check.
        /// </summary>
        public int WRITE_Customized_PLC_ADDR(uint DevType, uint DevStart, uint DevNum, byte[] SetArray)
        {
            int ret;

            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            if ((ret = CheckPermOnWorking()) != 0)
                return ret;
            if (Check_default_password((ushort)Permission.User_1) < 0)
                return (int)APIReturnCode.API_RET_USER1_PERM_ERR;

            return WRITE_PLC_ADDR_NoPerm(DevType, DevStart, DevNum, SetArray);
        }

        /// <summary>
        /// The 7-byte request header of the PLC address commands: type, start and count as two
        /// bytes each, then the fixed parameter byte 1 (as WRITE_PLC_ADDR_NoPerm sends).
        /// </summary>
        private static byte[] PlcAddrHeader(uint DevType, uint DevStart, uint DevNum)
        {
            byte[] header = new byte[7];

            Array.Copy(BitConverter.GetBytes(DevType), 0, header, 0, 2);
            Array.Copy(BitConverter.GetBytes(DevStart), 0, header, 2, 2);
            Array.Copy(BitConverter.GetBytes(DevNum), 0, header, 4, 2);
            header[6] = 1;
            return header;
        }

        #endregion

        #region Macro variable

        /// <summary>
        /// Reads one macro variable by its absolute number. The reply holds a 4-byte status, then
        /// the value as a double; RetValue is set only when the status is 0.
        /// </summary>
        public int READ_MacroVariablebyID(ushort Channel, uint MacroID, out double RetValue)
        {
            int ret;
            byte[] RxPayload;
            ushort RxPayloadLength;
            byte[] TxPayload = new byte[6];

            RetValue = 0;

            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            try
            {
                Array.Copy(BitConverter.GetBytes(Channel), 0, TxPayload, 0, 2);
                Array.Copy(BitConverter.GetBytes(MacroID), 0, TxPayload, 2, 4);

                ret = NormalCommand(ref CMDSemaphore, "R_MACROVAR_ID", TxPayload, (ushort)TxPayload.Length, out RxPayload, out RxPayloadLength);
                if (ret == 0)
                {
                    ret = BitConverter.ToInt32(RxPayload, 0);
                    if (ret == 0)
                        RetValue = BitConverter.ToDouble(RxPayload, 4);
                }
            }
            catch
            {
                ret = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }

            return ret;
        }

        /// <summary>
        /// Writes VarLength consecutive macro variables of VarType from VarIndex, after the
        /// user-1 permission check. The ranges are READ_MacroVariable's.
        /// </summary>
        public int WRITE_MacroVariable(ushort Channel, uint VarType, uint VarIndex, uint VarLength, double[] VarArray)
        {
            return WriteMacroVariable(Channel, VarType, VarIndex, VarLength, VarArray, true);
        }

        /// <summary>
        /// WRITE_MacroVariable without the permission check; the working state check still runs.
        /// </summary>
        public int WRITE_MacroVariableNoPerm(ushort Channel, uint VarType, uint VarIndex, uint VarLength, double[] VarArray)
        {
            return WriteMacroVariable(Channel, VarType, VarIndex, VarLength, VarArray, false);
        }

        /// <summary>
        /// Writes one macro variable by its absolute number after the working state and user-1
        /// permission checks. The reply holds the controller's 4-byte status.
        /// </summary>
        public int WRITE_MacroVariablebyID(ushort Channel, uint MacroID, double SetValue)
        {
            int ret;
            byte[] RxPayload;
            ushort RxPayloadLength;
            byte[] TxPayload = new byte[14];

            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            if ((ret = CheckPermOnWorking()) != 0)
                return ret;
            if (Check_current_permission((ushort)Permission.User_1) < 0)
                return (int)APIReturnCode.API_RET_USER1_PERM_ERR;

            try
            {
                Array.Copy(BitConverter.GetBytes(Channel), 0, TxPayload, 0, 2);
                Array.Copy(BitConverter.GetBytes(MacroID), 0, TxPayload, 2, 4);
                Array.Copy(BitConverter.GetBytes(SetValue), 0, TxPayload, 6, 8);

                ret = NormalCommand(ref CMDSemaphore, "W_MACROVAR_ID", TxPayload, (ushort)TxPayload.Length, out RxPayload, out RxPayloadLength);
                if (ret == 0)
                    ret = BitConverter.ToInt32(RxPayload, 0);
            }
            catch
            {
                ret = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }

            return ret;
        }

        /// <summary>
        /// VarType 0 to 3 covers the absolute numbers 1-50, 51-250, 1601-1800 and 10001-11000, and
        /// VarIndex counts from 0 within it, as in READ_MacroVariable. The header is channel,
        /// absolute first number and count (2 bytes each); the values follow as doubles.
        /// </summary>
        private int WriteMacroVariable(ushort Channel, uint VarType, uint VarIndex, uint VarLength, double[] VarArray, bool bPerm)
        {
            int ret;
            uint first, last;

            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            switch (VarType)
            {
                case 0: first = 1; last = 50; break;
                case 1: first = 51; last = 250; break;
                case 2: first = 1601; last = 1800; break;
                case 3: first = 10001; last = 11000; break;
                default: return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }

            if (VarIndex > last - first || VarLength == 0 || VarLength > last - first + 1 - VarIndex ||
                VarArray == null || VarArray.Length != VarLength)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            if ((ret = CheckPermOnWorking()) != 0)
                return ret;
            if (bPerm && Check_current_permission((ushort)Permission.User_1) < 0)
                return (int)APIReturnCode.API_RET_USER1_PERM_ERR;

            byte[] header = new byte[6];
            byte[] values = new byte[VarLength * 8];

            Array.Copy(BitConverter.GetBytes(Channel), 0, header, 0, 2);
            Array.Copy(BitConverter.GetBytes(VarIndex + first), 0, header, 2, 2);
            Array.Copy(BitConverter.GetBytes(VarLength), 0, header, 4, 2);
            for (int i = 0; i < VarLength; i++)
                Array.Copy(BitConverter.GetBytes(VarArray[i]), 0, values, i * 8, 8);

            return UploadCommand("W_MACROVAR", header, values);
        }

        #endregion

        #region Single parameter and HMI

        /// <summary>
        /// Reads one CNC parameter; the request is group, parameter, channel and axis (2 bytes
        /// each) and the reply a 4-byte status followed by the raw value.
        /// </summary>
        public int READ_CNCPARA_S(ushort GroupID, ushort ParaID, ushort CHNr, ushort AXNr, out byte[] PARA)
        {
            return ReadParameterSingle("R_CNCPARA_S", GroupID, ParaID, CHNr, AXNr, out PARA);
        }

        /// <summary>
        /// Reads one servo parameter, laid out as READ_CNCPARA_S.
        /// </summary>
        public int READ_SERPARA_S(ushort GroupID, ushort ParaID, ushort CHNr, ushort AXNr, out byte[] PARA)
        {
            return ReadParameterSingle("R_SERPARA_S", GroupID, ParaID, CHNr, AXNr, out PARA);
        }

        /// <summary>
        /// PARA gets the reply bytes after the status, and stays null unless the status is 0.
        /// </summary>
        private int ReadParameterSingle(string strCMD, ushort GroupID, ushort ParaID, ushort CHNr, ushort AXNr, out byte[] PARA)
        {
            int ret;
            byte[] RxPayload;
            ushort RxPayloadLength;
            byte[] TxPayload = new byte[8];

            PARA = null;

            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            try
            {
                // The field order of W_SERPARA_S (WRITE_single_servo_parameter).
                Array.Copy(BitConverter.GetBytes(GroupID), 0, TxPayload, 0, 2);
                Array.Copy(BitConverter.GetBytes(ParaID), 0, TxPayload, 2, 2);
                Array.Copy(BitConverter.GetBytes(CHNr), 0, TxPayload, 4, 2);
                Array.Copy(BitConverter.GetBytes(AXNr), 0, TxPayload, 6, 2);

                ret = NormalCommand(ref CMDSemaphore, strCMD, TxPayload, (ushort)TxPayload.Length, out RxPayload, out RxPayloadLength);
                if (ret == 0)
                {
                    ret = BitConverter.ToInt32(RxPayload, 0);
                    if (ret == 0)
                    {
                        PARA = new byte[RxPayloadLength - 4];
                        Array.Copy(RxPayload, 4, PARA, 0, PARA.Length);
                    }
                }
            }
            catch
            {
                ret = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }

            return ret;
        }

        /// <summary>
        /// Reads the HMI's state. The reply is a 4-byte status, then HMIStatus (4), HMIMode,
        /// UserPerm, ScreenID, CNCVer, HMIVer (2 each), CNCType (4), the alarm count (2) and per
        /// alarm its type, code and 7 data words (2 bytes each). The outs are filled only when the
        /// status is 0.
        /// </summary>
        public int READ_HMIINFO(out int HMIStatus, out ushort HMIMode, out ushort UserPerm, out ushort ScreenID, out ushort CNCVer, out ushort HMIVer, out uint CNCType, out ushort[] AlarmType, out ushort[] AlarmCode, out ushort[,] AlarmData)
        {
            int ret;
            int idx = 0;
            byte[] RxPayload;
            ushort RxPayloadLength;

            HMIStatus = 0; HMIMode = 0; UserPerm = 0; ScreenID = 0; CNCVer = 0; HMIVer = 0; CNCType = 0;
            AlarmType = null; AlarmCode = null; AlarmData = null;

            if (LocalIP == null || RemoteIP == null)
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            try
            {
                ret = NormalCommand(ref CMDSemaphore, "R_HMIINFO", new byte[0], 0, out RxPayload, out RxPayloadLength);
                if (ret == 0)
                {
                    ret = BitConverter.ToInt32(RxPayload, idx); idx += 4;
                    if (ret == 0)
                    {
                        HMIStatus = BitConverter.ToInt32(RxPayload, idx); idx += 4;
                        HMIMode = BitConverter.ToUInt16(RxPayload, idx); idx += 2;
                        UserPerm = BitConverter.ToUInt16(RxPayload, idx); idx += 2;
                        ScreenID = BitConverter.ToUInt16(RxPayload, idx); idx += 2;
                        CNCVer = BitConverter.ToUInt16(RxPayload, idx); idx += 2;
                        HMIVer = BitConverter.ToUInt16(RxPayload, idx); idx += 2;
                        CNCType = BitConverter.ToUInt32(RxPayload, idx); idx += 4;

                        ushort AlarmCount = BitConverter.ToUInt16(RxPayload, idx); idx += 2;
                        AlarmType = new ushort[AlarmCount];
                        AlarmCode = new ushort[AlarmCount];
                        AlarmData = new ushort[AlarmCount, 7];
                        for (int i = 0; i < AlarmCount; i++)
                        {
                            AlarmType[i] = BitConverter.ToUInt16(RxPayload, idx); idx += 2;
                            AlarmCode[i] = BitConverter.ToUInt16(RxPayload, idx); idx += 2;
                            for (int j = 0; j < 7; j++)
                            {
                                AlarmData[i, j] = BitConverter.ToUInt16(RxPayload, idx); idx += 2;
                            }
                        }
                    }
                }
            }
            catch
            {
                ret = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }

            return ret;
        }

        #endregion

        #region Upload

        /// <summary>
        /// Sends Header, and after its ACK sends Data in numbered packets of at most 2048 bytes that
        /// carry Data's total length; each but the last is answered with ACK, the last with strCMD
        /// and the result as ASCII text. "ERR" gives its number, another reply -38, a short read -9.
        /// </summary>
        private int UploadCommand(string strCMD, byte[] Header, byte[] Data)
        {
            int ret = 0;
            CommonClass CCMD = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                //Connect
                if ((m_TcpClient != null) && m_TcpClient.Connected)
                {
                    byte[] tot_buff = new byte[4000]; //Total packet
                    byte[] C_CMD = Encoding.ASCII.GetBytes(strCMD);
                    byte[] s_DATA = new byte[2048];
                    byte[] cCMD = new byte[512];
                    byte[] cDATA = new byte[2048];

                    ushort cCMD_Len = 0;	//length of command received
                    ushort s_DATA_len = 0;	//length of data received
                    uint TDATALEN = 0;	//total data length
                    uint npacket = 0;	//Number of packets
                    uint sendPacketNo = 0;	//number of the data packet being sent
                    int sendCount = 0;	//bytes of Data sent
                    int buffcnt;
                    int len;

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;

                    len = CCMD.MakePacket(tot_buff, C_CMD, (ushort)C_CMD.Length, Header, 0, 0, (ushort)Header.Length);
                    stream.Write(tot_buff, 0, len);

                    while (true)
                    {
                        if (stream.Read(tot_buff, 0, 4000) <= MinPacketSize)
                        {
                            ret = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                            break;
                        }

                        CCMD.ParsePacket(tot_buff, cCMD, ref cCMD_Len, cDATA, ref TDATALEN, ref npacket, ref s_DATA_len, out mAlarm, out mResetAct, out m_bRunning);
                        string reply = Encoding.ASCII.GetString(cCMD, 0, cCMD_Len);
                        if (string.Compare(reply, "ERR") == 0 ||
                            (sendCount == Data.Length && string.Compare(reply, strCMD) == 0))
                        {
                            ret = Convert.ToInt32(Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
                            break;
                        }
                        if (sendCount == Data.Length || string.Compare(reply, "ACK") != 0)
                        {
                            ret = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                            break;
                        }

                        buffcnt = Math.Min(Data.Length - sendCount, s_DATA.Length);
                        Array.Copy(Data, sendCount, s_DATA, 0, buffcnt);
                        len = CCMD.MakePacket(tot_buff, C_CMD, (ushort)C_CMD.Length, s_DATA, (uint)Data.Length, sendPacketNo++, (ushort)buffcnt);
                        stream.Write(tot_buff, 0, len);
                        sendCount += buffcnt;
                    }
                }
                else
                {
                    ret = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                ret = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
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
