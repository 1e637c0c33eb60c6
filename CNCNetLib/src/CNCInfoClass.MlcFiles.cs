/*
 * Talks to a controller over the class's TCP connection using a request/reply packet protocol. The
 * operations are stopping a recording, sending a generic or a NOOP command, polling status, and
 * moving MLC files to and from the controller in GMC, LAD and LCM variants. Each exchange builds a
 * packet with CommonClass.MakePacket, writes it to the NetworkStream, reads one reply and decodes
 * it with CommonClass.ParsePacket, which also writes the shared mAlarm, mResetAct and m_bRunning
 * fields. The methods here take CMDSemaphore before their exchange and release it in a finally
 * block, so two exchanges on the shared stream cannot interleave. A reply is judged by its command
 * name: an echo of the sent name or ACK means progress, ERR carries a numeric code as ASCII text,
 * and any other name maps to API_RET_RETURN_CMD_ERR.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Management;


namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        #region ISPRTSCMD

        /// <summary>
        /// Sends W_ISP_RECORD_STOP with an empty data part and returns 0 when the controller echoes
        /// that command name. An ERR reply returns the controller's own code, parsed from the ASCII
        /// digits in the reply data, and any other name returns API_RET_RETURN_CMD_ERR. With no
        /// live connection the result is API_RET_NETWORK_CONNECT_ERR, and a reply no longer than
        /// MinPacketSize gives API_RET_NETWORK_TRANSFER.
        /// </summary>
        public int WRITE_Record_Stop()
        {
            // Starts at -1, but every path through the try block or a catch overwrites it before
            // the return.
            int nRet = -1;
            CommonClass m_common = new CommonClass();

            try
            {
                // Held for the whole write and read pair so that no other call on this object can
                // put its packet between this request and its reply; the finally releases it on
                // every exit, exceptions included.
                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    // A successful reply echoes this same name, so the string is reused in the
                    // comparison below.
                    string strCmd = "W_ISP_RECORD_STOP";
  
                    // Holds the outgoing packet and is then reused as the receive buffer, with the
                    // reply read under a 4000-byte limit.
                    byte[] sndPacket = new byte[4000];
  
                    byte[] sndCmd;
                    byte[] sndData = new byte[2048];
  
                    byte[] recCmd = new byte[512];
                    byte[] recData = new byte[2048];
                    byte[] recPacket = new byte[32768];
  
                    ushort lengthRecData = 0;
                    ushort m_sequenceNumber = 0;
                    uint totalLengthReceiveData = 0;
                    uint m_checkSum = 0;
                    int nLength = 0;

                    NetworkStream netStream = m_TcpClient.GetStream();
                    // A read that waits longer than mTimeout throws an IOException, which the bare
                    // catch below turns into API_RET_NETWORK_CONNECT_ERR.
                    netStream.ReadTimeout = mTimeout;

                    sndCmd = Encoding.ASCII.GetBytes(strCmd);
                    // The data part is empty: zero total length and zero data length, since
                    // m_sequenceNumber is still 0 at this point.
                    nLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, sndData, 0, 0, m_sequenceNumber);
  
                    netStream.Write(sndPacket, 0, nLength);

                    // The reply is taken from a single Read; a result of MinPacketSize bytes or
                    // fewer, including 0 when the peer has closed the connection, counts as a
                    // transfer failure.
                    if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                    {
                        // Besides decoding the name and data, this call writes the shared mAlarm,
                        // mResetAct and m_bRunning fields from the reply. Afterwards lengthRecData
                        // is used as the length of the name in recCmd and m_sequenceNumber as the
                        // number of data bytes in recData.
                        m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalLengthReceiveData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                        if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), strCmd) == 0)
                        {
                            nRet = 0;
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                        {
                            // The ERR data must be decimal text such as "-5"; anything that is not
                            // a number makes Convert.ToInt32 throw a FormatException, which the
                            // bare catch reports as API_RET_NETWORK_CONNECT_ERR.
                            nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                        }
                        else
                        {
                            nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch (IndexOutOfRangeException)
            {
                nRet = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }
            catch
            {
                nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return nRet;
        }

        #endregion

        #region Return_Code_Value

        /// <summary>
        /// Tests only that LocalIP and RemoteIP are set; the state of the TCP connection itself is
        /// not looked at.
        /// </summary>
        private int CheckIPSetting()
        {
            if ((LocalIP == null) || (RemoteIP == null))  return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            else return (int)APIReturnCode.API_RET_SUCCESS; 
        }
        /// <summary>
        /// Returns the zero-based position of InputValue among the values of EnumType, or
        /// API_RET_INPUT_PARAM_ERR when EnumType is not an enum or no member has that value.
        /// Enum.GetValues lists values sorted by value, not in declaration order. For an enum { A =
        /// 9, B = 0, C = 5 } the order is 0, 5, 9, so an input of 5 returns 1 and an input of 7
        /// returns the error code.
        /// </summary>
        private int CheckValueInArray(int InputValue, Type EnumType)
        {
            int index = 0;
            bool bCheck = false;

            if (!EnumType.IsEnum) return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            // Members that share a value each appear in the sequence, and the break keeps the
            // position of the first match.
            foreach (int enumValue in Enum.GetValues(EnumType))
            {
                if (InputValue == enumValue) 
                {
                    bCheck = true;
                    break; 
                }

                index++;
            }

            // On no match the index is replaced by the error code, so the caller cannot tell the
            // two apart by sign alone and must compare against API_RET_INPUT_PARAM_ERR.
            if (!bCheck) index = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            return index;
        }

        #endregion

        #region Common_Ethernet_Protocol

        #region NORMAL_COMMAND

        /// <summary>
        /// Sends strCMD with inputLength bytes of inputData. When the controller echoes strCMD, it
        /// copies the reply data into a new outputData array of exactly that size. Returns 0 on
        /// success, API_RET_UNKNOWN_ERR when the echo carries no data, the controller's code on
        /// ERR, and the network or command error codes otherwise. outputData is assigned only on
        /// the echo path. The semaphore arrives by ref and hides the field of the same name inside
        /// this method.
        /// </summary>
        private int NormalCommand(ref Semaphore CMDSemaphore, string strCMD, byte[] inputData, ushort inputLength, out byte[] outputData, out ushort outputLength)
        {
            // Starts at success (0); only the failure branches change it.
            int nRet = 0;

            // Out parameters must be set before any return, including the early return on an empty
            // echo below.
            outputData = null;
            outputLength = 0;

            CommonClass m_common = new CommonClass();

            try
            {
                // Waits on the semaphore passed in, which callers supply; it is released in the
                // finally even when the method returns from inside the try.
                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    // Serves first as the outgoing packet and then as the receive buffer for the
                    // reply.
                    byte[] sndPacket = new byte[4096];
                    
                    byte[] sndCmd = new byte[512];
                    byte[] recCmd = new byte[512];
                    byte[] recData = new byte[4096];
                    
                    ushort lengthRecData = 0;
                    ushort m_sequenceNumber = 0;
                    uint totalLengthReceiveData = 0;
                    uint m_checkSum = 0;
                    int nLength = 0;

                    NetworkStream netStream = m_TcpClient.GetStream();
                    netStream.ReadTimeout = mTimeout;

                    Array.Clear(sndCmd, 0, sndCmd.Length);
                    sndCmd = Encoding.ASCII.GetBytes(strCMD);
                    // inputLength is passed both as the total length and as this packet's data
                    // length, with 0 in the slot the upload methods use for their chunk counter,
                    // so the whole command travels as one packet.
                    nLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, inputData, inputLength, 0, inputLength);

                    netStream.Write(sndPacket, 0, nLength);

                    // One Read must return more than MinPacketSize bytes; a shorter reply, or 0
                    // from a closed peer, gives API_RET_NETWORK_TRANSFER.
                    if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                    {
                        m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalLengthReceiveData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);
                        #region STRING_CHECK
                        if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), strCMD) == 0)
                        {
                            // An echo with no data counts as an error; returning here still runs
                            // the finally, so the semaphore is released.
                            if (m_sequenceNumber == 0) 
                            {
                                nRet = (int)APIReturnCode.API_RET_UNKNOWN_ERR; 
                                return nRet;
                            }
                            // Example: a reply with 12 data bytes yields a 12-byte outputData and
                            // outputLength 12, trimming away the rest of the 4096-byte recData
                            // buffer.
                            outputData = new byte[m_sequenceNumber];
                            Buffer.BlockCopy(recData, 0, outputData, 0, m_sequenceNumber);
                            outputLength = m_sequenceNumber;
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                        {
                            // Same text-to-code conversion as the other ERR branches; a
                            // non-numeric payload throws and is reported as
                            // API_RET_NETWORK_CONNECT_ERR.
                            nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                        }
                        else
                        {
                            nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                        #endregion
                    }
                    else
                    {
                        nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Any exception, whether from the stream, the packet helpers or the number parse,
                // maps to this one code.
                nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return nRet;
        }

        #endregion

        #region NOOP_COMMAND

        /// <summary>
        /// Sends a NOOP packet and returns API_RET_SUCCESS as soon as any reply longer than
        /// MinPacketSize arrives, whatever its command name. What it achieves is the ParsePacket
        /// side effect that refreshes mAlarm, mResetAct and m_bRunning. outputData and outputLength
        /// are never filled and come back as null and 0.
        /// </summary>
        private int NOOPCommand(ref Semaphore CMDSemaphore, byte[] inputData, ushort inputLength, out byte[] outputData, out ushort outputLength)
        {
            int nRet = 0;
            string strCMD = "NOOP";

            outputData = null;
            outputLength = 0;

            CommonClass m_common = new CommonClass();

            try
            {
                // Same locking rule as NormalCommand: the semaphore given by ref is held across
                // the write and the read and released in the finally.
                CMDSemaphore.WaitOne();

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {

                    byte[] sndPacket = new byte[4096];

                    byte[] sndCmd = new byte[512];
                    byte[] recCmd = new byte[512];
                    byte[] recData = new byte[4096];

                    ushort lengthRecData = 0;
                    ushort m_sequenceNumber = 0;
                    uint totalLengthReceiveData = 0;
                    uint m_checkSum = 0;
                    int nLength = 0;

                    NetworkStream netStream = m_TcpClient.GetStream();
                    netStream.ReadTimeout = mTimeout;

                    Array.Clear(sndCmd, 0, sndCmd.Length);
                    sndCmd = Encoding.ASCII.GetBytes(strCMD);

                    // The caller's bytes go out the same way as in NormalCommand, with inputLength
                    // as both the total length and the packet data length.
                    nLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, inputData, inputLength, 0, inputLength);

                   
                    netStream.Write(sndPacket, 0, nLength);

                    if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                    {
                        // The parse is kept only for the status fields it writes; recCmd and
                        // recData are not looked at afterwards.
                        m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalLengthReceiveData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                        // Returning from inside the try still runs the finally, which releases the
                        // semaphore.
                        return (int)APIReturnCode.API_RET_SUCCESS;

                    }
                    else
                    {
                        nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return nRet;
        }

        #endregion

        #region Read_CNC_Status

        /// <summary>
        /// Polls the controller by sending an empty NOOP, which refreshes the cached alarm, reset
        /// and running fields through ParsePacket. Returns API_RET_NETWORK_CONNECT_ERR without
        /// touching the network when LocalIP or RemoteIP is unset; otherwise it returns the
        /// NOOPCommand result.
        /// </summary>
        private int ReadCNCStatus()
        {
            int nRet = (int)APIReturnCode.API_RET_SUCCESS;
            ushort nLength = 0;
            byte[] inputData = new byte[4096];

            ushort outputLength = 0;
            byte[] outputData = new byte[4096];
            // The address check comes first, so a missing IP never reaches the semaphore or the
            // stream.
            nRet = CheckIPSetting();

            if (nRet == (int)APIReturnCode.API_RET_SUCCESS)
            {
                try
                {
                    Array.Clear(inputData, 0, inputData.Length);
                    nLength = 0;
                    // Length 0 means no input bytes go into the packet. The CMDSemaphore field is
                    // passed by ref, so this poll waits on the same semaphore as every other
                    // exchange in the class.
                    nRet = NOOPCommand(ref CMDSemaphore, inputData, nLength, out outputData, out outputLength);
                }
                catch
                {
                    nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }

            return nRet;

        }
        #endregion



        #region Upload_MLC_File_For_GMC

        /// <summary>
        /// Uploads a local file to the controller with UL_MLCGMC. It first returns API_RET_WORKING
        /// while READ_CNCFlag reports the controller running. It then announces the file length,
        /// waits for an ACK, sends the file in chunks of up to 3000 bytes, and returns the
        /// controller's numeric result code. A missing file gives API_RET_FILE_ACC_ERR_CLIENT and
        /// an empty file gives API_RET_INPUT_PARAM_ERR.
        /// </summary>
        private int UPLOADMLCFileGMC(string strFileName)
        {
            bool bEOF = false;
            int nRet = 0;
            // Chunk size in bytes; each chunk is read into the 4000-byte revPacket buffer, so this
            // value must stay at or below that size.
            int nSequenceLength = 3000;
            FileStream fs = null;

            // Checked before READ_CNCFlag so that no status request goes out without configured
            // addresses.
            if ((LocalIP == null) || (RemoteIP == null)) return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            bool bRunning;
            bool bAlarm;
            // Runs before CMDSemaphore is taken below; a failed status read returns its own code
            // and the upload never starts.
            nRet = this.READ_CNCFlag(out bRunning, out bAlarm);

            if (nRet == (int)APIReturnCode.API_RET_SUCCESS)
            {
                if (bRunning) return (int)APIReturnCode.API_RET_WORKING;
            }
            else
            {
                return nRet;
            }

            CommonClass m_common = new CommonClass();

            try
            {
                // Taken only after the status check and held across the whole multi-packet
                // transfer, so no other command can slip in between chunks.
                CMDSemaphore.WaitOne();

                FileInfo fi = new FileInfo(strFileName);

                // Early returns from here on still run the finally, which closes fs if it was
                // opened and releases the semaphore.
                if (!fi.Exists)
                {
                    return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;
                }

                long nFileLength = fi.Length;

                // An empty file is rejected here, before any packet is sent.
                if (nFileLength == 0)
                {
                    return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
                }

                fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read);

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    // Serves as both send and receive buffer; each reply overwrites the last
                    // outgoing packet, which is rebuilt before every write.
                    byte[] sndPacket = new byte[4000];
                    byte[] sndCmd = new byte[512];
                    byte[] sndData = new byte[2048];

                    byte[] recCmd = new byte[512];
                    byte[] recData = new byte[2048];
                    // Holds the current chunk of file bytes read from disk.
                    byte[] revPacket = new byte[4000];

                    // Running count of bytes already sent; compared with nFileLength to spot the
                    // last chunk.
                    uint tmpFileLength = 0;
                    int nReadLength;

                    ushort lengthRecData = 0;
                    ushort m_sequenceNumber = 0;
                    uint totalSeqRecData = 0;
                    uint m_checkSum = 0;
                    int nSendLength = 0;

                    // Reads go through the reader's BaseStream, which is fs, so the file bytes are
                    // sent raw, without text decoding.
                    StreamReader sr = new StreamReader(fs);
                    Stream stream = sr.BaseStream;
                    NetworkStream netStream = m_TcpClient.GetStream();
                    netStream.ReadTimeout = mTimeout;

                    Array.Clear(sndCmd, 0, sndCmd.Length);
                    sndCmd = Encoding.ASCII.GetBytes("UL_MLCGMC");

                    Array.Clear(sndData, 0, sndData.Length);
                    // The announcement carries the file length as decimal ASCII text, for example
                    // "7000" for a 7000-byte file, and also passes the length as a number.
                    sndData = Encoding.ASCII.GetBytes(nFileLength.ToString());
                    // totalSeqRecData is still 0 here, so the announcement goes out with a zero
                    // counter. The same variable later receives the total-length output of
                    // ParsePacket.
                    nSendLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, sndData, (uint)nFileLength, totalSeqRecData, (ushort)sndData.Length);

                    netStream.Write(sndPacket, 0, nSendLength);

                    if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                    {
                        m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalSeqRecData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                        // Only an ACK lets the transfer begin; ERR returns the controller's code
                        // and any other name returns API_RET_RETURN_CMD_ERR.
                        if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ACK") == 0)
                        {
                           // 프로그램이 비어있는경우 처리로직
                            int nCommand = 0;
                            if (nFileLength == 0) 
                            {
                                nSendLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, revPacket, (uint)0, (uint)nCommand, (ushort)0);                    
                            }

                            while (!bEOF)
                            {
                                // Each pass takes the smaller of 3000 and the bytes left. Example:
                                // a 7000-byte file goes out as chunks of 3000, 3000 and 1000
                                // numbered 0, 1 and 2, with tmpFileLength reaching 3000, 6000 and
                                // 7000.
                                nReadLength = ((nFileLength - tmpFileLength) < nSequenceLength) ? (int)(nFileLength - tmpFileLength) : nSequenceLength;

                                stream.Read(revPacket, 0, nReadLength);
                                // Every chunk packet repeats the whole file length; the
                                // post-increment numbers this chunk and sets the counter for the
                                // next one.
                                nSendLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, revPacket, (uint)nFileLength, (uint)nCommand++, (ushort)nReadLength);

                                netStream.Write(sndPacket, 0, nSendLength);
                                tmpFileLength = tmpFileLength + (uint)nReadLength;

                                // After the last chunk the loop exits without reading here, so the
                                // reply to that chunk is handled by the result loop below.
                                if (tmpFileLength == nFileLength)
                                {
                                    bEOF = true;
                                    break;
                                }

                                // Between chunks exactly one reply is read. ACK sends the next
                                // chunk, while UL_MLCGMC or ERR ends the upload early with the
                                // controller's code.
                                if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                                {
                                    m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalSeqRecData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                                    if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ACK") == 0)
                                    {
                                        continue;
                                    }
                                    else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "UL_MLCGMC") == 0)
                                    {
                                        // A mid-transfer UL_MLCGMC reply carries the controller's
                                        // result as text, parsed the same way as an ERR code.
                                        nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                                        break;
                                    }
                                    else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                                    {
                                        nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                                        break;
                                    }
                                    else
                                    {
                                        nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A short or empty read between chunks stops the upload; the
                                    // chunks already sent are not taken back.
                                    nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }
                            }
                            if (bEOF)
                            {
                                // After the final chunk, ACK packets are skipped until the
                                // UL_MLCGMC or ERR result arrives. A short read gives
                                // NETWORK_TRANSFER, and any other reply RETURN_CMD_ERR, as in the
                                // chunk loop.
                                while (true)
                                {
                                  
                                    if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                                    {
                                        m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalSeqRecData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                                        if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "UL_MLCGMC") == 0)
                                        {
                                            nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                                            break;
                                        }
                                        else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ACK") == 0)
                                        {
                                            continue;
                                        }
                                        else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                                        {
                                            nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                                            break;
                                        }
                                        else
                                        {
                                            nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                        break;
                                    }

                                }
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                        {
                            nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                        }
                        else
                        {
                            nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Returning from the catch still runs the finally, so the file is closed and the
                // semaphore released.
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                if (fs != null) fs.Close();

                CMDSemaphore.Release();
            }

            return nRet;

        }

        #endregion

        #region Download_MLC_File_For_GMC

        /// <summary>
        /// Downloads a file from the controller with DL_MLCGMC and writes it to strFileName,
        /// replacing any file already there. It sends the request, stores the data of each
        /// DL_MLCGMC reply, and answers with CmdACK until the received byte count reaches the total
        /// length carried in the replies. An ACK as the first reply means there is nothing to send;
        /// that leaves an empty file and a result of 0. No running check is made before a download.
        /// </summary>
        private int DOWNLOADMLCFileGMC(string strFileName)
        {
            int nRet = 0;
            bool bEOF = false;
            FileStream fs = null;

            // Only the address settings are checked up front; the connection state is tested after
            // the semaphore is taken.
            if ((LocalIP == null) || (RemoteIP == null)) return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            CommonClass m_common = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();

                // File.Delete does nothing when the file is absent, so with OpenOrCreate the
                // download starts from an empty file. The old local file is gone even if the
                // transfer then fails.
                File.Delete(strFileName);
                fs = new FileStream(strFileName, FileMode.OpenOrCreate);

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    byte[] sndPacket = new byte[4000];
                    byte[] sndCmd = new byte[512];
                    byte[] sndData = new byte[2048];

                    byte[] recCmd = new byte[512];
                    byte[] recData = new byte[2048];
                    byte[] recPacket = new byte[4000];

                    ushort lengthRecData = 0;
                    ushort m_sequenceNumber = 0;
                    uint totalLengthReceiveData = 0;
                    uint m_checkSum = 0;
                    int nLength = 0;
                    uint tmpReceiveDataLength = 0;

                    // Writes bypass the StreamWriter and go straight to its BaseStream, which is
                    // fs, so the bytes land unchanged; fs.Close in the finally flushes them.
                    StreamWriter sw = new StreamWriter(fs);
                    Stream stream = sw.BaseStream;

                    NetworkStream netStream = m_TcpClient.GetStream();
                    netStream.ReadTimeout = mTimeout;

                    Array.Clear(sndCmd, 0, sndCmd.Length);
                    sndCmd = Encoding.ASCII.GetBytes("DL_MLCGMC");

                    Array.Clear(sndData, 0, sndData.Length);
                    // The request carries no data: zero total, zero counter and zero data length.
                    nLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, sndData, 0, 0, 0);

                    netStream.Write(sndPacket, 0, nLength);

                    if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                    {
                        m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalLengthReceiveData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                        // The first reply must echo DL_MLCGMC with a non-zero total.
                        // totalLengthReceiveData then holds the size of the whole file and
                        // m_sequenceNumber the byte count of this packet.
                        if ((string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "DL_MLCGMC") == 0) && (totalLengthReceiveData != 0))
                        {
                            stream.Write(recData, 0, m_sequenceNumber);
                            tmpReceiveDataLength = tmpReceiveDataLength + m_sequenceNumber;

                            // A file that fits in one packet ends here without an ACK; otherwise
                            // CmdACK asks the controller for the next packet.
                            if (tmpReceiveDataLength == totalLengthReceiveData)
                            {
                                bEOF = true;
                            }
                            else m_common.CmdACK(netStream);

                            // Example: a 5000-byte file sent as 2000, 2000 and 1000 bytes moves
                            // the count to 2000, 4000 and 5000. ACKs follow only the first two
                            // packets, and the loop ends once the count reaches 5000.
                            while (!bEOF)
                            {
                                // Also ends the loop when earlier packets already met or passed
                                // the announced total.
                                if (tmpReceiveDataLength >= totalLengthReceiveData) break;

                                if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                                {
                                    // Each parse overwrites totalLengthReceiveData with the total
                                    // from the current reply, so later checks compare against the
                                    // latest value.
                                    m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalLengthReceiveData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                                    // An ACK whose parse yields a zero total ends the loop.
                                    if ((string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ACK") == 0) && (totalLengthReceiveData == 0))
                                    {
                                        break;
                                    }
                                    else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "DL_MLCGMC") == 0)
                                    {
                                        // The count is updated and the data written before the end
                                        // check, so the final packet is stored before the loop
                                        // stops.
                                        tmpReceiveDataLength = tmpReceiveDataLength + m_sequenceNumber;

                                        stream.Write(recData, 0, m_sequenceNumber);

                                        if (tmpReceiveDataLength >= totalLengthReceiveData)
                                        {
                                            bEOF = true;
                                            break;
                                        }

                                        // An ACK goes back after every packet except the last,
                                        // which lets the controller send the next one.
                                        m_common.CmdACK(netStream);
                                    }
                                    else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                                    {
                                        nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                                    }
                                    else
                                    {
                                        nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                    }
                                }
                                else 
                                {
                                    nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ACK") == 0)
                        {
                            // An ACK instead of data counts as a finished, empty download.
                            bEOF = true;
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                        {
                            nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                        }
                        else
                        {
                            nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                }
                else
                {
                    return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Any exception, including a failed delete or file open, is reported as a
                // connection error; the finally still closes fs and releases the semaphore.
                nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                if (fs != null) fs.Close();

                CMDSemaphore.Release();
            }

            return nRet;
        }

        #endregion

        #region Upload_MLC_File_For_LAD

        /// <summary>
        /// Uploads a local file with UL_MLCLAD, using the same announce, ACK and chunk scheme as
        /// the GMC upload, but with two differences. An empty file is not rejected; it is sent as
        /// one zero-length chunk. After every acknowledged chunk, the running flag freshly parsed
        /// from that ACK is checked, and the upload stops with API_RET_WORKING if it is set.
        /// </summary>
        private int UPLOADMLCFileLAD(string strFileName)
        {
            int nRet = 0;
            int nSequenceLength = 3000;
            FileStream fs = null;

            if ((LocalIP == null) || (RemoteIP == null)) return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            bool bRunning;
            bool bAlarm;

            // Status is read before the semaphore is taken; a running controller or a failed read
            // ends the method before any file is opened.
            nRet = this.READ_CNCFlag(out bRunning, out bAlarm);

            if (nRet == (int)APIReturnCode.API_RET_SUCCESS)
            {
                if (bRunning) return (int)APIReturnCode.API_RET_WORKING;
            }
            else 
            {
                return nRet;
            }

            CommonClass m_common = new CommonClass();

            try
            {
                // Held across all chunks and the final result read, and released in the finally on
                // every exit.
                CMDSemaphore.WaitOne();

                FileInfo fi = new FileInfo(strFileName);

                // A missing file returns here; the finally still releases the semaphore, and fs is
                // still null so nothing is closed.
                if (!fi.Exists)
                {
                    return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;
                }

                fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read);

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    // Set when the last chunk has been written; it gates the read of the final
                    // result below.
                    bool bChange = false;
                    byte[] sndPacket = new byte[4000];
                    byte[] sndCmd = new byte[512];
                    byte[] sndData = new byte[2048];

                    byte[] recCmd = new byte[512];
                    byte[] recData = new byte[2048];
                    byte[] revPacket = new byte[4000];

                    // The size is taken from the open handle, and the same value is announced,
                    // compared against and repeated in every chunk.
                    long fileLength = fs.Length;
                    uint tmpFileLength = 0;
                    int nReadLength;

                    ushort lengthRecData = 0;
                    ushort m_sequenceNumber = 0;
                    uint totalLengthReceiveData = 0;
                    uint m_checkSum = 0;
                    int nLength = 0;

                    StreamReader sr = new StreamReader(fs);
                    // File bytes are read raw through the reader's BaseStream, which is fs.
                    Stream stream = sr.BaseStream;
                    NetworkStream netStream = m_TcpClient.GetStream();
                    netStream.ReadTimeout = mTimeout;

                    Array.Clear(sndCmd, 0, sndCmd.Length);
                    sndCmd = Encoding.ASCII.GetBytes("UL_MLCLAD");

                    Array.Clear(sndData, 0, sndData.Length);
                    // The announcement carries the length as decimal text, for example "12000" for
                    // a 12000-byte file.
                    sndData = Encoding.ASCII.GetBytes(fileLength.ToString());

                    nLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, sndData, (uint)fileLength, totalLengthReceiveData, (ushort)sndData.Length);
                    netStream.Write(sndPacket, 0, nLength);

                    if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                    {
                        m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalLengthReceiveData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                        // The transfer starts only on an ACK to the announcement; ERR returns the
                        // controller's code.
                        if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ACK") == 0)
                        {
                            int nCommand = 0;
                            // 프로그램이 비어있는경우 처리로직
                            if (fileLength == 0) 
                            {
                                nLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, revPacket, (uint)0, (uint)nCommand, (ushort)0);
                            }

                            while (!bChange)
                            {
                                // The chunk is the smaller of 3000 and what remains. A 12000-byte
                                // file goes out as four 3000-byte chunks numbered 0 to 3. With
                                // fileLength 0, one zero-length chunk is sent and the equality
                                // test ends the loop at once.
                                nReadLength = ((fileLength - tmpFileLength) < nSequenceLength) ? (int)(fileLength - tmpFileLength) : nSequenceLength;

                                stream.Read(revPacket, 0, nReadLength);
                                nLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, revPacket, (uint)fileLength, (uint)nCommand++, (ushort)nReadLength);

                                netStream.Write(sndPacket, 0, nLength);
                                tmpFileLength = tmpFileLength + (uint)nReadLength;

                                // The last chunk leaves the loop before any reply is read, so its
                                // answer is the result read after the loop.
                                if (tmpFileLength == fileLength)
                                {
                                    bChange = true;
                                    break;
                                }

                                // Every chunk except the last waits for one reply; a short read
                                // ends the upload with API_RET_NETWORK_TRANSFER.
                                if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                                {
                                    m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalLengthReceiveData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                                    if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ACK") == 0)
                                    {
                                        // An ACK goes on to the running check below, which stops the upload.
                                    }
                                    else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                                    {
                                        nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                                        break;
                                    }
                                    else
                                    {
                                        nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }

                                // m_bRunning was just rewritten by ParsePacket from this reply. If
                                // it is set, the loop ends with bChange still false, so the result
                                // read below is skipped.
                                if (m_bRunning)
                                {
                                    nRet = (int)APIReturnCode.API_RET_WORKING;
                                    break;
                                }
                            }

                            // Only after the last chunk has been written is the controller's
                            // single UL_MLCLAD or ERR result read. A short read gives
                            // NETWORK_TRANSFER, and an unexpected reply leaves nRet at 0.
                            if (bChange)
                            {
                               
                                if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                                {
                                    m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalLengthReceiveData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                                    if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "UL_MLCLAD") == 0 || string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                                    {
                                        // Both a UL_MLCLAD result and an ERR reply carry their
                                        // code as decimal text, parsed the same way.
                                        nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                                    }
                                }
                                else
                                {
                                    nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                }
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                        {
                            nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                        }
                        else
                        {
                            nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                if (fs != null) fs.Close();

                CMDSemaphore.Release();
            }

            return nRet;
        }

        #endregion

        #region Download_MLC_File_For_LAD

        /// <summary>
        /// Downloads a file from the controller with DL_MLCLAD into strFileName. The old file is
        /// deleted first, then the data of each DL_MLCLAD reply is written and acknowledged with
        /// CmdACK until the received byte count reaches the total from the replies. An ERR or
        /// unknown reply during the transfer ends the loop at once with its code.
        /// </summary>
        private int DOWNLOADMLCFileLAD(string strFileName)
        {
            int nRet = 0;
            bool bEOF = false;
            FileStream fs = null;

            if ((LocalIP == null) || (RemoteIP == null)) return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            CommonClass m_common = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();

                // Deleting before OpenOrCreate means the download always writes into a fresh,
                // empty file, and the previous file is lost even if the transfer fails.
                File.Delete(strFileName);
                fs = new FileStream(strFileName, FileMode.OpenOrCreate);

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    byte[] sndPacket = new byte[4000];
                    byte[] sndCmd = new byte[512];
                    byte[] sndData = new byte[2048];

                    byte[] recCmd = new byte[512];
                    byte[] recData = new byte[2048];
                    byte[] recPacket = new byte[4000];

                    ushort lengthRecData = 0;
                    ushort m_sequenceNumber = 0;
                    uint totalLengthReceiveData = 0;
                    uint m_checkSum = 0;
                    int nLength = 0;
                    uint tmpReceiveDataLength = 0;

                    // Data is written to the writer's BaseStream, which is fs, so no text encoding
                    // touches the bytes; fs is closed in the finally.
                    StreamWriter sw = new StreamWriter(fs);
                    Stream stream = sw.BaseStream;

                    NetworkStream netStream = m_TcpClient.GetStream();
                    netStream.ReadTimeout = mTimeout;

                    Array.Clear(sndCmd, 0, sndCmd.Length);
                    sndCmd = Encoding.ASCII.GetBytes("DL_MLCLAD");

                    Array.Clear(sndData, 0, sndData.Length);
                    // The request has no data part, with zeros for the total, the counter and the
                    // data length.
                    nLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, sndData, 0, 0, 0);

                    netStream.Write(sndPacket, 0, nLength);

                    if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                    {
                        m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalLengthReceiveData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                        // Data starts only when the first reply echoes DL_MLCLAD and reports a
                        // non-zero total length.
                        if ((string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "DL_MLCLAD") == 0) && (totalLengthReceiveData != 0))
                        {
                            stream.Write(recData, 0, m_sequenceNumber);
                            tmpReceiveDataLength = tmpReceiveDataLength + m_sequenceNumber;

                            // If the first packet already holds the whole file, no ACK is sent and
                            // the loop below never runs.
                            if (tmpReceiveDataLength == totalLengthReceiveData)
                            {
                                bEOF = true;
                            }
                            else m_common.CmdACK(netStream);

                            // Example: a 3000-byte file arriving as 2048 and 952 bytes gets one
                            // ACK after the 2048, and the loop ends when the count hits 3000.
                            while (!bEOF)
                            {
                                if (tmpReceiveDataLength >= totalLengthReceiveData) break;

                                if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                                {
                                    // Each parse replaces totalLengthReceiveData, so the end
                                    // checks use the total from the latest reply.
                                    m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalLengthReceiveData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                                    // An ACK carrying a zero total stops the loop without further
                                    // writes.
                                    if ((string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ACK") == 0) && (totalLengthReceiveData == 0))
                                    {
                                        break;
                                    }
                                    else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "DL_MLCLAD") == 0)
                                    {
                                        tmpReceiveDataLength = tmpReceiveDataLength + m_sequenceNumber;

                                        stream.Write(recData, 0, m_sequenceNumber);

                                        // The greater-or-equal test also stops the loop when a
                                        // packet pushes the count past the announced total.
                                        if (tmpReceiveDataLength >= totalLengthReceiveData)
                                        {
                                            bEOF = true;
                                            break;
                                        }

                                        m_common.CmdACK(netStream);
                                    }
                                    else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                                    {
                                        // An ERR during the transfer ends the loop with the
                                        // controller's code; the bytes already written stay in the
                                        // file.
                                        nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                                        break;
                                    }
                                    else
                                    {
                                        nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    nRet = -99;
                                    break;
                                }
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ACK") == 0)
                        {
                            // An ACK as the first reply means there is no data; the file stays
                            // empty and the result stays 0.
                            bEOF = true;
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                        {
                            nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                        }
                        else
                        {
                            nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                if (fs != null) fs.Close();

                CMDSemaphore.Release();
            }

            return nRet;
        }

        #endregion

        #region Upload_MLC_File_For_LCM

        /// <summary>
        /// Uploads a local file with UL_MLCLCM. It follows the same steps as the LAD upload: a
        /// running check before starting, an announcement answered by ACK, 3000-byte chunks each
        /// followed by a reply, and a stop with API_RET_WORKING whenever a reply sets m_bRunning.
        /// An empty file is sent as one zero-length chunk, and the result comes from a single reply
        /// read after the last chunk.
        /// </summary>
        private int UPLOADMLCFileLCM(string strFileName)
        {
            int nRet = 0;
            int nSequenceLength = 3000;
            FileStream fs = null;

            if ((LocalIP == null) || (RemoteIP == null)) return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;

            bool bRunning;
            bool bAlarm;

            // The status read happens before the semaphore is taken; a running controller gives
            // API_RET_WORKING and any failure returns that failure's code.
            nRet = this.READ_CNCFlag(out bRunning, out bAlarm);

            if (nRet == (int)APIReturnCode.API_RET_SUCCESS)
            {
                if (bRunning) return (int)APIReturnCode.API_RET_WORKING;
            }
            else
            {
                return nRet;
            }

            CommonClass m_common = new CommonClass();

            try
            {
                // Held from here through the final result, so the chunk sequence is never
                // interleaved with other commands on the stream.
                CMDSemaphore.WaitOne();

                FileInfo fi = new FileInfo(strFileName);

                if (!fi.Exists)
                {
                    return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;
                }

                // Opened read-only; the finally closes it on every path once it is set.
                fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read);

                if ((m_TcpClient != null) && (m_TcpClient.Connected))
                {
                    // Becomes true only when every byte has been written to the network, and only
                    // then is the final result read.
                    bool bChange = false;
                    byte[] sndPacket = new byte[4000];
                    byte[] sndCmd = new byte[512];
                    byte[] sndData = new byte[2048];

                    byte[] recCmd = new byte[512];
                    byte[] recData = new byte[2048];
                    byte[] revPacket = new byte[4000];

                    // Length of the open file; it is announced, repeated in each chunk packet and
                    // used to detect the last chunk.
                    long fileLength = fs.Length;
                    uint tmpFileLength = 0;
                    int nReadLength;

                    ushort lengthRecData = 0;
                    ushort m_sequenceNumber = 0;
                    uint totalLengthReceiveData = 0;
                    uint m_checkSum = 0;
                    int nLength = 0;

                    StreamReader sr = new StreamReader(fs);
                    Stream stream = sr.BaseStream;
                    NetworkStream netStream = m_TcpClient.GetStream();
                    netStream.ReadTimeout = mTimeout;

                    Array.Clear(sndCmd, 0, sndCmd.Length);
                    sndCmd = Encoding.ASCII.GetBytes("UL_MLCLCM");

                    Array.Clear(sndData, 0, sndData.Length);
                    // Announcement data is the length as decimal text, for example "4500" for a
                    // 4500-byte file.
                    sndData = Encoding.ASCII.GetBytes(fileLength.ToString());

                    nLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, sndData, (uint)fileLength, totalLengthReceiveData, (ushort)sndData.Length);
                    netStream.Write(sndPacket, 0, nLength);

                    if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                    {
                        m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalLengthReceiveData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                        // Only an ACK starts the chunk loop; ERR returns the controller's code and
                        // any other name returns API_RET_RETURN_CMD_ERR.
                        if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ACK") == 0)
                        {
                            int nCommand = 0;

                            // 프로그램이 비어있는경우 처리로직
                            if (fileLength == 0)
                            {
                                nLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, revPacket, (uint)0, (uint)nCommand, (ushort)0);
                            }

                            while (!bChange)
                            {
                                // Example: a 4500-byte file goes out as chunk 0 with 3000 bytes
                                // and chunk 1 with 1500 bytes; after the second, tmpFileLength
                                // equals 4500 and the loop ends.
                                nReadLength = ((fileLength - tmpFileLength) < nSequenceLength) ? (int)(fileLength - tmpFileLength) : nSequenceLength;

                                stream.Read(revPacket, 0, nReadLength);
                                nLength = m_common.MakePacket(sndPacket, sndCmd, (ushort)sndCmd.Length, revPacket, (uint)fileLength, (uint)nCommand++, (ushort)nReadLength);

                                netStream.Write(sndPacket, 0, nLength);
                                // Counted after the write, so the comparison below sees the total
                                // including this chunk.
                                tmpFileLength = tmpFileLength + (uint)nReadLength;

                                if (tmpFileLength == fileLength)
                                {
                                    bChange = true;
                                    break;
                                }

                                // One reply per chunk except the last; a short or empty read stops
                                // the upload with API_RET_NETWORK_TRANSFER.
                                if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                                {
                                    m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalLengthReceiveData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                                    if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ACK") == 0)
                                    {
                                        // An ACK goes on to the running check below, which stops the upload.
                                    }
                                    else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                                    {
                                        nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                                        break;
                                    }
                                    else
                                    {
                                        nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }

                                // The flag comes from the reply just parsed; a running controller
                                // stops the upload before the next chunk and skips the final
                                // result read.
                                if (m_bRunning)
                                {
                                    nRet = (int)APIReturnCode.API_RET_WORKING;
                                    break;
                                }
                            }

                            // After the last chunk one reply is read as the result. Any name other
                            // than UL_MLCLCM or ERR leaves nRet at the API_RET_SUCCESS value it
                            // got from the status check.
                            if (bChange)
                            {
                                if (netStream.Read(sndPacket, 0, 4000) > MinPacketSize)
                                {
                                    m_common.ParsePacket(sndPacket, recCmd, ref lengthRecData, recData, ref totalLengthReceiveData, ref m_checkSum, ref m_sequenceNumber, out mAlarm, out mResetAct, out m_bRunning);

                                    // The final result comes under the UL_MLCLCM command name
                                    // or as ERR.
                                    if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "UL_MLCLCM") == 0 || string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                                    {
                                        nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                                    }
                                }
                                else
                                {
                                    nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                }
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(recCmd, 0, lengthRecData), "ERR") == 0)
                        {
                            nRet = Convert.ToInt32(Encoding.ASCII.GetString(recData, 0, m_sequenceNumber));
                        }
                        else
                        {
                            nRet = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        nRet = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Exceptions from the file, the stream or the number parse all end here; the
                // finally then closes fs and releases the semaphore.
                nRet = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                if (fs != null) fs.Close();

                CMDSemaphore.Release();
            }

            return nRet;
        }

        #endregion

        #endregion
    }
}
