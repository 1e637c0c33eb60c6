/*
 * Moves data between this client and a CNC controller over the TCP connection in m_TcpClient. It
 * uploads and downloads ladder (MLC) and soft-panel files in a fixed order, sets up and reads
 * device monitoring, writes PLC devices, reads a CRC, moves parameter files, and exports NC data
 * into a local folder. Methods that read and write the stream themselves take CMDSemaphore first
 * and release it in finally, so only one request and reply are in flight at a time. Replies longer
 * than one packet are built up chunk by chunk, with an ACK sent after each partial chunk. A return
 * of 0 means success; negative values are errors, and an ERR reply's text is turned into its
 * number.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Management;
using System.Threading;

using System.IO;

using System.Net.Sockets;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable,ICNCInfo
    {
        /// <summary>
        /// Reads a reply whose command must be ZBUFF from a stream the caller has already written
        /// its request to. It fills DecData of PKTLen bytes chunk by chunk and, only if retval is
        /// still 0, hands it to DecompressData to produce DecBuf. It neither sends a request nor
        /// takes CMDSemaphore itself. It returns 0, -9 when the first read is too short, -38 for an
        /// unexpected command, -1 for a later short read or any exception, or the code carried by
        /// an ERR reply.
        /// </summary>
        private int DecompressReveiceBuff(NetworkStream mStream, out byte[] DecBuf)
        {
            int retval = 0;

            // Every data chunk of the reply must carry this command name to be copied.
            string CMD = "ZBUFF";

            byte[] DecData = null;

            // Raw packet buffer, refilled by each read of up to 4000 bytes.
            Byte[] RecvCmdBuff = new Byte[4000];
            Byte[] RecvCMD = new Byte[512];
            Byte[] RecvData = new Byte[512];

            // ParsePacket copies the data part of one chunk here, and DataLen tells how many of
            // these bytes are valid.
            Byte[] RecvPacket = new Byte[2048];

            // After each ParsePacket call, CMDLen is the length of the reply's command name and
            // DataLen is the number of bytes in this chunk.
            UInt16 CMDLen = 0, DataLen = 0;
            // PKTLen serves as the total size of the whole transfer: it sizes DecData and ends the
            // loop.
            UInt32 PKTLen = 0, TotalLen = 0;

            Boolean TransFinish = false;
            // Bytes copied so far, which is also the offset in DecData where the next chunk goes.
            uint FinishNum = 0;
            CommonClass pLib = new CommonClass();

            // DecBuf is set to null first so that every error path returns a defined value; it is
            // only filled when decompression runs.
            DecBuf = null;
            try
            {
                Array.Clear(RecvData, 0, RecvData.Length);
                RecvData = Encoding.ASCII.GetBytes(CMD);



                // This method does not set ReadTimeout, so the timeout is whatever is already set
                // on the stream. A read of MinPacketSize bytes or fewer counts as no reply and
                // yields -9.
                if (mStream.Read(RecvCmdBuff, 0, RecvCmdBuff.Length) > MinPacketSize)
                {
                    // Response시간 2sec.
                    pLib.ParsePacket(RecvCmdBuff, RecvCMD, ref CMDLen, RecvPacket, ref PKTLen, ref TotalLen, ref DataLen, out mAlarm, out mResetAct, out m_bRunning);
                    // The buffer is sized from the first reply, even when that reply is ACK or
                    // ERR; a PKTLen of 0 gives an empty array.
                    DecData = new byte[PKTLen];
                    // A ZBUFF reply with PKTLen 0 fails this test and also fails the ACK and ERR
                    // tests below, so it ends with -38.
                    if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), CMD) == 0 && PKTLen != 0)
                    {
                        // Example: with PKTLen 5000 and a first chunk of 2000 bytes, bytes 0..1999
                        // are filled, FinishNum becomes 2000, and an ACK is sent to ask for more.
                        Array.Copy(RecvPacket, 0, DecData, FinishNum, DataLen);
                        FinishNum += DataLen;

                        // When the whole payload fits in the first chunk, no ACK is sent; an ACK
                        // is only a request for the next chunk.
                        if (FinishNum == PKTLen)
                        {
                            TransFinish = true;
                            // ACK Not Sent.
                        }
                        else // Send ACK
                            pLib.CmdACK(mStream);


                        // Each ParsePacket call below overwrites PKTLen, so the loop compares
                        // against the value from the latest chunk.
                        while (!TransFinish && (FinishNum < PKTLen))
                        {
                            if (mStream.Read(RecvCmdBuff, 0, RecvCmdBuff.Length) > MinPacketSize)
                            {
                                pLib.ParsePacket(RecvCmdBuff, RecvCMD, ref CMDLen, RecvPacket, ref PKTLen, ref TotalLen, ref DataLen, out mAlarm, out mResetAct, out m_bRunning);
                                // A bare ACK with no length ends the loop and leaves retval at 0,
                                // so the bytes gathered so far still go to DecompressData.
                                if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), "ACK") == 0 && PKTLen == 0)
                                {
                                    break;
                                }

                                if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), CMD) == 0)
                                {
                                    // Continuing the example, chunks of 2000 and 1000 bytes bring
                                    // FinishNum to 4000 and then 5000. The second of these ends
                                    // the transfer.
                                    Array.Copy(RecvPacket, 0, DecData, FinishNum, DataLen);
                                    FinishNum += DataLen;

                                    // Once the count reaches PKTLen, the loop ends with no final
                                    // ACK. Otherwise an ACK asks for the next chunk.
                                    if (FinishNum >= PKTLen)
                                    {
                                        TransFinish = true;
                                        break;
                                    }
                                    else
                                        pLib.CmdACK(mStream);

                                }
                                else if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), "ERR") == 0)
                                {
                                    // An ERR reply carries its code as ASCII decimal text, so
                                    // "-12" becomes -12. Text that is not a number throws and ends
                                    // as -1 in the catch.
                                    retval = Convert.ToInt32(Encoding.ASCII.GetString(RecvPacket, 0, (int)DataLen));
                                    break;
                                }
                                else
                                {
                                    // Any other command in the middle of a transfer gives -38 and
                                    // stops reading.
                                    retval = -38;
                                    break;
                                }
                            }
                            else // stream.Read
                            {
                                // A short or failed read after the first chunk gives -1, not the
                                // -9 used for the first read.
                                retval = -1;
                                break;
                            }
                        }
                    }
                    else if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), "ACK") == 0)
                        TransFinish = true;
                    else if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), "ERR") == 0)
                    {
                        retval = Convert.ToInt32(Encoding.ASCII.GetString(RecvPacket, 0, (int)DataLen));
                    }
                    else
                    {
                        retval = -38;
                    }
                }
                else // RecvCmdBuff.Length
                {
                    retval = -9;
                }

                // Decompression only runs on success, so any error leaves DecBuf null.
                if (retval == 0)
                    pLib.DecompressData(DecData, out DecBuf);
            }
            catch
            {
                // Any exception, including a read timeout, a bad ERR text or a copy past the end
                // of DecData, maps to -1.
                retval = -1;
            }
            return retval;
        }

        /// <summary>
        /// MLC PG(Ladder Editor) 업로드
        /// </summary>
        /// <param name="GMCFileString">MLC.GMC (1.GMCFILE_SADDR_GMC)</param>
        /// <param name="LADFileString">MLC.LAD (2.GMCFILE_SADDR_LAD - 1.SaveAddress)</param> 
        /// <param name="LCMFileString">MLC.LCM (3.GMCFILE_SADDR_LCM)  - 1.func code, 2.appendix 번호, 3.select번호의 조합.  </param> 
        public int UPLOAD_MLC(string GMCFileString, string LADFileString, string LCMFileString)
        {
            int ret = 0;

            // GMC is required, and an empty string returns the input-parameter error. A null value
            // is not caught by this test and is passed on.
            if (GMCFileString != "")
            {
                ret = UPLOADMLCFileGMC(GMCFileString);
            }
            else
            {
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }

            if (ret == 0)
            {
                // LAD and LCM are optional: null or empty skips them and keeps ret at 0, so the
                // chain goes on.
                if (LADFileString != null && LADFileString != "") ret = UPLOADMLCFileLAD(LADFileString);
            }

            if (ret == 0)
            {
                if (LCMFileString != null && LCMFileString != "") ret = UPLOADMLCFileLCM(LCMFileString);
            }

            if (ret == 0)
            {
                // The reflash is reached only after every requested file has uploaded with 0.
                ret = REFLASHMLC();
            }

            return ret;

        }

        /// <summary>
        /// MLC PG(Ladder Editor) 다운로드
        /// </summary>
        /// <param name="GMCFileString">MLC.GMC (1.GMCFILE_SADDR_GMC)</param>
        /// <param name="LADFileString">MLC.LAD (2.GMCFILE_SADDR_LAD - 1.SaveAddress)</param> 
        /// <param name="LCMFileString">MLC.LCM (3.GMCFILE_SADDR_LCM)  - 1.func code, 2.appendix 번호, 3.select번호의 조합.  </param> 
        public int DOWNLOAD_MLC(string GMCFileString, string LADFileString, string LCMFileString)
        {
            int ret = 0;

            if (GMCFileString != "")
            {
                ret = DOWNLOADMLCFileGMC(GMCFileString);
            }
            else
            {
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }

            if (ret == 0)
            {
                if (LADFileString != null && LADFileString != "") ret = DOWNLOADMLCFileLAD(LADFileString);
            }

            if (ret == 0)
            {
                if (LCMFileString != null && LCMFileString != "") ret = DOWNLOADMLCFileLCM(LCMFileString);
            }

            return ret;
        }

        /// <summary>
        /// Soft Panel(GUI Program) 업로드
        /// </summary>
        /// <param name="CINFileString">.cin 파일 1.Target Path,  </param> 
        /// <param name="IMGFileString">.img 파일 1.Target Path,  </param> 
        /// <param name="SCIFileString">.sci 파일 1.Target Path,  </param> 
        /// <param name="COMFileString">.o File  1.Target Path,  </param> 
        public int UPLOAD_Softpanel(string CINFileString, string IMGFileString, string SCIFileString, string COMFileString)
        {
            int ret = 0;
            // This value is passed to Check_current_permission, and a negative result stops the
            // method before any file is sent.
            UInt16 Permission = 16;

            // CIN, IMG and SCI are all required, while the COM file may be left empty.
            if ((CINFileString == null || CINFileString == "") || (IMGFileString == null || IMGFileString == "") || (SCIFileString == null || SCIFileString == ""))
            {
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }

            ret = Check_current_permission(Permission);
            if (ret < 0)
            {
                // 권한을 획득하지 못하면 ERROR
                return (int)APIReturnCode.API_RET_USER1_PERM_ERR;
            }

            // Check_current_permission may return a value that is not negative but not 0.
            // Resetting ret keeps the ret == 0 chain below from being skipped in that case.
            ret = 0;

            if (ret == 0)
            {
                // Files go in the order CIN, IMG, SCI, COM, and the first nonzero result stops the
                // rest.
                ret = UPLOAD_Softpanel_CIN(CINFileString);
            }

            if (ret == 0)
            {
                ret = UPLOAD_Softpanel_IMG(IMGFileString);
            }

            if (ret == 0)
            {
                ret = UPLOAD_Softpanel_SCI(SCIFileString);
            }

            if (ret == 0)
            {
                if (COMFileString != null && COMFileString != "") ret = UPLOAD_Softpanel_COM(COMFileString);
            }
            return ret;
        }
        /// <summary>
        /// Soft Panel(GUI Program) 업로드 - Ethernet Driver 포함
        /// </summary>
        /// <param name="CINFileString">.cin 파일 1.Target Path,  </param> 
        /// <param name="IMGFileString">.img 파일 1.Target Path,  </param> 
        /// <param name="SCIFileString">.sci 파일 1.Target Path,  </param> 
        /// <param name="COMFileString">.o File  1.Target Path,  </param> 
        /// <param name="ETHFileString_0">Ethernet Driver File_0, </param>
        /// <param name="ETHFileString_1">Ethernet Driver File_1, </param>
        public int UPLOAD_Softpanel(string CINFileString, string IMGFileString, string SCIFileString, string COMFileString, string ETHFileString_0, string ETHFileString_1)
        {
            int ret = 0;
            UInt16 Permission = 16;

            if ((CINFileString == null || CINFileString == "") || (IMGFileString == null || IMGFileString == "") || (SCIFileString == null || SCIFileString == ""))
            {
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }

            ret = Check_current_permission(Permission);
            if (ret < 0)
            {
                // 권한을 획득하지 못하면 ERROR
                return (int)APIReturnCode.API_RET_USER1_PERM_ERR;
            }

            ret = 0;

            if (ret == 0)
            {
                ret = UPLOAD_Softpanel_CIN(CINFileString);
            }

            if (ret == 0)
            {
                ret = UPLOAD_Softpanel_IMG(IMGFileString);
            }

            if (ret == 0)
            {
                ret = UPLOAD_Softpanel_SCI(SCIFileString);
            }

            if (ret == 0)
            {
                if (COMFileString != null && COMFileString != "") ret = UPLOAD_Softpanel_COM(COMFileString);
            }

            if (ret == 0)
            {
                // Driver 1 is sent only if driver 0 was given and returned 0. A name for driver 1
                // with no name for driver 0 is ignored.
                if ((ETHFileString_0 != null && ETHFileString_0 != ""))
                {
                    ret = UPLOAD_Softpanel_ETH(ETHFileString_0, 0);

                    if (ret == 0 && (ETHFileString_1 != null && ETHFileString_1 != ""))
                    {
                        ret = UPLOAD_Softpanel_ETH(ETHFileString_1, 1);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// PCM3360 Soft Panel(GUI Program) 다운로드
        /// </summary>
        /// <param name="strFolder">.cin, .img, .sci, .o 파일 옵션, .dll 파일 옵션 (*.o => *.dll 파일명 동일) - 1.File Path,  </param> 
        public int DOWNLOAD_Softpanel(string strFolder)
        {
            int retval = 0;
            UInt16 Permission = 16;
            string strCINFileName, strIMGFileName, strSCIFileName, strAPPFileName;

            // The folder must already exist; it is not created. An empty string fails here, before
            // Substring below could run on it.
            if (!Directory.Exists(strFolder)) return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            // Adds a trailing backslash so names join as folder\HMI.cin.
            if (!strFolder.Substring(strFolder.Length - 1).Equals("\\")) strFolder += "\\";

            strCINFileName = "HMI.cin";
            strIMGFileName = "HMI.img";
            strSCIFileName = "HMI.sci";
            strAPPFileName = "PLCComm1.o";

            strCINFileName = strFolder + strCINFileName;
            strIMGFileName = strFolder + strIMGFileName;
            strSCIFileName = strFolder + strSCIFileName;
            strAPPFileName = strFolder + strAPPFileName;

            retval = Check_current_permission(Permission);
            if (retval < 0)
            {
                // 권한을 획득하지 못하면 ERROR
                return (int)APIReturnCode.API_RET_USER1_PERM_ERR;
            }

            // Reset for the same reason as in UPLOAD_Softpanel: a result that is not negative but
            // not 0 must not block the chain.
            retval = 0;

            if (retval == 0)
            {
                retval = DOWNLOAD_Softpanel_CIN(strCINFileName);
            }

            if (retval == 0)
            {
                retval = DOWNLOAD_Softpanel_IMG(strIMGFileName);
            }

            if (retval == 0)
            {
                retval = DOWNLOAD_Softpanel_SCI(strSCIFileName);
            }

            if (retval == 0)
            {
                // Unlike in the upload, the COM file is always part of the download sequence here.
                retval = DOWNLOAD_Softpanel_COM(strAPPFileName);
            }

            return retval;
        }

        /// <summary>
        /// PCM3360 Soft Panel(GUI Program) 다운로드
        /// </summary>
        /// <param name="strFolder">필요한 파일 목록 - .cin, .img, .sci, .o 파일 옵션, .dll 파일 옵션  - 1.File Path,  </param> 
        /// <param name="EthDriverNum">Ethernet Driver 번호 - 2.Eth Driver 번호</param> 
        public int DOWNLOAD_Softpanel(string strFolder, UInt16 EthDriverNum)
        {
            int retval = 0;
            UInt16 Permission = 16;
            string strCINFileName, strIMGFileName, strSCIFileName, strAPPFileName, strDLLFileName;

            if (!Directory.Exists(strFolder)) return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            if (!strFolder.Substring(strFolder.Length - 1).Equals("\\")) strFolder += "\\";

            strCINFileName = "HMI.cin";
            strIMGFileName = "HMI.img";
            strSCIFileName = "HMI.sci";
            strAPPFileName = "PLCComm1.o";
            strDLLFileName = "PLCNet";

            strCINFileName = strFolder + strCINFileName;
            strIMGFileName = strFolder + strIMGFileName;
            strSCIFileName = strFolder + strSCIFileName;
            strAPPFileName = strFolder + strAPPFileName;
            strDLLFileName = strFolder + strDLLFileName;

            retval = Check_current_permission(Permission);
            if (retval < 0)
            {
                // 권한을 획득하지 못하면 ERROR
                return (int)APIReturnCode.API_RET_USER1_PERM_ERR;
            }

            retval = 0;

            if (retval == 0)
            {
                retval = DOWNLOAD_Softpanel_CIN(strCINFileName);
            }

            if (retval == 0)
            {
                retval = DOWNLOAD_Softpanel_IMG(strIMGFileName);
            }

            if (retval == 0)
            {
                retval = DOWNLOAD_Softpanel_SCI(strSCIFileName);
            }

            if (retval == 0)
            {
                retval = DOWNLOAD_Softpanel_COM(strAPPFileName);
            }

            if (retval == 0 && EthDriverNum > 0)
            {
                // Example: with EthDriverNum 2, it fetches folder\PLCNet0.o with index 0, then
                // folder\PLCNet1.o with index 1. The loop stops at the first nonzero result, and 0
                // skips the loop.
                for (UInt16 i = 0; i < EthDriverNum; i++)
                {
                    string strAPPFile = strDLLFileName + i.ToString() + ".o";
                    retval = DOWNLOAD_Softpanel_ETH(strAPPFile, i);
                    if (retval != 0) break;
                }
            }

            return retval;
        }

        /// <summary>
        /// CNC Signal(MON Variable) Data Request.
        /// </summary>
        /// <param name="strMonitorDevice">Request 할 Device List들. HMI.CIN에서 MON으로 정의된 변수들의 List.
        /// are separated by single byte zeros.</param>
        public int MLC_Monitor_Start(string strMonitorDevice)
        {
            int retval = 0;
            int nLen = 0;

            // Null or empty lists are rejected before any connection check.
            if (strMonitorDevice == null || strMonitorDevice.Length == 0) return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            nLen = strMonitorDevice.Length;

            // No semaphore has been taken yet, so this early return needs no release.
            if (LocalIP == null || RemoteIP == null) return -1;   // No Connection

            CommonClass pLib = new CommonClass();

            try
            {

                // Blocked.
                CMDSemaphore.WaitOne();



                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string StrCmd = "S_MLCMON_START";
                    Byte[] SendBuff = new Byte[4096];
                    Byte[] SendCMD = new Byte[512];
                    Byte[] SendData = new Byte[2048];
                    Byte[] RecvCMD = new Byte[512];
                    Byte[] RecvData = new Byte[2048];
                    Byte[] RecvBuff = new Byte[4096];

                    UInt16 CMDLen = 0, DataLen = 0;
                    UInt32 PKTLen = 0, TotalLen = 0;
                    int nSendLen = 0;

                    // Get the stream
                    NetworkStream mStream = this.m_TcpClient.GetStream();
                    // mTimeout bounds each Read below; a timeout throws and ends as -1 in the
                    // catch.
                    mStream.ReadTimeout = mTimeout;

                    Array.Clear(SendCMD, 0, SendCMD.Length);
                    SendCMD = Encoding.ASCII.GetBytes(StrCmd);

                    Array.Clear(SendData, 0, SendData.Length);
                    // Payload layout, for example for "R0\0R1\0" (6 characters): the count 6 as
                    // four bytes in machine byte order, then the 6 ASCII bytes. That makes DataLen
                    // 10.
                    Array.Copy(BitConverter.GetBytes(nLen), 0, SendData, DataLen, sizeof(int));
                    DataLen += sizeof(int);

                    // Encoding.ASCII gives one byte per character, so the count matches the byte
                    // length. A list longer than 2044 characters does not fit in SendData, throws,
                    // and gives -1.
                    Array.Copy(Encoding.ASCII.GetBytes(strMonitorDevice), 0, SendData, DataLen, (int)nLen);
                    DataLen += (UInt16)strMonitorDevice.Length;

                    // MakePacket writes the header, command name and data into SendBuff and
                    // returns how many bytes to send.
                    nSendLen = pLib.MakePacket(SendBuff, SendCMD, (UInt16)SendCMD.Length, SendData, 0, 0, DataLen);

                    mStream.Write(SendBuff, 0, nSendLen);

                    // SendBuff is reused as the receive buffer, and up to 4000 bytes are read into
                    // it.
                    if (mStream.Read(SendBuff, 0, 4000) > MinPacketSize)
                    {
                        // Response시간 2sec.
                        pLib.ParsePacket(SendBuff, RecvCMD, ref CMDLen, RecvData, ref PKTLen, ref TotalLen, ref DataLen, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), StrCmd) == 0)
                        {
                            // The result is read straight from the raw buffer, just past the
                            // header and command name. This works because the reply's command
                            // matched StrCmd, so the name has the same length.
                            int idx = CommonClass.HEADER_SIZE + SendCMD.Length;

                            // A matching reply with no data returns -999; the finally block still
                            // releases the semaphore.
                            if (DataLen == 0)
                                return -999;

                            // The controller's own result code becomes the return value.
                            retval = BitConverter.ToInt32(SendBuff, idx);
                            idx += sizeof(Int32);
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), "ERR") == 0)
                        {
                            retval = Convert.ToInt32(Encoding.ASCII.GetString(RecvData, 0, (int)DataLen));
                        }
                        else
                        {
                            retval = -38;
                        }
                    }
                    else // stream.Read
                    {
                        retval = -9;
                    }
                }
                else
                {
                    retval = -1;
                }
            }
            catch
            {
                retval = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return retval;
        }

        /// <summary>
        /// CNC Signal(MON Variable) Data Send to CNC.
        /// </summary>
        /// <param name="Device">실시간 Monitoring할 Device List. 예) string[] Device = {"R0","R1",..."R9"};    
        ///                               HMI.CIN에서 MON으로 정의된 변수들의 List.</param>
        public int PLC_Device_Monitor_Config(string[] Device)
        {

            String Monitor_Device = String.Empty;
            foreach (string DeviceName in Device)
            {
                Monitor_Device = Monitor_Device + DeviceName + '\0';
            }

            return MLC_Monitor_Start(Monitor_Device);
        }

        /// <summary>
        /// CNC Signal(MON Variable) Data Request End.
        /// </summary>
        /// <remarks>
        /// 주의: 주기적 전송 Stop  
        /// 주의: CNC PG에서 Monitoring 중지시에만 사용하세요. 
        /// </remarks>
        public int MLC_Monitor_End()
        {
            int retval = 0;

            if (LocalIP == null || RemoteIP == null) return -1;   // No Connection

            CommonClass pLib = new CommonClass();

            try
            {

                // Blocked.
                CMDSemaphore.WaitOne();



                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string StrCmd = "S_MLCMON_END";
                    Byte[] SendBuff = new Byte[4096];
                    Byte[] SendCMD = new Byte[512];
                    Byte[] SendData = new Byte[2048];
                    Byte[] RecvCMD = new Byte[512];
                    Byte[] RecvData = new Byte[2048];
                    Byte[] RecvBuff = new Byte[4096];

                    UInt16 CMDLen = 0, DataLen = 0;
                    UInt32 PKTLen = 0, TotalLen = 0;
                    int nSendLen = 0;

                    // Get the stream
                    NetworkStream mStream = this.m_TcpClient.GetStream();
                    mStream.ReadTimeout = mTimeout;

                    Array.Clear(SendCMD, 0, SendCMD.Length);
                    SendCMD = Encoding.ASCII.GetBytes(StrCmd);

                    Array.Clear(SendData, 0, SendData.Length);

                    // DataLen is 0, so only the header and command name are sent.
                    nSendLen = pLib.MakePacket(SendBuff, SendCMD, (UInt16)SendCMD.Length, SendData, 0, 0, DataLen);

                    mStream.Write(SendBuff, 0, nSendLen);

                    if (mStream.Read(SendBuff, 0, 4000) > MinPacketSize)
                    {
                        // Response시간 2sec.
                        pLib.ParsePacket(SendBuff, RecvCMD, ref CMDLen, RecvData, ref PKTLen, ref TotalLen, ref DataLen, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), StrCmd) == 0)
                        {
                            // Same offset as in MLC_Monitor_Start: the result int sits right after
                            // the header and the echoed command name.
                            int idx = CommonClass.HEADER_SIZE + SendCMD.Length;

                            if (DataLen == 0)
                                return -999;

                            retval = BitConverter.ToInt32(SendBuff, idx);
                            idx += sizeof(Int32);
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), "ERR") == 0)
                        {
                            retval = Convert.ToInt32(Encoding.ASCII.GetString(RecvData, 0, (int)DataLen));
                        }
                        else
                        {
                            retval = -38;
                        }
                    }
                    else // stream.Read
                    {
                        retval = -9;
                    }
                }
                else
                {
                    retval = -1;
                }
            }
            catch
            {
                retval = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return retval;
        }

        /// <summary>
        /// PLC Device Data Request.
        /// </summary>
        /// <param name="BufferSize">READ_MLC_Monitor_BUFFSIZE() 함수로 Request한 Monitring Data Size.</param>
        /// <param name="MLCBuffer">PLC를 통해 Monitring 할 데이터를 저장할 Buffer.</param>
        public int READ_MLC_Monitor_Buffer(int BufferSize, out byte[] MLCBuffer)
        {
            int retval = 0;
            Boolean TransFinish = false;

            // MLCBuffer is set to null first so that the early returns still assign the out
            // parameter.
            MLCBuffer = null;

            if (LocalIP == null || RemoteIP == null) return -1;   // No Connection

            CommonClass pLib = new CommonClass();

            try
            {
                // Blocked.
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string StrCmd = "S_MLCMON_READ";

                    Byte[] SendBuff = new Byte[4000];
                    Byte[] SendCMD = new Byte[512];
                    Byte[] SendData = new Byte[2048];
                    Byte[] RecvCMD = new Byte[512];
                    Byte[] RecvData = new Byte[2048];

                    UInt16 CMDLen = 0, DataLen = 0;
                    UInt32 PKTLen = 0, TotalLen = 0;
                    int nSendLen = 0;

                    uint FinishNum = 0;

                    // Get the stream
                    NetworkStream mStream = this.m_TcpClient.GetStream();
                    mStream.ReadTimeout = mTimeout;

                    Array.Clear(SendCMD, 0, SendCMD.Length);
                    SendCMD = Encoding.ASCII.GetBytes(StrCmd);

                    Array.Clear(SendData, 0, SendData.Length);
                    // The payload is just the requested size as a 4-byte int.
                    Array.Copy(BitConverter.GetBytes(BufferSize), 0, SendData, DataLen, sizeof(int));
                    DataLen += sizeof(int);

                    nSendLen = pLib.MakePacket(SendBuff, SendCMD, (UInt16)SendCMD.Length, SendData, 0, 0, DataLen);

                    mStream.Write(SendBuff, 0, nSendLen);

                    if (mStream.Read(SendBuff, 0, SendBuff.Length) > MinPacketSize)    // Response시간 2sec.
                    {
                        pLib.ParsePacket(SendBuff, RecvCMD, ref CMDLen, RecvData, ref PKTLen, ref TotalLen, ref DataLen, out mAlarm, out mResetAct, out m_bRunning);
                        // Sized from the first reply's PKTLen, even when that reply is ACK or ERR.
                        MLCBuffer = new byte[PKTLen];

                        if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), StrCmd) == 0 && PKTLen != 0)
                        {
                            Array.Copy(RecvData, 0, MLCBuffer, FinishNum, DataLen);
                            FinishNum += DataLen;

                            // If one chunk carries everything, no ACK is sent. Otherwise an ACK
                            // asks for the next chunk.
                            if (FinishNum == PKTLen)
                            {
                                TransFinish = true;
                                // ACK Not sent
                            }
                            else // Send ACK
                                pLib.CmdACK(mStream);

                            // PKTLen is refreshed by every ParsePacket call, and the loop ends
                            // once FinishNum reaches it.
                            while (!TransFinish && (FinishNum < PKTLen))
                            {
                                if (mStream.Read(SendBuff, 0, SendBuff.Length) > MinPacketSize)
                                {
                                    pLib.ParsePacket(SendBuff, RecvCMD, ref CMDLen, RecvData, ref PKTLen, ref TotalLen, ref DataLen, out mAlarm, out mResetAct, out m_bRunning);
                                    if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), "ACK") == 0 && PKTLen == 0)
                                    {
                                        break;
                                    }

                                    if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), StrCmd) == 0)
                                    {
                                        Array.Copy(RecvData, 0, MLCBuffer, FinishNum, DataLen);
                                        FinishNum += DataLen;

                                        if (FinishNum >= PKTLen)
                                        {
                                            TransFinish = true;
                                            break;
                                        }
                                        else
                                            pLib.CmdACK(mStream);

                                    }
                                    else if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), "ERR") == 0)
                                    {
                                        // The ERR text is parsed as a decimal number; text that
                                        // does not parse throws and gives -1.
                                        retval = Convert.ToInt32(Encoding.ASCII.GetString(RecvData, 0, (int)DataLen));
                                        break;
                                    }
                                    else
                                    {
                                        retval = -38;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A short or failed read after the first chunk gives -1.
                                    retval = -1;
                                    break;
                                }
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), "ACK") == 0)
                            TransFinish = true;
                        else if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), "ERR") == 0)
                        {
                            retval = Convert.ToInt32(Encoding.ASCII.GetString(RecvData, 0, (int)DataLen));
                        }
                        else
                        {
                            retval = -38;

                        }
                    }
                    else // stream.Read
                    {
                        retval = -9;
                    }

                    if (retval == 0)
                    {
                        // A reply that reports success but delivered no bytes returns -23, and the
                        // semaphore is still released by finally.
                        if (FinishNum == 0)
                        {
                            return -23;
                        }
                    }
                }
                else
                {
                    retval = -1;
                }
            }
            catch
            {
                retval = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return retval;
        }

        /// <summary>
        /// MLC Monitor ByteBuffer Size Request.
        /// </summary>
        /// <param name="BufferSize">READ_MLC_Monitor_BUFFSIZE()로 가져온 Monitoring Data Buffer Size.</param>
        public int READ_MLC_Monitor_BUFFSIZE(out int BufferSize)
        {
            int retval = 0;
            BufferSize = 0;

            if (LocalIP == null || RemoteIP == null) return -1;   // No Connection

            CommonClass pLib = new CommonClass();

            try
            {
                // Blocked.
                CMDSemaphore.WaitOne();



                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string StrCmd = "S_MLCMON_SIZE";

                    Byte[] SendBuff = new Byte[4000];
                    Byte[] SendCMD = new Byte[512];
                    Byte[] SendData = new Byte[2048];
                    Byte[] RecvCMD = new Byte[512];
                    Byte[] RecvData = new Byte[2048];
                    Byte[] RecvBuff = new Byte[16 * 1024];

                    UInt16 CMDLen = 0, DataLen = 0;
                    UInt32 PKTLen = 0, TotalLen = 0;
                    int nSendLen = 0;

                    // Get the stream
                    NetworkStream mStream = this.m_TcpClient.GetStream();
                    mStream.ReadTimeout = mTimeout;

                    Array.Clear(SendCMD, 0, SendCMD.Length);
                    SendCMD = Encoding.ASCII.GetBytes(StrCmd);

                    // DataLen is 0, so SendData's contents are not sent.
                    nSendLen = pLib.MakePacket(SendBuff, SendCMD, (UInt16)SendCMD.Length, SendData, 0, 0, DataLen);

                    mStream.Write(SendBuff, 0, nSendLen);

                    if (mStream.Read(SendBuff, 0, SendBuff.Length) > MinPacketSize)    // Response시간 2sec.
                    {
                        pLib.ParsePacket(SendBuff, RecvCMD, ref CMDLen, RecvData, ref PKTLen, ref TotalLen, ref DataLen, out mAlarm, out mResetAct, out m_bRunning);
                        if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), StrCmd) == 0)
                        {
                            int idx = CommonClass.HEADER_SIZE + SendCMD.Length;

                            // A matching reply with no data gives -9, the same code as a failed
                            // read.
                            if (DataLen == 0) return -9;

                            // Example: if the bytes after the command are 00 00 00 00 40 00 00 00,
                            // retval is 0 and BufferSize is 64. READ_PLC_Device_Monitor would then
                            // decode four records from that.
                            retval = BitConverter.ToInt32(SendBuff, idx);
                            idx += sizeof(Int32);

                            BufferSize = BitConverter.ToInt32(SendBuff, idx);            // Monitoring Data Size
                            idx += sizeof(Int32);
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(RecvCMD, 0, CMDLen), "ERR") == 0)
                        {
                            retval = Convert.ToInt32(Encoding.ASCII.GetString(RecvData, 0, (int)DataLen));
                        }
                        else
                        {
                            retval = -38;
                        }
                    }
                    else // stream.Read
                    {
                        retval = -9;
                    }
                }
                else
                {
                    retval = -1;
                }
            }
            catch
            {
                retval = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return retval;
        }

        /// <summary>
        /// PLC Device Data Request.
        /// </summary>
        /// <param name="Device_Name">Device Name 및 변수 이름 목록.</param>
        /// <param name="Device_Value">Device Value (Ex. K10, R10, S10, M10, F10, V10)</param>
        public int READ_PLC_Device_Monitor(out string[] Device_Name, out UInt32[] Device_Value)
        {
            Device_Name = null;
            Device_Value = null;

            byte[] Device_Data_BUFF = null;
            int Device_Data_SIZE = 0;

            int retval = READ_MLC_Monitor_BUFFSIZE(out Device_Data_SIZE);
            // Only negative codes stop the method here, so a positive result code goes on to the
            // buffer read.
            if (retval < 0) return retval;

            // A size of 0 or below means nothing to read and returns -503.
            if (Device_Data_SIZE <= 0) return -503;

            retval = READ_MLC_Monitor_Buffer(Device_Data_SIZE, out Device_Data_BUFF);
            if (retval < 0) return retval;


            int idx = 0;
            UInt16 ValueFalg = 0;

            // Each record is 16 bytes: an 8-byte name, a 2-byte flag at +8, a byte at +10 and a
            // 4-byte value at +12. Bytes beyond a whole number of records are ignored; a size of
            // 40 gives 2 records.
            int Arr_SIZE = Device_Data_SIZE / 16;

            Device_Name = new string[Arr_SIZE];
            Device_Value = new UInt32[Arr_SIZE];

            for (int i = 0; i < Arr_SIZE; i++)
            {
                // Names are padded with '\0' to 8 bytes, and the padding is trimmed off.
                Device_Name[i] = Encoding.ASCII.GetString(Device_Data_BUFF, idx, 8).Trim('\0');
                ValueFalg = BitConverter.ToUInt16(Device_Data_BUFF, idx + 8);

                // Flag 1 takes the single byte at +10 as 0 or 1 (any nonzero byte gives 1). Any
                // other flag takes the 32-bit value at +12, so bytes 0A 00 00 00 there give 10.
                if (ValueFalg == 1)
                {
                    bool bFlag = BitConverter.ToBoolean(Device_Data_BUFF, idx + 10);
                    if (bFlag) Device_Value[i] = 1;
                    else Device_Value[i] = 0;
                }
                else
                {
                    Device_Value[i] = BitConverter.ToUInt32(Device_Data_BUFF, idx + 12);
                }
                idx += 16;
            }

            return retval;
        }


        /// <summary>
        /// PLC Device WRITE Request.
        /// </summary>
        /// <param name="DevNum">전송할 DEV 개수.</param>
        /// <param name="DevType">전송할 DEV TYPE.</param>
        /// <param name="DevAddr">전송할 DEV ADDR.</param>
        /// <param name="DevValue">전송할 DEV 값.</param>
        public int WRITE_PLC_Device_List(UInt16 DevNum, UInt16[] DevType, UInt16[] DevAddr, UInt32[] DevValue)
        {
            if (!IsConnect()) return -1;

            // DevNum is unsigned, so this test only catches 0.
            if (DevNum <= 0) return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            // All three arrays must have exactly DevNum entries.
            if (DevNum != DevType.Length || DevNum != DevAddr.Length || DevNum != DevValue.Length) return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            for (int i = 0; i < DevNum; i++)
            {
                // Address limits: type 2 up to 3071, type 3 up to 511, type 8 up to 1535. A single
                // bad entry rejects the whole list before anything is written.
                if ((DevType[i] == 2 && DevAddr[i] > 3071) ||
                    (DevType[i] == 3 && DevAddr[i] > 511) ||
                    (DevType[i] == 8 && DevAddr[i] > 1535))
                {
                    return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
                }

                // Only types 2, 3 and 8 are accepted.
                if (DevType[i] != 2 && DevType[i] != 3 && DevType[i] != 8)
                    return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }

            bool Flag = false;
            // Counts successful writes, while Flag records whether at least one write failed.
            UInt16 retval = 0;
            for (int i = 0; i < DevNum; i++)
            {
                Byte[] tmp = new Byte[2];

                // Types 2 and 3 send one byte, 0 or 1, so a DevValue of 5 becomes {1,0}.
                if (DevType[i] == 2 || DevType[i] == 3)
                {
                    if (DevValue[i] == 0)
                    {
                        tmp[0] = 0;
                    }
                    else
                    {
                        tmp[0] = 1;
                    }
                }
                else
                {
                    // Type 8 keeps only the low two bytes of the value. For example, 70000
                    // (0x11170) becomes {0x70,0x11}, which is 4464, and the upper bits are
                    // dropped.
                    Array.Copy(BitConverter.GetBytes(DevValue[i]), 0, tmp, 0, tmp.Length);
                }

                // Each device is written with a count of 1 and a 2-byte buffer. A failed write
                // does not stop the later ones.
                if (WRITE_PLC_ADDR_NoPerm(DevType[i], DevAddr[i], 1, tmp) < 0)
                    Flag = true;
                else
                    retval++;
            }

            // Example: with 3 devices, 3 successes give DONE, 2 successes give PARTIAL, and 0
            // successes give FAIL.
            if (retval > 0 && Flag == false)
            {
                return (int)CommonClass.RETURN_CODE.RETURN_WRITE_PLCDEV_LIST_DONE;
            }
            else if ((retval > 0) && Flag == true)
            {
                return (int)CommonClass.RETURN_CODE.RETURN_WRITE_PLCDEV_LIST_PARTIAL;
            }
            else
            {
                return (int)CommonClass.RETURN_CODE.RETURN_WRITE_PLCDEV_LIST_FAIL;
            }
        }

        /// <summary>
        /// MLC Monitor GMC CRC Request
        /// </summary>
        /// <param name="gmcCRC">MLC.GMC CRC 값.</param>
        public int READ_MLC_Monitor_GMCCRC(out UInt16 gmcCRC)
        {
            int retval = 0;

            string StrCmd = "S_MLCMON_GMCCRC";

            UInt16 SendSize = 0;
            UInt16 RecvSize = 0;
            Byte[] SendBuff = new Byte[4096];
            Byte[] RecvBuff = new Byte[4096];
            int idx = 0;

            gmcCRC = 0;

            retval = CheckIPSetting();
            // A nonzero result from CheckIPSetting is returned before anything is sent.
            if (retval != 0) return retval;

            try
            {
                Array.Clear(SendBuff, 0, SendBuff.Length);

                SendSize = 0;
                retval = NormalCommand(ref this.CMDSemaphore, StrCmd, SendBuff, SendSize,
                                       out RecvBuff, out RecvSize);
                if (retval == 0)
                {          
                    // On success, retval is replaced by the controller's result code at offset 0,
                    // and the CRC is read from offset 4.
                    retval = BitConverter.ToInt32(RecvBuff, idx);
                    idx += sizeof(Int32);

                    gmcCRC = BitConverter.ToUInt16(RecvBuff, idx);
                    idx += sizeof(UInt16);
                }
            }
            catch
            {
                retval = -1;
            }

            return retval;
        }

        /// <summary>
        /// CNC Parameter Upload
        /// </summary>
        /// <param name="strFileName">Target CNC File Name</param>
        /// <param name="ParamType">Parameter Type</param> 
        /// <param name="bForceImport">Parameter 강제 Upload 여부이며 true 로 설정시 강제 Upload.</param> 
        public int UPLOAD_cnc_full_param(string strFileName, UInt16 ParamType, bool bForceImport)
        {
            int retval;

            if (ParamType == 0xfffe || ParamType == 0xffff)
            {
                int loop = 0;

                // Up to five attempts: for example, two failures and then a success stop after the
                // third try, while five failures end the loop.
                while (loop < 5)
                {
                    UInt16 apiver;
                    //원격제어 api버전의 고급장애진단 지원여부
                    int ret = READ_API_Version(out apiver);
                    if (ret < 0)
                        ++loop;
                    else
                        break;

                }
                // The test reads the mApiVersion field, not the local apiver, whether or not any
                // attempt succeeded.
                if (this.mApiVersion < 48)
                {
                    ParamType = 255;
                }
            }
            retval = UL_PARAM(strFileName, ParamType, bForceImport);

            return retval;
        }

        /// <summary>
        /// Parameter Download (without servo)
        /// </summary>
        /// <param name="strFileName">Target CNC File Name</param>
        public int DOWNLOAD_cnc_full_param(string strFileName)
        {
            UInt16 ParamType = 0;
            int retval = 0;
            int loop = 0;
            while (loop < 5)
            {
                UInt16 apiver;
                //원격제어 api버전의 고급장애진단 지원여부
                int ret = READ_API_Version(out apiver);
                if (ret < 0)
                    ++loop;
                else
                    break;
            }

            if (this.mApiVersion >= 48)
            {
                ParamType = (ushort)CommonClass.PARAMTYPE.ALL_NO_SERVO;
            }
            else
            {
                ParamType = (ushort)CommonClass.PARAMTYPE.BASIC_NO_SERVO;
            }

            // Passes 0 as the third argument to DL_PARAM.
            retval = DL_PARAM(strFileName, ParamType, 0);
            return retval;
        }

        /// <summary>
        /// Parameter Download (with servo)
        /// </summary>
        /// <param name="strFileName">Target CNC File Name</param>
        public int DOWNLOAD_cnc_full_param_with_servo(string strFileName)
        {
            UInt16 ParamType = 0;
            int retval = 0;
            int loop = 0;
            while (loop < 5)
            {
                UInt16 apiver;
                //원격제어 api버전의 고급장애진단 지원여부
                int ret = READ_API_Version(out apiver);
                if (ret < 0)
                    ++loop;
                else
                    break;
            }

            if (this.mApiVersion >= 48)
            {
                ParamType = (ushort)CommonClass.PARAMTYPE.ALL_ALL;
            }
            else
            {
                ParamType = (ushort)CommonClass.PARAMTYPE.BASIC_ALL;
            }

            retval = DL_PARAM(strFileName, ParamType, 0);
            return retval;
        }

        /// <summary>
        /// Parameter, MLC.GMC, MLC.LAD, MLC.LCM, O_MACRO, G_MACRO, M_MACRO 파일 추출 
        /// </summary>
        /// <param name="strDirPath">Directory Path</param>
        public int Export_NCData(int iType, int iSubType, string strDirPath)
        {
            int retval = 0;
            int exportRet = 0;
            UInt16 Permission = 0;


            if (strDirPath == null || strDirPath.Length == 0) return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            // Adds a trailing backslash so file names can be joined directly.
            if (strDirPath.Substring(strDirPath.Length - 1) != "\\") strDirPath += "\\";

            try
            {
                // Deletes the existing folder and everything in it, recursively, before exporting.
                // If the delete fails, the method returns the unknown-error code.
                if (Directory.Exists(strDirPath))
                    Directory.Delete(strDirPath, true);
            }
            catch
            {
                return (int)APIReturnCode.API_RET_UNKNOWN_ERR;
            }
            // CreateDirectory is outside the try, so an exception here reaches the caller.
            Directory.CreateDirectory(strDirPath);

            // This check runs after the folder has been reset, so with no connection the caller
            // gets -1 and an empty folder.
            if (LocalIP == null || RemoteIP == null) return -1;   // No Connection

            // A permission failure does not stop the export; it only limits it to parameters.
            retval = Check_current_permission(16);
            if (retval < 0)
            {
                Permission = 0;
            }
            else
            {
                Permission = 16;
            }

            // Example: iType 9 (1|8) exports parameters and MLC files, and 33 (1|32) exports
            // parameters and macros.
            if ((iType & 1) == 1)
            {
                retval = DOWNLOAD_cnc_full_param(strDirPath + "PAR.ncp");
                // exportRet keeps the parameter error, and an MLC error is recorded only if
                // nothing was recorded before it.
                if (retval != 0) exportRet = retval;
            }

            if (Permission == 16)
            {
                if ((iType & 8) == 8)
                {
                    int mlcRet = DOWNLOAD_MLC(strDirPath + "MLC.gmc", strDirPath + "MLC.lad", strDirPath + "MLC.lcm");
                    if (mlcRet != 0 && exportRet == 0) exportRet = mlcRet;
                }

                if ((iType & 32) == 32)
                {
                    string strNCFile, strCNCFile;
                    string[,] strMacroList;
                    UInt32 OfsSize = 0;

                    // O_Macro
                    strNCFile = "B:\\O_MACRO\\";
                    strCNCFile = strDirPath + "O_MACRO";
                    System.IO.Directory.CreateDirectory(strCNCFile);

                    // Each row of strMacroList has the name in column 0 and the kind in column 2.
                    // Only rows marked "File" are fetched.
                    retval = READ_dir_list(strNCFile, out strMacroList);
                    for (int i = 0; i < strMacroList.GetLength(0); i++)
                    {
                        // IsInsideFolder skips names that would land outside the local subfolder,
                        // such as "..\O1000".
                        if (string.Compare(strMacroList[i, 2], "File") == 0 && IsInsideFolder(strCNCFile, strMacroList[i, 0]))
                        {
                            // The result of each DOWNLOAD_file is not checked, so one failed file
                            // does not stop the rest.
                            DOWNLOAD_file(strNCFile + strMacroList[i, 0], strCNCFile + "\\" + strMacroList[i, 0], ref OfsSize);
                        }

                    }

                    // G_Macro
                    strNCFile = "B:\\G_MACRO\\";
                    strCNCFile = strDirPath + "G_MACRO";
                    System.IO.Directory.CreateDirectory(strCNCFile);

                    retval = READ_dir_list(strNCFile, out strMacroList);
                    for (int i = 0; i < strMacroList.GetLength(0); i++)
                    {
                        if (string.Compare(strMacroList[i, 2], "File") == 0 && IsInsideFolder(strCNCFile, strMacroList[i, 0]))
                        {
                            DOWNLOAD_file(strNCFile + strMacroList[i, 0], strCNCFile + "\\" + strMacroList[i, 0], ref OfsSize);
                        }

                    }

                    // M_Macro
                    strNCFile = "B:\\M_MACRO\\";
                    strCNCFile = strDirPath + "M_MACRO";
                    System.IO.Directory.CreateDirectory(strCNCFile);

                    retval = READ_dir_list(strNCFile, out strMacroList);
                    for (int i = 0; i < strMacroList.GetLength(0); i++)
                    {
                        if (string.Compare(strMacroList[i, 2], "File") == 0 && IsInsideFolder(strCNCFile, strMacroList[i, 0]))
                        {
                            DOWNLOAD_file(strNCFile + strMacroList[i, 0], strCNCFile + "\\" + strMacroList[i, 0], ref OfsSize);
                        }

                    }
                }
            }
            // Returns the first recorded step error. Otherwise it returns the last value held in
            // retval, which may come from the permission check, the parameter download or the last
            // directory listing.
            return exportRet != 0 ? exportRet : retval;
        }

        /// <summary>
        /// Resolves the folder and the combined path to full paths, and returns true only if the
        /// result lies strictly inside the folder. For example, in C:\Exp\O_MACRO the name "O1000"
        /// gives true, while "..\O1000" and "." give false. A rooted name, or a null, empty or
        /// invalid name, gives false.
        /// </summary>
        private static bool IsInsideFolder(string strFolder, string strName)
        {
            try
            {
                if (string.IsNullOrEmpty(strName)) return false;
                // The trailing backslash stops a sibling folder such as C:\Exp\O_MACRO2 from
                // matching the prefix C:\Exp\O_MACRO.
                string strBase = Path.GetFullPath(strFolder).TrimEnd('\\') + "\\";
                string strFull = Path.GetFullPath(Path.Combine(strBase, strName));
                // The length test rejects a name that resolves to the folder itself.
                return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase) && strFull.Length > strBase.Length;
            }
            catch
            {
                return false;
            }
        }
    }
}
