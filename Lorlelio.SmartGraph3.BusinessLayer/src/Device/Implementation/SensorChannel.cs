/*
 * Holds the state every channel kind shares and stores it in an INI file. WriteToDirectory creates
 * the folder and writes the base keys, then a derived channel's keys through WriteChannelToIni,
 * then the group configuration through ChannelGroupConfigData.WriteToIni. ReadFromDirectory reads
 * them back in the same order and returns false at the first part that refuses. IsActive and
 * EditedIsActive form a current/edited pair, and SetEditedValues and SetChangedValues copy it in
 * either direction together with the group's own pair. Failures are logged and, when a protocol
 * manager is given, reported as file-error events for this channel's SG3 id.
 */
using System;
using System.IO;
using System.Reflection;
using Lorlelio.Tools.IniFile;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    /// <summary>
    /// A measuring channel of a device: the part every kind of channel shares. The device classes
    /// derive their channels from it and add what their devices report (through WriteChannelToIni
    /// and ReadChannelFromIni). A channel is stored in its own folder below the device folder,
    /// named SensorDirPrefix plus the channel's SG3 id, in the file Sensor.ini; the measured values
    /// go to the Data folder below it.
    /// </summary>
    [Serializable]
    public class SensorChannel : ISensorChannel
    {
        /// <summary>
        /// GetSensorDirectoryName appends the SG3 id in "D" form (32 hex digits separated by
        /// hyphens) to this prefix.
        /// </summary>
        public const string SensorDirPrefix = "Sensor_";
        protected const string SENSOR_INI_FILE = "Sensor.ini";
        protected const string INI_SECTION = "SensorChannel";

        /// <summary>
        /// Readonly, so the list object lasts as long as the channel, and Dispose only empties it.
        /// </summary>
        private readonly ISensorValueList m_values_from_device = new SensorValueList();

        public SensorChannel()
        {
            // The Act value type set here is the same one WriteToDirectory falls back to when
            // ValueType is null.
            STypeInfo = new SensorTypeInfo();
            ValueType = new ValueTypeInfo { ValTypeEnum = ValueTypeEnum.Act };
        }

        /// <summary>
        /// For ISensorChannelList.Sort: by channel group, then by channel number.
        /// </summary>
        public static int CompareByChannelGroupAndNr(ISensorChannel a, ISensorChannel b)
        {
            // The same reference, including two nulls, compares as equal, and a null sorts before
            // any channel.
            if (ReferenceEquals(a, b))
                return 0;
            if (a == null)
                return -1;
            if (b == null)
                return 1;
            // Group first, then number: group 1 channel 5 sorts before group 2 channel 0.
            int result = a.ChannelGroupId.CompareTo(b.ChannelGroupId);
            return result != 0 ? result : a.ChannelNr.CompareTo(b.ChannelNr);
        }

        public virtual void Dispose()
        {
            // The group configuration is optional, so it is disposed only when present.
            if (ChannelGroupConfigData != null)
                ChannelGroupConfigData.Dispose();
            m_values_from_device.Clear();
        }

        /// <summary>
        /// Virtual, so a derived channel can enable a user offset and give its range; the base
        /// offers none, with a range of 0 to 0.
        /// </summary>
        public virtual bool UserOffsetEnabled { get { return false; } }
        public virtual double UserOffsetMax { get { return 0; } }
        public virtual double UserOffsetMin { get { return 0; } }

        public ISensorChannelGroupConfigData ChannelGroupConfigData { get; set; }

        public virtual string SensorTypeDisplayName
        {
            // Gives empty text without type info, so the display-name fallbacks below still end in
            // a string.
            get { return STypeInfo == null ? "" : STypeInfo.ToString(); }
        }

        /// <summary>
        /// The group's description, else the channel's name.
        /// </summary>
        public virtual string SensorGroupDisplayName
        {
            get
            {
                // The fallback chain is the description, then the group's name, then the type
                // text. For example, with no description and the name "Cold room", both display
                // names give "Cold room".
                if (ChannelGroupConfigData != null && !string.IsNullOrEmpty(ChannelGroupConfigData.SensorDescription))
                    return ChannelGroupConfigData.SensorDescription;
                return SensorDisplayName;
            }
        }

        /// <summary>
        /// The name the user gave the channel group, else the sensor type with its unit.
        /// </summary>
        public virtual string SensorDisplayName
        {
            get
            {
                if (ChannelGroupConfigData != null && !string.IsNullOrEmpty(ChannelGroupConfigData.SensorName))
                    return ChannelGroupConfigData.SensorName;
                return SensorTypeDisplayName;
            }
        }

        public virtual string SensorDisplayDescription
        {
            get { return SensorDisplayName; }
        }

        public virtual bool ConfigurationDataChanged
        {
            // True when activation was edited or the group reports a change in its settings; each
            // part is checked only when the group configuration exists.
            get { return ChannelActiveChanged || (ChannelGroupConfigData != null && ChannelGroupConfigData.GroupConfigChanged); }
        }

        public ISensorValueList SensorValuesFromDevice
        {
            get { return m_values_from_device; }
        }

        /// <summary>
        /// IsActive is the state in effect and EditedIsActive the one being edited.
        /// ChannelActiveChanged compares them.
        /// </summary>
        public bool IsActive { get; set; }
        public bool EditedIsActive { get; set; }

        public bool ChannelActiveChanged
        {
            get { return IsActive != EditedIsActive; }
        }

        public bool IsConfigActive { get; set; }
        public double ValMin { get; set; }
        public double ValMax { get; set; }
        public ushort ChannelNr { get; set; }
        public uint ChannelGroupId { get; set; }
        public ISensorTypeInfo STypeInfo { get; set; }
        public IValueTypeInfo ValueType { get; set; }
        public Guid SG3SensorId { get; set; }

        public virtual void SetEditedValues()
        {
            // Starts an edit by copying current onto edited, for the channel and its group, so
            // nothing counts as changed.
            EditedIsActive = IsActive;
            if (ChannelGroupConfigData != null)
                ChannelGroupConfigData.SetGroupEditedValues();
        }

        public virtual void SetChangedValues()
        {
            // Commits an edit: the edited state becomes current, for the channel and its group.
            IsActive = EditedIsActive;
            if (ChannelGroupConfigData != null)
                ChannelGroupConfigData.SetChangedGroupValues();
        }

        public virtual bool IsCalcChannelSource()
        {
            return false;
        }

        public virtual bool IsCalcChannel()
        {
            return false;
        }

        public override string ToString()
        {
            return string.Format("{0} (group {1} channel {2})", SensorDisplayName, ChannelGroupId, ChannelNr);
        }

        /// <summary>
        /// The SG3 id and the display value type are the program's own, the device does not keep
        /// them; the group passes on its own such attributes.
        /// </summary>
        public virtual void CopyNonStoredAttributes(ISensorChannel source)
        {
            if (source == null)
                return;
            // The value type goes into a new ValueTypeInfo, so the two channels do not share one
            // instance.
            SG3SensorId = source.SG3SensorId;
            // A null value type in the source leaves this channel's own value type in place.
            if (source.ValueType != null)
                ValueType = new ValueTypeInfo { ValTypeEnum = source.ValueType.ValTypeEnum };
            // The group's attributes are passed on only when both channels have a group
            // configuration.
            if (ChannelGroupConfigData != null && source.ChannelGroupConfigData != null)
                ChannelGroupConfigData.CopyNonStoredAttributes(source.ChannelGroupConfigData);
        }

        public bool WriteToDirectory(IProtocolManager protocol_manager, string directory_name)
        {
            // Built before the try so that the catch can name the file in the log and in the
            // event.
            string file_name = IniFileName(directory_name);
            try
            {
                // Creates the folder when it is missing and leaves an existing one as it is.
                Directory.CreateDirectory(directory_name);
                IniFile ini = new IniFile(file_name);
                // Each result is folded in with &=, which does not short-circuit, so every later
                // key is still written after a failed write, and ok ends false if any write
                // failed.
                bool ok = ini.IniWriteGuid(INI_SECTION, "SensorId", SG3SensorId);
                ok &= ini.IniWriteUInt16(INI_SECTION, "ChannelNr", ChannelNr);
                ok &= ini.IniWriteUInt32(INI_SECTION, "ChannelGroupId", ChannelGroupId);
                ok &= ini.IniWriteBool(INI_SECTION, "IsActive", IsActive);
                ok &= ini.IniWriteBool(INI_SECTION, "IsConfigActive", IsConfigActive);
                ok &= ini.IniWriteDouble(INI_SECTION, "ValMin", ValMin);
                ok &= ini.IniWriteDouble(INI_SECTION, "ValMax", ValMax);
                // Enums are stored as their int values, and a missing type or unit is stored as
                // Unknown.
                ok &= ini.IniWriteInt32(INI_SECTION, "SensorType", (int)(STypeInfo == null ? SensorTypeEnum.Unknown : STypeInfo.STypeEnum));
                ok &= ini.IniWriteInt32(INI_SECTION, "UnitType", (int)(STypeInfo == null || STypeInfo.SensorUnit == null ? UnitTypeEnum.Unknown : STypeInfo.SensorUnit.UTypeEnum));
                // A null value type is stored as Act, the constructor's default.
                ok &= ini.IniWriteInt32(INI_SECTION, "ValueType", (int)(ValueType == null ? ValueTypeEnum.Act : ValueType.ValTypeEnum));
                // The derived channel's own keys go into the same file after the base keys.
                ok &= WriteChannelToIni(ini);
                if (ChannelGroupConfigData != null)
                    ok &= ChannelGroupConfigData.WriteToIni(protocol_manager, ini, directory_name);
                // A failed write without an exception is reported with empty text, while the catch
                // below passes ex.Message.
                if (!ok)
                    ReportFileError(protocol_manager, SG3ErrorCodeEnum.ErrorWritingFile, file_name, "");
                return ok;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception writing {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, file_name, ex.ToString());
                ReportFileError(protocol_manager, SG3ErrorCodeEnum.ErrorWritingFile, file_name, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// False for a folder without Sensor.ini or without a channel id.
        /// </summary>
        public bool ReadFromDirectory(IProtocolManager protocol_manager, string directory_name)
        {
            string file_name = IniFileName(directory_name);
            try
            {
                // A missing file is only logged, not reported as an event, unlike a missing id
                // below.
                if (!File.Exists(file_name))
                {
                    ErrorLog.WriteLog("{0}.{1}(): no channel file {2}", MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name, file_name);
                    return false;
                }
                IniFile ini = new IniFile(file_name);
                SG3SensorId = ini.IniReadGuid(INI_SECTION, "SensorId", Guid.Empty);
                // An empty id, whether stored so or defaulted because the key is missing, refuses
                // the channel as corrupt before any other field is read.
                if (SG3SensorId == Guid.Empty)
                {
                    ReportFileError(protocol_manager, SG3ErrorCodeEnum.ErrorFileCorrupt, file_name, "SensorId");
                    return false;
                }
                ChannelNr = ini.IniReadUInt16(INI_SECTION, "ChannelNr", 0);
                ChannelGroupId = ini.IniReadUInt32(INI_SECTION, "ChannelGroupId", 0);
                IsActive = ini.IniReadBool(INI_SECTION, "IsActive", false);
                // The edited state starts equal to what was read, so ChannelActiveChanged is false
                // right after loading.
                EditedIsActive = IsActive;
                IsConfigActive = ini.IniReadBool(INI_SECTION, "IsConfigActive", false);
                ValMin = ini.IniReadDouble(INI_SECTION, "ValMin", 0);
                ValMax = ini.IniReadDouble(INI_SECTION, "ValMax", 0);
                // A missing type or unit key gives 0 cast to the enum.
                STypeInfo = new SensorTypeInfo((SensorTypeEnum)ini.IniReadInt32(INI_SECTION, "SensorType", 0),
                                               (UnitTypeEnum)ini.IniReadInt32(INI_SECTION, "UnitType", 0));
                ValueType = new ValueTypeInfo { ValTypeEnum = (ValueTypeEnum)ini.IniReadInt32(INI_SECTION, "ValueType", (int)ValueTypeEnum.Act) };
                // A derived channel can refuse the file, and the group configuration is then not
                // read.
                if (!ReadChannelFromIni(ini))
                    return false;
                if (ChannelGroupConfigData != null)
                    return ChannelGroupConfigData.ReadFromIni(protocol_manager, ini, ValMin, ValMax, directory_name);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception reading {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, file_name, ex.ToString());
                ReportFileError(protocol_manager, SG3ErrorCodeEnum.ErrorReadingFile, file_name, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the attributes a derived channel adds; the base adds none.
        /// </summary>
        protected virtual bool WriteChannelToIni(IniFile ini)
        {
            return true;
        }

        /// <summary>
        /// Reads what WriteChannelToIni wrote; false refuses the channel.
        /// </summary>
        protected virtual bool ReadChannelFromIni(IniFile ini)
        {
            return true;
        }

        public string GetSensorDirectoryName(string directory_name)
        {
            // Adds a backslash only when one is missing, so "Dev" and "Dev\" both give
            // "Dev\Sensor_" plus the id.
            if (!directory_name.EndsWith(@"\"))
                directory_name += @"\";
            return directory_name + SensorDirPrefix + SG3SensorId.ToString("D");
        }

        private static string IniFileName(string directory_name)
        {
            // Same normalisation, so "Dev" gives "Dev\Sensor.ini"; directory_name here is the
            // folder that holds the INI file itself.
            return (directory_name.EndsWith(@"\") ? directory_name : directory_name + @"\") + SENSOR_INI_FILE;
        }

        private void ReportFileError(IProtocolManager protocol_manager, SG3ErrorCodeEnum error_code, string file_name, string text)
        {
            // Without a protocol manager nothing is reported, and the caller's false result
            // remains the only sign of the failure.
            if (protocol_manager != null)
                protocol_manager.AddEvent(null, true, ElementTypeEnum.SensorChannel, SG3SensorId, EventTypeEnum.FileError,
                    error_code, file_name, text, false, true);
        }

        /// <summary>
        /// The same channel is the same kind of channel with the same channel number.
        /// </summary>
        public virtual bool Equals(ISensorChannel other)
        {
            // The runtime type must match exactly, so a base channel is never equal to a derived
            // one with the same number; the group id is not compared here.
            return other != null && other.GetType() == GetType() && other.ChannelNr == ChannelNr;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ISensorChannel);
        }

        public override int GetHashCode()
        {
            // Built from the same two parts that Equals compares, so equal channels get equal hash
            // codes; ChannelNr widens to int for the XOR.
            return GetType().GetHashCode() ^ ChannelNr;
        }

        /// <summary>
        /// The same channel in the same channel group.
        /// </summary>
        public virtual bool IsSamePhysicalSensor(ISensorChannel compare_sensor)
        {
            // Adds the group id to Equals: channel 3 of group 1 and channel 3 of group 2 are equal
            // but not the same physical sensor.
            return Equals(compare_sensor) && compare_sensor.ChannelGroupId == ChannelGroupId;
        }
    }
}
