/*
 * Device families, numbered by declaration order from OtherDevice = 0 to HandheldNGDeviceXc = 8.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    [Serializable]
	public enum DeviceTypeEnum
	{
		OtherDevice = 0,
		LoggerNGDevice,
		LoggerA1SdiDevice,
		LoggerDevice,
		Logger2CDevice,
		Logger4CDevice,
		HandheldNGDevice,
		HandheldNGDeviceXp,
		HandheldNGDeviceXc
	}
}
