/*
 * Each public method here either runs one named request against the remote controller over the
 * shared m_TcpClient and decodes the reply into its out or ref parameters, or works purely
 * locally: SET_API_ENCODING picks mFileSystemEncoding, and SplitFile cuts an NC text file into
 * per-program files. The gain, time and collision calls build and parse the packet inline with
 * CommonClass.MakePacket and ParsePacket, and hold CMDSemaphore for the whole write-then-read
 * exchange. The home, encoding, version and intermem calls instead check CheckIPSetting and hand a
 * raw request payload to NormalCommand; they decode its reply payload as a 4-byte status followed
 * by data. Inline exchanges also refresh the shared mAlarm, mResetAct and m_bRunning fields from
 * each parsed reply, and READ_API_Version caches its value in mApiVersion. Integer results use 0
 * for success, -1 for an unset address, a closed connection or a caught exception, and otherwise
 * an APIReturnCode value or the controller's own status code.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.IO;


namespace CNCNetLib
{
    public partial class CNCInfoClass
    {
        /// <summary>
        /// 读取Gain曲线和预估的负载
        /// </summary>
        /// <param name="Curt">返回电流, 单位mA</param>
        /// <param name="EstJ">返回转动惯量百分比</param>
        /// <returns>0：成功  非0：具体错误</returns>
        public int READ_Gain_Curt_EstJ(ref UInt32 Curt, ref UInt32 EstJ)
        {
            // iRet starts at 0, but every path that reaches the final return assigns it, so 0 is
            // reported only when the controller's status field is itself 0.
            int iRet = 0;
            // Checked before CMDSemaphore is taken, so an unset address returns -1 without
            // touching the connection or the lock.
            if (LocalIP == null || RemoteIP == null)
                return -1;

            // A fresh CommonClass is created per call to frame the request and split the reply.
            CommonClass mCC = new CommonClass();
            try
            {
                // WaitOne sits inside the try, so the finally releases on every later path,
                // including the early API_RET_UNKNOWN_ERR return. The semaphore serialises this
                // write-read pair with other calls that take CMDSemaphore, so one caller does not
                // consume another caller's reply.
                CMDSemaphore.WaitOne();
                // A never-opened or dropped connection yields -1 instead of an exception.
                // Connected reflects the last socket operation, so a peer that has just gone away
                // may only surface as a failed Write or Read; the catch maps that to -1 as well.
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCmd = "R_GAIN_CURT_ESTJ";
                    // iReqPacket holds the outgoing packet and is then reused as the receive
                    // buffer, so the reply overwrites the request. The status and values below are
                    // read from it at absolute offsets.
                    byte[] iReqPacket = new byte[4096];
                    byte[] bTmpCMD = new byte[512];
                    byte[] bTmpRspPoint = new byte[2048];
                    byte[] bCmd = new byte[512];
                    byte[] bRspPoint = new byte[2048];
                    byte[] iRspPacket = new byte[4096];
                    UInt16 uiReqLen = 0;
                    UInt16 uiRspLen = 0;
                    UInt32 PacketNo = 0;
                    UInt32 PacketSetNo = 0;
                    int iPacketLength = 0;
                    // The stream belongs to the shared m_TcpClient and is not disposed here, so
                    // the connection stays open for later calls.
                    NetworkStream stm = m_TcpClient.GetStream();
                    // mTimeout bounds the wait in Read. When it expires, Read throws an
                    // IOException and the call returns -1 through the catch.
                    stm.ReadTimeout = mTimeout;
                    Array.Clear(bTmpCMD, 0, bTmpCMD.Length);
                    // The command name goes out as ASCII bytes. Its character count is passed to
                    // MakePacket and is used again below to locate the reply payload.
                    bTmpCMD = Encoding.ASCII.GetBytes(strCmd);
                    Array.Clear(bTmpRspPoint, 0, bTmpRspPoint.Length);

                    // The caller's current Curt and EstJ are packed as the request payload, 4
                    // bytes each in host byte order, so 8 bytes follow the command name. Whatever
                    // the caller passed in is what gets sent.
                    Array.Copy(BitConverter.GetBytes(Curt), 0,
                       bTmpRspPoint, uiRspLen, sizeof(UInt32));
                    uiRspLen += sizeof(UInt32);

                    Array.Copy(BitConverter.GetBytes(EstJ), 0,
                       bTmpRspPoint, uiRspLen, sizeof(UInt32));
                    uiRspLen += sizeof(UInt32);

                    // MakePacket frames the command name plus uiRspLen payload bytes from
                    // bTmpRspPoint into iReqPacket. It returns the byte count to send.
                    iPacketLength = mCC.MakePacket(iReqPacket, bTmpCMD,
                        (UInt16)bTmpCMD.Length, bTmpRspPoint, 0, 0, uiRspLen);

                    // The request must be fully written before the single Read below. A write
                    // failure throws and ends as -1.
                    stm.Write(iReqPacket, 0, iPacketLength);
                    // One Read of at most 4000 bytes must return more than MinPacketSize bytes. A
                    // shorter read, including the 0 returned when the peer closes, is reported as
                    // API_RET_NETWORK_TRANSFER, and nothing is parsed.
                    if (stm.Read(iReqPacket, 0, 4000) > MinPacketSize)
                    {
                        //正常解析命令
                        mCC.ParsePacket(iReqPacket, bCmd, ref uiReqLen, bRspPoint,
                           ref PacketNo, ref PacketSetNo, ref uiRspLen, out mAlarm, out mResetAct, out m_bRunning);
                        // After ParsePacket, bCmd and uiReqLen give the reply's command name. An
                        // echo of the sent command is a normal reply, the literal "ERR" carries an
                        // error code, and anything else is API_RET_RETURN_CMD_ERR.
                        if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), strCmd) == 0)
                        {
                            // The reply payload starts after the fixed header and the echoed
                            // command name. For the 16-character "R_GAIN_CURT_ESTJ" that is
                            // HEADER_SIZE + 16, where the 4-byte status sits; Curt follows at +4
                            // and EstJ at +8.
                            int PktIdx = CommonClass.HEADER_SIZE + strCmd.Length;

                            // An echoed command with an empty payload has no status to read, so it
                            // becomes API_RET_UNKNOWN_ERR. This return still passes through the
                            // finally that releases CMDSemaphore.
                            if (uiRspLen == 0)
                                return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

                            //取得函式返回值
                            iRet = (int)BitConverter.ToInt32(iReqPacket, PktIdx);
                            PktIdx += sizeof(Int32);

                            // Curt and EstJ are overwritten only when the controller's status is
                            // 0. On a nonzero status they keep what the caller passed in, and that
                            // status is returned.
                            if (iRet == 0)
                            {
                                Curt = BitConverter.ToUInt32(iReqPacket, PktIdx);
                                PktIdx += sizeof(UInt32);

                                EstJ = BitConverter.ToUInt32(iReqPacket, PktIdx);
                                PktIdx += sizeof(UInt32);
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), "ERR") == 0)
                        {
                            // An ERR reply carries the error code as ASCII decimal text, so "-5"
                            // gives -5. Text that Convert.ToInt32 cannot parse throws, and the
                            // catch turns it into -1.
                            iRet = (int)Convert.ToInt32(Encoding.ASCII.GetString(bRspPoint, 0, (int)uiRspLen));
                        }
                        else
                        {
                            iRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                        iRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                }
                else
                    iRet = -1;

            }
            catch
            {
                // Any exception ends here as -1: socket failure, timeout, an unparsable ERR
                // payload or an index past the buffer. The caller cannot tell these causes apart.
                iRet = -1;
            }
            finally
            {
                // Runs on every path after the try began, including the early return inside it, so
                // each successful WaitOne gets one Release.
                CMDSemaphore.Release();
            }

            return iRet;
        }

        /// <summary>
        /// 设定Gain曲线磨合的数据
        /// </summary>
        /// <param name="Channel">频道</param>
        /// <param name="AxisID">轴ID </param>
        /// <returns>0：成功  非0：具体错误</returns>
        public int WRITE_Gain_Initial(ushort Channel, ushort AxisID)
        {
            // Same exchange as READ_Gain_Curt_EstJ, but the payload carries Channel and AxisID and
            // only the controller's status comes back.
            int iRet = 0;
            if (LocalIP == null || RemoteIP == null)
                return -1;

            CommonClass mCC = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                // Without a live connection the result is -1, the same as an unset address.
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCmd = "W_GAIN_INIT";
                    byte[] iReqPacket = new byte[4096];
                    byte[] bTmpCMD = new byte[512];
                    byte[] bTmpRspPoint = new byte[2048];
                    byte[] bCmd = new byte[512];
                    byte[] bRspPoint = new byte[2048];
                    byte[] iRspPacket = new byte[4096];
                    UInt16 uiReqLen = 0;
                    UInt16 uiRspLen = 0;
                    UInt32 PacketNo = 0;
                    UInt32 PacketSetNo = 0;
                    int iPacketLength = 0;
                    NetworkStream stm = m_TcpClient.GetStream();
                    stm.ReadTimeout = mTimeout;
                    Array.Clear(bTmpCMD, 0, bTmpCMD.Length);
                    bTmpCMD = Encoding.ASCII.GetBytes(strCmd);
                    Array.Clear(bTmpRspPoint, 0, bTmpRspPoint.Length);

                    // Channel is written first, then AxisID, each as 2 bytes in host byte order,
                    // for a 4-byte payload. Reordering these two copies would swap the fields the
                    // controller receives.
                    Array.Copy(BitConverter.GetBytes(Channel), 0,
                       bTmpRspPoint, uiRspLen, sizeof(UInt16));
                    uiRspLen += sizeof(UInt16);

                    Array.Copy(BitConverter.GetBytes(AxisID), 0,
                       bTmpRspPoint, uiRspLen, sizeof(UInt16));
                    uiRspLen += sizeof(UInt16);

                    iPacketLength = mCC.MakePacket(iReqPacket, bTmpCMD,
                        (UInt16)bTmpCMD.Length, bTmpRspPoint, 0, 0, uiRspLen);

                    stm.Write(iReqPacket, 0, iPacketLength);
                    // As in the other inline calls, a reply of MinPacketSize bytes or fewer counts
                    // as a transfer failure.
                    if (stm.Read(iReqPacket, 0, 4000) > MinPacketSize)
                    {
                        //正常解析命令
                        mCC.ParsePacket(iReqPacket, bCmd, ref uiReqLen, bRspPoint,
                           ref PacketNo, ref PacketSetNo, ref uiRspLen, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), strCmd) == 0)
                        {
                            // The status sits at HEADER_SIZE + 11, right after the 11-character
                            // "W_GAIN_INIT". A successful reply carries nothing else that this
                            // method reads.
                            int PktIdx = CommonClass.HEADER_SIZE + strCmd.Length;

                            if (uiRspLen == 0)
                                return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

                            //取得函式返回值
                            iRet = (int)BitConverter.ToInt32(iReqPacket, PktIdx);
                            PktIdx += sizeof(Int32);
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), "ERR") == 0)
                        {
                            // The controller's ERR text becomes the return value directly, so
                            // callers see its own negative or positive codes.
                            iRet = (int)Convert.ToInt32(Encoding.ASCII.GetString(bRspPoint, 0, (int)uiRspLen));
                        }
                        else
                        {
                            iRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                        iRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                }
                else
                    iRet = -1;

            }
            catch
            {
                iRet = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iRet;
        }


        /// <summary>
        /// 设定GAIN曲线磨合的结束要求
        /// </summary>
        /// <returns>0：成功  非0：具体错误</returns>
        public int WRITE_Gain_Deinitial()
        {
            // Sends "W_GAIN_DEINIT" with an empty payload, because uiRspLen is still 0 when
            // MakePacket is called. The reply's status becomes the result.
            int iRet = 0;
            if (LocalIP == null || RemoteIP == null)
                return -1;

            CommonClass mCC = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCmd = "W_GAIN_DEINIT";
                    byte[] iReqPacket = new byte[4096];
                    byte[] bTmpCMD = new byte[512];
                    byte[] bTmpRspPoint = new byte[2048];
                    byte[] bCmd = new byte[512];
                    byte[] bRspPoint = new byte[2048];
                    byte[] iRspPacket = new byte[4096];
                    UInt16 uiReqLen = 0;
                    UInt16 uiRspLen = 0;
                    UInt32 PacketNo = 0;
                    UInt32 PacketSetNo = 0;
                    int iPacketLength = 0;
                    NetworkStream stm = m_TcpClient.GetStream();
                    stm.ReadTimeout = mTimeout;
                    Array.Clear(bTmpCMD, 0, bTmpCMD.Length);
                    bTmpCMD = Encoding.ASCII.GetBytes(strCmd);
                    Array.Clear(bTmpRspPoint, 0, bTmpRspPoint.Length);

                    // The payload length passed is 0, so the cleared bTmpRspPoint contributes no
                    // data.
                    iPacketLength = mCC.MakePacket(iReqPacket, bTmpCMD,
                        (UInt16)bTmpCMD.Length, bTmpRspPoint, 0, 0, uiRspLen);

                    stm.Write(iReqPacket, 0, iPacketLength);
                    if (stm.Read(iReqPacket, 0, 4000) > MinPacketSize)
                    {
                        //正常解析命令
                        mCC.ParsePacket(iReqPacket, bCmd, ref uiReqLen, bRspPoint,
                           ref PacketNo, ref PacketSetNo, ref uiRspLen, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), strCmd) == 0)
                        {
                            // The status offset is HEADER_SIZE + 13 for this 13-character command
                            // name.
                            int PktIdx = CommonClass.HEADER_SIZE + strCmd.Length;

                            if (uiRspLen == 0)
                                return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

                            //取得函式返回值
                            iRet = (int)BitConverter.ToInt32(iReqPacket, PktIdx);
                            PktIdx += sizeof(Int32);
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), "ERR") == 0)
                        {
                            iRet = (int)Convert.ToInt32(Encoding.ASCII.GetString(bRspPoint, 0, (int)uiRspLen));
                        }
                        else
                        {
                            iRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                        iRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                }
                else
                    iRet = -1;

            }
            catch
            {
                iRet = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iRet;
        }


        /// <summary>
        /// 启动GAIN曲线磨合
        /// </summary>
        /// <returns>0：成功  非0：具体错误</returns>
        public int WRITE_Gain_Start()
        {
            // Same as WRITE_Gain_Deinitial except for the command "W_GAIN_START"; its status is
            // read at HEADER_SIZE + 12.
            int iRet = 0;
            if (LocalIP == null || RemoteIP == null)
                return -1;

            CommonClass mCC = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCmd = "W_GAIN_START";
                    byte[] iReqPacket = new byte[4096];
                    byte[] bTmpCMD = new byte[512];
                    byte[] bTmpRspPoint = new byte[2048];
                    byte[] bCmd = new byte[512];
                    byte[] bRspPoint = new byte[2048];
                    byte[] iRspPacket = new byte[4096];
                    UInt16 uiReqLen = 0;
                    UInt16 uiRspLen = 0;
                    UInt32 PacketNo = 0;
                    UInt32 PacketSetNo = 0;
                    int iPacketLength = 0;
                    NetworkStream stm = m_TcpClient.GetStream();
                    stm.ReadTimeout = mTimeout;
                    Array.Clear(bTmpCMD, 0, bTmpCMD.Length);
                    bTmpCMD = Encoding.ASCII.GetBytes(strCmd);
                    Array.Clear(bTmpRspPoint, 0, bTmpRspPoint.Length);

                    iPacketLength = mCC.MakePacket(iReqPacket, bTmpCMD,
                        (UInt16)bTmpCMD.Length, bTmpRspPoint, 0, 0, uiRspLen);

                    stm.Write(iReqPacket, 0, iPacketLength);
                    // The caller learns only the status returned by the controller.
                    if (stm.Read(iReqPacket, 0, 4000) > MinPacketSize)
                    {
                        //正常解析命令
                        mCC.ParsePacket(iReqPacket, bCmd, ref uiReqLen, bRspPoint,
                           ref PacketNo, ref PacketSetNo, ref uiRspLen, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), strCmd) == 0)
                        {
                            // This offset is 12 for the 12-character "W_GAIN_START".
                            int PktIdx = CommonClass.HEADER_SIZE + strCmd.Length;

                            if (uiRspLen == 0)
                                return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

                            //取得函式返回值
                            iRet = (int)BitConverter.ToInt32(iReqPacket, PktIdx);
                            PktIdx += sizeof(Int32);
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), "ERR") == 0)
                        {
                            iRet = (int)Convert.ToInt32(Encoding.ASCII.GetString(bRspPoint, 0, (int)uiRspLen));
                        }
                        else
                        {
                            iRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                        iRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                }
                else
                    iRet = -1;

            }
            catch
            {
                iRet = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iRet;
        }

        /// <summary>
        /// 停止GAIN曲线磨合
        /// </summary>
        /// <returns>0：成功  非0：具体错误</returns>
        public int WRITE_Gain_Stop()
        {
            // Sends "W_GAIN_STOP" with no payload. Its 11-character name puts the status at
            // HEADER_SIZE + 11, the same offset as W_GAIN_INIT.
            int iRet = 0;
            if (LocalIP == null || RemoteIP == null)
                return -1;

            CommonClass mCC = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCmd = "W_GAIN_STOP";
                    byte[] iReqPacket = new byte[4096];
                    byte[] bTmpCMD = new byte[512];
                    byte[] bTmpRspPoint = new byte[2048];
                    byte[] bCmd = new byte[512];
                    byte[] bRspPoint = new byte[2048];
                    byte[] iRspPacket = new byte[4096];
                    UInt16 uiReqLen = 0;
                    UInt16 uiRspLen = 0;
                    UInt32 PacketNo = 0;
                    UInt32 PacketSetNo = 0;
                    int iPacketLength = 0;
                    NetworkStream stm = m_TcpClient.GetStream();
                    stm.ReadTimeout = mTimeout;
                    Array.Clear(bTmpCMD, 0, bTmpCMD.Length);
                    bTmpCMD = Encoding.ASCII.GetBytes(strCmd);
                    Array.Clear(bTmpRspPoint, 0, bTmpRspPoint.Length);

                    iPacketLength = mCC.MakePacket(iReqPacket, bTmpCMD,
                        (UInt16)bTmpCMD.Length, bTmpRspPoint, 0, 0, uiRspLen);

                    stm.Write(iReqPacket, 0, iPacketLength);
                    if (stm.Read(iReqPacket, 0, 4000) > MinPacketSize)
                    {
                        //正常解析命令
                        mCC.ParsePacket(iReqPacket, bCmd, ref uiReqLen, bRspPoint,
                           ref PacketNo, ref PacketSetNo, ref uiRspLen, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), strCmd) == 0)
                        {
                            // The echoed name has the same length as strCmd, which is why
                            // strCmd.Length locates the status.
                            int PktIdx = CommonClass.HEADER_SIZE + strCmd.Length;

                            if (uiRspLen == 0)
                                return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

                            //取得函式返回值
                            iRet = (int)BitConverter.ToInt32(iReqPacket, PktIdx);
                            PktIdx += sizeof(Int32);
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), "ERR") == 0)
                        {
                            iRet = (int)Convert.ToInt32(Encoding.ASCII.GetString(bRspPoint, 0, (int)uiRspLen));
                        }
                        else
                        {
                            iRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                        iRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                }
                else
                    iRet = -1;

            }
            catch
            {
                iRet = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iRet;
        }

        /// <summary>
        /// 读取系统时间
        /// </summary>
        /// <param name="strSystemTime">输出系统时间, 格式 "YYYY-MM-DD HH:MM:SS"</param>
        /// <returns>0：成功  非0：具体错误</returns>
        public int READ_System_Time(out string strSystemTime)
        {
            int iRet = 0;
            // Set to null first because an out parameter must be assigned on every path. Callers
            // see null whenever the exchange fails or the status is nonzero.
            strSystemTime = null;
            if (LocalIP == null || RemoteIP == null)
                return -1;

            CommonClass mCC = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    // Uses the inline packet exchange with no request payload.
                    string strCmd = "S_SYSTIME";
                    byte[] iReqPacket = new byte[4096];
                    byte[] bTmpCMD = new byte[512];
                    byte[] bTmpRspPoint = new byte[2048];
                    byte[] bCmd = new byte[512];
                    byte[] bRspPoint = new byte[2048];
                    byte[] iRspPacket = new byte[4096];
                    UInt16 uiReqLen = 0;
                    UInt16 uiRspLen = 0;
                    UInt32 PacketNo = 0;
                    UInt32 PacketSetNo = 0;
                    int iPacketLength = 0;
                    NetworkStream stm = m_TcpClient.GetStream();
                    stm.ReadTimeout = mTimeout;
                    Array.Clear(bTmpCMD, 0, bTmpCMD.Length);
                    bTmpCMD = Encoding.ASCII.GetBytes(strCmd);
                    Array.Clear(bTmpRspPoint, 0, bTmpRspPoint.Length);

                    iPacketLength = mCC.MakePacket(iReqPacket, bTmpCMD,
                        (UInt16)bTmpCMD.Length, bTmpRspPoint, 0, 0, uiRspLen);

                    stm.Write(iReqPacket, 0, iPacketLength);
                    if (stm.Read(iReqPacket, 0, 4000) > MinPacketSize)
                    {
                        //正常解析命令
                        mCC.ParsePacket(iReqPacket, bCmd, ref uiReqLen, bRspPoint,
                           ref PacketNo, ref PacketSetNo, ref uiRspLen, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), strCmd) == 0)
                        {
                            // The status sits at HEADER_SIZE + 9 after "S_SYSTIME", and the time
                            // text follows it.
                            int PktIdx = CommonClass.HEADER_SIZE + strCmd.Length;

                            if (uiRspLen == 0)
                                return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

                            //取得函式返回值
                            iRet = (int)BitConverter.ToInt32(iReqPacket, PktIdx);
                            PktIdx += sizeof(Int32);

                            if (iRet == 0)
                            {
                                // Exactly 20 (0x14) bytes are decoded, while the documented format
                                // has 19 characters, so the 20th byte is part of the returned
                                // string. Bytes above 0x7F decode as '?' under ASCII.
                                strSystemTime = Encoding.ASCII.GetString(iReqPacket, PktIdx, 0x14);
                                PktIdx += 20;
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), "ERR") == 0)
                        {
                            iRet = (int)Convert.ToInt32(Encoding.ASCII.GetString(bRspPoint, 0, (int)uiRspLen));
                        }
                        else
                        {
                            iRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                        iRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                }
                else
                    iRet = -1;

            }
            catch
            {
                iRet = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iRet;
        }

        /// <summary>
        /// 读取当前归零状态
        /// </summary>
        /// <param name="homeStatus">返回归零状态的数据</param>
        /// <returns>0：成功  非0：具体错误</returns>
        public int READ_HomeStatus(out ushort homeStatus)
        {
            // Uses the NormalCommand path: CheckIPSetting first, then one NormalCommand call that
            // receives CMDSemaphore by reference and returns the reply payload in bRspPoint with
            // its length in uiRspLen.
            int iRet = 0;
            string strCmd = "R_HOME_STATUS";
            UInt16 uiReqLen = 0;
            byte[] bReqPoint = new byte[4096];
            UInt16 uiRspLen = 0;
            byte[] bRspPoint = new byte[4096];
            int PktIdx = 0;

            homeStatus = 0;

            // A non-success result from CheckIPSetting is returned unchanged, and homeStatus stays
            // 0.
            iRet = CheckIPSetting();

            if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
            {
                try
                {
                    // The cleared buffer is sent with length 0, so this request carries no
                    // payload.
                    Array.Clear(bReqPoint, 0, bReqPoint.Length);
                    uiReqLen = 0;
                    iRet = NormalCommand(ref CMDSemaphore, strCmd,
                                       bReqPoint, (UInt16)uiReqLen,
                                       out bRspPoint, out uiRspLen);
                    // API_RET_SUCCESS here means only that the exchange itself worked. The
                    // controller's own status is the first 4 bytes of bRspPoint.
                    if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                    {
                        // The controller's status replaces iRet, but homeStatus is still read from
                        // offset 4 whatever that status is. A nonzero result can therefore arrive
                        // together with a nonzero homeStatus.
                        iRet = (int)BitConverter.ToInt32(bRspPoint, PktIdx);
                        PktIdx += sizeof(Int32);

                        //取得当前归零状态
                        homeStatus = (UInt16)BitConverter.ToUInt16(bRspPoint, PktIdx);
                        PktIdx += sizeof(UInt16);
                    }
                }
                catch
                {
                    // An exception from NormalCommand or from decoding a short payload is reported
                    // as -1.
                    iRet = -1;
                }
            }
            return iRet;
        }



        /// <summary>
        /// 读取FileSystem编码类型
        /// </summary>
        /// <param name="encodingType">返回编码类型</param>
        /// <returns>0：成功  非0：具体错误</returns>
        public int READ_FileSystemEncoding(out ushort encodingType)
        {
            // Same pattern as READ_HomeStatus with "R_SYS_ENCODING": a 4-byte status, then a
            // 2-byte code. SET_API_ENCODING maps codes 1, 2 and 3 and treats all others as GB2312.
            int iRet = 0;
            string strCmd = "R_SYS_ENCODING";
            UInt16 uiReqLen = 0;
            byte[] bReqPoint = new byte[4096];
            UInt16 uiRspLen = 0;
            byte[] bRspPoint = new byte[4096];
            int PktIdx = 0;

            encodingType = 0;

            // The address check returns before any buffer is touched, with encodingType left at 0.
            iRet = CheckIPSetting();

            if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
            {
                try
                {
                    Array.Clear(bReqPoint, 0, bReqPoint.Length);
                    uiReqLen = 0;
                    iRet = NormalCommand(ref CMDSemaphore, strCmd,
                                       bReqPoint, (UInt16)uiReqLen,
                                       out bRspPoint, out uiRspLen);
                    if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                    {
                        // The code is read from offset 4 even when this status is nonzero.
                        iRet = (int)BitConverter.ToInt32(bRspPoint, PktIdx);
                        PktIdx += sizeof(Int32);

                        //取得encodingType
                        encodingType = (UInt16)BitConverter.ToUInt16(bRspPoint, PktIdx);
                        PktIdx += sizeof(UInt16);
                    }
                }
                catch
                {
                    iRet = -1;
                }
            }
            return iRet;
        }


        /// <summary>
        /// 设定对CNC输入输出的编码类型
        /// </summary>
        /// <param name="EncodingType">目标编码的类型</param>
        public void SET_API_ENCODING(ushort EncodingType)
        {
            // Only mFileSystemEncoding changes; nothing is sent to the controller. If GetEncoding
            // throws, for example when the GB2312 code page is not registered on the runtime, the
            // empty catch keeps the previous encoding and the caller gets no signal.
            try
            {
                switch (EncodingType)
                {
                    //简体中文编码
                    case 1:
                        {
                            mFileSystemEncoding = Encoding.GetEncoding("GB2312");
                            break;
                        }
                    //UTF-8编码
                    case 2:
                        {
                            mFileSystemEncoding = Encoding.GetEncoding("UTF-8");
                            break;
                        }
                    //Unicode编码
                    case 3:
                        {
                            // In .NET the name "Unicode" resolves to UTF-16 little-endian, two or
                            // more bytes per character.
                            mFileSystemEncoding = Encoding.GetEncoding("Unicode");
                            break;
                        }
                    //defalut: GB2312
                    default:
                        {
                            // Code 0 and any code above 3 fall back to GB2312, the same as code 1.
                            mFileSystemEncoding = Encoding.GetEncoding("GB2312");
                            break;
                        }
                }
            }
            catch
            {
            }

        }


        /// <summary>
        /// 读取API库版本
        /// </summary>
        /// <param name="apiVersion">返回版本号, 十六进制格式</param>
        /// <returns>0：成功  非0：具体错误</returns>
        public int READ_API_Version(out ushort apiVersion)
        {
            // Same exchange pattern as READ_HomeStatus with "R_API_VERSION". The 2-byte value
            // after the status is also stored in the mApiVersion field.
            int iRet = 0;
            string strCmd = "R_API_VERSION";
            UInt16 uiReqLen = 0;
            byte[] bReqPoint = new byte[4096];
            UInt16 uiRspLen = 0;
            byte[] bRspPoint = new byte[4096];
            int PktIdx = 0;

            apiVersion = 0;

            // mApiVersion is left untouched when the address check or the exchange fails.
            iRet = CheckIPSetting();

            if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
            {
                try
                {
                    Array.Clear(bReqPoint, 0, bReqPoint.Length);
                    uiReqLen = 0;
                    iRet = NormalCommand(ref CMDSemaphore, strCmd,
                                       bReqPoint, (UInt16)uiReqLen,
                                       out bRspPoint, out uiRspLen);
                    if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                    {
                        // Both apiVersion and mApiVersion are overwritten from offset 4 even when
                        // this status is nonzero.
                        iRet = (int)BitConverter.ToInt32(bRspPoint, PktIdx);
                        PktIdx += sizeof(Int32);

                        //取得api库版本
                        mApiVersion = apiVersion = BitConverter.ToUInt16(bRspPoint, PktIdx);
                        PktIdx += sizeof(UInt16);
                    }
                }
                catch
                {
                    iRet = -1;
                }
            }
            return iRet;
        }



        /// <summary>
        /// CNC中取PLC参数的API
        /// </summary>
        /// <param name="memType">取值范围:增量(1)绝对(0)</param>
        /// <param name="offset">PLC参数起始地址，地址范围0~1023</param>
        /// <param name="length">PLC参数数据长度，必须 offset + length -1 <= 1024</param>
        /// <param name="memValue">要取的PLC参数的数据内容</param>
        /// <returns>0：成功  非0：具体错误</returns>
        public int READ_SP_InterMem(UInt16 memType, UInt16 offset, UInt16 length, out UInt16[] memValue)
        {
            // Validates the range locally before any network traffic. It then sends a 5-byte
            // request (1-byte type, 2-byte offset, 2-byte length) and copies length 16-bit words
            // back from the reply.
            int iRet = 0;
            string strCmd = "R_SP_INTERMEM";
            UInt16 uiReqLen = 0;
            byte[] bReqPoint = new byte[4096];
            UInt16 uiRspLen = 0;
            byte[] bRspPoint = new byte[4096];
            int PktIdx = 0;

            memValue = null;

            // offset must be below 1024, length nonzero, and offset + length - 1 at most 1024.
            // With offset 1020, length 5 gives 1024 and passes, while length 6 gives 1025 and is
            // rejected; offset 0 allows up to 1025 words. The sum is computed as int, so the
            // UInt16 inputs cannot wrap.
            if ((memType == (UInt16)EM_CNC_INTERMEM_TYPE.PLC_INTERMEM_INCREASE ||
               memType == (UInt16)EM_CNC_INTERMEM_TYPE.PLC_INTERMEM_ABSOLUTE) &&
               (offset < 1024 && length != 0) && (offset + length - 1 <= 1024))
            {
                // memValue is allocated before the IP check, so after a valid range the caller
                // gets a zeroed array of the requested size even if the exchange then fails.
                memValue = new UInt16[length];
            }
            else
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            iRet = CheckIPSetting();

            if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
            {
                try
                {
                    Array.Clear(bReqPoint, 0, bReqPoint.Length);
                    uiReqLen = 0;

                    // Only the first byte of the Int16 is copied, which is the low byte on
                    // little-endian hosts. That byte forms the 1-byte type field.
                    Array.Copy(BitConverter.GetBytes((Int16)(byte)memType), 0,
                       bReqPoint, uiReqLen, sizeof(byte));
                    uiReqLen += sizeof(byte);

                    // offset and length each take 2 bytes in host byte order, giving uiReqLen = 5
                    // before the call.
                    Array.Copy(BitConverter.GetBytes(offset), 0,
                       bReqPoint, uiReqLen, sizeof(UInt16));
                    uiReqLen += sizeof(UInt16);

                    Array.Copy(BitConverter.GetBytes(length), 0,
                       bReqPoint, uiReqLen, sizeof(UInt16));
                    uiReqLen += sizeof(UInt16);

                    iRet = NormalCommand(ref CMDSemaphore, strCmd,
                                       bReqPoint, (UInt16)uiReqLen,
                                       out bRspPoint, out uiRspLen);
                    if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                    {
                        PktIdx = 0;
                        // The status comes first. The words that follow are copied whatever the
                        // status is.
                        iRet = (int)BitConverter.ToInt32(bRspPoint, PktIdx);
                        PktIdx += sizeof(Int32);

                        // length * 2 bytes are block-copied into the UInt16 array in host byte
                        // order. For example, length 3 copies payload bytes 4 to 9 into
                        // memValue[0] to memValue[2].
                        Buffer.BlockCopy(bRspPoint, PktIdx, memValue, 0, length * 2);
                        PktIdx += length * 2;

                    }
                }
                catch
                {
                    iRet = -1;
                }
            }
            return iRet;
        }



        /// <summary>
        /// CNC中塞PLC参数的API
        /// </summary>
        /// <param name="memValue">要塞进CNC的PLC参数的数据内容</param>
        /// <param name="offset">要塞入CNC的参数起始地址，地址范围0~1023</param>
        /// <param name="length">要塞入CNC的参数数据长度，offset + length - 1 <= 1024</param>
        /// <param name="memType">仅支持增量R memory(1) type</param>
        /// <returns>0：成功  非0：具体错误</returns>
        public int WRITE_SP_InterMem(UInt16 memType, UInt16 offset, UInt16 length, UInt16[] memValue)
        {
            // Unlike the read, only the increase memory type is accepted. memValue must be
            // non-null with exactly length elements, and the request is the same 5-byte header
            // followed by the values.
            int iRet = 0;
            string strCmd = "W_SP_INTERMEM";
            UInt16 uiReqLen = 0;
            byte[] bReqPoint = new byte[4096];
            UInt16 uiRspLen = 0;
            byte[] bRspPoint = new byte[4096];
            int PktIdx = 0;

            // Requiring memValue.Length == length keeps the BlockCopy below within memValue. The
            // offset and length rule is the same as for READ_SP_InterMem, so 1020 + 6 - 1 = 1025
            // is rejected.
            if ((memType == (UInt16)EM_CNC_INTERMEM_TYPE.PLC_INTERMEM_INCREASE) &&
               (offset < 1024) && (length != 0) && (offset + length - 1 <= 1024) &&
               (memValue != null)
               && (memValue.Length == length))
            { }
            else
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            iRet = CheckIPSetting();

            if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
            {
                try
                {
                    Array.Clear(bReqPoint, 0, bReqPoint.Length);
                    uiReqLen = 0;

                    Array.Copy(BitConverter.GetBytes((Int16)(byte)memType), 0,
                       bReqPoint, uiReqLen, sizeof(byte));
                    uiReqLen += sizeof(byte);

                    Array.Copy(BitConverter.GetBytes(offset), 0,
                       bReqPoint, uiReqLen, sizeof(UInt16));
                    uiReqLen += sizeof(UInt16);

                    Array.Copy(BitConverter.GetBytes(length), 0,
                       bReqPoint, uiReqLen, sizeof(UInt16));
                    uiReqLen += sizeof(UInt16);

                    // The values follow the header as length * 2 bytes, so the request size is 5 +
                    // 2 * length. The largest 1025-word write gives 2055 bytes, within the
                    // 4096-byte buffer and the UInt16 length.
                    Buffer.BlockCopy(memValue, 0, bReqPoint, uiReqLen, (int)(length * 2));
                    uiReqLen += (UInt16)(length * 2);

                    iRet = NormalCommand(ref CMDSemaphore, strCmd,
                                       bReqPoint, (UInt16)uiReqLen,
                                       out bRspPoint, out uiRspLen);
                    if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                    {
                        PktIdx = 0;
                        // Only the controller's status is returned; a successful reply carries
                        // nothing else that this method reads.
                        iRet = (int)BitConverter.ToInt32(bRspPoint, PktIdx);
                        PktIdx += sizeof(Int32);

                    }
                }
                catch
                {
                    iRet = -1;
                }
            }
            return iRet;
        }

        /// <summary>
        /// CNC中取BarCode参数的API
        /// </summary>
        /// <param name="offset">InterMem offset</param>
        /// <param name="length">InterMem Length</param>
        /// <param name="BarcodeValue">取BarCode Data出來的值</param>
        /// <returns>0：成功  非0：具体错误</returns>
        public int READ_SP_BarCodeData(UInt16 offset,
                                       UInt16 length,
                                       out byte[] BarcodeValue
            )
        {
            // Reuses "R_SP_INTERMEM" with the memory type fixed at 2 and byte-sized data, so
            // length counts bytes here rather than words.
            int Ret = (int)APIReturnCode.API_RET_SUCCESS;
            string strCmd = "R_SP_INTERMEM";
            UInt16 MemType = 2;       //固定對2(InterMem)進行回送
            UInt16 uiReqLen = 0;
            byte[] bReqPoint = new byte[4096];
            UInt16 uiRspLen = 0;
            byte[] bRspPoint = new byte[4096];
            int PktIdx = 0;

            BarcodeValue = null;

            // offset must be below 50 and length at most 64. Length 0 passes, giving an empty
            // array and an exchange that copies no data.
            if (offset < 50
                && length <= 64
                )
                BarcodeValue = new byte[length];
            else
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            Ret = CheckIPSetting();

            if (Ret == (int)APIReturnCode.API_RET_SUCCESS)
            {
                try
                {
                    Array.Clear(bReqPoint, 0, bReqPoint.Length);
                    uiReqLen = 0;

                    // GetBytes on the Int16 value 2 yields two bytes, of which only the first is
                    // copied. This gives the same 1-byte type field as READ_SP_InterMem.
                    Array.Copy(BitConverter.GetBytes((Int16)MemType), 0,
                       bReqPoint, uiReqLen, sizeof(byte));
                    uiReqLen += sizeof(byte);

                    Array.Copy(BitConverter.GetBytes(offset), 0,
                       bReqPoint, uiReqLen, sizeof(UInt16));
                    uiReqLen += sizeof(UInt16);

                    Array.Copy(BitConverter.GetBytes(length), 0,
                       bReqPoint, uiReqLen, sizeof(UInt16));
                    uiReqLen += sizeof(UInt16);

                    Ret = NormalCommand(ref CMDSemaphore, strCmd,
                                       bReqPoint, (UInt16)uiReqLen,
                                       out bRspPoint, out uiRspLen);

                    if (Ret == (int)APIReturnCode.API_RET_SUCCESS)
                    {
                        PktIdx = 0;
                        Ret = (int)BitConverter.ToInt32(bRspPoint, PktIdx);
                        PktIdx += sizeof(Int32);

                        // length raw bytes after the 4-byte status are copied; length 10 copies
                        // payload bytes 4 to 13. The copy happens whatever the status is.
                        Buffer.BlockCopy(bRspPoint, PktIdx, BarcodeValue, 0, length);
                        PktIdx += (int)length;
                    }
                }
                catch
                {
                    Ret = -1;
                }
            }
            return Ret;
        }

        /// <summary>
        /// CNC中塞BarCode参数的API
        /// </summary>
        /// <param name="offset">InterMem offset</param>
        /// <param name="length">InterMem length</param>
        /// <param name="memValue">要塞进CNC的BarCode的数据内容</param>
        /// <returns>0：成功  非0：具体错误</returns>
        public int WRITE_SP_BarCodeData(UInt16 offset,
                                        UInt16 length,
                                        byte[] memValue
            )
        {
            // Byte-sized counterpart of WRITE_SP_InterMem on memory type 2. The request is the
            // 5-byte header plus length bytes, at most 69 bytes.
            int Ret = (int)APIReturnCode.API_RET_SUCCESS;
            string strCmd = "W_SP_INTERMEM";
            UInt16 memType = 2;     //固定對2(InterMem)進行回送
            UInt16 uiReqLen = 0;
            byte[] bReqPoint = new byte[4096];
            UInt16 uiRspLen = 0;
            byte[] bRspPoint = new byte[4096];
            int PktIdx = 0;


            // offset may be at most 50 and length at most 64, and memValue must be exactly length
            // bytes long. A length-0 write with an empty array passes and sends only the header.
            if (offset <= 50
                   && length <= 64
                   && memValue != null
                   && memValue.Length == length)
            { }
            else
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            Ret = CheckIPSetting();

            if (Ret == (int)APIReturnCode.API_RET_SUCCESS)
            {
                try
                {
                    Array.Clear(bReqPoint, 0, bReqPoint.Length);
                    uiReqLen = 0;

                    Array.Copy(BitConverter.GetBytes((Int16)(byte)memType), 0,
                       bReqPoint, uiReqLen, sizeof(byte));
                    uiReqLen += sizeof(byte);

                    Array.Copy(BitConverter.GetBytes(offset), 0,
                       bReqPoint, uiReqLen, sizeof(UInt16));
                    uiReqLen += sizeof(UInt16);

                    Array.Copy(BitConverter.GetBytes(length), 0,
                       bReqPoint, uiReqLen, sizeof(UInt16));
                    uiReqLen += sizeof(UInt16);

                    // The bytes are appended unchanged after the header; no encoding is applied.
                    Buffer.BlockCopy(memValue, 0, bReqPoint, uiReqLen, (int)length);
                    uiReqLen += (UInt16)(length);

                    Ret = NormalCommand(ref CMDSemaphore, strCmd,
                                       bReqPoint, (UInt16)uiReqLen,
                                       out bRspPoint, out uiRspLen);
                    if (Ret == (int)APIReturnCode.API_RET_SUCCESS)
                    {
                        PktIdx = 0;
                        // The result is the controller's status, or the error from NormalCommand
                        // when the exchange fails.
                        Ret = (int)BitConverter.ToInt32(bRspPoint, PktIdx);
                        PktIdx += sizeof(Int32);

                    }
                }
                catch
                {
                    Ret = -1;
                }
            }
            return Ret;
        }

        /// <summary>
        /// 分割文件
        /// </summary>
        /// <param name="SpliteFile">目标档案</param>
        /// <param name="CreateDirPath">产生档案的目录名</param>
        /// <param name="SpliteFileCount">输出分割后档案数量</param>
        /// <param name="CheckChar">档头加上一个字母(注意是英文字母)用来判断是分割文件的判定, 才不会被判定是原来的文件</param>
        /// <returns>0：成功  非0：具体错误</returns>
        public int SplitFile(string SpliteFile, string CreateDirPath, out UInt16 SpliteFileCount, char CheckChar = '_')
        {

            // Reads the NC text file line by line and writes each program, from an 'O' number
            // header to its M30 or M99 line, into its own file named "O" plus the number inside a
            // freshly made output folder. Stray non-empty text outside a program sets the result
            // to 1. A header inside an open program, an unterminated last program or an exception
            // sets -1.
            int iRet = (int)APIReturnCode.API_RET_SUCCESS;

            string sSplitFile = SpliteFile;
            string sCreateDirPath = CreateDirPath;
            // The output folder is CheckChar followed by the source file name with its directory
            // part removed. For "D:\\NC\\PART1" (or "/nc/PART1" under Mono) with '_' this gives "_PART1".
            string addDir = CheckChar.ToString() + Path.GetFileName(sSplitFile);
            SpliteFileCount = 0;

            if (sCreateDirPath.Substring(sCreateDirPath.Length) != Path.DirectorySeparatorChar.ToString())
                sCreateDirPath += Path.DirectorySeparatorChar;

            // An earlier output folder with the same name is deleted with all its contents, so a
            // new split replaces the old pieces. These directory calls sit outside the try, so
            // their exceptions reach the caller instead of becoming -1.
            if (Directory.Exists(sCreateDirPath + addDir))
                Directory.Delete(sCreateDirPath + addDir, true);

            Directory.CreateDirectory(sCreateDirPath + addDir);

            // fs is the currently open output file. It is declared outside the try so the finally
            // can close it if an exception leaves the loop.
            FileStream fs = null;
            try
            {
                // The source is read with StreamReader's default UTF-8 decoding and is not decoded
                // with mFileSystemEncoding.
                using (StreamReader sr = new StreamReader(sSplitFile))
                {
                    bool bMainFile = false; // bMainFile代表着目前读到的档案是不是主档             
                    bool bM30 = false; // bM30代表着目前读到的档案是不是M30             
                    string sSubName = "";

                    // The loop stops early only once iRet is negative; iRet = 1 lets it continue.
                    while (sr.EndOfStream != true)
                    {
                        if (iRet < 0)
                            break;

                        // Leading whitespace and trailing NUL characters are stripped and tabs
                        // become spaces, but trailing spaces remain. A line "M30 " therefore fails
                        // the end test below and is written as ordinary text.
                        string sContext = sr.ReadLine().TrimStart().TrimEnd('\0').Replace("\t", " ");

                        // A line is a program header only if it is 'O' followed by a number that
                        // parses as an int, optionally followed by other text such as "(X)". A
                        // line such as "O" is neither written nor treated as a header.
                        if ((sContext.IndexOf('O') == 0))
                        {
                            string numPart = sContext.Substring(1).TrimStart();
                            // nLen counts an optional sign, then consecutive digits. "O0100(MAIN)"
                            // gives "0100", which parses to 100 and names the file "O100"; "O-5"
                            // gives a file "O-5"; "OX1" leaves an empty string that fails to
                            // parse.
                            int nLen = (numPart.Length > 0 && (numPart[0] == '+' || numPart[0] == '-')) ? 1 : 0;
                            while (nLen < numPart.Length && char.IsDigit(numPart[nLen]))
                                nLen++;
                            numPart = numPart.Substring(0, nLen);
                            int nSubNo = 0;
                            if (int.TryParse(numPart, out nSubNo))
                            {
                                // -------------------------------------    
                                // is sub file            
                                // (1) check sub number to change new file             
                                // -------------------------------------            
                                if (!bMainFile && !bM30)
                                {
                                    // The first header outside a program opens a file named from
                                    // the parsed number. "O0100" and "O100" in the same source
                                    // therefore map to one name, and File.Create truncates the
                                    // earlier piece.
                                    bMainFile = true;
                                    sSubName = "O" + nSubNo.ToString();
                                    fs = File.Create(Path.Combine(sCreateDirPath + addDir, sSubName));
                                    sContext = sContext + "\n";
                                    // sContext.Length is used as the byte count, which matches the
                                    // encoded length because ASCII gives one byte per char.
                                    // Non-ASCII characters are written as '?'.
                                    fs.Write(Encoding.ASCII.GetBytes(sContext), 0, sContext.Length);
                                }
                                else
                                {
                                    // A header while a program is still open means the previous
                                    // program had no M30 or M99. The partial file is deleted, iRet
                                    // becomes -1 and reading stops; earlier completed pieces stay
                                    // in the folder.
                                    string tempName = fs.Name;
                                    fs.Close();
                                    fs = null;
                                    File.Delete(tempName);
                                    iRet = -1;
                                    break;
                                }
                            }
                        }
                        else if ((sContext.CompareTo("M30") == 0) || (sContext.CompareTo("M99") == 0))
                        {
                            // The end line is written to the current file, which is then closed
                            // and counted. Both flags are cleared so the next header starts a new
                            // program.
                            bM30 = true;
                            sContext = sContext + "\n";
                            fs.Write(Encoding.ASCII.GetBytes(sContext), 0, sContext.Length);
                            fs.Close();
                            fs = null;
                            bMainFile = false;
                            bM30 = false;
                            SpliteFileCount++;
                        }
                        else
                        {
                            // Inside a program every other line, including blank ones, is copied
                            // with a "\n" terminator, whatever line endings the source used.
                            if (bMainFile)
                            {
                                sContext = sContext + "\n";
                                fs.Write(Encoding.ASCII.GetBytes(sContext), 0, sContext.Length);
                            }
                            else if (!bMainFile && !bM30)// 如果没有档案开头档头就有字, 就设定iRet = 1;
                            {
                                // Blank lines between programs are ignored. Any other stray text
                                // only sets iRet to 1, and splitting continues.
                                if (sContext != "")
                                {
                                    iRet = 1;
                                }
                            }
                        }
                    }

                    //如果读取完毕但是光是主档或是M30档, 都必须Delete它
                    if (sr.EndOfStream == true && (bMainFile == true || bM30 == true))
                    {
                        // After the last line, a program that is still open has no end line. Its
                        // file is removed and the call reports -1, while SpliteFileCount keeps the
                        // number of completed pieces.
                        string tempName = fs.Name;
                        fs.Close();
                        fs = null;
                        File.Delete(tempName);
                        iRet = -1;
                    }
                }
            }
            catch
            {
                // Read errors and a missing source file end here as -1. The finally closes an open
                // fs, but its partial file is not deleted.
                iRet = -1;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return iRet;
        }


        /// <summary>
        /// 撞機數據
        /// </summary>
        /// <returns>0：成功  非0：具体错误</returns>
        public int READ_Collision_Data(out int BufCnt,
                                       out UInt16[] DetectionID,
                                       out Int16[] GID,
                                       out double[] Value_X,
                                       out double[] Value_Y,
                                       out double[] Value_Z,
                                       out double[] Value_A,
                                       out double[] Value_B,
                                       out double[] Value_R,
                                       out Int16[] Value_Plane,
                                       out double[] Value_C
          )
        {
            // Fetches a fixed block of 20 collision records with the inline packet exchange and
            // unpacks it column by column. The columns are a counter, a count, 20 IDs, 20 GIDs, 20
            // X, Y and Z doubles, then three more 20-slot columns of 8 bytes each.
            int iRet = 0;
            // Every array and every wire offset below is sized by this fixed 20, so the reply is
            // read as exactly 20 entries per column.
            int DataCount = 20;   //数据总长度

            BufCnt = 0;

            int CollisionCnt = 0;  //实际撞机数

            // The arrays are allocated before the address check, so every array out parameter is a
            // zero-filled 20-element array even when the call returns -1 or a network error.
            DetectionID = new UInt16[DataCount];
            GID = new Int16[DataCount];
            Value_X = new double[DataCount];
            Value_Y = new double[DataCount];
            Value_Z = new double[DataCount];
            Value_A = new double[DataCount];
            Value_B = new double[DataCount];
            Value_R = new double[DataCount];
            Value_Plane = new Int16[DataCount];
            Value_C = new double[DataCount];

            if (LocalIP == null || RemoteIP == null)
                return -1;

            CommonClass mCC = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                // Without a live connection the zeroed arrays are returned with -1.
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCmd = "R_COLLISION_DATA";
                    byte[] iReqPacket = new byte[4096];
                    byte[] bTmpCMD = new byte[512];
                    byte[] bTmpRspPoint = new byte[2048];
                    byte[] bCmd = new byte[512];
                    byte[] bRspPoint = new byte[2048];
                    byte[] iRspPacket = new byte[4096];
                    UInt16 uiReqLen = 0;
                    UInt16 uiRspLen = 0;
                    UInt32 PacketNo = 0;
                    UInt32 PacketSetNo = 0;
                    int iPacketLength = 0;
                    NetworkStream stm = m_TcpClient.GetStream();
                    stm.ReadTimeout = mTimeout;

                    Array.Clear(bTmpCMD, 0, bTmpCMD.Length);
                    bTmpCMD = Encoding.ASCII.GetBytes(strCmd);
                    Array.Clear(bTmpRspPoint, 0, bTmpRspPoint.Length);

                    iPacketLength = mCC.MakePacket(iReqPacket, bTmpCMD,
                        (UInt16)bTmpCMD.Length, bTmpRspPoint, 0, 0, uiRspLen);

                    stm.Write(iReqPacket, 0, iPacketLength);
                    if (stm.Read(iReqPacket, 0, 4000) > MinPacketSize)
                    {
                        //正常解析命令
                        mCC.ParsePacket(iReqPacket, bCmd, ref uiReqLen, bRspPoint,
                           ref PacketNo, ref PacketSetNo, ref uiRspLen, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), strCmd) == 0)
                        {
                            // The payload begins at HEADER_SIZE + 16 after "R_COLLISION_DATA".
                            // After the status, the fixed layout is 4 + 4 + 40 + 40 + 3 * 160 + 3
                            // * 160 = 1048 bytes, which fits in the 4000 bytes read.
                            int PktIdx = CommonClass.HEADER_SIZE + strCmd.Length;

                            if (uiRspLen == 0)
                                return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

                            //取得函式返回值
                            iRet = (int)BitConverter.ToInt32(iReqPacket, PktIdx);
                            PktIdx += sizeof(Int32);

                            // On a nonzero status the arrays stay zeroed, BufCnt stays 0, and that
                            // status is returned.
                            if (iRet == (int)APIReturnCode.API_RET_SUCCESS)
                            {
                                //计数器
                                BufCnt = (int)BitConverter.ToInt32(iReqPacket, PktIdx);
                                PktIdx += sizeof(Int32);

                                //撞机数
                                CollisionCnt = (int)BitConverter.ToInt32(iReqPacket, PktIdx);
                                PktIdx += sizeof(Int32);

                                //轴ID
                                Buffer.BlockCopy(iReqPacket, PktIdx, DetectionID, 0, 2 * DataCount);
                                // Each 2-byte column takes 40 bytes and each double column 160
                                // bytes, copied raw in host byte order. DetectionID occupies
                                // payload bytes 12 to 51, counted from the status.
                                PktIdx += 2 * DataCount;

                                //轴类型
                                Buffer.BlockCopy(iReqPacket, PktIdx, GID, 0, 2 * DataCount);
                                PktIdx += 2 * DataCount;

                                //X坐标
                                Buffer.BlockCopy(iReqPacket, PktIdx, Value_X, 0, 8 * DataCount);
                                PktIdx += 8 * DataCount;

                                //Y坐标
                                Buffer.BlockCopy(iReqPacket, PktIdx, Value_Y, 0, 8 * DataCount);
                                PktIdx += 8 * DataCount;

                                //Z坐标
                                Buffer.BlockCopy(iReqPacket, PktIdx, Value_Z, 0, 8 * DataCount);
                                PktIdx += 8 * DataCount;

                                //读出Value_R或Value_A
                                for (int i = 0; i < DataCount; i++)
                                {
                                    // GID decides where each 8-byte slot of this column goes: GID
                                    // 2 or 3 fills Value_R, any other GID fills Value_A, so for
                                    // each index one of the two stays 0. For example, GID[0] = 2
                                    // fills Value_R[0] and leaves Value_A[0] at 0.
                                    if (GID[i] == 2 ||
                                        GID[i] == 3)
                                    {
                                        Value_R[i] = BitConverter.ToDouble(iReqPacket, PktIdx);
                                    }
                                    else
                                        Value_A[i] = BitConverter.ToDouble(iReqPacket, PktIdx);

                                    PktIdx += sizeof(double);
                                }

                                //读出Value_Plane或Value_B
                                for (int i = 0; i < DataCount; i++)
                                {
                                    if (GID[i] == 2 ||
                                        GID[i] == 3)
                                    {
                                        // For GID 2 or 3 only the first 2 bytes of the 8-byte slot
                                        // are read as Value_Plane, and the full-slot advance below
                                        // skips the other 6. Any other GID reads all 8 bytes into
                                        // Value_B.
                                        Value_Plane[i] = (Int16)BitConverter.ToInt16(iReqPacket, PktIdx);
                                    }
                                    else
                                        Value_B[i] = BitConverter.ToDouble(iReqPacket, PktIdx);

                                    PktIdx += sizeof(double);
                                }


                                //读取Value_C
                                for (int i = 0; i < DataCount; i++)
                                {
                                    // Value_C is read from every slot whatever the GID, which ends
                                    // the fixed layout.
                                    Value_C[i] = BitConverter.ToDouble(iReqPacket, PktIdx);

                                    PktIdx += sizeof(double);
                                }

                            }

                        }
                        else if (String.Compare(Encoding.ASCII.GetString(bCmd, 0, (int)uiReqLen), "ERR") == 0)
                        {
                            // An ERR reply leaves the arrays zeroed and returns the controller's
                            // code.
                            iRet = (int)Convert.ToInt32(Encoding.ASCII.GetString(bRspPoint, 0, (int)uiRspLen));
                        }
                        else
                        {
                            iRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                        iRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                }
                else
                    iRet = -1;

            }
            catch
            {
                iRet = -1;
            }
            finally
            {
                // Released on every path, including the early unknown-error return inside the try.
                CMDSemaphore.Release();
            }

            return iRet;
        }
    }
}
