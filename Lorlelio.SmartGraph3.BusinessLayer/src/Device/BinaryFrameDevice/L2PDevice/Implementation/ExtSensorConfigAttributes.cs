/*
 * Holds an L2P device's external sensor configuration as three lists (plug-in port words,
 * calculated channels and unit names) and stores them in one INI section. The Num* setters resize
 * each list by dropping items from the end or appending default ones. ReadFromIni uses them to
 * size the lists from the stored counts, then lets each item read its own indexed keys. WriteToIni
 * writes the counts first and then each item the same way. Clone builds new item objects, so
 * editing the copy's items leaves the original's unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlelio.Tools.IniFile;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation
{
	/// <summary>
	/// External sensor configuration of an L2P device: its plug-in ports, calculated channels and
	/// units, read with command 71 and written with command 72; kept in the section ExtSensors.
	/// </summary>
	[Serializable]
	public class ExtSensorConfigAttributes : IExtSensorConfigAttributes
	{
		private const string Section = "ExtSensors";

		public List<IExtSensorPortConfig> ExtSensorPorts { get; set; }
		public List<ICalcChannelConfig> CalcChannels { get; set; }
		public List<IL2PExtPortUnit> LoggerUnits { get; set; }

		public ExtSensorConfigAttributes()
		{
			ExtSensorPorts = new List<IExtSensorPortConfig>();
			CalcChannels = new List<ICalcChannelConfig>();
			LoggerUnits = new List<IL2PExtPortUnit>();
		}

		public byte NumExtPorts
		{
			get { return (byte)ExtSensorPorts.Count; }
			set { Resize(ExtSensorPorts, value, () => new ExtSensorPortConfig()); }
		}

		public byte NumCalcChannels
		{
			get { return (byte)CalcChannels.Count; }
			set { Resize(CalcChannels, value, () => new CalcChannelConfig()); }
		}

		public byte NumUnits
		{
			get { return (byte)LoggerUnits.Count; }
			set { Resize(LoggerUnits, value, () => new L2PExtPortUnit()); }
		}

		/// <summary>
		/// Items in front keep their data. A list of 3 resized to 1 keeps only item 0; resized to
		/// 4, it keeps all three and appends one fresh default item.
		/// </summary>
		private static void Resize<T>(List<T> list, int count, Func<T> make)
		{
			while (list.Count > count)
			{
				list.RemoveAt(list.Count - 1);
			}
			while (list.Count < count)
			{
				list.Add(make());
			}
		}

		public ExtSensorConfigAttributes Clone()
		{
			ExtSensorConfigAttributes c = new ExtSensorConfigAttributes();
			// Only PortConfig needs copying, because the Byte* properties are views of that one
			// word.
			c.ExtSensorPorts = ExtSensorPorts.Select(p => (IExtSensorPortConfig)new ExtSensorPortConfig { PortConfig = p.PortConfig }).ToList();
			// The cast requires every item to be a CalcChannelConfig; any other ICalcChannelConfig
			// implementation throws InvalidCastException here. A memberwise copy is enough because
			// all its fields are values.
			c.CalcChannels = CalcChannels.Select(x => (ICalcChannelConfig)((CalcChannelConfig)x).Clone()).ToList();
			// The UnitName string reference is shared, but strings cannot change, so the copy's
			// units stay independent.
			c.LoggerUnits = LoggerUnits.Select(u => (IL2PExtPortUnit)new L2PExtPortUnit { UnitCode = u.UnitCode, UnitName = u.UnitName }).ToList();
			return c;
		}

		public bool WriteToIni(IniFile ini_file)
		{
			// The counts come before the items so that ReadFromIni can size the lists before each
			// item reads its keys.
			ini_file.IniWriteByte(Section, "NumExtPorts", NumExtPorts);
			ini_file.IniWriteByte(Section, "NumCalcChannels", NumCalcChannels);
			ini_file.IniWriteByte(Section, "NumUnits", NumUnits);
			bool ok = true;
			// &= does not short-circuit, so every item is written even after one fails, and the
			// result is false if any write returned false.
			for (int i = 0; i < ExtSensorPorts.Count; i++) ok &= ExtSensorPorts[i].WriteToIni(ini_file, Section, i);
			for (int i = 0; i < CalcChannels.Count; i++) ok &= CalcChannels[i].WriteToIni(ini_file, Section, i);
			for (int i = 0; i < LoggerUnits.Count; i++) ok &= LoggerUnits[i].WriteToIni(ini_file, Section, i);
			return ok;
		}

		public bool ReadFromIni(IniFile ini_file)
		{
			// Each count setter resizes its list, and every item, old or new, then reads its
			// indexed keys. A missing count reads as 0 and empties that list.
			NumExtPorts = ini_file.IniReadByte(Section, "NumExtPorts", 0);
			NumCalcChannels = ini_file.IniReadByte(Section, "NumCalcChannels", 0);
			NumUnits = ini_file.IniReadByte(Section, "NumUnits", 0);
			bool ok = true;
			for (int i = 0; i < ExtSensorPorts.Count; i++) ok &= ExtSensorPorts[i].ReadFromIni(ini_file, Section, i);
			for (int i = 0; i < CalcChannels.Count; i++) ok &= CalcChannels[i].ReadFromIni(ini_file, Section, i);
			for (int i = 0; i < LoggerUnits.Count; i++) ok &= LoggerUnits[i].ReadFromIni(ini_file, Section, i);
			return ok;
		}
	}

	/// <summary>A plug-in port's 32-bit configuration: byte 0 is the sensor the port found, bytes 2 and 3 are settable.</summary>
	[Serializable]
	public class ExtSensorPortConfig : IExtSensorPortConfig
	{
		public uint PortConfig { get; set; }

		/// <summary>
		/// Byte0 is read-only and byte 1 has no property; only bytes 2 and 3 can be changed here.
		/// </summary>
		public byte Byte0
		{
			get { return (byte)(PortConfig & 0xFF); }
		}

		public byte Byte2
		{
			get { return (byte)((PortConfig >> 16) & 0xFF); }
			// The mask clears bits 16 to 23 before the new byte is ORed in. For example,
			// 0x11223344 with Byte2 = 0xAB gives 0x11AB3344.
			set { PortConfig = (PortConfig & 0xFF00FFFFu) | ((uint)value << 16); }
		}

		public byte Byte3
		{
			get { return (byte)(PortConfig >> 24); }
			// The shift places the value in the top byte: 0x11223344 with Byte3 = 0xAB gives
			// 0xAB223344.
			set { PortConfig = (PortConfig & 0x00FFFFFFu) | ((uint)value << 24); }
		}

		public bool WriteToIni(IniFile ini_file, string section, int port_index)
		{
			return ini_file.IniWriteUInt32(section, "PortConfig" + port_index, PortConfig);
		}

		public bool ReadFromIni(IniFile ini_file, string section, int port_index)
		{
			// A missing key gives 0, and the method reports success either way.
			PortConfig = ini_file.IniReadUInt32(section, "PortConfig" + port_index, 0);
			return true;
		}
	}

	/// <summary>A calculated channel: source group value (offset first or scale first) times scale plus offset.</summary>
	[Serializable]
	public class CalcChannelConfig : ICalcChannelConfig
	{
		public byte CalcSrcChannelGroup { get; set; }
		public byte CalcOrderOffsetFirst { get; set; }
		public float CalcScaleFactor { get; set; }
		public float CalcOffset { get; set; }
		public byte NumDecimals { get; set; }
		public byte UnitCode { get; set; }
		public SensorTypeEnum SG3SensorType { get; set; }

		public CalcChannelConfig Clone()
		{
			return (CalcChannelConfig)MemberwiseClone();
		}

		public bool Equals(ICalcChannelConfig c)
		{
			// The floats are compared exactly, so values that differ only by rounding count as
			// unequal.
			return c != null && CalcSrcChannelGroup == c.CalcSrcChannelGroup && CalcOrderOffsetFirst == c.CalcOrderOffsetFirst &&
				   CalcScaleFactor == c.CalcScaleFactor && CalcOffset == c.CalcOffset && NumDecimals == c.NumDecimals &&
				   UnitCode == c.UnitCode && SG3SensorType == c.SG3SensorType;
		}

		public bool WriteToIni(IniFile ini_file, string section, int channel_index)
		{
			// The prefix keeps the channels apart inside the shared section; channel 2, for
			// example, uses "Calc2Scale".
			string k = "Calc" + channel_index;
			ini_file.IniWriteByte(section, k + "SrcGroup", CalcSrcChannelGroup);
			ini_file.IniWriteByte(section, k + "OffsetFirst", CalcOrderOffsetFirst);
			ini_file.IniWriteSingle(section, k + "Scale", CalcScaleFactor);
			ini_file.IniWriteSingle(section, k + "Offset", CalcOffset);
			ini_file.IniWriteByte(section, k + "Decimals", NumDecimals);
			ini_file.IniWriteByte(section, k + "Unit", UnitCode);
			// Only the result of this last write is returned; the earlier writes' results are
			// ignored.
			return ini_file.IniWriteInt32(section, k + "SensorType", (int)SG3SensorType);
		}

		public bool ReadFromIni(IniFile ini_file, string section, int channel_index)
		{
			string k = "Calc" + channel_index;
			CalcSrcChannelGroup = ini_file.IniReadByte(section, k + "SrcGroup", 0);
			CalcOrderOffsetFirst = ini_file.IniReadByte(section, k + "OffsetFirst", 0);
			// The defaults, scale 1 and offset 0, leave the source value unchanged whichever order
			// is configured.
			CalcScaleFactor = ini_file.IniReadSingle(section, k + "Scale", 1);
			CalcOffset = ini_file.IniReadSingle(section, k + "Offset", 0);
			NumDecimals = ini_file.IniReadByte(section, k + "Decimals", 1);
			UnitCode = ini_file.IniReadByte(section, k + "Unit", 0);
			SG3SensorType = (SensorTypeEnum)ini_file.IniReadInt32(section, k + "SensorType", 0);
			return true;
		}
	}

	/// <summary>A unit code of the device with its display name.</summary>
	[Serializable]
	public class L2PExtPortUnit : IL2PExtPortUnit
	{
		public byte UnitCode { get; set; }
		public string UnitName { get; set; }

		public UnitTypeEnum GetUnitType()
		{
			// A null name is treated as an empty string.
			return L2PChannelMetaData.UnitString2UnitType(UnitName ?? "");
		}

		public bool WriteToIni(IniFile ini_file, string section, int unit_index)
		{
			ini_file.IniWriteByte(section, "UnitCode" + unit_index, UnitCode);
			// A null name is stored as empty text, and only this write's result is returned.
			return ini_file.IniWriteUniString(section, "UnitName" + unit_index, UnitName ?? "");
		}

		public bool ReadFromIni(IniFile ini_file, string section, int unit_index)
		{
			UnitCode = ini_file.IniReadByte(section, "UnitCode" + unit_index, 0);
			UnitName = ini_file.IniReadUniString(section, "UnitName" + unit_index, "");
			return true;
		}
	}
}
