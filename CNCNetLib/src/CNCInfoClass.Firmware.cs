/*
 * Sends commands to a controller over one shared TCP connection and decodes its replies. Each
 * command is framed by CommonClass.MakePacket and read back with ParsePacket, which also refreshes
 * the shared mAlarm, mResetAct and m_bRunning fields. The commands download a multi-language file,
 * read a firmware parameter table, upload a firmware file in numbered chunks, and read or write
 * the expiration machine ID, lock code and release code. Every command holds CMDSemaphore while it
 * runs. A reply that echoes the command name carries the result, "ERR" carries a numeric code as
 * text, and a short read, an unexpected name or any exception becomes an APIReturnCode value.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Runtime.Remoting;


namespace CNCNetLib{
	public partial class CNCInfoClass :IDisposable,ICNCInfo
	{
        /// <summary>
        /// Downloads the controller's multi-language data into strFileName. It sends
        /// DL_MULTILANGUAGE, writes each returned chunk to the file in order and answers each chunk
        /// with CmdACK until the byte count reaches the total in lPara1. It returns 0 on success,
        /// the controller's ERR code, or an APIReturnCode value.
        /// </summary>
        public Int32 DL_MultiLanguage(string strFileName)
        {
            Int32 retCode = 0;
            // Set once the bytes written reach the announced total, which ends the receive loop.
            Boolean locDownLoadIng = false;
            FileStream fileStream = null;

            #region check
            // This returns before CMDSemaphore is taken or the file is touched, so the target file
            // is left as it was.
            if (LocalIP == null || RemoteIP == null)
                return (Int32)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            #endregion

            CommonClass LocalCommonObject = new CommonClass();
            try
            {
                // CMDSemaphore lets only one command at a time use the shared connection. The
                // finally block releases it on every path out of the try, including exceptions.
                CMDSemaphore.WaitOne();
                // Deleting first makes OpenOrCreate start from an empty file, so no old bytes
                // remain past the new end. This runs before the connection check, so a call made
                // while not connected still leaves an empty file. An I/O error here is reported
                // through the catch as API_RET_NETWORK_CONNECT_ERR.
                File.Delete(strFileName);
                fileStream = new FileStream(strFileName, FileMode.OpenOrCreate);

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    #region DL_MultiLanguage Step
                    #region Command Parameter

                    string strCmd = "DL_MULTILANGUAGE";
                    // RBuf holds the outgoing packet and then each incoming reply. Every Read
                    // overwrites it from offset 0.
                    byte[] RBuf = new byte[4000];
                    byte[] cmdName = new byte[512];
                    byte[] cmdPara = new byte[2048];
                    byte[] retCmdName = new byte[512];
                    byte[] retData = new byte[2048];

                    ushort Para1Size = 0, Para3Size = 0;
                    long RecLen = 0;
                    // Counts the bytes written to the file so far. It is compared with lPara1 as
                    // left by the latest parsed reply.
                    ulong TotalDLLen = 0;
                    int SendLen = 0;

                    uint lPara1 = 0, lPara2 = 0;
                    #endregion

                    #region Send Command

                    StreamWriter SampleFileWriter = new StreamWriter(fileStream);
                    // BaseStream is fileStream itself, so writes through stStream go straight to
                    // the file and bypass the StreamWriter's text buffering.
                    Stream stStream = SampleFileWriter.BaseStream;

                    NetworkStream LocalNetStream = m_TcpClient.GetStream();
                    // mTimeout limits each Read on the network stream. A Read that times out
                    // throws, and the catch maps that to API_RET_NETWORK_CONNECT_ERR.
                    LocalNetStream.ReadTimeout = this.mTimeout;

                    LocalNetStream.Flush();

                    Array.Clear(cmdName, 0, cmdName.Length);
                    // GetBytes replaces the 512-byte array, so cmdName.Length becomes the
                    // command's own byte count (16 here) rather than 512.
                    cmdName = Encoding.ASCII.GetBytes(strCmd);

                    // The request carries no parameters: the parameter length and both numeric
                    // fields are 0.
                    SendLen = LocalCommonObject.MakePacket(RBuf, cmdName, (ushort)cmdName.Length, cmdPara, 0, 0, 0);
                    LocalNetStream.Write(RBuf, 0, SendLen);
                    // One Read is taken as one whole reply packet. Only its length above
                    // HEADER_SIZE is checked before parsing.
                    RecLen = LocalNetStream.Read(RBuf, 0, (int)RBuf.Length);
                    if (RecLen > (CNCNetLib.CommonClass.HEADER_SIZE))
                    {
                        //receive a valid command packet
                        LocalCommonObject.ParsePacket(RBuf, retCmdName, ref Para1Size, retData, ref lPara1, ref lPara2, ref Para3Size, out mAlarm, out mResetAct, out m_bRunning);

                        // Para1Size is the length of the reply's command name as reported by
                        // ParsePacket, so only those bytes are compared.
                        if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0)
                        {
                            // A data reply echoes the command name, and its lPara1 holds the total
                            // file length. The first chunk is written before any ACK goes out.
                            if ((String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0) && (lPara1 != 0))	//Receive File Data
                            {
                                stStream.Write(retData, 0, (int)Para3Size);
                                TotalDLLen += Para3Size;

                                // When the first chunk already completes the download, the loop
                                // below does not run, but this chunk is still acknowledged.
                                if (TotalDLLen == lPara1)//complete
                                {
                                    locDownLoadIng = true;
                                }
                                //Send ACK
                                LocalCommonObject.CmdACK(LocalNetStream);
                                // Example: with lPara1 = 5000 and chunks of 2000, 2000 and 1000
                                // bytes, ACKs follow the first two chunks. The third chunk brings
                                // TotalDLLen to 5000 and ends the loop without an ACK.
                                while (!locDownLoadIng && TotalDLLen < lPara1)
                                {
                                    RecLen = LocalNetStream.Read(RBuf, 0, (int)RBuf.Length);
                                    if (RecLen > (CNCNetLib.CommonClass.HEADER_SIZE))
                                    {
                                        //receive a valid command packet
                                        LocalCommonObject.ParsePacket(RBuf, retCmdName, ref Para1Size, retData, ref lPara1, ref lPara2, ref Para3Size, out mAlarm, out mResetAct, out m_bRunning);
                                        // An ACK whose lPara1 is 0 ends the transfer with retCode
                                        // still 0, keeping whatever has been written so far.
                                        if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ACK") == 0 && lPara1 == 0)
                                        {
                                            break;
                                        }
                                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0)
                                        {
                                            TotalDLLen += Para3Size;
                                            stStream.Write(retData, 0, (int)Para3Size);
                                            // The >= test also ends the loop on a final chunk that
                                            // overshoots the total. The last chunk is not
                                            // acknowledged.
                                            if (TotalDLLen >= lPara1)//complete
                                            {
                                                locDownLoadIng = true;
                                                break;
                                            }
                                            //SendACK
                                            LocalCommonObject.CmdACK(LocalNetStream);
                                        }
                                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                                        {
                                            // An ERR reply carries its code as ASCII decimal text
                                            // in retData. Text that does not parse throws, and the
                                            // catch turns that into API_RET_NETWORK_CONNECT_ERR.
                                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retData, 0, (int)Para3Size));
                                            break;
                                        }
                                        else
                                        {
                                            retCode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // A Read of HEADER_SIZE bytes or fewer in the middle of
                                        // the transfer stops it. The bytes already written stay in
                                        // the file.
                                        retCode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                        break;
                                    }
                                }
                            }
                            else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ACK") == 0)
                            {
                                locDownLoadIng = true;
                            }
                            else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                            {
                                retCode = Convert.ToInt32(Encoding.ASCII.GetString(retData, 0, (int)Para3Size));
                            }
                            else
                            {
                                // Reached when the first reply echoes the command but lPara1 is 0,
                                // so no file length was announced.
                                retCode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                        {
                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retData, 0, (int)Para3Size));
                        }
                        else
                        {
                            retCode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        //receive packet error
                        retCode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                    #endregion
                    #endregion DL_MultiLanguage Step
                }
                else
                {
                    retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Any exception in the try is reported as this one code, whether it comes from the
                // file, the socket or parsing an ERR code.
                retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                // The file is closed on every path, so partial data written before a failure stays
                // in it.
                if (fileStream != null)
                    fileStream.Close();
                CMDSemaphore.Release();
            }
            return retCode;
        }
        /// <summary>
        /// Sends R_FW_VERSION with a version word of 1 and decodes the reply into a table of named
        /// firmware parameters, one entry per index of the out arrays. The payload is read straight
        /// from SBuf at HEADER_SIZE plus the command-name length, not from retData.
        /// </summary>
        public Int32 READ_FW_version_Hidden(
        out UInt16 ParaCount, out UInt16[] ParaID, out string[] ParaName, out UInt16[] DataType, out UInt16[] DataSize, out Byte[,] Data
        )
        {
            Int32 retCode = 0;

            // Sent as the only request parameter: two bytes in BitConverter's machine byte order.
            UInt16 Version = 1;
            // Every output is set before any return, so each path leaves it defined. On a device
            // error or a transport error the arrays stay null.
            ParaCount = 0;
            ParaID = null;
            DataType = null;
            DataSize = null;
            Data = null;
            ParaName = null;
            #region check
            if (LocalIP == null || RemoteIP == null)
                return (Int32)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            #endregion

            CommonClass LocalCommonObject = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    #region READ_FW_VERSION
                    #region Command Parameter
                    string strCmd = "R_FW_VERSION";
                    byte[] SBuf = new byte[4096];
                    byte[] cmdName = new byte[512];
                    byte[] cmdPara = new byte[2048];
                    byte[] retCmdName = new byte[512];
                    byte[] retData = new byte[2048];
                    long RecLen;
                    ushort Para1Size = 0, Para3Size = 0;
                    uint lPara1 = 0, lPara2 = 0;
                    int SendLen = 0;
                    #endregion

                    #region Send Command
                    //Command
                    NetworkStream LocalNetStream = m_TcpClient.GetStream();
                    LocalNetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(cmdName, 0, cmdName.Length);
                    cmdName = Encoding.ASCII.GetBytes(strCmd);

                    //Parameter1- Version
                    Array.Clear(cmdPara, 0, cmdPara.Length);
                    // Para3Size counts the parameter bytes (2 after this line). ParsePacket later
                    // overwrites it with the reply's parameter size.
                    Array.Copy(BitConverter.GetBytes(Version), 0, cmdPara, Para3Size, 2); Para3Size += 2;
                    SendLen = LocalCommonObject.MakePacket(SBuf, cmdName, (ushort)cmdName.Length, cmdPara, 0, 0, Para3Size);

                    LocalNetStream.Write(SBuf, 0, SendLen);

                    // Reads at most 4000 bytes into the 4096-byte buffer. RecLen bounds every
                    // later offset check.
                    RecLen = LocalNetStream.Read(SBuf, 0, 4000);
                    if (RecLen > (CNCNetLib.CommonClass.HEADER_SIZE))
                    {
                        //Receive Command Last packet ACK
                        LocalCommonObject.ParsePacket(SBuf, retCmdName, ref Para1Size, retData, ref lPara1, ref lPara2, ref Para3Size, out mAlarm, out mResetAct, out m_bRunning);

                        if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0)
                        {
                            // Payload layout: a 4-byte result code, a 2-byte entry count, then the
                            // entries. With the 12-byte R_FW_VERSION name, the code sits at
                            // HEADER_SIZE + 12 and the count at HEADER_SIZE + 16.
                            int addr = CommonClass.HEADER_SIZE + cmdName.Length;
                            // An echo with no parameter bytes holds no result to decode. The
                            // return passes through the finally block, so the semaphore is still
                            // released.
                            if (Para3Size == 0)
                            {
                                return (Int32)(APIReturnCode.API_RET_UNKNOWN_ERR);
                            }
                            // A nonzero result from the controller is returned as it is, and the
                            // out arrays stay null.
                            retCode = BitConverter.ToInt32(SBuf, addr);
                            addr += 4;
                            if (retCode == 0)
                            {
                                ParaCount = BitConverter.ToUInt16(SBuf, addr);
                                addr += 2;
                                ParaID = new UInt16[ParaCount];
                                ParaName = new string[ParaCount];
                                DataType = new UInt16[ParaCount];
                                DataSize = new UInt16[ParaCount];
                                // Each entry's data gets a fixed row of 64 bytes. Bytes past
                                // DataSize[i] stay 0.
                                Data = new Byte[ParaCount, 64];
                                for (UInt16 i = 0; i < ParaCount; i++)
                                {
                                    // Each entry needs at least 2 + 64 + 1 + 1 = 68 bytes before
                                    // its data. Returning here leaves ParaCount and the arrays
                                    // already set, and entries from i onward keep their default
                                    // values.
                                    if (addr + 2 + 64 + 2 > RecLen)
                                    {
                                        return (Int32)(APIReturnCode.API_RET_UNKNOWN_ERR);
                                    }
                                    ParaID[i] = BitConverter.ToUInt16(SBuf, addr);
                                    addr += 2;
                                    // The name field is 64 bytes and is cut at the first NUL. A
                                    // name with no NUL keeps all 64 characters.
                                    ParaName[i] = Encoding.ASCII.GetString(SBuf, addr, 64).Split('\0')[0];
                                    addr += 64;
                                    // Type and size are single bytes widened to UInt16. DataSize
                                    // can therefore read 0 to 255 here, and the check below limits
                                    // it to 64.
                                    DataType[i] = SBuf[addr];
                                    addr++;
                                    DataSize[i] = SBuf[addr];
                                    addr++;
                                    // Example: an entry with DataSize 4 spans 2 + 64 + 1 + 1 + 4 =
                                    // 72 bytes, so the next entry begins 72 bytes later.
                                    if (DataSize[i] > 64 || addr + DataSize[i] > RecLen)
                                    {
                                        return (Int32)(APIReturnCode.API_RET_UNKNOWN_ERR);
                                    }
                                    // BlockCopy treats the 2-D array as flat bytes, so i * 64 is
                                    // the start of row i.
                                    Buffer.BlockCopy(SBuf, addr, Data, i * 64, DataSize[i]);
                                    addr += DataSize[i];
                                }
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                        {
                            // An ERR reply's code is parsed from its ASCII text in retData. Text
                            // that does not parse ends in the catch's code.
                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retData, 0, (int)Para3Size));
                        }
                        else
                        {
                            retCode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        //未收到封包或收到殘缺封包
                        retCode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                    #endregion
                    #endregion READ_FW_VERSION
                }
                else
                {
                    retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                // Also runs for the early returns inside the try.
                CMDSemaphore.Release();
            }
            return retCode;
        }
        /// <summary>
        /// Uploads strFileName to the controller in chunks of up to 3000 bytes and reports progress
        /// in Percent. First a header packet with the file name and total length goes out and must
        /// be answered by ACK. Then numbered data packets follow, each answered by ACK except the
        /// last. Finally the method waits for the controller's result code.
        /// </summary>
        public Int32 Update_CNC_Firmware(string strFileName, ref ushort Percent)
        {
            Percent = 0;
            Int32 retCode = 0;
            Boolean locUpDateing = false;
            FileStream fileStream = null;
            // Bounds both the size of each data chunk and the size of the retData buffer.
            Int32 locPacketSize = 3000;
            // Keeps the file name without its folder, up to the first dot. For example,
            // C:\fw\ABC.v2.bin (fw/ABC.v2.bin under Mono) becomes ABC.
            string locFileName = Path.GetFileName(strFileName).Split('.')[0];

            #region check
            if (LocalIP == null || RemoteIP == null)
                return (Int32)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            // CheckPermOnWorking runs before the semaphore is taken. Any nonzero result is
            // returned unchanged, and nothing is sent.
            retCode = CheckPermOnWorking();
            if (retCode != 0)
                return retCode;
            #endregion

            CommonClass LocalCommonObject = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                // FileMode.Open throws on a missing file, and the catch reports that as
                // API_RET_NETWORK_CONNECT_ERR.
                fileStream = new FileStream(strFileName, FileMode.Open);

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    #region UPDATE_CNC_FW Step
                    #region Command Parameter

                    string strCmd = "S_CNCFW_UPDATE";
                    byte[] SBuf = new byte[4000];
                    byte[] cmdName = new byte[512];
                    byte[] cmdPara = new byte[2048];
                    byte[] retCmdName = new byte[512];
                    byte[] retChkResult = new byte[2048];
                    byte[] retData = new byte[locPacketSize];
                    ushort Para1Size = 0, Para3Size = 0;
                    int RecLen;
                    uint TotalLen, TotalUpLen = 0;
                    uint lPara1, lPara2 = 0;
                    Int16 nX;
                    int SendLen = 0;

                    //Build command string
                    int locLen = (locFileName.Length >= 32 ? 32 : locFileName.Length);
                    int index = 0;

                    StreamWriter SampleFileWriter = new StreamWriter(fileStream);
                    // BaseStream is fileStream itself, so chunks are read straight from the file.
                    Stream stStream = SampleFileWriter.BaseStream;

                    //Command
                    NetworkStream LocalNetStream = m_TcpClient.GetStream();
                    // This upload waits up to 60 seconds on every Read, including the final
                    // result, whatever mTimeout is set to.
                    LocalNetStream.ReadTimeout = 60000;

                    Array.Clear(cmdName, 0, cmdName.Length);
                    cmdName = Encoding.ASCII.GetBytes(strCmd);

                    //Parameter1- Command execution mode
                    Array.Clear(cmdPara, 0, cmdPara.Length);

                    //Parameter2-file name
                    Array.Copy(Encoding.ASCII.GetBytes(locFileName), 0, cmdPara, index, locLen);
                    // The name fills the first locLen bytes of cmdPara, at most 32; a 40-character
                    // name sends only its first 32 bytes. index ends as the parameter length.
                    index += locLen;

                    // TotalLen is sent in the header packet and again in every data packet.
                    TotalLen = (uint)fileStream.Length;
                    lPara1 = TotalLen;
                    // The header packet carries only the name as its parameter plus TotalLen; no
                    // file data is sent yet.
                    SendLen = LocalCommonObject.MakePacket(SBuf, cmdName, (ushort)cmdName.Length, cmdPara, TotalLen, 0, (ushort)index);
                    LocalNetStream.Write(SBuf, 0, SendLen);

                    RecLen = LocalNetStream.Read(SBuf, 0, 4000);
                    if (RecLen > (CNCNetLib.CommonClass.HEADER_SIZE))
                    {
                        //receive a valid command packet
                        LocalCommonObject.ParsePacket(SBuf, retCmdName, ref Para1Size, retChkResult, ref lPara1, ref lPara2, ref Para3Size, out mAlarm, out mResetAct, out m_bRunning);

                        // Only an ACK starts the data transfer. An ERR reply, or an echo of the
                        // command, returns the controller's code at once.
                        if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ACK") == 0)
                        {
                            #region Send Data

                            // Packet numbers start at 0 and rise by one for each data packet.
                            Int32 lPacketNo = 0;
                            if (TotalLen == 0)
                                SendLen = LocalCommonObject.MakePacket(SBuf, cmdName, (ushort)cmdName.Length, retData, 0, (uint)lPacketNo, 0);

                            while (!locUpDateing)
                            {
                                // nX is the smaller of the bytes left and 3000. Example: a
                                // 7000-byte file goes as packets 0, 1 and 2 carrying 3000, 3000
                                // and 1000 bytes.
                                nX = (Int16)((TotalLen - TotalUpLen) < locPacketSize ? (Int32)(TotalLen - TotalUpLen) : locPacketSize);

                                stStream.Read(retData, 0, nX);
                                SendLen = LocalCommonObject.MakePacket(SBuf, cmdName, (ushort)cmdName.Length, retData, TotalLen, (uint)lPacketNo++, (ushort)nX);

                                LocalNetStream.Write(SBuf, 0, SendLen);
                                TotalUpLen += (uint)nX;
                                // Integer percent of the bytes sent. For the 7000-byte example it
                                // reads 42, then 85, then 100.
                                Percent = Convert.ToUInt16((TotalUpLen * 100) / TotalLen);

                                // After the last chunk no ACK is read here. The loop exits, and
                                // the result wait below reads the next reply.
                                if (TotalUpLen == TotalLen) //finish
                                {
                                    Percent = 100;
                                    locUpDateing = true;
                                    break;
                                }

                                RecLen = LocalNetStream.Read(SBuf, 0, 4000);
                                if (RecLen > (CNCNetLib.CommonClass.HEADER_SIZE))
                                {
                                    //receive a valid command packet
                                    LocalCommonObject.ParsePacket(SBuf, retCmdName, ref Para1Size, retChkResult, ref lPara1, ref lPara2, ref Para3Size, out mAlarm, out mResetAct, out m_bRunning);

                                    // Between chunks the controller must answer ACK before the
                                    // next chunk goes out. An echo of the command carries a result
                                    // code and stops the upload early.
                                    if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ACK") == 0)
                                    {
                                        continue;
                                    }
                                    else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0)
                                    {
                                        retCode = Convert.ToInt32(Encoding.ASCII.GetString(retChkResult, 0, (int)Para3Size));
                                        break;
                                    }
                                    else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                                    {
                                        retCode = Convert.ToInt32(Encoding.ASCII.GetString(retChkResult, 0, (int)Para3Size));
                                        break;
                                    }
                                    else
                                    {
                                        retCode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    retCode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }
                            }

                            if (locUpDateing) //wait result
                            {
                                // Each Read here waits up to 60 seconds. ACKs keep the loop going,
                                // so the wait has no overall limit as long as ACKs keep arriving.
                                while (true)
                                {
                                    RecLen = LocalNetStream.Read(SBuf, 0, 4000);
                                    if (RecLen > (CNCNetLib.CommonClass.HEADER_SIZE))
                                    {
                                        //receive a valid command packet
                                        LocalCommonObject.ParsePacket(SBuf, retCmdName, ref Para1Size, retChkResult, ref lPara1, ref lPara2, ref Para3Size, out mAlarm, out mResetAct, out m_bRunning);

                                        if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0)
                                        {
                                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retChkResult, 0, (int)Para3Size));
                                            break;
                                        }
                                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ACK") == 0)
                                        {
                                            continue;
                                        }
                                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                                        {
                                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retChkResult, 0, (int)Para3Size));
                                            break;
                                        }
                                        else
                                        {
                                            // Any other reply name ends the wait with retCode
                                            // unchanged, which is 0 on this path.
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        retCode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                        break;
                                    }
                                }
                            }
                            #endregion Send Data
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                        {
                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retChkResult, 0, (int)Para3Size));
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0)
                        {
                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retChkResult, 0, (int)Para3Size));
                        }
                        else
                        {
                            retCode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        //receive packet error
                        retCode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                    #endregion
                    #endregion UPDATE_CNC_FW Step
                }
                else
                {
                    retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                // Closes the file on every path before the semaphore is released.
                if (fileStream != null)
                    fileStream.Close();
                CMDSemaphore.Release();
            }
            return retCode;
        }
        /// <summary>
        /// Runs the same header, chunk and result exchange as the overload with Percent, but
        /// reports no progress and uses mTimeout for every read.
        /// </summary>
        public Int32 Update_CNC_Firmware(string strFileName)
        {
            Int32 retCode = 0;
            Boolean locUpDateing = false;
            FileStream fileStream = null;
            Int32 locPacketSize = 3000;
            // Keeps the file name without its folder, up to the first dot. For example,
            // C:\fw\ABC.v2.bin (fw/ABC.v2.bin under Mono) becomes ABC.
            string locFileName = Path.GetFileName(strFileName).Split('.')[0];

            #region check
            if (LocalIP == null || RemoteIP == null)
                return (Int32)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            retCode = CheckPermOnWorking();
            if (retCode != 0)
                return retCode;
            #endregion

            CommonClass LocalCommonObject = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                fileStream = new FileStream(strFileName, FileMode.Open);

                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    #region UPDATE_CNC_FW Step
                    #region Command Parameter

                    string strCmd = "S_CNCFW_UPDATE";
                    byte[] SBuf = new byte[4000];
                    byte[] cmdName = new byte[512];
                    byte[] cmdPara = new byte[2048];
                    byte[] retCmdName = new byte[512];
                    byte[] retChkResult = new byte[2048];
                    byte[] retData = new byte[locPacketSize];
                    ushort Para1Size = 0, Para3Size = 0;
                    int RecLen;
                    uint TotalLen, TotalUpLen = 0;
                    uint lPara1, lPara2 = 0;
                    Int16 nX;
                    int SendLen = 0;

                    //Build command string
                    int locLen = (locFileName.Length >= 32 ? 32 : locFileName.Length);
                    int index = 0;

                    StreamWriter SampleFileWriter = new StreamWriter(fileStream);
                    Stream stStream = SampleFileWriter.BaseStream;

                    //Command
                    NetworkStream LocalNetStream = m_TcpClient.GetStream();
                    // mTimeout also limits the final result wait. A controller that takes longer
                    // to report makes the Read throw, which ends in the catch's code.
                    LocalNetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(cmdName, 0, cmdName.Length);
                    cmdName = Encoding.ASCII.GetBytes(strCmd);

                    //Parameter1- Command execution mode
                    Array.Clear(cmdPara, 0, cmdPara.Length);

                    //Parameter2-file name
                    Array.Copy(Encoding.ASCII.GetBytes(locFileName), 0, cmdPara, index, locLen);
                    index += locLen;

                    TotalLen = (uint)fileStream.Length;
                    lPara1 = TotalLen;
                    // The header packet carries the name (at most 32 bytes) as its parameter and
                    // the file length in its numeric field.
                    SendLen = LocalCommonObject.MakePacket(SBuf, cmdName, (ushort)cmdName.Length, cmdPara, TotalLen, 0, (ushort)index);
                    LocalNetStream.Write(SBuf, 0, SendLen);

                    RecLen = LocalNetStream.Read(SBuf, 0, 4000);
                    if (RecLen > (CNCNetLib.CommonClass.HEADER_SIZE))
                    {
                        //receive a valid command packet
                        LocalCommonObject.ParsePacket(SBuf, retCmdName, ref Para1Size, retChkResult, ref lPara1, ref lPara2, ref Para3Size, out mAlarm, out mResetAct, out m_bRunning);

                        if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ACK") == 0)
                        {
                            #region Send Data

                            Int32 lPacketNo = 0;
                            if (TotalLen == 0)
                                SendLen = LocalCommonObject.MakePacket(SBuf, cmdName, (ushort)cmdName.Length, retData, 0, (uint)lPacketNo, 0);

                            // For an empty file, one data packet of 0 bytes numbered 0 is sent.
                            // The loop then ends at once because TotalUpLen already equals
                            // TotalLen.
                            while (!locUpDateing)
                            {
                                // Example: a 3000-byte file goes as one full packet, and no ACK is
                                // read before the result wait.
                                nX = (Int16)((TotalLen - TotalUpLen) < locPacketSize ? (Int32)(TotalLen - TotalUpLen) : locPacketSize);

                                stStream.Read(retData, 0, nX);
                                SendLen = LocalCommonObject.MakePacket(SBuf, cmdName, (ushort)cmdName.Length, retData, TotalLen, (uint)lPacketNo++, (ushort)nX);

                                LocalNetStream.Write(SBuf, 0, SendLen);
                                TotalUpLen += (uint)nX;

                                if (TotalUpLen == TotalLen) //finish
                                {
                                    locUpDateing = true;
                                    break;
                                }

                                RecLen = LocalNetStream.Read(SBuf, 0, 4000);
                                if (RecLen > (CNCNetLib.CommonClass.HEADER_SIZE))
                                {
                                    //receive a valid command packet
                                    LocalCommonObject.ParsePacket(SBuf, retCmdName, ref Para1Size, retChkResult, ref lPara1, ref lPara2, ref Para3Size, out mAlarm, out mResetAct, out m_bRunning);

                                    // An ACK asks for the next chunk. An echo of the command or an
                                    // ERR reply carries a result code and stops the upload.
                                    if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ACK") == 0)
                                    {
                                        continue;
                                    }
                                    else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0)
                                    {
                                        retCode = Convert.ToInt32(Encoding.ASCII.GetString(retChkResult, 0, (int)Para3Size));
                                        break;
                                    }
                                    else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                                    {
                                        retCode = Convert.ToInt32(Encoding.ASCII.GetString(retChkResult, 0, (int)Para3Size));
                                        break;
                                    }
                                    else
                                    {
                                        retCode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    retCode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }
                            }

                            if (locUpDateing) //wait result
                            {
                                // Waits for the final result and skips any ACKs. An ERR reply
                                // returns its code, and any other reply ends the wait with 0.
                                while (true)
                                {
                                    RecLen = LocalNetStream.Read(SBuf, 0, 4000);
                                    if (RecLen > (CNCNetLib.CommonClass.HEADER_SIZE))
                                    {
                                        //receive a valid command packet
                                        LocalCommonObject.ParsePacket(SBuf, retCmdName, ref Para1Size, retChkResult, ref lPara1, ref lPara2, ref Para3Size, out mAlarm, out mResetAct, out m_bRunning);

                                        if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0)
                                        {
                                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retChkResult, 0, (int)Para3Size));
                                            break;
                                        }
                                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ACK") == 0)
                                        {
                                            continue;
                                        }
                                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                                        {
                                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retChkResult, 0, (int)Para3Size));
                                            break;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        retCode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                        break;
                                    }
                                }
                            }
                            #endregion Send Data
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                        {
                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retChkResult, 0, (int)Para3Size));
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0)
                        {
                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retChkResult, 0, (int)Para3Size));
                        }
                        else
                        {
                            retCode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        //receive packet error
                        retCode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                    #endregion
                    #endregion UPDATE_CNC_FW Step
                }
                else
                {
                    retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
                CMDSemaphore.Release();
            }
            return retCode;
        }
        /// <summary>
        /// Sends R_EXP_MID with no parameters. On success it returns the machine ID string and its
        /// byte length taken from the reply.
        /// </summary>
        public Int32 READ_Expiration_MachineID(out Int32 MachineID_Length, out string strMachineID)
        {
            Int32 retCode = 0;

            MachineID_Length = 0;
            strMachineID = null;
            #region check
            if (LocalIP == null || RemoteIP == null)
                return (Int32)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            #endregion

            CommonClass LocalCommonObject = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    #region READ_EXPIRATION_MACHINEID
                    #region Command Parameter
                    string strCmd = "R_EXP_MID";
                    byte[] SBuf = new byte[4096];
                    byte[] cmdName = new byte[512];
                    byte[] cmdPara = new byte[2048];
                    byte[] retCmdName = new byte[512];
                    byte[] retData = new byte[2048];
                    long RecLen;
                    ushort Para1Size = 0, Para3Size = 0;
                    uint lPara1 = 0, lPara2 = 0;
                    int SendLen = 0;
                    #endregion

                    #region Send Command
                    //Command
                    NetworkStream LocalNetStream = m_TcpClient.GetStream();
                    LocalNetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(cmdName, 0, cmdName.Length);
                    cmdName = Encoding.ASCII.GetBytes(strCmd);

                    Array.Clear(cmdPara, 0, cmdPara.Length);
                    SendLen = LocalCommonObject.MakePacket(SBuf, cmdName, (ushort)cmdName.Length, cmdPara, 0, 0, Para3Size);

                    LocalNetStream.Write(SBuf, 0, SendLen);

                    RecLen = LocalNetStream.Read(SBuf, 0, 4000);
                    if (RecLen > (CNCNetLib.CommonClass.HEADER_SIZE))
                    {
                        //Receive Command Last packet ACK
                        LocalCommonObject.ParsePacket(SBuf, retCmdName, ref Para1Size, retData, ref lPara1, ref lPara2, ref Para3Size, out mAlarm, out mResetAct, out m_bRunning);

                        if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0)
                        {
                            // With the 9-byte R_EXP_MID name, the result code is at HEADER_SIZE +
                            // 9, the length at HEADER_SIZE + 13, and the ID bytes follow.
                            int addr = CommonClass.HEADER_SIZE + cmdName.Length;
                            if (Para3Size == 0)
                            {
                                return (Int32)(APIReturnCode.API_RET_UNKNOWN_ERR);
                            }
                            retCode = BitConverter.ToInt32(SBuf, addr);
                            addr += 4;
                            if (retCode == 0)
                            {
                                MachineID_Length = BitConverter.ToInt32(SBuf, addr);
                                addr += 4;
                                // A negative length, or one longer than the bytes actually
                                // received, resets the length to 0, leaves strMachineID null and
                                // returns API_RET_UNKNOWN_ERR.
                                if (MachineID_Length < 0 || MachineID_Length > RecLen - addr)
                                {
                                    MachineID_Length = 0;
                                    return (Int32)(APIReturnCode.API_RET_UNKNOWN_ERR);
                                }
                                // The bytes are decoded as ASCII, so any byte above 127 becomes
                                // '?'.
                                strMachineID = Encoding.ASCII.GetString(SBuf, addr, MachineID_Length);
                                addr += MachineID_Length;
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                        {
                            // An ERR reply's code is parsed from its text in retData.
                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retData, 0, (int)Para3Size));
                        }
                        else
                        {
                            retCode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        //未收到封包或收到殘缺封包
                        retCode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                    #endregion
                    #endregion READ_EXPIRATION_MACHINEID
                }
                else
                {
                    retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return retCode;
        }
        /// <summary>
        /// Checks strLockCode against the lock code length the controller reports, then sends it
        /// with W_EXP_LCODE and returns the controller's result code.
        /// </summary>
        public Int32 WRITE_Expiration_LockCode(string strLockCode)
        {
            Int32 retCode = 0;
            Int32 LockCode_Length = 0;
            #region check
            if (LocalIP == null || RemoteIP == null)
                return (Int32)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            #endregion
            // This call takes and releases CMDSemaphore on its own and finishes before this method
            // takes it below. A failure there is returned unchanged.
            retCode = READ_Expiration_LockCode_Length(out LockCode_Length);
            if (retCode == 0)
            {
                // Example: if the controller reports 16, only a non-null 16-character string
                // passes. A null or different-length string returns API_RET_INPUT_PARAM_ERR
                // without sending anything.
                if (strLockCode != null && strLockCode.Length == LockCode_Length)
                {
                    //nop
                }
                else
                {
                    return (Int32)APIReturnCode.API_RET_INPUT_PARAM_ERR;
                }
            }
            else
            {
                return retCode;
            }
            CommonClass LocalCommonObject = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    #region WRITE_EXPIRATION_LOCKCODE
                    #region Command Parameter

                    string strCmd = "W_EXP_LCODE";
                    byte[] SBuf = new byte[4096];
                    byte[] cmdName = new byte[512];
                    byte[] cmdPara = new byte[2048];

                    byte[] retCmdName = new byte[512];
                    byte[] retChkResult = new byte[2048];

                    long RecLen;
                    ushort Para1Size = 0, Para3Size = 0;
                    uint lPara1 = 0, lPara2 = 0;
                    int SendLen = 0;
                    #endregion

                    #region Send Command
                    //Command
                    NetworkStream LocalNetStream = m_TcpClient.GetStream();
                    LocalNetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(cmdName, 0, cmdName.Length);
                    cmdName = Encoding.ASCII.GetBytes(strCmd);

                    //Parameter1- lock code
                    Array.Clear(cmdPara, 0, cmdPara.Length);

                    // The lock code's ASCII bytes are the whole parameter, and Para3Size ends
                    // equal to its length.
                    Array.Copy(Encoding.ASCII.GetBytes(strLockCode), 0, cmdPara, Para3Size, strLockCode.Length); Para3Size += (ushort)strLockCode.Length;
                    SendLen = LocalCommonObject.MakePacket(SBuf, cmdName, (ushort)cmdName.Length, cmdPara, 0, 0, Para3Size);
                    LocalNetStream.Write(SBuf, 0, SendLen);
                    //receive
                    RecLen = LocalNetStream.Read(SBuf, 0, 4000);
                    if (RecLen > (CNCNetLib.CommonClass.HEADER_SIZE))
                    {
                        //receive a valid command packet
                        LocalCommonObject.ParsePacket(SBuf, retCmdName, ref Para1Size, retChkResult, ref lPara1, ref lPara2, ref Para3Size, out mAlarm, out mResetAct, out m_bRunning);

                        if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0)
                        {
                            // With the 11-byte W_EXP_LCODE name, the 4-byte result code starts at
                            // HEADER_SIZE + 11. It is the only value read from the reply.
                            int addr = CommonClass.HEADER_SIZE + cmdName.Length;
                            if (Para3Size == 0)
                            {
                                return (Int32)(APIReturnCode.API_RET_UNKNOWN_ERR);
                            }
                            retCode = BitConverter.ToInt32(SBuf, addr);
                            addr += 4;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                        {
                            // An ERR reply's code is parsed from its ASCII text in retChkResult.
                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retChkResult, 0, (int)Para3Size));
                        }
                        else
                        {
                            retCode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {//receive packet error
                        retCode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                    #endregion
                    #endregion WRITE_EXPIRATION_LOCKCODE
                }
                else
                {
                    retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return retCode;
        }
        /// <summary>
        /// Asks with R_EXP_LCODE_SIZE for the lock code length the controller expects.
        /// WRITE_Expiration_LockCode uses the answer to check its input.
        /// </summary>
        public int READ_Expiration_LockCode_Length(out Int32 LockCode_Length)
        {
            Int32 retCode = 0;

            LockCode_Length = 0;
            #region check
            if (LocalIP == null || RemoteIP == null)
                return (Int32)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            #endregion

            CommonClass LocalCommonObject = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    #region READ_EXPIRATION_LOCKCODE_LENGTH
                    #region Command Parameter
                    string strCmd = "R_EXP_LCODE_SIZE";
                    byte[] SBuf = new byte[4096];
                    byte[] cmdName = new byte[512];
                    byte[] cmdPara = new byte[2048];
                    byte[] retCmdName = new byte[512];
                    byte[] retData = new byte[2048];
                    long RecLen;
                    ushort Para1Size = 0, Para3Size = 0;
                    uint lPara1 = 0, lPara2 = 0;
                    int SendLen = 0;
                    #endregion

                    #region Send Command
                    //Command
                    NetworkStream LocalNetStream = m_TcpClient.GetStream();
                    LocalNetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(cmdName, 0, cmdName.Length);
                    cmdName = Encoding.ASCII.GetBytes(strCmd);

                    Array.Clear(cmdPara, 0, cmdPara.Length);
                    SendLen = LocalCommonObject.MakePacket(SBuf, cmdName, (ushort)cmdName.Length, cmdPara, 0, 0, Para3Size);
                    LocalNetStream.Write(SBuf, 0, SendLen);
                    RecLen = LocalNetStream.Read(SBuf, 0, 4000);
                    if (RecLen > (CNCNetLib.CommonClass.HEADER_SIZE))
                    {
                        //receive a valid command packet
                        LocalCommonObject.ParsePacket(SBuf, retCmdName, ref Para1Size, retData, ref lPara1, ref lPara2, ref Para3Size, out mAlarm, out mResetAct, out m_bRunning);

                        if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0)
                        {
                            // With the 16-byte R_EXP_LCODE_SIZE name, the result code is at
                            // HEADER_SIZE + 16 and the length at HEADER_SIZE + 20.
                            int addr = CommonClass.HEADER_SIZE + cmdName.Length;
                            if (Para3Size == 0)
                            {
                                return (Int32)(APIReturnCode.API_RET_UNKNOWN_ERR);
                            }
                            retCode = BitConverter.ToInt32(SBuf, addr);
                            addr += 4;
                            if (retCode == 0)
                            {
                                // The length is returned as sent. Its only use shown is the
                                // equality test in WRITE_Expiration_LockCode.
                                LockCode_Length = BitConverter.ToInt32(SBuf, addr);
                                addr += 4;
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                        {
                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retData, 0, (int)Para3Size));
                        }
                        else
                        {
                            retCode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        //receive packet error
                        retCode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                    #endregion
                    #endregion READ_EXPIRATION_LOCKCODE_LENGTH
                }
                else
                {
                    retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return retCode;
        }
        /// <summary>
        /// Sends R_EXP_RCODE with no parameters. On success it returns the release code string and
        /// its byte length taken from the reply.
        /// </summary>
        public Int32 READ_Expiration_ReleaseCode(out Int32 ReleaseCode_Length, out string strReleaseCode)
        {
            Int32 retCode = 0;

            ReleaseCode_Length = 0;
            strReleaseCode = null;
            #region check
            if (LocalIP == null || RemoteIP == null)
                return (Int32)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            #endregion

            CommonClass LocalCommonObject = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected == true)
                {
                    #region READ_EXPIRATION_RELEASECODE
                    #region Command Parameter
                    string strCmd = "R_EXP_RCODE";
                    byte[] SBuf = new byte[4096];
                    byte[] cmdName = new byte[512];
                    byte[] cmdPara = new byte[2048];
                    byte[] retCmdName = new byte[512];
                    byte[] retData = new byte[2048];
                    long RecLen;
                    ushort Para1Size = 0, Para3Size = 0;
                    uint lPara1 = 0, lPara2 = 0;
                    int SendLen = 0;
                    #endregion

                    #region Send Command
                    //Command
                    NetworkStream LocalNetStream = m_TcpClient.GetStream();
                    LocalNetStream.ReadTimeout = this.mTimeout;

                    Array.Clear(cmdName, 0, cmdName.Length);
                    cmdName = Encoding.ASCII.GetBytes(strCmd);

                    Array.Clear(cmdPara, 0, cmdPara.Length);
                    SendLen = LocalCommonObject.MakePacket(SBuf, cmdName, (ushort)cmdName.Length, cmdPara, 0, 0, Para3Size);

                    LocalNetStream.Write(SBuf, 0, SendLen);

                    RecLen = LocalNetStream.Read(SBuf, 0, 4000);
                    if (RecLen > (CNCNetLib.CommonClass.HEADER_SIZE))
                    {
                        //Receive Command Last packet ACK
                        LocalCommonObject.ParsePacket(SBuf, retCmdName, ref Para1Size, retData, ref lPara1, ref lPara2, ref Para3Size, out mAlarm, out mResetAct, out m_bRunning);

                        if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), strCmd) == 0)
                        {
                            // With the 11-byte R_EXP_RCODE name, the result code is at HEADER_SIZE
                            // + 11, the length at HEADER_SIZE + 15, and the code bytes follow.
                            int addr = CommonClass.HEADER_SIZE + cmdName.Length;
                            if (Para3Size == 0)
                            {
                                return (Int32)(APIReturnCode.API_RET_UNKNOWN_ERR);
                            }
                            retCode = BitConverter.ToInt32(SBuf, addr);
                            addr += 4;
                            if (retCode == 0)
                            {
                                ReleaseCode_Length = BitConverter.ToInt32(SBuf, addr);
                                addr += 4;
                                // A negative length, or one longer than the bytes received, resets
                                // the length to 0, leaves strReleaseCode null and returns
                                // API_RET_UNKNOWN_ERR.
                                if (ReleaseCode_Length < 0 || ReleaseCode_Length > RecLen - addr)
                                {
                                    ReleaseCode_Length = 0;
                                    return (Int32)(APIReturnCode.API_RET_UNKNOWN_ERR);
                                }
                                strReleaseCode = Encoding.ASCII.GetString(SBuf, addr, ReleaseCode_Length);
                                addr += ReleaseCode_Length;
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(retCmdName, 0, Para1Size), "ERR") == 0)
                        {
                            retCode = Convert.ToInt32(Encoding.ASCII.GetString(retData, 0, (int)Para3Size));
                        }
                        else
                        {
                            retCode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        //未收到封包或收到殘缺封包
                        retCode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                    #endregion
                    #endregion READ_EXPIRATION_RELEASECODE
                }
                else
                {
                    retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                retCode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                // Runs on every path, including the early returns inside the try.
                CMDSemaphore.Release();
            }
            return retCode;
        }
	}
}
