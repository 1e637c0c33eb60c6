/*
 * Moves files and commands between this client and a controller over the instance's TCP
 * connection, with CommonClass building each packet, parsing each reply and sending each ACK.
 * Every networked method here takes CMDSemaphore for its whole exchange and releases it in
 * finally, so it does not interleave with other code that takes the same semaphore on the shared
 * stream. Replies are told apart by name: ACK, the command's own name for data or a result, and
 * ERR, whose text payload is a numeric code. Uploads send a local file in chunks and wait for a
 * reply after each one. Downloads recreate the destination file and write and acknowledge incoming
 * chunks until the announced size is reached. A B-series check and a pair of AES helpers complete
 * the set.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        /// <summary>
        /// Shared by Encryption and Decryption, which both turn it into key bytes with ASCII
        /// encoding, so data only decrypts under the same setting it was encrypted with.
        /// </summary>
        private static string key = "KEY_PLACEHOLDER_KEY_PLACEHOLDER_";
        /// <summary>
        /// Becomes the AES initialisation vector through ASCII encoding; as with key, Encryption
        /// and Decryption must see the same value for a round trip to succeed.
        /// </summary>
        private static string iv = "IV_PLACEHOLDER__";

        /// <summary>
        /// Asks the controller for its release file and saves it as DestFilename without sending a
        /// file. The request carries the text "0" as payload and zero in the size field. The first
        /// reply that bears the command's name already holds the first chunk and the total size,
        /// and further chunks follow until that size is reached. Returns API_RET_SUCCESS, an ERR
        /// code sent by the controller, or one of the API_RET_* failure codes.
        /// </summary>
        public int Expiration_Download_ReleaseFile_Without_File(string DestFilename)
        {
            FileStream fs1 = null;
            UInt32 FileSize = 0, FileSize1 = 0;
            int CNC_rtncode = (int)APIReturnCode.API_RET_SUCCESS;
            string SpndlSimulatorStr = "0";
            // Checked before the semaphore is taken, so this early return needs no release.
            if (LocalIP == null || RemoteIP == null)
            {
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            // A new CommonClass for each call builds, parses and acknowledges the packets of this
            // one exchange.
            CommonClass CmdCls = new CommonClass();
            try
            {
                // Held for the whole exchange and released in finally, including on the return
                // from inside the file-creation catch below, so a transfer is never cut into by
                // another command that waits on this semaphore.
                this.CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    const string cu1_CMD_UL = "DL_TPFILE_RELEASE";              // CU2K UL
                    // Packet is 4096 bytes and each Read asks for at most 4000, so a reply never
                    // runs past the buffer.
                    byte[] Packet = new byte[4096];
                    byte[] From = new byte[512], FromData = new byte[512];
                    byte[] To = new byte[2048], ToData = new byte[2048];
                    UInt16 FromLength = 0;
                    UInt16 ToLength = 0;
                    UInt32 offset = 0;
                    int Packetlen = 0;
                    bool bGetAll = false;
                    NetworkStream stream = m_TcpClient.GetStream();
                    // A read that outlasts mTimeout throws, and the outer catch reports that as
                    // API_RET_NETWORK_CONNECT_ERR.
                    stream.ReadTimeout = mTimeout;
                    System.Array.Clear(From, 0, From.Length);
                    // From is replaced by a new array sized to the command text, so the length
                    // passed to MakePacket is the name length and not 512.
                    From = System.Text.Encoding.ASCII.GetBytes(cu1_CMD_UL);
                    System.Array.Clear(To, 0, To.Length);
                    To = System.Text.Encoding.ASCII.GetBytes(SpndlSimulatorStr.ToString());
                    // FileSize is still zero here, so the request's size field is zero; the
                    // payload is the ASCII text of SpndlSimulatorStr.
                    Packetlen = CmdCls.MakePacket(Packet, From, (UInt16)From.Length, To, FileSize, offset, (UInt16)To.Length);
                    stream.Write(Packet, 0, Packetlen);

                    // A read that returns MinPacketSize bytes or fewer, including 0 when the peer
                    // closes, counts as a transfer failure.
                    if (stream.Read(Packet, 0, 4000) > MinPacketSize)
                    {
                        // Every parse also refreshes mAlarm, mResetAct and m_bRunning, so these
                        // members follow the most recent packet read by any method. FileSize1 sits
                        // in the size position, so it becomes the total the download loop works
                        // toward.
                        CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref FileSize1, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                        // A reply with the command's own name carries file data. ERR carries a
                        // numeric code as text, and any other name is reported as
                        // API_RET_RETURN_CMD_ERR.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), cu1_CMD_UL) == 0)
                        {
                            if (fs1 != null)
                            {
                                fs1.Close();
                            }

                            try
                            {
                                // File.Delete does nothing when the file is absent. Removing an
                                // existing copy lets CreateNew succeed, because CreateNew throws
                                // if the file already exists.
                                System.IO.File.Delete(DestFilename);
                                fs1 = new FileStream(DestFilename, FileMode.CreateNew, FileAccess.ReadWrite);
                            }
                            catch
                            {
                                if (fs1 != null)
                                {
                                    fs1.Close();
                                }
                                // The return happens inside the try, so the finally still runs and
                                // releases the semaphore.
                                return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;
                            }

                            {
                                UInt32 FileBufferIdx = 0;
                                StreamWriter sw = new StreamWriter(fs1);
                                // Data goes straight into the file through BaseStream. Nothing is
                                // written through the StreamWriter itself, and closing fs1 in
                                // finally ends the file.
                                Stream FileStream = sw.BaseStream;
                                FileStream.Write(ToData, 0, (int)ToLength);
                                FileBufferIdx += (UInt32)ToLength;
                                // A file that fits in the first reply is complete here. For
                                // example, a 1200-byte file whose first ToLength is 1200 skips the
                                // loop below, but the chunk is still acknowledged.
                                if (FileBufferIdx == FileSize1)
                                {
                                    bGetAll = true;
                                }
                                // Each chunk is acknowledged before the next read, and the
                                // controller's next chunk follows that ACK.
                                CmdCls.CmdACK(stream);

                                // Example: a 7000-byte total arriving as 3000, 3000 and 1000 bytes
                                // takes FileBufferIdx to 3000, 6000 and 7000, which meets
                                // FileSize1 and ends the loop. FileSize1 is passed by ref on every
                                // parse, so the bound checked here is the size field of the latest
                                // packet.
                                while (bGetAll == false && FileBufferIdx < FileSize1)
                                {
                                    if (stream.Read(Packet, 0, 4000) > MinPacketSize)
                                    {
                                        CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref FileSize1, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                                        // An ACK is skipped only when its size field is zero. An
                                        // ACK with a non-zero size matches none of the later names
                                        // and ends as API_RET_RETURN_CMD_ERR.
                                        if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ACK") == 0 && FileSize1 == 0)
                                        {
                                            continue;
                                        }
                                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), cu1_CMD_UL) == 0)
                                        {
                                            // The chunk is counted and acknowledged before it is
                                            // written, so a write that throws after the ACK lands
                                            // in the outer catch as API_RET_NETWORK_CONNECT_ERR.
                                            FileBufferIdx += ToLength;
                                            CmdCls.CmdACK(stream);

                                            //寫入檔案
                                            FileStream.Write(ToData, 0, ToLength);
                                            // Using >= rather than == also ends the loop when the
                                            // received bytes pass the announced total.
                                            if (FileBufferIdx >= FileSize1)
                                            {
                                                bGetAll = true;
                                                break;
                                            }
                                        }
                                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                                        {
                                            // Convert.ToInt32 throws on text that is not a number,
                                            // and the outer catch then reports
                                            // API_RET_NETWORK_CONNECT_ERR instead.
                                            CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                                            break;
                                        }
                                        else
                                        {//Fail
                                            CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Chunks already written stay in the destination file,
                                        // which the finally closes.
                                        CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                        {
                            // When the first reply is ERR, no destination file is created and the
                            // controller's code is returned as is.
                            CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                        }
                        else
                        {
                            CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Every exception, including socket errors, read timeouts and ERR text that is not
                // a number, collapses to this one code.
                CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                // Closes the destination file on every path that created it, including early
                // breaks from the receive loop.
                if (fs1 != null)
                {
                    fs1.Close();
                }
                this.CMDSemaphore.Release();
            }
            return CNC_rtncode;
        }

        /// <summary>
        /// Sends TarFilename to the controller as the release file. The first packet announces the
        /// size. After the controller's ACK, the content goes out in chunks of at most iLimitSize
        /// bytes, and each chunk waits for a reply before the next is sent. Returns API_RET_SUCCESS
        /// when the last chunk is answered with ACK.
        /// </summary>
        public int Expiration_Upload_ReleaseFile_With_File(string TarFilename)
        {

            FileStream fs1 = null;
            FileInfo fi = new System.IO.FileInfo(TarFilename);
            UInt32 FileSize = 0;
            // A missing file, an empty file, or one that cannot be opened returns
            // API_RET_FILE_ACC_ERR_CLIENT before any network traffic or semaphore wait.
            if (fi.Exists)
            {
                try
                {
                    fs1 = new FileStream(TarFilename, FileMode.Open, FileAccess.Read);
                    // The length is cast to UInt32, the type of the packet size field and of the
                    // running total below.
                    FileSize = (UInt32)fi.Length;
                    if (FileSize == 0)
                        return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;
                }
                catch
                {
                    return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;
                }
            }
            else
                return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;


            // Starts as success and keeps that value only when every chunk, including the last, is
            // answered with ACK.
            int CNC_rtncode = (int)APIReturnCode.API_RET_SUCCESS;
            if (LocalIP == null || RemoteIP == null)
            {
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            CommonClass CmdCls = new CommonClass();
            try
            {
                // The source file is already open when the semaphore is taken; the finally closes
                // it on every path through this try.
                this.CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    const string cu1_CMD_UL = "UL_TPFILE_RELEASE";              // CU2K UL
                    byte[] Packet = new byte[4096];
                    byte[] From = new byte[512], FromData = new byte[512];
                    byte[] To = new byte[2048], ToData = new byte[2048];
                    byte[] FileBuffer = new byte[4096];
                    UInt16 FromLength = 0;
                    UInt16 ToLength = 0;
                    UInt32 reserved = 0, offset = 0;
                    int Packetlen = 0;
                    int LoadingSize;
                    UInt32 TotalSizeLoad = 0;
                    bool bSendAll = false;
                    const int iLimitSize = 3000; //因為CU2K限制,不能一次送太大的Packet
                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;
                    System.Array.Clear(From, 0, From.Length);
                    From = System.Text.Encoding.ASCII.GetBytes(cu1_CMD_UL);
                    System.Array.Clear(To, 0, To.Length);
                    // The size travels twice: as decimal text in the payload, for example "7000",
                    // and as the numeric size field.
                    To = System.Text.Encoding.ASCII.GetBytes(FileSize.ToString());
                    Packetlen = CmdCls.MakePacket(Packet, From, (UInt16)From.Length, To, FileSize, offset, (UInt16)To.Length);
                    stream.Write(Packet, 0, Packetlen);
                    if (stream.Read(Packet, 0, 4000) > MinPacketSize)
                    {
                        CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref reserved, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                        // Only an ACK here starts the transfer. ERR or any other reply ends the
                        // method before any file data is sent.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ACK") == 0)
                        {
                            int i = 0;
                            while (bSendAll == false)
                            {
                                // Example with a 7000-byte file: chunks of 3000, 3000 and 1000
                                // bytes go out with 0, 1 and 2 in the offset field. Raising
                                // iLimitSize requires each chunk plus header and name to still fit
                                // in the 4096-byte Packet that MakePacket fills.
                                LoadingSize = (FileSize - TotalSizeLoad) < iLimitSize ? (int)(FileSize - TotalSizeLoad) : (iLimitSize);
                                //回圈傳送檔案
                                fs1.Read(FileBuffer, 0, LoadingSize);
                                // Each chunk reuses the command name and carries the full file
                                // size. The offset position holds the chunk index i, which counts
                                // chunks rather than bytes.
                                Packetlen = CmdCls.MakePacket(Packet, From, (UInt16)From.Length, FileBuffer, FileSize, (UInt32)i++, (UInt16)LoadingSize);
                                stream.Write(Packet, 0, Packetlen);
                                TotalSizeLoad += (UInt32)LoadingSize;
                                // bSendAll is set before the reply is read, so the reply to the
                                // last chunk is still read. If that reply is ACK, the continue
                                // re-tests the condition and the loop ends with API_RET_SUCCESS.
                                if (TotalSizeLoad == FileSize)
                                    bSendAll = true;
                                if (stream.Read(Packet, 0, 4000) > MinPacketSize)
                                {
                                    CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref reserved, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ACK") == 0)
                                    {
                                        // Jumps back to the while test, so an ACK to an earlier
                                        // chunk sends the next chunk and an ACK to the last chunk
                                        // ends the loop.
                                        continue;
                                    }
                                    else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), cu1_CMD_UL) == 0)
                                    {
                                        // A reply with the command's own name carries a numeric
                                        // result as text and ends the transfer at once, even if
                                        // chunks remain unsent.
                                        CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                                        break;
                                    }
                                    else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                                    {
                                        CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                                        break;
                                    }
                                    else
                                    {//Fail
                                        CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A missing reply stops the upload, and the remaining chunks
                                    // are not sent.
                                    CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }
                            }
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                        {
                            CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                        }
                        else
                        {
                            CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Timeouts, socket errors and result text that is not a number all arrive here.
                CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                // Closes the source file that was opened before the semaphore wait, on every path
                // that reached this try.
                if (fs1 != null)
                {
                    fs1.Close();
                }
                this.CMDSemaphore.Release();
            }
            return CNC_rtncode;
        }


        /// <summary>
        /// Uploads TarFilename as an extend file, then receives the controller's answer file as
        /// DestFilename over the same connection under one semaphore hold. The upload half follows
        /// the chunked scheme of the upload methods, except that the last chunk's reply is not read
        /// inside the loop. The next packet after the last chunk is taken as the start of the
        /// returned file, whose total size arrives in reserved.
        /// </summary>
        public int Expiration_Download_ExtendFile_With_File(string TarFilename, string DestFilename)
        {
            FileStream fs1 = null;
            FileInfo fi = new System.IO.FileInfo(TarFilename);
            UInt32 FileSize = 0;

            if (fi.Exists)
            {
                try
                {
                    fs1 = new FileStream(TarFilename, FileMode.Open, FileAccess.Read);
                    FileSize = (UInt32)fi.Length;
                    if (FileSize == 0)
                        return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;
                }
                catch
                {
                    return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;
                }
            }
            else
                return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;


            int CNC_rtncode = (int)APIReturnCode.API_RET_SUCCESS;
            if (LocalIP == null || RemoteIP == null)
            {
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            CommonClass CmdCls = new CommonClass();
            try
            {
                this.CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    const string cu1_CMD_UL = "DL_TPFILE_EXTEND";              // CU2K UL
                    byte[] Packet = new byte[4096];
                    byte[] From = new byte[512], FromData = new byte[512];
                    byte[] To = new byte[2048], ToData = new byte[2048];
                    byte[] FileBuffer = new byte[4096];
                    UInt16 FromLength = 0;
                    UInt16 ToLength = 0;
                    UInt32 reserved = 0, offset = 0;
                    int Packetlen = 0;
                    int LoadingSize;
                    UInt32 TotalSizeLoad = 0;
                    bool bSendAll = false;
                    const int iLimitSize = 3000; //因為CU2K限制,不能一次送太大的Packet
                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;
                    System.Array.Clear(From, 0, From.Length);
                    From = System.Text.Encoding.ASCII.GetBytes(cu1_CMD_UL);
                    System.Array.Clear(To, 0, To.Length);
                    // The first packet announces the size as decimal text and in the size field,
                    // the same as the plain uploads.
                    To = System.Text.Encoding.ASCII.GetBytes(FileSize.ToString());
                    Packetlen = CmdCls.MakePacket(Packet, From, (UInt16)From.Length, To, FileSize, offset, (UInt16)To.Length);
                    stream.Write(Packet, 0, Packetlen);

                    if (stream.Read(Packet, 0, 4000) > MinPacketSize)
                    {
                        CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref reserved, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                        // The chunked upload starts only after this first ACK. ERR or any other
                        // name ends the method with nothing sent.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ACK") == 0)
                        {
                            int i = 0;
                            while (bSendAll == false)
                            {
                                // Same chunk sizes as the uploads: for example, a 4500-byte file
                                // goes as 3000 and then 1500 bytes, with indices 0 and 1.
                                LoadingSize = (FileSize - TotalSizeLoad) < iLimitSize ? (int)(FileSize - TotalSizeLoad) : (iLimitSize);
                                //回圈傳送檔案
                                fs1.Read(FileBuffer, 0, LoadingSize);
                                Packetlen = CmdCls.MakePacket(Packet, From, (UInt16)From.Length, FileBuffer, FileSize, (UInt32)i++, (UInt16)LoadingSize);
                                stream.Write(Packet, 0, Packetlen);
                                TotalSizeLoad += (UInt32)LoadingSize;
                                // The loop leaves right after the last chunk without reading its
                                // reply. The read below treats the next packet as the first chunk
                                // of the answer file.
                                if (TotalSizeLoad == FileSize)
                                {
                                    bSendAll = true;
                                    break;
                                }
                                if (stream.Read(Packet, 0, 4000) > MinPacketSize)
                                {
                                    CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref reserved, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ACK") == 0)
                                    {
                                        continue;
                                    }
                                    else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), cu1_CMD_UL) == 0)
                                    {
                                        // A command-name reply before the last chunk stops the
                                        // upload with bSendAll still false, and the method then
                                        // reports API_RET_NETWORK_TRANSFER.
                                        break;
                                    }
                                    else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                                    {
                                        // This ERR code is replaced below by
                                        // API_RET_NETWORK_TRANSFER, because bSendAll stays false.
                                        CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                                        break;
                                    }
                                    else
                                    {//Fail
                                        CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }
                            }

                            // Any exit from the send loop before the last chunk, including the ERR
                            // and unexpected-reply cases, reaches the else below and is reported
                            // as API_RET_NETWORK_TRANSFER, replacing the code set inside the loop.
                            if (bSendAll)
                            {//傳送完成了....
                                // From here on bSendAll is reused as the received-everything flag
                                // for the download half.
                                bSendAll = false;
                                //檢查是否有銑否資料送回來
                                if (stream.Read(Packet, 0, 4000) > MinPacketSize)
                                {
                                    CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref reserved, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                                    // The answer's first packet carries the same command name. Its
                                    // size field, read into reserved, is the total to receive.
                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), cu1_CMD_UL) == 0)
                                    {
                                        // fs1 still holds the source file. Closing it here lets
                                        // the same variable hold the destination, so the finally
                                        // closes whichever file was opened last.
                                        if (fs1 != null)
                                        {
                                            fs1.Close();
                                        }

                                        try
                                        {
                                            System.IO.File.Delete(DestFilename);
                                            // The destination is deleted and recreated only after
                                            // the answer has arrived. If no answer or an ERR
                                            // arrives, DestFilename stays as it was.
                                            fs1 = new FileStream(DestFilename, FileMode.CreateNew, FileAccess.ReadWrite);
                                        }
                                        catch
                                        {
                                            if (fs1 != null)
                                            {
                                                fs1.Close();
                                            }
                                            // The return happens inside the try, so the finally
                                            // still releases the semaphore.
                                            return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;
                                        }

                                        UInt32 FileBufferIdx = 0;
                                        StreamWriter sw = new StreamWriter(fs1);
                                        Stream FileStream = sw.BaseStream;
                                        // Write main content
                                        FileStream.Write(ToData, 0, ToLength);
                                        FileBufferIdx += (UInt32)ToLength;
                                        // reserved is overwritten by every later parse, so the
                                        // comparisons below use the size field of the latest
                                        // packet.
                                        if (FileBufferIdx == reserved)
                                        {
                                            bSendAll = true;
                                        }
                                        CmdCls.CmdACK(stream);

                                        // Same receive loop as the download-only methods, with
                                        // reserved as the total: for example, a 5000-byte answer
                                        // sent as 3000 and 2000 bytes ends once FileBufferIdx
                                        // reaches 5000.
                                        while (bSendAll == false && FileBufferIdx < reserved)
                                        {
                                            if (stream.Read(Packet, 0, 4000) > MinPacketSize)
                                            {
                                                CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref reserved, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                                                // An ACK with a non-zero size field matches none of
                                                // the following names and ends as
                                                // API_RET_RETURN_CMD_ERR.
                                                if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ACK") == 0 && reserved == 0)
                                                {
                                                    continue;
                                                }
                                                else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), cu1_CMD_UL) == 0)
                                                {
                                                    // The chunk is counted and acknowledged before it is
                                                    // written to the destination.
                                                    FileBufferIdx += ToLength;
                                                    CmdCls.CmdACK(stream);

                                                    //寫入檔案
                                                    FileStream.Write(ToData, 0, ToLength);
                                                    // Using >= ends the loop even when the received
                                                    // bytes pass the announced total.
                                                    if (FileBufferIdx >= reserved)
                                                    {
                                                        bSendAll = true;
                                                        break;
                                                    }
                                                }
                                                else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                                                {
                                                    // The controller's numeric code is returned, and
                                                    // bytes already written stay in the destination
                                                    // file.
                                                    CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                                                    break;
                                                }
                                                else
                                                {//Fail
                                                    CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                                break;
                                            }
                                        }
                                    }
                                    else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                                    {
                                        // An ERR right after the upload returns the controller's
                                        // code, and no destination file is created.
                                        CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                                    }
                                    else
                                    {
                                        CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                    }
                                }
                                else
                                {
                                    // No readable answer after the last chunk leaves DestFilename
                                    // untouched.
                                    CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                }
                            }   //end out (bSendAll)
                            else
                            {
                                CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                            }
                        }   //end first ACK
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                        {
                            // An ERR to the announcement means no file data was sent in either
                            // direction.
                            CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                        }
                        else
                        {
                            CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Timeouts and text codes that are not numbers also end here, after any partial
                // destination file has been written.
                CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                if (fs1 != null)
                {
                    fs1.Close();
                }
                this.CMDSemaphore.Release();
            }
            return CNC_rtncode;
        }

        /// <summary>
        /// Same exchange as Expiration_Download_ReleaseFile_Without_File, but under the
        /// DL_TPFILE_EXTEND command name. A request with "0" as payload is answered by chunks,
        /// which are saved to DestFilename and acknowledged one by one until the size from the
        /// latest packet is reached.
        /// </summary>
        public int Expiration_Download_ExtendFile_Without_File(string DestFilename)
        {

            FileStream fs1 = null;
            UInt32 FileSize = 0, FileSize1 = 0;
            int CNC_rtncode = (int)APIReturnCode.API_RET_SUCCESS;
            string SpndlSimulatorStr = "0";
            // Returns before the semaphore wait, so nothing needs releasing.
            if (LocalIP == null || RemoteIP == null)
            {
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            CommonClass CmdCls = new CommonClass();
            try
            {
                // Released in finally on every path, including the return from the file-creation
                // catch.
                this.CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    const string cu1_CMD_UL = "DL_TPFILE_EXTEND";              // CU2K UL
                    byte[] Packet = new byte[4096];
                    byte[] From = new byte[512], FromData = new byte[512];
                    byte[] To = new byte[2048], ToData = new byte[2048];
                    UInt16 FromLength = 0;
                    UInt16 ToLength = 0;
                    UInt32 offset = 0;
                    int Packetlen = 0;
                    bool bGetAll = false;
                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;
                    System.Array.Clear(From, 0, From.Length);
                    From = System.Text.Encoding.ASCII.GetBytes(cu1_CMD_UL);
                    System.Array.Clear(To, 0, To.Length);
                    // The payload is the ASCII text "0", and the size field is zero because
                    // FileSize is never set in this method.
                    To = System.Text.Encoding.ASCII.GetBytes(SpndlSimulatorStr.ToString());
                    Packetlen = CmdCls.MakePacket(Packet, From, (UInt16)From.Length, To, FileSize, offset, (UInt16)To.Length);
                    stream.Write(Packet, 0, Packetlen);

                    if (stream.Read(Packet, 0, 4000) > MinPacketSize)
                    {
                        CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref FileSize1, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                        // The first reply named like the command is both the go-ahead and the
                        // first chunk, so data arrives without a separate ACK.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), cu1_CMD_UL) == 0)
                        {
                            if (fs1 != null)
                            {
                                fs1.Close();
                            }

                            try
                            {
                                // The old destination is removed only after the controller has
                                // answered with data; an ERR reply leaves it in place.
                                System.IO.File.Delete(DestFilename);
                                fs1 = new FileStream(DestFilename, FileMode.CreateNew, FileAccess.ReadWrite);
                            }
                            catch
                            {
                                if (fs1 != null)
                                {
                                    fs1.Close();
                                }
                                return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;
                            }

                            {
                                UInt32 FileBufferIdx = 0;
                                StreamWriter sw = new StreamWriter(fs1);
                                Stream FileStream = sw.BaseStream;
                                FileStream.Write(ToData, 0, (int)ToLength);
                                FileBufferIdx += (UInt32)ToLength;
                                // When the first chunk already equals the announced total, the
                                // loop below is skipped, but the ACK is still sent.
                                if (FileBufferIdx == FileSize1)
                                {
                                    bGetAll = true;
                                }
                                // The controller's next chunk follows this ACK.
                                CmdCls.CmdACK(stream);

                                while (bGetAll == false && FileBufferIdx < FileSize1)
                                {
                                    if (stream.Read(Packet, 0, 4000) > MinPacketSize)
                                    {
                                        CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref FileSize1, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                                        // An ACK is skipped only when its size field is zero; any
                                        // other ACK ends as API_RET_RETURN_CMD_ERR.
                                        if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ACK") == 0 && FileSize1 == 0)
                                        {
                                            continue;
                                        }
                                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), cu1_CMD_UL) == 0)
                                        {
                                            // Counting and acknowledging happen before the write,
                                            // so the controller may already be sending the next
                                            // chunk while this one is stored.
                                            FileBufferIdx += ToLength;
                                            CmdCls.CmdACK(stream);

                                            //寫入檔案
                                            FileStream.Write(ToData, 0, ToLength);
                                            if (FileBufferIdx >= FileSize1)
                                            {
                                                bGetAll = true;
                                                break;
                                            }
                                        }
                                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                                        {
                                            // Text that is not a number makes Convert.ToInt32
                                            // throw, which the outer catch reports as
                                            // API_RET_NETWORK_CONNECT_ERR.
                                            CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                                            break;
                                        }
                                        else
                                        {//Fail
                                            CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Chunks already received stay in the file that the
                                        // finally closes.
                                        CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                        {
                            // ERR on the first reply returns the controller's code, and no file is
                            // touched.
                            CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                        }
                        else
                        {
                            CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // All exceptions, including read timeouts, become this code.
                CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                if (fs1 != null)
                {
                    fs1.Close();
                }
                this.CMDSemaphore.Release();
            }
            return CNC_rtncode;
        }

        /// <summary>
        /// Same chunked upload as Expiration_Upload_ReleaseFile_With_File, but under the
        /// UL_TPFILE_EXTEND name. The only data received back is the reply to each chunk, which may
        /// end the upload early with a numeric result.
        /// </summary>
        public int Expiration_Upload_ExtendFile_With_File(string TarFilename)
        {

            FileStream fs1 = null;
            FileInfo fi = new System.IO.FileInfo(TarFilename);
            UInt32 FileSize = 0;

            if (fi.Exists)
            {
                try
                {
                    fs1 = new FileStream(TarFilename, FileMode.Open, FileAccess.Read);
                    FileSize = (UInt32)fi.Length;
                    // A zero-length file returns API_RET_FILE_ACC_ERR_CLIENT without contacting
                    // the controller.
                    if (FileSize == 0)
                        return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;
                }
                catch
                {
                    return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;
                }
            }
            else
                return (int)APIReturnCode.API_RET_FILE_ACC_ERR_CLIENT;


            int CNC_rtncode = (int)APIReturnCode.API_RET_SUCCESS;
            if (LocalIP == null || RemoteIP == null)
            {
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            CommonClass CmdCls = new CommonClass();
            try
            {
                // Taken after the source file is opened, and released together with closing that
                // file in finally.
                this.CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {
                    const string cu1_CMD_UL = "UL_TPFILE_EXTEND";              // CU2K UL
                    byte[] Packet = new byte[4096];
                    byte[] From = new byte[512], FromData = new byte[512];
                    byte[] To = new byte[2048], ToData = new byte[2048];
                    byte[] FileBuffer = new byte[4096];
                    UInt16 FromLength = 0;
                    UInt16 ToLength = 0;
                    UInt32 reserved = 0, offset = 0;
                    int Packetlen = 0;
                    int LoadingSize;
                    UInt32 TotalSizeLoad = 0;
                    bool bSendAll = false;
                    const int iLimitSize = 3000; //因為CU2K限制,不能一次送太大的Packet
                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;
                    System.Array.Clear(From, 0, From.Length);
                    From = System.Text.Encoding.ASCII.GetBytes(cu1_CMD_UL);
                    System.Array.Clear(To, 0, To.Length);
                    To = System.Text.Encoding.ASCII.GetBytes(FileSize.ToString());
                    // The announcement carries the size both as decimal text and in the size
                    // field.
                    Packetlen = CmdCls.MakePacket(Packet, From, (UInt16)From.Length, To, FileSize, offset, (UInt16)To.Length);
                    stream.Write(Packet, 0, Packetlen);
                    if (stream.Read(Packet, 0, 4000) > MinPacketSize)
                    {
                        CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref reserved, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                        // Anything but ACK here ends the method before any file data is sent.
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ACK") == 0)
                        {
                            int i = 0;
                            while (bSendAll == false)
                            {
                                // Example: a 3000-byte file goes as one full chunk with index 0,
                                // and a 3001-byte file as 3000 bytes and then 1 byte.
                                LoadingSize = (FileSize - TotalSizeLoad) < iLimitSize ? (int)(FileSize - TotalSizeLoad) : (iLimitSize);
                                //回圈傳送檔案
                                fs1.Read(FileBuffer, 0, LoadingSize);
                                Packetlen = CmdCls.MakePacket(Packet, From, (UInt16)From.Length, FileBuffer, FileSize, (UInt32)i++, (UInt16)LoadingSize);
                                stream.Write(Packet, 0, Packetlen);
                                TotalSizeLoad += (UInt32)LoadingSize;
                                // bSendAll is set before the last reply is read, so an ACK to the
                                // last chunk leaves the loop with API_RET_SUCCESS.
                                if (TotalSizeLoad == FileSize)
                                    bSendAll = true;
                                if (stream.Read(Packet, 0, 4000) > MinPacketSize)
                                {
                                    CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref reserved, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                                    if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ACK") == 0)
                                    {
                                        continue;
                                    }
                                    else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), cu1_CMD_UL) == 0)
                                    {
                                        // A command-name reply carries a numeric result as text
                                        // and ends the upload at once, whether or not chunks
                                        // remain.
                                        CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                                        break;
                                    }
                                    else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                                    {
                                        // ERR ends the upload with the controller's code; any
                                        // chunks not yet sent are dropped.
                                        CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                                        break;
                                    }
                                    else
                                    {//Fail
                                        CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A missing reply stops the upload at the current chunk.
                                    CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                                    break;
                                }
                            }
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                        {
                            CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                        }
                        else
                        {
                            CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Exceptions from the socket, from timeouts or from text that is not a number all
                // return this code.
                CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                if (fs1 != null)
                {
                    fs1.Close();
                }
                this.CMDSemaphore.Release();
            }
            return CNC_rtncode;
        }

        /// <summary>
        /// Sends the S_DEBUG command with a four-byte zero argument and returns an integer read
        /// from the reply. The first Int32 of the reply payload is a status. When the status is 0
        /// the second Int32 is returned, otherwise the status itself; an empty payload returns
        /// -999.
        /// </summary>
        public int DEBUG_Function()
        {
            int CNC_rtncode = (int)APIReturnCode.API_RET_SUCCESS;
            // BitConverter turns this into four bytes in host byte order, which make up the whole
            // payload.
            int value = 0x00;

            if (LocalIP == null || RemoteIP == null)
            {
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }

            CommonClass CmdCls = new CommonClass();
            try
            {
                // Released in finally, including on the -999 return inside this try.
                this.CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {

                    string cu1_CMD_UL = "S_DEBUG"; // CU2K for OB
                    byte[] Packet = new byte[4096];
                    byte[] From = new byte[512], FromData = new byte[512];
                    byte[] To = new byte[2048], ToData = new byte[2048];
                    UInt16 FromLength = 0;
                    UInt16 ToLength = 0;
                    UInt32 reserved = 0, offset = 0;
                    int Packetlen = 0;
                    int PacketIndex = 0;
                    NetworkStream stream = m_TcpClient.GetStream();

                    stream.ReadTimeout = mTimeout;

                    System.Array.Clear(From, 0, From.Length);
                    From = System.Text.Encoding.ASCII.GetBytes(cu1_CMD_UL);
                    System.Array.Clear(To, 0, To.Length);

                    // PacketIndex counts the payload bytes placed in To, so MakePacket sends 4
                    // bytes rather than the whole 2048-byte array.
                    System.Array.Copy(System.BitConverter.GetBytes(value), 0, To, PacketIndex, 4);
                    PacketIndex += 4;
                    Packetlen = CmdCls.MakePacket(Packet, From, (UInt16)From.Length, To, 0, 0, (UInt16)PacketIndex);
                    stream.Write(Packet, 0, Packetlen);
                    // A reply of MinPacketSize bytes or fewer is reported as
                    // API_RET_NETWORK_TRANSFER.
                    if (stream.Read(Packet, 0, 4000) > MinPacketSize)
                    {
                        CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref reserved, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                        if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), cu1_CMD_UL) == 0)
                        {
                            // The integers are read from the raw Packet rather than ToData.
                            // Because the reply name matched S_DEBUG, it is From.Length bytes
                            // long, and the payload is taken to start right after the header and
                            // that name.
                            int i = CommonClass.HEADER_SIZE + From.Length;
                            if (ToLength == 0)
                                return (-999);
                            CNC_rtncode = System.BitConverter.ToInt32(Packet, i);
                            i += 4;

                            // Example on a little-endian host: payload bytes 00 00 00 00 07 00 00
                            // 00 give status 0, so the method returns 7. A non-zero status such as
                            // 5 is returned unchanged.
                            if (CNC_rtncode == 0)
                            {
                                CNC_rtncode = System.BitConverter.ToInt32(Packet, i);
                            }
                        }
                        else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                        {
                            // ERR replies carry the code as text, unlike the binary payload of a
                            // normal reply.
                            CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                        }
                        else
                        {
                            CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                        }
                    }
                    else
                    {
                        CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                    }
                }
                else
                {
                    CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Any exception, including a read timeout, returns this code.
                CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                this.CMDSemaphore.Release();
            }
            return CNC_rtncode;
        }

        /// <summary>
        /// Sends S_OMACRO_PRELOAD and waits, through any number of ACK packets, for a final reply
        /// whose text payload is the result code. Returns API_RET_NETWORK_CONNECT_ERR when there is
        /// no connection or any exception occurs.
        /// </summary>
        public int Write_OMacro_To_Internal_Memory()
        {
            int CNC_rtncode = (int)APIReturnCode.API_RET_SUCCESS;
            FileStream fs1 = null;

            if (LocalIP == null || RemoteIP == null)
            {
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }

            CommonClass CmdCls = new CommonClass();
            try
            {
                // Released in finally, which also runs for the returns inside this try and its
                // catch.
                this.CMDSemaphore.WaitOne();
                if (m_TcpClient != null && m_TcpClient.Connected)
                {

                    string cu1_CMD_UL = "S_OMACRO_PRELOAD";
                    byte[] Packet = new byte[4000];
                    byte[] From = new byte[512], FromData = new byte[512];
                    byte[] To = new byte[2048], ToData = new byte[2048];
                    UInt16 FromLength = 0;
                    UInt16 ToLength = 0;
                    UInt32 reserved = 0, offset = 0;
                    int Packetlen = 0;
                    NetworkStream stream = m_TcpClient.GetStream();
                    stream.ReadTimeout = mTimeout;
                    System.Array.Clear(From, 0, From.Length);
                    From = System.Text.Encoding.ASCII.GetBytes(cu1_CMD_UL);
                    System.Array.Clear(To, 0, To.Length);
                    // To is never replaced, so the payload is the full 2048 bytes of the cleared
                    // array, all zero.
                    Packetlen = CmdCls.MakePacket(Packet, From, (UInt16)From.Length, To, 0, offset, (UInt16)To.Length);
                    stream.Write(Packet, 0, Packetlen);
                    int loop = 0;
                    // The loop has no count limit and ends only on a non-ACK reply or a failed
                    // read. A read that exceeds mTimeout throws, and the method then returns
                    // API_RET_NETWORK_CONNECT_ERR through the catch.
                    while (true)
                    {
                        // Writes the number of ACKs seen so far to the console before each read.
                        Console.WriteLine("Count ack" + loop.ToString());
                        // Connected is checked after the read, so a connection that has dropped
                        // ends the loop with API_RET_NETWORK_TRANSFER even if bytes arrived.
                        if (stream.Read(Packet, 0, 4000) > MinPacketSize
                            && m_TcpClient.Connected)
                        {
                            CmdCls.ParsePacket(Packet, FromData, ref FromLength, ToData, ref reserved, ref offset, ref ToLength, out mAlarm, out mResetAct, out m_bRunning);
                            if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "S_OMACRO_PRELOAD") == 0)
                            {
                                // The final reply's payload is decimal text, for example "0",
                                // which is converted to the returned code.
                                CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                                break;
                            }
                            else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ACK") == 0)
                            {
                                // Each ACK only counts as progress; the loop keeps waiting for the
                                // final reply.
                                loop++;
                                continue;
                            }
                            else if (String.Compare(System.Text.Encoding.ASCII.GetString(FromData, 0, FromLength), "ERR") == 0)
                            {
                                // ERR ends the wait with the controller's numeric code.
                                CNC_rtncode = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(ToData, 0, ToLength));
                                break;
                            }
                            else
                            {
                                // A reply with any other name ends the wait as a command error.
                                CNC_rtncode = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
                                break;
                            }
                        }
                        else
                        {
                            CNC_rtncode = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
                            break;
                        }
                    }
                }
                else
                {
                    // Returns from inside the try; the finally still releases the semaphore.
                    return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
                }
            }
            catch
            {
                // Exceptions return directly from the catch, so any code set in the loop is
                // discarded.
                return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
            }
            finally
            {
                if (fs1 != null)
                {
                    fs1.Close();
                }
                this.CMDSemaphore.Release();
            }
            return CNC_rtncode;
        }
        /// <summary>
        /// Returns 3 for a B-series controller,
        /// otherwise the result of READ_CNC_information.
        /// </summary>
        /// <returns></returns>
        public int IsBseries()
        {
            // Only cncType is examined. The other outputs are needed only because
            // READ_CNC_information's signature requires them.
            uint cncType;
            uint apiVersion;
            ushort maxChannels;
            ushort series;
            ushort screwUnit;
            ushort displayUnit;
            string ncVer;
            // Reads the controller information over the connection; this method takes no semaphore
            // of its own.
            int CNC_rtncode = READ_CNC_information(out cncType, out maxChannels, out series, out ncVer, out screwUnit, out displayUnit, out apiVersion);
            // Any value at or above API_RET_SUCCESS counts as success. A controller not in the
            // list gets READ_CNC_information's own result back, and failure codes pass through
            // without cncType being checked.
            if (CNC_rtncode >= (int)APIReturnCode.API_RET_SUCCESS)
            {
                bool isB = false;
                // Membership in this fixed list of type codes is the whole test; any type not
                // listed is treated as not B-series.
                switch (cncType)
                {
                    case 268501170:
                    case 268504752:
                    case 268566704:
                    case 268566706:
                    case 268566707:
                    case 268632240:
                    case 268632241:
                    case 268632242:
                    case 268632496:
                    case 268632497:
                    case 268632498:
                    case 268635824:
                    case 268635825:
                    case 268635826:
                    case 268635827:
                    case 268636336:
                    case 268636337:
                    case 268636338:
                    case 268636592:
                    case 268636593:
                    case 268636594:
                    case 268636595:
                    case 283836417:
                    case 283836418:
                    case 283836419:
                    case 283836420:
                    case 283836421:
                    case 283836422:
                    case 820707329:
                    case 820707330:
                    case 820707331:
                    case 820707332:
                    case 820707333:
                    case 820707334:
                    case 820711425:
                    case 820711426:
                    case 820711427:
                    case 820711428:
                    case 820711429:
                    case 820711430:
                        isB = true;
                        break;
                    default:
                        break;
                };
                if (isB)
                {
                    CNC_rtncode = (int)APIReturnCode.API_RET_BSERIES_CNC;
                }
            }
            return CNC_rtncode;
        }


        /// <summary>
        /// AES-encrypts the ASCII bytes of Password with the shared key and iv. Returns the
        /// ciphertext, or null if any step throws.
        /// </summary>
        private byte[] Encryption(string Password)
        {
            Byte[] encrypted = null;
            try
            {
                // AesCryptoServiceProvider defaults to CBC mode with PKCS7 padding, so the output
                // is always a whole number of 16-byte blocks: a 5-character password gives 16
                // bytes, and a 16-character one gives 32.
                AesCryptoServiceProvider aes = new AesCryptoServiceProvider();

                Byte[] KeyArray = System.Text.Encoding.ASCII.GetBytes(key);
                Byte[] IVArray = System.Text.Encoding.ASCII.GetBytes(iv);


                // Key accepts only 16, 24 or 32 bytes and IV only 16, so the ASCII lengths of key
                // and iv must match those sizes; otherwise the setter throws and null is returned.
                aes.Key = KeyArray;
                aes.IV = IVArray;

                // Characters outside ASCII become '?' here, so such passwords do not decrypt back
                // to the original text.
                Byte[] toEncryptArray = System.Text.Encoding.ASCII.GetBytes(Password);

                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(toEncryptArray, 0, toEncryptArray.Length);
                        // FlushFinalBlock writes the padded last block into ms, so ms is read only
                        // after this call.
                        cs.FlushFinalBlock();
                        encrypted = ms.ToArray();
                    }
                }
            }
            catch
            {

            }
            return encrypted;
        }

        /// <summary>
        /// Reverses Encryption: decrypts with the same key and iv and returns the plaintext decoded
        /// as ASCII, or string.Empty if any step throws.
        /// </summary>
        private string Decryption(Byte[] EncryptArray)
        {

            // Stays empty when decryption fails, the same value an encrypted empty string decrypts
            // to.
            string ResultStr = string.Empty;
            try
            {
                // Uses the same default mode and padding as Encryption, which a round trip
                // requires.
                AesCryptoServiceProvider aes = new AesCryptoServiceProvider();

                Byte[] KeyArray = System.Text.Encoding.ASCII.GetBytes(key);
                Byte[] IVArray = System.Text.Encoding.ASCII.GetBytes(iv);


                aes.Key = KeyArray;
                aes.IV = IVArray;

                Byte[] toEncryptArray = EncryptArray;


                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        // A wrong key, a length that is not a multiple of 16, or damaged padding
                        // makes FlushFinalBlock throw a CryptographicException, and a null array
                        // throws on Length; both end in the catch.
                        cs.Write(toEncryptArray, 0, toEncryptArray.Length);
                        cs.FlushFinalBlock();
                        ResultStr = System.Text.Encoding.ASCII.GetString(ms.ToArray());
                    }
                }
                return ResultStr;
            }
            catch
            {
                return ResultStr;
            }
        }
    }

    /// <summary>
    /// Has no members besides an empty constructor, so creating one has no effect.
    /// </summary>
    class ZlibClass
    {
        public ZlibClass()
        {
        }
    }
}
