/*
 * Moves files and commands between this host and a controller over the class's shared TCP
 * connection, one request per call, using packets built and parsed by CommonClass.
 * DOWNLOADMLCFileLCM pulls a file from the controller into a local file, and REFLASHMLC sends a
 * single command and reads its verdict. The five UPLOAD_Softpanel methods push a local file in
 * numbered chunks of at most 3000 bytes, waiting for an ACK after every chunk but the last and
 * then reading a final reply. Each method holds CMDSemaphore for its whole exchange and releases
 * it in finally, so that requests on the socket do not interleave. Every parsed reply overwrites
 * the shared mAlarm, mResetAct and m_bRunning fields. A result is 0 for success, a controller code
 * read as ASCII from a reply payload, or a local code such as -1, -9 or -38.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.IO;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        /// <summary>
        /// 기계 MLC 파일 전체를 업로드하는 함수
        /// strFileName : 기계 MLC 전체 파일을 가져올 저장 파일 위치 및 파일명
        /// return : 0 성공
        ///         -999 : NCU 프로그램에서 LCM 모드의 경우라 아직 compile 중
        ///         -21 : 저장 파일명 잘못됨.
        ///         -20 : 무효한 파일 핸들.
        ///         -11 : Hardware Packet CRC 이상.
        ///         -10 : 응답 Buffer의 용량부족.
        ///         -9 : 응답 Hardware Packet의 length 이상.
        ///         -8 : response timeout.
        ///         -1 : Soket closed, Device context handle이 invalid일 때.
        ///         -31 : 요청에 대해 해당명령어가 존재하지 않음
        /// </summary>
        private int DOWNLOADMLCFileLCM(string strFileName)
        {
            // Sends a DL_MLCLCM request and writes every returned payload to strFileName. A single
            // reply can carry the whole file. Otherwise the method ACKs each partial reply and
            // keeps reading until the bytes written reach the total that the controller reports.
            int nReturn = 0;
            // Set once the last byte arrives, or when the first reply is a bare ACK. It also ends
            // the receive loop below.
            bool bFinShFlag = false;
            FileStream fs = null;
            CommonClass CommClass = new CommonClass();
            string strMsgHeader;

            // This check runs before the semaphore is taken, so this early return must not and
            // does not release it.
            if (LocalIP == null || RemoteIP == null)
                return -1;  // Socket Error는 모두 -1로 정의 2011.9.2

            try
            {
                // From here on, the finally block releases the semaphore on every path, including
                // exceptions and the error codes set below.
                CMDSemaphore.WaitOne();
                // Deleting first makes the new file start empty, so no bytes from an older, longer
                // file can remain past the end of the new data. File.Delete does not throw when
                // the file is absent.
                File.Delete(strFileName);

                fs = new FileStream(strFileName, FileMode.OpenOrCreate);

                // A client that is null or reports no connection gives -1 without sending
                // anything. The local file has already been created empty at this point.
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    byte[] sPacket = new byte[4000];
                    byte[] sHWPacket = new byte[512];
                    byte[] sPayLoad = new byte[2048];
                    byte[] rHWPacket = new byte[512];
                    byte[] rPayLoad = new byte[2048];
                    byte[] buffer = new byte[4000];
                    ushort wPayLoad = 0, wAPI = 0;
                    uint lTotLength = 0, lPlaneNO = 0;
                    int l_length = 0, l_writelen = 0;
                    NetworkStream NetStream;
                    // Payload bytes are written through the writer's base stream, which is fs
                    // itself, so they reach the file as raw bytes with no text encoding.
                    StreamWriter sw = new StreamWriter(fs);
                    Stream stream = sw.BaseStream;

                    NetStream = m_TcpClient.GetStream();
                    // A read that waits longer than mTimeout makes NetworkStream throw an
                    // IOException, and the catch below turns that into -1.
                    NetStream.ReadTimeout = mTimeout;

                    Array.Clear(sHWPacket, 0, sHWPacket.Length);
                    // The command name becomes the header. The 512-byte array allocated above is
                    // replaced, so sHWPacket.Length is now the length of the name.
                    sHWPacket = Encoding.ASCII.GetBytes("DL_MLCLCM");

                    Array.Clear(sPayLoad, 0, sPayLoad.Length);
                    // The request carries no payload: the total length, the plane number and the
                    // payload length are all 0. MakePacket returns how many bytes of sPacket to
                    // send.
                    l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, sPayLoad, 0, 0, 0);

                    NetStream.Write(sPacket, 0, l_length);

                    // Each Read call is taken as one whole reply packet. A read of MinPacketSize
                    // bytes or fewer, including 0 on a closed connection, gives -9.
                    if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                    {
                        // ParsePacket fills the reply header and its length (wAPI), the payload
                        // and its length (wPayLoad), and the total transfer length. It also
                        // updates the alarm, reset and running fields that the class shares.
                        CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                        strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                        // A DL_MLCLCM reply with a nonzero total starts the data phase, and
                        // lTotLength is the full size that the controller will send.
                        if ((string.Compare(strMsgHeader, "DL_MLCLCM") == 0) && (lTotLength != 0))
                        {
                            stream.Write(rPayLoad, 0, wPayLoad);
                            l_writelen += wPayLoad;

                            // Example: a total of 1500 sent in one 1500-byte payload ends here
                            // with no ACK, while a total of 5000 goes on to the loop below.
                            if (l_writelen == lTotLength)
                            {
                                // File 전체 하나의 Payload에 담아 옴
                                bFinShFlag = true;
                            }
                            else
                            {
                                // The ACK asks the controller for the next part, and it goes out
                                // only while bytes are still owed.
                                CommClass.CmdACK(NetStream);

                                // Every parse refreshes lTotLength, so the loop bound follows the
                                // controller's latest total. Example: a total of 5000 sent as
                                // 2000, 2000 and 1000 bytes gets ACKs after 2000 and 4000. The
                                // third part reaches 5000 and ends the loop without a further ACK.
                                while (!bFinShFlag && l_writelen < lTotLength)
                                {
                                    // 여러 Payload에 담아 보내므로 Pparsing 필요
                                    if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                                    {
                                        CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                                        strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                                        // The end marker leaves nReturn at 0 and keeps whatever
                                        // has been written, even if fewer bytes than the earlier
                                        // total arrived.
                                        if ((string.Compare(strMsgHeader, "ACK") == 0) && (lTotLength == 0))
                                        {
                                            // 완료했음을 알려주는 패킷 ( Payload 없이 header만 받음 )
                                            break;
                                        }
                                        else if (string.Compare(strMsgHeader, "DL_MLCLCM") == 0)
                                        {
                                            // The count is raised before the write so that the
                                            // comparison just below sees the bytes of this part.
                                            l_writelen += wPayLoad;
                                            stream.Write(rPayLoad, 0, wPayLoad);
                                            if (l_writelen < lTotLength)
                                                CommClass.CmdACK(NetStream);
                                            else
                                            {
                                                bFinShFlag = true;
                                                break;
                                            }
                                        }
                                        else if (string.Compare(strMsgHeader, "ERR") == 0)
                                        {
                                            // The ERR payload holds the error code as ASCII
                                            // decimal text. Text that is not a number throws, and
                                            // the catch returns -1.
                                            nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                                            break;
                                        }
                                        else
                                        {
                                            // The transfer stops on any other header, and the
                                            // bytes written so far stay in the file.
                                            nReturn = -38; // undefined command
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // A short read in the middle of the transfer gives -9, and
                                        // the partial file stays on disk.
                                        nReturn = -9;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (string.Compare(strMsgHeader, "ACK") == 0) // for msg_error_code.h (F-type 공장전용, G-type 일반고객용 통합)
                        {
                            // A bare ACK in place of data counts as success and leaves the new
                            // file empty.
                            bFinShFlag = true;
                        }
                        else if (string.Compare(strMsgHeader, "ERR") == 0)
                        {
                            // An ERR as the first reply means no data was written, and the file
                            // stays empty.
                            nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                        }
                        else
                        {
                            // A DL_MLCLCM reply whose total is 0 also ends up here, because the
                            // first test needs a nonzero total.
                            nReturn = -38; // undefined command
                        }
                    }
                    else
                    {
                        // A short first reply gives -9 with an empty file left behind.
                        nReturn = -9;
                    }
                }
                else // Invalid CONNECTION
                {
                    nReturn = -1;
                }
            }
            catch
            {
                // Any exception maps to -1. Examples are a read timeout, a socket or file error,
                // or an ERR payload that is not a number.
                nReturn = -1;
            }
            finally
            {
                // Closing fs also closes the file that the writer wraps. Data written before a
                // failure is kept.
                if (fs != null)
                    fs.Close();

                // This release is paired with the WaitOne above. It runs only for calls that got
                // past the IP check.
                CMDSemaphore.Release();
            }

            return nReturn;
        }

        /// <summary>
        /// 기계 MLC reflash를 요청하는 함수
        /// return : 0 성공
        ///         -999 : NCU 프로그램에서 LCM 모드의 경우라 아직 compile 중
        ///         -21 : 저장 파일명 잘못됨.
        ///         -20 : 무효한 파일 핸들.
        ///         -11 : Hardware Packet CRC 이상.
        ///         -10 : 응답 Buffer의 용량부족.
        ///         -9 : 응답 Hardware Packet의 length 이상.
        ///         -8 : response timeout.
        ///         -1 : Soket closed, Device context handle이 invalid일 때.
        ///         -31 : 요청에 대해 해당명령어가 존재하지 않음
        /// </summary>
        private int REFLASHMLC()
        {
            // Sends a REFLASH_MLC request with no payload and waits for a reply carrying the same
            // header, reading past any ACK replies in between. That reply's payload gives the
            // result: an empty payload gives -999, and a 32-bit value other than 1 gives -20.
            int nReturn = 0;

            if (LocalIP == null || RemoteIP == null)
                return -1;  // Socket Error는 모두 -1로 정의 2011.9.2

            try
            {
                // The semaphore covers the request and every reply read. Both the early -999
                // return and the breaks pass through finally.
                CMDSemaphore.WaitOne();

                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    // The same string is sent as the request header and expected as the header of
                    // the final reply.
                    string strAct = "REFLASH_MLC";
                    byte[] sPacket = new byte[4000];
                    byte[] sHWPacket = new byte[512];
                    byte[] sPayLoad = new byte[2048];
                    byte[] rHWPacket = new byte[512];
                    byte[] rPayLoad = new byte[2048];
                    ushort wPayLoad = 0, wAPI = 0;
                    uint lTotLength = 0, lPlaneNO = 0;
                    int l_length = 0;
                    NetworkStream NetStream;
                    string strMsgHeader;

                    NetStream = m_TcpClient.GetStream();
                    NetStream.ReadTimeout = mTimeout;

                    Array.Clear(sHWPacket, 0, sHWPacket.Length);
                    sHWPacket = Encoding.ASCII.GetBytes(strAct);

                    Array.Clear(sPayLoad, 0, sPayLoad.Length);
                    // wPayLoad is still 0 here, so the request goes out with no payload. Fresh
                    // CommonClass instances are used for building and parsing, because no shared
                    // instance is held in this method.
                    l_length = (new CommonClass()).MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, sPayLoad, 0, 0, wPayLoad);

                    NetStream.Write(sPacket, 0, l_length);

                    // The loop repeats only for ACK replies, and every other outcome breaks out or
                    // returns. Each read is still bounded by mTimeout, and a timeout ends in the
                    // catch with -1.
                    while (true)
                    {
                        if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                        {
                            (new CommonClass()).ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                            strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                            // A reply header equal to strAct is the controller's verdict on the
                            // command.
                            if (string.Compare(strMsgHeader, strAct) == 0)
                            {
                                // pos skips CommonClass.HEADER_SIZE bytes and then the length of
                                // the command name in the raw reply. Example: "REFLASH_MLC" is 11
                                // bytes, so the value is read at HEADER_SIZE + 11.
                                int pos = CommonClass.HEADER_SIZE + sHWPacket.Length;
                                // An empty payload returns -999 at once, and the finally block
                                // still releases the semaphore.
                                if (wPayLoad == 0)
                                    return -999;
                                // The value is read straight from sPacket in the platform's byte
                                // order. A value of 1 leaves 0, and any other value gives -20.
                                if (BitConverter.ToUInt32(sPacket, pos) != 1)
                                    nReturn = -20;

                                break; //sucess
                            }
                            else if (string.Compare(strMsgHeader, "ACK") == 0)
                            {
                                // An ACK is an interim reply, and the loop goes back to read
                                // again.
                                continue;
                            }
                            else if (string.Compare(strMsgHeader, "ERR") == 0)
                            {
                                // The controller's code is parsed from ASCII text. A payload that
                                // is not a number throws and becomes -1 in the catch.
                                nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                                break;
                            }
                            else
                            {
                                // Any header other than the command name, ACK or ERR ends the
                                // wait.
                                nReturn = -38; // undefined command
                                break;
                            }
                        }
                        else
                        {
                            // A short read, or a closed connection, sets -9 and leaves the loop.
                            nReturn = -9;
                            break;
                        }
                    }
                } 
                else
                    nReturn = -1;
            }
            catch
            {
                // Timeouts, socket errors and failed number parsing all come out as -1.
                nReturn = -1;
            }
            finally
            {
                CMDSemaphore.Release();
            }

            return nReturn;
        }

        /// <summary>
        /// Cimon-IDE 소프트패널 CINFILE 업로드
        /// strFileName : 소프트패널 CINFILE 을 가져올 저장 파일 위치
        /// return : 0 성공
        ///         -21 : 저장 file 명이 잘못됨.
        ///         -20 : 무효한 file 핸들.
        ///         -11 : Hardware Packet CRC 이상.
        ///         -10 : 응답 Buffur 용량부족.
        ///         -9 : 응답 Hardware Packer length 이상.
        ///         -8 : response timeout.
        ///         -1 : Socket closed, Device context handle이 invalid일 때.
        ///         -26 : A000번 대 자동생성되는 프로그램을 불러오려 할 때(보호조치).
        ///         -27 : 상위호환성으로 로드 불가능한 NC 프로그램을 load 할 때.
        ///         -31 : 요청에 대해 해당명령어가 존재하지 않음
        /// </summary>
        private int UPLOAD_Softpanel_CIN(string strFileName)
        {
            // Sends the local file to the controller. First a UL_SP_CIN request announces the
            // length; after an ACK the file follows in numbered chunks, with an ACK expected after
            // each chunk but the last. A final reply carries the result. ConTimeout is used as the
            // chunk size, so each data packet holds at most 3000 bytes of the file.
            const int ConTimeout = 3000;    // 긴파일일 경우를 위해...
            int nReturn = 0;
            FileStream fs = null;

            if (LocalIP == null || RemoteIP == null)
                return -1;  // Socket Error는 모두 -1로 정의 2011.9.2

            // CheckPermOnWorking runs before the semaphore is taken, and any nonzero code it
            // returns goes straight back to the caller.
            nReturn = CheckPermOnWorking();
            if (nReturn != 0)
                return nReturn;

            CommonClass CommClass = new CommonClass();

            try
            {
                // The semaphore is held from here to the finally block, across the request, all
                // the chunks and the final reply.
                CMDSemaphore.WaitOne();

                FileInfo fi = new FileInfo(strFileName);

                // A missing source file returns -21. The return passes through finally, so the
                // semaphore is released while fs is still null.
                if (!fi.Exists)
                {
                    return -21;
                }
                else
                {
                    // The file is opened read-only and closed in finally on every later path.
                    fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read);

                    if (m_TcpClient != null && m_TcpClient.Connected)
                    {
                        bool bFinishFlag = false;
                        byte[] sPacket = new byte[4000];
                        byte[] sHWPacket = new byte[512];
                        byte[] sPayLoad = new byte[2048];
                        byte[] rHWPacket = new byte[512];
                        byte[] rPayLoad = new byte[2048];
                        byte[] buffer = new byte[4000];
                        // lLen is the whole file size. It is sent both as the total-length field
                        // and, as ASCII digits, in the request payload.
                        long lLen = fs.Length;
                        // lReadSum counts the file bytes sent so far. When it equals lLen, the
                        // last chunk has gone out.
                        uint lReadSum = 0;
                        int l_length;
                        ushort wSzRead, wPayLoad = 0, wAPI = 0;
                        uint lTotLength = 0, lPlaneNO = 0;
                        StreamReader sr = new StreamReader(fs);
                        Stream stream = sr.BaseStream;
                        NetworkStream NetStream;
                        string strMsgHeader;

                        NetStream = m_TcpClient.GetStream();
                        NetStream.ReadTimeout = mTimeout;

                        Array.Clear(sHWPacket, 0, sHWPacket.Length);
                        sHWPacket = Encoding.ASCII.GetBytes("UL_SP_CIN");

                        Array.Clear(sPayLoad, 0, sPayLoad.Length);

                        // Example: a 7000-byte file sends the payload "7000", which is four ASCII
                        // bytes, so sPayLoad.Length becomes 4.
                        sPayLoad = Encoding.ASCII.GetBytes(lLen.ToString());

                        // lPlaneNO is 0 in the request. In the data packets below, the same
                        // argument carries the chunk index.
                        l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, sPayLoad, (uint)lLen, lPlaneNO, (ushort)sPayLoad.Length);
                        NetStream.Write(sPacket, 0, l_length);

                        if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                        {
                            CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                            strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                            // Only an ACK to the request starts the data phase. An ERR gives its
                            // code, anything else gives -38, and in both cases no file data is
                            // sent.
                            if (string.Compare(strMsgHeader, "ACK") == 0)
                            {
                                // i_PacketPos numbers the data packets from 0 upward and is sent
                                // in each one.
                                int i_PacketPos = 0;

                                if (lLen == 0)
                                {
                                    l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, buffer, 0, (uint)i_PacketPos, 0);
                                }

                                // Example for a 7000-byte file: chunks of 3000, 3000 and 1000
                                // bytes go out as packets 0, 1 and 2. An ACK is read after packets
                                // 0 and 1, and after packet 2 the loop ends and the final reply is
                                // read. An empty file sends a single packet 0 with no data and
                                // goes straight to the final reply.
                                while (!bFinishFlag)
                                {
                                    // The chunk is either the rest of the file or 3000 bytes,
                                    // whichever is smaller, so the value always fits the ushort
                                    // cast.
                                    wSzRead = (lLen - lReadSum) < ConTimeout ? (ushort)(lLen - lReadSum) : (ushort)ConTimeout;

                                    // Successive reads move through the file in order, starting
                                    // from its beginning.
                                    stream.Read(buffer, 0, wSzRead);

                                    // Every data packet repeats the full file length as the total
                                    // and carries the chunk index, which is raised after use.
                                    l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, buffer, (uint)lLen, (uint)i_PacketPos++, wSzRead);
                                    NetStream.Write(sPacket, 0, l_length);
                                    lReadSum += wSzRead;

                                    // No ACK is read after the last chunk. The controller's answer
                                    // is read after the loop, in the bFinishFlag block.
                                    if (lReadSum == lLen)
                                    {
                                        bFinishFlag = true;
                                        break; // 구지 추가 안해도!!!
                                    }
                                    else
                                    {

                                        // The reply to each chunk but the last must be an ACK. ERR
                                        // or any other header stops the upload with a code, and
                                        // the final reply is then not read.
                                        if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                                        {
                                            CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                                            strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                                            // An ACK needs no action. Control falls through to the
                                            // running check and then to the next chunk.
                                            if (string.Compare(strMsgHeader, "ACK") == 0)
                                            {

                                            }
                                            else if (string.Compare(strMsgHeader, "ERR") == 0)
                                            {
                                                nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                                                break;
                                            }
                                            else
                                            {
                                                nReturn = -38; // undefined command
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            nReturn = -9;
                                            break;
                                        }
                                    }

                                    // m_bRunning was refreshed by the ACK just parsed, and while
                                    // it is set the upload stops with -10. After the last chunk
                                    // this check is never reached, because the loop breaks first.
                                    if (m_bRunning)
                                    {
                                        nReturn = -10; // 처리되지 않음
                                        break;
                                    }
                                }

                                // The final result is the ASCII number in the controller's
                                // "UL_SP_CIN" or "ERR" reply payload. A short read gives -9, and
                                // any other header leaves nReturn at 0.
                                if (bFinishFlag)
                                {
                                    // This read also refreshes the shared alarm, reset and running
                                    // fields from the final reply.
                                    if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                                    {
                                        CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                                        strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                                        if (string.Compare(strMsgHeader, "UL_SP_CIN") == 0 || string.Compare(strMsgHeader, "ERR") == 0)
                                        {
                                            nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                                        }
                                    }
                                    else
                                    {
                                        nReturn = -9;
                                    }
                                }
                            }
                            else if (string.Compare(strMsgHeader, "ERR") == 0)
                            {
                                // An ERR to the opening request means the controller refused the
                                // upload before any data was sent.
                                nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                            }
                            else
                            {
                                nReturn = -38; // undefined command
                            }
                        }
                        else
                        {
                            nReturn = -9;
                        }
                    }
                    else // Invalid CONNECTION
                    {
                        // The file was opened, but nothing is sent when the client is missing or
                        // disconnected.
                        nReturn = -1;
                    }
                }
            }
            catch
            {
                // Timeouts, socket and file errors, and an ERR payload that is not a number all
                // become -1.
                nReturn = -1;
            }
            finally
            {
                // fs is null only when the file check failed or opening it threw.
                if (fs != null)
                {
                    fs.Close();
                }
                // The release matches the WaitOne, including on the -21 return.
                CMDSemaphore.Release();
            }

            return nReturn;
        }

        /// <summary>
        /// Cimon-IDE 소프트패널 IMAGE 업로드
        /// strFileName : 소프트패널 IMAGE 을 가져올 저장 파일 위치
        /// return : 0 성공
        ///         -21 : 저장 file 명이 잘못됨.
        ///         -20 : 무효한 file 핸들.
        ///         -11 : Hardware Packet CRC 이상.
        ///         -10 : 응답 Buffur 용량부족.
        ///         -9 : 응답 Hardware Packer length 이상.
        ///         -8 : response timeout.
        ///         -1 : Socket closed, Device context handle이 invalid일 때.
        ///         -26 : A000번 대 자동생성되는 프로그램을 불러오려 할 때(보호조치).
        ///         -27 : 상위호환성으로 로드 불가능한 NC 프로그램을 load 할 때.
        ///         -31 : 요청에 대해 해당명령어가 존재하지 않음
        /// </summary>
        private int UPLOAD_Softpanel_IMG(string strFileName)
        {
            // Runs the same exchange as the CIN upload under the UL_SP_IMG header: a length
            // request, chunks of at most ConTimeout (3000) bytes with an ACK after each one but
            // the last, and a final reply that carries the result.
            const int ConTimeout = 3000;    // 긴파일일 경우를 위해...
            int nReturn = 0;
            FileStream fs = null;

            if (LocalIP == null || RemoteIP == null)
                return -1;  // Socket Error는 모두 -1로 정의 2011.9.2

            // A nonzero permission code is returned before the semaphore is taken or the file is
            // touched.
            nReturn = CheckPermOnWorking();
            if (nReturn != 0)
                return nReturn;

            CommonClass CommClass = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();

                FileInfo fi = new FileInfo(strFileName);

                if (!fi.Exists)
                {
                    // -21 for a missing file. The finally block still releases the semaphore.
                    return -21;
                }
                else
                {
                    fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read);

                    if (m_TcpClient != null && m_TcpClient.Connected)
                    {
                        bool bFinishFlag = false;
                        byte[] sPacket = new byte[4000];
                        byte[] sHWPacket = new byte[512];
                        byte[] sPayLoad = new byte[2048];
                        byte[] rHWPacket = new byte[512];
                        byte[] rPayLoad = new byte[2048];
                        byte[] buffer = new byte[4000];
                        long lLen = fs.Length;
                        uint lReadSum = 0;
                        int l_length;
                        ushort wSzRead, wPayLoad = 0, wAPI = 0;
                        uint lTotLength = 0, lPlaneNO = 0;
                        StreamReader sr = new StreamReader(fs);
                        Stream stream = sr.BaseStream;
                        NetworkStream NetStream;
                        string strMsgHeader;

                        NetStream = m_TcpClient.GetStream();
                        NetStream.ReadTimeout = mTimeout;

                        Array.Clear(sHWPacket, 0, sHWPacket.Length);
                        sHWPacket = Encoding.ASCII.GetBytes("UL_SP_IMG");

                        Array.Clear(sPayLoad, 0, sPayLoad.Length);

                        // The announced length is decimal ASCII, so a 3000-byte file sends the
                        // four bytes "3000".
                        sPayLoad = Encoding.ASCII.GetBytes(lLen.ToString());

                        l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, sPayLoad, (uint)lLen, lPlaneNO, (ushort)sPayLoad.Length);
                        NetStream.Write(sPacket, 0, l_length);

                        if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                        {
                            CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                            strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                            // Without an ACK to the request, no chunk is sent.
                            if (string.Compare(strMsgHeader, "ACK") == 0)
                            {
                                int i_PacketPos = 0;

                                if (lLen == 0)
                                {
                                    l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, buffer, 0, (uint)i_PacketPos, 0);
                                }

                                while (!bFinishFlag)
                                {
                                    // Example: a 6001-byte file gives chunks of 3000, 3000 and
                                    // then 1.
                                    wSzRead = (lLen - lReadSum) < ConTimeout ? (ushort)(lLen - lReadSum) : (ushort)ConTimeout;

                                    stream.Read(buffer, 0, wSzRead);

                                    l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, buffer, (uint)lLen, (uint)i_PacketPos++, wSzRead);
                                    NetStream.Write(sPacket, 0, l_length);
                                    lReadSum += wSzRead;

                                    // The last chunk ends the loop before the running check and
                                    // without reading an ACK.
                                    if (lReadSum == lLen)
                                    {
                                        bFinishFlag = true;
                                        break; // 구지 추가 안해도!!!
                                    }
                                    else
                                    {

                                        // A reply of MinPacketSize bytes or fewer between chunks
                                        // stops the upload with -9.
                                        if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                                        {
                                            CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                                            strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                                            if (string.Compare(strMsgHeader, "ACK") == 0)
                                            {

                                            }
                                            else if (string.Compare(strMsgHeader, "ERR") == 0)
                                            {
                                                nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                                                break;
                                            }
                                            else
                                            {
                                                nReturn = -38; // undefined command
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            nReturn = -9;
                                            break;
                                        }
                                    }

                                    // While the controller reports that it is running, the upload
                                    // stops with -10 after the chunk just acknowledged.
                                    if (m_bRunning)
                                    {
                                        nReturn = -10; // 처리되지 않음
                                        break;
                                    }
                                }

                                if (bFinishFlag)
                                {
                                    if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                                    {
                                        CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                                        strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                                        // A "UL_SP_IMG" or "ERR" reply sets the result. Any other
                                        // header leaves 0, which reads as success.
                                        if (string.Compare(strMsgHeader, "UL_SP_IMG") == 0 || string.Compare(strMsgHeader, "ERR") == 0)
                                        {
                                            // A success reply and an ERR reply are read the same
                                            // way, so the caller tells them apart only by the
                                            // value of the code.
                                            nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                                        }
                                    }
                                    else
                                    {
                                        nReturn = -9;
                                    }
                                }
                            }
                            else if (string.Compare(strMsgHeader, "ERR") == 0)
                            {
                                // The controller's code for a refused request, parsed from ASCII
                                // text.
                                nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                            }
                            else
                            {
                                nReturn = -38; // undefined command
                            }
                        }
                        else
                        {
                            nReturn = -9;
                        }
                    }
                    else // Invalid CONNECTION
                    {
                        nReturn = -1;
                    }
                }
            }
            catch
            {
                // Every exception, including a read timeout, maps to -1.
                nReturn = -1;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                CMDSemaphore.Release();
            }

            return nReturn;
        }

        /// <summary>
        /// Cimon-IDE 소프트패널 SCI 업로드
        /// strFileName : 소프트패널 SCI 을 가져올 저장 파일 위치
        /// return : 0 성공
        ///         -21 : 저장 file 명이 잘못됨.
        ///         -20 : 무효한 file 핸들.
        ///         -11 : Hardware Packet CRC 이상.
        ///         -10 : 응답 Buffur 용량부족.
        ///         -9 : 응답 Hardware Packer length 이상.
        ///         -8 : response timeout.
        ///         -1 : Socket closed, Device context handle이 invalid일 때.
        ///         -26 : A000번 대 자동생성되는 프로그램을 불러오려 할 때(보호조치).
        ///         -27 : 상위호환성으로 로드 불가능한 NC 프로그램을 load 할 때.
        ///         -31 : 요청에 대해 해당명령어가 존재하지 않음
        /// </summary>
        private int UPLOAD_Softpanel_SCI(string strFileName)
        {
            // Runs the same chunked upload as the other softpanel methods, with the UL_SP_SCI
            // header in every packet. The result comes from the final UL_SP_SCI or ERR reply.
            const int ConTimeout = 3000;    // 긴파일일 경우를 위해...
            int nReturn = 0;
            FileStream fs = null;

            if (LocalIP == null || RemoteIP == null)
                return -1;  // Socket Error는 모두 -1로 정의 2011.9.2

            // A nonzero result from CheckPermOnWorking is returned before any network traffic.
            nReturn = CheckPermOnWorking();
            if (nReturn != 0 )
                return nReturn;

            CommonClass CommClass = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();

                FileInfo fi = new FileInfo(strFileName);

                if (!fi.Exists)
                {
                    // A missing file gives -21 without any request being sent.
                    return -21;
                }
                else
                {
                    fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read);

                    if (m_TcpClient != null && m_TcpClient.Connected)
                    {
                        bool bFinishFlag = false;
                        byte[] sPacket = new byte[4000];
                        byte[] sHWPacket = new byte[512];
                        byte[] sPayLoad = new byte[2048];
                        byte[] rHWPacket = new byte[512];
                        byte[] rPayLoad = new byte[2048];
                        byte[] buffer = new byte[4000];
                        long lLen = fs.Length;
                        uint lReadSum = 0;
                        int l_length;
                        ushort wSzRead, wPayLoad = 0, wAPI = 0;
                        uint lTotLength = 0, lPlaneNO = 0;
                        StreamReader sr = new StreamReader(fs);
                        Stream stream = sr.BaseStream;
                        NetworkStream NetStream;
                        string strMsgHeader;

                        NetStream = m_TcpClient.GetStream();
                        NetStream.ReadTimeout = mTimeout;

                        Array.Clear(sHWPacket, 0, sHWPacket.Length);
                        sHWPacket = Encoding.ASCII.GetBytes("UL_SP_SCI");

                        Array.Clear(sPayLoad, 0, sPayLoad.Length);

                        // The request payload is the file length as ASCII digits, and its byte
                        // count is the payload length.
                        sPayLoad = Encoding.ASCII.GetBytes(lLen.ToString());

                        l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, sPayLoad, (uint)lLen, lPlaneNO, (ushort)sPayLoad.Length);
                        NetStream.Write(sPacket, 0, l_length);

                        if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                        {
                            CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                            strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                            // The data phase starts only after this ACK.
                            if (string.Compare(strMsgHeader, "ACK") == 0)
                            {
                                int i_PacketPos = 0;

                                if (lLen == 0)
                                {
                                    l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, buffer, 0, (uint)i_PacketPos, 0);
                                }

                                while (!bFinishFlag)
                                {
                                    // The remaining byte count is capped at 3000 for each packet.
                                    wSzRead = (lLen - lReadSum) < ConTimeout ? (ushort)(lLen - lReadSum) : (ushort)ConTimeout;

                                    stream.Read(buffer, 0, wSzRead);

                                    // The chunk index starts at 0 and goes up by one for each
                                    // packet sent.
                                    l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, buffer, (uint)lLen, (uint)i_PacketPos++, wSzRead);
                                    NetStream.Write(sPacket, 0, l_length);
                                    lReadSum += wSzRead;

                                    if (lReadSum == lLen)
                                    {
                                        bFinishFlag = true;
                                        break; // 구지 추가 안해도!!!
                                    }
                                    else
                                    {

                                        if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                                        {
                                            CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                                            strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                                            if (string.Compare(strMsgHeader, "ACK") == 0)
                                            {

                                            }
                                            else if (string.Compare(strMsgHeader, "ERR") == 0)
                                            {
                                                // An ERR in the middle of the transfer ends the
                                                // upload with the controller's code, and the
                                                // remaining chunks are not sent.
                                                nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                                                break;
                                            }
                                            else
                                            {
                                                nReturn = -38; // undefined command
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            nReturn = -9;
                                            break;
                                        }
                                    }

                                    // The running flag from the latest reply stops the upload with
                                    // -10.
                                    if (m_bRunning)
                                    {
                                        nReturn = -10; // 처리되지 않음
                                        break;
                                    }
                                }

                                if (bFinishFlag)
                                {
                                    if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                                    {
                                        CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                                        strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                                        if (string.Compare(strMsgHeader, "UL_SP_SCI") == 0 || string.Compare(strMsgHeader, "ERR") == 0)
                                        {
                                            // Any header other than UL_SP_SCI or ERR in the final
                                            // reply leaves nReturn at 0.
                                            nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                                        }
                                    }
                                    else
                                    {
                                        nReturn = -9;
                                    }
                                }
                            }
                            else if (string.Compare(strMsgHeader, "ERR") == 0)
                            {
                                nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                            }
                            else
                            {
                                nReturn = -38; // undefined command
                            }
                        }
                        else
                        {
                            nReturn = -9;
                        }
                    }
                    else // Invalid CONNECTION
                    {
                        nReturn = -1;
                    }
                }
            }
            catch
            {
                // All exceptions are reported as -1.
                nReturn = -1;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                CMDSemaphore.Release();
            }

            return nReturn;
        }

        /// <summary>
        /// Cimon-IDE 소프트패널 COM 업로드
        /// strFileName : 소프트패널 COM 을 가져올 저장 파일 위치
        /// return : 0 성공
        ///         -21 : 저장 file 명이 잘못됨.
        ///         -20 : 무효한 file 핸들.
        ///         -11 : Hardware Packet CRC 이상.
        ///         -10 : 응답 Buffur 용량부족.
        ///         -9 : 응답 Hardware Packer length 이상.
        ///         -8 : response timeout.
        ///         -1 : Socket closed, Device context handle이 invalid일 때.
        ///         -26 : A000번 대 자동생성되는 프로그램을 불러오려 할 때(보호조치).
        ///         -27 : 상위호환성으로 로드 불가능한 NC 프로그램을 load 할 때.
        ///         -31 : 요청에 대해 해당명령어가 존재하지 않음
        /// </summary>
        private int UPLOAD_Softpanel_COM(string strFileName)
        {
            // Runs the same chunked upload under the UL_SP_COM header: announce the length, send
            // chunks of at most 3000 bytes with ACKs between them, then read the result.
            const int ConTimeout = 3000;    // 긴파일일 경우를 위해...
            int nReturn = 0;
            FileStream fs = null;

            if (LocalIP == null || RemoteIP == null)
                return -1;  // Socket Error는 모두 -1로 정의 2011.9.2

            // The permission check comes first. Its nonzero code is returned as it stands.
            nReturn = CheckPermOnWorking();
            if (nReturn != 0 )
                return nReturn;

            CommonClass CommClass = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();

                FileInfo fi = new FileInfo(strFileName);

                if (!fi.Exists)
                {
                    // -21 for a missing source file. The return passes through finally.
                    return -21;
                }
                else
                {
                    fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read);

                    if (m_TcpClient != null && m_TcpClient.Connected)
                    {
                        bool bFinishFlag = false;
                        byte[] sPacket = new byte[4000];
                        byte[] sHWPacket = new byte[512];
                        byte[] sPayLoad = new byte[2048];
                        byte[] rHWPacket = new byte[512];
                        byte[] rPayLoad = new byte[2048];
                        byte[] buffer = new byte[4000];
                        long lLen = fs.Length;
                        uint lReadSum = 0;
                        int l_length;
                        ushort wSzRead, wPayLoad = 0, wAPI = 0;
                        uint lTotLength = 0, lPlaneNO = 0;
                        StreamReader sr = new StreamReader(fs);
                        Stream stream = sr.BaseStream;
                        NetworkStream NetStream;
                        string strMsgHeader;

                        NetStream = m_TcpClient.GetStream();
                        NetStream.ReadTimeout = mTimeout;

                        Array.Clear(sHWPacket, 0, sHWPacket.Length);
                        sHWPacket = Encoding.ASCII.GetBytes("UL_SP_COM");

                        Array.Clear(sPayLoad, 0, sPayLoad.Length);

                        // Example: a 250-byte file announces "250", which is three bytes of
                        // payload.
                        sPayLoad = Encoding.ASCII.GetBytes(lLen.ToString());

                        l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, sPayLoad, (uint)lLen, lPlaneNO, (ushort)sPayLoad.Length);
                        NetStream.Write(sPacket, 0, l_length);

                        if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                        {
                            CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                            strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                            // An ERR or any other reply to the request ends the call with no data
                            // sent.
                            if (string.Compare(strMsgHeader, "ACK") == 0)
                            {
                                int i_PacketPos = 0;

                                if (lLen == 0)
                                {
                                    l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, buffer, 0, (uint)i_PacketPos, 0);
                                }

                                while (!bFinishFlag)
                                {
                                    // The smaller of the remaining bytes and 3000 gives the size
                                    // of this chunk.
                                    wSzRead = (lLen - lReadSum) < ConTimeout ? (ushort)(lLen - lReadSum) : (ushort)ConTimeout;

                                    stream.Read(buffer, 0, wSzRead);

                                    // Each packet carries the file's total length and its own
                                    // index.
                                    l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, buffer, (uint)lLen, (uint)i_PacketPos++, wSzRead);
                                    NetStream.Write(sPacket, 0, l_length);
                                    lReadSum += wSzRead;

                                    if (lReadSum == lLen)
                                    {
                                        bFinishFlag = true;
                                        break; // 구지 추가 안해도!!!
                                    }
                                    else
                                    {

                                        // A short read between chunks gives -9 and stops the
                                        // upload.
                                        if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                                        {
                                            CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                                            strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                                            if (string.Compare(strMsgHeader, "ACK") == 0)
                                            {

                                            }
                                            else if (string.Compare(strMsgHeader, "ERR") == 0)
                                            {
                                                nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                                                break;
                                            }
                                            else
                                            {
                                                nReturn = -38; // undefined command
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            nReturn = -9;
                                            break;
                                        }
                                    }

                                    // The controller's running flag, refreshed by the last ACK,
                                    // aborts the upload with -10.
                                    if (m_bRunning)
                                    {
                                        nReturn = -10; // 처리되지 않음
                                        break;
                                    }
                                }

                                if (bFinishFlag)
                                {
                                    if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                                    {
                                        CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                                        strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                                        if (string.Compare(strMsgHeader, "UL_SP_COM") == 0 || string.Compare(strMsgHeader, "ERR") == 0)
                                        {
                                            // The final reply's payload is parsed as the result. A
                                            // number such as "0" means success.
                                            nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                                        }
                                    }
                                    else
                                    {
                                        nReturn = -9;
                                    }
                                }
                            }
                            else if (string.Compare(strMsgHeader, "ERR") == 0)
                            {
                                nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                            }
                            else
                            {
                                nReturn = -38; // undefined command
                            }
                        }
                        else
                        {
                            nReturn = -9;
                        }
                    }
                    else // Invalid CONNECTION
                    {
                        nReturn = -1;
                    }
                }
            }
            catch
            {
                // Exceptions from the socket, the file or the number parse all give -1.
                nReturn = -1;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                CMDSemaphore.Release();
            }

            return nReturn;
        }

        /// <summary>
        /// Uploads a file with the same chunked exchange as the other softpanel methods, under the
        /// UL_SP_ETH header. Its request payload puts FileNo in front of the ASCII length, so the
        /// request also tells the controller the number of the file.
        /// </summary>
        private int UPLOAD_Softpanel_ETH(string strFileName, ushort FileNo)
        {
            const int ConTimeout = 3000;    // 긴파일일 경우를 위해...
            int nReturn = 0;
            FileStream fs = null;

            if (LocalIP == null || RemoteIP == null)
                return -1;  // Socket Error는 모두 -1로 정의 2011.9.2

            // Returns a nonzero permission code before taking the semaphore.
            nReturn = CheckPermOnWorking();
            if (nReturn != 0)
                return nReturn;

            CommonClass CommClass = new CommonClass();

            try
            {
                CMDSemaphore.WaitOne();

                FileInfo fi = new FileInfo(strFileName);

                if (!fi.Exists)
                {
                    // -21 for a missing file. The finally block still releases the semaphore.
                    return -21;
                }
                else
                {
                    fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read);

                    if (m_TcpClient != null && m_TcpClient.Connected)
                    {
                        bool bFinishFlag = false;
                        byte[] sPacket = new byte[4000];
                        byte[] sHWPacket = new byte[512];
                        byte[] sPayLoad = new byte[2048];
                        byte[] rHWPacket = new byte[512];
                        byte[] rPayLoad = new byte[2048];
                        byte[] buffer = new byte[4000];
                        long lLen = fs.Length;
                        uint lReadSum = 0;
                        int l_length;
                        ushort wSzRead, wPayLoad = 0, wAPI = 0;
                        uint lTotLength = 0, lPlaneNO = 0;
                        StreamReader sr = new StreamReader(fs);
                        Stream stream = sr.BaseStream;
                        NetworkStream NetStream;
                        string strMsgHeader;

                        NetStream = m_TcpClient.GetStream();
                        NetStream.ReadTimeout = mTimeout;

                        Array.Clear(sHWPacket, 0, sHWPacket.Length);
                        sHWPacket = Encoding.ASCII.GetBytes("UL_SP_ETH");

                        Array.Clear(sPayLoad, 0, sPayLoad.Length);

                        // FileNo goes first as two bytes in the platform's byte order, and the
                        // file length follows as ASCII digits. Example: FileNo 3 and a 12345-byte
                        // file give 2 + 5 = 7 payload bytes, so wPayLoad ends at 7.
                        Array.Copy(BitConverter.GetBytes(FileNo), 0, sPayLoad, wPayLoad, 2);
                        wPayLoad += 2;
                        // lLen.ToString() has one ASCII byte per digit, so its string length
                        // equals the number of bytes copied.
                        Array.Copy( Encoding.ASCII.GetBytes(lLen.ToString()), 0, sPayLoad, wPayLoad, lLen.ToString().Length);
                        wPayLoad += (ushort)lLen.ToString().Length;
                        // Here the payload length is wPayLoad, not the array length, because
                        // sPayLoad is still the 2048-byte buffer.
                        l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, sPayLoad, (uint)lLen, lPlaneNO, wPayLoad);
                        NetStream.Write(sPacket, 0, l_length);

                        if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                        {
                            // This parse overwrites wPayLoad with the length of the reply payload.
                            // The request's value is not needed after the request is sent.
                            CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                            strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                            // Only an ACK to the request starts sending file data.
                            if (string.Compare(strMsgHeader, "ACK") == 0)
                            {
                                int i_PacketPos = 0;

                                if (lLen == 0)
                                {
                                    l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, buffer, 0, (uint)i_PacketPos, 0);
                                }

                                while (!bFinishFlag)
                                {
                                    // Each chunk is at most 3000 bytes, and the final one is
                                    // whatever remains.
                                    wSzRead = (lLen - lReadSum) < ConTimeout ? (ushort)(lLen - lReadSum) : (ushort)ConTimeout;

                                    stream.Read(buffer, 0, wSzRead);

                                    // The chunk index increases with each packet, starting at 0.
                                    l_length = CommClass.MakePacket(sPacket, sHWPacket, (ushort)sHWPacket.Length, buffer, (uint)lLen, (uint)i_PacketPos++, wSzRead);
                                    NetStream.Write(sPacket, 0, l_length);
                                    lReadSum += wSzRead;

                                    if (lReadSum == lLen)
                                    {
                                        bFinishFlag = true;
                                        break; // 구지 추가 안해도!!!
                                    }
                                    else
                                    {

                                        // Between chunks the controller must answer with an ACK.
                                        // ERR, any other header or a short read ends the upload.
                                        if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                                        {
                                            CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                                            strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                                            if (string.Compare(strMsgHeader, "ACK") == 0)
                                            {

                                            }
                                            else if (string.Compare(strMsgHeader, "ERR") == 0)
                                            {
                                                nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                                                break;
                                            }
                                            else
                                            {
                                                nReturn = -38; // undefined command
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            nReturn = -9;
                                            break;
                                        }
                                    }

                                    // A set running flag from the last reply stops the upload with
                                    // -10.
                                    if (m_bRunning)
                                    {
                                        nReturn = -10; // 처리되지 않음
                                        break;
                                    }
                                }

                                if (bFinishFlag)
                                {
                                    if (NetStream.Read(sPacket, 0, 4000) > MinPacketSize)
                                    {
                                        CommClass.ParsePacket(sPacket, rHWPacket, ref wAPI, rPayLoad, ref lTotLength, ref lPlaneNO, ref wPayLoad, out mAlarm, out mResetAct, out m_bRunning);
                                        strMsgHeader = Encoding.ASCII.GetString(rHWPacket, 0, wAPI);
                                        // A "UL_SP_ETH" or "ERR" reply sets the result. Any other
                                        // reply leaves 0.
                                        if (string.Compare(strMsgHeader, "UL_SP_ETH") == 0 || string.Compare(strMsgHeader, "ERR") == 0)
                                        {
                                            // The code in a UL_SP_ETH or ERR payload becomes the
                                            // result.
                                            nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                                        }
                                    }
                                    else
                                    {
                                        nReturn = -9;
                                    }
                                }
                            }
                            else if (string.Compare(strMsgHeader, "ERR") == 0)
                            {
                                // The controller refused the request before any data was sent.
                                nReturn = Convert.ToInt32(Encoding.ASCII.GetString(rPayLoad, 0, wPayLoad));
                            }
                            else
                            {
                                nReturn = -38; // undefined command
                            }
                        }
                        else
                        {
                            nReturn = -9;
                        }
                    }
                    else // Invalid CONNECTION
                    {
                        nReturn = -1;
                    }
                }
            }
            catch
            {
                // Any exception, such as a read timeout, gives -1.
                nReturn = -1;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                // The semaphore is released on every path after WaitOne, including the -21 return.
                CMDSemaphore.Release();
            }

            return nReturn;
        }
    }
}
