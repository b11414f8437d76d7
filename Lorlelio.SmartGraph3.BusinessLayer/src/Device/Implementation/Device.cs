/*
 * Base class that every device type derives from. Derived constructors first set the capability
 * flags; each public operation then calls ResetError, checks its flag, and exchanges frames
 * through Request and ParseAnswer. Those two record the last error code and detail, so a false
 * result can be explained afterwards. The class also keeps the sensor list and config data,
 * publishes status through SetStatus, and saves or loads the device folder. Device.ini is written
 * first, and the channels are then handed to the data source. AbortDeviceAction can be called from
 * another thread; it only stops the loops in GetStoredData and UpdateFirmware.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Lorlelio.Tools.IniFile;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
	/// <summary>
	/// Common base of every device class: identity, capabilities (set by the constructors of the
	/// device classes), status, the device directory (Device.ini + channel folders through the data
	/// source) and the operations shared by all devices that speak the binary frames (BinaryFrame):
	/// clock, reset, clear store, current and stored values, firmware update. The device classes add
	/// the reading and writing of their configuration.
	/// </summary>
	[Serializable]
	public abstract class Device : IDevice
	{
		/// <summary>Prefix of every device folder below a device type folder (DeviceFactory scans for it).</summary>
		public const string DeviceDirPrefix = "Device_";
		/// <summary>
		/// Device.ini holds DeviceType, SG3DeviceId and SG3DeviceNr in the "Device" section, next
		/// to what ConfigData writes; poll parameters go to the separate PollParams.ini.
		/// </summary>
		protected const string DeviceIniName = "Device.ini";
		protected const string PollIniName = "PollParams.ini";
		protected const string DeviceSection = "Device";

		/// <summary>
		/// Set by AbortDeviceAction and read between frames. Volatile so that a running loop sees a
		/// write made on another thread. Not serialized, so a deserialized copy starts with false.
		/// </summary>
		[NonSerialized]
		private volatile bool m_abort;
		/// <summary>Bus address of the device (to-address of the addressed requests; 0 = the device on the link).</summary>
		protected ushort m_bus_addr = BinaryFrame.DefaultAddress;
		/// <summary>Own address of the PC (from-address).</summary>
		protected ushort m_pc_addr = 0;
		/// <summary>
		/// Written by SetError and cleared by ResetError. Callers read it through LastErrorDetail
		/// and LastSG3ErrorCode after an operation returns false.
		/// </summary>
		private string m_last_error_detail = "";
		private SG3ErrorCodeEnum m_last_error = SG3ErrorCodeEnum.NoError;
		/// <summary>
		/// Created once here; SensorList has no setter, so this object is the one every operation
		/// reads channels from.
		/// </summary>
		private ISensorChannelList m_sensor_list = new SensorChannelList();

		protected Device(IDeviceSettings device_settings, IDeviceConfigData config_data)
		{
			// DefaultName, SetStatus and the directory methods dereference ConfigData without a
			// check, so the derived class passes a non-null object.
			ConfigData = config_data;
			Status = new DeviceStatus();
			// These are defaults only: the base constructor runs before the derived one, so a
			// device class can overwrite any of them. For example, CanReportValues stays true
			// unless the device class clears it.
			MaxDeviceNameLength = 40;
			SupportsSerialConnection = false;
			CanReportValues = true;
		}

		#region identity and capabilities
		public abstract DeviceTypeEnum DeviceType { get; }
		public abstract string TypeDescription();
		public abstract string DirectoryName();
		public abstract ISensorChannel NewSensorChannel();

		public bool IsLoggerDeviceFamily { get; protected set; }
		public bool IsLoggerNGDeviceFamily { get; protected set; }
		public bool IsHandheldNGDeviceFamily { get; protected set; }
		/// <summary>
		/// Derived rather than stored. LoggerNGDevice sets IsLoggerNGDeviceFamily, so it counts as
		/// NG.
		/// </summary>
		public bool IsNGDeviceFamily { get { return IsLoggerNGDeviceFamily || IsHandheldNGDeviceFamily; } }
		public bool DeviceLabelSupported { get; protected set; }
		public bool StoreActiveSupported { get; protected set; }
		public bool StoreParamsSupported { get; protected set; }
		public bool DeviceButtonDisabledSupported { get; protected set; }
		public bool SpeakerDisabledSupported { get; protected set; }
		public bool DeviceAltitudeSupported { get; protected set; }
		public bool LicenseSupported { get; protected set; }
		public bool ExtSensorConfigSupported { get; protected set; }
		public bool ChannelStoreActiveSupported { get; protected set; }
		public bool ChGroupDisplayLineSupported { get; protected set; }
		public bool ChGroupAlarmSettingsSupported { get; protected set; }
		public bool ChGroupUserOffsetSupported { get; protected set; }
		public bool ChannelGroupLabelSupported { get; protected set; }
		public ushort MaxActiveChannels { get; protected set; }
		public bool CanWriteConfig { get; protected set; }
		public bool CanSetClock { get; protected set; }
		public bool CanReset { get; protected set; }
		public bool CanReportValues { get; protected set; }
		public bool CanUpdateFirmware { get; protected set; }
		public bool CanUpgradeLicense { get; protected set; }
		public bool DeviceSupportsCurrentDataMC { get; protected set; }
		public bool CanStoreValues { get; protected set; }
		public bool StoresSnapShots { get; protected set; }
		public bool ActChannelSupported { get; protected set; }
		public bool SupportsNetworkConnection { get; protected set; }
		public bool SupportsUSBConnection { get; protected set; }
		public bool SupportsSerialConnection { get; protected set; }
		public bool IPConfigSupported { get; protected set; }
		public bool SerialConfigSupported { get; protected set; }
		public bool BinaryDeviceConfigSupported { get; protected set; }
		public bool RestrictDefaultTempChannels { get; protected set; }
		public int MaxDeviceNameLength { get; protected set; }
		public double LocalAltitudeMax { get; protected set; }
		public double LocalAltitudeMin { get; protected set; }

		public ushort PollErrorCounter { get; set; }
		public ulong SG3DeviceNr { get; set; }
		public Guid SG3DeviceId { get; set; }
		public IDeviceConfigData ConfigData { get; protected set; }
		public IDeviceStatus Status { get; set; }

		public ISensorChannelList SensorList
		{
			get { return m_sensor_list; }
		}

		public string LastErrorDetail
		{
			get { return m_last_error_detail; }
		}

		public SG3ErrorCodeEnum LastSG3ErrorCode
		{
			get { return m_last_error; }
		}

		public string DeviceDisplayName
		{
			// A null or empty name falls back to DefaultName. For example, a type description
			// "Logger NG" and DeviceSpecificId 12345 give "Logger NG 12345".
			get { return String.IsNullOrEmpty(ConfigData.DeviceName) ? DefaultName() : ConfigData.DeviceName; }
		}

		public string DeviceDisplayDescription
		{
			get { return ConfigData.DeviceDescription ?? ""; }
		}

		public virtual string DefaultName()
		{
			return String.Format("{0} {1}", TypeDescription(), ConfigData.DeviceSpecificId);
		}

		public override string ToString()
		{
			return String.Format("{0} '{1}' (id {2}, nr {3})", TypeDescription(), DeviceDisplayName, ConfigData.DeviceSpecificId, SG3DeviceNr);
		}

		public bool Equals(IDevice other)
		{
			// Identity is device type plus SG3DeviceNr only: two objects with different names or
			// configurations but the same type and number are equal.
			return other != null && other.DeviceType == DeviceType && other.SG3DeviceNr == SG3DeviceNr;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as IDevice);
		}

		public override int GetHashCode()
		{
			// Built from the same two values as Equals, so equal devices always hash alike.
			return ((int)DeviceType * 397) ^ SG3DeviceNr.GetHashCode();
		}

		/// <summary>
		/// True when comp_dev's configuration differs from this one's (type, id, configuration CRC,
		/// settings, or the channels and their groups).
		/// </summary>
		public virtual bool CompareToDevice(IDevice comp_dev)
		{
			// The result means "differs", so a missing device or another type or DeviceSpecificId
			// counts as a difference without building any signature.
			if (comp_dev == null || comp_dev.DeviceType != DeviceType || comp_dev.ConfigData.DeviceSpecificId != ConfigData.DeviceSpecificId)
			{
				return true;
			}
			return ConfigSignature(this) != ConfigSignature(comp_dev);
		}

		private static string ConfigSignature(IDevice dev)
		{
			IDeviceConfigData c = dev.ConfigData;
			StringBuilder sb = new StringBuilder();
			// The device-level fields come first, joined with '|', followed by the channel count.
			// Any change in CRC, name, intervals, store flag, version, altitude or number of
			// channels changes the string.
			sb.AppendFormat("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}", c.ConfigCRC, c.DeviceName, c.SampleInterval, c.StoreInterval, c.StoreActive, c.SoftwareVersion, c.LocalAltitude, dev.SensorList.Count);
			// Sorting by ChannelNr makes the signature independent of the list order. Group data
			// is appended only for channels that have it.
			foreach (ISensorChannel ch in dev.SensorList.OrderBy(x => x.ChannelNr))
			{
				sb.AppendFormat("|{0}:{1}:{2}:{3}:{4}", ch.ChannelNr, ch.ChannelGroupId, ch.IsConfigActive, ch.ValMin, ch.ValMax);
				if (ch.ChannelGroupConfigData != null)
				{
					ISensorChannelGroupConfigData g = ch.ChannelGroupConfigData;
					sb.AppendFormat(":{0}:{1}:{2}:{3}:{4}:{5}", g.SensorName, g.AlarmActive, g.AlarmMin, g.AlarmMax, g.AlarmHyst, g.ValOffset);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Copies only the values that live outside the stored configuration (id, number, poll
		/// error counter), so a freshly read device keeps its identity; a null source changes
		/// nothing.
		/// </summary>
		public virtual void CopyNonStoredAttributes(IDevice source)
		{
			if (source == null)
			{
				return;
			}
			SG3DeviceId = source.SG3DeviceId;
			SG3DeviceNr = source.SG3DeviceNr;
			PollErrorCounter = source.PollErrorCounter;
			ConfigData.CopyNonStoredAttributes(source.ConfigData);
		}
		#endregion

		#region status and errors
		public void SetStatus(ISG3GuiClient client, IDeviceStatusSender device_status_sender, DeviceStatusEnum status_enum, double percent_complete = 0.0)
		{
			// Keeps the current NextAutopollTime, or DateTime.MinValue when there is no status
			// yet, so a progress update does not lose the planned poll.
			SetStatus(client, device_status_sender, status_enum, percent_complete, Status != null ? Status.NextAutopollTime : DateTime.MinValue);
		}

		public void SetStatus(ISG3GuiClient client, IDeviceStatusSender device_status_sender, DeviceStatusEnum status_enum, DateTime next_poll_time)
		{
			// The poll-time overload always reports 0 percent.
			SetStatus(client, device_status_sender, status_enum, 0.0, next_poll_time);
		}

		private void SetStatus(ISG3GuiClient client, IDeviceStatusSender device_status_sender, DeviceStatusEnum status_enum, double percent_complete, DateTime next_poll_time)
		{
			// A new status object replaces the old one instead of changing it, so a status already
			// handed to a sender is not altered later. StatusDateTime is local time.
			IDeviceStatus status = new DeviceStatus();
			status.DeviceSpecificId = ConfigData.DeviceSpecificId;
			status.StatusDateTime = DateTime.Now;
			status.StatusEnum = status_enum;
			status.PercentComplete = percent_complete;
			status.NextAutopollTime = next_poll_time;
			Status = status;
			if (device_status_sender != null)
			{
				device_status_sender.InvokeDeviceStatusChange(this, client, SG3DeviceId, status, ConfigData.AutoPollActive);
			}
		}

		/// <summary>
		/// The fields are overwritten on every call, but only a real error is logged. A null detail
		/// becomes "".
		/// </summary>
		protected void SetError(SG3ErrorCodeEnum error, string detail)
		{
			m_last_error = error;
			m_last_error_detail = detail ?? "";
			if (error != SG3ErrorCodeEnum.NoError)
			{
				ErrorLog.WriteLog("{0}.{1}(): {2} - {3}", GetType().Name, "SetError", error, detail);
			}
		}

		protected void ResetError()
		{
			// Also clears the abort flag. Each operation calls this first, so an abort requested
			// between operations has no effect, and one requested during an operation stops only
			// that operation.
			m_last_error = SG3ErrorCodeEnum.NoError;
			m_last_error_detail = "";
			m_abort = false;
		}

		public void AbortDeviceAction()
		{
			m_abort = true;
		}

		protected bool AbortRequested
		{
			get { return m_abort; }
		}

		/// <summary>Sends request and returns the device's valid, done answer; otherwise null with the error set.</summary>
		protected BinaryFrame Request(IConnection connection, BinaryFrame request)
		{
			// A missing connection becomes an error code rather than an exception.
			if (connection == null)
			{
				SetError(SG3ErrorCodeEnum.ErrorNoConnectionObject, "no connection");
				return null;
			}
			string error;
			// Transceive returns null on failure and explains why in error. The detail is prefixed
			// with the request class, as in "GetTimeRequest: <error>".
			BinaryFrame answer = request.Transceive(connection, out error);
			if (answer == null)
			{
				SetError(SG3ErrorCodeEnum.ErrorDeviceCommError, String.Format("{0}: {1}", request.GetType().Name, error));
			}
			return answer;
		}

		/// <summary>Runs the reading of an answer; a too short answer is turned into a comm error.</summary>
		private protected bool ParseAnswer(BinaryFrame answer, Action<BinaryFrameReader> parse)
		{
			// A null answer means Request has already set the error, so it is not overwritten
			// here.
			if (answer == null)
			{
				return false;
			}
			try
			{
				// Any exception from the parse delegate becomes a comm error naming the command.
				// That covers a reader running past a short answer, or the address check in
				// ReadEEProm. True means the delegate ran to its end.
				parse(answer.GetAnswerReader());
				return true;
			}
			catch (Exception ex)
			{
				SetError(SG3ErrorCodeEnum.ErrorDeviceCommError, String.Format("answer to command {0} not readable: {1}", answer.GetCmd(), ex.Message));
				return false;
			}
		}

		protected bool NotSupported(string what)
		{
			// Returns false so that callers can write "return NotSupported(...)".
			SetError(SG3ErrorCodeEnum.ErrorNotImplemented, String.Format("{0} is not supported by {1}", what, TypeDescription()));
			return false;
		}
		#endregion

		#region device directory
		public string GetDeviceDirectoryName(string parent_dir)
		{
			// The trailing slashes of parent_dir are trimmed, then "Device_" and the number padded
			// to eight digits are appended. For example, "C:\data\" with number 42 gives
			// "C:\data\Device_00000042". A null parent gives "\Device_00000042".
			return String.Format(@"{0}\{1}{2:D8}", (parent_dir ?? "").TrimEnd('\\', '/'), DeviceDirPrefix, SG3DeviceNr);
		}

		private static IniFile OpenIni(string directory_name, string file_name)
		{
			// Unlike GetDeviceDirectoryName, there is no null handling here; directory_name has to
			// be set.
			return new IniFile(String.Format(@"{0}\{1}", directory_name.TrimEnd('\\', '/'), file_name));
		}

		public virtual bool WriteToDirectory(ISG3GuiClient client, IDeviceStatusSender device_status_sender, ISG3DataSource data_source, string directory_name)
		{
			try
			{
				IniFile ini = OpenIni(directory_name, DeviceIniName);
				// The identity keys go first. When ConfigData fails, the channel folders are not
				// written. With no data source, only Device.ini is written and the result is true.
				// Exceptions are logged and give false.
				ini.IniWriteInt32(DeviceSection, "DeviceType", (int)DeviceType);
				ini.IniWriteGuid(DeviceSection, "SG3DeviceId", SG3DeviceId);
				ini.IniWriteUInt64(DeviceSection, "SG3DeviceNr", SG3DeviceNr);
				if (!ConfigData.WriteToIni(ini))
				{
					return false;
				}
				return data_source == null || data_source.SetDeviceSensorChannels(client, directory_name, SensorList);
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
				return false;
			}
		}

		public virtual bool ReadFromDirectory(ISG3DataSource data_source, string directory_name)
		{
			try
			{
				// A folder without Device.ini gives false without a log entry.
				if (!File.Exists(String.Format(@"{0}\{1}", directory_name.TrimEnd('\\', '/'), DeviceIniName)))
				{
					return false;
				}
				IniFile ini = OpenIni(directory_name, DeviceIniName);
				// A Device.ini written for another device type is rejected and logged, so a folder
				// is loaded only into an object of the type that wrote it.
				if (ini.IniReadInt32(DeviceSection, "DeviceType", -1) != (int)DeviceType)
				{
					ErrorLog.WriteLog("{0}.{1}(): {2} holds no {3}", GetType().Name, MethodBase.GetCurrentMethod().Name, directory_name, DeviceType);
					return false;
				}
				// Missing keys leave Guid.Empty and 0.
				SG3DeviceId = ini.IniReadGuid(DeviceSection, "SG3DeviceId", Guid.Empty);
				SG3DeviceNr = ini.IniReadUInt64(DeviceSection, "SG3DeviceNr", 0);
				// The capability flags passed here are already final, because the constructors
				// have run before any call.
				if (!ConfigData.ReadFromIni(ini, CanSetClock, CanStoreValues))
				{
					return false;
				}
				ISensorChannelList list = SensorList;
				// Without a data source, only the device settings are loaded, and the call still
				// succeeds.
				return data_source == null || data_source.GetDeviceSensorChannels(this, directory_name, ref list);
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
				return false;
			}
		}

		/// <summary>
		/// Each of these methods opens its INI file anew and leaves the keys to ConfigData: the
		/// clock and file times go to Device.ini, the poll settings to PollParams.ini.
		/// </summary>
		public void UpdateDeviceLastClockSync(string directory_name)
		{
			ConfigData.UpdateDeviceLastClockSync(OpenIni(directory_name, DeviceIniName));
		}

		public void UpdateDeviceLastFileTime(string directory_name, IDeviceFile device_file)
		{
			ConfigData.UpdateDeviceLastFileTime(OpenIni(directory_name, DeviceIniName), device_file);
		}

		public void WritePollParams(string directory_name)
		{
			ConfigData.WritePollParams(OpenIni(directory_name, PollIniName));
		}

		public void ReadPollParams(string directory_name)
		{
			ConfigData.ReadPollParams(OpenIni(directory_name, PollIniName), CanStoreValues);
		}
		#endregion

		#region operations over the binary frames
		public abstract bool ReadDeviceConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, ISG3DataSource data_source, IProtocolManager protocol_manager, IConnection connection);
		public abstract bool WriteDeviceConfig(ISG3GuiClient client, IConnection connection);
		public abstract bool ReadBinaryConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, IConnection connection, IBinaryDeviceConfigFile config_file);
		public abstract bool WriteBinaryConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, IConnection connection, IBinaryDeviceConfigFile config_file);

		/// <summary>Reads the device clock (GetTimeRequest) as UTC.</summary>
		public bool GetClock(ISG3GuiClient client, IConnection connection, out DateTime device_time_utc)
		{
			// utc32 is filled inside the parse delegate. When the request or parse fails,
			// device_time_utc stays DateTime.MinValue.
			uint utc32 = 0;
			device_time_utc = DateTime.MinValue;
			if (!ParseAnswer(Request(connection, new GetTimeRequest(m_bus_addr, m_pc_addr)), r => { utc32 = r.UInt32(); }))
			{
				return false;
			}
			// The raw counter is turned into a DateTimeOffset by DateTimeCalculator, and only its
			// UTC instant is kept.
			device_time_utc = new DateTimeCalculator().UTC2DateTimeOffset(utc32).UtcDateTime;
			return true;
		}

		/// <summary>Sets the device clock to the PC's time and local offset, then reads it back to check it.</summary>
		public virtual bool SyncClock(ISG3GuiClient client, IConnection connection)
		{
			ResetError();
			if (!CanSetClock)
			{
				return NotSupported("setting the clock");
			}
			DateTime now = DateTime.UtcNow;
			// The offset of the local zone in whole seconds at this instant, including daylight
			// saving. A zone at UTC+1 without daylight saving gives 3600.
			int local_offset = (int)TimeZoneInfo.Local.GetUtcOffset(now).TotalSeconds;
			if (Request(connection, new SetTimeRequest(now, local_offset, m_bus_addr, m_pc_addr)) == null)
			{
				return false;
			}
			DateTime device_time;
			if (!GetClock(client, connection, out device_time))
			{
				return false;
			}
			// The tolerance is 5 seconds either way, measured against a fresh UtcNow, so the time
			// of both round trips counts against it. A device that reads 7 seconds behind fails.
			if (Math.Abs((device_time - DateTime.UtcNow).TotalSeconds) > 5)
			{
				SetError(SG3ErrorCodeEnum.ErrorDeviceCommError, String.Format("device clock reads {0:u} after setting it", device_time));
				return false;
			}
			((DeviceConfigData)ConfigData).LastClockSync = new DateTimeOffset(now);
			// Reached only after the read-back matched. LastClockSync above holds the time that
			// was sent, not the one read back, and it needs ConfigData to be a DeviceConfigData.
			return true;
		}

		public virtual bool Reset(ISG3GuiClient client, IConnection connection)
		{
			ResetError();
			if (!CanReset)
			{
				return NotSupported("reset");
			}
			// Success is any valid answer; its content is not read.
			return Request(connection, new ResetRequest(m_bus_addr, m_pc_addr)) != null;
		}

		public virtual bool ClearDataStore(ISG3GuiClient client, ISG3DataSource data_source, IConnection connection)
		{
			ResetError();
			if (!CanStoreValues)
			{
				return NotSupported("a value store");
			}
			return Request(connection, new ClearDataStoreRequest(m_bus_addr, m_pc_addr)) != null;
		}

		/// <summary>
		/// Adds one value the device sent for channel to the channel's SensorValuesFromDevice.
		/// Logger channels override this to scale their raw values. poll_start is UTC.
		/// </summary>
		protected virtual void AddDeviceValue(ISensorChannel channel, double value, byte error_code, DateTimeOffset meas_time, DateTime poll_start)
		{
			// Stores the value unscaled. poll_start is passed through for overrides.
			SensorValue sensor_value = new SensorValue();
			sensor_value.MeasureDateTimeOffset = meas_time;
			sensor_value.Value = value;
			sensor_value.ErrorCode = error_code;
			channel.SensorValuesFromDevice.Add(sensor_value);
		}

		/// <summary>Reads one value record (channel, data type, value, error code) and adds it to its channel.</summary>
		private bool AddValueRecord(BinaryFrameReader r, DateTimeOffset meas_time, DateTime poll_start)
		{
			// Record layout: UInt16 channel, Byte data type, a value whose width depends on that
			// type, Byte error code. All fields are read before the channel lookup, so the reader
			// stays aligned and later records still parse when the channel is unknown.
			ushort channel_nr = r.UInt16();
			byte data_type = r.Byte();
			double value = r.Value(data_type);
			byte error_code = r.Byte();
			ISensorChannel channel = SensorList.GetSensorByChannelNr(channel_nr);
			if (channel == null)
			{
				ErrorLog.WriteLog("{0}.{1}(): value for unknown channel {2} dropped", GetType().Name, "AddValueRecord", channel_nr);
				// False lets GetStoredData count only values that were kept.
				return false;
			}
			AddDeviceValue(channel, value, error_code, meas_time, poll_start);
			return true;
		}

		/// <summary>
		/// Current values of all active channels, stamped with meas_time: one multi-channel request
		/// where the device has it, else one request per channel.
		/// </summary>
		public virtual bool GetCurrentData(ISG3GuiClient client, IConnection connection, DateTime meas_time)
		{
			ResetError();
			if (!CanReportValues)
			{
				return NotSupported("current values");
			}
			// The stamp takes its offset from meas_time's Kind, with Local or Unspecified read as
			// local. meas_time then becomes UTC for poll_start. For example, 10:00 local at UTC+1
			// gives stamp 10:00+01:00 and meas_time 09:00 UTC.
			DateTimeOffset stamp = new DateTimeOffset(meas_time);
			meas_time = stamp.UtcDateTime;
			if (DeviceSupportsCurrentDataMC)
			{
				// The multi-channel answer has a UInt32 that is skipped, a count byte, then that
				// many records. Records for unknown channels are dropped without failing the call,
				// and the per-channel path below is not run.
				return ParseAnswer(Request(connection, new GetCurrentDataMCRequest(SensorList, m_bus_addr, m_pc_addr)), r =>
				{
					r.UInt32();
					int count = r.Byte();
					for (int i = 0; i < count; i++)
					{
						AddValueRecord(r, stamp, meas_time);
					}
				});
			}
			// A snapshot of the active channels. The first failing channel ends the call with
			// false, but values added for earlier channels stay in their SensorValuesFromDevice.
			foreach (ISensorChannel channel in SensorList.Where(c => c.IsActive).ToList())
			{
				if (!ParseAnswer(Request(connection, new GetCurrentDataSCRequest(channel, m_bus_addr, m_pc_addr)), r => { r.UInt32(); AddValueRecord(r, stamp, meas_time); }))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Fetches the values the device logged since start_date (all of them for DateTime.MinValue),
		/// frame by frame, and saves them through the data source.
		/// </summary>
		public virtual bool GetStoredData(ISG3GuiClient client, IDeviceStatusSender device_status_sender, ISG3DataSource data_source, IProtocolManager protocol_manager, IConnection connection, DateTime start_date)
		{
			ResetError();
			if (!CanStoreValues)
			{
				return NotSupported("a value store");
			}
			DateTimeCalculator dt_cal = new DateTimeCalculator();
			// the device's own time at the start of the poll: values it logs later come with the next poll
			DateTime poll_start;
			// Nothing is requested from the store when the clock cannot be read.
			if (!GetClock(client, connection, out poll_start))
			{
				return false;
			}
			int num_values = 0;
			bool more = false;
			SetStatus(client, device_status_sender, DeviceStatusEnum.StatusReadingData, 0.0);
			// The request carries start_date, DateTime.MinValue as the second date, and the sensor
			// list.
			BinaryFrame answer = Request(connection, new GetStoredDataStartRequest(start_date, DateTime.MinValue, SensorList, m_bus_addr, m_pc_addr));
			while (true)
			{
				// Each frame starts with a "more" flag and a count byte, followed by records that
				// each begin with their own UInt32 time stamp. more is set inside the delegate and
				// tested only after a successful parse.
				bool ok = ParseAnswer(answer, r =>
				{
					more = r.Bool();
					int count = r.Byte();
					for (int i = 0; i < count; i++)
					{
						DateTimeOffset meas_time = dt_cal.UTC2DateTimeOffset(r.UInt32());
						if (AddValueRecord(r, meas_time, poll_start))
						{
							num_values++;
						}
					}
				});
				if (!ok)
				{
					return false;
				}
				if (!more)
				{
					break;
				}
				// The abort is checked only between frames. The device is told to stop with
				// NextFrame(false), whose answer is ignored, and the call ends with error code
				// Unknown.
				if (AbortRequested)
				{
					Request(connection, new GetStoredDataNextFrameRequest(false, m_bus_addr, m_pc_addr));
					SetError(SG3ErrorCodeEnum.Unknown, "stored data transfer aborted");
					return false;
				}
				// The percentage stays 0.0 because the total is not known; each frame only
				// refreshes StatusDateTime.
				SetStatus(client, device_status_sender, DeviceStatusEnum.StatusReadingData, 0.0);
				answer = Request(connection, new GetStoredDataNextFrameRequest(true, m_bus_addr, m_pc_addr));
			}
			ErrorLog.WriteLog("{0}.{1}(): {2} values received from {3}", GetType().Name, MethodBase.GetCurrentMethod().Name, num_values, this);
			// Values are saved only when a data source is given and at least one value was kept.
			// After a failed frame, the return above comes first, so values already added are not
			// saved here.
			if (data_source != null && num_values > 0)
			{
				return data_source.SaveSensorValues(client, this);
			}
			return true;
		}

		/// <summary>Reads length bytes of the EEPROM from address in ReadEEPromRequest blocks of block_len.</summary>
		protected byte[] ReadEEProm(IConnection connection, uint address, int length, int block_len)
		{
			byte[] data = new byte[length];
			// For example, length 300 with block_len 128 reads at offsets 0, 128 and 256 with
			// lengths 128, 128 and 44. block_len has to be between 1 and 255, because the length
			// travels as a byte.
			for (int offset = 0; offset < length; offset += block_len)
			{
				byte len = (byte)Math.Min(block_len, length - offset);
				uint at = address + (uint)offset;
				if (!ParseAnswer(Request(connection, new ReadEEPromRequest(at, len)), r =>
					{
						// The device echoes the address and length. A mismatch throws, ParseAnswer
						// turns it into a comm error, and the whole read returns null.
						if (r.UInt32() != at || r.Byte() != len)
						{
							throw new SmartGraphException("EEPROM answer for another address");
						}
						Buffer.BlockCopy(r.Bytes(len), 0, data, offset, len);
					}))
				{
					return null;
				}
			}
			return data;
		}

		/// <summary>Maximal firmware bytes per data frame: long frames where the device takes them.</summary>
		protected virtual int FirmwareChunkSize
		{
			// An override may return more. Chunks above 253 bytes are sent as long frames in
			// UpdateFirmware.
			get { return 128; }
		}

		public virtual bool UpdateFirmware(ISG3GuiClient client, IDataSource data_source, IDeviceStatusSender device_status_sender, IConnection connection, IFirmwareUpdateFile firmware_update_file)
		{
			ResetError();
			if (!CanUpdateFirmware)
			{
				SetError(SG3ErrorCodeEnum.ErrorFirmwareUpdateNotSupported, TypeDescription());
				return false;
			}
			byte[] data = firmware_update_file.FirmwareData;
			uint size = firmware_update_file.FirmwareSize;
			// FirmwareSize says how many bytes are sent. Data must hold at least that many; extra
			// bytes are ignored.
			if (data == null || data.Length < size)
			{
				SetError(SG3ErrorCodeEnum.ErrorFileCorrupt, "firmware data shorter than its size");
				return false;
			}
			SetStatus(client, device_status_sender, DeviceStatusEnum.StatusUpdatingFirmware, 0.0);
			// The start frame carries size, version, build time stamp and CRC. When it fails, no
			// data frame is sent.
			if (Request(connection, new StartUpdateFirmwareRequest(size, firmware_update_file.SoftwareVersion, firmware_update_file.SoftwareBuildTimestamp, firmware_update_file.FirmwareCRC)) == null)
			{
				return false;
			}
			// For example, size 300 with 128-byte chunks sends 128, 128 and 44 bytes, reporting
			// about 42.7, 85.3 and 100 percent. The abort is checked before each chunk.
			for (uint offset = 0; offset < size; )
			{
				if (AbortRequested)
				{
					SetError(SG3ErrorCodeEnum.Unknown, "firmware update aborted");
					return false;
				}
				int chunk = (int)Math.Min((uint)FirmwareChunkSize, size - offset);
				// Chunks above 253 bytes need the long frame with a ushort length; smaller ones
				// fit the one-byte length of the normal frame.
				BinaryFrame frame = chunk > 253 ? (BinaryFrame)new SendUpdateFirmwareDataRequestLongFrame((ushort)chunk, data, offset)
											   : new SendUpdateFirmwareDataRequest((byte)chunk, data, offset);
				if (Request(connection, frame) == null)
				{
					return false;
				}
				offset += (uint)chunk;
				SetStatus(client, device_status_sender, DeviceStatusEnum.StatusUpdatingFirmware, 100.0 * offset / size);
			}
			if (Request(connection, new EndFirmwareUpdateRequest()) == null)
			{
				return false;
			}
			// Updated in memory only after the end frame was answered; it is not written to
			// Device.ini here.
			ConfigData.SoftwareVersion = firmware_update_file.SoftwareVersion;
			return true;
		}
		#endregion
	}
}
