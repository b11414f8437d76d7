using System;
using System.Linq;
using Lorlelio.Tools.IniFile;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation
{
	/// <summary>
	/// Channel of an L2P (NG) device: adds the type name, unit text, measurement type and data type
	/// the device reports for it; the user-offset range comes from the L2P channel table.
	/// </summary>
	[Serializable]
	public class L2PSensorChannel : SensorChannel, IL2PSensorChannel
	{
		public L2PSensorChannel()
		{
			DeviceInternalSensorTypeName = "";
			DeviceInternalUnitString = "";
			ChannelGroupConfigData = new LoggerNGSensorChannelGroupConfigData();
		}

		public string DeviceInternalSensorTypeName { get; set; }
		public string DeviceInternalUnitString { get; set; }
		public byte MeasurementType { get; set; }
		public byte DataType { get; set; }

		public override bool UserOffsetEnabled
		{
			get { return L2PChannelMetaData.UserOffsetEnabled(ChannelNr); }
		}

		public override double UserOffsetMin
		{
			get { return L2PChannelMetaData.UserOffsetMin(ChannelNr); }
		}

		public override double UserOffsetMax
		{
			get { return L2PChannelMetaData.UserOffsetMax(ChannelNr); }
		}

		/// <summary>
		/// A calculated channel takes its SG3 sensor type from the calc channel configuration whose
		/// unit (LoggerUnits by UnitCode) is the unit the device reports for this channel.
		/// </summary>
		public bool SetCalcChannelSensorTypeAndUnit(IExtSensorConfigAttributes ext_sensor_config)
		{
			if (ext_sensor_config == null)
			{
				return false;
			}
			foreach (ICalcChannelConfig calc in ext_sensor_config.CalcChannels)
			{
				IL2PExtPortUnit unit = ext_sensor_config.LoggerUnits.FirstOrDefault(u => u.UnitCode == calc.UnitCode);
				if (unit != null && unit.UnitName == DeviceInternalUnitString && calc.CalcSrcChannelGroup != ChannelGroupId)
				{
					STypeInfo = new SensorTypeInfo(calc.SG3SensorType, unit.GetUnitType());
					return true;
				}
			}
			return false;
		}

		protected override bool WriteChannelToIni(IniFile ini)
		{
			bool ok = ini.IniWriteUniString(INI_SECTION, "DeviceSensorTypeName", DeviceInternalSensorTypeName ?? "");
			ok &= ini.IniWriteUniString(INI_SECTION, "DeviceUnitString", DeviceInternalUnitString ?? "");
			ok &= ini.IniWriteByte(INI_SECTION, "MeasurementType", MeasurementType);
			ok &= ini.IniWriteByte(INI_SECTION, "DataType", DataType);
			return ok;
		}

		protected override bool ReadChannelFromIni(IniFile ini)
		{
			DeviceInternalSensorTypeName = ini.IniReadUniString(INI_SECTION, "DeviceSensorTypeName", "");
			DeviceInternalUnitString = ini.IniReadUniString(INI_SECTION, "DeviceUnitString", "");
			MeasurementType = ini.IniReadByte(INI_SECTION, "MeasurementType", 0);
			DataType = ini.IniReadByte(INI_SECTION, "DataType", 0);
			return true;
		}
	}
}
