/*
 * Runs request/reply commands against a CNC controller over the shared TcpClient: one uploads a
 * byte array into a PLC address range, one clears the process-time counters, and the rest read
 * controller, channel, status, code and counter data. Every method follows the same path: it
 * checks LocalIP/RemoteIP, takes CMDSemaphore, frames a command with CommonClass.MakePacket,
 * writes it, reads one reply into a 4000-byte buffer, and parses it with CommonClass.ParsePacket.
 * A reply that echoes the command name is success, "ERR" carries a decimal error code as text,
 * anything else gives -38, a short reply -9, and no connection or any exception -1. Each
 * ParsePacket call also overwrites the shared mAlarm, mResetAct and m_bRunning fields, so they
 * always reflect the latest reply to any command.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        /// <summary>
        /// Checks a PLC address range and a byte array, then uploads the array in a handshake: a
        /// header packet, an ACK, data chunks with an ACK after each non-final chunk, and a final
        /// result reply. Unlike CLEAR_processtime it makes no CheckPermOnWorking call. Returns the
        /// controller's result code, -17 for bad arguments, -1 for no connection or any exception,
        /// -9 for a short reply and -38 for an unexpected reply.
        /// </summary>
        public int WRITE_PLC_ADDR_NoPerm(uint DevType, uint DevStart, uint DevNum, byte[] SetArray)
        {
            // Each data chunk holds at most 2048 bytes, the same size as s_DATA, so copying a
            // chunk into s_DATA stays in bounds.
            int buffsize = 2048;
            int ret = 0;
            int buffcnt;
            bool found;

            // found becomes true only after the last chunk has been written, and it decides
            // whether the final result reply is read.
            found = false;

            // Only device types 2, 3 and 8 are accepted. Any other type, or a zero count for an
            // accepted type, returns -17 before any network traffic.
            if (DevType == 2 || DevType == 3 || DevType == 8)
            {
                if (DevNum == 0)
                {
                    return -17;
                }
            }
            else
            {
                return -17;
            }

            // Highest address by type: 3071 for type 2, 511 for type 3, 1535 for type 8, and both
            // the first and the last address must fit. Example: type 3, start 500, count 20 gives
            // a last address of 519 > 511, so -17. Start 500 with count 12 ends at 511 and passes.
            if (DevType == 2 && (DevStart > 3071 || ((DevStart + DevNum - 1) > 3071)))
                return -17;
            if (DevType == 3 && (DevStart > 511 || ((DevStart + DevNum - 1) > 511)))
                return -17;
            if (DevType == 8 && (DevStart > 1535 || ((DevStart + DevNum - 1) > 1535)))
                return -17;

            if (SetArray == null || SetArray.Length == 0)
            {
                return -17;
            }


            // This check runs before the semaphore is taken, so returning here holds no lock.
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }
            // SetArray must be exactly the byte count READ_PLC_ADDR_BUFFSIZE reports for the same
            // type, start and count. Any mismatch returns -17 before the connection is used.
            int buffer_size_from_sending_message = READ_PLC_ADDR_BUFFSIZE(DevType, DevStart, DevNum);
            if (buffer_size_from_sending_message != SetArray.Length)
                return -17;

            // CommonClass frames outgoing packets and splits replies. A fresh instance is created
            // for each call.
            CommonClass CCMD = new CommonClass();

            try
            {
                // CMDSemaphore serializes commands on the shared connection, and every method here
                // waits on it. The finally block releases it on every exit, including exceptions.
                CMDSemaphore.WaitOne();
                //Connect				
                if ((m_TcpClient != null) && m_TcpClient.Connected)
                {
                    #region ______

                    #region const value and declare
                    // -- declare & allocate memory
                    String snd_CMD = "W_CUS_PLC_ADDR";

                    // tot_buff holds each outgoing packet and each reply in turn. Every Read
                    // overwrites what was sent before.
                    byte[] tot_buff = new byte[4000]; //Total packet
                    byte[] C_CMD = new byte[512];
                    byte[] s_DATA = new byte[2048];
                    byte[] cCMD = new byte[512];
                    byte[] cDATA = new byte[2048];
                    byte[] fDATA = new byte[0x4000];

                    ushort cCMD_Len = 0;	//length of data received
                    ushort s_DATA_len = 0;	//sending data length
                    uint TDATALEN = 0;	//total data length
                    uint npacket = 0;	//Number of packets
                    uint totalValCount = 0;	//Total Value Count
                    // totalValCount decides when the loop ends and addedRelativeArrayPos is the
                    // copy offset into SetArray. Both advance by the chunk size.
                    uint addedRelativeArrayPos = 0;	//sending pos of SetArray
                    int len;
                    // Fixed trailing byte of the 7-byte header payload.
                    byte ipara = 1;		//ipara 1 → fixed value


                    NetworkStream stream = m_TcpClient.GetStream();
                    // mTimeout applies to every Read below. A timeout surfaces as an exception,
                    // which the catch turns into -1.
                    stream.ReadTimeout = mTimeout;
                    #endregion

                    #region --0. Prepare & First Sending
                    // --0. Prepare total packet
                    Array.Clear(C_CMD, 0, C_CMD.Length);
                    // C_CMD is replaced by the ASCII bytes of the command name, so its length is
                    // the name's length (14 for W_CUS_PLC_ADDR). That length is what MakePacket
                    // receives.
                    C_CMD = System.Text.Encoding.ASCII.GetBytes(snd_CMD);
                    Array.Clear(s_DATA, 0, s_DATA.Length);
                    // Only the first two bytes of each uint's GetBytes result are copied, so
                    // DevType, DevStart and DevNum go out as 16-bit values in host byte order. The
                    // header payload is 2+2+2+1 = 7 bytes.
                    Array.Copy(BitConverter.GetBytes(DevType), 0, s_DATA, 0, 2);
                    s_DATA_len += 2;
                    Array.Copy(BitConverter.GetBytes(DevStart), 0, s_DATA, s_DATA_len, 2);
                    s_DATA_len += 2;
                    Array.Copy(BitConverter.GetBytes(DevNum), 0, s_DATA, s_DATA_len, 2);
                    s_DATA_len += 2;
                    s_DATA[s_DATA_len] = ipara;
                    s_DATA_len += 1;

                    // -- make total packet
                    len = CCMD.MakePacket(tot_buff, C_CMD, (ushort)C_CMD.Length, s_DATA, 0, 0, s_DATA_len);

                    // -- Sending
                    stream.Write(tot_buff, 0, len);

                    #endregion

                    #region --1. Receive (step-1) ack or err
                    // One Read is taken as the whole reply. A read of MinPacketSize bytes or fewer
                    // returns -9.
                    if (stream.Read(tot_buff, 0, 4000) > MinPacketSize)
                    {

                        // ParsePacket fills cCMD/cCMD_Len and cDATA from the reply and rewrites
                        // s_DATA_len. From here on, s_DATA_len is the length ParsePacket reports
                        // for the reply data, not the header length.
                        CCMD.ParsePacket(tot_buff, cCMD, ref cCMD_Len, cDATA, ref TDATALEN, ref npacket, ref s_DATA_len, out mAlarm, out mResetAct, out m_bRunning);
                        // The controller must answer ACK before any data is sent. An ERR reply
                        // carries a decimal code as ASCII text in cDATA, which becomes the return
                        // value.
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ACK") == 0)
                        {
                            #region ---------> ack
                            #region ------ step-2.Sending file data							

                            // Data packets are numbered from 0, and the number increments after
                            // each MakePacket call.
                            int sendPacketNo = 0;	//number of the data packet being sent

                            while (!found)
                            {
                                // --Prepare to make packet
                                if ((SetArray.Length - totalValCount) < buffsize)
                                    buffcnt = (int)(SetArray.Length - totalValCount);
                                else
                                    buffcnt = buffsize;

                                // Clearing s_DATA first means that when the last chunk is short,
                                // no bytes from the previous chunk remain after the buffcnt bytes.
                                Array.Clear(s_DATA, 0, s_DATA.Length);

                                Array.Copy(SetArray, addedRelativeArrayPos, s_DATA, 0, buffcnt);

                                // Each data packet carries the total array length, its own
                                // sequence number and its chunk length buffcnt.
                                len = CCMD.MakePacket(tot_buff, C_CMD, (ushort)C_CMD.Length, s_DATA, (uint)SetArray.Length, (uint)(sendPacketNo++), (ushort)buffcnt);

                                // -- Sending
                                stream.Write(tot_buff, 0, len);

                                // next pos
                                totalValCount = totalValCount + (uint)buffcnt;
                                addedRelativeArrayPos = addedRelativeArrayPos + (uint)buffcnt;

                                // break or continue
                                if (totalValCount == SetArray.Length)
                                {
                                    found = true;
                                    break;
                                }
                                else
                                {
                                    #region ----(step-3.1) Receive step-2 ack or err
                                    // Between chunks the reply must be ACK to continue. ERR, an
                                    // unknown command or a short read breaks with found still
                                    // false, so the final read is skipped and ret is returned.
                                    if (stream.Read(tot_buff, 0, 4000) > MinPacketSize)
                                    {
                                        CCMD.ParsePacket(tot_buff, cCMD, ref cCMD_Len, cDATA, ref TDATALEN, ref npacket, ref s_DATA_len, out mAlarm, out mResetAct, out m_bRunning);
                                        if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ACK") == 0)
                                        {
                                        }
                                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ERR") == 0)
                                        {
                                            // Convert.ToInt32 throws on text that is not a number.
                                            // The catch below then returns -1 instead of a
                                            // controller code.
                                            ret = System.Convert.ToInt32(System.Text.Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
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
                                        ret = -9;
                                        break;
                                    }

                                    #endregion
                                }
                            }
                            #endregion
                            #region ---------Receive transmitt
                            // The final reply must echo W_CUS_PLC_ADDR, and its data text is
                            // parsed as the result code. An ERR reply is parsed the same way.
                            if (found)
                            {
                                if (stream.Read(tot_buff, 0, 4000) > MinPacketSize)
                                {
                                    CCMD.ParsePacket(tot_buff, cCMD, ref cCMD_Len, cDATA, ref TDATALEN, ref npacket, ref s_DATA_len, out mAlarm, out mResetAct, out m_bRunning);

                                    if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), snd_CMD) == 0)
                                    {
                                        ret = System.Convert.ToInt32(System.Text.Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
                                    }
                                    else if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ERR") == 0)
                                    {
                                        ret = System.Convert.ToInt32(System.Text.Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
                                    }
                                    else
                                    {
                                        ret = -38;
                                    }
                                }
                                else
                                {
                                    ret = -9;
                                }
                            }
                            #endregion
                            #endregion

                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(System.Text.Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
                        }
                        else
                        {
                            ret = -38;
                        }
                    }
                    else
                    {
                        ret = -9;
                    }
                    #endregion
                    #endregion
                }
                else
                {
                    // A missing or disconnected TcpClient returns -1, the same code used for
                    // missing IPs and exceptions.
                    ret = -1;
                }
            }
            catch
            {
                // Every exception (timeout, I/O failure, malformed number, buffer index out of
                // range) becomes -1, and the specific cause is not reported.
                ret = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return ret;
        }
        
        /// <summary>
        /// Sends R_CNCINFO with an empty payload and reads a 20-byte block of fixed fields from the
        /// reply. The out values stay zero or empty unless the controller echoes the command.
        /// </summary>
        public int READ_CNC_information(out UInt32 CncType, out UInt16 MaxChannels, out UInt16 Series, out string Nc_Ver, out UInt16 ScrewUnit, out UInt16 DisplayUnit, out UInt32 ApiVersion)
        {
            int ret = 0;
            UInt32 u_Nc_Ver = 0;

            // All outs are preset so that every failure path returns defined values.
            CncType = 0;
            MaxChannels = 0;
            Series = 0;
            Nc_Ver = "";
            ScrewUnit = 0; DisplayUnit = 0;
            ApiVersion = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass CCMD = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                //Connect				
                if ((m_TcpClient != null) && m_TcpClient.Connected)
                {
                    #region ______

                    String snd_CMD = "R_CNCINFO";
                    byte[] tot_buff = new byte[4000]; //Total packet
                    byte[] C_CMD = new byte[512];
                    byte[] s_DATA = new byte[2048];
                    byte[] cCMD = new byte[512];
                    byte[] cDATA = new byte[2048];

                    ushort cCMD_Len = 0;	//length of data received
                    ushort s_DATA_len = 0;	//sending data length
                    uint TDATALEN = 0;	//total data length
                    uint npacket = 0;	//Number of packets
                    int len;

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;

                    // -- Prepare total packet
                    Array.Clear(C_CMD, 0, C_CMD.Length);
                    C_CMD = System.Text.Encoding.ASCII.GetBytes(snd_CMD);
                    Array.Clear(s_DATA, 0, s_DATA.Length);

                    // -- make total packet
                    len = CCMD.MakePacket(tot_buff, C_CMD, (ushort)C_CMD.Length, s_DATA, 0, 0, 0);

                    // -- Sending
                    stream.Write(tot_buff, 0, len);

                    // --Receive
                    if (stream.Read(tot_buff, 0, 4000) > MinPacketSize)
                    {
                        CCMD.ParsePacket(tot_buff, cCMD, ref cCMD_Len, cDATA, ref TDATALEN, ref npacket, ref s_DATA_len, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), snd_CMD) == 0)
                        {
                            // Fields are read directly from tot_buff, starting right after the
                            // header and the echoed command name. The offset therefore assumes the
                            // reply echoes a name of the same length, 9 bytes for R_CNCINFO.
                            int cf_step = CommonClass.HEADER_SIZE + C_CMD.Length;
                            // This return sits inside the try block, so the finally block still
                            // releases the semaphore. -999 means the reply carried no data.
                            if (s_DATA_len == 0)
                                return -999;


                            // Layout is 4+2+2+4+2+2+4 = 20 bytes in the order of the assignments
                            // below, decoded by BitConverter in host byte order.
                            CncType = BitConverter.ToUInt32(tot_buff, cf_step);
                            cf_step += 4;

                            MaxChannels = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                            Series = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                            u_Nc_Ver = BitConverter.ToUInt32(tot_buff, cf_step);
                            cf_step += 4;

                            ScrewUnit = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                            DisplayUnit = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                            ApiVersion = BitConverter.ToUInt32(tot_buff, cf_step);
                            cf_step += 4;

                            // The version integer is divided by 1000 and rounded to three
                            // decimals, so 1234 becomes "1.234". ToString uses the current
                            // culture, so the decimal separator can differ.
                            Nc_Ver = Decimal.Round((decimal)(u_Nc_Ver) / 1000, 3).ToString();
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(System.Text.Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
                        }
                        else
                        {
                            ret = -38;
                        }
                    }
                    else
                    {
                        ret = -9;
                    }
                    #endregion
                }
                else
                {
                    ret = -1;
                }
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
        /// Sends R_CHANNELINFO and decodes a channel count followed by one variable-length record
        /// per channel. All outs stay null or zero unless a valid reply is decoded.
        /// </summary>
        public int READ_Channel_information(out uint Channels, out ushort[] AxesOfChannel, out ushort[] ServoAxesofChannel, out ushort[] MaxAxisOfChannel, out string[,] AxisNameOfChannel, out ushort[] DecPointOfChannel)
        {
            int ret = 0;

            Channels = 0;
            AxesOfChannel = null;
            MaxAxisOfChannel = null;
            AxisNameOfChannel = null;
            DecPointOfChannel = null;
            ServoAxesofChannel = null;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass CCMD = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                //Connect				
                if ((m_TcpClient != null) && m_TcpClient.Connected)
                {
                    #region ______

                    String snd_CMD = "R_CHANNELINFO";
                    byte[] tot_buff = new byte[4000]; //Total packet
                    byte[] C_CMD = new byte[512];
                    byte[] s_DATA = new byte[2048];
                    byte[] cCMD = new byte[512];
                    byte[] cDATA = new byte[2048];

                    ushort cCMD_Len = 0;	//length of data received
                    ushort s_DATA_len = 0;	//sending data length
                    uint TDATALEN = 0;	//total data length
                    uint npacket = 0;	//Number of packets
                    int len;

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;

                    // -- Prepare total packet
                    Array.Clear(C_CMD, 0, C_CMD.Length);
                    C_CMD = System.Text.Encoding.ASCII.GetBytes(snd_CMD);
                    Array.Clear(s_DATA, 0, s_DATA.Length);

                    // -- make total packet
                    len = CCMD.MakePacket(tot_buff, C_CMD, (ushort)C_CMD.Length, s_DATA, 0, 0, 0);

                    // -- Sending
                    stream.Write(tot_buff, 0, len);

                    // --Receive
                    if (stream.Read(tot_buff, 0, 4000) > MinPacketSize)
                    {
                        CCMD.ParsePacket(tot_buff, cCMD, ref cCMD_Len, cDATA, ref TDATALEN, ref npacket, ref s_DATA_len, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), snd_CMD) == 0)
                        {
                            int cf_step = CommonClass.HEADER_SIZE + C_CMD.Length;
                            if (s_DATA_len == 0)
                                return -999;

                            // The channel count is a 32-bit value read right after the echoed
                            // 13-byte command name.
                            Channels = BitConverter.ToUInt32(tot_buff, cf_step);
                            cf_step += 4;

                            // each channel record holds at least four 16-bit fields
                            if (Channels > (uint)((tot_buff.Length - cf_step) / 8))
                            {
                                Channels = 0;
                                return -999;
                            }

                            AxesOfChannel = new ushort[Channels];
                            ServoAxesofChannel = new ushort[Channels];
                            MaxAxisOfChannel = new ushort[Channels];
                            // Each channel has 20 name slots. A channel whose MaxAxis - 1 exceeds
                            // 20 indexes past the array, and the catch turns that into -1.
                            AxisNameOfChannel = new string[Channels, 20];
                            Array.Clear(AxisNameOfChannel,0, (int)(Channels * 20));
                            DecPointOfChannel = new ushort[Channels];
                            
                            // Records are read back to back: axes u16, servo axes u16, MaxAxis
                            // u16, then MaxAxis - 1 names of 4 bytes each, then a decimal-point
                            // u16. MaxAxis 4 gives 3 names and 2+2+2+12+2 = 20 bytes. A wrong
                            // MaxAxis shifts every later channel.
                            for (int i = 0; i < Channels; i++)
                            {
                                AxesOfChannel[i] = BitConverter.ToUInt16(tot_buff, cf_step);
                                cf_step += 2;

                                ServoAxesofChannel[i] = BitConverter.ToUInt16(tot_buff, cf_step);
                                cf_step += 2;

                                MaxAxisOfChannel[i] = BitConverter.ToUInt16(tot_buff, cf_step);
                                cf_step += 2;

                                // MaxAxis is promoted to int, so a value of 0 makes the bound -1
                                // and no names are read. A value of 1 also reads none.
                                for (int k = 0; k < MaxAxisOfChannel[i] - 1; k++)
                                {
                                    // Each name is 4 ASCII bytes cut at the first NUL, so
                                    // "X\0\0\0" gives "X".
                                    AxisNameOfChannel[i, k] = (System.Text.Encoding.ASCII.GetString(tot_buff, cf_step, 4).Split('\0')[0]);
                                    cf_step += 4;
                                }

                                // A record that runs past the 4000-byte buffer makes BitConverter
                                // throw, which ends in -1.
                                DecPointOfChannel[i] = BitConverter.ToUInt16(tot_buff, cf_step);
                                cf_step += 2;
                            }
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(System.Text.Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
                        }
                        else
                        {
                            ret = -38;
                        }
                    }
                    else
                    {
                        ret = -9;
                    }
                    #endregion
                }
                else
                {
                    ret = -1;
                }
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
        /// Sends R_CNCSTATUS for one channel and decodes program names, path, sequence counters,
        /// mode, status and flag bytes. The string layout depends on mApiVersion.
        /// </summary>
        public int READ_status(UInt16 Channel, out string MainProg, out string CurProg, out string ProgPath, out int CurSeq, out int MDICur, out int Mode, out int Status, out bool IsAlarm, out bool IsWorking, out byte RestartAct)
        {
            int ret = 0;

            UInt16 ApiVersion;

            MainProg = null;
            CurProg = null;
            ProgPath = null;
            CurSeq = 0; Mode = 0; Status = 0; MDICur = 0;
            IsAlarm = false; IsWorking = false;
            RestartAct = 0;
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            // The version query runs before the semaphore is taken here. If it fails, mApiVersion
            // is forced to 0, which selects the fixed-length layout. The layout check below reads
            // the field mApiVersion, not this local.
            ret = READ_API_Version(out ApiVersion);
            if (ret < 0)
                mApiVersion = 0;
            // Resetting ret keeps a failed version query from becoming this method's result.
            ret = 0;

            CommonClass CCMD = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                //Connect				
                if ((m_TcpClient != null) && m_TcpClient.Connected)
                {
                    #region ______

                    String snd_CMD = "R_CNCSTATUS";
                    byte[] tot_buff = new byte[4000]; //Total packet
                    byte[] C_CMD = new byte[512];
                    byte[] s_DATA = new byte[2048];
                    byte[] cCMD = new byte[512];
                    byte[] cDATA = new byte[2048];

                    ushort cCMD_Len = 0;	//length of data received
                    ushort s_DATA_len = 0;	//sending data length
                    uint TDATALEN = 0;	//total data length
                    uint npacket = 0;	//Number of packets
                    int len;

                    UInt16[,] sInfoVal = new UInt16[5, 7];

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;

                    // -- Prepare total packet
                    Array.Clear(C_CMD, 0, C_CMD.Length);
                    C_CMD = System.Text.Encoding.ASCII.GetBytes(snd_CMD);
                    Array.Clear(s_DATA, 0, s_DATA.Length);
                    // The payload is the channel number as 2 bytes in host byte order.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, s_DATA, s_DATA_len, 2);
                    s_DATA_len += 2;

                    // -- make total packet
                    len = CCMD.MakePacket(tot_buff, C_CMD, (ushort)C_CMD.Length, s_DATA, 0, 0, s_DATA_len);

                    // -- Sending
                    stream.Write(tot_buff, 0, len);


                    // --Receive
                    if (stream.Read(tot_buff, 0, 4000) > MinPacketSize)
                    {
                        CCMD.ParsePacket(tot_buff, cCMD, ref cCMD_Len, cDATA, ref TDATALEN, ref npacket, ref s_DATA_len, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), snd_CMD) == 0)
                        {
                            #region --------->ack

                            UInt16 MainProgLen, CurrentProgLen;

                            int cf_step = CommonClass.HEADER_SIZE + C_CMD.Length;
                            if (s_DATA_len == 0)
                                return -999;

                            // From version 47, two u16 lengths precede the strings. Older versions
                            // use fixed lengths of 32 and 256 bytes.
                            if (mApiVersion >= 47)
                            {
                                MainProgLen = BitConverter.ToUInt16(tot_buff, cf_step);
                                cf_step += 2;

                                CurrentProgLen = BitConverter.ToUInt16(tot_buff, cf_step);
                                cf_step += 2;
                            }
                            else
                            {
                                MainProgLen = 32;
                                CurrentProgLen = 256;
                            }
                            
                            // MainProg and CurProg both span MainProgLen bytes and ProgPath spans
                            // CurrentProgLen. In the old layout that is 32+32+256 = 320 bytes,
                            // followed by 15 bytes of numbers. Each string is decoded with
                            // mFileSystemEncoding and cut at the first NUL.
                            MainProg = mFileSystemEncoding.GetString(tot_buff, cf_step, MainProgLen).Split('\0')[0];
                            cf_step += MainProgLen;

                            CurProg = mFileSystemEncoding.GetString(tot_buff, cf_step, MainProgLen).Split('\0')[0];
                            cf_step += MainProgLen;

                            ProgPath = mFileSystemEncoding.GetString(tot_buff, cf_step, CurrentProgLen).Split('\0')[0];
                            cf_step += CurrentProgLen;

                            // Both sequence values are incremented after reading, so a wire value
                            // of 0 becomes 1 and -1 becomes 0.
                            CurSeq = BitConverter.ToInt32(tot_buff, cf_step) + 1;
                            cf_step += 4;

                            MDICur = BitConverter.ToInt32(tot_buff, cf_step) + 1;
                            cf_step += 4;

                            // Mode and Status are unsigned 16-bit values widened to int, so they
                            // range over 0..65535.
                            Mode = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                            Status = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                            // Only bit 0 of each flag byte counts: 0x03 gives true and 0x02 gives
                            // false.
                            IsAlarm = (tot_buff[cf_step] & 0x1) == 0x1 ? true : false;
                            cf_step += 1;

                            IsWorking = (tot_buff[cf_step] & 0x1) == 0x1 ? true : false;
                            cf_step += 1;

                            // RestartAct is returned as the raw byte with no masking.
                            RestartAct = tot_buff[cf_step];
                            cf_step += 1;
                            #endregion
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(System.Text.Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
                        }
                        else
                        {
                            ret = -38;
                        }
                    }
                    else
                    {
                        ret = -9;
                    }
                    #endregion
                }
                else
                {
                    ret = -1;
                }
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
        /// Sends R_GCODEGROUP for one channel and turns up to 20 code bytes into strings such as
        /// "G01". Gdata stays null on failure.
        /// </summary>
        public int READ_gcode(UInt16 Channel, out string[] Gdata)
        {
            int ret = 0;
            Gdata = null;
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }
            CommonClass CCMD = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                //Connect				
                if ((m_TcpClient != null) && m_TcpClient.Connected)
                {
                    #region ______

                    String snd_CMD = "R_GCODEGROUP";
                    byte[] tot_buff = new byte[4000]; //Total packet
                    byte[] C_CMD = new byte[512];
                    byte[] s_DATA = new byte[2048];
                    byte[] cCMD = new byte[512];
                    byte[] cDATA = new byte[2048];

                    ushort cCMD_Len = 0;	//length of data received
                    ushort s_DATA_len = 0;	//sending data length
                    uint TDATALEN = 0;	//total data length
                    uint npacket = 0;	//Number of packets
                    int len;

                    int j = 0;
                    // One slot for each of the 20 code bytes in the reply.
                    char[] temp = new char[20];

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;

                    // -- Prepare total packet
                    Array.Clear(C_CMD, 0, C_CMD.Length);
                    C_CMD = System.Text.Encoding.ASCII.GetBytes(snd_CMD);
                    Array.Clear(s_DATA, 0, s_DATA.Length);
                    Array.Copy(BitConverter.GetBytes(Channel), 0, s_DATA, s_DATA_len, 2);
                    s_DATA_len += 2;

                    // -- make total packet
                    len = CCMD.MakePacket(tot_buff, C_CMD, (ushort)C_CMD.Length, s_DATA, 0, 0, s_DATA_len);

                    // -- Sending
                    stream.Write(tot_buff, 0, len);


                    // --Receive
                    if (stream.Read(tot_buff, 0, 4000) > MinPacketSize)
                    {
                        CCMD.ParsePacket(tot_buff, cCMD, ref cCMD_Len, cDATA, ref TDATALEN, ref npacket, ref s_DATA_len, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), snd_CMD) == 0)
                        {
                            #region --------->ack


                            int cf_step = CommonClass.HEADER_SIZE + C_CMD.Length;
                            if (s_DATA_len == 0)
                                return -999;
                            // Each of the 20 reply bytes is copied into a char with the same
                            // numeric value.
                            Array.Copy(tot_buff, cf_step, temp, 0, 20);
                            cf_step += 20;
                            foreach (var item in temp)
                            {
                                // 0xff marks an empty slot and is skipped. Other values become "G"
                                // plus at least two digits: 1 gives "G01", 17 gives "G17" and 100
                                // gives "G100".
                                if (item == 0xff)
                                    continue;
                                // Gdata grows by one element for each kept entry. If all 20 bytes
                                // are 0xff, Gdata stays null while the method returns 0.
                                Array.Resize(ref Gdata, ++j);
                                Gdata[j - 1] = "G" + Convert.ToInt32(item).ToString("D2");
                            }
                            #endregion
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(System.Text.Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
                        }
                        else
                        {
                            ret = -38;
                        }
                    }
                    else
                    {
                        ret = -9;
                    }
                    #endregion
                }
                else
                {
                    ret = -1;
                }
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
        /// Sends R_OTHERCODE for one channel and returns six code values read as unsigned 16-bit
        /// fields. All outs are 0 on failure.
        /// </summary>
        public int READ_othercode(UInt16 Channel, out int HCode, out int DCode, out int TCode, out int MCode, out int FCode, out int SCode)
        {
            int ret = 0;
            int otherCode;

            HCode = DCode = TCode = MCode = FCode = SCode = 0;
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass CCMD = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                //Connect				
                if ((m_TcpClient != null) && m_TcpClient.Connected)
                {
                    #region ______

                    String snd_CMD = "R_OTHERCODE";
                    byte[] tot_buff = new byte[4000]; //Total packet
                    byte[] C_CMD = new byte[512];
                    byte[] s_DATA = new byte[2048];
                    byte[] cCMD = new byte[512];
                    byte[] cDATA = new byte[2048];

                    ushort cCMD_Len = 0;	//length of data received
                    ushort s_DATA_len = 0;	//sending data length
                    uint TDATALEN = 0;	//total data length
                    uint npacket = 0;	//Number of packets
                    int len;


                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;

                    // -- Prepare total packet
                    Array.Clear(C_CMD, 0, C_CMD.Length);
                    C_CMD = System.Text.Encoding.ASCII.GetBytes(snd_CMD);
                    Array.Clear(s_DATA, 0, s_DATA.Length);
                    Array.Copy(BitConverter.GetBytes(Channel), 0, s_DATA, s_DATA_len, 2);
                    s_DATA_len += 2;

                    // -- make total packet
                    len = CCMD.MakePacket(tot_buff, C_CMD, (ushort)C_CMD.Length, s_DATA, 0, 0, s_DATA_len);

                    // -- Sending
                    stream.Write(tot_buff, 0, len);


                    // --Receive
                    if (stream.Read(tot_buff, 0, 4000) > MinPacketSize)
                    {
                        CCMD.ParsePacket(tot_buff, cCMD, ref cCMD_Len, cDATA, ref TDATALEN, ref npacket, ref s_DATA_len, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), snd_CMD) == 0)
                        {
                            #region --------->ack


                            int cf_step = CommonClass.HEADER_SIZE + C_CMD.Length;
                            if (s_DATA_len == 0)
                                return -999;

                            // The reply holds seven u16 fields in the order H, D, T, M, an unnamed
                            // field, F and S. Each lands in an int, so the range is 0..65535.
                            HCode = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                            DCode = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                            TCode = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                            MCode = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                            // The fifth field goes into a local and is not returned, but cf_step
                            // still advances past it so that F and S are read from the right
                            // offsets.
                            otherCode = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                            FCode = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                            SCode = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;
                            #endregion

                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(System.Text.Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
                        }
                        else
                        {
                            ret = -38;
                        }
                    }
                    else
                    {
                        ret = -9;
                    }
                    #endregion
                }
                else
                {
                    ret = -1;
                }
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
        /// Sends R_PTIME with no payload and returns two unsigned 32-bit counters from the reply.
        /// Both are 0 on failure.
        /// </summary>
        public int READ_processtime(out UInt32 TotalWorkTime, out UInt32 SingleWorkTime)
        {
            int ret = 0;

            TotalWorkTime = SingleWorkTime = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass CCMD = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                //Connect				
                if ((m_TcpClient != null) && m_TcpClient.Connected)
                {
                    #region ______

                    String snd_CMD = "R_PTIME";
                    byte[] tot_buff = new byte[4000]; //Total packet
                    byte[] C_CMD = new byte[512];
                    byte[] s_DATA = new byte[2048];
                    byte[] cCMD = new byte[512];
                    byte[] cDATA = new byte[2048];

                    ushort cCMD_Len = 0;	//length of data received
                    ushort s_DATA_len = 0;	//sending data length
                    uint TDATALEN = 0;	//total data length
                    uint npacket = 0;	//Number of packets
                    int len;

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;

                    // -- Prepare total packet
                    Array.Clear(C_CMD, 0, C_CMD.Length);
                    C_CMD = System.Text.Encoding.ASCII.GetBytes(snd_CMD);
                    Array.Clear(s_DATA, 0, s_DATA.Length);

                    // -- make total packet
                    len = CCMD.MakePacket(tot_buff, C_CMD, (ushort)C_CMD.Length, s_DATA, 0, 0, 0);

                    // -- Sending
                    stream.Write(tot_buff, 0, len);

                    // --Receive
                    if (stream.Read(tot_buff, 0, 4000) > MinPacketSize)
                    {
                        CCMD.ParsePacket(tot_buff, cCMD, ref cCMD_Len, cDATA, ref TDATALEN, ref npacket, ref s_DATA_len, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), snd_CMD) == 0)
                        {
                            int cf_step = CommonClass.HEADER_SIZE + C_CMD.Length;
                            if (s_DATA_len == 0)
                                return -999;

                            // TotalWorkTime comes first and SingleWorkTime second, 4 bytes each in
                            // host byte order.
                            TotalWorkTime = BitConverter.ToUInt32(tot_buff, cf_step);
                            cf_step += 4;

                            SingleWorkTime = BitConverter.ToUInt32(tot_buff, cf_step);
                            cf_step += 4;
                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(System.Text.Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
                        }
                        else
                        {
                            ret = -38;
                        }
                    }
                    else
                    {
                        ret = -9;
                    }
                    #endregion
                }
                else
                {
                    ret = -1;
                }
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
        /// Sends C_PTIME to clear the process-time counters, but only after CheckPermOnWorking
        /// returns 0. Returns the controller's result, or 1 when the controller reports success
        /// while m_bRunning is set.
        /// </summary>
        public int CLEAR_processtime()
        {
            int ret = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            // This check runs before the semaphore is taken. Any nonzero value from it is returned
            // unchanged and nothing is sent.
            ret = CheckPermOnWorking();
            if (ret != 0)
            {
                return ret;
            }
            CommonClass CCMD = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                //Connect				
                if ((m_TcpClient != null) && m_TcpClient.Connected)
                {
                    #region ______

                    String snd_CMD = "C_PTIME";
                    byte[] tot_buff = new byte[4000]; //Total packet
                    byte[] C_CMD = new byte[512];
                    byte[] s_DATA = new byte[2048];
                    byte[] cCMD = new byte[512];
                    byte[] cDATA = new byte[2048];

                    ushort cCMD_Len = 0;	//length of data received
                    ushort s_DATA_len = 0;	//sending data length
                    uint TDATALEN = 0;	//total data length
                    uint npacket = 0;	//Number of packets
                    int len;
                    
                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout; 
                    // -- Prepare total packet
                    Array.Clear(C_CMD, 0, C_CMD.Length);
                    C_CMD = System.Text.Encoding.ASCII.GetBytes(snd_CMD);
                    Array.Clear(s_DATA, 0, s_DATA.Length);

                    // -- make total packet
                    len = CCMD.MakePacket(tot_buff, C_CMD, (ushort)C_CMD.Length, s_DATA, 0, 0, s_DATA_len);

                    // -- Sending
                    stream.Write(tot_buff, 0, len);

                    // --Receive
                    if (stream.Read(tot_buff, 0, 4000) > MinPacketSize)
                    {
                        CCMD.ParsePacket(tot_buff, cCMD, ref cCMD_Len, cDATA, ref TDATALEN, ref npacket, ref s_DATA_len, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), snd_CMD) == 0)
                        {
                            int cf_step = CommonClass.HEADER_SIZE + C_CMD.Length;
                            if (s_DATA_len == 0)
                                return -999;

                            // The first 4 bytes of reply data are an int32 result. m_bRunning was
                            // just set by ParsePacket from this reply, so a 0 result with the
                            // controller running is returned as 1.
                            ret = BitConverter.ToInt32(tot_buff, cf_step);
                            if (ret == 0 && m_bRunning == true)
                            {
                                ret = 1;
                            }

                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(System.Text.Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
                        }
                        else
                        {
                            ret = -38;
                        }
                    }
                    else
                    {
                        ret = -9;
                    }
                    #endregion
                }
                else
                {
                    ret = -1;
                }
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
        /// Sends R_PARTCOUNT with no payload and reads two unsigned 16-bit counters: the target
        /// count first, then the finished count. Both stay 0 unless the reply echoes the command.
        /// </summary>
        public int READ_part_count(out UInt16 target_part_count, out UInt16 finish_part_count )
        {
            int ret = 0;
            target_part_count = finish_part_count = 0;
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass CCMD = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                //Connect				
                if ((m_TcpClient != null) && m_TcpClient.Connected)
                {
                    #region ______

                    String snd_CMD = "R_PARTCOUNT";
                    byte[] tot_buff = new byte[4000]; //Total packet
                    byte[] C_CMD = new byte[512];
                    byte[] s_DATA = new byte[2048];
                    byte[] cCMD = new byte[512];
                    byte[] cDATA = new byte[2048];

                    ushort cCMD_Len = 0;	//length of data received
                    ushort s_DATA_len = 0;	//sending data length
                    uint TDATALEN = 0;	//total data length
                    uint npacket = 0;	//Number of packets
                    int len;

                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;

                    // -- Prepare total packet
                    Array.Clear(C_CMD, 0, C_CMD.Length);
                    C_CMD = System.Text.Encoding.ASCII.GetBytes(snd_CMD);
                    Array.Clear(s_DATA, 0, s_DATA.Length);

                    // -- make total packet
                    len = CCMD.MakePacket(tot_buff, C_CMD, (ushort)C_CMD.Length, s_DATA, 0, 0, 0);

                    // -- Sending
                    stream.Write(tot_buff, 0, len);

                    // --Receive
                    if (stream.Read(tot_buff, 0, 4000) > MinPacketSize)
                    {
                        CCMD.ParsePacket(tot_buff, cCMD, ref cCMD_Len, cDATA, ref TDATALEN, ref npacket, ref s_DATA_len, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), snd_CMD) == 0)
                        {
                            int cf_step = CommonClass.HEADER_SIZE + C_CMD.Length;
                            if (s_DATA_len == 0)
                                return -999;

                            // Each counter is 2 bytes in host byte order, so the values range over
                            // 0..65535.
                            target_part_count = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                            finish_part_count = BitConverter.ToUInt16(tot_buff, cf_step);
                            cf_step += 2;

                        }
                        else if (string.Compare(System.Text.Encoding.ASCII.GetString(cCMD, 0, cCMD_Len), "ERR") == 0)
                        {
                            ret = System.Convert.ToInt32(System.Text.Encoding.ASCII.GetString(cDATA, 0, s_DATA_len));
                        }
                        else
                        {
                            ret = -38;
                        }
                    }
                    else
                    {
                        ret = -9;
                    }
                    #endregion
                }
                else
                {
                    ret = -1;
                }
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
    }
}
