/*
 * Sends graph-path, path-preview and G-code buffer commands to a remote controller over the
 * class's shared TcpClient, and turns each reply into an int result code. Every exchange has the
 * same shape. It returns early if either IP is unset, then takes CMDSemaphore so only one
 * request/reply pair uses the stream at a time. It builds a packet with CommonClass.MakePacket,
 * writes it, reads one reply of up to 4000 bytes and splits it with ParsePacket, which also
 * refreshes mAlarm, mResetAct and m_bRunning. READ_GraphPath_Coord receives a compressed payload
 * in ACK-paced pieces, joins them with CopyReceivedData, then decompresses and decodes it. The two
 * G-code uploaders check the text, pack it into 260-byte records, compress it and send it in
 * pieces of up to 3000 bytes.
 */
using System;
using System.Net.Sockets;

namespace CNCNetLib {
	public partial class CNCInfoClass : IDisposable, ICNCInfo {
		/// <summary>
		/// Sends W_GRAPH_START with an empty payload and waits for one reply. A reply echoing the
		/// command yields the int found in the raw reply right after the header and the echoed
		/// name. The echo is taken to be as long as the sent name. An echo with DataSize 0 returns
		/// API_RET_UNKNOWN_ERR. An ERR reply carries its code as ASCII decimal text, and any other
		/// name gives API_RET_RETURN_CMD_ERR.
		/// </summary>
		public int WRITE_GraphPath_Start()
		{
			int executeResult = 0;

			if (LocalIP == null || RemoteIP == null) {
				return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}

			CommonClass Data = new CommonClass();

			try {
				// The semaphore is taken before the connected test, so the test and the whole
				// write/read pair run while no other command holds the stream. finally releases it
				// on every path out of the try, including the early DataSize return further down.
				CMDSemaphore.WaitOne();

				if (m_TcpClient != null && m_TcpClient.Connected) {
					string mCMD = "W_GRAPH_START";
					byte[] pSendPacket = new byte[4 * 1024];
					byte[] CMDNameBuffer = new byte[512];
					byte[] CMDDataBuffer = new byte[2048];
					byte[] RevCMDNameBuffer = new byte[512];
					byte[] RevCMDDataBuffer = new byte[2048];
					byte[] pRecvPacket = new byte[4 * 1024];

					ushort NameSize = 0;
					ushort DataSize = 0;
					uint CompressSize = 0;
					uint RawSize = 0;
					int PacketLen = 0;

					NetworkStream nwStream = m_TcpClient.GetStream();
					// mTimeout bounds how long Read waits. When it expires, Read throws
					// IOException, and the catch reports that as API_RET_NETWORK_CONNECT_ERR.
					nwStream.ReadTimeout = mTimeout;

					Array.Clear(CMDNameBuffer, 0, CMDNameBuffer.Length);

					// GetBytes returns a new array sized to the text, so the cleared 512-byte
					// buffer is replaced. The name length passed to MakePacket is then the exact
					// text length, 13 for W_GRAPH_START.
					CMDNameBuffer = System.Text.Encoding.ASCII.GetBytes(mCMD);

					Array.Clear(CMDDataBuffer, 0, CMDDataBuffer.Length);

					// DataSize is still 0 here, so together with the two zero arguments the packet
					// carries the bare command name and no payload.
					PacketLen = Data.MakePacket(pSendPacket, CMDNameBuffer, (ushort)CMDNameBuffer.Length, CMDDataBuffer, 0, 0, DataSize);
					nwStream.Write(pSendPacket, 0, PacketLen);

					// The reply is read into the send buffer, overwriting the request, and one
					// Read is treated as the whole reply. The 4000-byte limit fits inside the
					// 4096-byte buffer, and MinPacketSize bytes or fewer count as a transfer
					// error.
					if (nwStream.Read(pSendPacket, 0, 4000) > MinPacketSize) {
						Data.ParsePacket(pSendPacket, RevCMDNameBuffer, ref NameSize, RevCMDDataBuffer, ref CompressSize, ref RawSize, ref DataSize, out mAlarm, out mResetAct, out m_bRunning);

						if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), mCMD) == 0) {
							int nIndex = CommonClass.HEADER_SIZE + CMDNameBuffer.Length;
							if (DataSize == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;
							// Reads from pSendPacket, which now holds the raw reply, rather than
							// from RevCMDDataBuffer. With the 13-byte name, the four bytes start
							// at HEADER_SIZE + 13.
							executeResult = BitConverter.ToInt32(pSendPacket, nIndex);
							nIndex += sizeof(int);
						} else if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ERR") == 0) {
							// Convert.ToInt32 throws FormatException on text that is not a decimal
							// integer, and the catch turns that into API_RET_NETWORK_CONNECT_ERR.
							executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RevCMDDataBuffer, 0, DataSize));
						} else {
							executeResult = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					} else {
						executeResult = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}
				} else {
					executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
				}
			} catch {
				executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			} finally {
				CMDSemaphore.Release();
			}

			return executeResult;
		}

		/// <summary>
		/// Same single exchange as WRITE_GraphPath_Start, with W_GRAPH_STOP. The result int is read
		/// after the header and the 12-byte echoed name.
		/// </summary>
		public int WRITE_GraphPath_Stop()
		{
			int executeResult = 0;

			if (LocalIP == null || RemoteIP == null) {
				return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}

			CommonClass Data = new CommonClass();

			try {
				CMDSemaphore.WaitOne();

				if (m_TcpClient != null && m_TcpClient.Connected) {
					string mCMD = "W_GRAPH_STOP";
					byte[] pSendPacket = new byte[4 * 1024];
					byte[] CMDNameBuffer = new byte[512];
					byte[] CMDDataBuffer = new byte[2048];
					byte[] RevCMDNameBuffer = new byte[512];
					byte[] RevCMDDataBuffer = new byte[2048];
					byte[] pRecvPacket = new byte[4 * 1024];

					ushort NameSize = 0;
					ushort DataSize = 0;
					uint CompressSize = 0;
					uint RawSize = 0;
					int PacketLen = 0;

					NetworkStream nwStream = m_TcpClient.GetStream();
					nwStream.ReadTimeout = mTimeout;

					Array.Clear(CMDNameBuffer, 0, CMDNameBuffer.Length);

					CMDNameBuffer = System.Text.Encoding.ASCII.GetBytes(mCMD);

					Array.Clear(CMDDataBuffer, 0, CMDDataBuffer.Length);

					PacketLen = Data.MakePacket(pSendPacket, CMDNameBuffer, (ushort)CMDNameBuffer.Length, CMDDataBuffer, 0, 0, DataSize);
					nwStream.Write(pSendPacket, 0, PacketLen);

					if (nwStream.Read(pSendPacket, 0, 4000) > MinPacketSize) {
						Data.ParsePacket(pSendPacket, RevCMDNameBuffer, ref NameSize, RevCMDDataBuffer, ref CompressSize, ref RawSize, ref DataSize, out mAlarm, out mResetAct, out m_bRunning);

						if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), mCMD) == 0) {
							int nIndex = CommonClass.HEADER_SIZE + CMDNameBuffer.Length;
							if (DataSize == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;
							executeResult = BitConverter.ToInt32(pSendPacket, nIndex);
							nIndex += sizeof(int);
						} else if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ERR") == 0) {
							executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RevCMDDataBuffer, 0, DataSize));
						} else {
							executeResult = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					} else {
						executeResult = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}
				} else {
					executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
				}
			} catch {
				executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			} finally {
				CMDSemaphore.Release();
			}

			return executeResult;
		}

		/// <summary>
		/// Same single exchange as WRITE_GraphPath_Start, with W_GRAPHPV_START. The result int is
		/// read after the header and the 15-byte echoed name.
		/// </summary>
		public int WRITE_PreviewGraphPath_Start()
		{
			int executeResult = 0;

			if (LocalIP == null || RemoteIP == null) {
				return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}

			CommonClass Data = new CommonClass();

			try {
				CMDSemaphore.WaitOne();

				if (m_TcpClient != null && m_TcpClient.Connected) {
					string mCMD = "W_GRAPHPV_START";
					byte[] pSendPacket = new byte[4 * 1024];
					byte[] CMDNameBuffer = new byte[512];
					byte[] CMDDataBuffer = new byte[2048];
					byte[] RevCMDNameBuffer = new byte[512];
					byte[] RevCMDDataBuffer = new byte[2048];
					byte[] pRecvPacket = new byte[4 * 1024];

					ushort NameSize = 0;
					ushort DataSize = 0;
					uint CompressSize = 0;
					uint RawSize = 0;
					int PacketLen = 0;

					NetworkStream nwStream = m_TcpClient.GetStream();
					nwStream.ReadTimeout = mTimeout;

					Array.Clear(CMDNameBuffer, 0, CMDNameBuffer.Length);

					CMDNameBuffer = System.Text.Encoding.ASCII.GetBytes(mCMD);

					Array.Clear(CMDDataBuffer, 0, CMDDataBuffer.Length);

					PacketLen = Data.MakePacket(pSendPacket, CMDNameBuffer, (ushort)CMDNameBuffer.Length, CMDDataBuffer, 0, 0, DataSize);
					nwStream.Write(pSendPacket, 0, PacketLen);

					if (nwStream.Read(pSendPacket, 0, 4000) > MinPacketSize)
					{
						Data.ParsePacket(pSendPacket, RevCMDNameBuffer, ref NameSize, RevCMDDataBuffer, ref CompressSize, ref RawSize, ref DataSize, out mAlarm, out mResetAct, out m_bRunning);

						if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), mCMD) == 0) {
							int nIndex = CommonClass.HEADER_SIZE + CMDNameBuffer.Length;
							if (DataSize == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;
							executeResult = BitConverter.ToInt32(pSendPacket, nIndex);
							nIndex += sizeof(int);
						} else if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ERR") == 0) {
							executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RevCMDDataBuffer, 0, DataSize));
						} else {
							executeResult = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					} else {
						executeResult = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}
				} else {
					executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
				}
			} catch {
				executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			} finally {
				CMDSemaphore.Release();
			}

			return executeResult;
		}
		/// <summary>
		/// Same single exchange as WRITE_GraphPath_Start, with W_GRAPHPV_STOP. The result int is
		/// read after the header and the 14-byte echoed name.
		/// </summary>
		public int WRITE_PreviewGraphPath_Stop()
		{
			int executeResult = 0;

			if (LocalIP == null || RemoteIP == null) {
				return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}

			CommonClass Data = new CommonClass();

			try {
				CMDSemaphore.WaitOne();

				if (m_TcpClient != null && m_TcpClient.Connected) {
					// Spelled like the sibling tags (W_GRAPH_STOP, W_GRAPHPV_START), with no trailing colon.
					string mCMD = "W_GRAPHPV_STOP";
					byte[] pSendPacket = new byte[4 * 1024];
					byte[] CMDNameBuffer = new byte[512];
					byte[] CMDDataBuffer = new byte[2048];
					byte[] RevCMDNameBuffer = new byte[512];
					byte[] RevCMDDataBuffer = new byte[2048];
					byte[] pRecvPacket = new byte[4 * 1024];

					ushort NameSize = 0;
					ushort DataSize = 0;
					uint CompressSize = 0;
					uint RawSize = 0;
					int PacketLen = 0;

					NetworkStream nwStream = m_TcpClient.GetStream();
					nwStream.ReadTimeout = mTimeout;

					Array.Clear(CMDNameBuffer, 0, CMDNameBuffer.Length);

					CMDNameBuffer = System.Text.Encoding.ASCII.GetBytes(mCMD);

					Array.Clear(CMDDataBuffer, 0, CMDDataBuffer.Length);

					PacketLen = Data.MakePacket(pSendPacket, CMDNameBuffer, (ushort)CMDNameBuffer.Length, CMDDataBuffer, 0, 0, DataSize);
					nwStream.Write(pSendPacket, 0, PacketLen);

					if (nwStream.Read(pSendPacket, 0, 4000) > MinPacketSize) {
						Data.ParsePacket(pSendPacket, RevCMDNameBuffer, ref NameSize, RevCMDDataBuffer, ref CompressSize, ref RawSize, ref DataSize, out mAlarm, out mResetAct, out m_bRunning);

						if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), mCMD) == 0) {
							int nIndex = CommonClass.HEADER_SIZE + CMDNameBuffer.Length;
							if (DataSize == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;
							executeResult = BitConverter.ToInt32(pSendPacket, nIndex);
							nIndex += sizeof(int);
						} else if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ERR") == 0) {
							executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RevCMDDataBuffer, 0, DataSize));
						} else {
							executeResult = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					} else {
						executeResult = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}
				} else {
					executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
				}
			} catch {
				executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			} finally {
				CMDSemaphore.Release();
			}

			return executeResult;
		}
		//현재 툴 포인트의 좌표를 요청한다
		public int READ_GraphPath_Coord(out ushort Count, out ushort LostCount, out float[,] Coord, out ushort[] GType, out ushort[] CutterNo, out float[] CenterCoord)
		{
			// Sends R_GRAPH_COORD and receives a compressed payload that may span several replies.
			// Each data reply carries the total compressed size in CompressSize and one piece of
			// DataSize bytes, and CmdACK is sent after each piece that does not complete the
			// total. The out arrays stay null, and Count and LostCount stay 0, unless the decode
			// step below is reached.
			int executeResult = 0;
			byte[] pDataBuffer = null;
			byte[] pDataBuffer2 = null;
			bool nAckFlag = false;
			// Caps the first allocation of the receive buffer at 50 KB. CopyReceivedData grows the
			// buffer beyond this when the announced total is larger.
			uint WaitSize = 50 * 1024;

			Count = 0;
			LostCount = 0;
			Coord = null;
			CenterCoord = null;
			GType = null;
			CutterNo = null;

			if (LocalIP == null || RemoteIP == null) {
				return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}

			pDataBuffer = new byte[WaitSize];
			pDataBuffer2 = new byte[WaitSize];

			CommonClass Data = new CommonClass();

			try {
				CMDSemaphore.WaitOne();

				if (m_TcpClient != null && m_TcpClient.Connected) {
					string desiredCMD = "R_GRAPH_COORD";
					byte[] pSendPacket = new byte[4000];
					byte[] CMDNameBuffer = new byte[512];
					byte[] CMDDataBuffer = new byte[2048];
					byte[] RecvCMDNameBuffer = new byte[512];
					byte[] RecvCMDDataBuffer = new byte[2048];

					ushort NameSize = 0;
					ushort DataSize = 0;
					uint CompressSize = 0;
					uint RawSize = 0;
					int PacketLen = 0;
					uint WaitIndex = 0;
					int nIndex = 0;
					uint nDataTotal = 0;

					NetworkStream nwStream = m_TcpClient.GetStream();
					nwStream.ReadTimeout = mTimeout;

					Array.Clear(CMDNameBuffer, 0, CMDNameBuffer.Length);

					CMDNameBuffer = System.Text.Encoding.ASCII.GetBytes(desiredCMD);

					Array.Clear(CMDDataBuffer, 0, CMDDataBuffer.Length);

					PacketLen = Data.MakePacket(pSendPacket, CMDNameBuffer, (ushort)CMDNameBuffer.Length, CMDDataBuffer, 0, 0, DataSize);

					nwStream.Write(pSendPacket, 0, PacketLen);

					if (nwStream.Read(pSendPacket, 0, 4000) > MinPacketSize) {
						Data.ParsePacket(pSendPacket, RecvCMDNameBuffer, ref NameSize, RecvCMDDataBuffer, ref CompressSize, ref RawSize, ref DataSize, out mAlarm, out mResetAct, out m_bRunning);

						// nBufferSize keeps the total from the first reply, because each later
						// ParsePacket call overwrites CompressSize, down to 0 on a closing ACK.
						uint nBufferSize = CompressSize;
						// Sized to the announced total but no larger than WaitSize. For example, a
						// 120000-byte total starts with a 51200-byte buffer.
						pDataBuffer = new byte[Math.Min(CompressSize, WaitSize)];

						if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvCMDNameBuffer, 0, NameSize), desiredCMD) == 0 && CompressSize != 0) {
							CopyReceivedData(ref pDataBuffer, nBufferSize, nDataTotal, RecvCMDDataBuffer, DataSize);
							nDataTotal += DataSize;

							// A payload that fits in one reply finishes here without an ACK.
							// Otherwise the ACK asks the controller for the next piece.
							if (nDataTotal == CompressSize) {
								nAckFlag = true;
							}
							else Data.CmdACK(nwStream);

							// Each pass reads one reply. A data reply appends its piece at
							// nDataTotal, an ACK with a zero total ends the transfer, and ERR or
							// an unknown name sets the result and stops. Example: a 5000-byte
							// total in pieces of 2000, 2000 and 1000 sends two ACKs and ends when
							// nDataTotal reaches 5000.
							while (!nAckFlag && nDataTotal < CompressSize) {
								if (nwStream.Read(pSendPacket, 0, 4000) > MinPacketSize) {
									Data.ParsePacket(pSendPacket, RecvCMDNameBuffer, ref NameSize, RecvCMDDataBuffer, ref CompressSize, ref RawSize, ref DataSize, out mAlarm, out mResetAct, out m_bRunning);

									if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvCMDNameBuffer, 0, NameSize), "ACK") == 0 && CompressSize == 0) {
										break;
									}
									else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvCMDNameBuffer, 0, NameSize), desiredCMD) == 0) {
										CopyReceivedData(ref pDataBuffer, nBufferSize, nDataTotal, RecvCMDDataBuffer, DataSize);
										nDataTotal += DataSize;
										// Using >= ends the loop even when the last piece takes
										// nDataTotal past the announced total.
										if (nDataTotal >= CompressSize) {
											nAckFlag = true;
											break;
										}
										else Data.CmdACK(nwStream);
									}
									else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvCMDNameBuffer, 0, NameSize), "ERR") == 0) {
										executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvCMDDataBuffer, 0, DataSize));
										break;
									}
									else {
										executeResult = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
										break;
									}
								} else {
									// A short read inside the loop reports a connect error, while
									// a short first read reports API_RET_NETWORK_TRANSFER.
									executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
									break;
								}
							}
						}
						else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvCMDNameBuffer, 0, NameSize), "ACK") == 0) {
							nAckFlag = true;
						}
						else if (String.Compare(System.Text.Encoding.ASCII.GetString(RecvCMDNameBuffer, 0, NameSize), "ERR") == 0) {
							executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RecvCMDDataBuffer, 0, DataSize));
						}
						else {
							executeResult = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					} else {
						executeResult = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}

					// Decoding runs only while no error code is set. The early return passes
					// through finally, so the semaphore is still released.
					if (executeResult == 0) {
						if (nDataTotal == 0) {
							return (int)APIReturnCode.API_RET_RETURN_NULL;
						}
						Data.DecompressData(pDataBuffer, out pDataBuffer2);

						// The decompressed layout is read in order from offset 0 in the byte order
						// BitConverter uses. It holds an int result, ushort Count, ushort
						// LostCount, three CenterCoord floats, Count GType ushorts, Count CutterNo
						// ushorts, then Count x 3 Coord floats. For Count 2 that is
						// 4+2+2+12+4+4+24 = 52 bytes, and the leading int becomes the return
						// value.
						executeResult = BitConverter.ToInt32(pDataBuffer2, nIndex);
						nIndex += sizeof(int);

						Count = BitConverter.ToUInt16(pDataBuffer2, nIndex);
						nIndex += sizeof(ushort);

						LostCount = BitConverter.ToUInt16(pDataBuffer2, nIndex);
						nIndex += sizeof(ushort);

						// The arrays are created even when Count is 0, so a reply with no points
						// gives empty arrays and a zeroed CenterCoord rather than nulls.
						CenterCoord = new float[3];
						Coord = new float[Count, 3];
						GType = new ushort[Count];
						CutterNo = new ushort[Count];

						if (Count > 0)
						{
							for (int i = 0; i < 3; i++) {
								CenterCoord[i] = BitConverter.ToSingle(pDataBuffer2, nIndex);
								nIndex += sizeof(float);
							}

							System.Buffer.BlockCopy(pDataBuffer2, nIndex, GType, 0, sizeof(ushort) * Count);
							nIndex += sizeof(ushort) * Count;

							System.Buffer.BlockCopy(pDataBuffer2, nIndex, CutterNo, 0, sizeof(ushort) * Count);
							nIndex += sizeof(ushort) * Count;

							// BlockCopy fills the two-dimensional array in row-major order, so
							// each run of three floats lands in Coord[i, 0..2] for point i.
							System.Buffer.BlockCopy(pDataBuffer2, nIndex, Coord, 0, sizeof(float) * 3 * Count);
							nIndex += sizeof(float) * 3 * Count;
						}
					}
				}
				else {
					executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
				}
			}
			catch {
				executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}
			finally {
				CMDSemaphore.Release();
			}

			return executeResult;
		}

		/// <summary>
		/// Copies count bytes from the start of source into buffer at offset, first growing the
		/// buffer if the piece would run past its end. The sum is done in ulong so offset + count
		/// cannot wrap. Growth doubles the length, capped at totalSize, but never goes below the
		/// need. Example: buffer 51200, total 120000, offset 50000, count 3000 needs 53000, so
		/// Array.Resize makes the buffer 102400 and keeps its contents.
		/// </summary>
		private static void CopyReceivedData(ref byte[] buffer, uint totalSize, uint offset, byte[] source, ushort count)
		{
			ulong needed = (ulong)offset + count;
			if (needed > (ulong)buffer.Length && needed <= totalSize) {
				ulong newSize = Math.Max(needed, Math.Min((ulong)buffer.Length * 2, (ulong)totalSize));
				Array.Resize(ref buffer, (int)newSize);
			}
			// When the need exceeds totalSize the buffer is not grown. Array.Copy then throws if
			// the piece does not fit, and the caller's catch reports a connect error.
			Array.Copy(source, 0, buffer, offset, count);
		}

		/// <summary>
		/// Checks and packs a G-code text buffer, then uploads it with S_GBUFF_START. The buffer
		/// must be 1 to 20480 bytes and split into at most 50 lines. Each non-empty line becomes a
		/// 260-byte record: a 4-byte zero-based source line number, then the text in a zeroed
		/// 256-byte slot. Any rejected line fails the whole call with a GCODEBUFFER code before the
		/// connection is used.
		/// </summary>
		public int WRITE_GCode_Buffer_Start(byte[] GCode_Buffer)
		{
			int executeResult = 0;

			if (LocalIP == null || RemoteIP == null) {
				return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}

			string[] arrStrGcode;
			int nIndex = 0;
			int nLine = 0;
			byte[] TBuffer;
			int nTStart = 0;
			int nMaxLine = 50;
			int nMaxSize = 20 * 1024;
			bool nAckFlag = false;
			int nBlock = 3000;

			try {
				// These checks run before the semaphore is taken, so a return from this try never
				// touches the stream.
				if (GCode_Buffer == null || GCode_Buffer.Length == 0 || GCode_Buffer.Length > nMaxSize) {
					return (int)APIReturnCode.API_RET_GCODEBUFFER_SIZE_ERR;
				}

				uint nGCodeLine = 0;

				string strGcode = System.Text.Encoding.ASCII.GetString(GCode_Buffer, 0, GCode_Buffer.Length);

				// Trailing NULs are trimmed, tabs become spaces, and lines split at \r\n, \n\r or
				// a lone \r. Example: "G00 X0\r\n(setup)\r\nG01 X5\r\n" gives four pieces, the
				// last one empty. So nLine is 4 and counts toward the 50-line limit, though the
				// empty piece makes no record.
				arrStrGcode = strGcode.TrimEnd('\0').Replace("\r\n", "\0").Replace("\n\r", "\0").Replace("\r", "\0").Replace("\t", " ").Split('\0');
				nLine = arrStrGcode.Length;
				if (nLine > nMaxLine) {
					return (int)APIReturnCode.API_RET_GCODEBUFFER_LINE_ERR;
				}
				// Allows 260 bytes per line, 4 for the line number plus 256 for the text, enough
				// for every line to make a record. The example above gets 1040 bytes.
				TBuffer = new byte[nLine * 260];
				Array.Clear(TBuffer, 0, TBuffer.Length);

				foreach (string tmp in arrStrGcode) {
					// Only leading whitespace is removed, so trailing spaces stay in the record
					// text.
					string gcode = tmp.TrimStart();
					if (gcode != "") {
						// Tokens come from splitting on single spaces and are compared exactly and
						// case-sensitively. The check runs before comments are cut off, so "G01 (
						// M98 )" is rejected while "m98" or "G01(M98)" passes.
						foreach (string str in gcode.Split(' ')) {
							if (string.Compare(str, "M98") == 0 || string.Compare(str, "M99") == 0)
								return (int)APIReturnCode.API_RET_GCODEBUFFER_CODE_ERR_1;
							else if (string.Compare(str, "WHILE") == 0)
								return (int)APIReturnCode.API_RET_GCODEBUFFER_CODE_ERR_2;
							else if (string.Compare(str, "GOTO") == 0)
								return (int)APIReturnCode.API_RET_GCODEBUFFER_CODE_ERR_3;
						}

						// A first token of N plus an integer, such as "N10 G01", rejects the
						// buffer. A bare "N" leaves empty text that does not parse, so it passes.
						if (gcode.IndexOf('N') == 0) {
							string nLineNum = gcode.Split(' ')[0].Substring(1);
							int n;
							if (int.TryParse(nLineNum, out n)) {
								return (int)APIReturnCode.API_RET_GCODEBUFFER_CODE_ERR_4;
							}
						}

						if (gcode.IndexOf('(') >= 0) {
							gcode = gcode.Substring(0, gcode.IndexOf('('));
							if (gcode == "") {
								nGCodeLine++;
								continue;
							}
						}

						// Writes the source line number as a 4-byte uint at nTStart, then the text
						// at nTStart + 4. nTStart then moves 256 more bytes, so it ends at 260
						// times the record count, 520 for the example.
						Array.Copy(BitConverter.GetBytes(nGCodeLine), 0, TBuffer, nTStart, sizeof(int));
						nTStart += sizeof(int);
						// nMaxSize is reused here as the copy length; the 20 KB size check that
						// needed it has already run.
						nMaxSize = gcode.Length >= 255 ? 255 : gcode.Length;
						// Copies up to the 255-character cap, so a longer line neither spills into the next record nor loses its zero end.
						Array.Copy(System.Text.Encoding.ASCII.GetBytes(gcode), 0, TBuffer, nTStart, nMaxSize);
						nTStart += 256;
						nIndex++;
					}
					// Counts every split piece, blank ones included, so record line numbers are
					// positions in the split text, not record indexes.
					nGCodeLine++;
				}
			}
			catch {
				// Any exception while checking or packing returns API_RET_GCODEBUFFER_WRITE_ERR,
				// and nothing is sent.
				return (int)APIReturnCode.API_RET_GCODEBUFFER_WRITE_ERR;
			}

			CommonClass Data = new CommonClass();

			try {
				CMDSemaphore.WaitOne();

				if (m_TcpClient != null && m_TcpClient.Connected) {
					string mCMD = "S_GBUFF_START";
					byte[] pSendPacket = new byte[4000];
					byte[] CMDNameBuffer = new byte[512];
					byte[] CMDDataBuffer = new byte[2048];
					byte[] RevCMDNameBuffer = new byte[512];
					byte[] RevCMDDataBuffer = new byte[2048];
					byte[] TempBuf = new byte[nBlock];
					ushort NameSize = 0;
					ushort DataSize = 0;
					int nTemp;
					uint CompressSize = 0;
					uint RawSize = 0;
					uint DataSendSize = 0;
					uint DataSentSize = 0;
					int PacketLen = 0;
					int nPacketIndex = 0;
					byte[] arCompressData;

					NetworkStream nwStream = m_TcpClient.GetStream();
					nwStream.ReadTimeout = mTimeout;

					// The whole TBuffer is compressed, including zeroed slots left by lines that
					// made no record. The compressed length is announced as RawSize in the first
					// packet and is also the amount later sent in pieces.
					Data.CompressData(TBuffer, out arCompressData);
					int nArIndex = arCompressData.Length;
					RawSize = (uint)nArIndex;
					DataSendSize = (uint)nArIndex;

					Array.Clear(CMDNameBuffer, 0, CMDNameBuffer.Length);

					CMDNameBuffer = System.Text.Encoding.ASCII.GetBytes(mCMD);

					Array.Clear(CMDDataBuffer, 0, CMDDataBuffer.Length);

					// The first packet's payload is three ints in 12 bytes: the split line count,
					// the record count and the packed byte length. For the example these are 4, 2
					// and 520.
					Array.Copy(BitConverter.GetBytes(nLine), 0, CMDDataBuffer, nPacketIndex, sizeof(int));
					nPacketIndex += sizeof(int);
					Array.Copy(BitConverter.GetBytes(nIndex), 0, CMDDataBuffer, nPacketIndex, sizeof(int));
					nPacketIndex += sizeof(int);
					Array.Copy(BitConverter.GetBytes(nTStart), 0, CMDDataBuffer, nPacketIndex, sizeof(int));
					nPacketIndex += sizeof(int);

					PacketLen = Data.MakePacket(pSendPacket, CMDNameBuffer, (ushort)CMDNameBuffer.Length, CMDDataBuffer, RawSize, 0, (ushort)nPacketIndex);
					nwStream.Write(pSendPacket, 0, PacketLen);

					if (nwStream.Read(pSendPacket, 0, 4000) > MinPacketSize) {
						Data.ParsePacket(pSendPacket, RevCMDNameBuffer, ref NameSize, RevCMDDataBuffer, ref RawSize, ref CompressSize, ref DataSize, out mAlarm, out mResetAct, out m_bRunning);

						// An ACK to the first packet starts the data phase. ERR or any other reply
						// ends the call without sending data.
						if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ACK") == 0) {
							uint dataIndex = 0;
							if (DataSendSize == 0) {
								PacketLen = Data.MakePacket(pSendPacket, CMDNameBuffer, (ushort)CMDNameBuffer.Length, TBuffer, 0, dataIndex, 0);
							}
							// Sends the compressed bytes in pieces of at most nBlock (3000) bytes,
							// each tagged with the total size and a piece index counting from 0.
							// For 7000 compressed bytes that is 3000, 3000 and 1000 with indexes
							// 0, 1 and 2. nAckFlag is set once the last piece is written, but the
							// reply to that piece is still read before the loop ends.
							while (!nAckFlag) {
								nTemp = (DataSendSize - DataSentSize) < nBlock ? (int)(DataSendSize - DataSentSize) : nBlock;
								Array.Copy(arCompressData, DataSentSize, TempBuf, 0, nTemp);
								PacketLen = Data.MakePacket(pSendPacket, CMDNameBuffer, (ushort)CMDNameBuffer.Length, TempBuf, DataSendSize, dataIndex++, (ushort)nTemp);
								nwStream.Write(pSendPacket, 0, PacketLen);
								DataSentSize += (uint)nTemp;
								if (DataSentSize == DataSendSize) {
									nAckFlag = true;
								}
								if (nwStream.Read(pSendPacket, 0, 4000) > MinPacketSize) {
									Data.ParsePacket(pSendPacket, RevCMDNameBuffer, ref NameSize, RevCMDDataBuffer, ref RawSize, ref CompressSize, ref DataSize, out mAlarm, out mResetAct, out m_bRunning);

									// An ACK means continue, and an ACK to the last piece leaves
									// the result at 0. A reply echoing the command, or ERR,
									// carries an ASCII decimal code and ends the upload. Any other
									// reply stops with API_RET_RETURN_CMD_ERR.
									if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ACK") == 0) {

									} else if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), mCMD) == 0) {
										executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RevCMDDataBuffer, 0, DataSize));
										break;
									} else if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ERR") == 0) {
										executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RevCMDDataBuffer, 0, DataSize));
										break;
									}
									else {
										executeResult = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
										break;
									}
								} else {
									executeResult = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
									break;
								}
							}
						} else if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ERR") == 0) {
							executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RevCMDDataBuffer, 0, DataSize));
						}
						else {
							executeResult = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					} else {
						executeResult = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}


				} else {
					executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
				}
			}
			catch {
				executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}
			finally {
				CMDSemaphore.Release();
			}

			return executeResult;
		}
		/// <summary>
		/// Same single exchange as WRITE_GraphPath_Start, with S_GBUFF_END. The result int is read
		/// after the header and the 11-byte echoed name.
		/// </summary>
		public int WRITE_GCode_Buffer_End()
		{
			int executeResult = 0;

			if (LocalIP == null || RemoteIP == null) {
				return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}

			CommonClass Data = new CommonClass();

			try {
				CMDSemaphore.WaitOne();

				if (m_TcpClient != null && m_TcpClient.Connected) {
					string mCMD = "S_GBUFF_END";
					byte[] pSendPacket = new byte[4 * 1024];
					byte[] CMDNameBuffer = new byte[512];
					byte[] CMDDataBuffer = new byte[2048];
					byte[] RevCMDNameBuffer = new byte[512];
					byte[] RevCMDDataBuffer = new byte[2048];
					byte[] pRecvPacket = new byte[4 * 1024];

					ushort NameSize = 0;
					ushort DataSize = 0;
					uint CompressSize = 0;
					uint RawSize = 0;
					int PacketLen = 0;

					NetworkStream nwStream = m_TcpClient.GetStream();
					nwStream.ReadTimeout = mTimeout;

					Array.Clear(CMDNameBuffer, 0, CMDNameBuffer.Length);

					CMDNameBuffer = System.Text.Encoding.ASCII.GetBytes(mCMD);

					Array.Clear(CMDDataBuffer, 0, CMDDataBuffer.Length);

					PacketLen = Data.MakePacket(pSendPacket, CMDNameBuffer, (ushort)CMDNameBuffer.Length, CMDDataBuffer, 0, 0, DataSize);
					nwStream.Write(pSendPacket, 0, PacketLen);

					if (nwStream.Read(pSendPacket, 0, 4000) > MinPacketSize) {
						Data.ParsePacket(pSendPacket, RevCMDNameBuffer, ref NameSize, RevCMDDataBuffer, ref CompressSize, ref RawSize, ref DataSize, out mAlarm, out mResetAct, out m_bRunning);

						if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), mCMD) == 0) {
							int nIndex = CommonClass.HEADER_SIZE + CMDNameBuffer.Length;
							if (DataSize == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;
							executeResult = BitConverter.ToInt32(pSendPacket, nIndex);
							nIndex += sizeof(int);
						} else if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ERR") == 0) {
							executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RevCMDDataBuffer, 0, DataSize));
						}
						else {
							executeResult = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					} else {
						executeResult = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}
				} else {
					executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
				}
			}
			catch {
				executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}
			finally {
				CMDSemaphore.Release();
			}

			return executeResult;
		}
		/// <summary>
		/// Same single exchange as WRITE_GraphPath_Start, with S_GBUFF_STATUS. The returned status
		/// is the int the reply holds after the header and the 14-byte echoed name.
		/// </summary>
		public int READ_GCode_Buffer_Status()
		{
			int executeResult = 0;

			if (LocalIP == null || RemoteIP == null) {
				return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}

			CommonClass Data = new CommonClass();

			try {
				CMDSemaphore.WaitOne();

				if (m_TcpClient != null && m_TcpClient.Connected) {
					string mCMD = "S_GBUFF_STATUS";
					byte[] pSendPacket = new byte[4 * 1024];
					byte[] CMDNameBuffer = new byte[512];
					byte[] CMDDataBuffer = new byte[2048];
					byte[] RevCMDNameBuffer = new byte[512];
					byte[] RevCMDDataBuffer = new byte[2048];
					byte[] pRecvPacket = new byte[4 * 1024];

					ushort NameSize = 0;
					ushort DataSize = 0;
					uint CompressSize = 0;
					uint RawSize = 0;
					int PacketLen = 0;

					NetworkStream nwStream = m_TcpClient.GetStream();
					nwStream.ReadTimeout = mTimeout;

					Array.Clear(CMDNameBuffer, 0, CMDNameBuffer.Length);

					CMDNameBuffer = System.Text.Encoding.ASCII.GetBytes(mCMD);

					Array.Clear(CMDDataBuffer, 0, CMDDataBuffer.Length);

					PacketLen = Data.MakePacket(pSendPacket, CMDNameBuffer, (ushort)CMDNameBuffer.Length, CMDDataBuffer, 0, 0, DataSize);
					nwStream.Write(pSendPacket, 0, PacketLen);

					if (nwStream.Read(pSendPacket, 0, 4000) > MinPacketSize) {
						Data.ParsePacket(pSendPacket, RevCMDNameBuffer, ref NameSize, RevCMDDataBuffer, ref CompressSize, ref RawSize, ref DataSize, out mAlarm, out mResetAct, out m_bRunning);

						if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), mCMD) == 0) {
							int nIndex = CommonClass.HEADER_SIZE + CMDNameBuffer.Length;
							if (DataSize == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;
							executeResult = BitConverter.ToInt32(pSendPacket, nIndex);
							nIndex += sizeof(int);
						} else if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ERR") == 0) {
							executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RevCMDDataBuffer, 0, DataSize));
						} else {
							executeResult = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					} else {
						executeResult = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}
				} else {
					executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
				}
			}
			catch {
				executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}
			finally {
				CMDSemaphore.Release();
			}

			return executeResult;
		}
		/// <summary>
		/// Runs the same checks, record packing and piece-by-piece upload as
		/// WRITE_GCode_Buffer_Start, under the command name S_GBUFF_SEND. That name is also the
		/// echo that delivers a result mid-upload. The packing rules and record layout are
		/// duplicated, so a change to one method has to be made in the other to keep them in step.
		/// </summary>
		public int WRITE_GCode_Buffer_Send(byte[] GCode_Buffer)
		{
			int executeResult = 0;

			if (LocalIP == null || RemoteIP == null) {
				return (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}

			string[] arrStrGcode;
			int nIndex = 0;
			int nLine = 0;
			byte[] TBuffer;
			int nTStart = 0;
			int nMaxLine = 50;
			int nMaxSize = 20 * 1024;
			bool nAckFlag = false;
			int nBlock = 3000;

			try {
				if (GCode_Buffer == null || GCode_Buffer.Length == 0 || GCode_Buffer.Length > nMaxSize) {
					return (int)APIReturnCode.API_RET_GCODEBUFFER_SIZE_ERR;
				}

				uint nGCodeLine = 0;

				string strGcode = System.Text.Encoding.ASCII.GetString(GCode_Buffer, 0, GCode_Buffer.Length);

				// Same line splitting as the uploader above, so a trailing line break again adds
				// an empty piece that counts toward the 50-line limit.
				arrStrGcode = strGcode.TrimEnd('\0').Replace("\r\n", "\0").Replace("\n\r", "\0").Replace("\r", "\0").Replace("\t", " ").Split('\0');
				nLine = arrStrGcode.Length;
				if (nLine > nMaxLine) {
					return (int)APIReturnCode.API_RET_GCODEBUFFER_LINE_ERR;
				}
				TBuffer = new byte[nLine * 260];
				Array.Clear(TBuffer, 0, TBuffer.Length);

				foreach (string tmp in arrStrGcode) {
					string gcode = tmp.TrimStart();
					if (gcode != "") {
						foreach (string str in gcode.Split(' ')) {
							if (string.Compare(str, "M98") == 0 || string.Compare(str, "M99") == 0)
								return (int)APIReturnCode.API_RET_GCODEBUFFER_CODE_ERR_1;
							else if (string.Compare(str, "WHILE") == 0)
								return (int)APIReturnCode.API_RET_GCODEBUFFER_CODE_ERR_2;
							else if (string.Compare(str, "GOTO") == 0)
								return (int)APIReturnCode.API_RET_GCODEBUFFER_CODE_ERR_3;
						}

						if (gcode.IndexOf('N') == 0) {
							string nLineNum = gcode.Split(' ')[0].Substring(1);
							int n;
							if (int.TryParse(nLineNum, out n)) {
								return (int)APIReturnCode.API_RET_GCODEBUFFER_CODE_ERR_4;
							}
						}

						if (gcode.IndexOf('(') >= 0) {
							gcode = gcode.Substring(0, gcode.IndexOf('('));
							if (gcode == "") {
								nGCodeLine++;
								continue;
							}
						}

						Array.Copy(BitConverter.GetBytes(nGCodeLine), 0, TBuffer, nTStart, sizeof(int));
						nTStart += sizeof(int);
						nMaxSize = gcode.Length >= 255 ? 255 : gcode.Length;
						// Copies up to the 255-character cap, so a longer line neither spills into the next record nor loses its zero end.
						Array.Copy(System.Text.Encoding.ASCII.GetBytes(gcode), 0, TBuffer, nTStart, nMaxSize);
						nTStart += 256;
						nIndex++;
					}
					nGCodeLine++;
				}
			}
			catch {
				return (int)APIReturnCode.API_RET_GCODEBUFFER_WRITE_ERR;
			}

			CommonClass Data = new CommonClass();

			try {
				CMDSemaphore.WaitOne();

				if (m_TcpClient != null && m_TcpClient.Connected) {
					string mCMD = "S_GBUFF_SEND";
					byte[] pSendPacket = new byte[4000];
					byte[] CMDNameBuffer = new byte[512];
					byte[] CMDDataBuffer = new byte[2048];
					byte[] RevCMDNameBuffer = new byte[512];
					byte[] RevCMDDataBuffer = new byte[2048];
					byte[] TempBuf = new byte[nBlock];
					ushort NameSize = 0;
					ushort DataSize = 0;
					int nTemp;
					uint CompressSize = 0;
					uint RawSize = 0;
					uint DataSendSize = 0;
					uint DataSentSize = 0;
					int PacketLen = 0;
					int nPacketIndex = 0;
					byte[] arCompressData;

					NetworkStream nwStream = m_TcpClient.GetStream();
					nwStream.ReadTimeout = mTimeout;

					// As in WRITE_GCode_Buffer_Start, the compressed length is both the size
					// announced in the first packet and the number of bytes sent in
					// up-to-3000-byte pieces.
					Data.CompressData(TBuffer, out arCompressData);
					int nArIndex = arCompressData.Length;
					RawSize = (uint)nArIndex;
					DataSendSize = (uint)nArIndex;

					Array.Clear(CMDNameBuffer, 0, CMDNameBuffer.Length);

					CMDNameBuffer = System.Text.Encoding.ASCII.GetBytes(mCMD);

					Array.Clear(CMDDataBuffer, 0, CMDDataBuffer.Length);

					Array.Copy(BitConverter.GetBytes(nLine), 0, CMDDataBuffer, nPacketIndex, sizeof(int));
					nPacketIndex += sizeof(int);
					Array.Copy(BitConverter.GetBytes(nIndex), 0, CMDDataBuffer, nPacketIndex, sizeof(int));
					nPacketIndex += sizeof(int);
					Array.Copy(BitConverter.GetBytes(nTStart), 0, CMDDataBuffer, nPacketIndex, sizeof(int));
					nPacketIndex += sizeof(int);

					PacketLen = Data.MakePacket(pSendPacket, CMDNameBuffer, (ushort)CMDNameBuffer.Length, CMDDataBuffer, RawSize, 0, (ushort)nPacketIndex);
					nwStream.Write(pSendPacket, 0, PacketLen);

					if (nwStream.Read(pSendPacket, 0, 4000) > MinPacketSize) {
						Data.ParsePacket(pSendPacket, RevCMDNameBuffer, ref NameSize, RevCMDDataBuffer, ref RawSize, ref CompressSize, ref DataSize, out mAlarm, out mResetAct, out m_bRunning);

						if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ACK") == 0) {
							uint dataIndex = 0;
							if (DataSendSize == 0) {
								PacketLen = Data.MakePacket(pSendPacket, CMDNameBuffer, (ushort)CMDNameBuffer.Length, TBuffer, 0, dataIndex, 0);
							}
							// Same send loop as in WRITE_GCode_Buffer_Start. The final piece's
							// reply is still read after nAckFlag is set, and an ACK there gives a
							// result of 0.
							while (!nAckFlag) {
								nTemp = (DataSendSize - DataSentSize) < nBlock ? (int)(DataSendSize - DataSentSize) : nBlock;
								Array.Copy(arCompressData, DataSentSize, TempBuf, 0, nTemp);
								PacketLen = Data.MakePacket(pSendPacket, CMDNameBuffer, (ushort)CMDNameBuffer.Length, TempBuf, DataSendSize, dataIndex++, (ushort)nTemp);
								nwStream.Write(pSendPacket, 0, PacketLen);
								DataSentSize += (uint)nTemp;
								if (DataSentSize == DataSendSize) {
									nAckFlag = true;
								}
								if (nwStream.Read(pSendPacket, 0, 4000) > MinPacketSize) {
									Data.ParsePacket(pSendPacket, RevCMDNameBuffer, ref NameSize, RevCMDDataBuffer, ref RawSize, ref CompressSize, ref DataSize, out mAlarm, out mResetAct, out m_bRunning);

									if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ACK") == 0) {

									} else if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), mCMD) == 0) {
										executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RevCMDDataBuffer, 0, DataSize));
										break;
									} else if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ERR") == 0) {
										executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RevCMDDataBuffer, 0, DataSize));
										break;
									}
									else {
										executeResult = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
										break;
									}
								} else {
									executeResult = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
									break;
								}
							}
						} else if (String.Compare(System.Text.Encoding.ASCII.GetString(RevCMDNameBuffer, 0, NameSize), "ERR") == 0) {
							executeResult = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(RevCMDDataBuffer, 0, DataSize));
						}
						else {
							executeResult = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					} else {
						executeResult = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}


				} else {
					executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
				}
			}
			catch {
				executeResult = (int)APIReturnCode.API_RET_NETWORK_CONNECT_ERR;
			}
			finally {
				CMDSemaphore.Release();
			}

			return executeResult;
		}
	}
}
