using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation
{
	/// <summary>
	/// Channel group of an L2P (NG) device: adds the display lines the group may be shown on, the
	/// line it is assigned to and the data type of its alarm values (as the device reports them).
	/// </summary>
	[Serializable]
	public class LoggerNGSensorChannelGroupConfigData : SensorChannelGroupConfigData, ILoggerNGSensorChannelGroupConfigData
	{
		public LoggerNGSensorChannelGroupConfigData()
		{
			ValidDisplayLineNrList = new List<byte>();
			AlarmValuesDataType = 22;
			ValOffsetDataType = 22;
		}

		public List<byte> ValidDisplayLineNrList { get; set; }
		public byte AlarmValuesDataType { get; set; }

		public byte AssignedDisplayLineNr
		{
			get { return m_current.AssignedDisplayLineNr; }
		}

		public bool AssignedDisplayLineNrChanged
		{
			get { return m_current.AssignedDisplayLineNr != m_edited.AssignedDisplayLineNr; }
		}

		public override bool WriteToIni(IProtocolManager protocol_manager, Tools.IniFile.IniFile sensor_ini, string directory_name)
		{
			sensor_ini.IniWriteByteArray(Section, "ValidDisplayLines", ValidDisplayLineNrList.ToArray());
			sensor_ini.IniWriteByte(Section, "AlarmValuesDataType", AlarmValuesDataType);
			return base.WriteToIni(protocol_manager, sensor_ini, directory_name);
		}

		public override bool ReadFromIni(IProtocolManager protocol_manager, Tools.IniFile.IniFile sensor_ini, double val_min, double val_max, string directory_name)
		{
			ValidDisplayLineNrList = new List<byte>(sensor_ini.IniReadByteArray(Section, "ValidDisplayLines") ?? new byte[0]);
			AlarmValuesDataType = sensor_ini.IniReadByte(Section, "AlarmValuesDataType", 22);
			return base.ReadFromIni(protocol_manager, sensor_ini, val_min, val_max, directory_name);
		}
	}
}
