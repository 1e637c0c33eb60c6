/*
 * Writes cutter (nose) table rows to the CNC and reads disk quotas and the program lines at the
 * current or next page over the shared TCP client, holding CMDSemaphore for each whole exchange.
 * Each method builds request packets with CommonClass.MakePacket, writes them to the client's
 * NetworkStream and reads replies through ParsePacket. The reply name decides the path: the
 * command name or ACK continues, ERR carries an ASCII error code, and anything else is a command
 * error. Every parsed reply also refreshes the shared mAlarm, mResetAct and m_bRunning fields. The
 * cutter writers send a short header, wait for ACK, then stream the rows in chunks; the code
 * readers gather chunked compressed replies, acknowledging each with CmdACK, and decode fixed
 * 260-byte records after DecompressData.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net.NetworkInformation;


namespace CNCNetLib
{
    /// <summary>
    /// CNC의 Data를 관리하는 Class로서 Tcp/Ethernet 전용
    /// </summary>
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        /// <summary>
        /// 메모리상의 가공데이터(유효 Nose, R커터종류)를 읽어내어 CNC에 씀
        /// </summary>
        /// <param name="Unit">Inch or mm</param>
        /// <param name="Index">첫번째 유효 Nose번호 (Index +1의 Nose번호 설정가능</param>
        /// <param name="Length">유효 Nose 갯수</param>
        /// <param name="CutterData">N_L_X_Y_IPOS</param>
        /// <returns>정상종료:0, Error:기타</returns>
        public int WRITE_cutter(ushort Unit, 
                                ushort Index, 
                                ushort Length, 
                                double[,] CutterData)
        {
            // Upper bound in bytes for one row-data chunk, also the size of the val and msg
            // buffers; a 5000-byte row stream goes out as 2048, 2048 and 904 bytes.
            int cmdStreamSplit  = 2 * 1024;       // 패킷 응답, 송/수신 데이터 크기
            int iErr            = 0;
            bool bComplete      = false;
            byte[] CutterStream = null;
            ushort CutterCount  = 0;
            ushort cutterItemNo = 0;
            // Permission type handed to Check_current_permission below.
            ushort permtype     = 1;

            // Returns -1 before any network use when either endpoint address is unset.
            if (this.LocalIP == null || this.RemoteIP == null)
                return -1;

            // The cutter count is fetched from the CNC in its own exchange before this method
            // takes the semaphore, because the range checks and the per-row limit checks below
            // depend on it.
            iErr = this.READ_cutter_count(out CutterCount);

            if (0 != iErr)
                return iErr;

            // Example with CutterCount 5: Index 3 and Length 2 pass because 3 + 2 = 5, while
            // Length 3 fails because 6 > 5. Index + Length is computed as int, so large ushort
            // values cannot wrap. Unit must be 0 or 1.
            if (Index >= CutterCount ||
                0 == Length ||
                (Index + Length) > CutterCount ||
                1 < Unit ||
                null == CutterData ||
                0 == CutterData.Length)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            try
            {
                // The row count must equal Length exactly; the column count is taken from the
                // array and also sent to the CNC, so rows may carry any number of values.
                if (CutterData.GetLength(0) != Length)
                    return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
                cutterItemNo = (ushort)CutterData.GetLength(1);
            }
            catch
            {
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }

            // Any nonzero result from CheckPermOnWorking is returned unchanged and nothing is
            // sent.
            iErr = this.CheckPermOnWorking();

            if (0 != iErr)
                return iErr;

            // Only a negative result counts as a refusal, and it is reported as
            // API_RET_USER1_PERM_ERR instead of the value returned; zero and positive results both
            // go on.
            iErr = this.Check_current_permission(permtype);

            if (0 > iErr)
                return (int)APIReturnCode.API_RET_USER1_PERM_ERR;

            CommonClass cc = new CommonClass();

            try
            {
                // Takes exclusive use of the shared client; the finally block releases it on every
                // exit after this point, including the early returns inside the row loop.
                CMDSemaphore.WaitOne();

                // A missing or disconnected client gives API_RET_NETWORK_CONNECT_ERR without
                // anything being sent.
                if (null != m_TcpClient && m_TcpClient.Connected)
                {
                    //CMD
                    string cmd = "W_CNCCUTTER";
                    // One buffer serves both for building outgoing packets and for receiving
                    // replies; every read takes at most 4000 bytes.
                    byte[] recv = new byte[4000];
                    byte[] strCommand = new byte[512]; //명령어
                    byte[] msg = new byte[cmdStreamSplit];
                    byte[] tmp = new byte[512];
                    byte[] val = new byte[cmdStreamSplit];
                    ushort tmpLen = 0;
                    ushort valLen = 0;
                    uint recvTotal = 0;
                    uint recvIndex = 0;
                    int sendLen = 0;
                    uint sendOffset = 0;
                    uint bodyOffset = 0;
                    int chunkLen;

                    NetworkStream ns = m_TcpClient.GetStream();
                    // Every blocking Read below uses this timeout; a timeout exception falls to
                    // the general catch and returns API_RET_NETWORK_CONNECT_ERR.
                    ns.ReadTimeout = this.mTimeout;

                    // Eight bytes per double: 3 rows of 5 values give 3 * 5 * 8 = 120 bytes, which
                    // fits in a single chunk.
                    CutterStream = new byte[Length * cutterItemNo * 8];

                    for (int i = 0; i < Length; i++)
                    {
                        // Value limits apply only when the CNC reports exactly 5 cutters; with any
                        // other count the rows are sent unchecked. With 5 cutters the checks read
                        // columns 0 to 4, so an array with fewer than 5 columns throws
                        // IndexOutOfRangeException, which the catch below turns into
                        // API_RET_INPUT_PARAM_ERR.
                        if (5 == CutterCount)
                        {
                            // Unit 0 limits: columns 0 and 2 within plus or minus 2000, columns 1
                            // and 3 within plus or minus 150, column 4 from 0 to 99999999, all
                            // bounds inclusive.
                            if (0 == Unit)
                            {
                                if (2000 < CutterData[i, 0] ||
                                    -2000 > CutterData[i, 0] ||
                                    150 < CutterData[i, 1] ||
                                    -150 > CutterData[i, 1] ||
                                    2000 < CutterData[i, 2] ||
                                    -2000 > CutterData[i, 2] ||
                                    150 < CutterData[i, 3] ||
                                    -150 > CutterData[i, 3] ||
                                    99999999 < CutterData[i, 4] ||
                                    0 > CutterData[i, 4])
                                {
                                    // One out-of-range value rejects the whole call before any
                                    // packet is written.
                                    CutterStream = null;

                                    return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
                                }
                            }
                            else
                            {
                                // The Unit 1 bounds for columns 0 to 3 equal the Unit 0 bounds
                                // divided by 25.4 (2000 / 25.4 is about 78.74, 150 / 25.4 about
                                // 5.905); column 4 keeps the same range.
                                if (78.74 < CutterData[i, 0] ||
                                    -78.74 > CutterData[i, 0] ||
                                    5.905 < CutterData[i, 1] ||
                                    -5.905 > CutterData[i, 1] ||
                                    78.74 < CutterData[i, 2] ||
                                    -78.74 > CutterData[i, 2] ||
                                    5.905 < CutterData[i, 3] ||
                                    -5.905 > CutterData[i, 3] ||
                                    99999999 < CutterData[i, 4] ||
                                    0 > CutterData[i, 4])
                                {
                                    CutterStream = null;

                                    return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
                                }
                            }
                        }

                        // Rows are flattened row by row, each value as 8 BitConverter bytes in the
                        // machine's byte order, so row i column j lands at offset (i *
                        // cutterItemNo + j) * 8; for 5 columns, row 2 column 1 starts at byte 88.
                        for (int j = 0; j < cutterItemNo; j++)
                        {
                            System.Array.Copy(BitConverter.GetBytes(CutterData[i, j]), 0, CutterStream, bodyOffset, 8);
                            bodyOffset += 8;
                        }
                    }

                    bodyOffset = 0;

                    System.Array.Clear(strCommand, 0, strCommand.Length);
                    strCommand = Encoding.ASCII.GetBytes(cmd);

                    System.Array.Clear(val, 0, val.Length);
                    // The header payload is four 2-byte values in the order Unit, Index, Length,
                    // cutterItemNo, 8 bytes in all.
                    System.Array.Copy(BitConverter.GetBytes(Unit), 0, val, valLen, 2); valLen += 2;
                    System.Array.Copy(BitConverter.GetBytes(Index), 0, val, valLen, 2); valLen += 2;
                    System.Array.Copy(BitConverter.GetBytes(Length), 0, val, valLen, 2); valLen += 2;
                    System.Array.Copy(BitConverter.GetBytes(cutterItemNo), 0, val, valLen, 2); valLen += 2;

                    // The header packet carries total 0 and index 0; no row data is sent until the
                    // CNC answers it with ACK.
                    sendLen = cc.MakePacket(recv, strCommand, (ushort)strCommand.Length, val, 0, 0, valLen);
                    ns.Write(recv, 0, sendLen);

                    // A read returning no more than MinPacketSize bytes counts as a failed
                    // transfer.
                    if (MinPacketSize < ns.Read(recv, 0, 4000))
                    {
                        // ParsePacket overwrites valLen with the reply's payload length, so the
                        // header length computed above is no longer held after this call.
                        cc.ParsePacket(recv, tmp, ref tmpLen, msg, ref recvTotal, ref recvIndex, ref valLen, out mAlarm, out mResetAct, out m_bRunning);

                        if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ACK"))
                        {
                            int j = 0;

                            // Each pass sends one chunk; the CNC must ACK every chunk except the
                            // last before the next one goes out.
                            while (!bComplete)
                            {
                                // The last chunk takes whatever remains: for 5000 bytes the third
                                // pass sees 904 remaining, below 2048, and sends 904.
                                chunkLen = (CutterStream.Length - sendOffset) < cmdStreamSplit ? (int)(CutterStream.Length - sendOffset) : cmdStreamSplit;
                                System.Array.Clear(val, 0, val.Length);
                                System.Array.Copy(CutterStream, sendOffset, val, 0, chunkLen);
                                // Data packets carry the full stream length and the sequence
                                // number j, which starts at 0 and rises by one per chunk, so a
                                // 5000-byte stream is numbered 0, 1 and 2.
                                sendLen = cc.MakePacket(recv, strCommand, (ushort)strCommand.Length, val, (uint)CutterStream.Length, (uint)j++, (ushort)chunkLen);
                                ns.Write(recv, 0, sendLen);
                                sendOffset += (uint)chunkLen;

                                // After the last chunk no ACK is awaited inside the loop; it ends
                                // with bComplete set and the result reply is read below.
                                if (sendOffset == CutterStream.Length)
                                {
                                    bComplete = true;
                                    break;
                                }

                                if (MinPacketSize < ns.Read(recv, 0, 4000))
                                {
                                    cc.ParsePacket(recv, tmp, ref tmpLen, msg, ref recvTotal, ref recvIndex, ref valLen, out mAlarm, out mResetAct, out m_bRunning);

                                    if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ACK"))
                                        continue;
                                    else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ERR"))
                                    {
                                        // An ERR reply carries its error code as ASCII digits; a
                                        // payload that is not a number throws and ends as
                                        // API_RET_NETWORK_CONNECT_ERR through the general catch.
                                        iErr = Convert.ToInt32(Encoding.ASCII.GetString(msg, 0, valLen));
                                        break;
                                    }
                                    else
                                    {
                                        // Any reply other than ACK or ERR between chunks stops the
                                        // upload, leaving bComplete false so no result reply is
                                        // read.
                                        iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A short read between chunks stops the upload with
                                    // API_RET_RETURN_CMD_ERR.
                                    iErr = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                    break;
                                }
                            }

                            // Reached only when every chunk was written; a loop left through an
                            // error keeps its iErr.
                            if (bComplete)
                            {
                                if (MinPacketSize < ns.Read(recv, 0, 4000))
                                {
                                    cc.ParsePacket(recv, tmp, ref tmpLen, msg, ref recvTotal, ref recvIndex, ref valLen, out mAlarm, out mResetAct, out m_bRunning);

                                    // The final reply names the command, or is ERR, and carries the
                                    // result code as ASCII text. A reply with any other name leaves
                                    // iErr at 0.
                                    if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), cmd) || 0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ERR"))
                                    {
                                        iErr = Convert.ToInt32(Encoding.ASCII.GetString(msg, 0, valLen));
                                    }

                                    // A successful write while the running flag from this last
                                    // reply is set is reported as 1 instead of 0.
                                    if (0 == iErr && this.m_bRunning)
                                        iErr = 1;
                                }
                                else
                                {
                                    // The last chunk went out but no usable result reply came
                                    // back.
                                    iErr = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                }
                            }
                        }
                        else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ERR"))
                        {
                            // The CNC refused the header packet; its ASCII code is returned and no
                            // row data is sent.
                            iErr = Convert.ToInt32(Encoding.ASCII.GetString(msg, 0, valLen));
                        }
                        else
                            iErr = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                    }
                    else
                    {
                        // No usable reply to the header packet.
                        iErr = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch (IndexOutOfRangeException)
            {
                // Raised by the row checks or the copy loop when CutterData has fewer columns than
                // they read.
                iErr = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }
            catch
            {
                // Every other exception, such as a stream timeout, a closed socket or a failed
                // number conversion, is reported as a connection error.
                iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                // Runs on all exits from the try block, including the returns inside it.
                CMDSemaphore.Release();
            }

            return iErr;
        }

        /// <summary>
        /// 메모리상의 가공데이터(유효 Nose, R커터종류)를 읽어내어 CNC에 씀 / 권한신청을 하지 않았을때에도 작동
        /// </summary>
        /// <param name="Unit">Inch or mm</param>
        /// <param name="Index">첫번째 유효 Nose번호 (Index +1의 Nose번호 설정가능</param>
        /// <param name="Length">유효 Nose 갯수</param>
        /// <param name="CutterData">N_L_X_Y_IPOS</param>
        /// <returns>정상종료:0, Error:기타</returns>
        public int WRITE_cutterNoPerm(ushort Unit,
                                ushort Index,
                                ushort Length,
                                double[,] CutterData)
        {
            // Same buffers and chunk size as WRITE_cutter; the exchange below follows the same
            // packet order.
            int cmdStreamSplit = 2 * 1024;       // 패킷 응답, 송/수신 데이터 크기
            int iErr = 0;
            bool bComplete = false;
            byte[] CutterStream = null;
            ushort CutterCount = 0;
            ushort cutterItemNo = 0;
            // Same -1 result as WRITE_cutter when either endpoint is unset.
            if (this.LocalIP == null || this.RemoteIP == null)
                return -1;

            iErr = this.READ_cutter_count(out CutterCount);

            if (0 != iErr)
                return iErr;

            // Same Index, Length, Unit and null checks as WRITE_cutter, made against the count
            // just read from the CNC.
            if (Index >= CutterCount ||
                0 == Length ||
                (Index + Length) > CutterCount ||
                1 < Unit ||
                null == CutterData ||
                0 == CutterData.Length)
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            try
            {
                if (CutterData.GetLength(0) != Length)
                    return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
                cutterItemNo = (ushort)CutterData.GetLength(1);
            }
            catch
            {
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }

            // CheckPermOnWorking still runs and can refuse the call; unlike WRITE_cutter, no
            // Check_current_permission step follows, so API_RET_USER1_PERM_ERR never comes from
            // here.
            iErr = this.CheckPermOnWorking();

            if (0 != iErr)
                return iErr;

            CommonClass cc = new CommonClass();

            try
            {
                // Semaphore held until the finally block, as in WRITE_cutter.
                CMDSemaphore.WaitOne();

                if (null != m_TcpClient && m_TcpClient.Connected)
                {
                    //CMD
                    string cmd = "W_CNCCUTTER";
                    byte[] recv = new byte[4000];
                    byte[] strCommand = new byte[512]; //명령어
                    byte[] msg = new byte[cmdStreamSplit];
                    byte[] tmp = new byte[512];
                    byte[] val = new byte[cmdStreamSplit];
                    ushort tmpLen = 0;
                    ushort valLen = 0;
                    uint recvTotal = 0;
                    uint recvIndex = 0;
                    int sendLen = 0;
                    uint sendOffset = 0;
                    uint bodyOffset = 0;
                    int chunkLen;

                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = this.mTimeout;

                    // 8 bytes per value, rows times columns values in all.
                    CutterStream = new byte[Length * cutterItemNo * 8];

                    for (int i = 0; i < Length; i++)
                    {
                        // The same 5-cutter limits as WRITE_cutter; a narrower array again ends as
                        // API_RET_INPUT_PARAM_ERR through the IndexOutOfRangeException catch.
                        if (5 == CutterCount)
                        {
                            if (0 == Unit)
                            {
                                if (2000 < CutterData[i, 0] ||
                                    -2000 > CutterData[i, 0] ||
                                    150 < CutterData[i, 1] ||
                                    -150 > CutterData[i, 1] ||
                                    2000 < CutterData[i, 2] ||
                                    -2000 > CutterData[i, 2] ||
                                    150 < CutterData[i, 3] ||
                                    -150 > CutterData[i, 3] ||
                                    99999999 < CutterData[i, 4] ||
                                    0 > CutterData[i, 4])
                                {
                                    CutterStream = null;

                                    return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
                                }
                            }
                            else
                            {
                                if (78.74 < CutterData[i, 0] ||
                                    -78.74 > CutterData[i, 0] ||
                                    5.905 < CutterData[i, 1] ||
                                    -5.905 > CutterData[i, 1] ||
                                    78.74 < CutterData[i, 2] ||
                                    -78.74 > CutterData[i, 2] ||
                                    5.905 < CutterData[i, 3] ||
                                    -5.905 > CutterData[i, 3] ||
                                    99999999 < CutterData[i, 4] ||
                                    0 > CutterData[i, 4])
                                {
                                    CutterStream = null;

                                    return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
                                }
                            }
                        }

                        // Row-major flattening identical to WRITE_cutter, so the CNC receives the
                        // same byte layout from both methods.
                        for (int j = 0; j < cutterItemNo; j++)
                        {
                            System.Array.Copy(BitConverter.GetBytes(CutterData[i, j]), 0, CutterStream, bodyOffset, 8);
                            bodyOffset += 8;
                        }
                    }

                    bodyOffset = 0;

                    System.Array.Clear(strCommand, 0, strCommand.Length);
                    strCommand = Encoding.ASCII.GetBytes(cmd);

                    System.Array.Clear(val, 0, val.Length);
                    // Same 8-byte header: Unit, Index, Length, cutterItemNo.
                    System.Array.Copy(BitConverter.GetBytes(Unit), 0, val, valLen, 2); valLen += 2;
                    System.Array.Copy(BitConverter.GetBytes(Index), 0, val, valLen, 2); valLen += 2;
                    System.Array.Copy(BitConverter.GetBytes(Length), 0, val, valLen, 2); valLen += 2;
                    System.Array.Copy(BitConverter.GetBytes(cutterItemNo), 0, val, valLen, 2); valLen += 2;

                    sendLen = cc.MakePacket(recv, strCommand, (ushort)strCommand.Length, val, 0, 0, valLen);
                    ns.Write(recv, 0, sendLen);

                    // The header must be answered with ACK before any row data is sent.
                    if (MinPacketSize < ns.Read(recv, 0, 4000))
                    {
                        cc.ParsePacket(recv, tmp, ref tmpLen, msg, ref recvTotal, ref recvIndex, ref valLen, out mAlarm, out mResetAct, out m_bRunning);

                        if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ACK"))
                        {
                            int j = 0;

                            // Chunks of at most 2048 bytes, numbered from 0, with an ACK expected
                            // after each chunk but the last.
                            while (!bComplete)
                            {
                                chunkLen = (CutterStream.Length - sendOffset) < cmdStreamSplit ? (int)(CutterStream.Length - sendOffset) : cmdStreamSplit;
                                System.Array.Clear(val, 0, val.Length);
                                System.Array.Copy(CutterStream, sendOffset, val, 0, chunkLen);
                                sendLen = cc.MakePacket(recv, strCommand, (ushort)strCommand.Length, val, (uint)CutterStream.Length, (uint)j++, (ushort)chunkLen);
                                ns.Write(recv, 0, sendLen);
                                sendOffset += (uint)chunkLen;

                                if (sendOffset == CutterStream.Length)
                                {
                                    bComplete = true;
                                    break;
                                }

                                if (MinPacketSize < ns.Read(recv, 0, 4000))
                                {
                                    cc.ParsePacket(recv, tmp, ref tmpLen, msg, ref recvTotal, ref recvIndex, ref valLen, out mAlarm, out mResetAct, out m_bRunning);

                                    if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ACK"))
                                        continue;
                                    else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ERR"))
                                    {
                                        iErr = Convert.ToInt32(Encoding.ASCII.GetString(msg, 0, valLen));
                                        break;
                                    }
                                    else
                                    {
                                        iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    iErr = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                    break;
                                }
                            }

                            if (bComplete)
                            {
                                // After the last chunk the result reply is read; a reply named
                                // W_CNCCUTTER or ERR supplies the ASCII result code.
                                if (MinPacketSize < ns.Read(recv, 0, 4000))
                                {
                                    cc.ParsePacket(recv, tmp, ref tmpLen, msg, ref recvTotal, ref recvIndex, ref valLen, out mAlarm, out mResetAct, out m_bRunning);

                                    if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), cmd) || 0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ERR"))
                                    {
                                        iErr = Convert.ToInt32(Encoding.ASCII.GetString(msg, 0, valLen));
                                    }

                                    // As in WRITE_cutter, a zero result while the running flag is
                                    // set becomes 1.
                                    if (0 == iErr && this.m_bRunning)
                                        iErr = 1;
                                }
                                else
                                {
                                    iErr = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                }
                            }
                        }
                        else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ERR"))
                        {
                            iErr = Convert.ToInt32(Encoding.ASCII.GetString(msg, 0, valLen));
                        }
                        else
                            iErr = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                    }
                    else
                    {
                        iErr = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch (IndexOutOfRangeException)
            {
                // A row array too narrow for the limit checks ends here.
                iErr = (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;
            }
            catch
            {
                iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                // Released on every path out of the try block.
                CMDSemaphore.Release();
            }

            return iErr;
        }

        /// <summary>
        /// Sub 프로그램 용량 제한을 확인
        /// </summary>
        /// <param name="disktype">A:작업공간(상태표시), B:동작카드, C:사용자 메모리, D:DNC</param>
        /// <param name="diskquota">Max값으로, 용량 확인은 읽어내는 값과 비교 확인하여야 함</param>
        /// <returns>정상종료:0, Error:기타</returns>
        public int READ_disk_quota(char disktype,
                      out int diskquota)
        {
            int iErr = 0;
            ushort dtype = 0;

            diskquota = 0;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            // Lowercase letters are accepted, so 'c' is handled like 'C'.
            disktype = char.ToUpper(disktype);

            // 'B', 'C' and 'D' map to type codes 1, 2 and 3; any other character, 'A' included, is
            // rejected before the network is touched.
            if ('B' == disktype)
                dtype = 1;
            else if ('C' == disktype)
                dtype = 2;
            else if ('D' == disktype)
                dtype = 3;
            else
                return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            CommonClass cc = new CommonClass();

            try
            {
                // Held until the finally block, including the early return for an empty payload.
                CMDSemaphore.WaitOne();

                if (null != m_TcpClient && m_TcpClient.Connected)
                {
                    //CMD
                    string cmd = "S_DISKQUOTA";
                    byte[] recv = new byte[4096];
                    byte[] strCommand = new byte[512]; //명령어
                    byte[] msg = new byte[2048];
                    byte[] tmp = new byte[512];
                    byte[] val = new byte[2048];
                    ushort tmpLen = 0;
                    ushort valLen = 0;
                    uint recvTotal = 0;
                    uint recvIndex = 0;
                    int sendLen = 0;

                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = this.mTimeout;

                    System.Array.Clear(strCommand, 0, strCommand.Length);
                    strCommand = Encoding.ASCII.GetBytes(cmd);

                    System.Array.Clear(val, 0, val.Length);
                    // The only payload value is the 2-byte type code.
                    System.Array.Copy(BitConverter.GetBytes(dtype), 0, val, valLen, 2); valLen += 2;

                    sendLen = cc.MakePacket(recv, strCommand, (ushort)strCommand.Length, val, 0, 0, valLen);
                    ns.Write(recv, 0, sendLen);

                    if (MinPacketSize < ns.Read(recv, 0, 4000))
                    {
                        cc.ParsePacket(recv, tmp, ref tmpLen, msg, ref recvTotal, ref recvIndex, ref valLen, out mAlarm, out mResetAct, out m_bRunning);

                        // A reply named after the command carries the quota; ERR carries an error
                        // code instead.
                        if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), cmd))
                        {
                            // The quota is read from the raw receive buffer right after the header
                            // and the echoed command name, not from msg; "S_DISKQUOTA" is 11
                            // bytes, so it starts at HEADER_SIZE + 11.
                            int j = CommonClass.HEADER_SIZE + strCommand.Length;

                            // An empty payload returns API_RET_UNKNOWN_ERR with diskquota left at
                            // 0.
                            if (0 == valLen)
                                return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

                            diskquota = System.BitConverter.ToInt32(recv, j);
                            j += 4;

                            // A negative quota is still passed out in diskquota, and the call
                            // returns -14.
                            if (0 > diskquota)
                                iErr = -14;
                        }
                        else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ERR"))
                        {
                            iErr = Convert.ToInt32(Encoding.ASCII.GetString(msg, 0, valLen));
                        }
                        else
                            iErr = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                    }
                    else
                    {
                        // No usable reply arrived.
                        iErr = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Timeouts and conversion failures all end as a connection error.
                iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iErr;
        }
        /// <summary>
        /// Reads a quota value that the reply gates behind its own result code; the caller chooses
        /// no disk type.
        /// </summary>
        public int READ_inter_disk_quota(out uint diskquota)
        {
            int iErr = 0;
            // Type code 0 is sent as the only payload value.
            ushort dtype = 0;

            diskquota = 0;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            CommonClass cc = new CommonClass();

            try
            {
                // Released in the finally block on every exit, including the empty-payload return.
                CMDSemaphore.WaitOne();

                if (null != m_TcpClient && m_TcpClient.Connected)
                {
                    //CMD
                    string cmd = "S_INTERQUOTA";
                    byte[] recv = new byte[4096];
                    byte[] strCommand = new byte[512]; //명령어
                    byte[] msg = new byte[2048];
                    byte[] tmp = new byte[512];
                    byte[] val = new byte[2048];
                    ushort tmpLen = 0;
                    ushort valLen = 0;
                    uint recvTotal = 0;
                    uint recvIndex = 0;
                    int sendLen = 0;

                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = this.mTimeout;

                    System.Array.Clear(strCommand, 0, strCommand.Length);
                    strCommand = Encoding.ASCII.GetBytes(cmd);

                    System.Array.Clear(val, 0, val.Length);
                    System.Array.Copy(BitConverter.GetBytes(dtype), 0, val, valLen, 2); valLen += 2;

                    sendLen = cc.MakePacket(recv, strCommand, (ushort)strCommand.Length, val, 0, 0, valLen);
                    ns.Write(recv, 0, sendLen);

                    if (MinPacketSize < ns.Read(recv, 0, 4000))
                    {
                        cc.ParsePacket(recv, tmp, ref tmpLen, msg, ref recvTotal, ref recvIndex, ref valLen, out mAlarm, out mResetAct, out m_bRunning);

                        // A reply named after the command carries a result code and, on success,
                        // the quota.
                        if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), cmd))
                        {
                            // Reading starts right after the header and the echoed command name;
                            // "S_INTERQUOTA" is 12 bytes, so the first value starts at HEADER_SIZE
                            // + 12.
                            int j = CommonClass.HEADER_SIZE + strCommand.Length;

                            if (0 == valLen)
                                return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

                            // The first 4 bytes are the CNC's result code, returned to the caller
                            // as is.
                            iErr = System.BitConverter.ToInt32(recv, j);
                            j += 4;

                            // The quota follows the result code only when that code is 0; for any
                            // other code diskquota stays 0.
                            if (0 == iErr)
                            {
                                diskquota = System.BitConverter.ToUInt32(recv, j);
                                j += 4;
                            }
                        }
                        else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ERR"))
                        {
                            // ERR carries an ASCII error code in its payload.
                            iErr = Convert.ToInt32(Encoding.ASCII.GetString(msg, 0, valLen));
                        }
                        else
                            iErr = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                    }
                    else
                    {
                        iErr = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Timeouts and failed conversions are reported as a connection error.
                iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iErr;
        }

        /// <summary>
        /// 동작페이지의 다음 명령어 프로그램(PATH를 포함함)과 라인번호를 읽어옴
        /// </summary>
        /// <param name="CodeCount">읽어올 원소의  수</param>
        /// <param name="LineNo">원소의 번호</param>
        /// <param name="strCode">Path를 포함한 내용</param>
        /// <returns>정상종료:0, Error:기타</returns>
        public int READ_preview_code(ushort CodeCount,
                                 out uint[] LineNo,
                                 out string[] strCode)
        {
            int iErr = 0;
            byte[] data = null;
            byte[] decompressed = null;
            bool bComplete = false;
            // 51200-byte cap on the compressed reply; the array allocated from it is replaced by
            // DecompressData's output.
            uint lengthCode = 1024 * 50;

            LineNo = null;
            strCode = null;

            // 1 to 50 entries may be requested; 0 and anything above 50 are rejected before any
            // network use.
            if (50 < CodeCount || 0 == CodeCount) return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            decompressed = new byte[lengthCode];

            CommonClass cc = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();

                if (null != m_TcpClient && m_TcpClient.Connected)
                {
                    //CMD
                    string cmd = "S_PREVIEW_CODE";
                    byte[] recv = new byte[4000];
                    byte[] strCommand = new byte[512]; //명령어
                    byte[] msg = new byte[2048];
                    byte[] tmp = new byte[512];
                    byte[] val = new byte[2048];
                    ushort tmpLen = 0;
                    ushort valLen = 0;
                    uint recvTotal = 0;
                    uint recvIndex = 0;
                    int sendLen = 0;
                    uint recvOffset = 0;
                    int j = 0;

                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = this.mTimeout;

                    System.Array.Clear(strCommand, 0, strCommand.Length);
                    strCommand = Encoding.ASCII.GetBytes(cmd);

                    System.Array.Clear(val, 0, val.Length);
                    // The only payload value is the requested entry count.
                    System.Array.Copy(BitConverter.GetBytes(CodeCount), 0, val, valLen, 2); valLen += 2;

                    sendLen = cc.MakePacket(recv, strCommand, (ushort)strCommand.Length, val, 0, 0, valLen);
                    ns.Write(recv, 0, sendLen);

                    if (MinPacketSize < ns.Read(recv, 0, 4000))
                    {
                        cc.ParsePacket(recv, tmp, ref tmpLen, msg, ref recvTotal, ref recvIndex, ref valLen, out mAlarm, out mResetAct, out m_bRunning);

                        // A reply announcing more than 51200 bytes is refused before data is
                        // allocated; the finally block still releases the semaphore.
                        if (lengthCode < recvTotal)
                            return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

                        // data is sized from the total announced in the first reply.
                        data = new byte[recvTotal];

                        // The first data packet must be named after the command and announce a
                        // nonzero total; its payload starts the buffer at offset 0.
                        if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), cmd) && 0 != recvTotal)
                        {
                            System.Array.Copy(msg, 0, data, recvOffset, valLen);

                            recvOffset += valLen;

                            // When one packet held the whole reply no ACK is sent; otherwise
                            // CmdACK asks the CNC for the next packet.
                            if (recvOffset == recvTotal)
                            {
                                bComplete = true;                                
                            }
                            else
                                cc.CmdACK(ns);

                            // Example: a 5000-byte total arriving as 2048, 2048 and 904 bytes gets
                            // an ACK after the first two packets and none after the third.
                            while (!bComplete && recvOffset < recvTotal)                            
                            {
                                if (MinPacketSize < ns.Read(recv, 0, 4000))
                                {
                                    cc.ParsePacket(recv, tmp, ref tmpLen, msg, ref recvTotal, ref recvIndex, ref valLen, out mAlarm, out mResetAct, out m_bRunning);

                                    // An ACK with a zero total ends the loop with no error,
                                    // keeping whatever data has arrived so far.
                                    if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ACK") && 0 == recvTotal)
                                    {
                                        break;
                                    }
                                    else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), cmd))
                                    {
                                        System.Array.Copy(msg, 0, data, recvOffset, valLen);

                                        recvOffset += valLen;

                                        // Once recvOffset reaches recvTotal the loop ends without
                                        // a further ACK.
                                        if (!(recvOffset < recvTotal))
                                        {
                                            bComplete = true;
                                            break;
                                        }

                                        cc.CmdACK(ns);

                                        continue;
                                    }
                                    else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ERR"))
                                    {
                                        iErr = Convert.ToInt32(Encoding.ASCII.GetString(msg, 0, valLen));
                                        break;
                                    }
                                    else
                                    {
                                        // Any other reply name during the transfer is a command
                                        // error.
                                        iErr = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A short read during the transfer is reported as a connection
                                    // error.
                                    iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                                    break;
                                }
                            }
                        }
                        else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ACK"))
                        {
                            // An ACK in place of data means the CNC had nothing to send;
                            // recvOffset stays 0, so the call returns API_RET_RETURN_NULL below.
                            bComplete = true;
                        }
                        else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ERR"))
                        {
                            iErr = Convert.ToInt32(Encoding.ASCII.GetString(msg, 0, valLen));
                        }
                        else
                            iErr = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                    }
                    else
                    {
                        iErr = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }

                    // Decoding runs only after a transfer that produced no error code.
                    if (0 == iErr)
                    {
                        if (0 == recvOffset) //수신 데이터 없는 경우 에러 처리 
                        {
                            return (int)APIReturnCode.API_RET_RETURN_NULL;
                        }

                        // The gathered bytes are compressed; decompressed is replaced by the
                        // output of DecompressData.
                        cc.DecompressData(data, out decompressed);

                        // Layout: 4-byte result code, 2-byte entry count, then that many 260-byte
                        // records of a 4-byte line number and 256 text bytes. Example: 3 entries
                        // take 4 + 2 + 3 * 260 = 786 bytes. The result code becomes the return
                        // value, and the arrays are filled even when it is nonzero.
                        iErr = System.BitConverter.ToInt32(decompressed, j);
                        j += 4;

                        // CodeCount is overwritten with the count reported by the CNC, so the
                        // arrays can differ in size from the number requested.
                        CodeCount = System.BitConverter.ToUInt16(decompressed, j);
                        j += 2;

                        LineNo = new uint[CodeCount];
                        strCode = new string[CodeCount];

                        for (int i = 0; i < CodeCount; i++)
                        {
                            LineNo[i] = System.BitConverter.ToUInt32(decompressed, j);
                            j += 4;

                            // Each 256-byte text field is cut at its first NUL; a field with no
                            // NUL keeps all 256 characters.
                            strCode[i] = Encoding.ASCII.GetString(decompressed, j, 256);
                            strCode[i] = strCode[i].Split('\0')[0];

                            j += 256;
                        }
                    }
                }
                else
                {
                    iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // A decoded buffer shorter than its records makes BitConverter or GetString throw,
                // which also lands here as a connection error.
                iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iErr;
        }

        /// <summary>
        /// 현재 페이지의 명령어 프로그램(PATH를 포함함)과 라인번호를 읽어옴
        /// </summary>
        /// <param name="CodeCount">읽어올 원소의  수</param>
        /// <param name="LineNo">원소의 번호</param>
        /// <param name="strCode">Path를 포함한 내용</param>
        /// <returns>정상종료:0, Error:기타</returns>
        public int READ_current_code(ushort CodeCount,
                                 out uint[] LineNo,
                                 out string[] strCode)
        {
            int iErr = 0;
            byte[] data = null;
            byte[] decompressed = null;
            bool bComplete = false;
            // Same 51200-byte cap as READ_preview_code.
            uint lengthCode = 1024 * 50;

            LineNo = null;
            strCode = null;

            // Same 1 to 50 range as READ_preview_code.
            if (50 < CodeCount || 0 == CodeCount) return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

            if (LocalIP == null || RemoteIP == null)
                return -1;

            decompressed = new byte[lengthCode];

            CommonClass cc = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();

                if (null != m_TcpClient && m_TcpClient.Connected)
                {
                    //CMD
                    string cmd = "S_CUR_CODE";
                    byte[] recv = new byte[4000];
                    byte[] strCommand = new byte[512]; //명령어
                    byte[] msg = new byte[2048];
                    byte[] tmp = new byte[512];
                    byte[] val = new byte[2048];
                    ushort tmpLen = 0;
                    ushort valLen = 0;
                    uint recvTotal = 0;
                    uint recvIndex = 0;
                    int sendLen = 0;
                    uint recvOffset = 0;
                    int j = 0;

                    NetworkStream ns = m_TcpClient.GetStream();
                    ns.ReadTimeout = this.mTimeout;

                    System.Array.Clear(strCommand, 0, strCommand.Length);
                    strCommand = Encoding.ASCII.GetBytes(cmd);

                    System.Array.Clear(val, 0, val.Length);
                    // The only payload value is the requested entry count.
                    System.Array.Copy(BitConverter.GetBytes(CodeCount), 0, val, valLen, 2); valLen += 2;

                    sendLen = cc.MakePacket(recv, strCommand, (ushort)strCommand.Length, val, 0, 0, valLen);
                    ns.Write(recv, 0, sendLen);

                    if (MinPacketSize < ns.Read(recv, 0, 4000))
                    {
                        cc.ParsePacket(recv, tmp, ref tmpLen, msg, ref recvTotal, ref recvIndex, ref valLen, out mAlarm, out mResetAct, out m_bRunning);

                        // Oversized totals are refused before allocation; finally still releases
                        // the semaphore.
                        if (lengthCode < recvTotal)
                            return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

                        data = new byte[recvTotal];

                        // Same packet-gathering scheme as READ_preview_code: the first packet must
                        // carry this command's name and a nonzero total.
                        if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), cmd) && 0 != recvTotal)
                        {
                            System.Array.Copy(msg, 0, data, recvOffset, valLen);

                            recvOffset += valLen;

                            // CmdACK is sent only when more packets are due.
                            if (recvOffset == recvTotal)
                            {
                                bComplete = true;
                            }
                            else
                                cc.CmdACK(ns);

                            // Each further packet is appended at recvOffset and acknowledged until
                            // the announced total is reached.
                            while (!bComplete && recvOffset < recvTotal)
                            {
                                if (MinPacketSize < ns.Read(recv, 0, 4000))
                                {
                                    cc.ParsePacket(recv, tmp, ref tmpLen, msg, ref recvTotal, ref recvIndex, ref valLen, out mAlarm, out mResetAct, out m_bRunning);

                                    // A zero-total ACK ends gathering without an error.
                                    if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ACK") && 0 == recvTotal)
                                    {
                                        break;
                                    }
                                    else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), cmd))
                                    {
                                        System.Array.Copy(msg, 0, data, recvOffset, valLen);

                                        recvOffset += valLen;

                                        if (!(recvOffset < recvTotal))
                                        {
                                            bComplete = true;
                                            break;
                                        }

                                        cc.CmdACK(ns);

                                        continue;
                                    }
                                    else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ERR"))
                                    {
                                        iErr = Convert.ToInt32(Encoding.ASCII.GetString(msg, 0, valLen));
                                        break;
                                    }
                                    else
                                    {
                                        iErr = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                                    break;
                                }
                            }
                        }
                        else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ACK"))
                        {
                            // An ACK with no data leads to API_RET_RETURN_NULL below, since
                            // recvOffset stays 0.
                            bComplete = true;
                        }
                        else if (0 == string.Compare(Encoding.ASCII.GetString(tmp, 0, tmpLen), "ERR"))
                        {
                            iErr = Convert.ToInt32(Encoding.ASCII.GetString(msg, 0, valLen));
                        }
                        else
                            iErr = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                    }
                    else
                    {
                        iErr = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }

                    if (0 == iErr)
                    {
                        // No bytes received means there is nothing to decompress.
                        if (0 == recvOffset) //수신 데이터 없는 경우 에러 처리 
                        {
                            return (int)APIReturnCode.API_RET_RETURN_NULL;
                        }

                        cc.DecompressData(data, out decompressed);

                        // Unlike READ_preview_code, the layout has no count field: the 4-byte
                        // result code is followed directly by CodeCount 260-byte records,
                        // CodeCount being the number the caller requested. Example: 2 entries need
                        // 4 + 2 * 260 = 524 bytes; a shorter buffer throws and returns
                        // API_RET_NETWORK_CONNECT_ERR.
                        iErr = System.BitConverter.ToInt32(decompressed, j);
                        j += 4;

                        LineNo = new uint[CodeCount];
                        strCode = new string[CodeCount];

                        for (int i = 0; i < CodeCount; i++)
                        {
                            LineNo[i] = System.BitConverter.ToUInt32(decompressed, j);
                            j += 4;

                            // The text is decoded with mFileSystemEncoding, not the ASCII decoding
                            // used in READ_preview_code, and cut at the first NUL.
                            strCode[i] = mFileSystemEncoding.GetString(decompressed, j, 256);
                            strCode[i] = strCode[i].Split('\0')[0];

                            j += 256;
                        }
                    }
                }
                else
                {
                    iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Timeouts, failed ASCII-number conversions and short decoded buffers all end as a
                // connection error.
                iErr = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return iErr;
        }
    }
}
