/*
 * Adds to channel-group config the display line numbers a group may use, its assigned line with
 * change flag, and an alarm-value data type byte.
 */
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model
{
	public interface ILoggerNGSensorChannelGroupConfigData : ISensorChannelGroupConfigData
	{
		List<byte> ValidDisplayLineNrList { get; set; }
		byte AssignedDisplayLineNr { get; }
		bool AssignedDisplayLineNrChanged { get; }

        byte AlarmValuesDataType { get; set; }
    }
}
