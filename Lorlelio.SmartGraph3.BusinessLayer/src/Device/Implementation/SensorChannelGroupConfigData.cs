/*
 * Keeps the settings of a channel group twice, as a current and an edited attribute set, plus two
 * lists of varying alarm limits. SetGroupEditedValues copies current onto edited, the edited set
 * is changed through EditedValues, the *Changed properties compare the two sets, and
 * SetChangedGroupValues commits edited as current. Only the current set is written to the
 * channel's INI section and read back from it. Reading resets edited to the loaded values and then
 * loads the alarm lists from their binary files, and the result of writing those files decides
 * whether the lists still count as changed.
 */
using System;
using System.IO;
using System.Reflection;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
	/// <summary>
	/// The changeable settings of a channel group, kept as current and as edited values.
	/// </summary>
	[Serializable]
	public class ChangeableSensorChannelGroupAttributes : IChangeableSensorChannelGroupAttributes
	{
		public bool AlarmActive { get; set; }
		public bool AlarmAtSample { get; set; }
		public double AlarmHyst { get; set; }
		public double AlarmMax { get; set; }
		public double AlarmMin { get; set; }
		public uint AlarmRecipientGroup { get; set; }
		public ushort DecimalPlaces { get; set; }
		public double ValOffset { get; set; }
		public string SensorDescription { get; set; }
		public string SensorName { get; set; }
		public byte AssignedDisplayLineNr { get; set; }

		public ChangeableSensorChannelGroupAttributes()
		{
			SensorDescription = "";
			SensorName = "";
			// One decimal place by default, the same default that ReadFromIni uses for a missing
			// DecimalPlaces key.
			DecimalPlaces = 1;
		}

		public ChangeableSensorChannelGroupAttributes Clone()
		{
			// A shallow copy is enough because every member is a value type or an immutable
			// string.
			return (ChangeableSensorChannelGroupAttributes)MemberwiseClone();
		}

		public static ChangeableSensorChannelGroupAttributes Copy(IChangeableSensorChannelGroupAttributes src)
		{
			// An instance of this class is cloned, any other implementation is copied field by
			// field, and null gives a default set.
			ChangeableSensorChannelGroupAttributes c = src as ChangeableSensorChannelGroupAttributes;
			if (c != null)
			{
				return c.Clone();
			}
			c = new ChangeableSensorChannelGroupAttributes();
			if (src != null)
			{
				c.AlarmActive = src.AlarmActive; c.AlarmAtSample = src.AlarmAtSample; c.AlarmHyst = src.AlarmHyst;
				c.AlarmMax = src.AlarmMax; c.AlarmMin = src.AlarmMin; c.AlarmRecipientGroup = src.AlarmRecipientGroup;
				c.DecimalPlaces = src.DecimalPlaces; c.ValOffset = src.ValOffset; c.SensorDescription = src.SensorDescription;
				c.SensorName = src.SensorName; c.AssignedDisplayLineNr = src.AssignedDisplayLineNr;
			}
			return c;
		}

		public bool DeviceSettingsEqual(IChangeableSensorChannelGroupAttributes o)
		{
			// Compares only what the device holds. AlarmRecipientGroup, DecimalPlaces and
			// SensorDescription are left out, which is why GroupConfigChanged ignores them. o must
			// not be null.
			return AlarmActive == o.AlarmActive && AlarmAtSample == o.AlarmAtSample && AlarmHyst == o.AlarmHyst && AlarmMax == o.AlarmMax &&
				   AlarmMin == o.AlarmMin && ValOffset == o.ValOffset && SensorName == o.SensorName && AssignedDisplayLineNr == o.AssignedDisplayLineNr;
		}
	}

	/// <summary>
	/// Configuration of a channel group (alarm limits, user offset, name, decimals), stored in the
	/// channel's INI file (section ChannelGroup) and, for varying alarm limits, in AlarmMin.bin /
	/// AlarmMax.bin of the channel folder.
	/// </summary>
	[Serializable]
	public class SensorChannelGroupConfigData : ISensorChannelGroupConfigData
	{
		protected const string Section = "ChannelGroup";
		private const string AlarmMinFile = "AlarmMin.bin";
		private const string AlarmMaxFile = "AlarmMax.bin";
		/// <summary>
		/// m_current holds the values in effect and stored, and m_edited holds the working copy.
		/// </summary>
		protected ChangeableSensorChannelGroupAttributes m_current = new ChangeableSensorChannelGroupAttributes();
		protected ChangeableSensorChannelGroupAttributes m_edited = new ChangeableSensorChannelGroupAttributes();
		private ISensorValueList m_alarm_max_values = new SensorValueList();
		private ISensorValueList m_alarm_min_values = new SensorValueList();
		/// <summary>
		/// Set when writing the alarm lists failed, so SG3AlarmConfigChanged stays true until a
		/// later write succeeds.
		/// </summary>
		private bool m_alarm_lists_changed;

		public IChangeableSensorChannelGroupAttributes CurrentValues
		{
			get { return m_current; }
			// Stores a copy, so later changes to the passed object do not reach this
			// configuration; null gives a default set.
			set { m_current = ChangeableSensorChannelGroupAttributes.Copy(value); }
		}

		public IChangeableSensorChannelGroupAttributes EditedValues
		{
			get { return m_edited; }
			set { m_edited = ChangeableSensorChannelGroupAttributes.Copy(value); }
		}

		public uint ChGroupId { get; set; }
		public byte ValOffsetDataType { get; set; }

		/// <summary>
		/// These read-only attributes give the current values, not the edited ones.
		/// </summary>
		public bool AlarmActive { get { return m_current.AlarmActive; } }
		public bool AlarmAtSample { get { return m_current.AlarmAtSample; } }
		public double AlarmHyst { get { return m_current.AlarmHyst; } }
		public double AlarmMax { get { return m_current.AlarmMax; } }
		public double AlarmMin { get { return m_current.AlarmMin; } }
		public uint AlarmRecipientGroup { get { return m_current.AlarmRecipientGroup; } }
		public ushort DecimalPlaces { get { return m_current.DecimalPlaces; } }
		public double ValOffset { get { return m_current.ValOffset; } }
		public string SensorDescription { get { return m_current.SensorDescription; } }
		public string SensorName { get { return m_current.SensorName; } }

		public ISensorValueList AlarmMaxValues { get { return m_alarm_max_values; } }
		public ISensorValueList AlarmMinValues { get { return m_alarm_min_values; } }

		public bool DecimalPlacesChanged { get { return m_current.DecimalPlaces != m_edited.DecimalPlaces; } }
		public bool ValueOffsetChanged { get { return m_current.ValOffset != m_edited.ValOffset; } }
		public bool SensorDescriptionChanged { get { return m_current.SensorDescription != m_edited.SensorDescription; } }
		public bool SensorNameChanged { get { return m_current.SensorName != m_edited.SensorName; } }

		/// <summary>Edited alarm settings the device itself holds.</summary>
		public bool DeviceAlarmConfigChanged
		{
			get
			{
				// For example, AlarmMax at 80 current and 90 edited makes this true; ValOffset and
				// SensorName are not part of it.
				return m_current.AlarmActive != m_edited.AlarmActive || m_current.AlarmAtSample != m_edited.AlarmAtSample ||
					   m_current.AlarmMin != m_edited.AlarmMin || m_current.AlarmMax != m_edited.AlarmMax || m_current.AlarmHyst != m_edited.AlarmHyst;
			}
		}

		/// <summary>Edited alarm data kept only by smartGRAPH (recipients, varying limits).</summary>
		public bool SG3AlarmConfigChanged
		{
			get { return m_current.AlarmRecipientGroup != m_edited.AlarmRecipientGroup || m_alarm_lists_changed; }
		}

		public virtual bool GroupConfigChanged
		{
			// True on any difference in the fields that DeviceSettingsEqual compares.
			get { return !m_current.DeviceSettingsEqual(m_edited); }
		}

		public bool GetStoredConfigChanged()
		{
			// Adds decimals, description and smartGRAPH's own alarm data to the device-held
			// settings, covering everything ReadFromIni restores.
			return GroupConfigChanged || SG3AlarmConfigChanged || DecimalPlacesChanged || SensorDescriptionChanged;
		}

		public void SetGroupEditedValues()
		{
			m_edited = m_current.Clone();
		}

		public void SetGroupEditedValues(ISensorChannelGroupConfigData set_data)
		{
			// Takes the other group's current values as this group's edited set; set_data must not
			// be null.
			m_edited = ChangeableSensorChannelGroupAttributes.Copy(set_data.CurrentValues);
		}

		public void SetChangedGroupValues()
		{
			m_current = m_edited.Clone();
		}

		/// <summary>Takes over what the device does not hold: decimals, description, recipients, varying alarm limits.</summary>
		public void CopyNonStoredAttributes(ISensorChannelGroupConfigData source)
		{
			if (source == null)
			{
				return;
			}
			// Written into the current set and then mirrored into edited by
			// SetNonStoredGroupValues, so these fields do not show up as changed.
			m_current.DecimalPlaces = source.DecimalPlaces;
			m_current.SensorDescription = source.SensorDescription;
			m_current.AlarmRecipientGroup = source.AlarmRecipientGroup;
			m_alarm_max_values = source.AlarmMaxValues.GetCopy();
			m_alarm_min_values = source.AlarmMinValues.GetCopy();
			SetNonStoredGroupValues();
		}

		public void SetNonStoredGroupValues()
		{
			m_edited.DecimalPlaces = m_current.DecimalPlaces;
			m_edited.SensorDescription = m_current.SensorDescription;
			m_edited.AlarmRecipientGroup = m_current.AlarmRecipientGroup;
		}

		public void Dispose()
		{
			m_alarm_max_values.Clear();
			m_alarm_min_values.Clear();
		}

		public override string ToString()
		{
			return String.Format("group {0} '{1}' alarm {2} [{3}..{4}] offset {5}", ChGroupId, SensorName, AlarmActive, AlarmMin, AlarmMax, ValOffset);
		}

		public virtual bool WriteToIni(IProtocolManager protocol_manager, Tools.IniFile.IniFile sensor_ini, string directory_name)
		{
			// The return values of the INI writes are not used; the method's result comes only
			// from writing the alarm lists.
			sensor_ini.IniWriteUInt32(Section, "ChGroupId", ChGroupId);
			sensor_ini.IniWriteBool(Section, "AlarmActive", m_current.AlarmActive);
			sensor_ini.IniWriteBool(Section, "AlarmAtSample", m_current.AlarmAtSample);
			sensor_ini.IniWriteDouble(Section, "AlarmHyst", m_current.AlarmHyst);
			sensor_ini.IniWriteDouble(Section, "AlarmMax", m_current.AlarmMax);
			sensor_ini.IniWriteDouble(Section, "AlarmMin", m_current.AlarmMin);
			sensor_ini.IniWriteUInt32(Section, "AlarmRecipientGroup", m_current.AlarmRecipientGroup);
			sensor_ini.IniWriteUInt16(Section, "DecimalPlaces", m_current.DecimalPlaces);
			sensor_ini.IniWriteDouble(Section, "ValOffset", m_current.ValOffset);
			sensor_ini.IniWriteByte(Section, "ValOffsetDataType", ValOffsetDataType);
			// A null string is written as empty text.
			sensor_ini.IniWriteUniString(Section, "SensorDescription", m_current.SensorDescription ?? "");
			sensor_ini.IniWriteUniString(Section, "SensorName", m_current.SensorName ?? "");
			sensor_ini.IniWriteByte(Section, "DisplayLine", m_current.AssignedDisplayLineNr);
			return WriteAlarmValueLists(protocol_manager, directory_name);
		}

		public virtual bool ReadFromIni(IProtocolManager protocol_manager, Tools.IniFile.IniFile sensor_ini, double val_min, double val_max, string directory_name)
		{
			// Missing ChGroupId and ValOffsetDataType keys keep their present values, while the
			// other fields fall back to fixed defaults.
			ChGroupId = sensor_ini.IniReadUInt32(Section, "ChGroupId", ChGroupId);
			m_current.AlarmActive = sensor_ini.IniReadBool(Section, "AlarmActive", false);
			m_current.AlarmAtSample = sensor_ini.IniReadBool(Section, "AlarmAtSample", false);
			m_current.AlarmHyst = sensor_ini.IniReadDouble(Section, "AlarmHyst", 0);
			// Missing limits take the channel's range passed in: a 0..100 channel with no stored
			// limits gets AlarmMin 0 and AlarmMax 100.
			m_current.AlarmMax = sensor_ini.IniReadDouble(Section, "AlarmMax", val_max);
			m_current.AlarmMin = sensor_ini.IniReadDouble(Section, "AlarmMin", val_min);
			m_current.AlarmRecipientGroup = sensor_ini.IniReadUInt32(Section, "AlarmRecipientGroup", 0);
			m_current.DecimalPlaces = sensor_ini.IniReadUInt16(Section, "DecimalPlaces", 1);
			m_current.ValOffset = sensor_ini.IniReadDouble(Section, "ValOffset", 0);
			ValOffsetDataType = sensor_ini.IniReadByte(Section, "ValOffsetDataType", ValOffsetDataType);
			m_current.SensorDescription = sensor_ini.IniReadUniString(Section, "SensorDescription", "");
			m_current.SensorName = sensor_ini.IniReadUniString(Section, "SensorName", "");
			m_current.AssignedDisplayLineNr = sensor_ini.IniReadByte(Section, "DisplayLine", 0);
			// Edited starts as a copy of what was read, so nothing counts as changed after
			// loading; the alarm lists are read after that.
			SetGroupEditedValues();
			return ReadAlarmValueLists(protocol_manager, directory_name);
		}

		public bool WriteAlarmValueLists(IProtocolManager protocol_manager, string directory_name)
		{
			// && stops after a failed min file, so the max file is then not written.
			bool ok = WriteValues(Path.Combine(directory_name, AlarmMinFile), m_alarm_min_values) &&
					  WriteValues(Path.Combine(directory_name, AlarmMaxFile), m_alarm_max_values);
			// A failure leaves the lists marked as changed, and a success clears the mark.
			m_alarm_lists_changed = !ok;
			return ok;
		}

		public bool ReadAlarmValueLists(IProtocolManager protocol_manager, string directory_name)
		{
			// Each ReadValues clears its list first, and a failure on the min file leaves the max
			// list as it was.
			return ReadValues(Path.Combine(directory_name, AlarmMinFile), m_alarm_min_values) &&
				   ReadValues(Path.Combine(directory_name, AlarmMaxFile), m_alarm_max_values);
		}

		/// <summary>The list as SensorValue records one after another; an empty list removes the file.</summary>
		private static bool WriteValues(string file, ISensorValueList values)
		{
			try
			{
				// An empty list is stored as no file at all, which ReadValues reads back as an
				// empty list.
				if (values.Count == 0)
				{
					if (File.Exists(file))
					{
						File.Delete(file);
					}
					return true;
				}
				// FileMode.Create truncates an existing file, so no old records remain beyond the
				// new ones.
				using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
				{
					foreach (ISensorValue v in values)
					{
						byte[] rec = v.ToByteArray();
						fs.Write(rec, 0, rec.Length);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): exception writing {2}: {3}", typeof(SensorChannelGroupConfigData).Name, MethodBase.GetCurrentMethod().Name, file, ex.Message);
				return false;
			}
		}

		private static bool ReadValues(string file, ISensorValueList values)
		{
			// Cleared even when the file is missing, since a missing file stands for an empty
			// list.
			values.Clear();
			if (!File.Exists(file))
			{
				return true;
			}
			try
			{
				byte[] data = File.ReadAllBytes(file);
				// Reads whole records only, so trailing bytes shorter than a record are ignored:
				// if ByteLength were 16, a 40-byte file would yield two records.
				for (int i = 0; i + SensorValue.ByteLength <= data.Length; i += SensorValue.ByteLength)
				{
					byte[] rec = new byte[SensorValue.ByteLength];
					Buffer.BlockCopy(data, i, rec, 0, rec.Length);
					SensorValue v = new SensorValue();
					// A record that FromByteArray rejects is skipped without failing the read.
					if (v.FromByteArray(rec))
					{
						values.Add(v);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): exception reading {2}: {3}", typeof(SensorChannelGroupConfigData).Name, MethodBase.GetCurrentMethod().Name, file, ex.Message);
				return false;
			}
		}
	}
}
