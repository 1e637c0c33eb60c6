/*
 * Transfers files between a local path and a CNC controller over the class's shared TCP
 * connection. Five softpanel downloads and one parameter download write the bytes they receive
 * into a file, and a parameter upload sends a file in chunks. Each transfer checks LocalIP and
 * RemoteIP first, then calls CheckPermOnWorking (all but DL_PARAM do), and only then takes
 * CMDSemaphore, which the finally block releases whenever the try is left. Requests are built with
 * CommonClass.MakePacket and replies are decoded with ParsePacket, whose out arguments refresh
 * mAlarm, mResetAct and m_bRunning from every frame; CheckPermOnWorking reads that latest
 * m_bRunning. A result is 0 on success, a number parsed from an ERR reply, the -10 from
 * CheckPermOnWorking, or one of the local codes -1, -9, -38 and -99.
 */
namespace CNCNetLib
{
    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;

    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
        // Methods
        private int DOWNLOAD_Softpanel_CIN(string strFileName)
        {
            // Sends a bare DL_SP_CIN request and writes the data frames of the reply into
            // strFileName, returning 0 when all reported bytes arrive or the controller ends the
            // transfer with a zero-size ACK.
            int nRet = 0;
            bool bDone = false;
            System.IO.FileStream stream = null;
            // Both endpoints must be set. This return happens before the semaphore is taken, so
            // the finally block is not involved.
            if ((this.LocalIP == null) || (this.RemoteIP == null))
            {
                return -1;
            }
            // A nonzero result here, -10 when CheckPermOnWorking refuses, is returned unchanged.
            // No file has been touched and no lock is held at this point.
            nRet = this.CheckPermOnWorking();
            if (nRet != 0)
            {
                return nRet;
            }
            CommonClass commClass = new CommonClass();
            try
            {
                // The lock is held for the whole request and reply exchange, so other callers
                // waiting on CMDSemaphore cannot write to or read from the shared connection in
                // between.
                this.CMDSemaphore.WaitOne();
                // OpenOrCreate keeps an existing file's bytes, so deleting first is what truncates
                // it. Otherwise a 4000-byte download over an old 10000-byte file would leave 6000
                // stale bytes at the end. File.Delete does nothing when the file is absent.
                System.IO.File.Delete(strFileName);
                stream = new System.IO.FileStream(strFileName, System.IO.FileMode.OpenOrCreate);
                // The local file is created before this check, so a -1 here still leaves an empty
                // file at strFileName. The finally block still releases the semaphore.
                if ((this.m_TcpClient == null) || !this.m_TcpClient.Connected)
                {
                    return -1;
                }
                // Each network Read takes up to 0xfa0 (4000) bytes into packet. ParsePacket places
                // the reply tag in rxBuf and its payload in dat.
                byte[] packet = new byte[0xfa0];
                byte[] tag = new byte[0x200];
                byte[] reqData = new byte[0x800];
                byte[] rxBuf = new byte[0x200];
                byte[] dat = new byte[0x800];
                ushort taglen = 0;
                ushort dataLen = 0;
                uint size = 0;
                // In this method the uint id is filled by ParsePacket and otherwise unused, while
                // dataLen holds each frame's payload length.
                uint id = 0;
                int length = 0;
                // received is the running count of bytes written to the file and is compared against
                // the controller-reported total size.
                uint received = 0;
                string cmdTag = "DL_SP_CIN";
                // Only the writer's BaseStream is used, so payload bytes go straight into the
                // FileStream with no text encoding. Nothing is ever buffered in the writer itself.
                System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
                System.IO.Stream baseStream = writer.BaseStream;
                NetworkStream netStream = this.m_TcpClient.GetStream();
                // When a Read times out it throws, and the catch turns that into -1.
                netStream.ReadTimeout = this.mTimeout;
                Array.Clear(tag, 0, tag.Length);
                tag = Encoding.ASCII.GetBytes(cmdTag);
                Array.Clear(reqData, 0, reqData.Length);
                // The request is just the tag, with an empty body and zero size and id.
                length = commClass.MakePacket(packet, tag, (ushort) tag.Length, reqData, 0, 0, 0);
                netStream.Write(packet, 0, length);
                // A read of MinPacketSize bytes or fewer, including the 0 returned when the peer
                // has closed, is too short to parse and yields -9.
                if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                {
                    return -9;
                }
                // Besides the tag and payload, this sets size to the total the controller reports
                // and overwrites the running, alarm and reset-action fields on the instance.
                commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref id, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                // A data transfer starts only when the reply echoes the request tag and reports a
                // nonzero total. A matching tag with size 0 falls through to -38 below.
                if ((string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) == 0) && (size != 0))
                {
                    baseStream.Write(dat, 0, dataLen);
                    received += dataLen;
                    // If the whole file fits in the first frame, no ACK is sent. Otherwise each
                    // ACK asks for the next frame.
                    if (received == size)
                    {
                        bDone = true;
                    }
                    else
                    {
                        commClass.CmdACK(netStream);
                    }
                    // For example, with size 5000 and payloads of 2048, 2048 and 904 bytes,
                    // received goes 2048, 4096, 5000. An ACK follows the first two frames only,
                    // and the loop stops on the third.
                    while (!bDone && (received < size))
                    {
                        // A short read inside the transfer gives -99, distinct from the -9 of the
                        // first reply. Bytes already written stay in the file.
                        if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                        {
                            nRet = -99;
                            break;
                        }
                        commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref id, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                        // The controller can end the transfer early with a zero-size ACK. The
                        // method then returns 0 and the file holds only what arrived so far.
                        if ((string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0) && (size == 0))
                        {
                            break;
                        }
                        if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) != 0)
                        {
                            if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                            {
                                // An ERR payload is read as ASCII decimal text and becomes the
                                // return value. Text that is not a decimal integer throws, and the
                                // catch returns -1.
                                nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                            }
                            else
                            {
                                nRet = -38;
                            }
                            break;
                        }
                        received += dataLen;
                        baseStream.Write(dat, 0, dataLen);
                        // Using >= lets a final frame that overshoots size still end the transfer.
                        // No ACK is sent after that last frame.
                        if (received >= size)
                        {
                            bDone = true;
                            break;
                        }
                        commClass.CmdACK(netStream);
                        // m_bRunning was just refreshed by ParsePacket. A controller that reports
                        // running mid-transfer stops the download with -9, after the ACK has gone
                        // out.
                        if (this.m_bRunning)
                        {
                            nRet = -9;
                            break;
                        }
                    }
                    return nRet;
                }
                // A plain ACK as the first reply means there is nothing to send. The method
                // returns 0 and leaves the file empty.
                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0)
                {
                    bDone = true;
                    return nRet;
                }
                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                {
                    nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                    return nRet;
                }
                // Any other reply tag, or the request tag with size 0, gives -38.
                return -38;
            }
            catch
            {
                // Every exception becomes -1, whether from the file calls, a read timeout or a
                // failed ERR number conversion.
                nRet = -1;
            }
            finally
            {
                // stream is still null if File.Delete or the FileStream constructor threw.
                if (stream != null)
                {
                    stream.Close();
                }
                // This release pairs with the WaitOne at the start of the try. Every return inside
                // the try passes through here exactly once.
                this.CMDSemaphore.Release();
            }
            return nRet;
        }

        /// <summary>
        /// Runs the same exchange and returns the same codes as DOWNLOAD_Softpanel_CIN, with
        /// DL_SP_IMG as the request and expected echo tag.
        /// </summary>
        private int DOWNLOAD_Softpanel_IMG(string strFileName)
        {
            int nRet = 0;
            bool bDone = false;
            System.IO.FileStream stream = null;
            // The IP check comes before both the permission check and the lock, so this -1 needs
            // no cleanup.
            if ((this.LocalIP == null) || (this.RemoteIP == null))
            {
                return -1;
            }
            nRet = this.CheckPermOnWorking();
            if (nRet != 0)
            {
                return nRet;
            }
            CommonClass commClass = new CommonClass();
            try
            {
                this.CMDSemaphore.WaitOne();
                // The existing file is deleted before it is recreated, so the new download never
                // mixes with old content.
                System.IO.File.Delete(strFileName);
                stream = new System.IO.FileStream(strFileName, System.IO.FileMode.OpenOrCreate);
                if ((this.m_TcpClient == null) || !this.m_TcpClient.Connected)
                {
                    return -1;
                }
                byte[] packet = new byte[0xfa0];
                byte[] tag = new byte[0x200];
                byte[] reqData = new byte[0x800];
                byte[] rxBuf = new byte[0x200];
                byte[] dat = new byte[0x800];
                ushort taglen = 0;
                ushort dataLen = 0;
                uint size = 0;
                uint id = 0;
                int length = 0;
                uint received = 0;
                // The reply's data frames must carry this same tag. Any other non-ACK, non-ERR tag
                // during the transfer gives -38.
                string cmdTag = "DL_SP_IMG";
                System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
                System.IO.Stream baseStream = writer.BaseStream;
                NetworkStream netStream = this.m_TcpClient.GetStream();
                netStream.ReadTimeout = this.mTimeout;
                Array.Clear(tag, 0, tag.Length);
                tag = Encoding.ASCII.GetBytes(cmdTag);
                Array.Clear(reqData, 0, reqData.Length);
                length = commClass.MakePacket(packet, tag, (ushort) tag.Length, reqData, 0, 0, 0);
                netStream.Write(packet, 0, length);
                if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                {
                    return -9;
                }
                // received counts toward the size reported in this first frame. size is refreshed
                // by every later ParsePacket call too.
                commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref id, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                if ((string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) == 0) && (size != 0))
                {
                    baseStream.Write(dat, 0, dataLen);
                    received += dataLen;
                    if (received == size)
                    {
                        bDone = true;
                    }
                    else
                    {
                        commClass.CmdACK(netStream);
                    }
                    while (!bDone && (received < size))
                    {
                        if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                        {
                            // A short or zero-length read after the first frame aborts with -99.
                            nRet = -99;
                            break;
                        }
                        commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref id, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                        if ((string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0) && (size == 0))
                        {
                            break;
                        }
                        if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) != 0)
                        {
                            if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                            {
                                nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                            }
                            else
                            {
                                nRet = -38;
                            }
                            break;
                        }
                        received += dataLen;
                        baseStream.Write(dat, 0, dataLen);
                        if (received >= size)
                        {
                            bDone = true;
                            break;
                        }
                        commClass.CmdACK(netStream);
                        // This check runs only after the ACK for a nonfinal frame, so a running
                        // flag on the last frame does not turn a complete download into an error.
                        if (this.m_bRunning)
                        {
                            nRet = -9;
                            break;
                        }
                    }
                    return nRet;
                }
                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0)
                {
                    bDone = true;
                    // nRet is still 0 here, because CheckPermOnWorking must have returned 0 to
                    // reach the try.
                    return nRet;
                }
                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                {
                    // The ERR number is returned as sent by the controller, so its sign and
                    // meaning come from the reply.
                    nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                    return nRet;
                }
                return -38;
            }
            catch
            {
                nRet = -1;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
                this.CMDSemaphore.Release();
            }
            return nRet;
        }

        /// <summary>
        /// Identical to the other softpanel downloads apart from the DL_SP_SCI tag, including the
        /// -9, -38, -99 and -1 results.
        /// </summary>
        private int DOWNLOAD_Softpanel_SCI(string strFileName)
        {
            int nRet = 0;
            bool bDone = false;
            System.IO.FileStream stream = null;
            if ((this.LocalIP == null) || (this.RemoteIP == null))
            {
                return -1;
            }
            nRet = this.CheckPermOnWorking();
            if (nRet != 0)
            {
                return nRet;
            }
            CommonClass commClass = new CommonClass();
            try
            {
                this.CMDSemaphore.WaitOne();
                System.IO.File.Delete(strFileName);
                // OpenOrCreate on the freshly deleted path always creates a new empty file.
                stream = new System.IO.FileStream(strFileName, System.IO.FileMode.OpenOrCreate);
                if ((this.m_TcpClient == null) || !this.m_TcpClient.Connected)
                {
                    return -1;
                }
                byte[] packet = new byte[0xfa0];
                byte[] tag = new byte[0x200];
                byte[] reqData = new byte[0x800];
                byte[] rxBuf = new byte[0x200];
                byte[] dat = new byte[0x800];
                ushort taglen = 0;
                ushort dataLen = 0;
                uint size = 0;
                uint id = 0;
                int length = 0;
                uint received = 0;
                // The tag is sent as ASCII, and the reply tag is compared in the same encoding.
                string cmdTag = "DL_SP_SCI";
                System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
                System.IO.Stream baseStream = writer.BaseStream;
                NetworkStream netStream = this.m_TcpClient.GetStream();
                // A read timeout surfaces as an exception and is reported as -1.
                netStream.ReadTimeout = this.mTimeout;
                Array.Clear(tag, 0, tag.Length);
                tag = Encoding.ASCII.GetBytes(cmdTag);
                Array.Clear(reqData, 0, reqData.Length);
                length = commClass.MakePacket(packet, tag, (ushort) tag.Length, reqData, 0, 0, 0);
                netStream.Write(packet, 0, length);
                if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                {
                    return -9;
                }
                commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref id, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                if ((string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) == 0) && (size != 0))
                {
                    baseStream.Write(dat, 0, dataLen);
                    received += dataLen;
                    if (received == size)
                    {
                        bDone = true;
                    }
                    else
                    {
                        commClass.CmdACK(netStream);
                    }
                    // The loop needs both conditions: bDone is set by the single-frame case, and
                    // received < size guards against a first frame that already covers size.
                    while (!bDone && (received < size))
                    {
                        if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                        {
                            nRet = -99;
                            break;
                        }
                        commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref id, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                        // A zero-size ACK between data frames stops the loop with nRet still 0.
                        if ((string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0) && (size == 0))
                        {
                            break;
                        }
                        if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) != 0)
                        {
                            if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                            {
                                nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                            }
                            else
                            {
                                nRet = -38;
                            }
                            break;
                        }
                        received += dataLen;
                        baseStream.Write(dat, 0, dataLen);
                        // Once received reaches or passes size, the last frame is written and the
                        // method returns 0 without a further ACK.
                        if (received >= size)
                        {
                            bDone = true;
                            break;
                        }
                        commClass.CmdACK(netStream);
                        if (this.m_bRunning)
                        {
                            nRet = -9;
                            break;
                        }
                    }
                    return nRet;
                }
                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0)
                {
                    bDone = true;
                    return nRet;
                }
                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                {
                    nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                    return nRet;
                }
                return -38;
            }
            catch
            {
                nRet = -1;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
                this.CMDSemaphore.Release();
            }
            return nRet;
        }

        /// <summary>
        /// Downloads the DL_SP_COM softpanel file into strFileName with the same frame, ACK and
        /// error handling as the other softpanel downloads.
        /// </summary>
        private int DOWNLOAD_Softpanel_COM(string strFileName)
        {
            int nRet = 0;
            bool bDone = false;
            System.IO.FileStream stream = null;
            if ((this.LocalIP == null) || (this.RemoteIP == null))
            {
                return -1;
            }
            nRet = this.CheckPermOnWorking();
            if (nRet != 0)
            {
                return nRet;
            }
            CommonClass commClass = new CommonClass();
            try
            {
                this.CMDSemaphore.WaitOne();
                System.IO.File.Delete(strFileName);
                // This FileStream is closed in the finally block on every path.
                stream = new System.IO.FileStream(strFileName, System.IO.FileMode.OpenOrCreate);
                if ((this.m_TcpClient == null) || !this.m_TcpClient.Connected)
                {
                    return -1;
                }
                byte[] packet = new byte[0xfa0];
                byte[] tag = new byte[0x200];
                byte[] reqData = new byte[0x800];
                byte[] rxBuf = new byte[0x200];
                byte[] dat = new byte[0x800];
                ushort taglen = 0;
                ushort dataLen = 0;
                uint size = 0;
                uint id = 0;
                int length = 0;
                uint received = 0;
                // This tag is both sent and expected back as the data frame tag.
                string cmdTag = "DL_SP_COM";
                System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
                System.IO.Stream baseStream = writer.BaseStream;
                NetworkStream netStream = this.m_TcpClient.GetStream();
                netStream.ReadTimeout = this.mTimeout;
                Array.Clear(tag, 0, tag.Length);
                tag = Encoding.ASCII.GetBytes(cmdTag);
                Array.Clear(reqData, 0, reqData.Length);
                length = commClass.MakePacket(packet, tag, (ushort) tag.Length, reqData, 0, 0, 0);
                netStream.Write(packet, 0, length);
                // The first reply must be longer than MinPacketSize to be parsed. Anything shorter
                // returns -9 with the lock released by the finally block.
                if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                {
                    return -9;
                }
                commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref id, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                if ((string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) == 0) && (size != 0))
                {
                    // The first frame's payload is written before any completion check, so even a
                    // one-frame file lands in the file.
                    baseStream.Write(dat, 0, dataLen);
                    received += dataLen;
                    if (received == size)
                    {
                        bDone = true;
                    }
                    else
                    {
                        commClass.CmdACK(netStream);
                    }
                    while (!bDone && (received < size))
                    {
                        // Between frames, a short read ends the transfer with -99.
                        if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                        {
                            nRet = -99;
                            break;
                        }
                        commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref id, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                        if ((string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0) && (size == 0))
                        {
                            break;
                        }
                        if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) != 0)
                        {
                            if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                            {
                                // An ERR frame mid-transfer replaces nRet with the controller's
                                // number and stops the loop.
                                nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                            }
                            else
                            {
                                nRet = -38;
                            }
                            break;
                        }
                        received += dataLen;
                        baseStream.Write(dat, 0, dataLen);
                        if (received >= size)
                        {
                            bDone = true;
                            break;
                        }
                        commClass.CmdACK(netStream);
                        // The controller's running flag, refreshed from each frame, aborts the
                        // remaining transfer with -9.
                        if (this.m_bRunning)
                        {
                            nRet = -9;
                            break;
                        }
                    }
                    return nRet;
                }
                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0)
                {
                    bDone = true;
                    return nRet;
                }
                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                {
                    // An ERR reply to the request itself returns the number in its payload.
                    // Nothing has been written to the file.
                    nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                    return nRet;
                }
                return -38;
            }
            catch
            {
                nRet = -1;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
                this.CMDSemaphore.Release();
            }
            return nRet;
        }

        /// <summary>
        /// The only public softpanel download, and the only one whose request carries a body: the
        /// two-byte FileNo. The result codes match the private variants.
        /// </summary>
        public int DOWNLOAD_Softpanel_ETH(string strFileName, ushort FileNo)
        {
            int nRet = 0;
            bool bDone = false;
            System.IO.FileStream stream = null;
            if ((this.LocalIP == null) || (this.RemoteIP == null))
            {
                return -1;
            }
            // A refusal from CheckPermOnWorking is returned before the lock is taken or the file
            // is deleted.
            nRet = this.CheckPermOnWorking();
            if (nRet != 0)
            {
                return nRet;
            }
            CommonClass commClass = new CommonClass();
            try
            {
                this.CMDSemaphore.WaitOne();
                // A missing file is not an error here, and an existing one is replaced.
                System.IO.File.Delete(strFileName);
                stream = new System.IO.FileStream(strFileName, System.IO.FileMode.OpenOrCreate);
                if ((this.m_TcpClient == null) || !this.m_TcpClient.Connected)
                {
                    return -1;
                }
                byte[] packet = new byte[0xfa0];
                byte[] tag = new byte[0x200];
                byte[] reqData = new byte[0x800];
                byte[] rxBuf = new byte[0x200];
                byte[] dat = new byte[0x800];
                ushort taglen = 0;
                ushort dataLen = 0;
                uint size = 0;
                uint id = 0;
                int length = 0;
                uint received = 0;
                // The controller must echo DL_SP_ETH on data frames, or the download ends with
                // -38, or with the ERR number if the tag is ERR.
                string cmdTag = "DL_SP_ETH";
                System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
                System.IO.Stream baseStream = writer.BaseStream;
                NetworkStream netStream = this.m_TcpClient.GetStream();
                netStream.ReadTimeout = this.mTimeout;
                Array.Clear(tag, 0, tag.Length);
                tag = Encoding.ASCII.GetBytes(cmdTag);
                Array.Clear(reqData, 0, reqData.Length);
                // FileNo is copied as 2 bytes in host byte order. dataLen serves as the body length
                // at this point and is overwritten by ParsePacket once it holds a frame's payload
                // length.
                Array.Copy(BitConverter.GetBytes(FileNo), 0, reqData, dataLen, 2);
                dataLen = (ushort) (dataLen + 2);
                // At this point dataLen is 2 and id is still 0. The request therefore carries the
                // two-byte body, and the same 2 also fills the fifth argument, which the other
                // softpanel requests leave at 0.
                length = commClass.MakePacket(packet, tag, (ushort) tag.Length, reqData, dataLen, id, dataLen);
                netStream.Write(packet, 0, length);
                // The first reply is awaited right after the write. A short one gives -9 before
                // any file data is written.
                if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                {
                    return -9;
                }
                commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref id, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                // Only a reply tagged DL_SP_ETH with a nonzero size starts the data loop.
                if ((string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) == 0) && (size != 0))
                {
                    baseStream.Write(dat, 0, dataLen);
                    received += dataLen;
                    if (received == size)
                    {
                        bDone = true;
                    }
                    else
                    {
                        commClass.CmdACK(netStream);
                    }
                    while (!bDone && (received < size))
                    {
                        if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                        {
                            // After the first frame, a short read gives -99 rather than -9.
                            nRet = -99;
                            break;
                        }
                        commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref id, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                        // A zero-size ACK ends the download normally with 0, keeping whatever
                        // bytes were written.
                        if ((string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0) && (size == 0))
                        {
                            break;
                        }
                        if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) != 0)
                        {
                            if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                            {
                                nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                            }
                            else
                            {
                                nRet = -38;
                            }
                            break;
                        }
                        received += dataLen;
                        baseStream.Write(dat, 0, dataLen);
                        // Stops on reaching or passing the reported size. For example, size 3000
                        // with frames of 2048 and 952 bytes ends after the second frame, with no
                        // ACK after it.
                        if (received >= size)
                        {
                            bDone = true;
                            break;
                        }
                        commClass.CmdACK(netStream);
                        // A running controller cancels the download with -9 after the current
                        // frame is written and acknowledged.
                        if (this.m_bRunning)
                        {
                            nRet = -9;
                            break;
                        }
                    }
                    return nRet;
                }
                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0)
                {
                    bDone = true;
                    // An immediate ACK means an empty download: 0 is returned and an empty file
                    // remains.
                    return nRet;
                }
                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                {
                    nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                    return nRet;
                }
                return -38;
            }
            catch
            {
                // Any thrown exception, such as a timeout, a file error or an unparsable ERR
                // number, ends as -1.
                nRet = -1;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
                this.CMDSemaphore.Release();
            }
            return nRet;
        }

        /// <summary>
        /// Requests DL_CNCPARAM with a ParamType and ParamTag body, skips any leading ACK frames,
        /// then writes the data frames into strFileName. Unlike the softpanel methods, it takes no
        /// CheckPermOnWorking step and checks no running flag between frames.
        /// </summary>
        private int DL_PARAM(string strFileName, ushort ParamType, ushort ParamTag)
        {
            int nRet = 0;
            bool bDone = false;
            System.IO.FileStream stream = null;
            // Without both IPs it returns -1 before taking the lock or touching the file.
            if ((this.LocalIP == null) || (this.RemoteIP == null))
            {
                return -1;
            }
            CommonClass commClass = new CommonClass();
            try
            {
                this.CMDSemaphore.WaitOne();
                // Deleting first is what empties an existing file, because OpenOrCreate alone
                // keeps its old bytes.
                System.IO.File.Delete(strFileName);
                stream = new System.IO.FileStream(strFileName, System.IO.FileMode.OpenOrCreate);
                if ((this.m_TcpClient == null) || !this.m_TcpClient.Connected)
                {
                    return -1;
                }
                string cmdTag = "DL_CNCPARAM";
                byte[] packet = new byte[0xfa0];
                byte[] tag = new byte[0x200];
                byte[] reqData = new byte[0x800];
                byte[] rxBuf = new byte[0x200];
                byte[] dat = new byte[0x800];
                ushort taglen = 0;
                // dataLen receives each frame's payload length, the byte count to write and to
                // parse.
                ushort dataLen = 0;
                uint size = 0;
                // packetId is passed as 0 in the request, and ParsePacket then overwrites it from
                // each reply.
                uint packetId = 0;
                int length = 0;
                int bodyLen = 0;
                uint received = 0;
                System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
                System.IO.Stream baseStream = writer.BaseStream;
                NetworkStream netStream = this.m_TcpClient.GetStream();
                netStream.ReadTimeout = this.mTimeout;
                netStream.Flush();
                Array.Clear(tag, 0, tag.Length);
                tag = Encoding.ASCII.GetBytes(cmdTag);
                Array.Clear(reqData, 0, reqData.Length);
                // The body is ParamType then ParamTag, each 2 bytes in host byte order. For
                // example, ParamType 3 and ParamTag 7 give 03 00 07 00 on a little-endian host.
                Array.Copy(BitConverter.GetBytes(ParamType), 0, reqData, bodyLen, 2);
                bodyLen += 2;
                Array.Copy(BitConverter.GetBytes(ParamTag), 0, reqData, bodyLen, 2);
                bodyLen += 2;
                // The fourth-from-last argument is 0 and packetId is 0 here. bodyLen is 4, so both
                // parameters are sent.
                length = commClass.MakePacket(packet, tag, (ushort) tag.Length, reqData, 0, packetId, (ushort) bodyLen);
                netStream.Write(packet, 0, length);
                // Leading ACK frames are skipped. The first frame with any other tag stays in
                // rxBuf, dat, size and dataLen for the checks below.
                while (true)
                {
                    // A short or zero-length read stops the skipping with -9.
                    if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                    {
                        nRet = -9;
                        break;
                    }
                    commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref packetId, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                    if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") != 0)
                    {
                        break;
                    }
                }
                // Only a reply echoing DL_CNCPARAM can carry parameter data. ERR and any other tag
                // are handled in the outer else branches.
                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) == 0)
                {
                    // The tag already matches here, so size decides: nonzero starts the transfer,
                    // while zero reaches the last else and gives -38.
                    if ((string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) == 0) && (size != 0))
                    {
                        baseStream.Write(dat, 0, dataLen);
                        received += dataLen;
                        // If the first frame already holds the whole file, no ACK is sent and the
                        // method returns 0.
                        if (received == size)
                        {
                            bDone = true;
                        }
                        else
                        {
                            commClass.CmdACK(netStream);
                        }
                        // Each nonfinal frame is answered with CmdACK. For example, size 4500 with
                        // frames of 2048, 2048 and 404 bytes sends two ACKs.
                        while (!bDone && (received < size))
                        {
                            if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                            {
                                // A short read mid-transfer gives -9 here, not the -99 of the
                                // softpanel downloads.
                                nRet = -9;
                                break;
                            }
                            commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref packetId, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                            // A zero-size ACK ends the transfer early with 0, keeping the bytes
                            // already written.
                            if ((string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0) && (size == 0))
                            {
                                break;
                            }
                            if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) != 0)
                            {
                                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                                {
                                    // The ERR payload is parsed as ASCII decimal. If it is not a
                                    // number, the exception becomes -1 through the catch.
                                    nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                                }
                                else
                                {
                                    nRet = -38;
                                }
                                break;
                            }
                            received += dataLen;
                            baseStream.Write(dat, 0, dataLen);
                            // Reaching or passing size ends the loop without a final ACK.
                            if (received >= size)
                            {
                                bDone = true;
                                break;
                            }
                            commClass.CmdACK(netStream);
                        }
                    }
                    else if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0)
                    {
                        bDone = true;
                    }
                    else if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                    {
                        nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                    }
                    else
                    {
                        nRet = -38;
                    }
                }
                else if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                {
                    // An ERR as the first non-ACK reply returns the controller's number and leaves
                    // the file empty.
                    nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                }
                else
                {
                    // Any other first non-ACK tag gives -38.
                    nRet = -38;
                }
            }
            catch
            {
                // Exceptions from file access, timed-out reads or number parsing all become -1.
                nRet = -1;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
                this.CMDSemaphore.Release();
            }
            // This is the method's single exit, so the lock has already been released by the
            // finally block when nRet is returned.
            return nRet;
        }

        /// <summary>
        /// Sends strFileName to the controller under the UL_CNCPARAM tag. It announces the file
        /// length and ParamType, waits for an ACK, then sends the file in chunks of up to 3000
        /// bytes, each chunk but the last answered by the controller.
        /// </summary>
        private int UL_PARAM(string strFileName, ushort ParamType, bool bForceImport)
        {
            int nRet = 0;
            bool bDone = false;
            System.IO.FileStream stream = null;
            // 0xbb8 is 3000 bytes per chunk, smaller than the 4000-byte packet buffer the chunks
            // are framed into.
            int bufferSizei = 0xbb8;
            if ((this.LocalIP == null) || (this.RemoteIP == null))
            {
                return -1;
            }
            // A refusal from CheckPermOnWorking, such as -10, is returned before the lock is taken
            // or the file is opened.
            nRet = this.CheckPermOnWorking();
            if (nRet != 0)
            {
                return nRet;
            }
            CommonClass commClass = new CommonClass();
            try
            {
                this.CMDSemaphore.WaitOne();
                // FileMode.Open requires the file to exist. A missing file throws inside the try
                // and returns -1, and unlike the downloads nothing is deleted.
                stream = new System.IO.FileStream(strFileName, System.IO.FileMode.Open);
                if ((this.m_TcpClient == null) || !this.m_TcpClient.Connected)
                {
                    return -1;
                }
                string cmdTag = "UL_CNCPARAM";
                byte[] packet = new byte[0xfa0];
                byte[] tag = new byte[0x200];
                byte[] reqData = new byte[0x800];
                byte[] rxBuf = new byte[0x200];
                byte[] dat = new byte[0x800];
                byte[] chunk = new byte[bufferSizei];
                ushort taglen = 0;
                ushort dataLen = 0;
                int length = 0;
                // size is announced in the request but then overwritten by each ParsePacket call,
                // so fileLen keeps the true length for the chunk loop. Both are cast from the long
                // stream length to uint.
                uint size = (uint) stream.Length;
                uint fileLen = (uint) stream.Length;
                uint sent = 0;
                uint replyId = 0;
                int bodyLen = 0;
                ushort reserved = 0;
                System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
                System.IO.Stream baseStream = writer.BaseStream;
                NetworkStream netStream = this.m_TcpClient.GetStream();
                netStream.ReadTimeout = this.mTimeout;
                Array.Clear(tag, 0, tag.Length);
                tag = Encoding.ASCII.GetBytes(cmdTag);
                Array.Clear(reqData, 0, reqData.Length);
                // The body is ParamType (2 bytes), a zero reserved field (2 bytes) and a force
                // flag byte, 5 bytes in all. For example, ParamType 3 with force gives 03 00 00 00
                // 01 on a little-endian host.
                Array.Copy(BitConverter.GetBytes(ParamType), 0, reqData, bodyLen, 2);
                bodyLen += 2;
                Array.Copy(BitConverter.GetBytes(reserved), 0, reqData, bodyLen, 2);
                bodyLen += 2;
                reqData[bodyLen] = bForceImport ? ((byte) 1) : ((byte) 0);
                bodyLen++;
                // The request carries the file length in the size argument, with id 0 and the
                // 5-byte body.
                length = commClass.MakePacket(packet, tag, (ushort) tag.Length, reqData, size, 0, (ushort) bodyLen);
                netStream.Write(packet, 0, length);
                if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                {
                    return -9;
                }
                commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref replyId, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                // Chunks are sent only after the controller answers the request with ACK.
                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0)
                {
                    // chunkIndex numbers the chunks from 0 and is sent as each packet's id.
                    int chunkIndex = 0;
                    if (fileLen == 0)
                    {
                        length = commClass.MakePacket(packet, tag, (ushort) tag.Length, chunk, 0, (uint) chunkIndex, 0);
                    }
                    while (!bDone)
                    {
                        // count is the smaller of the remaining bytes and 3000. For example, a
                        // 7000-byte file is sent as 3000, 3000 and 1000 bytes with ids 0, 1 and 2.
                        // A 0-byte file sends a single empty chunk and finishes at once.
                        int count = ((fileLen - sent) < bufferSizei) ? ((int) (fileLen - sent)) : bufferSizei;
                        baseStream.Read(chunk, 0, count);
                        length = commClass.MakePacket(packet, tag, (ushort) tag.Length, chunk, fileLen, (uint) chunkIndex++, (ushort) count);
                        netStream.Write(packet, 0, length);
                        sent += (uint) count;
                        // After the last chunk, no reply is read inside this loop. The wait for
                        // the final answer happens below.
                        if (sent == fileLen)
                        {
                            bDone = true;
                            break;
                        }
                        // A short reply to a nonfinal chunk gives -9 and skips the final wait,
                        // because bDone stays false.
                        if (netStream.Read(packet, 0, 0xfa0) <= MinPacketSize)
                        {
                            nRet = -9;
                            break;
                        }
                        commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref replyId, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                        // An ACK asks for the next chunk.
                        if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") == 0)
                        {
                            continue;
                        }
                        // A UL_CNCPARAM reply before the file is fully sent ends the upload, with
                        // its ASCII payload as the result.
                        if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) == 0)
                        {
                            nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                            break;
                        }
                        if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                        {
                            nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                        }
                        else
                        {
                            // Any other tag mid-upload gives -38.
                            nRet = -38;
                        }
                        break;
                    }
                    // bDone is false only when the chunk loop broke on an error. In that case the
                    // code set in the loop is returned without waiting further.
                    if (bDone)
                    {
                        // After the last chunk, ACK frames are skipped until a UL_CNCPARAM reply
                        // arrives and its ASCII payload becomes the result, as an ERR reply's does.
                        // Any other tag ends the wait and keeps the current code. Nonempty reads
                        // of 18 bytes or fewer are ignored, a closed connection ends the wait with
                        // -9, and a read timeout is turned into -1 by the catch.
                        while (true)
                        {
                            int nRead = netStream.Read(packet, 0, 0xfa0);
                            if (nRead == 0)
                            {
                                nRet = -9;
                                break;
                            }
                            if (nRead > MinPacketSize)
                            {
                                commClass.ParsePacket(packet, rxBuf, ref taglen, dat, ref size, ref replyId, ref dataLen, out this.mAlarm, out this.mResetAct, out this.m_bRunning);
                                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), cmdTag) == 0 || string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                                {
                                    nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                                    break;
                                }
                                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ACK") != 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    return nRet;
                }
                // An ERR reply to the request returns the controller's number, and no chunk is
                // sent.
                if (string.Compare(Encoding.ASCII.GetString(rxBuf, 0, taglen), "ERR") == 0)
                {
                    nRet = Convert.ToInt32(Encoding.ASCII.GetString(dat, 0, dataLen));
                    return nRet;
                }
                // Any other first reply, including a UL_CNCPARAM echo, gives -38.
                return -38;
            }
            catch
            {
                // Exceptions such as a missing file, a read timeout or a non-numeric reply payload
                // become -1.
                nRet = -1;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
                this.CMDSemaphore.Release();
            }
            return nRet;
        }

        /// <summary>
        /// Gates the transfers other than DL_PARAM. It returns -10 only when both permission checks
        /// are nonzero and m_bRunning is set, and 0 otherwise. m_bRunning is whatever the most
        /// recent ParsePacket call stored.
        /// </summary>
        private int CheckPermOnWorking()
        {
            int nRet = 0;
            // Both checks must be nonzero. If either returns 0, the running state is not consulted
            // and the result is 0.
            if ((this.Check_current_permission(0x10) != 0) && (this.Check_current_permission(0x4000) != 0))
            {
                if (this.m_bRunning)
                {
                    return -10;
                }
            }
            return nRet;
        }
    }
}
