/*
 * Reads and writes a machine controller's work-offset coordinates, and reads its motion, feed and
 * spindle values, tool data and macro variables, over the class's open TCP connection; one method
 * only builds the offset labels in memory. Most network methods check their inputs and hold
 * CMDSemaphore for the whole request and reply, so only one command exchange runs on the stream at
 * a time. Each builds a short binary payload, frames it with MakePacket under an ASCII command
 * name and writes it. Replies are matched by name: the command name carries data, "ACK"
 * acknowledges, and "ERR" carries an error number as ASCII text. Large replies come in chunks
 * joined in a 16 KB buffer, with CmdACK sent between chunks; the coordinate write sends chunks of
 * at most 2048 bytes and waits for an ACK between them. Every ParsePacket call also refreshes the
 * shared mAlarm, mResetAct and m_bRunning fields.
 */
using System;
using System.Net.Sockets;
using System.Management;
using System.Text;
using System.Diagnostics;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        // with ICNCInfo

        public int READ_GPOSITION_Title(out string[] GPOSITION_Title)
        {
            // Builds all 70 labels in memory with no network exchange, so the result is always 0.
            int retval = 0;
            int i = 0;
            int j = 0;
            int first_nErrNo = 0;
            GPOSITION_Title = new string[70];

            // The running number starts at 54, so the first six labels come out G54 to G59.
            first_nErrNo = 54;

            for (i = 0; i <= 69; i++)
            {
                // At the seventh entry the counter restarts at 1 and the label format changes: i =
                // 6 gives G54P01, i = 7 gives G54P02, and so on up to i = 69, which gives G54P64.
                if (i == 6)
                {
                    first_nErrNo = 1;
                }
                if (i < 6)
                {
                    GPOSITION_Title[j] = "G" + first_nErrNo;
                }
                else
                {
                    // D2 pads to two digits, so 1 becomes 01; the highest value reached is 64.
                    GPOSITION_Title[j] = "G54P" + first_nErrNo.ToString("D2");
                }
                first_nErrNo++;
                // j advances in step with i, so each label lands at the same index as the loop
                // counter.
                j++;
            }

            return retval;
        }

        /// <summary>
        /// 각 Channel별로 좌표계정보를 가져온다.
        /// </summary>
        /// <param name="Channel"></param>
        /// <param name="Unit"></param>
        /// <param name="CoordArray"></param>
        /// <returns></returns>
        public int READ_Offset_Coord(UInt16 Channel, UInt16 Unit, out double[] CoordArray)
        {
            // Returns 0 on success, -1 when either address is unset, and otherwise an
            // APIReturnCode value or an error number taken from an ERR reply.
            int retval = 0;
            bool bAckFlag = false;
            UInt16 StructLength = 0;
            // Unit size 1 is sent in the request, and the decoding step divides the received byte
            // total by it and by 8, the size of a double.
            UInt16 iUnitSize = 1;
            // Stays null on every path that does not reach the decoding step, so callers must
            // check the return value before they use the array.
            CoordArray = null;

            // The caller's channel is replaced by 0, so every request carries channel 0 whatever
            // was passed in.
            Channel = 0;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            // Only units 0 and 1 are accepted.
            if (Unit > 1)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            // A fresh CommonClass supplies the framing helpers (MakePacket, ReadPacket,
            // ParsePacket, CmdACK) for this one exchange.
            CommonClass SvsLib = new CommonClass();

            try
            {
                // The semaphore is taken inside the try, so the finally block releases it on every
                // exit, including the early RETURN_NULL return below. It keeps this request and
                // reply from interleaving with another command on the same stream.
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCMD = "R_GPOSITION";
                    byte[] TxBuffer = new byte[4000];
                    byte[] tempCMD = new byte[512];
                    byte[] tempPayload = new byte[2048];
                    byte[] tempAckNack = new byte[512];
                    byte[] tempRetPayload = new byte[2048];
                    // Holds a reply that arrives in several packets. 16384 bytes hold at most 2048
                    // doubles; a larger reply makes Array.Copy throw, and the catch reports that
                    // as NETWORK_CONNECT_ERR.
                    byte[] RetPayload = new byte[16384];
                    UInt16 tempLength = 0;
                    UInt16 PayloadLength = 0;
                    UInt32 TotalLength = 0;
                    UInt32 Offset = 0;
                    int length = 0;
                    UInt32 parmLength = 0;

                    int iLength = 0;

                    NetworkStream ns = m_TcpClient.GetStream();

                    // mTimeout sets how long each blocking read on this stream waits.
                    ns.ReadTimeout = mTimeout;
                    Array.Clear(tempCMD, 0, tempCMD.Length);
                    tempCMD = System.Text.Encoding.ASCII.GetBytes(strCMD);				/*GPOSITION INFO*/

                    // The request payload is 8 bytes, each field a 2-byte value in machine byte
                    // order: channel, unit, a struct count of 0 and a unit size of 1.
                    Array.Clear(tempPayload, 0, tempPayload.Length);
                    Array.Copy(System.BitConverter.GetBytes(Channel), 0, tempPayload, PayloadLength, 2);			/*채널번호*/
                    PayloadLength += 2;
                    Array.Copy(System.BitConverter.GetBytes(Unit), 0, tempPayload, PayloadLength, 2);			/*Unit번호*/
                    PayloadLength += 2;
                    Array.Copy(System.BitConverter.GetBytes(StructLength), 0, tempPayload, PayloadLength, 2);			/*구조체 개수*/
                    PayloadLength += 2;
                    Array.Copy(System.BitConverter.GetBytes(iUnitSize), 0, tempPayload, PayloadLength, 2);	/*단위사이즈*/
                    PayloadLength += 2;

                    // The two zero arguments sit where the chunked write passes the total data
                    // size and the chunk number, so a single-packet request leaves both at 0. The
                    // returned value is the length of the framed packet to write.
                    length = SvsLib.MakePacket(TxBuffer, tempCMD, (ushort)tempCMD.Length, tempPayload, 0, 0, PayloadLength);
                    ns.Write(TxBuffer, 0, length);
                    // A packet of 18 bytes or fewer is treated as no reply and mapped to TIMEOUT.
                    // Each packet is read whole, however many reads it arrives in.
                    if (SvsLib.ReadPacket(ns, ref TxBuffer) > MinPacketSize)
                    {
                        // Besides splitting the reply into name, payload and length fields, each
                        // parse overwrites the shared mAlarm, mResetAct and m_bRunning fields with
                        // the values in this packet.
                        SvsLib.ParsePacket(TxBuffer, tempAckNack, ref tempLength, tempRetPayload, ref TotalLength, ref parmLength, ref PayloadLength, out mAlarm, out mResetAct, out m_bRunning);

                        // A reply named after the command with a non-zero TotalLength carries
                        // data. TotalLength is the size of the whole answer, and PayloadLength is
                        // the size of this packet's part.
                        if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), strCMD) == 0 && TotalLength != 0)	/*명령어 ACK*/
                        {
                            Array.Copy(tempRetPayload, 0, RetPayload, Offset, PayloadLength);
                            Offset += PayloadLength;
                            // When the first packet already holds everything, no ACK is sent;
                            // otherwise CmdACK asks for the next chunk. Example: TotalLength 3000
                            // with a first chunk of 2048 bytes leaves Offset at 2048, so one ACK
                            // goes out and the loop waits for the remaining 952 bytes.
                            if (Offset == TotalLength)
                                bAckFlag = true;
                            else
                                SvsLib.CmdACK(ns);

                            // Each further packet is matched by name. A bare ACK with TotalLength
                            // 0 ends the transfer early, the command name appends another chunk,
                            // ERR carries an error number, and any other name is a command error.
                            while (!bAckFlag && Offset < TotalLength)
                            {
                                if (SvsLib.ReadPacket(ns, ref TxBuffer) > MinPacketSize)
                                {
                                    SvsLib.ParsePacket(TxBuffer, tempAckNack, ref tempLength, tempRetPayload, ref TotalLength, ref parmLength, ref PayloadLength, out mAlarm, out mResetAct, out m_bRunning);

                                    // This exit leaves retval at 0, so the bytes gathered so far
                                    // are still decoded below.
                                    if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ACK") == 0 && TotalLength == 0)
                                        break;
                                    else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), strCMD) == 0)
                                    {
                                        // Chunks are appended in arrival order, and Offset is both
                                        // the write position and the running byte count.
                                        Array.Copy(tempRetPayload, 0, RetPayload, Offset, PayloadLength);
                                        Offset += PayloadLength;
                                        if (Offset < TotalLength)
                                            SvsLib.CmdACK(ns);
                                        else
                                        {
                                            bAckFlag = true;
                                            break;
                                        }
                                    }
                                    else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ERR") == 0)				/*명령어 ERROR*/
                                    {
                                        // The ERR payload is the error number as ASCII text. A
                                        // payload that does not parse as a number makes Convert
                                        // throw, and the catch then returns NETWORK_CONNECT_ERR.
                                        retval = Convert.ToInt32(Encoding.ASCII.GetString(tempRetPayload, 0, PayloadLength));
                                        break;
                                    }
                                    else                                                                         /*수신 Response 없음*/
                                    {
                                        retval = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A short or missing packet partway through ends the transfer
                                    // with a transfer error, and any partial data is discarded.
                                    retval = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ACK") == 0)				/*명령어 ACK*/
                        {
                            // A plain ACK to the request means the controller has nothing to send.
                            // Offset stays 0, so the check below returns RETURN_NULL.
                            bAckFlag = true;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ERR") == 0)				/*명령어 ERROR*/
                        {
                            retval = Convert.ToInt32(Encoding.ASCII.GetString(tempRetPayload, 0, PayloadLength));
                        }
                        else                                                                         /*수신 Response 없음*/
                        {
                            retval = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        retval = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;      /*TIMEOUT*/
                    }

                    // This test runs before retval is checked, so any outcome that gathered no
                    // bytes, including an ERR reply or a timeout on the first reply, is reported
                    // as RETURN_NULL.
                    if (Offset == 0)
                        return (int)APIReturnCode.API_RET_RETURN_NULL;

                    if (retval == 0)
                    {
                        // Offset bytes become Offset / 8 doubles, so 48 bytes give 6 values;
                        // integer division drops any trailing remainder under 8 bytes.
                        length = (int)Offset / iUnitSize / 8;
                        CoordArray = new double[length];

                        for (int i = 0; i < length; i++)
                        {
                            // BitConverter reads in machine byte order, the same order used to
                            // write the request fields.
                            CoordArray[i] = BitConverter.ToDouble(RetPayload, iLength);
                            iLength += 8;
                        }
                    }
                }
                else
                {
                    // No open connection, so nothing is sent.
                    retval = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Any exception in the exchange is reported as a connection error, whether it
                // comes from a stream failure, a bad ERR payload or an oversized reply.
                retval = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return retval;

        }


        /// <summary>
        /// 각 Channel별로 좌표계정보를 설정한다.
        /// </summary>
        /// <param name="Channel"></param>
        /// <param name="Unit"></param>
        /// <param name="CoordArray"></param>
        /// <returns></returns>
        public int WRITE_Offset_Coord(UInt16 Channel, UInt16 Unit, double[] CoordArray)
        {
            // Besides the limit noted, each chunk is copied into tempPayload, which holds 2048
            // bytes, so any value above 2048 also makes that copy throw.
            int iLocalSize = 2048;  // 반드시 4000 이하로 설정할 것.
            int retval = 0;
            // Set once the last chunk has been written; only then is the final result reply read.
            bool bAckFlag = false;
            UInt16 StructLength = 0;
            UInt16 iUnitSize = 1;

            Byte[] tempData = null;

            // As in the read, the channel sent is always 0.
            Channel = 0;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            // A null array is refused before any network work. An empty array passes and is sent
            // as a zero-length transfer.
            if (Unit > 1 || CoordArray == null)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            CommonClass SvsLib = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCMD = "W_GPOSITION";
                    byte[] TxBuffer = new byte[4000];
                    byte[] tempCMD = new byte[512];
                    byte[] tempPayload = new byte[2048];
                    byte[] tempAckNack = new byte[512];
                    byte[] tempRetPayload = new byte[2048];
                    byte[] RetPayload = new byte[16384];
                    UInt16 tempLength = 0;
                    UInt16 PayloadLength = 0;
                    UInt32 TotalLength = 0;
                    UInt32 Offset = 0;
                    int length = 0;
                    UInt32 parmLength = 0;

                    UInt32 TotalSize;
                    uint W_Length;
                    UInt16 wArrayCount;

                    NetworkStream ns = m_TcpClient.GetStream();

                    ns.ReadTimeout = mTimeout;

                    // Each double takes 8 bytes, so 300 values give 2400. Buffer.BlockCopy copies
                    // the raw in-memory bytes, so the values go out in machine byte order.
                    TotalSize = (UInt32)(CoordArray.Length * 8);
                    tempData = new byte[TotalSize];
                    Buffer.BlockCopy(CoordArray, 0, tempData, 0, (int)TotalSize);

                    Array.Clear(tempCMD, 0, tempCMD.Length);
                    tempCMD = System.Text.Encoding.ASCII.GetBytes(strCMD);				/*GPOSITION INFO*/

                    // The announcement payload is 14 bytes: channel, unit, element count, struct
                    // size 0 and unit size 1 (2 bytes each), then the 4-byte total byte count.
                    Array.Clear(tempPayload, 0, tempPayload.Length);
                    Array.Copy(System.BitConverter.GetBytes(Channel), 0, tempPayload, PayloadLength, 2);			/*채널번호*/
                    PayloadLength += 2;
                    Array.Copy(System.BitConverter.GetBytes(Unit), 0, tempPayload, PayloadLength, 2);			/*Unit번호*/
                    PayloadLength += 2;

                    // The count is cast to 16 bits, so it matches the array length only for arrays
                    // of up to 65535 values.
                    wArrayCount = (UInt16)CoordArray.Length;
                    Array.Copy(System.BitConverter.GetBytes(wArrayCount), 0, tempPayload, PayloadLength, 2);			/*구조체 개수*/
                    PayloadLength += 2;
                    Array.Copy(System.BitConverter.GetBytes(StructLength), 0, tempPayload, PayloadLength, 2);			/*구조체 크기*/
                    PayloadLength += 2;
                    Array.Copy(System.BitConverter.GetBytes(iUnitSize), 0, tempPayload, PayloadLength, 2);			/*단위사이즈*/
                    PayloadLength += 2;
                    Array.Copy(System.BitConverter.GetBytes(TotalSize), 0, tempPayload, PayloadLength, 4);  /*전송 SIZE*/
                    PayloadLength += 4;

                    // This first packet only announces the transfer. The coordinate bytes follow
                    // in separate chunks once the controller answers ACK.
                    length = SvsLib.MakePacket(TxBuffer, tempCMD, (ushort)tempCMD.Length, tempPayload, 0, 0, PayloadLength);
                    ns.Write(TxBuffer, 0, length);

                    // A single Read takes whatever has arrived, up to 4000 bytes, rather than
                    // using ReadPacket as the read methods do. A direct read that times out throws
                    // an IOException, and the catch maps that to NETWORK_CONNECT_ERR.
                    if (ns.Read(TxBuffer, 0, 4000) > MinPacketSize)
                    {
                        SvsLib.ParsePacket(TxBuffer, tempAckNack, ref tempLength, tempRetPayload, ref TotalLength, ref parmLength, ref PayloadLength, out mAlarm, out mResetAct, out m_bRunning);

                        // Only a plain ACK starts the data phase. A reply carrying the command
                        // name here falls through to the command error branch.
                        if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ACK") == 0)           /*명령어 ACK*/
                        {
                            // The chunk sequence number starts at 0 and is incremented after each
                            // chunk is framed.
                            ushort wNo = 0;

                            while (!(bAckFlag))
                            {
                                // The chunk size is the smaller of the bytes left and iLocalSize.
                                // For 2400 bytes, chunk 0 carries 2048 and chunk 1 carries 352. An
                                // empty array gives one chunk of 0 bytes, and the loop ends at
                                // once because Offset already equals the length.
                                if (tempData.Length - Offset < iLocalSize)
                                    W_Length = (uint)(tempData.Length - Offset);
                                else W_Length = (uint)iLocalSize;

                                Array.Clear(tempPayload, 0, tempPayload.Length);
                                Array.Copy(tempData, Offset, tempPayload, 0, W_Length);		/*Trace 데이터*/

                                // Each chunk packet carries the total data size and its sequence
                                // number in the two fields the announcement left at 0.
                                length = SvsLib.MakePacket(TxBuffer, tempCMD, (UInt16)tempCMD.Length, tempPayload, (uint)tempData.Length, (uint)wNo++, (ushort)W_Length);
                                ns.Write(TxBuffer, 0, length);

                                Offset += W_Length;
                                // After the last chunk the loop exits without waiting for a
                                // per-chunk ACK. The reply to that chunk is read below as the
                                // final result.
                                if (Offset == tempData.Length)
                                {
                                    bAckFlag = true;
                                    break;
                                }

                                // Every chunk except the last must be acknowledged before the next
                                // one is sent.
                                if (ns.Read(TxBuffer, 0, 4000) > MinPacketSize)
                                {
                                    SvsLib.ParsePacket(TxBuffer, tempAckNack, ref tempLength, tempRetPayload, ref TotalLength, ref parmLength, ref PayloadLength, out mAlarm, out mResetAct, out m_bRunning);

                                    // On ACK the loop continues with the next chunk.
                                    if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ACK") == 0)           /*명령어 ACK*/
                                    {
                                    }
                                    else
                                    {
                                        if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ERR") == 0)           /*명령어 ERROR*/
                                        {
                                            // An ERR mid-transfer stops sending; the remaining
                                            // chunks are never written, and the controller's error
                                            // number is returned.
                                            retval = Convert.ToInt32(Encoding.ASCII.GetString(tempRetPayload, 0, PayloadLength));
                                            break;
                                        }
                                        else
                                        {
                                            // Any other reply name also stops the transfer and is
                                            // reported as a command error.
                                            retval = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // A short or missing reply between chunks ends the write with
                                    // a transfer error.
                                    retval = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }

                            }

                            // Reached only when every byte was sent. An ERR, command error or
                            // short read inside the loop has already set retval and skips this.
                            if (bAckFlag)
                            {
                                if (ns.Read(TxBuffer, 0, 4000) > MinPacketSize)
                                {
                                    SvsLib.ParsePacket(TxBuffer, tempAckNack, ref tempLength, tempRetPayload, ref TotalLength, ref parmLength, ref PayloadLength, out mAlarm, out mResetAct, out m_bRunning);
                                    // The final reply, named after the command, carries the result
                                    // number as ASCII text. Any other name leaves retval at 0.
                                    if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), strCMD) == 0)
                                    {
                                        retval = Convert.ToInt32(Encoding.ASCII.GetString(tempRetPayload, 0, PayloadLength));
                                    }

                                    // A zero result while m_bRunning is true is returned as 1
                                    // instead of 0; m_bRunning was just refreshed by the parse
                                    // above. If the final reply is too short to parse, retval
                                    // stays 0 and m_bRunning keeps its earlier value.
                                    if (retval == 0 && m_bRunning)
                                        retval = 1;
                                }
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ERR") == 0)				/*명령어 ERROR*/
                        {
                            retval = Convert.ToInt32(Encoding.ASCII.GetString(tempRetPayload, 0, PayloadLength));
                        }
                        else                                                                         /*수신 Response 없음*/
                        {
                            retval = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        retval = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;      /*TIMEOUT*/
                    }
                }
                else
                {
                    retval = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Any exception during the write, including a timeout on a direct Read, becomes
                // NETWORK_CONNECT_ERR.
                retval = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return retval;
        }


        /// <summary>
        /// NC 모션 정보를 요구한다.
        /// </summary>
        /// <param name="Channel"></param>
        /// <param name="Unit"></param>
        /// <param name="iSpSpeed"></param>
        /// <param name="iFeed"></param>
        /// <param name="iLoad"></param>
        /// <param name="iActSpeed"></param>
        /// <param name="iActFeed"></param>
        /// <param name="iDwellTime"></param>
        /// <param name="iMCutter"></param>
        /// <param name="iCutterLib"></param>
        /// <param name="iCmdCutter"></param>
        /// <param name="iStandbyCutter"></param>
        /// <param name="iStandbyCast"></param>
        /// <param name="iDData"></param>
        /// <param name="iHData"></param>
        /// <param name="iTData"></param>
        /// <param name="iMData"></param>
        /// <param name="iSpeedF"></param>
        /// <param name="iSpeedRPD"></param>
        /// <param name="iSpeedS"></param>
        /// <param name="iSpeedJOG"></param>
        /// <param name="iSpeedMPG"></param>
        /// <returns></returns>
        public int READ_NCMOTION(UInt16 Channel, UInt16 Unit, out UInt32 iSpSpeed, out double iFeed, out Int16 iLoad, out UInt32 iActSpeed, out double iActFeed,
                                out UInt32 iDwellTime, out Int16 iMCutter, out UInt16 iCutterLib, out UInt16 iCmdCutter, out UInt16 iStandbyCutter, out UInt16 iStandbyCast,
                                out UInt16 iDData, out UInt16 iHData, out UInt16 iTData, out UInt16 iMData, out Char[] GGroup, 
                                out UInt16 iSpeedF, out UInt16 iSpeedRPD, out UInt16 iSpeedS, out double iSpeedJOG, out UInt16 iSpeedMPG)
        {
            // Every out value is zeroed first, and GGroup is a 20-char array of zeros, so callers
            // see zeros on any failed or empty reply.
            int retval = 0;

            iSpSpeed = 0;
            iFeed = 0;
            iLoad = 0;
            iActSpeed = 0;
            iActFeed = 0;
            iDwellTime = 0;
            iMCutter = 0;
            iCutterLib = 0;
            iCmdCutter = 0;
            iStandbyCutter = 0;
            iStandbyCast = 0;
            iDData = 0;
            iHData = 0;
            iTData = 0;
            iMData = 0;
            iSpeedF = 0;
            iSpeedRPD = 0;
            iSpeedS = 0;
            iSpeedJOG = 0;
            iSpeedMPG = 0;
            GGroup = new Char[20];
            // The channel sent is always 0, whatever the caller passed.
            Channel = 0;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            if (Unit > 1)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            CommonClass SvsLib = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCMD = "R_NCMOTION";
                    byte[] TxBuffer = new byte[4000];
                    byte[] tempCMD = new byte[512];
                    byte[] tempPayload = new byte[2048];
                    byte[] tempAckNack = new byte[512];
                    byte[] tempRetPayload = new byte[2048];
                    UInt16 tempLength = 0;
                    UInt16 PayloadLength = 0;
                    UInt32 TotalLength = 0;
                    UInt32 parmLength = 0;
                    int Start_offset = 0;

                    NetworkStream ns = m_TcpClient.GetStream();

                    ns.ReadTimeout = mTimeout;
                    Array.Clear(tempCMD, 0, tempCMD.Length);
                    tempCMD = System.Text.Encoding.ASCII.GetBytes(strCMD);								/*Motion INFO*/

                    // The request payload is channel then unit, 2 bytes each.
                    Array.Clear(tempPayload, 0, tempPayload.Length);
                    Array.Copy(System.BitConverter.GetBytes(Channel), 0, tempPayload, PayloadLength, 2);	/*채널번호*/
                    PayloadLength += 2;
                    Array.Copy(System.BitConverter.GetBytes(Unit), 0, tempPayload, PayloadLength, 2);		/*Unit번호*/
                    PayloadLength += 2;

                    // Start_offset holds the framed request length here, and is reused as the read
                    // cursor once a reply arrives.
                    Start_offset = SvsLib.MakePacket(TxBuffer, tempCMD, (ushort)tempCMD.Length, tempPayload, 0, 0, PayloadLength);
                    ns.Write(TxBuffer, 0, Start_offset);

                    // One Read of up to 4000 bytes must hold the whole reply, because the fields
                    // below are taken straight from TxBuffer.
                    if (ns.Read(TxBuffer, 0, 4000) > MinPacketSize)
                    {
                        SvsLib.ParsePacket(TxBuffer, tempAckNack, ref tempLength, tempRetPayload, ref TotalLength, ref parmLength, ref PayloadLength, out mAlarm, out mResetAct, out m_bRunning);

                        if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), strCMD) == 0)           /*명령어 ACK*/
                        {
                            // Fields are decoded from TxBuffer itself, starting just past the
                            // header and the echoed command name, not from tempRetPayload. The
                            // layout is 84 bytes in machine byte order: 30 bytes of speed, feed,
                            // load, actual and dwell values, nine 2-byte tool and D/H/T/M fields,
                            // the 20-byte G group block, three 2-byte speeds, an 8-byte JOG speed
                            // and a 2-byte MPG speed.
                            Start_offset = CommonClass.HEADER_SIZE + tempCMD.Length;

                            // An empty data reply returns RETURN_NULL with all outputs still zero,
                            // and the finally block still releases the semaphore.
                            if (PayloadLength == 0)
                                return (int)APIReturnCode.API_RET_RETURN_NULL;

                            iSpSpeed = BitConverter.ToUInt32(TxBuffer, Start_offset); /*Spindle Speed*/
                            Start_offset += 4;
                            iFeed = BitConverter.ToDouble(TxBuffer, Start_offset); /*Feed Rate*/
                            Start_offset += 8;
                            iLoad = BitConverter.ToInt16(TxBuffer, Start_offset); /*Spindle Load*/
                            Start_offset += 2;
                            iActSpeed = BitConverter.ToUInt32(TxBuffer, Start_offset); /*Spindle Speed*/
                            Start_offset += 4;
                            iActFeed = BitConverter.ToDouble(TxBuffer, Start_offset); /*Feed Rate*/
                            Start_offset += 8;
                            iDwellTime = BitConverter.ToUInt32(TxBuffer, Start_offset); /*Dweel Time*/
                            Start_offset += 4;
                            iMCutter = BitConverter.ToInt16(TxBuffer, Start_offset); /*M Cutter*/
                            Start_offset += 2;
                            iCutterLib = BitConverter.ToUInt16(TxBuffer, Start_offset); /*Cutter Lib*/
                            Start_offset += 2;
                            iCmdCutter = BitConverter.ToUInt16(TxBuffer, Start_offset); /*현재 명령Tool*/
                            Start_offset += 2;
                            iStandbyCutter = BitConverter.ToUInt16(TxBuffer, Start_offset); /*현재 Standby Tool*/
                            Start_offset += 2;
                            iStandbyCast = BitConverter.ToUInt16(TxBuffer, Start_offset); /*현재 Standby Cast*/
                            Start_offset += 2;
                            iDData = BitConverter.ToUInt16(TxBuffer, Start_offset); /*D Data*/
                            Start_offset += 2;
                            iHData = BitConverter.ToUInt16(TxBuffer, Start_offset); /*H Data*/
                            Start_offset += 2;
                            iTData = BitConverter.ToUInt16(TxBuffer, Start_offset); /*T Data*/
                            Start_offset += 2;
                            iMData = BitConverter.ToUInt16(TxBuffer, Start_offset); /*M Data*/
                            Start_offset += 2;
                            // Array.Copy widens each of the 20 bytes into one char with the same
                            // numeric value.
                            Array.Copy(TxBuffer, Start_offset, GGroup, 0, 20);   /*G Group*/
                            Start_offset += 20;
                            iSpeedF = BitConverter.ToUInt16(TxBuffer, Start_offset); /*F Speed 값.*/
                            Start_offset += 2;
                            iSpeedRPD = BitConverter.ToUInt16(TxBuffer, Start_offset); /*rapid override speed */
                            Start_offset += 2;
                            iSpeedS = BitConverter.ToUInt16(TxBuffer, Start_offset); /*S 명령시 모터 요구 출력당 RPM */
                            Start_offset += 2;
                            iSpeedJOG = BitConverter.ToDouble(TxBuffer, Start_offset); /*JOG 이송 Speed*/
                            Start_offset += 8;
                            iSpeedMPG = BitConverter.ToUInt16(TxBuffer, Start_offset); /*MPG 모드 이송 Speed*/
                            Start_offset += 2;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ERR") == 0)				/*명령어 ERROR*/
                        {
                            // The ERR payload is parsed as an ASCII number. A non-numeric payload
                            // throws, and the catch below returns -999.
                            retval = Convert.ToInt32(Encoding.ASCII.GetString(tempRetPayload, 0, PayloadLength));
                        }
                        else                                                                         /*수신 Response 없음*/
                        {
                            // Any other reply name is a command error, and all outputs stay zero.
                            retval = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        // A reply no longer than MinPacketSize counts as a timeout.
                        retval = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;      /*TIMEOUT*/
                    }
                }
                else
                {
                    retval = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Unlike the coordinate and tool reads, any exception here returns -999 rather
                // than NETWORK_CONNECT_ERR.
                retval = -999;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return retval;

        }

        /// <summary>
        /// 실제 이송/주축속도 및 지정 속도/ 이송 (오버라이드 포함)을 읽어낸다.
        /// </summary>
        /// <param name="Channel"></param>
        /// <param name="Unit"></param>
        /// <param name="OvFeed"></param>
        /// <param name="OvSpindle"></param>
        /// <param name="ActFeed"></param>
        /// <param name="ActSpindle"></param>
        /// <returns></returns>
        public int READ_feed_spindle(UInt16 Channel, UInt16 Unit, out double OvFeed, out UInt32 OvSpindle, out double ActFeed, out UInt32 ActSpindle)
        {
            // The exchange is the same single-reply pattern as READ_NCMOTION, with a 24-byte
            // answer.
            int retval = 0;

            OvFeed = 0;
            OvSpindle = 0;
            ActFeed = 0;
            ActSpindle = 0;
            // The channel sent is always 0.
            Channel = 0;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            if (Unit > 1)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            CommonClass SvsLib = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCMD = "R_FEED_SPINDLE";
                    byte[] TxBuffer = new byte[4000];
                    byte[] tempCMD = new byte[512];
                    byte[] tempPayload = new byte[2048];
                    byte[] tempAckNack = new byte[512];
                    byte[] tempRetPayload = new byte[2048];
                    UInt16 tempLength = 0;
                    UInt16 PayloadLength = 0;
                    UInt32 TotalLength = 0;
                    UInt32 parmLength = 0;
                    int Start_offset = 0;

                    NetworkStream ns = m_TcpClient.GetStream();

                    ns.ReadTimeout = mTimeout;
                    Array.Clear(tempCMD, 0, tempCMD.Length);
                    tempCMD = System.Text.Encoding.ASCII.GetBytes(strCMD);								/*Motion INFO*/

                    Array.Clear(tempPayload, 0, tempPayload.Length);
                    Array.Copy(System.BitConverter.GetBytes(Channel), 0, tempPayload, PayloadLength, 2);	/*채널번호*/
                    PayloadLength += 2;
                    Array.Copy(System.BitConverter.GetBytes(Unit), 0, tempPayload, PayloadLength, 2);		/*Unit번호*/
                    PayloadLength += 2;

                    Start_offset = SvsLib.MakePacket(TxBuffer, tempCMD, (ushort)tempCMD.Length, tempPayload, 0, 0, PayloadLength);
                    ns.Write(TxBuffer, 0, Start_offset);

                    // The whole reply must arrive in this one Read, because the values are taken
                    // straight from TxBuffer.
                    if (ns.Read(TxBuffer, 0, 4000) > MinPacketSize)
                    {
                        SvsLib.ParsePacket(TxBuffer, tempAckNack, ref tempLength, tempRetPayload, ref TotalLength, ref parmLength, ref PayloadLength, out mAlarm, out mResetAct, out m_bRunning);

                        if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), strCMD) == 0)           /*명령어 ACK*/
                        {
                            // The wire order puts spindle before feed, override pair first: 4-byte
                            // OvSpindle, 8-byte OvFeed, 4-byte ActSpindle, 8-byte ActFeed. This
                            // differs from the parameter order.
                            Start_offset = CommonClass.HEADER_SIZE + tempCMD.Length;

                            // An empty data reply returns RETURN_NULL with all four outputs at 0.
                            if (PayloadLength == 0)
                                return (int)APIReturnCode.API_RET_RETURN_NULL;

                            OvSpindle = BitConverter.ToUInt32(TxBuffer, Start_offset); /*Spindle Override Speed*/
                            Start_offset += 4;
                            OvFeed = BitConverter.ToDouble(TxBuffer, Start_offset); /*Feed Override Rate*/
                            Start_offset += 8;
                            ActSpindle = BitConverter.ToUInt32(TxBuffer, Start_offset); /*Spindle Actual Speed*/
                            Start_offset += 4;
                            ActFeed = BitConverter.ToDouble(TxBuffer, Start_offset); /*Feed Actual Rate*/
                            Start_offset += 8;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ERR") == 0)				/*명령어 ERROR*/
                        {
                            retval = Convert.ToInt32(Encoding.ASCII.GetString(tempRetPayload, 0, PayloadLength));
                        }
                        else                                                                         /*수신 Response 없음*/
                        {
                            retval = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        retval = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;      /*TIMEOUT*/
                    }
                }
                else
                {
                    retval = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Any exception here returns -999.
                retval = -999;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return retval;

        }

        /// <summary>
        /// 공구 정보를 확인한다.
        /// </summary>
        /// <param name="Unit"></param>
        /// <param name="CutterLength"></param>
        /// <param name="CutterRadius"></param>
        /// <param name="WearLength"></param>
        /// <param name="WearRadius"></param>
        /// <param name="CutterLife"></param>
        /// <param name="CutterMaga"></param>
        /// <returns></returns>
        public int READ_NCCUTTER(UInt16 Unit, out float[] CutterLength, out float[] CutterRadius, out float[] WearLength, out float[] WearRadius, out int[] CutterLife, out Int16[,] CutterMaga)
        {
            int retval = 0;
            bool bAckFlag = false;

            // The output arrays are sized for 100 tools and two rows of 100 magazine entries
            // before any check, so callers get zero-filled arrays on every failure path, including
            // the -1 return.
            CutterLength = new float[100];
            CutterRadius = new float[100];
            WearLength = new float[100];
            WearRadius = new float[100];
            CutterLife = new int[100];
            CutterMaga = new Int16[2, 100];

            if (LocalIP == null || RemoteIP == null)
                return -1;

            // Only units 0 and 1 are accepted.
            if (Unit > 1)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            CommonClass SvsLib = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCMD = "R_NCCUTTER";
                    byte[] TxBuffer = new byte[4000];
                    byte[] tempCMD = new byte[512];
                    byte[] tempPayload = new byte[2048];
                    byte[] tempAckNack = new byte[512];
                    byte[] tempRetPayload = new byte[2048];
                    byte[] RetPayload = new byte[16384];
                    UInt16 tempLength = 0;
                    UInt16 PayloadLength = 0;
                    UInt32 TotalLength = 0;
                    UInt32 Offset = 0;
                    int length;
                    UInt32 parmLength = 0;
                    int iLength = 0;

                    NetworkStream ns = m_TcpClient.GetStream();

                    ns.ReadTimeout = mTimeout;
                    Array.Clear(tempCMD, 0, tempCMD.Length);
                    tempCMD = System.Text.Encoding.ASCII.GetBytes(strCMD);				/*Cutter INFO*/

                    Array.Clear(tempPayload, 0, tempPayload.Length);
                    // The unit is the only request field; this command takes no channel.
                    Array.Copy(System.BitConverter.GetBytes(Unit), 0, tempPayload, 0, 2);			/*유닛번호*/
                    PayloadLength += 2;

                    length = SvsLib.MakePacket(TxBuffer, tempCMD, (ushort)tempCMD.Length, tempPayload, 0, 0, PayloadLength);
                    ns.Write(TxBuffer, 0, length);

                    if (SvsLib.ReadPacket(ns, ref TxBuffer) > MinPacketSize)
                    {
                        SvsLib.ParsePacket(TxBuffer, tempAckNack, ref tempLength, tempRetPayload, ref TotalLength, ref parmLength, ref PayloadLength, out mAlarm, out mResetAct, out m_bRunning);

                        // The multi-packet receive works as in READ_Offset_Coord. The first data
                        // chunk is stored, then each further chunk is ACKed and appended until
                        // Offset reaches TotalLength.
                        if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), strCMD) == 0 && TotalLength != 0)	/*명령어 ACK*/
                        {
                            Array.Copy(tempRetPayload, 0, RetPayload, Offset, PayloadLength);
                            Offset += PayloadLength;
                            if (Offset == TotalLength)
                                bAckFlag = true;
                            else
                                SvsLib.CmdACK(ns);

                            while (!bAckFlag && Offset < TotalLength)
                            {
                                if (SvsLib.ReadPacket(ns, ref TxBuffer) > MinPacketSize)
                                {
                                    SvsLib.ParsePacket(TxBuffer, tempAckNack, ref tempLength, tempRetPayload, ref TotalLength, ref parmLength, ref PayloadLength, out mAlarm, out mResetAct, out m_bRunning);

                                    // A bare ACK with TotalLength 0 stops the loop with retval 0,
                                    // so the bytes so far are decoded and the tail reads as zeros.
                                    if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ACK") == 0 && TotalLength == 0)
                                        break;
                                    else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), strCMD) == 0)
                                    {
                                        Array.Copy(tempRetPayload, 0, RetPayload, Offset, PayloadLength);
                                        Offset += PayloadLength;
                                        if (Offset < TotalLength)
                                            SvsLib.CmdACK(ns);
                                        else
                                        {
                                            bAckFlag = true;
                                            break;
                                        }
                                    }
                                    else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ERR") == 0)				/*명령어 ERROR*/
                                    {
                                        // The ERR payload gives the controller's error number; the
                                        // arrays stay zero-filled.
                                        retval = Convert.ToInt32(Encoding.ASCII.GetString(tempRetPayload, 0, PayloadLength));
                                        break;
                                    }
                                    else                                                                         /*수신 Response 없음*/
                                    {
                                        retval = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    retval = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }
                            }


                        }
                        else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ACK") == 0)				/*명령어 ACK*/
                        {
                            // A plain ACK with no data leaves Offset at 0, which the check below
                            // turns into RETURN_NULL.
                            bAckFlag = true;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ERR") == 0)				/*명령어 ERROR*/
                        {
                            retval = Convert.ToInt32(Encoding.ASCII.GetString(tempRetPayload, 0, PayloadLength));
                        }
                        else                                                                         /*수신 Response 없음*/
                        {
                            retval = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        retval = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;      /*TIMEOUT*/
                    }

                    // No bytes gathered, whatever the reason, returns RETURN_NULL before retval is
                    // checked.
                    if (Offset == 0)
                        return (int)APIReturnCode.API_RET_RETURN_NULL;

                    if (retval == 0)
                    {
                        // Decoding always reads a fixed 2400 bytes: 100 tool records of 20 bytes
                        // (four floats and an int) make 2000, then 200 Int16 magazine values make
                        // 400. Bytes that were never received read as 0 because RetPayload starts
                        // zeroed.
                        for (int i = 0; i < 100; i++)
                        {
                            CutterLength[i] = BitConverter.ToSingle(RetPayload, iLength);
                            iLength += 4;
                            CutterRadius[i] = BitConverter.ToSingle(RetPayload, iLength);
                            iLength += 4;
                            WearLength[i] = BitConverter.ToSingle(RetPayload, iLength);
                            iLength += 4;
                            WearRadius[i] = BitConverter.ToSingle(RetPayload, iLength);
                            iLength += 4;
                            CutterLife[i] = BitConverter.ToInt32(RetPayload, iLength);
                            iLength += 4;
                        }
                        // The first index runs from 0 to 1 by itself, not from the Unit argument,
                        // and all 100 entries of row 0 come before row 1.
                        for (int iUnit = 0; iUnit < 2; iUnit++)
                        {
                            for (int i = 0; i < 100; i++)
                            { 
                                CutterMaga[iUnit, i] = BitConverter.ToInt16(RetPayload, iLength);
                                iLength += 2;
                            }
                        }
                    }
                }
                else
                {
                    retval = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Any exception, including a non-numeric ERR payload, is reported as a connection
                // error.
                retval = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return retval;

        }

        /// <summary>
        /// 매크로변수 개수 정보를 요구한다. (표준 변수지원 개수 포함.)
        /// </summary>
        /// <param name="Channel"></param>
        /// <param name="ExtendMacroCount"></param>
        /// <returns></returns>
        public int READ_Extend_Macro_Count(UInt16 Channel, out UInt16 ExtendMacroCount)
        {
            int retval = 0;
            string RxPacketName = "R_COUNT_MACRO_EXTEND";
            UInt16 TxPayloadLength = 0;
            Byte[] TxPayload = new Byte[4096];
            UInt16 RxpayloadLength = 0;
            Byte[] RxPayload = new Byte[4096];
            Int32 offset = 0;

            ExtendMacroCount = 0;

            // CheckIPSetting takes the place of the inline address test used by the other methods,
            // and any non-zero result is returned as is.
            retval = CheckIPSetting();
            if (retval != 0) return retval;

            try
            {
                Array.Clear(TxPayload, 0, TxPayload.Length);
                TxPayloadLength = 0;
                // The only request field is the 2-byte channel, in machine byte order.
                Array.Copy(BitConverter.GetBytes(Channel), 0, TxPayload, TxPayloadLength, 2); TxPayloadLength += 2;

                // NormalCommand takes the semaphore passed by ref, runs the whole request and
                // reply exchange, and hands back the reply payload.
                retval = NormalCommand(ref CMDSemaphore, RxPacketName, TxPayload, TxPayloadLength, out RxPayload, out RxpayloadLength);

                if (retval == 0)
                {
                    // The first 4 bytes of the reply are a result code that becomes the return
                    // value, and the count follows in the next 2 bytes. A non-zero code is
                    // returned as is, with the count still read.
                    retval = BitConverter.ToInt32(RxPayload, offset); offset += 4;
                    ExtendMacroCount = BitConverter.ToUInt16(RxPayload, offset); offset += 2;
                }
                else
                {
                    // Any failure of the exchange is turned into success with a default count of
                    // 550, so on this path the caller gets 0 and 550 rather than the error.
                    retval = 0;
                    ExtendMacroCount = 550;
                }
            }
            catch
            {
                // Any exception returns -1, for example a reply payload too short for the 6 bytes
                // read above.
                retval = -1;
            }
            return retval;
        }


        /// <summary>
        /// 매크로 변수를 읽는다.
        /// </summary>
        /// <param name="Channel"></param>
        /// <param name="VarType"></param>
        /// <param name="VarIndex"></param>
        /// <param name="VarLength"></param>
        /// <param name="RetArray"></param>
        /// <returns></returns>
        public int READ_MacroVariable(UInt16 Channel, UInt32 VarType, UInt32 VarIndex, UInt32 VarLength, out double[] RetArray)
        {
            int retval = 0;
            bool bAckFlag = false;

            RetArray = null;

            // Each VarType maps the caller's zero-based index to a one-based number in its own
            // block and checks it. Type 0 gives 1 to 50 (count up to 50), type 1 gives 51 to 250
            // (count 1 to 200), type 2 gives 1601 to 1800 (count up to 200) and type 3 gives 10001
            // to 11000 (count up to 500). The last number requested must stay in the block.
            // Example: type 1, index 10, count 5 maps to 61 and ends at 65, within 250.
            switch (VarType)
            {
                case 0: VarIndex++; if (VarIndex <= 0 || VarIndex > 50 || VarLength < 0 || VarLength > 50 || (VarIndex + VarLength - 1) > 50) { retval = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR; } break;
                case 1: VarIndex = VarIndex + 50 + 1; if (VarIndex <= 50 || VarIndex > 250 || VarLength <= 0 || VarLength > 200 || (VarIndex + VarLength - 1) > 250) { retval = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR; } break;
                case 2: VarIndex = VarIndex + 1600 + 1; if (VarIndex <= 1600 || VarIndex > 1800 || VarLength < 0 || VarLength > 200 || (VarIndex + VarLength - 1) > 1800) { retval = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR; } break;
                case 3: VarIndex = VarIndex + 10000 + 1; if (VarIndex <= 10000 || VarIndex > 11000 || VarLength < 0 || VarLength > 500 || (VarIndex + VarLength - 1) > 11000) { retval = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR; } break;
                // Any other type is refused.
                default: retval = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR; break;
            }

            // Parameters are checked before the address test, so a bad range is reported even when
            // no addresses are set, and RetArray stays null.
            if (retval != 0)
                return retval;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            // The array is allocated before the exchange, so on network or controller errors the
            // caller gets VarLength zeros rather than null. A count of 0, allowed for types 0, 2
            // and 3, gives an empty array.
            RetArray = new double[VarLength];
            CommonClass SvsLib = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string strCMD = "R_MACROVAR";
                    byte[] TxBuffer = new byte[4000];
                    byte[] tempCMD = new byte[512];
                    byte[] tempPayload = new byte[2048];
                    byte[] tempAckNack = new byte[512];
                    byte[] tempRetPayload = new byte[2048];
                    byte[] RetPayload = new byte[16384];
                    UInt16 tempLength = 0;
                    UInt16 PayloadLength = 0;
                    UInt32 TotalLength = 0;
                    UInt32 Offset = 0;
                    int length;
                    UInt32 parmLength = 0;

                    int iRetArray = 0;

                    NetworkStream ns = m_TcpClient.GetStream();

                    ns.ReadTimeout = mTimeout;
                    Array.Clear(tempCMD, 0, tempCMD.Length);
                    tempCMD = System.Text.Encoding.ASCII.GetBytes(strCMD);				/*Macro Variable INFO*/

                    Array.Clear(tempPayload, 0, tempPayload.Length);
                    // The payload is 6 bytes: the channel, then the first two BitConverter bytes
                    // of the mapped index and of the count, which are the low 16 bits on a
                    // little-endian machine. Every accepted value is at most 11000, so it fits.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, tempPayload, PayloadLength, 2);			/*채널번호*/
                    PayloadLength += 2;
                    Array.Copy(BitConverter.GetBytes(VarIndex), 0, tempPayload, PayloadLength, 2);			/*변수 Index*/
                    PayloadLength += 2;
                    Array.Copy(BitConverter.GetBytes(VarLength), 0, tempPayload, PayloadLength, 2);			/*변수 개수*/
                    PayloadLength += 2;

                    length = SvsLib.MakePacket(TxBuffer, tempCMD, (ushort)tempCMD.Length, tempPayload, 0, 0, PayloadLength);
                    ns.Write(TxBuffer, 0, length);

                    if (SvsLib.ReadPacket(ns, ref TxBuffer) > MinPacketSize)
                    {
                        SvsLib.ParsePacket(TxBuffer, tempAckNack, ref tempLength, tempRetPayload, ref TotalLength, ref parmLength, ref PayloadLength, out mAlarm, out mResetAct, out m_bRunning);

                        // Chunks are gathered as in the other multi-packet reads: each one after
                        // the first is requested with CmdACK and appended at Offset.
                        if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), strCMD) == 0 && TotalLength != 0)	/*명령어 ACK*/
                        {
                            Array.Copy(tempRetPayload, 0, RetPayload, Offset, PayloadLength);
                            Offset += PayloadLength;
                            if (Offset == TotalLength)
                                bAckFlag = true;
                            else
                                SvsLib.CmdACK(ns);

                            while (!bAckFlag && Offset < TotalLength)
                            {
                                if (SvsLib.ReadPacket(ns, ref TxBuffer) > MinPacketSize)
                                {
                                    SvsLib.ParsePacket(TxBuffer, tempAckNack, ref tempLength, tempRetPayload, ref TotalLength, ref parmLength, ref PayloadLength, out mAlarm, out mResetAct, out m_bRunning);

                                    // An early bare ACK ends the transfer with retval 0, so the
                                    // values gathered are decoded and the rest stay zero.
                                    if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ACK") == 0 && TotalLength == 0)
                                        break;
                                    else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), strCMD) == 0)
                                    {
                                        Array.Copy(tempRetPayload, 0, RetPayload, Offset, PayloadLength);
                                        Offset += PayloadLength;
                                        if (Offset < TotalLength)
                                            SvsLib.CmdACK(ns);
                                        else
                                        {
                                            bAckFlag = true;
                                            break;
                                        }
                                    }
                                    else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ERR") == 0)				/*명령어 ERROR*/
                                    {
                                        // An ERR reply returns the controller's error number, and
                                        // RetArray keeps its zeros.
                                        retval = Convert.ToInt32(Encoding.ASCII.GetString(tempRetPayload, 0, PayloadLength));
                                        break;
                                    }
                                    else                                                                         /*수신 Response 없음*/
                                    {
                                        retval = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    retval = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }
                            }
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ACK") == 0)				/*명령어 ACK*/
                        {
                            // A plain ACK with no data leads to RETURN_NULL below.
                            bAckFlag = true;
                        }
                        else if (String.Compare(Encoding.ASCII.GetString(tempAckNack, 0, tempLength), "ERR") == 0)				/*명령어 ERROR*/
                        {
                            retval = Convert.ToInt32(Encoding.ASCII.GetString(tempRetPayload, 0, PayloadLength));
                        }
                        else                                                                         /*수신 Response 없음*/
                        {
                            retval = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        retval = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;      /*TIMEOUT*/
                    }

                    // No bytes gathered returns RETURN_NULL, even when an error was recorded.
                    if (Offset == 0)
                        return (int)APIReturnCode.API_RET_RETURN_NULL;

                    if (retval == 0)
                    {
                        // Exactly VarLength doubles are decoded, 8 bytes each from the start of
                        // the buffer: at most 500 × 8 = 4000 bytes, well inside RetPayload. A
                        // shorter reply leaves the tail as zeros.
                        for (int i = 0; i < (int)VarLength; i++)
                        {
                            RetArray[i] = BitConverter.ToDouble(RetPayload, iRetArray);
                            iRetArray += 8;
                        }
                    }
                }
                else
                {
                    retval = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Any exception in the exchange becomes NETWORK_CONNECT_ERR, and the finally block
                // releases the semaphore.
                retval = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return retval;
        }
    }
}
