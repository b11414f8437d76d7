using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation
{
	/// <summary>
	/// Serial logger (RS-232). Its configuration is its EEPROM image, read and written with the
	/// EEPROM requests (52/53) in blocks; clock, reset, values and store use the addressed frames.
	/// Plain LoggerDevice objects only ask a serial device for its id and type (GetDeviceId); the
	/// logger classes derive from it. EEPROM layout (94 bytes, the same in the stand-in device):
	///   0 type code (5 = 2C, 40 = 4C, 50 = A1-SDI) | 1-8 device specific id | 9 software version
	///   10 hardware revision | 11 EE version | 12-13 month/year (YYMM) | 14-15 serial number
	///   16-39 device name (ASCII, 24 bytes) | 40-63 reserved ("ProfI" ends at 64)
	///   64-67 sample interval (s) | 68-71 store interval (samples) | 72 store active | 73 channel count
	///   74 + 4*i: sensor PCB, then what the channel's ParseFromBuffer/WriteToBuffer read and write
	///   (sensor type, storage mode, alarm mode) | 90-93 reserved
	/// A logger reports a channel's value as its raw 16-bit reading (data type 0); the channel
	/// scales it into its range (ILoggerSensorChannel.AddLoggerFormatedValue).
	/// </summary>
	[Serializable]
	public class LoggerDevice : Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation.Device
	{
		public const string DIR_NAME = "Logger";
		protected const int NameOffset = 16;
		protected const int NameLength = 24;
		protected const int OperationalOffset = 64;
		protected const int ChannelOffset = 74;
		protected const int ChannelRecordLength = 4;

		protected int m_tfer_blocklen = 64;
		protected int m_data_blocklen = 64;
		protected int m_valid_ee_data_len = 94;
		protected ushort m_logger_type = 0;
		/// <summary>The EEPROM image as last read from or written to the device.</summary>
		protected byte[] m_ee_image;

		public LoggerDevice(IDeviceSettings device_settings)
			: base(device_settings, new DeviceConfigData())
		{
			IsLoggerDeviceFamily = true;
			SupportsSerialConnection = true;
			SerialConfigSupported = true;
			BinaryDeviceConfigSupported = true;
			MaxDeviceNameLength = NameLength;
			RestrictDefaultTempChannels = true;
		}

		public override DeviceTypeEnum DeviceType
		{
			get { return DeviceTypeEnum.LoggerDevice; }
		}

		public override string TypeDescription()
		{
			return TransLator.TransLate("DEVICE_TYPE_LOGGER", "<Logger>");
		}

		public override string DirectoryName()
		{
			return DIR_NAME;
		}

		public override ISensorChannel NewSensorChannel()
		{
			return new LoggerSensorChannel();
		}

		/// <summary>Reads the device specific id and the logger type code from the head of the EEPROM.</summary>
		public bool GetDeviceId(IConnection connection, ref ulong device_specific_id, ref ushort device_type)
		{
			ResetError();
			byte[] head = ReadEEProm(connection, 0, 9, m_tfer_blocklen);
			if (head == null)
			{
				return false;
			}
			device_type = head[0];
			device_specific_id = BitConverter.ToUInt64(head, 1);
			return true;
		}

		/// <summary>Writes image[from .. to) to the EEPROM in blocks of m_data_blocklen.</summary>
		protected bool WriteEEProm(IConnection connection, byte[] image, int from, int to)
		{
			for (int offset = from; offset < to; offset += m_data_blocklen)
			{
				byte len = (byte)Math.Min(m_data_blocklen, to - offset);
				if (Request(connection, new WriteEEPromRequest((uint)offset, len, image, offset)) == null)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Takes identity, settings and channels from an EEPROM image (layout above). Channels get
		/// numbers 1..n in EEPROM order; sensor type 0 marks an inactive channel.
		/// </summary>
		public bool CreateFromBuffer(byte[] blob)
		{
			if (blob == null || blob.Length < ChannelOffset)
			{
				SetError(SG3ErrorCodeEnum.ErrorFileCorrupt, "logger EEPROM image too short");
				return false;
			}
			if (m_logger_type != 0 && blob[0] != m_logger_type)
			{
				SetError(SG3ErrorCodeEnum.ErrorWrongDevice, String.Format("logger type {0} instead of {1}", blob[0], m_logger_type));
				return false;
			}
			DeviceConfigData cfg = (DeviceConfigData)ConfigData;
			cfg.DeviceSpecificId = BitConverter.ToUInt64(blob, 1);
			cfg.SoftwareVersion = blob[9];
			cfg.HardwareRevision = blob[10];
			cfg.CircuitDiagramRevision = blob[10];
			cfg.EEVersion = blob[11];
			cfg.MonthYear = BitConverter.ToUInt16(blob, 12);
			cfg.SerialNr = BitConverter.ToUInt16(blob, 14);
			cfg.EESize = (uint)m_valid_ee_data_len;
			cfg.ConfigCRC = BinaryFrame.Crc16(blob, 0, Math.Min(blob.Length, m_valid_ee_data_len));
			cfg.CurrentValues.DeviceName = Encoding.ASCII.GetString(blob, NameOffset, NameLength).Split('\0')[0];
			cfg.CurrentValues.SampleInterval = BitConverter.ToUInt32(blob, OperationalOffset);
			cfg.CurrentValues.StoreInterval = BitConverter.ToUInt32(blob, OperationalOffset + 4);
			cfg.StoreActive = blob[72] != 0;
			int count = Math.Min((int)blob[73], 4);
			SensorList.Clear();
			for (int i = 0; i < count && ChannelOffset + ChannelRecordLength * (i + 1) <= blob.Length; i++)
			{
				ILoggerSensorChannel channel = (ILoggerSensorChannel)NewSensorChannel();
				ushort offset = (ushort)(ChannelOffset + ChannelRecordLength * i + 1);
				if (!channel.ParseFromBuffer(blob[ChannelOffset + ChannelRecordLength * i], blob, ref offset))
				{
					SetError(SG3ErrorCodeEnum.ErrorFileCorrupt, String.Format("channel {0} of the logger image not readable", i + 1));
					return false;
				}
				channel.ChannelNr = (ushort)(i + 1);
				channel.ChannelGroupId = (uint)(i + 1);
				channel.IsActive = channel.IsConfigActive = channel.EditedIsActive = channel.LoggerSTypeInfo.LoggerSTypeEnum != LoggerSensorTypeEnum.SensorTypeInactive;
				SensorList.Add(channel);
			}
			m_ee_image = (byte[])blob.Clone();
			cfg.SetEditedValues();
			return true;
		}

		public override bool ReadDeviceConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, ISG3DataSource data_source, IProtocolManager protocol_manager, IConnection connection)
		{
			ResetError();
			SetStatus(client, device_status_sender, DeviceStatusEnum.StatusReadingConfig, 0.0);
			byte[] image = ReadEEProm(connection, 0, m_valid_ee_data_len, m_tfer_blocklen);
			bool ok = image != null && CreateFromBuffer(image);
			if (protocol_manager != null)
			{
				protocol_manager.AddEvent(client, !ok, ElementTypeEnum.Device, SG3DeviceId, ok ? EventTypeEnum.DeviceConfigRead : EventTypeEnum.DeviceReadConfigError,
										  ok ? SG3ErrorCodeEnum.NoError : LastSG3ErrorCode, DeviceDisplayName, LastErrorDetail, false, true);
			}
			SetStatus(client, device_status_sender, ok ? DeviceStatusEnum.StatusIdle : DeviceStatusEnum.StatusDeviceError, 0.0);
			return ok;
		}

		/// <summary>Writes the edited name, intervals, store flag and channel settings into the EEPROM's name and operational areas.</summary>
		public override bool WriteDeviceConfig(ISG3GuiClient client, IConnection connection)
		{
			ResetError();
			if (!CanWriteConfig)
			{
				return NotSupported("writing the configuration");
			}
			// a device rebuilt from the data store holds no image: the device's own is the base
			if (m_ee_image == null && (m_ee_image = ReadEEProm(connection, 0, m_valid_ee_data_len, m_tfer_blocklen)) == null)
			{
				return false;
			}
			DeviceConfigData cfg = (DeviceConfigData)ConfigData;
			byte[] image = (byte[])m_ee_image.Clone();
			byte[] name = new byte[NameLength];
			byte[] text = Encoding.ASCII.GetBytes(cfg.EditedValues.DeviceName ?? "");
			Buffer.BlockCopy(text, 0, name, 0, Math.Min(NameLength, text.Length));
			Buffer.BlockCopy(name, 0, image, NameOffset, NameLength);
			Buffer.BlockCopy(BitConverter.GetBytes(cfg.EditedValues.SampleInterval), 0, image, OperationalOffset, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(cfg.EditedValues.StoreInterval), 0, image, OperationalOffset + 4, 4);
			image[72] = (byte)(cfg.EditedStoreActive ? 1 : 0);
			int i = 0;
			foreach (ILoggerSensorChannel channel in SensorList.OfType<ILoggerSensorChannel>().OrderBy(c => c.ChannelNr))
			{
				ushort offset = (ushort)(ChannelOffset + ChannelRecordLength * i + 1);
				if (!channel.WriteToBuffer(image, ref offset, channel.ChannelStorageMode))
				{
					SetError(SG3ErrorCodeEnum.ErrorDeviceCommError, String.Format("channel {0} not writable", channel.ChannelNr));
					return false;
				}
				i++;
			}
			if (!WriteEEProm(connection, image, NameOffset, m_valid_ee_data_len))
			{
				return false;
			}
			m_ee_image = image;
			cfg.SetChangedValues();
			cfg.ConfigCRC = BinaryFrame.Crc16(image, 0, m_valid_ee_data_len);
			foreach (ISensorChannel channel in SensorList)
			{
				channel.SetChangedValues();
			}
			return true;
		}

		public override bool ReadBinaryConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, IConnection connection, IBinaryDeviceConfigFile config_file)
		{
			ResetError();
			byte[] image = ReadEEProm(connection, 0, m_valid_ee_data_len, m_tfer_blocklen);
			if (image == null)
			{
				return false;
			}
			config_file.ConfigData = image;
			config_file.ProjectNr = m_logger_type;
			config_file.DeviceVariety = (uint)ConfigData.DeviceVariety;
			config_file.SoftwareVersion = ConfigData.SoftwareVersion;
			return true;
		}

		/// <summary>Writes a saved image of the same logger type; the identity bytes (0-15) of this logger are kept.</summary>
		public override bool WriteBinaryConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, IConnection connection, IBinaryDeviceConfigFile config_file)
		{
			ResetError();
			if (!CanWriteConfig)
			{
				return NotSupported("writing the configuration");
			}
			byte[] image = config_file.ConfigData;
			if (image == null || image.Length < m_valid_ee_data_len || image[0] != m_logger_type || config_file.ProjectNr != m_logger_type)
			{
				SetError(SG3ErrorCodeEnum.ErrorWrongDevice, "binary configuration of another logger type");
				return false;
			}
			if (!WriteEEProm(connection, image, NameOffset, m_valid_ee_data_len))
			{
				return false;
			}
			byte[] read_back = ReadEEProm(connection, 0, m_valid_ee_data_len, m_tfer_blocklen);
			return read_back != null && CreateFromBuffer(read_back);
		}

		/// <summary>Loggers send raw 16-bit readings, which the logger channel scales.</summary>
		protected override void AddDeviceValue(ISensorChannel channel, double value, byte error_code, DateTimeOffset meas_time, DateTime poll_start)
		{
			ILoggerSensorChannel logger_channel = channel as ILoggerSensorChannel;
			if (logger_channel == null || value < 0 || value > ushort.MaxValue)
			{
				ErrorLog.WriteLog("{0}.{1}(): raw value {2} for channel {3} dropped", GetType().Name, MethodBase.GetCurrentMethod().Name, value, channel.ChannelNr);
				return;
			}
			logger_channel.AddLoggerFormatedValue((ushort)value, meas_time.UtcDateTime, poll_start);
		}
	}
}
