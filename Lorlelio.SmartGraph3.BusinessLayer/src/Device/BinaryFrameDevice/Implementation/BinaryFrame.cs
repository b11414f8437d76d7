using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.StringUtils;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.Implementation
{
	/// <summary>
	/// One binary frame of the device protocol (requests in BinaryFrame_Specific.cs, answers parsed
	/// here and in the device classes). THE WIRE LAYOUT, used by every frame and by the stand-in device:
	///
	///   short frame (byte 1 = 0x10), N = payload length 0..255, total = N + 12
	///     [0] SOH 0x01  [1] 0x10  [2-3] to  [4-5] from  [6] N  [7] command  [8-9] header check
	///     [10 .. 9+N] payload  [10+N .. 11+N] frame check
	///   long frame (byte 1 = 0x20), N = 0..65535, total = N + 13
	///     [0] SOH 0x01  [1] 0x20  [2-3] to  [4-5] from  [6-7] N  [8] command  [9-10] header check
	///     [11 .. 10+N] payload  [11+N .. 12+N] frame check
	///
	/// - All multi-byte fields are little endian (BitConverter); IP addresses in network order.
	/// - Header check: CRC-16 (CheckSumCalculator.UpdCRC16: polynomial 0x8408 LSB first, seed 0, i.e.
	///   CRC-16/KERMIT) over the header bytes before it; lets a receiver refuse a garbled length.
	///   Frame check: the same CRC-16 over every byte before it (CheckCRC16(buf, total, 0) verifies it).
	/// - Addresses: to = the device's bus address, 0 = whichever device is at the other end of the
	///   link (the default when a request names none), 0xFFFF = all; from = the sender (the PC is 0).
	///   A device answers with to = the request's from.
	/// - Answers carry the request's command. Their payload starts with a status byte (0 = done,
	///   1 = unknown command, 2 = invalid parameter, 3 = not possible in this state); for commands with
	///   a sub-command (36, 37, 49, 55, 57, 68, 69, 72 and 71 with payload) the next byte repeats the
	///   sub-command; the data follow. Times are UTC32 (seconds since 1970-01-01 UTC, DateTimeCalculator).
	/// - Strings: labels are 80-byte fields of UTF-16LE (String2ByteArrayUni), names/units one length byte
	///   plus UTF-8. Values are written by BinaryFrameValueFormatter after their data-type byte.
	/// </summary>
	[Serializable]
	public class BinaryFrame
	{
		public const byte VersionShort = 0x10;
		public const byte VersionLong = 0x20;
		public const int MinFrameLength = 12;
		public const ushort DefaultAddress = 0;
		public const byte StatusOk = 0;

		protected byte[] m_buffer = new byte[0];
		protected int m_total_length = 0;
		protected StringUtility m_string_util = new StringUtility();

		public BinaryFrame()
		{
		}

		/// <summary>
		/// Wraps a received frame; is_new_frame tells a long (0x20) frame. The total length is taken
		/// from the header when the buffer holds one.
		/// </summary>
		public BinaryFrame(byte[] buf, bool is_new_frame)
		{
			m_buffer = buf ?? new byte[0];
			m_total_length = m_buffer.Length;
			if (m_buffer.Length >= HeaderLength(is_new_frame) - 2)
			{
				m_total_length = (is_new_frame ? BitConverter.ToUInt16(m_buffer, 6) + 13 : m_buffer[6] + 12);
			}
		}

		private static int HeaderLength(bool is_new_frame)
		{
			return is_new_frame ? 11 : 10;
		}

		private bool IsLong
		{
			get { return m_buffer.Length > 1 && m_buffer[1] == VersionLong; }
		}

		/// <summary>
		/// Builds the frame: header, header check, data_len bytes of data (data may be null when
		/// data_len is 0), frame check. A short frame takes version as its byte 1.
		/// </summary>
		protected void InitFrame(bool is_new_frame, byte cmd, byte version, byte[] data, int data_len, ushort to = DefaultAddress, ushort from = DefaultAddress)
		{
			if (data_len < 0 || data_len > (is_new_frame ? 65535 : 255) || (data_len > 0 && (data == null || data.Length < data_len)))
			{
				throw new SmartGraphException(String.Format("{0}.{1}(): invalid data length {2} for command {3}", GetType().Name, MethodBase.GetCurrentMethod().Name, data_len, cmd));
			}

			int header_len = HeaderLength(is_new_frame);
			m_total_length = header_len + data_len + 2;
			m_buffer = new byte[m_total_length];
			m_buffer[0] = (byte)ProtocolChars.SOH;
			m_buffer[1] = is_new_frame ? VersionLong : version;
			Buffer.BlockCopy(BitConverter.GetBytes(to), 0, m_buffer, 2, 2);
			Buffer.BlockCopy(BitConverter.GetBytes(from), 0, m_buffer, 4, 2);
			if (is_new_frame)
			{
				Buffer.BlockCopy(BitConverter.GetBytes((ushort)data_len), 0, m_buffer, 6, 2);
			}
			else
			{
				m_buffer[6] = (byte)data_len;
			}
			m_buffer[header_len - 3] = cmd;
			Buffer.BlockCopy(BitConverter.GetBytes(Crc16(m_buffer, 0, header_len - 2)), 0, m_buffer, header_len - 2, 2);
			if (data_len > 0)
			{
				Buffer.BlockCopy(data, 0, m_buffer, header_len, data_len);
			}
			Buffer.BlockCopy(BitConverter.GetBytes(Crc16(m_buffer, 0, m_total_length - 2)), 0, m_buffer, m_total_length - 2, 2);
		}

		internal static ushort Crc16(byte[] buf, int offset, int len)
		{
			CheckSumCalculator calc = new CheckSumCalculator();
			ushort crc = 0;
			for (int i = offset; i < offset + len; i++)
			{
				crc = calc.UpdCRC16(buf[i], crc);
			}
			return crc;
		}

		public byte[] GetBuffer()
		{
			return m_buffer;
		}

		public int GetTotalLength()
		{
			return m_total_length;
		}

		public byte GetCmd()
		{
			int header_len = HeaderLength(IsLong);
			return m_buffer.Length >= header_len - 2 ? m_buffer[header_len - 3] : (byte)0;
		}

		public int GetDataOffset()
		{
			return HeaderLength(IsLong);
		}

		public int GetDataLength()
		{
			return Math.Max(0, m_total_length - HeaderLength(IsLong) - 2);
		}

		/// <summary>
		/// True when the buffer holds a whole frame: SOH, a known version, the length the header
		/// announces, a correct header check and a correct frame check.
		/// </summary>
		public bool IsValid()
		{
			if (m_buffer.Length < MinFrameLength || m_buffer[0] != (byte)ProtocolChars.SOH ||
				(m_buffer[1] != VersionShort && m_buffer[1] != VersionLong))
			{
				return false;
			}
			int header_len = HeaderLength(IsLong);
			if (m_total_length != header_len + (IsLong ? BitConverter.ToUInt16(m_buffer, 6) : m_buffer[6]) + 2 || m_buffer.Length < m_total_length)
			{
				return false;
			}
			if (Crc16(m_buffer, 0, header_len - 2) != BitConverter.ToUInt16(m_buffer, header_len - 2))
			{
				return false;
			}
			return new CheckSumCalculator().CheckCRC16(m_buffer, (uint)m_total_length, 0);
		}

		/// <summary>True for the commands whose payload starts with a sub-command byte.</summary>
		public bool HasSubCommand()
		{
			switch (GetCmd())
			{
				case 36: case 37: case 49: case 55: case 57: case 68: case 69: case 72:
					return true;
				case 71:
					return GetDataLength() > 0;
			}
			return false;
		}

		/// <summary>
		/// True when this frame is a valid answer to request with status 0 (same command, the
		/// sub-command repeated). Logs why it is not.
		/// </summary>
		public bool IsAnswerTo(BinaryFrame request, out byte status)
		{
			status = 0xFF;
			if (!IsValid())
			{
				ErrorLog.WriteLog("{0}.{1}(): invalid frame (length/checksum) as answer to command {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, request.GetCmd());
				return false;
			}
			int data_offset = GetDataOffset();
			if (GetCmd() != request.GetCmd() || GetDataLength() < 1)
			{
				ErrorLog.WriteLog("{0}.{1}(): answer command {2} to request {3}", GetType().Name, MethodBase.GetCurrentMethod().Name, GetCmd(), request.GetCmd());
				return false;
			}
			status = m_buffer[data_offset];
			if (request.HasSubCommand() && (GetDataLength() < 2 || m_buffer[data_offset + 1] != request.m_buffer[request.GetDataOffset()]))
			{
				ErrorLog.WriteLog("{0}.{1}(): answer to command {2} lacks its sub-command", GetType().Name, MethodBase.GetCurrentMethod().Name, request.GetCmd());
				return false;
			}
			return status == StatusOk;
		}

		/// <summary>A reader over the answer data behind the status (and sub-command) bytes.</summary>
		internal BinaryFrameReader GetAnswerReader()
		{
			int skip = HasSubCommand() ? 2 : 1;
			return new BinaryFrameReader(m_buffer, GetDataOffset() + skip, GetDataOffset() + GetDataLength());
		}

		#region sending and receiving over a connection
		/// <summary>
		/// Reads one frame from the connection: the header, then the rest it announces; checks the
		/// header check before trusting the length. Returns null (and logs) on a short, garbled or
		/// foreign frame.
		/// </summary>
		public static BinaryFrame ReadFrame(IConnection connection)
		{
			byte[] header = new byte[11];
			uint offset = 0;
			if (!connection.Read(header, 10, ref offset))
			{
				ErrorLog.WriteLog("BinaryFrame.ReadFrame(): no answer ({0} {1})", connection.LastErrorCode, connection.LastErrorDetail);
				return null;
			}
			if (header[0] != (byte)ProtocolChars.SOH || (header[1] != VersionShort && header[1] != VersionLong))
			{
				ErrorLog.WriteLog("BinaryFrame.ReadFrame(): no frame start (SOH/version) in answer");
				connection.ReadJunk("BinaryFrame.ReadFrame");
				return null;
			}
			bool is_new_frame = header[1] == VersionLong;
			int header_len = HeaderLength(is_new_frame);
			if (is_new_frame && !connection.Read(header, 1, ref offset))
			{
				return null;
			}
			if (Crc16(header, 0, header_len - 2) != BitConverter.ToUInt16(header, header_len - 2))
			{
				ErrorLog.WriteLog("BinaryFrame.ReadFrame(): header check wrong - answer refused");
				connection.ReadJunk("BinaryFrame.ReadFrame");
				return null;
			}
			int data_len = is_new_frame ? BitConverter.ToUInt16(header, 6) : header[6];
			byte[] frame = new byte[header_len + data_len + 2];
			Buffer.BlockCopy(header, 0, frame, 0, header_len);
			if (!connection.Read(frame, (uint)(data_len + 2), ref offset))
			{
				ErrorLog.WriteLog("BinaryFrame.ReadFrame(): answer cut short after {0} of {1} bytes", offset, frame.Length);
				return null;
			}
			BinaryFrame answer = new BinaryFrame(frame, is_new_frame);
			if (!answer.IsValid())
			{
				ErrorLog.WriteLog("BinaryFrame.ReadFrame(): frame check wrong - answer refused");
				return null;
			}
			return answer;
		}

		/// <summary>
		/// Sends this request (after dropping stale input) and returns the device's answer when it is
		/// valid and done (status 0); otherwise null with error set.
		/// </summary>
		public BinaryFrame Transceive(IConnection connection, out string error)
		{
			error = null;
			if (connection == null)
			{
				error = "no connection";
				return null;
			}
			connection.ReadJunk(GetType().Name);
			if (!connection.Write(m_buffer, 0, (uint)m_total_length))
			{
				error = String.Format("write failed: {0} {1}", connection.LastErrorCode, connection.LastErrorDetail);
				return null;
			}
			BinaryFrame answer = ReadFrame(connection);
			byte status;
			if (answer == null)
			{
				error = String.Format("no valid answer to command {0}", GetCmd());
				return null;
			}
			if (!answer.IsAnswerTo(this, out status))
			{
				error = String.Format("command {0} refused by device (status {1})", GetCmd(), status);
				return null;
			}
			return answer;
		}
		#endregion

		#region answers parsed by 002 (UDP server, USB monitor)
		/// <summary>
		/// Answer to GetIPConfigRequest: MAC(6), ipv6 flag, dhcp flag, ip, gateway, mask, dns1, dns2
		/// (4 or 16 bytes each, gateway before mask as in SetIPConfigRequest), device UDP, PC UDP and
		/// device TCP port.
		/// </summary>
		public bool ParseGetIPConfigResponse(out ulong mac, out bool dhcp, out IPAddress ip, out IPAddress mask, out IPAddress gw, out IPAddress dns1, out IPAddress dns2,
											 out ushort dev_udp_port, out ushort pc_udp_port, out ushort dev_tcp_port)
		{
			mac = 0; dhcp = false; ip = mask = gw = dns1 = dns2 = IPAddress.None;
			dev_udp_port = pc_udp_port = dev_tcp_port = 0;
			try
			{
				if (!IsValid() || GetCmd() != 30 || GetDataLength() < 1 || m_buffer[GetDataOffset()] != StatusOk)
				{
					return false;
				}
				BinaryFrameReader r = GetAnswerReader();
				mac = r.Mac();
				bool ipv6 = r.Byte() != 0;
				dhcp = r.Byte() != 0;
				int addr_len = ipv6 ? 16 : 4;
				ip = r.Address(addr_len); gw = r.Address(addr_len); mask = r.Address(addr_len);
				dns1 = r.Address(addr_len); dns2 = r.Address(addr_len);
				dev_udp_port = r.UInt16(); pc_udp_port = r.UInt16(); dev_tcp_port = r.UInt16();
				return true;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): answer too short - {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Answer to SetIPConfigRequest: status, MAC(6). mac is filled whenever the frame is valid,
		/// also when the device refused the settings (then false).
		/// </summary>
		public bool ParseSetIPConfigResponse(out ulong mac)
		{
			mac = 0;
			if (!IsValid() || GetCmd() != 31 || GetDataLength() < 7)
			{
				return false;
			}
			mac = GetAnswerReader().Mac();
			return m_buffer[GetDataOffset()] == StatusOk;
		}

		/// <summary>Answer to GetDeviceInfoMacAndCRCRequest (49/96): device specific id (8), configuration CRC (2).</summary>
		public bool ParseGetDeviceInfoMacAndCRCResponse(out ulong device_specific_id, out ushort config_crc)
		{
			device_specific_id = 0;
			config_crc = 0;
			int offset = GetDataOffset();
			if (!IsValid() || GetCmd() != 49 || GetDataLength() < 12 || m_buffer[offset] != StatusOk || m_buffer[offset + 1] != 96)
			{
				return false;
			}
			BinaryFrameReader r = GetAnswerReader();
			device_specific_id = r.UInt64();
			config_crc = r.UInt16();
			return true;
		}
		#endregion

		/// <summary>Calibration values sent with SetCalValuesRequest.</summary>
		[Serializable]
		public class CalValueList : List<CalValue>
		{
		}

		/// <summary>One calibration value: id, data type and value (BinaryFrameValueFormatter).</summary>
		[Serializable]
		public class CalValue
		{
			public byte Id { get; set; }
			public byte DataType { get; set; }
			public double Value { get; set; }

			public void WriteToBuffer(byte[] buf, ref int index)
			{
				buf[index++] = Id;
				buf[index++] = DataType;
				if (!new BinaryFrameValueFormatter().WriteValue(DataType, buf, ref index, Value))
				{
					throw new SmartGraphException("Buffer Error");
				}
			}
		}
	}

	/// <summary>Reads the fields of an answer in order; throws when the answer is shorter than its fields.</summary>
	internal class BinaryFrameReader
	{
		private readonly byte[] m_buf;
		private int m_pos;
		private readonly int m_end;

		public BinaryFrameReader(byte[] buf, int start, int end)
		{
			m_buf = buf;
			m_pos = start;
			m_end = end;
		}

		private int Take(int n)
		{
			if (m_pos + n > m_end)
			{
				throw new SmartGraphException("answer shorter than its fields");
			}
			int at = m_pos;
			m_pos += n;
			return at;
		}

		public byte Byte() { return m_buf[Take(1)]; }
		public bool Bool() { return m_buf[Take(1)] != 0; }
		public ushort UInt16() { return BitConverter.ToUInt16(m_buf, Take(2)); }
		public short Int16() { return BitConverter.ToInt16(m_buf, Take(2)); }
		public uint UInt32() { return BitConverter.ToUInt32(m_buf, Take(4)); }
		public ulong UInt64() { return BitConverter.ToUInt64(m_buf, Take(8)); }
		public double Double() { return BitConverter.ToDouble(m_buf, Take(8)); }

		public byte[] Bytes(int n)
		{
			byte[] b = new byte[n];
			Buffer.BlockCopy(m_buf, Take(n), b, 0, n);
			return b;
		}

		/// <summary>A 6-byte MAC address as the low 48 bits of a ulong.</summary>
		public ulong Mac()
		{
			byte[] b = new byte[8];
			Buffer.BlockCopy(m_buf, Take(6), b, 0, 6);
			return BitConverter.ToUInt64(b, 0);
		}

		public IPAddress Address(int len)
		{
			return new IPAddress(Bytes(len));
		}

		/// <summary>A value written by BinaryFrameValueFormatter for data_type.</summary>
		public double Value(byte data_type)
		{
			double v;
			int index = m_pos;
			if (!new BinaryFrameValueFormatter().ReadValue(data_type, m_buf, ref index, out v) || index > m_end)
			{
				throw new SmartGraphException(String.Format("value of data type {0} not readable", data_type));
			}
			m_pos = index;
			return v;
		}

		/// <summary>An 80-byte UTF-16LE label, up to its first NUL.</summary>
		public string Label()
		{
			return Encoding.Unicode.GetString(m_buf, Take(80), 80).Split('\0')[0];
		}

		/// <summary>A length byte and that many bytes of UTF-8.</summary>
		public string Text()
		{
			int n = Byte();
			return Encoding.UTF8.GetString(m_buf, Take(n), n);
		}
	}
}
