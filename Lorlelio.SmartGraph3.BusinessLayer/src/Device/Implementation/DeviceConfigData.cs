/*
 * Keeps a device's configuration with two copies of its user-changeable settings: the current
 * copy, as last read or committed, and the edited copy, which holds pending changes. The *Changed
 * properties compare the two field by field. The usual cycle runs like this: ReadFromIni fills the
 * identity and current settings and then calls SetEditedValues so both copies match. Edits go into
 * EditedValues, the change flags report differences, and SetChangedValues commits the edited copy
 * into current before WriteToIni persists it. Poll parameters sit in the same attribute objects
 * but use their own INI section, and InitPollParams, SetPollParams and ReadPollParams set both
 * copies alike so loading them never shows as a change.
 */
using System;
using Lorlelio.Tools.IniFile;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
	/// <summary>
	/// The settings a user can change on a device, kept twice in DeviceConfigData: as last read or
	/// written (CurrentValues) and as edited (EditedValues).
	/// </summary>
	[Serializable]
	public class ChangeableDeviceAttributes : IChangeableDeviceAttributes
	{
		public uint SampleInterval { get; set; }
		public uint StoreInterval { get; set; }
		public bool PreselActive { get; set; }
		public DateTime PreselStartDateTime { get; set; }
		public bool StartStopMode { get; set; }
		public string DeviceName { get; set; }
		public string DeviceDescription { get; set; }
		public bool AutoPollActive { get; set; }
		public TimeIVEnum AutoPollInterval { get; set; }
		public DateTime AutoPollStart { get; set; }
		public DateTime AutoPollEnd { get; set; }
		public bool AutoPollReadStore { get; set; }
		public bool SyncClock { get; set; }
		public TimeIVEnum SyncClockInterval { get; set; }
		public double LocalAltitude { get; set; }

		public ChangeableDeviceAttributes()
		{
			// Only the strings are set here, to empty rather than null; every other field keeps
			// its default (0, false, DateTime.MinValue, the enum's zero value).
			DeviceName = "";
			DeviceDescription = "";
		}

		public ChangeableDeviceAttributes Clone()
		{
			// A shallow copy is enough because every field is a value type or an immutable string,
			// so later edits to the clone never reach the original and the reverse.
			return (ChangeableDeviceAttributes)MemberwiseClone();
		}
	}

	/// <summary>
	/// Configuration data of a device: identity and version fields read from the device, the
	/// changeable settings (current and edited), the poll parameters and the times smartGRAPH keeps.
	/// Stored in the device's Device.ini (section Device) and its poll INI (section Poll).
	/// </summary>
	[Serializable]
	public class DeviceConfigData : IDeviceConfigData
	{
		protected const string Section = "Device";
		protected const string PollSection = "Poll";
		/// <summary>
		/// Neither field is ever null: it starts with a new instance, and both the setters and the
		/// commit or discard methods assign a fresh copy.
		/// </summary>
		private ChangeableDeviceAttributes m_current = new ChangeableDeviceAttributes();
		private ChangeableDeviceAttributes m_edited = new ChangeableDeviceAttributes();

		public DeviceConfigData()
		{
			// Starts both copies with the same poll defaults and with no store reading, so a new
			// object reports no poll change.
			InitPollParams(false);
		}

		public IChangeableDeviceAttributes CurrentValues
		{
			get { return m_current; }
			// Stores a copy, so later changes to the caller's object do not alter this one, and
			// the two copies never share an instance.
			set { m_current = Copy(value); }
		}

		public IChangeableDeviceAttributes EditedValues
		{
			get { return m_edited; }
			set { m_edited = Copy(value); }
		}

		private static ChangeableDeviceAttributes Copy(IChangeableDeviceAttributes src)
		{
			// The concrete class is simply cloned; any other implementation is copied property by
			// property through the interface.
			ChangeableDeviceAttributes c = src as ChangeableDeviceAttributes;
			if (c != null)
			{
				return c.Clone();
			}
			// A null source yields a default instance rather than a null field.
			c = new ChangeableDeviceAttributes();
			if (src != null)
			{
				c.SampleInterval = src.SampleInterval; c.StoreInterval = src.StoreInterval; c.PreselActive = src.PreselActive;
				c.PreselStartDateTime = src.PreselStartDateTime; c.StartStopMode = src.StartStopMode; c.DeviceName = src.DeviceName;
				c.DeviceDescription = src.DeviceDescription; c.AutoPollActive = src.AutoPollActive; c.AutoPollInterval = src.AutoPollInterval;
				c.AutoPollStart = src.AutoPollStart; c.AutoPollEnd = src.AutoPollEnd; c.AutoPollReadStore = src.AutoPollReadStore;
				c.SyncClock = src.SyncClock; c.SyncClockInterval = src.SyncClockInterval; c.LocalAltitude = src.LocalAltitude;
			}
			return c;
		}

		#region identity read from the device
		public ulong DeviceSpecificId { get; set; }
		public ushort SerialNr { get; set; }
		public ushort MonthYear { get; set; }
		public ushort ProjectNumber { get; set; }
		public byte PartsListNr { get; set; }
		public byte CircuitDiagramRevision { get; set; }
		public byte HardwareRevision { get; set; }
		public byte SoftwareVersion { get; set; }
		public byte EEVersion { get; set; }
		public uint EESize { get; set; }
		public ushort ConfigCRC { get; set; }
		public int DeviceVariety { get; set; }
		public string LicenseTypeString { get; set; }
		public bool LicenseTypeChanged { get; set; }

		/// <summary>MonthYear holds YYMM.</summary>
		public ushort Month
		{
			// Example: MonthYear 2407 gives Month 2407 % 100 = 7 and Year 2407 / 100 = 24.
			get { return (ushort)(MonthYear % 100); }
		}

		public ushort Year
		{
			get { return (ushort)(MonthYear / 100); }
		}

		public string YearMonthSerialNumber
		{
			// Example: Year 24, Month 7 and SerialNr 315 format as "2407-00315", padded to two,
			// two and five digits.
			get { return String.Format("{0:D2}{1:D2}-{2:D5}", Year, Month, SerialNr); }
		}
		#endregion

		#region changeable settings
		public uint SampleInterval { get { return m_current.SampleInterval; } }
		public uint StoreInterval { get { return m_current.StoreInterval; } }
		public bool StoreParamsChanged
		{
			// A change to StartStopMode alone also counts as a change to the store parameters.
			get { return m_current.SampleInterval != m_edited.SampleInterval || m_current.StoreInterval != m_edited.StoreInterval || StartStopModeChanged; }
		}
		public bool PreselActive { get { return m_current.PreselActive; } }
		public bool PreselActiveChanged { get { return m_current.PreselActive != m_edited.PreselActive; } }
		public DateTime PreselStartDateTime { get { return m_current.PreselStartDateTime; } }
		public bool PreselDateTimeChanged { get { return m_current.PreselStartDateTime != m_edited.PreselStartDateTime; } }
		public bool StartStopMode { get { return m_current.StartStopMode; } }
		public bool StartStopModeChanged { get { return m_current.StartStopMode != m_edited.StartStopMode; } }
		public string DeviceName { get { return m_current.DeviceName; } }
		public bool DeviceNameChanged { get { return m_current.DeviceName != m_edited.DeviceName; } }
		public string DeviceDescription { get { return m_current.DeviceDescription; } }
		public double LocalAltitude { get { return m_current.LocalAltitude; } }
		public bool LocalAltitudeChanged { get { return m_current.LocalAltitude != m_edited.LocalAltitude; } }

		/// <summary>
		/// StoreActive lives outside the attribute objects, so it has its own edited counterpart
		/// that SetChangedValues and SetEditedValues keep in step.
		/// </summary>
		public bool StoreActive { get; set; }
		public bool EditedStoreActive { get; set; }
		public bool StoreActiveChanged { get { return StoreActive != EditedStoreActive; } }

		public virtual bool ConfigurationDataChanged
		{
			// Leaves out the description and the poll parameters, which only
			// GetStoredConfigChanged covers. LicenseTypeChanged is a flag set from outside rather
			// than a comparison.
			get { return StoreParamsChanged || PreselActiveChanged || PreselDateTimeChanged || DeviceNameChanged || LocalAltitudeChanged || StoreActiveChanged || LicenseTypeChanged; }
		}

		public bool GetStoredConfigChanged()
		{
			// Covers everything WriteToIni or WritePollParams would store differently, including a
			// description-only edit.
			return ConfigurationDataChanged || PollConfigChanged || m_current.DeviceDescription != m_edited.DeviceDescription;
		}

		public virtual void SetChangedValues()
		{
			// Commits the edits. The flag is cleared because the committed state now includes the
			// license change.
			m_current = m_edited.Clone();
			StoreActive = EditedStoreActive;
			LicenseTypeChanged = false;
		}

		public virtual void SetEditedValues()
		{
			// Discards pending edits by copying the current state back over them.
			m_edited = m_current.Clone();
			EditedStoreActive = StoreActive;
		}
		#endregion

		#region poll parameters and times kept by smartGRAPH
		public bool AutoPollActive { get { return m_current.AutoPollActive; } }
		public TimeIVEnum AutoPollInterval { get { return m_current.AutoPollInterval; } }
		public DateTime AutoPollStart { get { return m_current.AutoPollStart; } }
		public DateTime AutoPollEnd
		{
			get { return m_current.AutoPollEnd; }
			// Writes only the current copy, so unless the edited copy is set to match,
			// PollConfigChanged reports true afterwards.
			set { m_current.AutoPollEnd = value; }
		}
		public bool AutoPollReadStore { get { return m_current.AutoPollReadStore; } }
		public bool SyncClock { get { return m_current.SyncClock; } }
		public TimeIVEnum SyncClockInterval { get { return m_current.SyncClockInterval; } }
		public bool SyncClockChanged
		{
			get { return m_current.SyncClock != m_edited.SyncClock || m_current.SyncClockInterval != m_edited.SyncClockInterval; }
		}
		public bool PollConfigChanged
		{
			get
			{
				return m_current.AutoPollActive != m_edited.AutoPollActive || m_current.AutoPollInterval != m_edited.AutoPollInterval ||
					   m_current.AutoPollStart != m_edited.AutoPollStart || m_current.AutoPollEnd != m_edited.AutoPollEnd ||
					   m_current.AutoPollReadStore != m_edited.AutoPollReadStore || SyncClockChanged;
			}
		}

		public DateTimeOffset LastClockSync { get; set; }
		public DateTimeOffset NextClockSync
		{
			// MinValue means no sync has been recorded. Otherwise the enum's numeric value is
			// added as seconds, so a value of 3600 puts the next sync one hour after the last.
			get { return LastClockSync == DateTimeOffset.MinValue ? DateTimeOffset.MinValue : LastClockSync.AddSeconds((int)SyncClockInterval); }
		}
		public DateTimeOffset LastDeviceFileTime { get; set; }

		public bool ManualPollActive { get; set; }
		public bool ManualPollStartDateTimeSpecified { get; set; }
		public DateTime ManualPollStartDateTime { get; set; }
		public bool ManualPollReadStore { get; set; }
		public bool ManualPollReadOnlineMultiple { get; set; }
		public TimeIVEnum ManualOnlinePollDuration { get; set; }
		public TimeIVEnum ManualOnlinePollInterval { get; set; }
		public int LastComPort { get; set; }

		/// <summary>Poll defaults for a device just read: no auto poll, hourly, values from the store where it has one, daily clock sync.</summary>
		public void InitPollParams(bool can_store_values)
		{
			// Setting both copies the same keeps PollConfigChanged false after initialization.
			foreach (ChangeableDeviceAttributes a in new[] { m_current, m_edited })
			{
				a.AutoPollActive = false;
				a.AutoPollInterval = TimeIVEnum.Int1Hour;
				// The start is local midnight of the day of the call, and DateTime.MaxValue as the
				// end leaves the poll window open.
				a.AutoPollStart = DateTime.Today;
				a.AutoPollEnd = DateTime.MaxValue;
				a.AutoPollReadStore = can_store_values;
				a.SyncClock = false;
				a.SyncClockInterval = TimeIVEnum.Int24Hours;
			}
			ManualPollReadStore = can_store_values;
			ManualOnlinePollDuration = TimeIVEnum.Int10Min;
			ManualOnlinePollInterval = TimeIVEnum.Int10Sec;
		}

		public void SetPollParams(IDeviceConfigData source_data)
		{
			// Reads the source's current values through its properties and overwrites any pending
			// poll edits here. A null source is not checked in this method;
			// CopyNonStoredAttributes checks for it before calling.
			foreach (ChangeableDeviceAttributes a in new[] { m_current, m_edited })
			{
				a.AutoPollActive = source_data.AutoPollActive;
				a.AutoPollInterval = source_data.AutoPollInterval;
				a.AutoPollStart = source_data.AutoPollStart;
				a.AutoPollEnd = source_data.AutoPollEnd;
				a.AutoPollReadStore = source_data.AutoPollReadStore;
				a.SyncClock = source_data.SyncClock;
				a.SyncClockInterval = source_data.SyncClockInterval;
			}
		}

		/// <summary>Takes over what the device itself does not hold: poll parameters, description, sync and file times, last port.</summary>
		public virtual void CopyNonStoredAttributes(IDeviceConfigData source)
		{
			if (source == null)
			{
				return;
			}
			SetPollParams(source);
			// Sets both copies so the taken-over description does not appear as an edit.
			m_current.DeviceDescription = m_edited.DeviceDescription = source.DeviceDescription;
			LastClockSync = source.LastClockSync;
			LastDeviceFileTime = source.LastDeviceFileTime;
			LastComPort = source.LastComPort;
		}
		#endregion

		#region INI
		public override string ToString()
		{
			return String.Format("{0} id {1} sw {2} sample {3}s store {4}", DeviceName, DeviceSpecificId, SoftwareVersion, SampleInterval, StoreInterval);
		}

		private static void WriteTime(IniFile ini, string section, string key, DateTimeOffset t)
		{
			// Stores UTC ticks, so the original offset is lost. DateTimeOffset.MinValue has
			// UtcTicks 0, which ReadTime maps back to MinValue.
			ini.IniWriteInt64(section, key, t.UtcTicks);
		}

		private static DateTimeOffset ReadTime(IniFile ini, string section, string key)
		{
			long ticks = ini.IniReadInt64(section, key, 0);
			// A missing key reads as 0, so zero or negative ticks become MinValue ("never"). Any
			// other value comes back with offset zero.
			return ticks <= 0 ? DateTimeOffset.MinValue : new DateTimeOffset(ticks, TimeSpan.Zero);
		}

		public virtual bool WriteToIni(IniFile ini_file)
		{
			// The returned result comes from this first write alone; the results of the following
			// writes are not collected.
			bool ok = ini_file.IniWriteUInt64(Section, "DeviceSpecificId", DeviceSpecificId);
			ini_file.IniWriteUInt16(Section, "SerialNr", SerialNr);
			ini_file.IniWriteUInt16(Section, "MonthYear", MonthYear);
			ini_file.IniWriteUInt16(Section, "ProjectNumber", ProjectNumber);
			ini_file.IniWriteByte(Section, "PartsListNr", PartsListNr);
			ini_file.IniWriteByte(Section, "CircuitDiagramRevision", CircuitDiagramRevision);
			ini_file.IniWriteByte(Section, "HardwareRevision", HardwareRevision);
			ini_file.IniWriteByte(Section, "SoftwareVersion", SoftwareVersion);
			ini_file.IniWriteByte(Section, "EEVersion", EEVersion);
			ini_file.IniWriteUInt32(Section, "EESize", EESize);
			ini_file.IniWriteUInt16(Section, "ConfigCRC", ConfigCRC);
			ini_file.IniWriteInt32(Section, "DeviceVariety", DeviceVariety);
			ini_file.IniWriteUniString(Section, "LicenseTypeString", LicenseTypeString ?? "");
			// Writes the current copy, not the edited one, so pending edits are persisted only
			// after SetChangedValues.
			ini_file.IniWriteUInt32(Section, "SampleInterval", m_current.SampleInterval);
			ini_file.IniWriteUInt32(Section, "StoreInterval", m_current.StoreInterval);
			ini_file.IniWriteBool(Section, "PreselActive", m_current.PreselActive);
			// Raw DateTime ticks are stored without the Kind, unlike the offset times written
			// through WriteTime.
			ini_file.IniWriteInt64(Section, "PreselStartDateTime", m_current.PreselStartDateTime.Ticks);
			ini_file.IniWriteBool(Section, "StartStopMode", m_current.StartStopMode);
			ini_file.IniWriteUniString(Section, "DeviceName", m_current.DeviceName ?? "");
			ini_file.IniWriteUniString(Section, "DeviceDescription", m_current.DeviceDescription ?? "");
			ini_file.IniWriteDouble(Section, "LocalAltitude", m_current.LocalAltitude);
			ini_file.IniWriteBool(Section, "StoreActive", StoreActive);
			ini_file.IniWriteInt32(Section, "LastComPort", LastComPort);
			WriteTime(ini_file, Section, "LastClockSync", LastClockSync);
			WriteTime(ini_file, Section, "LastDeviceFileTime", LastDeviceFileTime);
			return ok;
		}

		/// <summary>
		/// Reads only the Device section; the poll parameters need a separate ReadPollParams call.
		/// This method returns true in every case.
		/// </summary>
		public virtual bool ReadFromIni(IniFile ini_file, bool can_sync_clock, bool can_store_values)
		{
			DeviceSpecificId = ini_file.IniReadUInt64(Section, "DeviceSpecificId", 0);
			SerialNr = ini_file.IniReadUInt16(Section, "SerialNr", 0);
			MonthYear = ini_file.IniReadUInt16(Section, "MonthYear", 0);
			ProjectNumber = ini_file.IniReadUInt16(Section, "ProjectNumber", 0);
			PartsListNr = ini_file.IniReadByte(Section, "PartsListNr", 0);
			CircuitDiagramRevision = ini_file.IniReadByte(Section, "CircuitDiagramRevision", 0);
			HardwareRevision = ini_file.IniReadByte(Section, "HardwareRevision", 0);
			SoftwareVersion = ini_file.IniReadByte(Section, "SoftwareVersion", 0);
			EEVersion = ini_file.IniReadByte(Section, "EEVersion", 0);
			EESize = ini_file.IniReadUInt32(Section, "EESize", 0);
			ConfigCRC = ini_file.IniReadUInt16(Section, "ConfigCRC", 0);
			DeviceVariety = ini_file.IniReadInt32(Section, "DeviceVariety", 0);
			LicenseTypeString = ini_file.IniReadUniString(Section, "LicenseTypeString", "");
			m_current.SampleInterval = ini_file.IniReadUInt32(Section, "SampleInterval", 0);
			m_current.StoreInterval = ini_file.IniReadUInt32(Section, "StoreInterval", 0);
			m_current.PreselActive = ini_file.IniReadBool(Section, "PreselActive", false);
			// Math.Max turns a negative stored value into 0 (DateTime.MinValue) instead of passing
			// it to the DateTime constructor, which rejects negative ticks.
			m_current.PreselStartDateTime = new DateTime(Math.Max(0, ini_file.IniReadInt64(Section, "PreselStartDateTime", 0)));
			m_current.StartStopMode = ini_file.IniReadBool(Section, "StartStopMode", false);
			m_current.DeviceName = ini_file.IniReadUniString(Section, "DeviceName", "");
			m_current.DeviceDescription = ini_file.IniReadUniString(Section, "DeviceDescription", "");
			m_current.LocalAltitude = ini_file.IniReadDouble(Section, "LocalAltitude", 0);
			StoreActive = ini_file.IniReadBool(Section, "StoreActive", false);
			LastComPort = ini_file.IniReadInt32(Section, "LastComPort", 0);
			LastClockSync = ReadTime(ini_file, Section, "LastClockSync");
			LastDeviceFileTime = ReadTime(ini_file, Section, "LastDeviceFileTime");
			// SyncClock and AutoPollReadStore are not stored in this section; they are only
			// cleared here when the device lacks the feature, and the values already held are kept
			// otherwise.
			if (!can_sync_clock)
			{
				m_current.SyncClock = false;
			}
			if (!can_store_values)
			{
				m_current.AutoPollReadStore = false;
			}
			// Must come last so the edited copy mirrors everything read and the object reports no
			// changes; any pending edits are replaced.
			SetEditedValues();
			return true;
		}

		public void UpdateDeviceLastClockSync(IniFile ini_file)
		{
			WriteTime(ini_file, Section, "LastClockSync", LastClockSync);
		}

		public void UpdateDeviceLastFileTime(IniFile ini_file, IDeviceFile device_file)
		{
			// The file time only moves forward: an older or missing file keeps the stored value,
			// but the value is written out either way. A DateTime without UTC kind gets the local
			// offset when converted.
			if (device_file != null && device_file.FileTime > LastDeviceFileTime)
			{
				LastDeviceFileTime = new DateTimeOffset(device_file.FileTime);
			}
			WriteTime(ini_file, Section, "LastDeviceFileTime", LastDeviceFileTime);
		}

		public void WritePollParams(IniFile ini_file)
		{
			ini_file.IniWriteBool(PollSection, "AutoPollActive", m_current.AutoPollActive);
			// Enums are stored as their integer values and cast back on reading, with no check
			// that the value is defined.
			ini_file.IniWriteInt32(PollSection, "AutoPollInterval", (int)m_current.AutoPollInterval);
			ini_file.IniWriteInt64(PollSection, "AutoPollStart", m_current.AutoPollStart.Ticks);
			ini_file.IniWriteInt64(PollSection, "AutoPollEnd", m_current.AutoPollEnd.Ticks);
			ini_file.IniWriteBool(PollSection, "AutoPollReadStore", m_current.AutoPollReadStore);
			ini_file.IniWriteBool(PollSection, "SyncClock", m_current.SyncClock);
			ini_file.IniWriteInt32(PollSection, "SyncClockInterval", (int)m_current.SyncClockInterval);
		}

		public void ReadPollParams(IniFile ini_file, bool can_store_values)
		{
			// The values already held serve as defaults for missing keys, so an absent key keeps
			// what InitPollParams or SetPollParams set before.
			ChangeableDeviceAttributes a = m_current;
			a.AutoPollActive = ini_file.IniReadBool(PollSection, "AutoPollActive", a.AutoPollActive);
			a.AutoPollInterval = (TimeIVEnum)ini_file.IniReadInt32(PollSection, "AutoPollInterval", (int)a.AutoPollInterval);
			a.AutoPollStart = new DateTime(Math.Max(0, ini_file.IniReadInt64(PollSection, "AutoPollStart", a.AutoPollStart.Ticks)));
			a.AutoPollEnd = new DateTime(Math.Max(0, ini_file.IniReadInt64(PollSection, "AutoPollEnd", a.AutoPollEnd.Ticks)));
			// With can_store_values false this is always false, whatever the file holds.
			a.AutoPollReadStore = can_store_values && ini_file.IniReadBool(PollSection, "AutoPollReadStore", a.AutoPollReadStore);
			a.SyncClock = ini_file.IniReadBool(PollSection, "SyncClock", a.SyncClock);
			a.SyncClockInterval = (TimeIVEnum)ini_file.IniReadInt32(PollSection, "SyncClockInterval", (int)a.SyncClockInterval);
			// Mirrors only the poll fields into the edited copy so they do not show as changed;
			// other pending edits stay as they are.
			m_edited.AutoPollActive = a.AutoPollActive; m_edited.AutoPollInterval = a.AutoPollInterval;
			m_edited.AutoPollStart = a.AutoPollStart; m_edited.AutoPollEnd = a.AutoPollEnd;
			m_edited.AutoPollReadStore = a.AutoPollReadStore; m_edited.SyncClock = a.SyncClock; m_edited.SyncClockInterval = a.SyncClockInterval;
		}
		#endregion
	}
}
