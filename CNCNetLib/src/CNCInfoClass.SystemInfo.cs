/*
 * Sends request-and-reply commands to a remote controller over the class's open TCP connection.
 * They write and clear equipment variables and equipment information strings, set two time values,
 * and read the system status and firmware and hardware version tables. Each public method follows
 * the same sequence: check that LocalIP and RemoteIP are set, take CMDSemaphore so that only one
 * command uses the stream at a time, build a frame with CommonClass.MakePacket, write it, do one
 * Read, and parse the reply with ParsePacket. ParsePacket also refreshes the shared mAlarm,
 * mResetAct and m_bRunning fields. A reply is accepted only when its command text equals the
 * request's; an "ERR" reply returns the code the controller sent as text. Results are int codes: 0
 * means the controller reported alarm code 0, and -1 covers missing addresses, a closed connection
 * and any exception.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Management;

namespace CNCNetLib
{
    public partial class CNCInfoClass : IDisposable, ICNCInfo
    {
		//equipment variable info
		public int WRITE_equip_variable_register(ushort VarID, ushort VarReg)
		{
			// Ends as the controller's alarm code for a matching reply, or one of the error codes
			// chosen further down.
			int _result = 0;

			//check to TCP/IP connection
			ushort _command = 0;

			// The address check comes before the semaphore is taken, so this early -1 leaves
			// nothing to release.
			if (LocalIP == null || RemoteIP == null)
				return -1;

			// A new CommonClass is made on each call to build and parse frames, so nothing from an
			// earlier exchange is carried over on this object.
			CommonClass _common = new CommonClass();

			try
			{
				// Commands on the shared connection run one at a time; the wait sits inside try,
				// so the finally releases the semaphore on every later exit, including the early
				// return for an empty reply.
				CMDSemaphore.WaitOne();
				// A missing or disconnected client gives -1 without touching the stream.
				if (m_TcpClient != null && m_TcpClient.Connected == true)
				{
					// The same W_EQUIPVAR text is used by the value write; the first payload field
					// tells the two apart.
					string _MachineCommand = "W_EQUIPVAR";
					byte[] _sendMessage = new Byte[4096];			//전송 데이터
					byte[] _cmdMessage = new Byte[512];			//Command 데이터
					byte[] _sendData = new Byte[2048];			//전송 Data 영역
					byte[] _RecvCmdMessage = new Byte[512];		//응답 Command 데이터
					byte[] _RecvData = new Byte[2048];			//응답 Data 영역
					byte[] _recvMessage = new Byte[4096];			//수신 데이터
					ushort _RecvCMDLength = 0;
					ushort _RecvDataLen = 0;
					uint _MachineID = 0;
					uint _seq = 0;
					int _sendLength = 0;

					NetworkStream stream = m_TcpClient.GetStream();
					// The timeout is set again on every call from mTimeout; when it expires,
					// NetworkStream.Read throws an IOException, which reaches the catch and gives
					// -1.
					stream.ReadTimeout = mTimeout;
					//Command Data
					Array.Clear(_cmdMessage, 0, _cmdMessage.Length);
					// GetBytes replaces the cleared 512-byte buffer with an array exactly as long
					// as the command text, and MakePacket and the reply offset both use that
					// length.
					_cmdMessage = Encoding.ASCII.GetBytes(_MachineCommand);
					//Write Data
					Array.Clear(_sendData, 0, _sendData.Length);
					// The payload is three 16-bit fields in BitConverter's platform byte order:
					// sub-command 0, VarID, then VarReg, 6 bytes in all. _RecvDataLen serves here
					// as the running send length before ParsePacket overwrites it. Example: VarID
					// 3 and VarReg 7 on a little-endian host give the bytes 00 00 03 00 07 00.
					Array.Copy(BitConverter.GetBytes(_command), 0, _sendData, _RecvDataLen, sizeof(UInt16));
					_RecvDataLen += sizeof(UInt16);
					Array.Copy(BitConverter.GetBytes(VarID), 0, _sendData, _RecvDataLen, sizeof(UInt16));
					_RecvDataLen += sizeof(UInt16);
					Array.Copy(BitConverter.GetBytes(VarReg), 0, _sendData, _RecvDataLen, sizeof(UInt16));
					_RecvDataLen += sizeof(UInt16);

					//made packet
					_sendLength = _common.MakePacket(_sendMessage, _cmdMessage, (ushort)_cmdMessage.Length, _sendData, _MachineID, _seq, (ushort)_RecvDataLen);

					//Send Packet
					stream.Write(_sendMessage, 0, _sendLength);

					// The reply is read into the send buffer, which is no longer needed. Only this
					// single Read, of at most 4000 bytes, is examined. A result no longer than the
					// header, including 0 bytes from a closed connection, takes the transfer-error
					// branch.
					if (stream.Read(_sendMessage, 0, 4000) > CommonClass.HEADER_SIZE)
					{
						// ParsePacket fills the reply's command, command length, data area and
						// data length. It overwrites the shared alarm, reset and running fields
						// before the command is compared, so they change even when the reply is
						// rejected.
						_common.ParsePacket(_sendMessage, _RecvCmdMessage, ref _RecvCMDLength, _RecvData, ref _MachineID, ref _seq, ref _RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

						//Command Compare-------------------------------------COMPARE PATTERN
						if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), _MachineCommand) == 0)
						{
							// The status value starts right after the header and the command text.
							// Using the request's command length is valid here because this branch
							// runs only when the reply's command equals the request's.
							int idx = CommonClass.HEADER_SIZE + _cmdMessage.Length;							//5+4+4
							// An empty data area means no status value was sent; the return still
							// passes through finally, so the semaphore is released.
							if (_RecvDataLen == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

							// The first 4 bytes of data are the controller's alarm code and become
							// the result unchanged; 0 means success.
							_result = BitConverter.ToInt32(_sendMessage, idx);
							idx += sizeof(Int32);	//Alarm Code
						}
						else if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), "ERR") == 0)
						{	//Machine에서 ERR 데이타 리턴
							// An ERR reply carries its code as ASCII digits. Text that is not a
							// number makes Convert.ToInt32 throw, and the catch turns that into
							// -1.
							_result = Convert.ToInt32(Encoding.ASCII.GetString(_RecvData, 0, (int)_RecvDataLen));
						}
						else
						{	//Machine에서 잘못된 CMD 데이타 리턴
							// Any other reply command is reported as a command mismatch and its
							// data is not read.
							_result = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					}
					else
					{	//Data receive TIMEOUT
						// Reached when Read returned HEADER_SIZE bytes or fewer.
						_result = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}
				}
				else
				{	//TCP/IP Fail
					_result = -1;
				}
			}
			catch
			{	//UNKNOWN error
				// Every exception, whether from the stream, the parser or the number conversion,
				// becomes -1, the same code as a missing connection.
				_result = -1;
			}
			finally
			{
				CMDSemaphore.Release();
			}
			return _result;
		}

		/// <summary>
		/// Sends the same W_EQUIPVAR command as the register write, but with sub-command 1 in the
		/// first payload field, so the controller treats the third field as a new value for VarID.
		/// </summary>
		public int WRITE_equip_variable_value(ushort VarID, ushort SetValue)
		{
			int _result = 0;

			//check to TCP/IP connection
			ushort _command = 1;

			if (LocalIP == null || RemoteIP == null)
				return -1;

			CommonClass _common = new CommonClass();

			try
			{
				CMDSemaphore.WaitOne();
				if (m_TcpClient != null && m_TcpClient.Connected == true)
				{
					string _MachineCommand = "W_EQUIPVAR";
					byte[] _sendMessage = new Byte[4096];			//전송 데이터
					byte[] _cmdMessage = new Byte[512];			//Command 데이터
					byte[] _sendData = new Byte[2048];			//전송 Data 영역
					byte[] _RecvCmdMessage = new Byte[512];		//응답 Command 데이터
					byte[] _RecvData = new Byte[2048];			//응답 Data 영역
					byte[] _recvMessage = new Byte[4096];			//수신 데이터
					ushort _RecvCMDLength = 0;
					ushort _RecvDataLen = 0;
					uint _MachineID = 0;
					uint _seq = 0;
					int _sendLength = 0;

					NetworkStream stream = m_TcpClient.GetStream();
					stream.ReadTimeout = mTimeout;

					//Command Data
					Array.Clear(_cmdMessage, 0, _cmdMessage.Length);
					_cmdMessage = Encoding.ASCII.GetBytes(_MachineCommand);
					//Write Data
					Array.Clear(_sendData, 0, _sendData.Length);
					// The layout matches the register write: 2-byte selector 1, VarID, then
					// SetValue, 6 bytes in all. SetValue is limited to 16 bits by its type.
					Array.Copy(BitConverter.GetBytes(_command), 0, _sendData, _RecvDataLen, sizeof(UInt16));
					_RecvDataLen += sizeof(UInt16);
					Array.Copy(BitConverter.GetBytes(VarID), 0, _sendData, _RecvDataLen, sizeof(UInt16));
					_RecvDataLen += sizeof(UInt16);
					Array.Copy(BitConverter.GetBytes(SetValue), 0, _sendData, _RecvDataLen, sizeof(UInt16));
					_RecvDataLen += sizeof(UInt16);

					//made packet
					_sendLength = _common.MakePacket(_sendMessage, _cmdMessage, (ushort)_cmdMessage.Length, _sendData, _MachineID, _seq, (ushort)_RecvDataLen);

					//Send Packet
					stream.Write(_sendMessage, 0, _sendLength);

					// Reply handling is the same as for the register write; only the alarm code is
					// taken from a matching reply.
					if (stream.Read(_sendMessage, 0, 4000) > CommonClass.HEADER_SIZE)
					{
						_common.ParsePacket(_sendMessage, _RecvCmdMessage, ref _RecvCMDLength, _RecvData, ref _MachineID, ref _seq, ref _RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

						//Command Compare-------------------------------------COMPARE PATTERN
						if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), _MachineCommand) == 0)
						{
							int idx = CommonClass.HEADER_SIZE + _cmdMessage.Length;							//5+4+4
							if (_RecvDataLen == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

							_result = BitConverter.ToInt32(_sendMessage, idx);
							idx += sizeof(Int32);	//Alarm Code
						}
						else if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), "ERR") == 0)
						{	//Machine에서 ERR 데이타 리턴
							// The text after ERR is the whole data area, converted as a decimal
							// number.
							_result = Convert.ToInt32(Encoding.ASCII.GetString(_RecvData, 0, (int)_RecvDataLen));
						}
						else
						{	//Machine에서 잘못된 CMD 데이타 리턴
							_result = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					}
					else
					{	//Data receive TIMEOUT
						_result = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}
				}
				else
				{	//TCP/IP Fail
					_result = -1;
				}
			}
			catch
			{	//UNKNOWN error
				_result = -1;
			}
			finally
			{
				CMDSemaphore.Release();
			}
			return _result;
		}

		/// <summary>
		/// Clears one equipment variable with C_EQUIPVAR and sends only VarID. VarID has no local
		/// range check, so any 16-bit value goes to the controller.
		/// </summary>
		public int DELETE_equip_variable(ushort VarID)
		{
			int _result = 0;

			//check to TCP/IP connection
			if (LocalIP == null || RemoteIP == null)
				return -1;

			CommonClass _common = new CommonClass();

			try
			{
				CMDSemaphore.WaitOne();
				if (m_TcpClient != null && m_TcpClient.Connected == true)
				{
					string _MachineCommand = "C_EQUIPVAR";
					byte[] _sendMessage = new Byte[4096];			//전송 데이터
					byte[] _cmdMessage = new Byte[512];			//Command 데이터
					byte[] _sendData = new Byte[2048];			//전송 Data 영역
					byte[] _RecvCmdMessage = new Byte[512];		//응답 Command 데이터
					byte[] _RecvData = new Byte[2048];			//응답 Data 영역
					byte[] _recvMessage = new Byte[4096];			//수신 데이터
					ushort _RecvCMDLength = 0;
					ushort _RecvDataLen = 0;
					uint _MachineID = 0;
					uint _seq = 0;
					int _sendLength = 0;

					NetworkStream stream = m_TcpClient.GetStream();
					stream.ReadTimeout = mTimeout;

					//Command Data
					Array.Clear(_cmdMessage, 0, _cmdMessage.Length);
					_cmdMessage = Encoding.ASCII.GetBytes(_MachineCommand);
					//Write Data
					Array.Clear(_sendData, 0, _sendData.Length);
					// With only VarID written, the payload length is 2 bytes.
					Array.Copy(BitConverter.GetBytes(VarID), 0, _sendData, _RecvDataLen, sizeof(UInt16));
					_RecvDataLen += sizeof(UInt16);

					//made packet
					_sendLength = _common.MakePacket(_sendMessage, _cmdMessage, (ushort)_cmdMessage.Length, _sendData, _MachineID, _seq, (ushort)_RecvDataLen);

					//Send Packet
					stream.Write(_sendMessage, 0, _sendLength);

					if (stream.Read(_sendMessage, 0, 4000) > CommonClass.HEADER_SIZE)
					{
						_common.ParsePacket(_sendMessage, _RecvCmdMessage, ref _RecvCMDLength, _RecvData, ref _MachineID, ref _seq, ref _RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

						//Command Compare-------------------------------------COMPARE PATTERN
						if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), _MachineCommand) == 0)
						{
							int idx = CommonClass.HEADER_SIZE + _cmdMessage.Length;							//5+4+4
							if (_RecvDataLen == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

							// The alarm code is the whole result; this command returns no further
							// data.
							_result = BitConverter.ToInt32(_sendMessage, idx);
							idx += sizeof(Int32);	//Alarm Code
						}
						else if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), "ERR") == 0)
						{	//Machine에서 ERR 데이타 리턴
							_result = Convert.ToInt32(Encoding.ASCII.GetString(_RecvData, 0, (int)_RecvDataLen));
						}
						else
						{	//Machine에서 잘못된 CMD 데이타 리턴
							_result = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					}
					else
					{	//Data receive TIMEOUT
						_result = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}
				}
				else
				{	//TCP/IP Fail
					_result = -1;
				}
			}
			catch
			{	//UNKNOWN error
				_result = -1;
			}
			finally
			{
				CMDSemaphore.Release();
			}
			return _result;
		}

		/// <summary>
		/// Reads the status parameter table with R_SYS_STATUS. The outputs are set to 0 and null
		/// first, so early returns and failures before the table is parsed leave the caller with no
		/// arrays.
		/// </summary>
		public int READ_system_status(out ushort ParaCount, out ushort[] ParaID, out string[] ParaName, out ushort[] DataType, out ushort[] DataSize, out byte[,] Data)
		{
			int _result = 0;

			ParaCount = 0;
			ParaID = null;
			ParaName = null;
			DataType = null;
			DataSize = null;
			Data = null;

			//check to TCP/IP connection
			if (LocalIP == null || RemoteIP == null)
				return -1;

			CommonClass _common = new CommonClass();

			try
			{
				CMDSemaphore.WaitOne();
				if (m_TcpClient != null && m_TcpClient.Connected == true)
				{
					string _MachineCommand = "R_SYS_STATUS";
					byte[] _sendMessage = new Byte[4096];			//전송 데이터
					byte[] _cmdMessage = new Byte[512];			//Command 데이터
					byte[] _sendData = new Byte[2048];			//전송 Data 영역
					byte[] _RecvCmdMessage = new Byte[512];		//응답 Command 데이터
					byte[] _RecvData = new Byte[2048];			//응답 Data 영역
					byte[] _recvMessage = new Byte[4096];			//수신 데이터
					ushort _RecvCMDLength = 0;
					ushort _RecvDataLen = 0;
					uint _MachineID = 0;
					uint _seq = 0;
					int _sendLength = 0;

					NetworkStream stream = m_TcpClient.GetStream();
					stream.ReadTimeout = mTimeout;

					//Command Data
					Array.Clear(_cmdMessage, 0, _cmdMessage.Length);
					_cmdMessage = Encoding.ASCII.GetBytes(_MachineCommand);
					//Write Data
					Array.Clear(_sendData, 0, _sendData.Length);
					// No request data is sent: the length is 0, so MakePacket builds a frame
					// holding only the header and the command.
					_RecvDataLen = 0;

					//made packet
					_sendLength = _common.MakePacket(_sendMessage, _cmdMessage, (ushort)_cmdMessage.Length, _sendData, _MachineID, _seq, (ushort)_RecvDataLen);

					//Send Packet
					stream.Write(_sendMessage, 0, _sendLength);

					//STATUS는 Data의 크기가 상당 할 수 있으므로 readtimeout
					if (stream.Read(_sendMessage, 0, 4000) > CommonClass.HEADER_SIZE)
					{
						// The table is parsed from the raw read buffer rather than from _RecvData,
						// so all of it must arrive within the single Read of at most 4000 bytes.
						_common.ParsePacket(_sendMessage, _RecvCmdMessage, ref _RecvCMDLength, _RecvData, ref _MachineID, ref _seq, ref _RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

						//Command Compare-------------------------------------COMPARE PATTERN
						if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), _MachineCommand) == 0)
						{
							int idx = CommonClass.HEADER_SIZE + _cmdMessage.Length;							//5+4+4
							if (_RecvDataLen == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

							_result = BitConverter.ToInt32(_sendMessage, idx);
							idx += sizeof(Int32);	//Alarm Code

							// A nonzero alarm code is returned without parsing, and the output
							// arrays stay null.
							if (_result == 0) 
							{	//Data정상리턴 ALARM CODE=0
								// A 2-byte count follows the alarm code and sets the size of all
								// five outputs; a count of 0 gives empty arrays and result 0.
								ParaCount = BitConverter.ToUInt16(_sendMessage, idx);
								idx += sizeof(UInt16);	//parameter count

								ParaID = new ushort[ParaCount];
								ParaName = new string[ParaCount];
								DataType = new ushort[ParaCount];
								DataSize = new ushort[ParaCount];
								// Each value gets a fixed 64-byte row. Buffer.BlockCopy treats the
								// two-dimensional byte array as one flat block in row order, so
								// entry i's row starts at byte i*64.
								Data = new byte[ParaCount,64];	//64bytes fix

								// Entries vary in length: a 2-byte ID, a 64-byte NUL-padded name,
								// a 1-byte type, a 1-byte size, then size bytes of value. Example:
								// an entry at offset 100 with size 4 has its name at 102–165, type
								// at 166, size at 167, value at 168–171, and the next entry starts
								// at 172.
								for (ushort i = 0; i < ParaCount; i++)
								{
									ParaID[i] = BitConverter.ToUInt16(_sendMessage, idx);
									idx += sizeof(UInt16);	//Parameter ID

									// Keeps the name up to its first NUL; a name that fills all 64
									// bytes keeps all 64 characters.
									ParaName[i] = Encoding.ASCII.GetString(_sendMessage, idx, 64).Split('\0')[0];
									idx += 64;	//Parameter Name

									DataType[i] = _sendMessage[idx];
									idx += 1;	//Data Type

									// The size is a single byte widened to ushort, so it ranges
									// from 0 to 255. It also decides how far idx moves past the
									// value.
									DataSize[i] = _sendMessage[idx];
									idx += 1;	//Data Size

									// Copies size bytes into the start of row i; the rest of the
									// row keeps the zeros it got at allocation.
									Buffer.BlockCopy(_sendMessage, idx, Data, i*64, DataSize[i]);
									idx += DataSize[i];
								}//for(i)
							}

						}
						else if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), "ERR") == 0)
						{	//Machine에서 ERR 데이타 리턴
							_result = Convert.ToInt32(Encoding.ASCII.GetString(_RecvData, 0, (int)_RecvDataLen));
						}
						else
						{	//Machine에서 잘못된 CMD 데이타 리턴
							_result = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					}
					else
					{	//Data receive TIMEOUT
						_result = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}

				}
				else
				{	//TCP/IP Fail
					_result = -1;
				}
			}
			catch
			{	//UNKNOWN error
				_result = -1;
			}
			finally
			{
				CMDSemaphore.Release();
			}
			return _result;
		}

		//F/W version check
		public int READ_FW_version(out ushort ParaCount, out ushort[] ParaID, out string[] ParaName, out ushort[] DataType, out ushort[] DataSize, out byte[,] Data)
		{
			// Reads firmware version entries with R_FW_VERSION. Unlike the status read, it sends a
			// 2-byte payload and passes machine ID and sequence 0 straight to MakePacket.
			int _result = 0;

			// Idx is never changed, so the request always carries a single 16-bit zero.
			ushort Idx = 0;
			ParaCount = 0;
			ParaID = null;
			ParaName = null;
			DataType = null;
			DataSize = null;
			Data = null;

			//check to TCP/IP connection
			if (LocalIP == null || RemoteIP == null)
				return -1;

			CommonClass _common = new CommonClass();

			try
			{
				CMDSemaphore.WaitOne();
				if (m_TcpClient != null && m_TcpClient.Connected == true)
				{
					string _MachineCommand = "R_FW_VERSION";
					byte[] _sendMessage = new Byte[4096];			//전송 데이터
					byte[] _cmdMessage = new Byte[512];			//Command 데이터
					byte[] _sendData = new Byte[2048];			//전송 Data 영역
					byte[] _RecvCmdMessage = new Byte[512];		//응답 Command 데이터
					byte[] _RecvData = new Byte[2048];			//응답 Data 영역
					byte[] _recvMessage = new Byte[4096];			//수신 데이터
					int _sendLength = 0;

					ushort _RecvCMDLength = 0;
					ushort _RecvDataLen = 0;
					uint _MachineID = 0;
					uint _seq = 0;

					NetworkStream stream = m_TcpClient.GetStream();
					stream.ReadTimeout = mTimeout;

					//Command Data
					Array.Clear(_cmdMessage, 0, _cmdMessage.Length);
					_cmdMessage = Encoding.ASCII.GetBytes(_MachineCommand);

					Array.Clear(_sendData, 0, _sendData.Length);
					_RecvDataLen = 0;
					// Writing Idx makes the payload length 2, which is passed to MakePacket.
					Array.Copy(BitConverter.GetBytes(Idx), 0, _sendData, _RecvDataLen, sizeof(UInt16));
					_RecvDataLen += sizeof(UInt16);
					_sendLength = _common.MakePacket(_sendMessage, _cmdMessage, (ushort)_cmdMessage.Length, _sendData, 0, 0, (ushort)_RecvDataLen);

					//Send Packet
					stream.Write(_sendMessage, 0, _sendLength);

					//STATUS는 Data의 크기가 상당 할 수 있으므로 readtimeout
					if (stream.Read(_sendMessage, 0, 4000) > CommonClass.HEADER_SIZE)
					{
						_common.ParsePacket(_sendMessage, _RecvCmdMessage, ref _RecvCMDLength, _RecvData, ref _MachineID, ref _seq, ref _RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

						//Command Compare-------------------------------------COMPARE PATTERN
						if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), _MachineCommand) == 0)
						{
							int idx = CommonClass.HEADER_SIZE + _cmdMessage.Length;							//5+4+4
							if (_RecvDataLen == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

							_result = BitConverter.ToInt32(_sendMessage, idx);
							idx += sizeof(Int32);	//Alarm Code

							// The reply layout and parsing match the status read: a count, then
							// for each entry an ID, a 64-byte name, a type, a size and a value of
							// that size.
							if (_result == 0) 
							{	//Data정상리턴 ALARM CODE=0
								ParaCount = BitConverter.ToUInt16(_sendMessage, idx);
								idx += sizeof(UInt16);	//parameter count

								ParaID = new ushort[ParaCount];
								ParaName = new string[ParaCount];
								DataType = new ushort[ParaCount];
								DataSize = new ushort[ParaCount];
								Data = new byte[ParaCount,64];	//64bytes fix

								for (ushort i = 0; i < ParaCount; i++)
								{
									ParaID[i] = BitConverter.ToUInt16(_sendMessage, idx);
									idx += sizeof(UInt16);	//Parameter ID

									// Text after the first NUL in the 64-byte field is dropped.
									ParaName[i] = Encoding.ASCII.GetString(_sendMessage, idx, 64).Split('\0')[0];
									idx += 64;	//Parameter Name

									DataType[i] = _sendMessage[idx];
									idx += 1;	//Data Type

									DataSize[i] = _sendMessage[idx];
									idx += 1;	//Data Size
									// idx moves by each entry's own size byte, so every later
									// entry's position depends on the sizes before it.
									Buffer.BlockCopy(_sendMessage, idx, Data, i*64, DataSize[i]);
									idx += DataSize[i];
								}//for(i)
							}

						}
						else if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), "ERR") == 0)
						{	//Machine에서 ERR 데이타 리턴
							_result = Convert.ToInt32(Encoding.ASCII.GetString(_RecvData, 0, (int)_RecvDataLen));
						}
						else
						{	//Machine에서 잘못된 CMD 데이타 리턴
							_result = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					}
					else
					{	//Data receive TIMEOUT
						_result = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}

				}
				else
				{	//TCP/IP Fail
					_result = -1;
				}
			}
			catch
			{	//UNKNOWN error
				_result = -1;
			}
			finally
			{
				CMDSemaphore.Release();
			}
			return _result;
		}

		//hardware version check
		public int READ_HW_version(out ushort ParaCount, out ushort[] ParaID, out string[] ParaName, out ushort[] DataType, out ushort[] DataSize, out byte[,] Data)
		{
			// Reads hardware version entries with R_HW_VERSION. The outputs are reset first, as in
			// the other table reads.
			int _result = 0;

			ParaCount = 0;
			ParaID = null;
			ParaName = null;
			DataType = null;
			DataSize = null;
			Data = null;

			//check to TCP/IP connection
			if (LocalIP == null || RemoteIP == null)
				return -1;

			CommonClass _common = new CommonClass();

			try
			{
				CMDSemaphore.WaitOne();
				if (m_TcpClient != null && m_TcpClient.Connected == true)
				{
					string _MachineCommand = "R_HW_VERSION";
					byte[] _sendMessage = new Byte[4096];			//전송 데이터
					byte[] _cmdMessage = new Byte[512];			//Command 데이터
					byte[] _sendData = new Byte[2048];			//전송 Data 영역
					byte[] _RecvCmdMessage = new Byte[512];		//응답 Command 데이터
					byte[] _RecvData = new Byte[2048];			//응답 Data 영역
					byte[] _recvMessage = new Byte[4096];			//수신 데이터
					ushort _RecvCMDLength = 0;
					ushort _RecvDataLen = 0;
					uint _MachineID = 0;
					uint _seq = 0;
					int _sendLength = 0;

					NetworkStream stream = m_TcpClient.GetStream();
					stream.ReadTimeout = mTimeout;

					//Command Data
					Array.Clear(_cmdMessage, 0, _cmdMessage.Length);
					// The request has an empty payload; _RecvDataLen is still 0 when it is passed
					// to MakePacket.
					_cmdMessage = Encoding.ASCII.GetBytes(_MachineCommand);
					//Write Data
					Array.Clear(_sendData, 0, _sendData.Length);

					//made packet
					_sendLength = _common.MakePacket(_sendMessage, _cmdMessage, (ushort)_cmdMessage.Length, _sendData, 0, 0, _RecvDataLen);

					//Send Packet
					stream.Write(_sendMessage, 0, _sendLength);

					//STATUS는 Data의 크기가 상당 할 수 있으므로 readtimeout
					if (stream.Read(_sendMessage, 0, 4000) > CommonClass.HEADER_SIZE)
					{
						// The shared alarm, reset and running fields are refreshed here too,
						// before the command is checked.
						_common.ParsePacket(_sendMessage, _RecvCmdMessage, ref _RecvCMDLength, _RecvData, ref _MachineID, ref _seq, ref _RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

						//Command Compare-------------------------------------COMPARE PATTERN
						if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), _MachineCommand) == 0)
						{
							int idx = CommonClass.HEADER_SIZE + _cmdMessage.Length;							//5+4+4
							if (_RecvDataLen == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

							_result = BitConverter.ToInt32(_sendMessage, idx);
							idx += sizeof(Int32);	//Alarm Code

							// Only alarm code 0 leads to parsing; each entry has the same layout
							// as in the firmware and status tables.
							if (_result == 0) 
							{	//Data정상리턴 ALARM CODE=0
								ParaCount = BitConverter.ToUInt16(_sendMessage, idx);
								idx += sizeof(UInt16);	//parameter count

								ParaID = new ushort[ParaCount];
								ParaName = new string[ParaCount];
								DataType = new ushort[ParaCount];
								DataSize = new ushort[ParaCount];
								Data = new byte[ParaCount,64];	//64bytes fix

								for (ushort i = 0; i < ParaCount; i++)
								{
									ParaID[i] = BitConverter.ToUInt16(_sendMessage, idx);
									idx += sizeof(UInt16);	//Parameter ID

									ParaName[i] = Encoding.ASCII.GetString(_sendMessage, idx, 64).Split('\0')[0];
									idx += 64;	//Parameter Name

									DataType[i] = _sendMessage[idx];
									idx += 1;	//Data Type

									DataSize[i] = _sendMessage[idx];
									idx += 1;	//Data Size

									// Each value lands in its own 64-byte row of Data, at offset
									// i*64.
									Buffer.BlockCopy(_sendMessage, idx, Data, i*64, DataSize[i]);
									idx += DataSize[i];
								}//for(i)
							}

						}
						else if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), "ERR") == 0)
						{	//Machine에서 ERR 데이타 리턴
							_result = Convert.ToInt32(Encoding.ASCII.GetString(_RecvData, 0, (int)_RecvDataLen));
						}
						else
						{	//Machine에서 잘못된 CMD 데이타 리턴
							_result = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					}
					else
					{	//Data receive TIMEOUT
						_result = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}

				}
				else
				{	//TCP/IP Fail
					_result = -1;
				}
			}
			catch
			{	//UNKNOWN error
				_result = -1;
			}
			finally
			{
				CMDSemaphore.Release();
			}
			return _result;
		}

		//TAG INFO
		public int READ_equip_infomation(out ushort InfoCount, out string[] EquipInfo)
		{
			// Reads the stored equipment information strings with R_EQUIP_INFO. The reply holds a
			// 2-byte count followed by fixed 25-byte ASCII fields.
			int _result = 0;

			InfoCount = 0;
			EquipInfo = null;

			//check to TCP/IP connection
			if (LocalIP == null || RemoteIP == null)
				return -1;

			CommonClass _common = new CommonClass();

			try
			{
				CMDSemaphore.WaitOne();
				if (m_TcpClient != null && m_TcpClient.Connected == true)
				{
					string _MachineCommand = "R_EQUIP_INFO";
					byte[] _sendMessage = new Byte[4096];			//전송 데이터
					byte[] _cmdMessage = new Byte[512];			//Command 데이터
					byte[] _sendData = new Byte[2048];			//전송 Data 영역
					byte[] _RecvCmdMessage = new Byte[512];		//응답 Command 데이터
					byte[] _RecvData = new Byte[2048];			//응답 Data 영역
					byte[] _recvMessage = new Byte[4096];			//수신 데이터
					ushort _RecvCMDLength = 0;
					ushort _RecvDataLen = 0;
					uint _MachineID = 0;
					uint _seq = 0;
					int _sendLength = 0;

					NetworkStream stream = m_TcpClient.GetStream();
					stream.ReadTimeout = mTimeout;

					//Command Data
					Array.Clear(_cmdMessage, 0, _cmdMessage.Length);
					_cmdMessage = Encoding.ASCII.GetBytes(_MachineCommand);
					//Write Data
					Array.Clear(_sendData, 0, _sendData.Length);
					// No request data is sent for this read.
					_RecvDataLen = 0;

					//made packet
					_sendLength = _common.MakePacket(_sendMessage, _cmdMessage, (ushort)_cmdMessage.Length, _sendData, 0, 0, _RecvDataLen);

					//Send Packet
					stream.Write(_sendMessage, 0, _sendLength);

					if (stream.Read(_sendMessage, 0, 4000) > CommonClass.HEADER_SIZE)
					{
						_common.ParsePacket(_sendMessage, _RecvCmdMessage, ref _RecvCMDLength, _RecvData, ref _MachineID, ref _seq, ref _RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

						//Command Compare-------------------------------------COMPARE PATTERN
						if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), _MachineCommand) == 0)
						{
							int idx = CommonClass.HEADER_SIZE + _cmdMessage.Length;							//5+4+4
							if (_RecvDataLen == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

							_result = BitConverter.ToInt32(_sendMessage, idx);
							idx += sizeof(Int32);	//Alarm Code

							// A nonzero alarm code is returned as is, and EquipInfo stays null.
							if (_result == 0) 
							{	//Data정상리턴 ALARM CODE=0
								// The count sets the size of EquipInfo; a count of 0 gives an
								// empty array and result 0.
								InfoCount = BitConverter.ToUInt16(_sendMessage, idx);
								idx += sizeof(UInt16);	//parameter count

								EquipInfo = new string[InfoCount];

								for (ushort i = 0; i < InfoCount; i++)
								{
									// Each field is exactly 25 bytes and ends at its first NUL, so
									// 3 characters followed by 22 zero bytes give a 3-character
									// string. With a count of 2, the fields start at idx and
									// idx+25.
									EquipInfo[i] = Encoding.ASCII.GetString(_sendMessage, idx, 25).Split('\0')[0];
									idx += 25;	//Parameter Name
								}//for(i)
							}
						}
						else if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), "ERR") == 0)
						{	//Machine에서 ERR 데이타 리턴
							_result = Convert.ToInt32(Encoding.ASCII.GetString(_RecvData, 0, (int)_RecvDataLen));
						}
						else
						{	//Machine에서 잘못된 CMD 데이타 리턴
							_result = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					}
					else
					{	//Data receive TIMEOUT
						_result = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}

				}
				else
				{	//TCP/IP Fail
					_result = -1;
				}
			}
			catch
			{	//UNKNOWN error
				_result = -1;
			}
			finally
			{
				CMDSemaphore.Release();
			}
			return _result;

		}

		/// <summary>
		/// Stores one information string in slot EquipID with W_EQUIP_INFO, in the 25-byte field
		/// format that READ_equip_infomation reads back.
		/// </summary>
		public int WRITE_equip_infomation(ushort EquipID, string strInfo)
		{
			int _result = 0;

			// Slots run from 0 to 4 and text is at most 25 characters. Anything else, including
			// null text, returns API_RET_INPUT_PARAM_ERR before the address check and without any
			// traffic.
			if (EquipID >= 5 || strInfo == null || strInfo.Length > 25)
				return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

			//check to TCP/IP connection
			if (LocalIP == null || RemoteIP == null)
				return -1;

			CommonClass _common = new CommonClass();

			try
			{
				CMDSemaphore.WaitOne();
				if (m_TcpClient != null && m_TcpClient.Connected == true)
				{
					string _MachineCommand = "W_EQUIP_INFO";
					byte[] _sendMessage = new Byte[4096];			//전송 데이터
					byte[] _cmdMessage = new Byte[512];			//Command 데이터
					byte[] _sendData = new Byte[2048];			//전송 Data 영역
					byte[] _RecvCmdMessage = new Byte[512];		//응답 Command 데이터
					byte[] _RecvData = new Byte[2048];			//응답 Data 영역
					byte[] _recvMessage = new Byte[4096];			//수신 데이터
					ushort _RecvCMDLength = 0;
					ushort _RecvDataLen = 0;
					uint _MachineID = 0;
					uint _seq = 0;
					int _sendLength = 0;

					NetworkStream stream = m_TcpClient.GetStream();
					stream.ReadTimeout = mTimeout;

					//Command Data
					Array.Clear(_cmdMessage, 0, _cmdMessage.Length);
					_cmdMessage = Encoding.ASCII.GetBytes(_MachineCommand);
					//Write Data
					Array.Clear(_sendData, 0, _sendData.Length);

					// The payload starts with the 2-byte slot number, followed by a 25-byte text
					// field.
					Array.Copy(BitConverter.GetBytes(EquipID), 0, _sendData, _RecvDataLen, sizeof(UInt16));
					_RecvDataLen += sizeof(UInt16);
					
					// ASCII encoding gives one byte per character, so strInfo.Length bytes are
					// copied. The length then moves on by a fixed 25, so the cleared buffer's
					// zeros fill the rest of the field. Example: "ABC" sends its 3 bytes plus 22
					// zero bytes, 27 payload bytes in all.
					Array.Copy(Encoding.ASCII.GetBytes(strInfo), 0, _sendData, _RecvDataLen, strInfo.Length);
					_RecvDataLen += 25; //fix byte

					//made packet
					_sendLength = _common.MakePacket(_sendMessage, _cmdMessage, (ushort)_cmdMessage.Length, _sendData, _MachineID, _seq, (ushort)_RecvDataLen);

					//Send Packet
					stream.Write(_sendMessage, 0, _sendLength);

					if (stream.Read(_sendMessage, 0, 4000) > CommonClass.HEADER_SIZE)
					{
						_common.ParsePacket(_sendMessage, _RecvCmdMessage, ref _RecvCMDLength, _RecvData, ref _MachineID, ref _seq, ref _RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

						//Command Compare-------------------------------------COMPARE PATTERN
						if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), _MachineCommand) == 0)
						{
							int idx = CommonClass.HEADER_SIZE + _cmdMessage.Length;							//5+4+4
							if (_RecvDataLen == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

							// The alarm code from the controller is the whole result of the write.
							_result = BitConverter.ToInt32(_sendMessage, idx);
							idx += sizeof(Int32);	//Alarm Code
						}
						else if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), "ERR") == 0)
						{	//Machine에서 ERR 데이타 리턴
							_result = Convert.ToInt32(Encoding.ASCII.GetString(_RecvData, 0, (int)_RecvDataLen));
						}
						else
						{	//Machine에서 잘못된 CMD 데이타 리턴
							_result = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					}
					else
					{	//Data receive TIMEOUT
						_result = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}
				}
				else
				{	//TCP/IP Fail
					_result = -1;
				}
			}
			catch
			{	//UNKNOWN error
				_result = -1;
			}
			finally
			{
				CMDSemaphore.Release();
			}
			return _result;
		}

		/// <summary>
		/// Clears one information slot with C_EQUIP_INFO.
		/// </summary>
		public int DELETE_equip_infomation(ushort EquipID)
		{
			int _result = 0;

			// Enforces the same slot range, 0 to 4, as the write.
			if (EquipID >= 5)
				return (int)APIReturnCode.API_RET_INPUT_PARAM_ERR;

			//check to TCP/IP connection
			if (LocalIP == null || RemoteIP == null)
				return -1;

			CommonClass _common = new CommonClass();

			try
			{
				CMDSemaphore.WaitOne();
				if (m_TcpClient != null && m_TcpClient.Connected == true)
				{
					string _MachineCommand = "C_EQUIP_INFO";
					byte[] _sendMessage = new Byte[4096];			//전송 데이터
					byte[] _cmdMessage = new Byte[512];			//Command 데이터
					byte[] _sendData = new Byte[2048];			//전송 Data 영역
					byte[] _RecvCmdMessage = new Byte[512];		//응답 Command 데이터
					byte[] _RecvData = new Byte[2048];			//응답 Data 영역
					byte[] _recvMessage = new Byte[4096];			//수신 데이터
					ushort _RecvCMDLength = 0;
					ushort _RecvDataLen = 0;
					uint _MachineID = 0;
					uint _seq = 0;
					int _sendLength = 0;

					NetworkStream stream = m_TcpClient.GetStream();
					stream.ReadTimeout = mTimeout;

					//Command Data
					Array.Clear(_cmdMessage, 0, _cmdMessage.Length);
					_cmdMessage = Encoding.ASCII.GetBytes(_MachineCommand);
					//Write Data
					Array.Clear(_sendData, 0, _sendData.Length);
					// Only the 2-byte slot number is sent.
					Array.Copy(BitConverter.GetBytes(EquipID), 0, _sendData, _RecvDataLen, sizeof(UInt16));
					_RecvDataLen += sizeof(UInt16);

					//made packet
					_sendLength = _common.MakePacket(_sendMessage, _cmdMessage, (ushort)_cmdMessage.Length, _sendData, _MachineID, _seq, (ushort)_RecvDataLen);

					//Send Packet
					stream.Write(_sendMessage, 0, _sendLength);

					if (stream.Read(_sendMessage, 0, 4000) > CommonClass.HEADER_SIZE)
					{
						_common.ParsePacket(_sendMessage, _RecvCmdMessage, ref _RecvCMDLength, _RecvData, ref _MachineID, ref _seq, ref _RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

						//Command Compare-------------------------------------COMPARE PATTERN
						if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), _MachineCommand) == 0)
						{
							int idx = CommonClass.HEADER_SIZE + _cmdMessage.Length;							//5+4+4
							if (_RecvDataLen == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

							// A matching reply yields only the alarm code.
							_result = BitConverter.ToInt32(_sendMessage, idx);
							idx += sizeof(Int32);	//Alarm Code
						}
						else if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), "ERR") == 0)
						{	//Machine에서 ERR 데이타 리턴
							_result = Convert.ToInt32(Encoding.ASCII.GetString(_RecvData, 0, (int)_RecvDataLen));
						}
						else
						{	//Machine에서 잘못된 CMD 데이타 리턴
							_result = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					}
					else
					{	//Data receive TIMEOUT
						_result = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}
				}
				else
				{	//TCP/IP Fail
					_result = -1;
				}
			}
			catch
			{	//UNKNOWN error
				_result = -1;
			}
			finally
			{
				CMDSemaphore.Release();
			}
			return _result;
		}

		//OPERATION SETTING SERVICE
		public int WRITE_S_setting(uint SetValue)
		{
			// Sends one 32-bit time value with W_SF_S.
			int _result = 0;
			// Accepts 1 to 60000 ms; 0 and larger values return API_RET_ParValue_Over without
			// contacting the controller.
			if (SetValue == 0 || SetValue > 60000)	// 설정가능 TIME최대 60000ms
				return (int)APIReturnCode.API_RET_ParValue_Over;

			//check to TCP/IP connection
			if (LocalIP == null || RemoteIP == null)
				return -1;

			CommonClass _common = new CommonClass();

			try
			{
				CMDSemaphore.WaitOne();
				if (m_TcpClient != null && m_TcpClient.Connected == true)
				{
					string _MachineCommand = "W_SF_S";
					byte[] _sendMessage = new Byte[4096];			//전송 데이터
					byte[] _cmdMessage = new Byte[512];			//Command 데이터
					byte[] _sendData = new Byte[2048];			//전송 Data 영역
					byte[] _RecvCmdMessage = new Byte[512];		//응답 Command 데이터
					byte[] _RecvData = new Byte[2048];			//응답 Data 영역
					byte[] _recvMessage = new Byte[4096];			//수신 데이터
					ushort _RecvCMDLength = 0;
					ushort _RecvDataLen = 0;
					uint _MachineID = 0;
					uint _seq = 0;
					int _sendLength = 0;

					NetworkStream stream = m_TcpClient.GetStream();
					stream.ReadTimeout = mTimeout;

					//Command Data
					Array.Clear(_cmdMessage, 0, _cmdMessage.Length);
					_cmdMessage = Encoding.ASCII.GetBytes(_MachineCommand);
					//Write Data
					Array.Clear(_sendData, 0, _sendData.Length);
					// SetValue is sent as a full 32-bit field, so the payload is 4 bytes. Example:
					// 1500 on a little-endian host gives DC 05 00 00.
					Array.Copy(BitConverter.GetBytes(SetValue), 0, _sendData, _RecvDataLen, sizeof(UInt32));
					_RecvDataLen += sizeof(UInt32);

					//made packet
					_sendLength = _common.MakePacket(_sendMessage, _cmdMessage, (ushort)_cmdMessage.Length, _sendData, _MachineID, _seq, (ushort)_RecvDataLen);

					//Send Packet
					stream.Write(_sendMessage, 0, _sendLength);

					if (stream.Read(_sendMessage, 0, 4000) > CommonClass.HEADER_SIZE)
					{
						_common.ParsePacket(_sendMessage, _RecvCmdMessage, ref _RecvCMDLength, _RecvData, ref _MachineID, ref _seq, ref _RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

						//Command Compare-------------------------------------COMPARE PATTERN
						if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), _MachineCommand) == 0)
						{
							int idx = CommonClass.HEADER_SIZE + _cmdMessage.Length;							//5+4+4
							if (_RecvDataLen == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

							// The alarm code is the whole result of the setting write.
							_result = BitConverter.ToInt32(_sendMessage, idx);
							idx += sizeof(Int32);	//Alarm Code
						}
						else if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), "ERR") == 0)
						{	//Machine에서 ERR 데이타 리턴
							_result = Convert.ToInt32(Encoding.ASCII.GetString(_RecvData, 0, (int)_RecvDataLen));
						}
						else
						{	//Machine에서 잘못된 CMD 데이타 리턴
							_result = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					}
					else
					{	//Data receive TIMEOUT
						_result = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}
				}
				else
				{	//TCP/IP Fail
					_result = -1;
				}
			}
			catch
			{	//UNKNOWN error
				_result = -1;
			}
			finally
			{
				CMDSemaphore.Release();
			}
			return _result;
		}

		
		/// <summary>
		/// Works like the S setting but sends W_SF_F; the range check, payload and reply handling
		/// are the same.
		/// </summary>
		public int WRITE_F_setting(uint SetValue)
		{
			int _result = 0;
			// The same range applies, 1 to 60000 ms; values outside it never reach the connection.
			if (SetValue == 0 || SetValue > 60000)	// 설정가능 TIME최대 60000ms
				return (int)APIReturnCode.API_RET_ParValue_Over;

			//check to TCP/IP connection
			if (LocalIP == null || RemoteIP == null)
				return -1;

			CommonClass _common = new CommonClass();

			try
			{
				CMDSemaphore.WaitOne();
				if (m_TcpClient != null && m_TcpClient.Connected == true)
				{
					string _MachineCommand = "W_SF_F";
					byte[] _sendMessage = new Byte[4096];			//전송 데이터
					byte[] _cmdMessage = new Byte[512];			//Command 데이터
					byte[] _sendData = new Byte[2048];			//전송 Data 영역
					byte[] _RecvCmdMessage = new Byte[512];		//응답 Command 데이터
					byte[] _RecvData = new Byte[2048];			//응답 Data 영역
					byte[] _recvMessage = new Byte[4096];			//수신 데이터
					ushort _RecvCMDLength = 0;
					ushort _RecvDataLen = 0;
					uint _MachineID = 0;
					uint _seq = 0;
					int _sendLength = 0;

					NetworkStream stream = m_TcpClient.GetStream();
					stream.ReadTimeout = mTimeout;

					//Command Data
					Array.Clear(_cmdMessage, 0, _cmdMessage.Length);
					_cmdMessage = Encoding.ASCII.GetBytes(_MachineCommand);
					//Write Data
					Array.Clear(_sendData, 0, _sendData.Length);
					// Four bytes in platform byte order make up the whole payload.
					Array.Copy(BitConverter.GetBytes(SetValue), 0, _sendData, _RecvDataLen, sizeof(UInt32));
					_RecvDataLen += sizeof(UInt32);

					//made packet
					_sendLength = _common.MakePacket(_sendMessage, _cmdMessage, (ushort)_cmdMessage.Length, _sendData, _MachineID, _seq, (ushort)_RecvDataLen);

					//Send Packet
					stream.Write(_sendMessage, 0, _sendLength);

					if (stream.Read(_sendMessage, 0, 4000) > CommonClass.HEADER_SIZE)
					{
						_common.ParsePacket(_sendMessage, _RecvCmdMessage, ref _RecvCMDLength, _RecvData, ref _MachineID, ref _seq, ref _RecvDataLen, out mAlarm, out mResetAct, out m_bRunning);

						//Command Compare-------------------------------------COMPARE PATTERN
						if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), _MachineCommand) == 0)
						{
							int idx = CommonClass.HEADER_SIZE + _cmdMessage.Length;							//5+4+4
							if (_RecvDataLen == 0)
								return (int)APIReturnCode.API_RET_UNKNOWN_ERR;

							// A matching reply yields only the controller's alarm code, 0 on
							// success.
							_result = BitConverter.ToInt32(_sendMessage, idx);
							idx += sizeof(Int32);	//Alarm Code
						}
						else if (String.Compare(Encoding.ASCII.GetString(_RecvCmdMessage, 0, (int)_RecvCMDLength), "ERR") == 0)
						{	//Machine에서 ERR 데이타 리턴
							_result = Convert.ToInt32(Encoding.ASCII.GetString(_RecvData, 0, (int)_RecvDataLen));
						}
						else
						{	//Machine에서 잘못된 CMD 데이타 리턴
							_result = (int)APIReturnCode.API_RET_RETURN_CMD_ERR;
						}
					}
					else
					{	//Data receive TIMEOUT
						_result = (int)APIReturnCode.API_RET_NETWORK_TRANSFER;
					}
				}
				else
				{	//TCP/IP Fail
					_result = -1;
				}
			}
			catch
			{	//UNKNOWN error
				_result = -1;
			}
			finally
			{
				CMDSemaphore.Release();
			}
			return _result;
		}


    }
}
