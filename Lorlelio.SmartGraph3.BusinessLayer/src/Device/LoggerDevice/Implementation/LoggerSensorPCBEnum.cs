/*
 * Explicit sensor board codes with 3 and 13 unassigned; PCBInvalid is 9999, so the default value 0
 * is PCBInternal, not PCBInvalid.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation
{
    [Serializable]
	public enum LoggerSensorPCBEnum
	{
		PCBInvalid = 9999,
		PCBInternal = 0,
		PCBExtSens1 = 1,
		PCBExtSens2 = 2,
		PCBThcB = 4,
		PCBThcE = 5,
		PCBThcJ = 6,		
		PCBThcK = 7,
		PCBThcN = 8,
		PCBThcR = 9,
		PCBThcS = 10,
		PCBThcT = 11,
		PCBBaro = 12,
		PCBA1Sdi = 14
	}
}
