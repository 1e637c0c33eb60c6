/*
 * Runs the start-day protection commands of CNCInfoClass over the shared TCP connection: writing a
 * start code, reading the code length the device requires, reading the deadline date, and
 * exchanging lock and release files with the device. Each method first checks LocalIP and
 * RemoteIP, then takes CMDSemaphore, builds a request with CommonClass.MakePacket, writes it to
 * m_TcpClient's stream, reads one reply and splits it with ParsePacket, which also overwrites
 * mAlarm, mResetAct and m_bRunning from that reply. A reply that echoes the request command
 * carries the result, an "ERR" reply carries a decimal error code, and any other reply gives -38.
 * The file methods send the source file in chunks of at most 3000 bytes, with "ACK" replies
 * between chunks. The download variants then receive the device's file packet by packet, answering
 * each packet with CmdACK until the announced total has arrived. WRITE_Expiration_StartCode calls
 * READ_Expiration_StartCode_Length before it takes the semaphore itself.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Management;
using System.IO;

namespace CNCNetLib
{
    public partial class CNCInfoClass : System.IDisposable, ICNCInfo
    {
        /// <summary>
        /// [2143]起動可能日数保護
        /// 起動可能日数保護の起動コードを書き込みます。
        /// </summary>
        /// <param name="strStartCode">起動コード</param>
        /// <returns>0 : 正常終了, 0以外 : 異常</returns>
        public int WRITE_Expiration_StartCode(string strStartCode)
        {
            // res holds the code returned at the end: 0 for success, otherwise a negative code set
            // below or the value the device sends back.
            int res = 0;
            int Length = 0;

            // Without both endpoint addresses no exchange is attempted. -1 is returned before the
            // semaphore is taken, so no Release is owed.
            if ((LocalIP == null) || (RemoteIP == null))
                return -1;

            // The required code length is requested first, in a separate locked exchange that has
            // finished before this method calls WaitOne. Any non-zero result from that query is
            // returned unchanged.
            res = READ_Expiration_StartCode_Length(out Length);

            if(res == 0)
            {
                // The code must match the device's length exactly. With a reported length of 16,
                // either null or "ABC" (3 characters) returns -17 and nothing is sent.
                if ((strStartCode == null) || (strStartCode.Length != Length))
                    return -17;
            }
            else
            {
                return res;
            }

            // comncl is a per-call helper that builds and parses packets and sends
            // acknowledgements; it holds no connection state of its own here.
            CommonClass comncl = new CommonClass();

            try
            {
                // CMDSemaphore keeps one command exchange at a time on the shared stream. The
                // finally block releases it on every path after this point, including the early
                // return of -999.
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null)
                {
                    if (m_TcpClient.Connected)
                    {
                        // After cmdbuf is reassigned below, cmdbuf.Length is the length of this
                        // command text (11 bytes for W_EXP_SCODE). That length fixes where the
                        // result code sits in the reply.
                        string strCmd = "W_EXP_SCODE";
                        byte[] tmpbuf = new byte[4096];
                        byte[] cmdbuf = new byte[512];
                        byte[] databuf = new byte[2048];
                        byte[] rescmdbuf = new byte[512];
                        byte[] resdatabuf = new byte[2048];
                        byte[] rtnbuf = new byte[4096];

                        ushort rescbyte = 0;
                        ushort resdbyte = 0;
                        uint strno = 0;
                        uint cmdno = 0;
                        int length = 0;

                        NetworkStream nwStream = m_TcpClient.GetStream();
                        // ReadTimeout is set from mTimeout on every call. A read that runs past it
                        // throws, and the catch below turns that into -1 rather than the -9 code.
                        nwStream.ReadTimeout = mTimeout;

                        Array.Clear(cmdbuf, 0, cmdbuf.Length);
                        cmdbuf = Encoding.ASCII.GetBytes(strCmd);

                        Array.Clear(databuf, 0, databuf.Length);
                        // The code's ASCII bytes go into databuf at offset resdbyte, which is
                        // still 0 here. resdbyte then becomes the data length given to MakePacket,
                        // so a 16-character code sends 16 data bytes.
                        Array.Copy(Encoding.ASCII.GetBytes(strStartCode), 0, databuf, resdbyte, strStartCode.Length);
                        resdbyte += (ushort)strStartCode.Length;

                        // strno and cmdno are both 0 because only one request packet is sent.
                        // length is the byte count MakePacket placed in tmpbuf, and only that many
                        // bytes are written.
                        length = comncl.MakePacket(tmpbuf, cmdbuf, (ushort)cmdbuf.Length, databuf, strno, cmdno, resdbyte);

                        nwStream.Write(tmpbuf, 0, length);

                        // One Read of at most 4000 bytes (4096 minus 96) is treated as the whole
                        // reply. A read that returns MinPacketSize bytes or fewer is reported as
                        // -9; this includes 0 bytes when the peer has closed.
                        if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                        {
                            // ParsePacket fills the reply's command, data and length fields. As a
                            // side effect it overwrites mAlarm, mResetAct and m_bRunning, so those
                            // fields always reflect the last reply received by any method.
                            comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf,
                             ref strno, ref cmdno, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                            if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), strCmd) == 0)
                            {
                                // The result is read directly from tmpbuf, just past the header
                                // and the echoed command. For W_EXP_SCODE that offset is
                                // HEADER_SIZE + 11, and the value is a 4-byte integer in the
                                // machine's byte order.
                                int ptr = CommonClass.HEADER_SIZE + cmdbuf.Length;

                                // An echo with no data has no result code to read, so -999 is
                                // returned. Because this return is inside the try, the finally
                                // block still releases the semaphore.
                                if (resdbyte == 0)
                                {
                                    return -999;
                                }
                                res = BitConverter.ToInt32(tmpbuf, ptr);
                                ptr += 4;
                            }
                            else if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                            {
                                // An ERR reply carries its error as decimal ASCII text, so "-5"
                                // becomes -5. Text that is not a number makes Convert.ToInt32
                                // throw, and the catch then returns -1.
                                res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                            }
                            else
                            {
                                res = -38;    //(-38) コマンド応答解釈不可
                            }

                        }
                        else
                        {
                            res = -9; // (-9) タイムアウトエラー
                        }
                    }
                    else
                    {
                        res = -1;
                    }
                }
                else
                {
                    res = -1;
                }
            }
            catch
            {
                // Every exception raised during the exchange ends as -1, whatever its cause: a
                // read timeout, a closed socket, or a failed number conversion.
                res = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return res;
        }

        /// <summary>
        /// [2144]起動コード長さ確認
        /// 起動可能日数保護の起動コードの文字長さを返します。
        /// </summary>
        /// <param name="StartCode_Length">起動コードの文字長さ</param>
        /// <returns>0 : 正常終了, 0以外 : 異常</returns>
        public int READ_Expiration_StartCode_Length(out int StartCode_Length)
        {
            int res = 0;

            // StartCode_Length stays 0 on every failure path. It is overwritten only when the
            // device's own result code is 0.
            StartCode_Length = 0;

            if ((LocalIP == null) || (RemoteIP == null))
                return -1;

            CommonClass comncl = new CommonClass();

            try
            {
                // The lock is held only for this single exchange. WRITE_Expiration_StartCode
                // relies on that, because it calls this method before taking the same semaphore.
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null)
                {
                    if (m_TcpClient.Connected)
                    {
                        // The command is 16 ASCII bytes, so the result code in the reply starts at
                        // HEADER_SIZE + 16.
                        string strCmd = "R_EXP_SCODE_SIZE";
                        byte[] tmpbuf = new byte[4096];
                        byte[] cmdbuf = new byte[512];
                        byte[] databuf = new byte[2048];
                        byte[] rescmdbuf = new byte[512];
                        byte[] resdatabuf = new byte[2048];
                        byte[] rtnbuf = new byte[4096];

                        ushort rescbyte = 0;
                        ushort resdbyte = 0;
                        uint strno = 0;
                        uint cmdno = 0;
                        int length = 0;

                        NetworkStream nwStream = m_TcpClient.GetStream();
                        nwStream.ReadTimeout = mTimeout;

                        Array.Clear(cmdbuf, 0, cmdbuf.Length);
                        cmdbuf = Encoding.ASCII.GetBytes(strCmd);

                        // This request carries no data: resdbyte is still 0 when it is passed to
                        // MakePacket as the data length.
                        Array.Clear(databuf, 0, databuf.Length);

                        length = comncl.MakePacket(tmpbuf, cmdbuf, (ushort)cmdbuf.Length, databuf, strno, cmdno, resdbyte);

                        nwStream.Write(tmpbuf, 0, length);

                        if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                        {
                            comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf,
                             ref strno, ref cmdno, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                            if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), strCmd) == 0)
                            {
                                int ptr = CommonClass.HEADER_SIZE + cmdbuf.Length;

                                if (resdbyte == 0)
                                {
                                    return -999;
                                }
                                // After the echoed command the reply holds a 4-byte result code.
                                // Only when that code is 0 does a second 4-byte integer follow
                                // with the length.
                                res = BitConverter.ToInt32(tmpbuf, ptr);
                                ptr += 4;

                                if (res == 0)
                                {
                                    // For example, a result of 0 followed by 16 sets
                                    // StartCode_Length to 16. WRITE_Expiration_StartCode then
                                    // compares that value with the character count of the caller's
                                    // code.
                                    StartCode_Length = BitConverter.ToInt32(tmpbuf, ptr);
                                    ptr += 4;
                                }

                            }
                            else if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                            {
                                // The device's textual error code is returned as is.
                                // StartCode_Length keeps its initial 0.
                                res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                            }
                            else
                            {
                                res = -38;    //(-38) コマンド応答解釈不可
                            }

                        }
                        else
                        {
                            res = -9; // (-9) タイムアウトエラー
                        }
                    }
                    else
                    {
                        res = -1;
                    }
                }
                else
                {
                    res = -1;
                }
            }
            catch
            {
                res = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return res;

        }

        /// <summary>
        /// [2145]締め切り年月日確認
        /// 起動可能日数保護の起動可能日数の締め切り年月日を返します。
        /// </summary>
        /// <param name="strDeadline">年月日(yyyy-mm-dd)</param>
        /// <returns>0 : 正常終了, 0以外 : 異常</returns>
        public int READ_Expiration_Deadline(out string strDeadline)
        {
            int res = 0;

            // strDeadline stays null unless the device reports result 0 together with the date.
            strDeadline = null;

            if ((LocalIP == null) || (RemoteIP == null))
                return -1;

            CommonClass comncl = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null)
                {
                    if (m_TcpClient.Connected)
                    {
                        // The command is 14 ASCII bytes, so the result code starts at HEADER_SIZE
                        // + 14 in tmpbuf.
                        string strCmd = "R_EXP_DEADLINE";
                        byte[] tmpbuf = new byte[4096];
                        byte[] cmdbuf = new byte[512];
                        byte[] databuf = new byte[2048];
                        byte[] rescmdbuf = new byte[512];
                        byte[] resdatabuf = new byte[2048];
                        byte[] rtnbuf = new byte[4096];

                        ushort rescbyte = 0;
                        ushort resdbyte = 0;
                        uint strno = 0;
                        uint cmdno = 0;
                        int length = 0;

                        NetworkStream nwStream = m_TcpClient.GetStream();
                        nwStream.ReadTimeout = mTimeout;

                        Array.Clear(cmdbuf, 0, cmdbuf.Length);
                        cmdbuf = Encoding.ASCII.GetBytes(strCmd);

                        Array.Clear(databuf, 0, databuf.Length);

                        length = comncl.MakePacket(tmpbuf, cmdbuf, (ushort)cmdbuf.Length, databuf, strno, cmdno, resdbyte);

                        nwStream.Write(tmpbuf, 0, length);

                        if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                        {
                            comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf,
                             ref strno, ref cmdno, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                            if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), strCmd) == 0)
                            {
                                int ptr = CommonClass.HEADER_SIZE + cmdbuf.Length;

                                if (resdbyte == 0)
                                {
                                    return -999;
                                }
                                // The reply holds a 4-byte result code; on success a fixed 10-byte
                                // date field follows it.
                                res = BitConverter.ToInt32(tmpbuf, ptr);
                                ptr += 4;

                                if (res == 0)
                                {
                                    // The date is read as 10 ASCII bytes, the width of yyyy-mm-dd.
                                    // Trailing NUL padding is removed, so a shorter value comes
                                    // back without it.
                                    strDeadline = Encoding.ASCII.GetString(tmpbuf, ptr, 10).TrimEnd('\0');
                                    ptr += 10;
                                }

                            }
                            else if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                            {
                                // An ERR reply's decimal text becomes the return value, and
                                // strDeadline remains null.
                                res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                            }
                            else
                            {
                                res = -38;    //(-38) コマンド応答解釈不可
                            }

                        }
                        else
                        {
                            res = -9; // (-9) タイムアウトエラー
                        }
                    }
                    else
                    {
                        res = -1;
                    }
                }
                else
                {
                    res = -1;
                }
            }
            catch
            {
                res = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }
            return res;
        }


        /// <summary>
        /// 起動可能日数保護ロックファイル取得
        /// データファイルを送信し、起動可能日数保護のロックファイルを受信します。
        /// </summary>
        /// <param name="TarFilename">データファイルパス</param>
        /// <param name="DestFilename">ファイルデータファイルパス</param>
        /// <returns>0 : 正常終了, 0以外 : 異常</returns>
        public int Expiration_Download_LockFile_With_File(string TarFilename, string DestFilename)
        {
            // BinFile first holds the source file being sent and is later reused for the lock file
            // written to DestFilename. The finally block closes whichever file it holds at that
            // point.
            FileStream BinFile = null;
            FileInfo fileinfo = new FileInfo(TarFilename);
            uint filelength = 0;

            // A missing, unopenable or empty source file returns -21 before the connection or the
            // semaphore is touched.
            if (fileinfo.Exists)
            {
                try
                {
                    BinFile = new FileStream(TarFilename, FileMode.Open, FileAccess.Read);
                    // filelength is kept as a uint because it is passed to MakePacket in a uint
                    // slot. It is also the bound for the chunk loop below.
                    filelength = (uint)(fileinfo.Length);
                    if (filelength == 0)
                    {
                        BinFile.Close();
                        return -21;
                    }
                }
                catch
                {
                    return -21;
                }
            }
            else
                return -21;

            int res = 0;

            // The source file is already open at this point, so it is closed before -1 is
            // returned.
            if ((LocalIP == null) || (RemoteIP == null))
            {
                BinFile.Close();
                return -1;
            }

            CommonClass comncl = new CommonClass();

            try
            {
                // The semaphore is held for the whole multi-packet exchange, so no other command
                // can interleave packets with this transfer.
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null)
                {
                    if (m_TcpClient.Connected)
                    {
                        string strCmd = "DL_TPFILE_SET";
                        byte[] tmpbuf = new byte[4096];
                        byte[] cmdbuf = new byte[512];
                        byte[] databuf = new byte[2048];
                        byte[] rescmdbuf = new byte[512];
                        byte[] resdatabuf = new byte[2048];
                        byte[] rtnbuf = new byte[4096];

                        ushort rescbyte = 0;
                        ushort resdbyte = 0;
                        // totallength and contlength are overwritten by every ParsePacket call.
                        // After the lock file's first packet arrives, totallength is the size of
                        // the file the device returns.
                        uint totallength = 0;
                        uint contlength = 0;
                        uint sendlength = 0;
                        int readlength;
                        int length = 0;
                        // sendbytes caps each outgoing chunk at 3000 bytes. That fits in rtnbuf
                        // (4096 bytes) and in the ushort data length passed to MakePacket.
                        int sendbytes = 3000;
                        bool bExitFlag = false;

                        NetworkStream nwStream = m_TcpClient.GetStream();
                        nwStream.ReadTimeout = mTimeout;

                        Array.Clear(cmdbuf, 0, cmdbuf.Length);
                        cmdbuf = Encoding.ASCII.GetBytes(strCmd);

                        Array.Clear(databuf, 0, databuf.Length);
                        // The opening request announces the size twice: as decimal ASCII text in
                        // the data, and as the filelength argument to MakePacket with contlength
                        // 0. For example, 7000 becomes the 4 bytes "7000".
                        databuf = Encoding.ASCII.GetBytes(filelength.ToString());

                        length = comncl.MakePacket(tmpbuf, cmdbuf, (ushort)cmdbuf.Length, databuf, filelength, contlength, (ushort)databuf.Length);

                        nwStream.Write(tmpbuf, 0, length);

                        if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                        {
                            comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf,
                             ref totallength, ref contlength, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                            // The device must accept the announcement with ACK before any file
                            // bytes are sent. An ERR reply returns its code, and any other reply
                            // gives -38 in the else branch below.
                            if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ACK") == 0)
                            {
                                // tmpno numbers the chunks 0, 1, 2 and so on. The number goes in
                                // the slot that held contlength in the opening request, and
                                // filelength is repeated in every chunk.
                                int tmpno = 0;
                                while (!bExitFlag)
                                {
                                    // Each chunk is whichever is smaller, the bytes remaining or
                                    // 3000. A 7000-byte file therefore goes out as 3000, 3000 and
                                    // 1000 bytes, numbered 0, 1 and 2.
                                    readlength = (long)(filelength - sendlength) < sendbytes ? (int)(filelength - sendlength) : sendbytes;
                                    BinFile.Read(rtnbuf, 0, readlength);
                                    length = comncl.MakePacket(tmpbuf, cmdbuf, (ushort)cmdbuf.Length, rtnbuf,
                                        filelength, (uint)tmpno++, (ushort)readlength);
                                    nwStream.Write(tmpbuf, 0, length);

                                    sendlength += (uint)readlength;

                                    // After the last chunk the loop exits without reading a reply.
                                    // The device's answer to that chunk is read further down,
                                    // where it is expected to start the lock file.
                                    if (sendlength == filelength)
                                    {
                                        bExitFlag = true;
                                        break;
                                    }

                                    // Between chunks the device must answer ACK before sending
                                    // continues. An ERR reply or an unknown reply stops the
                                    // transfer with the corresponding code.
                                    if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                                    {
                                        comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf, ref totallength,
                                            ref contlength, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                                        if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ACK") == 0)
                                        {
                                            continue;
                                        }
                                        else if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "DL_TPFILE_SET") == 0)
                                        {
                                            break;
                                        }
                                        else if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                                        {
                                            res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                                            break;
                                        }
                                        else
                                        {
                                            res = -38;    // (-38) コマンド応答解釈不可
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        res = -9; // (-9) タイムアウトエラー
                                        break;
                                    }
                                }

                                // bExitFlag is true only when every byte of the source was sent.
                                // It is then cleared and reused to mark when the incoming file is
                                // complete.
                                if (bExitFlag)
                                {
                                    bExitFlag = false;
                                    if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                                    {
                                        comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf,
                                            ref totallength, ref contlength, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                                        // The reply to the final chunk is expected to be the lock
                                        // file's first packet, named DL_TPFILE_SET. That packet
                                        // carries the file's total size in totallength and its
                                        // first bytes in resdatabuf.
                                        if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "DL_TPFILE_SET") == 0)
                                        {
                                            // The source file is closed here so that BinFile can
                                            // hold the destination file instead.
                                            if (BinFile != null)
                                                BinFile.Close();

                                            try
                                            {
                                                // Any existing file at DestFilename is deleted and a
                                                // new file is created. If either step fails, -21 is
                                                // returned and the finally block still releases the
                                                // semaphore.
                                                System.IO.File.Delete(DestFilename);
                                                BinFile = new FileStream(DestFilename,
                                                  System.IO.FileMode.CreateNew, FileAccess.ReadWrite);
                                            }
                                            catch
                                            {
                                                if (BinFile != null)
                                                    BinFile.Close();
                                                return -21;
                                            }


                                            uint sendpos = 0;
                                            // Bytes are written through the writer's BaseStream,
                                            // which is BinFile itself, so the raw packet bytes
                                            // reach the file without any text encoding.
                                            StreamWriter stWriter = new StreamWriter(BinFile);
                                            Stream out_str = stWriter.BaseStream;
                                            // The first packet's bytes are written before the loop
                                            // starts. If they already make up the whole file,
                                            // bExitFlag is set and the loop is skipped.
                                            out_str.Write(resdatabuf, 0, resdbyte);
                                            sendpos += resdbyte;
                                            if (sendpos == totallength)
                                            {
                                                bExitFlag = true;
                                            }

                                            // Every received packet, including the first, is
                                            // answered with CmdACK, which prompts the device to
                                            // send the next packet.
                                            comncl.CmdACK(nwStream);

                                            // Example: totallength 4500 arriving as packets of
                                            // 2000, 2000 and 500 bytes. sendpos goes 2000, 4000,
                                            // 4500, and the loop ends after the third packet.
                                            while ((!bExitFlag) && (sendpos < totallength))
                                            {
                                                if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                                                {
                                                    comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf,
                                                            ref totallength, ref contlength, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                                                    if ((string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ACK") == 0) && (totallength == 0))
                                                    {
                                                        continue;
                                                    }
                                                    else if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "DL_TPFILE_SET") == 0)
                                                    {
                                                        // sendpos is advanced and the device is acknowledged
                                                        // before the chunk is written to the file. Testing
                                                        // >= rather than == also ends the loop if the last
                                                        // packet goes past the announced total.
                                                        sendpos += resdbyte;
                                                        comncl.CmdACK(nwStream);
                                                        out_str.Write(resdatabuf, 0, resdbyte);

                                                        if (sendpos >= totallength)
                                                        {
                                                            bExitFlag = true;
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                                                        {
                                                            //エラー
                                                            res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                                                            // An ERR reply during the download stops receiving.
                                                            // Whatever bytes arrived so far stay in the file,
                                                            // and the finally block closes it.
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            res = -38;    // (-38) コマンド応答解釈不可
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    res = -9; // (-9) タイムアウトエラー
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Here the device answered the final chunk with
                                            // something other than the lock file, so no
                                            // destination file is created.
                                            if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                                            {
                                                //エラー
                                                res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                                            }
                                            else
                                            {
                                                res = -38;    // (-38) コマンド応答解釈不可
                                            }
                                        }
                                    }
                                    else
                                    {
                                        res = -9; // (-9) タイムアウトエラー
                                    }
                                }
                                else
                                {
                                    res = -9; // (-9) タイムアウトエラー
                                }
                            }
                            else
                            {
                                // The opening announcement was refused, so no file bytes were
                                // sent.
                                if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                                {
                                    res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                                }
                                else
                                {
                                    res = -38;    //(-38) コマンド応答解釈不可
                                }
                            }

                        }
                        else
                        {
                            res = -9; // (-9) タイムアウトエラー
                        }
                    }
                    else
                    {
                        res = -1;
                    }
                }
                else
                {
                    res = -1;
                }
            }
            catch
            {
                res = -1;
            }
            finally
            {
                // This closes whichever file BinFile holds at the end, source or destination, and
                // releases the semaphore exactly once.
                if (BinFile != null)
                    BinFile.Close();
                CMDSemaphore.Release();
            }
            return res;
        }

        /// <summary>
        /// 起動可能日数保護ロックファイル取得
        /// 起動可能日数保護のロックファイルを受信します。
        /// </summary>
        /// <param name="DestFilename">ファイルデータファイルパス</param>
        /// <returns>0 : 正常終了, 0以外 : 異常</returns>
        public int Expiration_Download_LockFile_Without_File(string DestFilename)
        {
            // No source file is involved here: BinFile is used only for the destination, and
            // filelength stays 0.
            FileStream BinFile = null;
            uint filelength = 0;
            int res = 0;

            

            // With no file opened yet, a missing address can return -1 directly.
            if ((LocalIP == null) || (RemoteIP == null))
                return -1;

            CommonClass comncl = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null)
                {
                    if (m_TcpClient.Connected)
                    {
                        string strCmd = "DL_TPFILE_SET";
                        byte[] tmpbuf = new byte[4096];
                        byte[] cmdbuf = new byte[512];
                        byte[] databuf = new byte[2048];
                        byte[] rescmdbuf = new byte[512];
                        byte[] resdatabuf = new byte[2048];
                        byte[] rtnbuf = new byte[4096];

                        ushort rescbyte = 0;
                        ushort resdbyte = 0;
                        uint totallength = 0;
                        uint contlength = 0;
                        int length = 0;
                        bool bExitFlag = false;

                        NetworkStream nwStream = m_TcpClient.GetStream();
                        nwStream.ReadTimeout = mTimeout;

                        Array.Clear(cmdbuf, 0, cmdbuf.Length);
                        cmdbuf = Encoding.ASCII.GetBytes(strCmd);

                        Array.Clear(databuf, 0, databuf.Length);
                        // The opening request announces zero bytes to send: the data is the single
                        // character "0", and filelength and contlength are both 0.
                        databuf = Encoding.ASCII.GetBytes("0".ToString());

                        length = comncl.MakePacket(tmpbuf, cmdbuf, (ushort)cmdbuf.Length, databuf, filelength, contlength, (ushort)databuf.Length);

                        nwStream.Write(tmpbuf, 0, length);

                        if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                        {
                            comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf,
                             ref totallength, ref contlength, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                            // No chunks are sent in this variant, so the first reply must already
                            // be the lock file's first packet. An ERR reply or an unknown reply is
                            // handled in the else branch below.
                            if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "DL_TPFILE_SET") == 0)
                            {
                                if (BinFile != null)
                                    BinFile.Close();

                                try
                                {
                                    // DestFilename is replaced by a newly created file. If it
                                    // cannot be deleted or created, -21 is returned.
                                    System.IO.File.Delete(DestFilename);
                                    BinFile = new FileStream(DestFilename,
                                      System.IO.FileMode.CreateNew, FileAccess.ReadWrite);
                                }
                                catch
                                {
                                    if (BinFile != null)
                                        BinFile.Close();
                                    return -21;
                                }


                                uint sendpos = 0;
                                StreamWriter stWriter = new StreamWriter(BinFile);
                                Stream out_str = stWriter.BaseStream;
                                // The first packet's bytes are written and counted. If they equal
                                // totallength, the file is complete and the loop below never runs.
                                out_str.Write(resdatabuf, 0, resdbyte);
                                sendpos += resdbyte;
                                if (sendpos == totallength)
                                {
                                    bExitFlag = true;
                                }

                                // Each packet is acknowledged so the device sends the next one;
                                // the first packet is no exception.
                                comncl.CmdACK(nwStream);

                                //ファイルの受信と書き込みを堂々巡り
                                while ((!bExitFlag) && (sendpos < totallength))
                                {
                                    if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                                    {
                                        comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf,
                                                ref totallength, ref contlength, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                                        if ((string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ACK") == 0) && (totallength == 0))
                                        {
                                            continue;
                                        }
                                        else if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "DL_TPFILE_SET") == 0)
                                        {
                                            // Each further packet is counted, acknowledged and
                                            // then written. For example, with totallength 3000 and
                                            // packets of 2048 and 952 bytes, the second packet
                                            // ends the loop.
                                            sendpos += resdbyte;
                                            comncl.CmdACK(nwStream);
                                            out_str.Write(resdatabuf, 0, resdbyte);

                                            if (sendpos >= totallength)
                                            {
                                                //最後まで到着したら終了
                                                bExitFlag = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                                            {
                                                //エラー
                                                res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                                                break;
                                            }
                                            else
                                            {
                                                res = -38;    // (-38) コマンド応答解釈不可
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A short read ends the download with -9. The partial file
                                        // stays at DestFilename and is closed by the finally
                                        // block.
                                        res = -9; // (-9) タイムアウトエラー
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                                {
                                    //エラー
                                    res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                                }
                                else
                                {
                                    res = -38;    // (-38) コマンド応答解釈不可
                                }
                            }
                        }
                        else
                        {
                            res = -9; // (-9) タイムアウトエラー
                        }
                    }
                    else
                    {
                        res = -1;
                    }
                }
                else
                {
                    res = -1;
                }
            }
            catch
            {
                res = -1;
            }
            finally
            {
                if (BinFile != null)
                    BinFile.Close();
                CMDSemaphore.Release();
            }
            return res;
        }

        /// <summary>
        /// 起動可能日数保護ロックファイル送信
        /// 起動可能日数保護のロックファイルを送信します。
        /// </summary>
        /// <param name="TarFilename">データファイルパス</param>
        /// <returns>0 : 正常終了, 0以外 : 異常</returns>
        public int Expiration_Upload_LockFile_With_File(string TarFilename)
        {
            // BinFile holds only the source file in this method; nothing is received into a file.
            FileStream BinFile = null;
            FileInfo fileinfo = new FileInfo(TarFilename);
            uint filelength = 0;

            // A missing, unopenable or empty source returns -21 before any network activity.
            if (fileinfo.Exists)
            {
                try
                {
                    BinFile = new FileStream(TarFilename, FileMode.Open, FileAccess.Read);
                    filelength = (uint)(fileinfo.Length);
                    if (filelength == 0)
                    {
                        BinFile.Close();
                        return -21;
                    }
                }
                catch
                {
                    return -21;
                }
            }
            else
                return -21;

            int res = 0;

            // The source is already open here, so it is closed before -1 is returned.
            if ((LocalIP == null) || (RemoteIP == null))
            {
                BinFile.Close();
                return -1;
            }

            CommonClass comncl = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null)
                {
                    if (m_TcpClient.Connected)
                    {
                        string strCmd = "UL_TPFILE_SET";
                        byte[] tmpbuf = new byte[4096];
                        byte[] cmdbuf = new byte[512];
                        byte[] databuf = new byte[2048];
                        byte[] rescmdbuf = new byte[512];
                        byte[] resdatabuf = new byte[2048];
                        byte[] rtnbuf = new byte[4096];

                        ushort rescbyte = 0;
                        ushort resdbyte = 0;
                        uint totallength = 0;
                        uint contlength = 0;
                        uint sendlength = 0;
                        int readlength;
                        int length = 0;
                        int sendbytes = 3000;
                        bool bExitFlag = false;

                        NetworkStream nwStream = m_TcpClient.GetStream();
                        nwStream.ReadTimeout = mTimeout;

                        Array.Clear(cmdbuf, 0, cmdbuf.Length);
                        cmdbuf = Encoding.ASCII.GetBytes(strCmd);

                        Array.Clear(databuf, 0, databuf.Length);
                        // The announcement uses the same form as the download variants: the size
                        // as decimal text plus filelength in the header arguments, with contlength
                        // 0.
                        databuf = Encoding.ASCII.GetBytes(filelength.ToString());

                        length = comncl.MakePacket(tmpbuf, cmdbuf, (ushort)cmdbuf.Length, databuf, filelength, contlength, (ushort)databuf.Length);

                        nwStream.Write(tmpbuf, 0, length);

                        if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                        {
                            comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf,
                             ref totallength, ref contlength, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                            // The device must answer the announcement with ACK before chunks are
                            // sent.
                            if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ACK") == 0)
                            {
                                int tmpno = 0;
                                while (!bExitFlag)
                                {
                                    // Chunking works the same way: at most 3000 bytes per packet,
                                    // numbered by tmpno. A 3500-byte file goes out as 3000 and 500
                                    // bytes.
                                    readlength = (long)(filelength - sendlength) < sendbytes ? (int)(filelength - sendlength) : sendbytes;
                                    BinFile.Read(rtnbuf, 0, readlength);
                                    length = comncl.MakePacket(tmpbuf, cmdbuf, (ushort)cmdbuf.Length, rtnbuf,
                                        filelength, (uint)tmpno++, (ushort)readlength);
                                    nwStream.Write(tmpbuf, 0, length);

                                    sendlength += (uint)readlength;

                                    // Unlike the download variants, the loop does not break after
                                    // the last chunk. It still reads the device's reply to that
                                    // chunk, and the loop condition then ends it.
                                    if (sendlength == filelength)
                                    {
                                        bExitFlag = true;
                                    }

                                    if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                                    {
                                        comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf, ref totallength,
                                            ref contlength, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                                        // An ACK continues the loop. After the last chunk, an ACK
                                        // leaves res at 0 and the loop ends because bExitFlag is
                                        // set.
                                        if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ACK") == 0)
                                        {
                                            continue;
                                        }
                                        else if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "UL_TPFILE_SET") == 0)
                                        {
                                            // A UL_TPFILE_SET reply ends the upload. Its decimal
                                            // text becomes the return value, so "0" returns 0;
                                            // text that is not a number is turned into -1 by the
                                            // catch.
                                            res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                                            break;
                                        }
                                        else if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                                        {
                                            res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                                            break;
                                        }
                                        else
                                        {
                                            res = -38;    // (-38) コマンド応答解釈不可
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        res = -9; // (-9) タイムアウトエラー
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                                {
                                    res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                                }
                                else
                                {
                                    res = -38;    //(-38) コマンド応答解釈不可
                                }
                            }

                        }
                        else
                        {
                            res = -9; // (-9) タイムアウトエラー
                        }
                    }
                    else
                    {
                        res = -1;
                    }
                }
                else
                {
                    res = -1;
                }
            }
            catch
            {
                res = -1;
            }
            finally
            {
                // The source file is closed here on every path that reached the try block.
                if (BinFile != null)
                    BinFile.Close();
                CMDSemaphore.Release();
            }
            return res;
        }

        /// <summary>
        /// 起動可能日数保護解除ファイル取得
        /// データファイルを送信し、起動可能日数保護の解除ファイルを受信します。
        /// </summary>
        /// <param name="TarFilename">データファイルパス</param>
        /// <param name="DestFilename">ファイルデータファイルパス</param>
        /// <returns>0 : 正常終了, 0以外 : 異常</returns>
        public int Expiration_Download_ReleaseFile_With_File(string TarFilename, string DestFilename)
        {
            // This follows the same sequence as Expiration_Download_LockFile_With_File, but with
            // DL_TPFILE_RELEASE as both the request command and the expected reply. The file
            // written to DestFilename is the release file.
            FileStream BinFile = null;
            FileInfo fileinfo = new FileInfo(TarFilename);
            uint filelength = 0;

            // A missing, unopenable or empty source returns -21 before any network activity.
            if (fileinfo.Exists)
            {
                try
                {
                    BinFile = new FileStream(TarFilename, FileMode.Open, FileAccess.Read);
                    filelength = (uint)(fileinfo.Length);
                    if (filelength == 0)
                    {
                        BinFile.Close();
                        return -21;
                    }
                }
                catch
                {
                    return -21;
                }
            }
            else
                return -21;

            int res = 0;

            // The source is already open, so it is closed before -1 is returned.
            if ((LocalIP == null) || (RemoteIP == null))
            {
                BinFile.Close();
                return -1;
            }

            CommonClass comncl = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();
                if (m_TcpClient != null)
                {
                    if (m_TcpClient.Connected)
                    {
                        string strCmd = "DL_TPFILE_RELEASE";
                        byte[] tmpbuf = new byte[4096];
                        byte[] cmdbuf = new byte[512];
                        byte[] databuf = new byte[2048];
                        byte[] rescmdbuf = new byte[512];
                        byte[] resdatabuf = new byte[2048];
                        byte[] rtnbuf = new byte[4096];

                        ushort rescbyte = 0;
                        ushort resdbyte = 0;
                        uint totallength = 0;
                        uint contlength = 0;
                        uint sendlength = 0;
                        int readlength;
                        int length = 0;
                        int sendbytes = 3000;
                        bool bExitFlag = false;

                        NetworkStream nwStream = m_TcpClient.GetStream();
                        nwStream.ReadTimeout = mTimeout;

                        Array.Clear(cmdbuf, 0, cmdbuf.Length);
                        cmdbuf = Encoding.ASCII.GetBytes(strCmd);

                        Array.Clear(databuf, 0, databuf.Length);
                        // The size is announced as decimal text and as the filelength argument;
                        // for example, 1200 becomes "1200", 4 bytes of data.
                        databuf = Encoding.ASCII.GetBytes(filelength.ToString());

                        length = comncl.MakePacket(tmpbuf, cmdbuf, (ushort)cmdbuf.Length, databuf, filelength, contlength, (ushort)databuf.Length);

                        nwStream.Write(tmpbuf, 0, length);

                        if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                        {
                            comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf,
                             ref totallength, ref contlength, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                            // The device must accept the announcement with ACK before the first
                            // chunk is sent.
                            if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ACK") == 0)
                            {
                                int tmpno = 0;
                                while (!bExitFlag)
                                {
                                    // Chunks are at most 3000 bytes, so a 1200-byte file goes out
                                    // as a single chunk numbered 0 and the loop ends at once.
                                    readlength = (long)(filelength - sendlength) < sendbytes ? (int)(filelength - sendlength) : sendbytes;
                                    BinFile.Read(rtnbuf, 0, readlength);
                                    length = comncl.MakePacket(tmpbuf, cmdbuf, (ushort)cmdbuf.Length, rtnbuf,
                                        filelength, (uint)tmpno++, (ushort)readlength);
                                    nwStream.Write(tmpbuf, 0, length);

                                    sendlength += (uint)readlength;

                                    // The reply to the last chunk is not read here; it is read
                                    // below as the first packet of the release file.
                                    if (sendlength == filelength)
                                    {
                                        bExitFlag = true;
                                        break;
                                    }

                                    // Between chunks only ACK lets sending continue. An ERR reply
                                    // or an unknown reply stops with the corresponding code.
                                    if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                                    {
                                        comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf, ref totallength,
                                            ref contlength, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                                        if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ACK") == 0)
                                        {
                                            continue;
                                        }
                                        else if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "DL_TPFILE_RELEASE") == 0)
                                        {
                                            break;
                                        }
                                        else if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                                        {
                                            res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                                            break;
                                        }
                                        else
                                        {
                                            res = -38;    // (-38) コマンド応答解釈不可
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        res = -9; // (-9) タイムアウトエラー
                                        break;
                                    }
                                }

                                // bExitFlag is true only after the whole source was sent. It is
                                // cleared and reused to mark when the incoming file is complete.
                                if (bExitFlag)
                                {
                                    bExitFlag = false;
                                    if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                                    {
                                        comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf,
                                            ref totallength, ref contlength, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                                        // The release file's first packet must echo
                                        // DL_TPFILE_RELEASE, with the file's total size in
                                        // totallength.
                                        if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "DL_TPFILE_RELEASE") == 0)
                                        {
                                            // The source is closed so that BinFile can take the
                                            // destination file.
                                            if (BinFile != null)
                                                BinFile.Close();

                                            try
                                            {
                                                // Any existing file at DestFilename is replaced. If
                                                // creating the new file fails, -21 is returned, and
                                                // the semaphore is still released in the finally
                                                // block.
                                                System.IO.File.Delete(DestFilename);
                                                BinFile = new FileStream(DestFilename,
                                                  System.IO.FileMode.CreateNew, FileAccess.ReadWrite);
                                            }
                                            catch
                                            {
                                                if (BinFile != null)
                                                    BinFile.Close();
                                                return -21;
                                            }


                                            uint sendpos = 0;
                                            // Writing goes through the writer's BaseStream, which
                                            // is BinFile, so the bytes are stored raw.
                                            StreamWriter stWriter = new StreamWriter(BinFile);
                                            Stream out_str = stWriter.BaseStream;
                                            // If the first packet already holds totallength bytes,
                                            // bExitFlag is set and the receive loop is skipped.
                                            out_str.Write(resdatabuf, 0, resdbyte);
                                            sendpos += resdbyte;
                                            if (sendpos == totallength)
                                            {
                                                bExitFlag = true;
                                            }

                                            // The first packet is acknowledged like every later
                                            // one, so that the device continues sending.
                                            comncl.CmdACK(nwStream);

                                            // Receiving continues until sendpos reaches
                                            // totallength. For example, a 4096-byte file sent as
                                            // two 2048-byte packets finishes after the second
                                            // packet.
                                            while ((!bExitFlag) && (sendpos < totallength))
                                            {
                                                if (nwStream.Read(tmpbuf, 0, tmpbuf.Length - 96) > MinPacketSize)
                                                {
                                                    comncl.ParsePacket(tmpbuf, rescmdbuf, ref rescbyte, resdatabuf,
                                                            ref totallength, ref contlength, ref resdbyte, out mAlarm, out mResetAct, out m_bRunning);

                                                    if ((string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ACK") == 0) && (totallength == 0))
                                                    {
                                                        continue;
                                                    }
                                                    else if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "DL_TPFILE_RELEASE") == 0)
                                                    {
                                                        // The packet is counted and acknowledged before its
                                                        // bytes are written to the file.
                                                        sendpos += resdbyte;
                                                        comncl.CmdACK(nwStream);
                                                        out_str.Write(resdatabuf, 0, resdbyte);

                                                        if (sendpos >= totallength)
                                                        {
                                                            bExitFlag = true;
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                                                        {
                                                            //エラー
                                                            res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            res = -38;    // (-38) コマンド応答解釈不可
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    res = -9; // (-9) タイムアウトエラー
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The device answered the final chunk with something
                                            // other than the release file's first packet, so no
                                            // destination file is created.
                                            if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                                            {
                                                //エラー
                                                res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                                            }
                                            else
                                            {
                                                res = -38;    // (-38) コマンド応答解釈不可
                                            }
                                        }
                                    }
                                    else
                                    {
                                        res = -9; // (-9) タイムアウトエラー
                                    }
                                }
                                else
                                {
                                    res = -9; // (-9) タイムアウトエラー
                                }
                            }
                            else
                            {
                                // The opening announcement was refused with ERR or an unknown
                                // reply, and no chunk was sent.
                                if (string.Compare(Encoding.ASCII.GetString(rescmdbuf, 0, rescbyte), "ERR") == 0)
                                {
                                    res = Convert.ToInt32(Encoding.ASCII.GetString(resdatabuf, 0, resdbyte));
                                }
                                else
                                {
                                    res = -38;    //(-38) コマンド応答解釈不可
                                }
                            }

                        }
                        else
                        {
                            res = -9; // (-9) タイムアウトエラー
                        }
                    }
                    else
                    {
                        res = -1;
                    }
                }
                else
                {
                    res = -1;
                }
            }
            catch
            {
                res = -1;
            }
            finally
            {
                // This closes the source or destination file, whichever BinFile holds last, and
                // always releases the semaphore.
                if (BinFile != null)
                    BinFile.Close();
                CMDSemaphore.Release();
            }
            return res;
        }
    }
}
