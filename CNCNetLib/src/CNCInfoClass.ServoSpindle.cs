/*
 * Sends single-command requests to a controller over the instance's TCP connection and decodes the
 * replies. The commands remove a directory by name, read axis and spindle counts, and read
 * per-axis tables of current, load, speed and temperature values for a channel. Each method checks
 * that LocalIP and RemoteIP are set, takes CMDSemaphore so only one request/reply exchange uses
 * the shared stream at a time, frames the command with CommonClass.MakePacket, writes it, reads
 * the reply into the same buffer and hands it to CommonClass.ParsePacket, which also refreshes the
 * shared mAlarm, mResetAct and m_bRunning fields. The reply's command name picks the outcome: a
 * matching echo (ACK for directory removal) is decoded from fixed offsets, ERR gives an error
 * code, and any other name gives -38. Exceptions raised during the exchange are caught and
 * returned as -1 rather than thrown.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace CNCNetLib
{
    public partial class CNCInfoClass : System.IDisposable, ICNCInfo
    {
        /// <summary>
        /// Asks the controller to remove the directory named by strDirectory. Returns 0 on an ACK
        /// reply. Otherwise it returns a negative code: -1 with no endpoints, no connection or any
        /// exception during the exchange; -17 for a path with two or more backslashes; -32 when the
        /// permission check is negative; -9 for a short reply; -15 on ERR; -38 for any other reply.
        /// A nonzero CheckPermOnWorking result is returned as it stands.
        /// </summary>
        public int REMOVE_directory(string strDirectory)
        {
            int st = 0;
            // idx is used only as the argument passed to Check_current_permission below.
            ushort idx = 1;

            // Every early return before the try runs before the semaphore is taken, so none of
            // them needs a release.
            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            // Any nonzero result ends the call, positive or negative, and is handed back
            // unchanged.
            st = CheckPermOnWorking();
            if (st != 0)
                return st;

            // The pattern is one escaped backslash, so this counts backslashes in the path: a\b
            // has one and goes on, while a\b\c has two and is refused with -17. A path with no
            // backslash passes.
            if (Regex.Matches(strDirectory, "\\\\").Count > 1)
                return -17;

            // Only a negative result refuses the call, and it is always reported as -32 whatever
            // its own value was; zero and positive results continue.
            st = Check_current_permission(idx);
            if (st < 0)
                return -32;

            CommonClass p = new CommonClass();
            try
            {
                // Waiting here and releasing in finally keeps each command's write and the read of
                // its reply together, so two commands cannot interleave on the one connection.
                CMDSemaphore.WaitOne();

                // A missing or disconnected client gives -1 without anything being written.
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string CMD = "RMD";
                    // FinalBuffer holds the outgoing packet first and is then reused for the
                    // incoming reply; PollCMDName and PollParams receive the parsed name and
                    // parameters.
                    byte[] FinalBuffer = new byte[4096];
                    byte[] CMD_Name = new byte[512];
                    byte[] Params = new byte[2048];
                    byte[] PollCMDName = new byte[512];
                    byte[] PollParams = new byte[2048];
                    byte[] ReceivedBuffer = new byte[4096];

                    UInt16 ParamLen = 0;
                    UInt16 PollParamLen = 0;

                    UInt32 Status = 0;
                    UInt32 ReturnCode = 0;

                    int PacketLen = 0;

                    NetworkStream nt = m_TcpClient.GetStream();
                    // Bounds how long the blocking Read below may wait; if it expires, the stream
                    // throws and the catch turns that into -1.
                    nt.ReadTimeout = mTimeout;

                    Array.Clear(CMD_Name, 0, CMD_Name.Length);
                    // The name is sent as ASCII; CMD_Name now refers to a new 3-byte array, and
                    // that length is what MakePacket receives as the name length.
                    CMD_Name = Encoding.ASCII.GetBytes(CMD);

                    Array.Clear(Params, 0, Params.Length);
                    // The path is encoded with mFileSystemEncoding, not ASCII, and the encoded
                    // byte count becomes ParamLen, so a path whose characters take two bytes each
                    // gives twice its character count.
                    Params = mFileSystemEncoding.GetBytes(strDirectory);
                    ParamLen = (UInt16)Params.Length;

                    // MakePacket writes the framed request into FinalBuffer and returns its
                    // length, which is exactly the number of bytes sent.
                    PacketLen = p.MakePacket(FinalBuffer, CMD_Name, (ushort)CMD_Name.Length, Params,0,0, ParamLen);
                    nt.Write(FinalBuffer, 0, PacketLen);

                    // One Read of at most 4000 bytes must return more than MinPacketSize bytes;
                    // otherwise nothing is parsed and the call ends with -9.
                    if (nt.Read(FinalBuffer, 0, 4000) > MinPacketSize)
                    {
                        // Besides filling the name, parameter and length fields, ParsePacket
                        // overwrites the instance's mAlarm, mResetAct and m_bRunning, so even a
                        // directory removal refreshes that shared state.
                        p.ParsePacket(FinalBuffer, PollCMDName, ref PollParamLen, PollParams, ref Status, ref ReturnCode, ref ParamLen, out mAlarm, out mResetAct, out m_bRunning);

                        // The first PollParamLen bytes of PollCMDName are taken as the reply name;
                        // an exact, case-sensitive match with ACK means success.
                        if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), "ACK") == 0)
                        {
                            st = 0;
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), "ERR") == 0)
                        {
                            // ERR maps to the fixed -15 here; unlike the readers below, the text
                            // carried in PollParams is not parsed.
                            st = -15;
                        }
                        else
                        {
                            // Any other reply name gives -38.
                            st = -38;
                        }
                    }
                    else
                    {
                        st = -9;
                    }
                }
                else
                {
                    st = -1;
                }
            }
            catch
            {
                // Covers a read timeout, a closed stream or a failure inside the packet helpers;
                // each becomes -1.
                st = -1;
            }
            finally
            {
                // Because this runs on every exit from the try, a timeout or parse failure still
                // frees the connection for the next command.
                CMDSemaphore.Release();
            }

            return st;
        }

        /// <summary>
        /// Reads the number of axes the controller reports for Channel. Returns the status word
        /// carried in the reply, with the count in AxisCount, or an ERR code parsed from the reply
        /// text. It returns -1, -9, -38 or -999 for the connection, short-reply, wrong-reply and
        /// empty-reply cases. Unlike REMOVE_directory it makes no permission checks before sending.
        /// </summary>
        public int READ_axis_count(UInt16 Channel, out ushort AxisCount)
        {
            int st = 0;
            // The count starts at 0, so every failing path leaves a defined value for the caller.
            AxisCount = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass p = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string CMD = "R_AXISCOUNT";
                    byte[] FinalBuffer = new byte[4096];
                    byte[] CMD_Name = new byte[512];
                    byte[] Params = new byte[2048];
                    byte[] PollCMDName = new byte[512];
                    byte[] PollParams = new byte[2048];
                    byte[] ReceivedBuffer = new byte[4096];

                    UInt16 ParamLen = 0;
                    UInt16 PollParamLen = 0;

                    UInt32 Status = 0;
                    UInt32 ReturnCode = 0;

                    int PacketLen = 0;

                    NetworkStream nt = m_TcpClient.GetStream();
                    nt.ReadTimeout = mTimeout;

                    Array.Clear(CMD_Name, 0, CMD_Name.Length);
                    CMD_Name = Encoding.ASCII.GetBytes(CMD);

                    Array.Clear(Params, 0, Params.Length);
                    // The only request parameter is the channel as two bytes in the host's byte
                    // order; for example, channel 3 becomes 03 00 on a little-endian host, and
                    // ParamLen goes from 0 to 2.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, Params, ParamLen, 2);
                    ParamLen += 2;

                    PacketLen = p.MakePacket(FinalBuffer, CMD_Name, (ushort)CMD_Name.Length, Params, 0, 0, ParamLen);
                    nt.Write(FinalBuffer, 0, PacketLen);

                    // The status and count are decoded from the bytes this one Read returns; no
                    // further read is made for them.
                    if (nt.Read(FinalBuffer, 0, 4000) > MinPacketSize)
                    {
                        // ParamLen is passed by ref and overwritten with the reply's parameter
                        // length, so from here on it no longer holds the 2 request bytes.
                        p.ParsePacket(FinalBuffer, PollCMDName, ref PollParamLen, PollParams, ref Status, ref ReturnCode, ref ParamLen, out mAlarm, out mResetAct, out m_bRunning);

                        // A successful reply echoes the request name, R_AXISCOUNT here, rather
                        // than sending ACK.
                        if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), CMD) == 0)
                        {
                            // Decoding reads FinalBuffer directly, starting after the header and
                            // the echoed name. With the 11-byte name, the status is at HEADER_SIZE
                            // + 11 and AxisCount 4 bytes later, at HEADER_SIZE + 15.
                            int idx = CommonClass.HEADER_SIZE + CMD_Name.Length;
                            // An echoed reply with no parameters returns -999 at once with
                            // AxisCount still 0; finally still releases the semaphore on this
                            // path.
                            if (ParamLen == 0) return -999;
                            // The controller's status becomes the return value, so a nonzero
                            // status reaches the caller alongside the decoded count.
                            st = BitConverter.ToInt32(FinalBuffer, idx);
                            idx += 4;

                            AxisCount = BitConverter.ToUInt16(FinalBuffer, idx);
                            idx += 2;
                        } 
                        else if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), "ERR") == 0)
                        {
                            // ERR carries its code as decimal text in PollParams, with the
                            // ParamLen written by ParsePacket as its length. Text "-5" returns -5,
                            // while text that is not a number makes Convert.ToInt32 throw, and the
                            // catch returns -1.
                            st = Convert.ToInt32(Encoding.ASCII.GetString(PollParams, 0, ParamLen));
                        }
                        else
                        {
                            // Any reply name other than the echo or ERR gives -38.
                            st = -38;
                        }
                    }
                    else
                    {
                        // A reply no longer than MinPacketSize is not parsed and gives -9.
                        st = -9;
                    }
                } 
                else
                {
                    st = -1;
                }
            }
            catch
            {
                // A failed ERR conversion, a timeout or a read past the end of FinalBuffer all
                // arrive here and become -1.
                st = -1;
            }
            finally
            {
                // Runs on the early -999 return too, so no path out of the try leaves the
                // semaphore taken.
                CMDSemaphore.Release();
            }

            return st;
        }

        /// <summary>
        /// Same exchange and return codes as READ_axis_count, but sends R_SPINDLECOUNT and stores
        /// the count in SpindleCount.
        /// </summary>
        public int READ_spindle_count(UInt16 Channel, out ushort SpindleCount)
        {
            int st = 0;
            // SpindleCount stays 0 on every path that does not decode a reply.
            SpindleCount = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass p = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string CMD = "R_SPINDLECOUNT";
                    byte[] FinalBuffer = new byte[4096];
                    byte[] CMD_Name = new byte[512];
                    byte[] Params = new byte[2048];
                    byte[] PollCMDName = new byte[512];
                    byte[] PollParams = new byte[2048];
                    byte[] ReceivedBuffer = new byte[4096];

                    UInt16 ParamLen = 0;
                    UInt16 PollParamLen = 0;

                    UInt32 Status = 0;
                    UInt32 ReturnCode = 0;

                    int PacketLen = 0;

                    NetworkStream nt = m_TcpClient.GetStream();
                    nt.ReadTimeout = mTimeout;

                    Array.Clear(CMD_Name, 0, CMD_Name.Length);
                    CMD_Name = Encoding.ASCII.GetBytes(CMD);

                    Array.Clear(Params, 0, Params.Length);
                    // Channel 12 would be sent as 0C 00 on a little-endian host; the request never
                    // carries more than these 2 parameter bytes.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, Params, ParamLen, 2);
                    ParamLen += 2;

                    PacketLen = p.MakePacket(FinalBuffer, CMD_Name, (ushort)CMD_Name.Length, Params, 0, 0, ParamLen);
                    nt.Write(FinalBuffer, 0, PacketLen);

                    // The count is taken only from this first Read's bytes.
                    if (nt.Read(FinalBuffer, 0, 4000) > MinPacketSize)
                    {
                        p.ParsePacket(FinalBuffer, PollCMDName, ref PollParamLen, PollParams, ref Status, ref ReturnCode, ref ParamLen, out mAlarm, out mResetAct, out m_bRunning);

                        // Success is signalled by the echoed R_SPINDLECOUNT, compared
                        // case-sensitively over the PollParamLen bytes of the parsed name.
                        if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), CMD) == 0)
                        {
                            // R_SPINDLECOUNT is 14 bytes, so the status sits at HEADER_SIZE + 14
                            // and SpindleCount at HEADER_SIZE + 18.
                            int idx = CommonClass.HEADER_SIZE + CMD_Name.Length;
                            // An empty parameter block yields -999 before anything is read from
                            // the buffer.
                            if (ParamLen == 0) return -999;
                            st = BitConverter.ToInt32(FinalBuffer, idx);
                            idx += 4;

                            SpindleCount = BitConverter.ToUInt16(FinalBuffer, idx);
                            idx += 2;
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), "ERR") == 0)
                        {
                            // The returned code is whatever integer the ERR text spells; a
                            // non-numeric text throws and becomes -1.
                            st = Convert.ToInt32(Encoding.ASCII.GetString(PollParams, 0, ParamLen));
                        }
                        else
                        {
                            // An unexpected reply name leaves SpindleCount at 0 and gives -38.
                            st = -38;
                        }
                    }
                    else
                    {
                        st = -9;
                    }
                }
                else
                {
                    st = -1;
                }
            }
            catch
            {
                st = -1;
            }
            finally
            {
                // Released whether the exchange succeeded, returned -999 or threw.
                CMDSemaphore.Release();
            }

            return st;
        }

        /// <summary>
        /// Sends R_SERVO_CURRENT for Channel and decodes a variable-length table: a status, a
        /// record count, then one 7-byte record per entry holding an axis number, a signed value
        /// and a flag. Returns the status from the reply; on success the three arrays each have
        /// AxisCount entries in reply order. The failure codes match READ_axis_count.
        /// </summary>
        public int READ_servo_load_peak(UInt16 Channel, out UInt16 AxisCount, out UInt16[] AxisNr, out Boolean[] Result, out int[] AxisValue)
        {
            int st = 0;
            // All arrays stay null and AxisCount stays 0 on every path that fails before the count
            // is decoded.
            AxisValue = null;
            Result = null;
            AxisNr = null;
            
            AxisCount = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass p = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string CMD = "R_SERVO_CURRENT";
                    byte[] FinalBuffer = new byte[4096];
                    byte[] CMD_Name = new byte[512];
                    byte[] Params = new byte[2048];
                    byte[] PollCMDName = new byte[512];
                    byte[] PollParams = new byte[2048];
                    byte[] ReceivedBuffer = new byte[4096];

                    UInt16 ParamLen = 0;
                    UInt16 PollParamLen = 0;

                    UInt32 Status = 0;
                    UInt32 ReturnCode = 0;

                    int PacketLen = 0;

                    NetworkStream nt = m_TcpClient.GetStream();
                    nt.ReadTimeout = mTimeout;

                    Array.Clear(CMD_Name, 0, CMD_Name.Length);
                    CMD_Name = Encoding.ASCII.GetBytes(CMD);

                    Array.Clear(Params, 0, Params.Length);
                    // The channel is the only request parameter, 2 bytes in the host's byte order.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, Params, ParamLen, 2);
                    ParamLen += 2;

                    PacketLen = p.MakePacket(FinalBuffer, CMD_Name, (ushort)CMD_Name.Length, Params, 0, 0, ParamLen);
                    nt.Write(FinalBuffer, 0, PacketLen);

                    // nRead is kept because the table can extend past what this first Read
                    // returned, and the follow-up reads start from this count.
                    int nRead = nt.Read(FinalBuffer, 0, 4000);
                    if (nRead > MinPacketSize)
                    {
                        p.ParsePacket(FinalBuffer, PollCMDName, ref PollParamLen, PollParams, ref Status, ref ReturnCode, ref ParamLen, out mAlarm, out mResetAct, out m_bRunning);

                        if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), CMD) == 0)
                        {
                            // With the 15-byte name R_SERVO_CURRENT, the status is at HEADER_SIZE
                            // + 15 and the count at HEADER_SIZE + 19.
                            int idx = CommonClass.HEADER_SIZE + CMD_Name.Length;
                            // -999 here leaves the arrays null and AxisCount 0.
                            if (ParamLen == 0) return -999;
                            // ReadReplyAtLeast gets the stream, the buffer, the bytes held so far
                            // and the offset where the status and count end (idx + 6). Its result
                            // becomes the new byte count before those six bytes are decoded.
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 6);
                            st = BitConverter.ToInt32(FinalBuffer, idx);
                            idx += 4;

                            AxisCount = BitConverter.ToUInt16(FinalBuffer, idx);
                            idx += 2;
                            // The second target is the end of the table at 7 bytes per record:
                            // with idx at HEADER_SIZE + 21 and AxisCount 4, it asks for
                            // HEADER_SIZE + 49.
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 7 * AxisCount);

                            // The arrays are sized from the reply's count, so a count of 0 gives
                            // three empty arrays rather than null.
                            AxisNr = new ushort[AxisCount];
                            AxisValue = new int[AxisCount];
                            Result = new Boolean[AxisCount];

                            // Each record is an axis number (2 bytes), a signed value (4 bytes)
                            // and a flag byte; idx moves 7 bytes per record, and entry Cnt of all
                            // three arrays comes from the same record.
                            for (int Cnt = 0; Cnt < AxisCount; Cnt++)
                            {
                                AxisNr[Cnt] = BitConverter.ToUInt16(FinalBuffer, idx);
                                idx += 2;

                                AxisValue[Cnt] = BitConverter.ToInt32(FinalBuffer, idx);
                                idx += 4;

                                // Only a flag byte of exactly 1 gives true; 0, 2 or 255 all give
                                // false.
                                if (FinalBuffer[idx] == 1)
                                    Result[Cnt] = true;
                                else
                                    Result[Cnt] = false;

                                idx++;
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), "ERR") == 0)
                        {
                            // A controller-side error returns its decimal code, and the arrays
                            // stay null.
                            st = Convert.ToInt32(Encoding.ASCII.GetString(PollParams, 0, ParamLen));
                        }
                        else
                        {
                            // -38 means the reply named neither this command nor ERR.
                            st = -38;
                        }
                    }
                    else
                    {
                        // -9 means the first Read returned MinPacketSize bytes or fewer.
                        st = -9;
                    }
                }
                else
                {
                    st = -1;
                }
            }
            catch
            {
                // If the exception comes during the record loop, AxisCount and the arrays are
                // already set and keep what was filled so far, while the return value becomes -1.
                st = -1;
            }
            finally
            {
                // Released after every exchange, including the -999 return and any throw.
                CMDSemaphore.Release();
            }

            return st;
        }

        /// <summary>
        /// Same table format and return codes as READ_servo_load_peak, requested with
        /// R_SPINDLE_CURRENT; AxisCount is the number of records the reply carries.
        /// </summary>
        public int READ_spindle_load_peak(UInt16 Channel, out UInt16 AxisCount, out UInt16[] AxisNr, out Boolean[] Result, out int[] AxisValue)
        {
            int st = 0;
            AxisValue = null;
            Result = null;
            AxisNr = null;

            // The count and arrays keep these empty values unless an echoed reply is decoded.
            AxisCount = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass p = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string CMD = "R_SPINDLE_CURRENT";
                    byte[] FinalBuffer = new byte[4096];
                    byte[] CMD_Name = new byte[512];
                    byte[] Params = new byte[2048];
                    byte[] PollCMDName = new byte[512];
                    byte[] PollParams = new byte[2048];
                    byte[] ReceivedBuffer = new byte[4096];

                    UInt16 ParamLen = 0;
                    UInt16 PollParamLen = 0;

                    UInt32 Status = 0;
                    UInt32 ReturnCode = 0;

                    int PacketLen = 0;

                    NetworkStream nt = m_TcpClient.GetStream();
                    nt.ReadTimeout = mTimeout;

                    Array.Clear(CMD_Name, 0, CMD_Name.Length);
                    CMD_Name = Encoding.ASCII.GetBytes(CMD);

                    Array.Clear(Params, 0, Params.Length);
                    // Channel 1 goes out as 01 00 on a little-endian host.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, Params, ParamLen, 2);
                    ParamLen += 2;

                    PacketLen = p.MakePacket(FinalBuffer, CMD_Name, (ushort)CMD_Name.Length, Params, 0, 0, ParamLen);
                    nt.Write(FinalBuffer, 0, PacketLen);

                    // The first Read may hold only part of the table; nRead records how much
                    // arrived.
                    int nRead = nt.Read(FinalBuffer, 0, 4000);
                    if (nRead > MinPacketSize)
                    {
                        p.ParsePacket(FinalBuffer, PollCMDName, ref PollParamLen, PollParams, ref Status, ref ReturnCode, ref ParamLen, out mAlarm, out mResetAct, out m_bRunning);

                        if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), CMD) == 0)
                        {
                            // R_SPINDLE_CURRENT is 17 bytes, the longest name in these methods, so
                            // the status is at HEADER_SIZE + 17 and the count at HEADER_SIZE + 21.
                            int idx = CommonClass.HEADER_SIZE + CMD_Name.Length;
                            if (ParamLen == 0) return -999;
                            // The status and count are not decoded until the buffer holds at least
                            // up to idx + 6, as reported by ReadReplyAtLeast.
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 6);
                            st = BitConverter.ToInt32(FinalBuffer, idx);
                            idx += 4;

                            AxisCount = BitConverter.ToUInt16(FinalBuffer, idx);
                            idx += 2;
                            // After the count, idx is HEADER_SIZE + 23, so a single record needs
                            // bytes up to HEADER_SIZE + 30.
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 7 * AxisCount);

                            AxisNr = new ushort[AxisCount];
                            AxisValue = new int[AxisCount];
                            Result = new Boolean[AxisCount];

                            // The loop reads records back to back with no padding: axis number,
                            // then value, then flag.
                            for (int Cnt = 0; Cnt < AxisCount; Cnt++)
                            {
                                AxisNr[Cnt] = BitConverter.ToUInt16(FinalBuffer, idx);
                                idx += 2;

                                AxisValue[Cnt] = BitConverter.ToInt32(FinalBuffer, idx);
                                idx += 4;

                                // The flag is a single byte compared against 1; every other value
                                // maps to false.
                                if (FinalBuffer[idx] == 1)
                                    Result[Cnt] = true;
                                else
                                    Result[Cnt] = false;

                                idx++;
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), "ERR") == 0)
                        {
                            // The ERR code is parsed from text, not read as binary like the status
                            // above.
                            st = Convert.ToInt32(Encoding.ASCII.GetString(PollParams, 0, ParamLen));
                        }
                        else
                        {
                            // -38 for any other reply name.
                            st = -38;
                        }
                    }
                    else
                    {
                        // Short first read: -9 without parsing.
                        st = -9;
                    }
                }
                else
                {
                    st = -1;
                }
            }
            catch
            {
                // An exception raised after the arrays were allocated still returns -1; the caller
                // should not rely on partially filled arrays.
                st = -1;
            }
            finally
            {
                // Frees the connection for the next command on every path.
                CMDSemaphore.Release();
            }

            return st;
        }

        /// <summary>
        /// Requests R_SERVO_LOAD for Channel and decodes the same status, count and 7-byte record
        /// table as READ_servo_load_peak, with the same return codes and the same empty out values
        /// on failure.
        /// </summary>
        public int READ_servo_load(UInt16 Channel, out UInt16 AxisCount, out UInt16[] AxisNr, out Boolean[] Result, out int[] AxisValue)
        {
            int st = 0;
            AxisValue = null;
            Result = null;
            AxisNr = null;

            // Reset to 0 so a failure before decoding cannot leave a stale count.
            AxisCount = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass p = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string CMD = "R_SERVO_LOAD";
                    byte[] FinalBuffer = new byte[4096];
                    byte[] CMD_Name = new byte[512];
                    byte[] Params = new byte[2048];
                    byte[] PollCMDName = new byte[512];
                    byte[] PollParams = new byte[2048];
                    byte[] ReceivedBuffer = new byte[4096];

                    UInt16 ParamLen = 0;
                    UInt16 PollParamLen = 0;

                    UInt32 Status = 0;
                    UInt32 ReturnCode = 0;

                    int PacketLen = 0;

                    NetworkStream nt = m_TcpClient.GetStream();
                    nt.ReadTimeout = mTimeout;

                    Array.Clear(CMD_Name, 0, CMD_Name.Length);
                    CMD_Name = Encoding.ASCII.GetBytes(CMD);

                    Array.Clear(Params, 0, Params.Length);
                    // For channel 2 the parameter bytes are 02 00 on a little-endian host.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, Params, ParamLen, 2);
                    ParamLen += 2;

                    PacketLen = p.MakePacket(FinalBuffer, CMD_Name, (ushort)CMD_Name.Length, Params, 0, 0, ParamLen);
                    nt.Write(FinalBuffer, 0, PacketLen);

                    // Replies longer than one Read are completed below through ReadReplyAtLeast,
                    // starting from this byte count.
                    int nRead = nt.Read(FinalBuffer, 0, 4000);
                    if (nRead > MinPacketSize)
                    {
                        p.ParsePacket(FinalBuffer, PollCMDName, ref PollParamLen, PollParams, ref Status, ref ReturnCode, ref ParamLen, out mAlarm, out mResetAct, out m_bRunning);

                        if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), CMD) == 0)
                        {
                            // The 12-byte name R_SERVO_LOAD puts the status at HEADER_SIZE + 12
                            // and the count at HEADER_SIZE + 16.
                            int idx = CommonClass.HEADER_SIZE + CMD_Name.Length;
                            if (ParamLen == 0) return -999;
                            // Makes sure the buffer reaches at least to the end of the status and
                            // count before BitConverter reads them.
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 6);
                            st = BitConverter.ToInt32(FinalBuffer, idx);
                            idx += 4;

                            AxisCount = BitConverter.ToUInt16(FinalBuffer, idx);
                            idx += 2;
                            // With idx at HEADER_SIZE + 18 and AxisCount 2, the table ends at
                            // HEADER_SIZE + 32 (18 + 2 × 7).
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 7 * AxisCount);

                            // One slot per record; all three arrays share the same length and
                            // index.
                            AxisNr = new ushort[AxisCount];
                            AxisValue = new int[AxisCount];
                            Result = new Boolean[AxisCount];

                            for (int Cnt = 0; Cnt < AxisCount; Cnt++)
                            {
                                AxisNr[Cnt] = BitConverter.ToUInt16(FinalBuffer, idx);
                                idx += 2;

                                // Values are read as signed 32-bit integers in the host's byte
                                // order, so negative values keep their sign.
                                AxisValue[Cnt] = BitConverter.ToInt32(FinalBuffer, idx);
                                idx += 4;

                                // Only exactly 1 gives true.
                                if (FinalBuffer[idx] == 1)
                                    Result[Cnt] = true;
                                else
                                    Result[Cnt] = false;

                                idx++;
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), "ERR") == 0)
                        {
                            // A numeric ERR text is returned as it stands; anything else throws
                            // and becomes -1.
                            st = Convert.ToInt32(Encoding.ASCII.GetString(PollParams, 0, ParamLen));
                        }
                        else
                        {
                            // -38 for an unrecognised reply name.
                            st = -38;
                        }
                    }
                    else
                    {
                        // -9 when the reply is too short to parse.
                        st = -9;
                    }
                }
                else
                {
                    st = -1;
                }
            }
            catch
            {
                // Any failure inside the exchange is reported as -1, regardless of what st held
                // before.
                st = -1;
            }
            finally
            {
                // Releasing here keeps the semaphore balanced even after the -999 return.
                CMDSemaphore.Release();
            }

            return st;
        }

        /// <summary>
        /// Requests R_SPINDLE_LOAD for Channel; the decoding, out arrays and return codes are those
        /// of READ_servo_load_peak.
        /// </summary>
        public int READ_spindle_load(UInt16 Channel, out UInt16 AxisCount, out UInt16[] AxisNr, out Boolean[] Result, out int[] AxisValue)
        {
            int st = 0;
            AxisValue = null;
            Result = null;
            AxisNr = null;

            // AxisCount 0 and null arrays are what callers receive on every early failure.
            AxisCount = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass p = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string CMD = "R_SPINDLE_LOAD";
                    byte[] FinalBuffer = new byte[4096];
                    byte[] CMD_Name = new byte[512];
                    byte[] Params = new byte[2048];
                    byte[] PollCMDName = new byte[512];
                    byte[] PollParams = new byte[2048];
                    byte[] ReceivedBuffer = new byte[4096];

                    UInt16 ParamLen = 0;
                    UInt16 PollParamLen = 0;

                    UInt32 Status = 0;
                    UInt32 ReturnCode = 0;

                    int PacketLen = 0;

                    NetworkStream nt = m_TcpClient.GetStream();
                    nt.ReadTimeout = mTimeout;

                    Array.Clear(CMD_Name, 0, CMD_Name.Length);
                    CMD_Name = Encoding.ASCII.GetBytes(CMD);

                    Array.Clear(Params, 0, Params.Length);
                    // Channel is copied as its two raw bytes; no other parameter is sent.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, Params, ParamLen, 2);
                    ParamLen += 2;

                    PacketLen = p.MakePacket(FinalBuffer, CMD_Name, (ushort)CMD_Name.Length, Params, 0, 0, ParamLen);
                    nt.Write(FinalBuffer, 0, PacketLen);

                    // Keeps the received length so the follow-up reads append after it.
                    int nRead = nt.Read(FinalBuffer, 0, 4000);
                    if (nRead > MinPacketSize)
                    {
                        p.ParsePacket(FinalBuffer, PollCMDName, ref PollParamLen, PollParams, ref Status, ref ReturnCode, ref ParamLen, out mAlarm, out mResetAct, out m_bRunning);

                        if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), CMD) == 0)
                        {
                            // R_SPINDLE_LOAD is 14 bytes, so the status is at HEADER_SIZE + 14 and
                            // the count at HEADER_SIZE + 18.
                            int idx = CommonClass.HEADER_SIZE + CMD_Name.Length;
                            // No parameters in an echoed reply means -999 and empty out values.
                            if (ParamLen == 0) return -999;
                            // The status and count must both be present in the buffer before
                            // decoding.
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 6);
                            st = BitConverter.ToInt32(FinalBuffer, idx);
                            idx += 4;

                            AxisCount = BitConverter.ToUInt16(FinalBuffer, idx);
                            idx += 2;
                            // With idx at HEADER_SIZE + 20 and AxisCount 3, the records must reach
                            // HEADER_SIZE + 41.
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 7 * AxisCount);

                            AxisNr = new ushort[AxisCount];
                            AxisValue = new int[AxisCount];
                            Result = new Boolean[AxisCount];

                            // Each pass consumes exactly 7 bytes, so record Cnt starts 7 × Cnt
                            // bytes after the count.
                            for (int Cnt = 0; Cnt < AxisCount; Cnt++)
                            {
                                AxisNr[Cnt] = BitConverter.ToUInt16(FinalBuffer, idx);
                                idx += 2;

                                AxisValue[Cnt] = BitConverter.ToInt32(FinalBuffer, idx);
                                idx += 4;

                                // A flag of 1 is true, and any other byte is false.
                                if (FinalBuffer[idx] == 1)
                                    Result[Cnt] = true;
                                else
                                    Result[Cnt] = false;

                                idx++;
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), "ERR") == 0)
                        {
                            // Returns the decimal code spelled in PollParams; the arrays remain
                            // null.
                            st = Convert.ToInt32(Encoding.ASCII.GetString(PollParams, 0, ParamLen));
                        }
                        else
                        {
                            // Neither the echo nor ERR: -38.
                            st = -38;
                        }
                    }
                    else
                    {
                        // First Read returned too few bytes: -9.
                        st = -9;
                    }
                }
                else
                {
                    st = -1;
                }
            }
            catch
            {
                // -1 also covers failures inside ReadReplyAtLeast or the record loop.
                st = -1;
            }
            finally
            {
                // Runs after every exchange so the next command can take the semaphore.
                CMDSemaphore.Release();
            }

            return st;
        }
        /// <summary>
        /// Requests R_SERVO_SPEED for Channel and returns the reply's status with the per-axis
        /// table decoded into AxisNr, AxisValue and Result, exactly as READ_servo_load_peak does.
        /// </summary>
        public int READ_servo_speed(UInt16 Channel, out UInt16 AxisCount, out UInt16[] AxisNr, out Boolean[] Result, out int[] AxisValue)
        {
            int st = 0;
            AxisValue = null;
            Result = null;
            AxisNr = null;

            // The count stays 0 unless a matching reply is decoded.
            AxisCount = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass p = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string CMD = "R_SERVO_SPEED";
                    byte[] FinalBuffer = new byte[4096];
                    byte[] CMD_Name = new byte[512];
                    byte[] Params = new byte[2048];
                    byte[] PollCMDName = new byte[512];
                    byte[] PollParams = new byte[2048];
                    byte[] ReceivedBuffer = new byte[4096];

                    UInt16 ParamLen = 0;
                    UInt16 PollParamLen = 0;

                    UInt32 Status = 0;
                    UInt32 ReturnCode = 0;

                    int PacketLen = 0;

                    NetworkStream nt = m_TcpClient.GetStream();
                    nt.ReadTimeout = mTimeout;

                    Array.Clear(CMD_Name, 0, CMD_Name.Length);
                    CMD_Name = Encoding.ASCII.GetBytes(CMD);

                    Array.Clear(Params, 0, Params.Length);
                    // Channel 258 would be sent as 02 01 on a little-endian host, low byte first.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, Params, ParamLen, 2);
                    ParamLen += 2;

                    PacketLen = p.MakePacket(FinalBuffer, CMD_Name, (ushort)CMD_Name.Length, Params, 0, 0, ParamLen);
                    nt.Write(FinalBuffer, 0, PacketLen);

                    // The byte count from this Read is the starting point for any further reads of
                    // the table.
                    int nRead = nt.Read(FinalBuffer, 0, 4000);
                    if (nRead > MinPacketSize)
                    {
                        p.ParsePacket(FinalBuffer, PollCMDName, ref PollParamLen, PollParams, ref Status, ref ReturnCode, ref ParamLen, out mAlarm, out mResetAct, out m_bRunning);

                        if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), CMD) == 0)
                        {
                            // R_SERVO_SPEED is 13 bytes, so the status is at HEADER_SIZE + 13 and
                            // the count at HEADER_SIZE + 17.
                            int idx = CommonClass.HEADER_SIZE + CMD_Name.Length;
                            if (ParamLen == 0) return -999;
                            // Ensures the 4-byte status and 2-byte count are in the buffer before
                            // they are read.
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 6);
                            st = BitConverter.ToInt32(FinalBuffer, idx);
                            idx += 4;

                            AxisCount = BitConverter.ToUInt16(FinalBuffer, idx);
                            idx += 2;
                            // With idx at HEADER_SIZE + 19 and AxisCount 5, the table needs bytes
                            // up to HEADER_SIZE + 54.
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 7 * AxisCount);

                            // Arrays of length AxisCount; a count of 0 skips the loop and returns
                            // empty arrays.
                            AxisNr = new ushort[AxisCount];
                            AxisValue = new int[AxisCount];
                            Result = new Boolean[AxisCount];

                            for (int Cnt = 0; Cnt < AxisCount; Cnt++)
                            {
                                AxisNr[Cnt] = BitConverter.ToUInt16(FinalBuffer, idx);
                                idx += 2;

                                AxisValue[Cnt] = BitConverter.ToInt32(FinalBuffer, idx);
                                idx += 4;

                                // Exactly 1 means true.
                                if (FinalBuffer[idx] == 1)
                                    Result[Cnt] = true;
                                else
                                    Result[Cnt] = false;

                                idx++;
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), "ERR") == 0)
                        {
                            // The ERR text is turned into the return value; non-numeric text
                            // throws and becomes -1.
                            st = Convert.ToInt32(Encoding.ASCII.GetString(PollParams, 0, ParamLen));
                        }
                        else
                        {
                            // Reply named another command: -38.
                            st = -38;
                        }
                    }
                    else
                    {
                        // Too short to parse: -9.
                        st = -9;
                    }
                }
                else
                {
                    st = -1;
                }
            }
            catch
            {
                // An exception during the loop leaves the arrays partly filled and the return
                // value at -1.
                st = -1;
            }
            finally
            {
                // Always released so the shared connection is never left locked by this call.
                CMDSemaphore.Release();
            }

            return st;
        }

        /// <summary>
        /// Requests R_SPINDLE_SPEED for Channel with the same table decoding and return codes as
        /// READ_servo_load_peak.
        /// </summary>
        public int READ_spindle_speed(UInt16 Channel, out UInt16 AxisCount, out UInt16[] AxisNr, out Boolean[] Result, out int[] AxisValue)
        {
            int st = 0;
            AxisValue = null;
            Result = null;
            AxisNr = null;

            // The empty defaults stand on every failing path before the count is read.
            AxisCount = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass p = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string CMD = "R_SPINDLE_SPEED";
                    byte[] FinalBuffer = new byte[4096];
                    byte[] CMD_Name = new byte[512];
                    byte[] Params = new byte[2048];
                    byte[] PollCMDName = new byte[512];
                    byte[] PollParams = new byte[2048];
                    byte[] ReceivedBuffer = new byte[4096];

                    UInt16 ParamLen = 0;
                    UInt16 PollParamLen = 0;

                    UInt32 Status = 0;
                    UInt32 ReturnCode = 0;

                    int PacketLen = 0;

                    NetworkStream nt = m_TcpClient.GetStream();
                    nt.ReadTimeout = mTimeout;

                    Array.Clear(CMD_Name, 0, CMD_Name.Length);
                    CMD_Name = Encoding.ASCII.GetBytes(CMD);

                    Array.Clear(Params, 0, Params.Length);
                    // The request carries just the 2-byte channel.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, Params, ParamLen, 2);
                    ParamLen += 2;

                    PacketLen = p.MakePacket(FinalBuffer, CMD_Name, (ushort)CMD_Name.Length, Params, 0, 0, ParamLen);
                    nt.Write(FinalBuffer, 0, PacketLen);

                    // The first chunk of the reply; ReadReplyAtLeast builds on this count.
                    int nRead = nt.Read(FinalBuffer, 0, 4000);
                    if (nRead > MinPacketSize)
                    {
                        p.ParsePacket(FinalBuffer, PollCMDName, ref PollParamLen, PollParams, ref Status, ref ReturnCode, ref ParamLen, out mAlarm, out mResetAct, out m_bRunning);

                        if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), CMD) == 0)
                        {
                            // R_SPINDLE_SPEED is 15 bytes, so the status is at HEADER_SIZE + 15
                            // and the count at HEADER_SIZE + 19.
                            int idx = CommonClass.HEADER_SIZE + CMD_Name.Length;
                            if (ParamLen == 0) return -999;
                            // The buffer must reach idx + 6 before the status and count can be
                            // read.
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 6);
                            st = BitConverter.ToInt32(FinalBuffer, idx);
                            idx += 4;

                            AxisCount = BitConverter.ToUInt16(FinalBuffer, idx);
                            idx += 2;
                            // With idx at HEADER_SIZE + 21 and AxisCount 2, the records end at
                            // HEADER_SIZE + 35.
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 7 * AxisCount);

                            AxisNr = new ushort[AxisCount];
                            AxisValue = new int[AxisCount];
                            Result = new Boolean[AxisCount];

                            // Records are decoded in reply order, so AxisNr[0] describes the first
                            // record, not necessarily axis 0.
                            for (int Cnt = 0; Cnt < AxisCount; Cnt++)
                            {
                                AxisNr[Cnt] = BitConverter.ToUInt16(FinalBuffer, idx);
                                idx += 2;

                                AxisValue[Cnt] = BitConverter.ToInt32(FinalBuffer, idx);
                                idx += 4;

                                // Only a byte equal to 1 sets the flag.
                                if (FinalBuffer[idx] == 1)
                                    Result[Cnt] = true;
                                else
                                    Result[Cnt] = false;

                                idx++;
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), "ERR") == 0)
                        {
                            // The ERR code arrives as text and is parsed to an integer.
                            st = Convert.ToInt32(Encoding.ASCII.GetString(PollParams, 0, ParamLen));
                        }
                        else
                        {
                            // Any other reply name: -38.
                            st = -38;
                        }
                    }
                    else
                    {
                        // Reply too short: -9.
                        st = -9;
                    }
                }
                else
                {
                    st = -1;
                }
            }
            catch
            {
                // Every exception in the exchange maps to -1.
                st = -1;
            }
            finally
            {
                // The semaphore is released whatever the outcome.
                CMDSemaphore.Release();
            }

            return st;
        }
        /// <summary>
        /// Requests R_SERVO_TEMP for Channel and decodes the reply's status, record count and
        /// 7-byte per-axis records into the out arrays, with the same return codes as the other
        /// table readers.
        /// </summary>
        public int READ_servo_temperature(UInt16 Channel, out UInt16 AxisCount, out UInt16[] AxisNr, out Boolean[] Result, out int[] AxisValue)
        {
            int st = 0;
            AxisValue = null;
            Result = null;
            AxisNr = null;

            // AxisCount 0 with null arrays is the result of every early failure.
            AxisCount = 0;

            if (LocalIP == null || RemoteIP == null)
            {
                return -1;
            }

            CommonClass p = new CommonClass();
            try
            {
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    string CMD = "R_SERVO_TEMP";
                    byte[] FinalBuffer = new byte[4096];
                    byte[] CMD_Name = new byte[512];
                    byte[] Params = new byte[2048];
                    byte[] PollCMDName = new byte[512];
                    byte[] PollParams = new byte[2048];
                    byte[] ReceivedBuffer = new byte[4096];

                    UInt16 ParamLen = 0;
                    UInt16 PollParamLen = 0;

                    UInt32 Status = 0;
                    UInt32 ReturnCode = 0;

                    int PacketLen = 0;

                    NetworkStream nt = m_TcpClient.GetStream();
                    nt.ReadTimeout = mTimeout;

                    Array.Clear(CMD_Name, 0, CMD_Name.Length);
                    CMD_Name = Encoding.ASCII.GetBytes(CMD);

                    Array.Clear(Params, 0, Params.Length);
                    // The channel is the only request parameter.
                    Array.Copy(BitConverter.GetBytes(Channel), 0, Params, ParamLen, 2);
                    ParamLen += 2;

                    PacketLen = p.MakePacket(FinalBuffer, CMD_Name, (ushort)CMD_Name.Length, Params, 0, 0, ParamLen);
                    nt.Write(FinalBuffer, 0, PacketLen);

                    // Later reads for the rest of the table start from this byte count.
                    int nRead = nt.Read(FinalBuffer, 0, 4000);
                    if (nRead > MinPacketSize)
                    {
                        p.ParsePacket(FinalBuffer, PollCMDName, ref PollParamLen, PollParams, ref Status, ref ReturnCode, ref ParamLen, out mAlarm, out mResetAct, out m_bRunning);

                        if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), CMD) == 0)
                        {
                            // R_SERVO_TEMP is 12 bytes, so the status is at HEADER_SIZE + 12 and
                            // the count at HEADER_SIZE + 16.
                            int idx = CommonClass.HEADER_SIZE + CMD_Name.Length;
                            if (ParamLen == 0) return -999;
                            // Status and count are read only once the buffer reaches idx + 6.
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 6);
                            st = BitConverter.ToInt32(FinalBuffer, idx);
                            idx += 4;

                            AxisCount = BitConverter.ToUInt16(FinalBuffer, idx);
                            idx += 2;
                            // With idx at HEADER_SIZE + 18 and AxisCount 6, the records run to
                            // HEADER_SIZE + 60.
                            nRead = ReadReplyAtLeast(nt, FinalBuffer, nRead, idx + 7 * AxisCount);

                            AxisNr = new ushort[AxisCount];
                            AxisValue = new int[AxisCount];
                            Result = new Boolean[AxisCount];

                            // Seven bytes per pass: axis number, signed value, flag.
                            for (int Cnt = 0; Cnt < AxisCount; Cnt++)
                            {
                                AxisNr[Cnt] = BitConverter.ToUInt16(FinalBuffer, idx);
                                idx += 2;

                                AxisValue[Cnt] = BitConverter.ToInt32(FinalBuffer, idx);
                                idx += 4;

                                // Only exactly 1 gives true; all other bytes give false.
                                if (FinalBuffer[idx] == 1)
                                    Result[Cnt] = true;
                                else
                                    Result[Cnt] = false;

                                idx++;
                            }
                        }
                        else if (string.Compare(Encoding.ASCII.GetString(PollCMDName, 0, PollParamLen), "ERR") == 0)
                        {
                            // The ERR code is parsed from its decimal text, and the arrays stay
                            // null.
                            st = Convert.ToInt32(Encoding.ASCII.GetString(PollParams, 0, ParamLen));
                        }
                        else
                        {
                            // Unexpected reply name: -38.
                            st = -38;
                        }
                    }
                    else
                    {
                        // A first Read of MinPacketSize bytes or fewer: -9.
                        st = -9;
                    }
                }
                else
                {
                    st = -1;
                }
            }
            catch
            {
                // Timeouts, bad ERR text and out-of-range reads all return -1 from here.
                st = -1;
            }
            finally
            {
                // Last step of every exchange: the shared connection is handed back for the next
                // command.
                CMDSemaphore.Release();
            }

            return st;
        }
    }
}
