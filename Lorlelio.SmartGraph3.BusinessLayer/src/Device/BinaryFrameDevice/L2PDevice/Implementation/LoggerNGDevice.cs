using System;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation
{
	/// <summary>
	/// Network data logger of the NG family: reached over TCP/IP (found by the UDP scan) or USB, with network settings and external sensor ports.
	/// </summary>
	[Serializable]
	public class LoggerNGDevice : L2PDevice
	{
		public const string DIR_NAME = "Logger_NG";

		public LoggerNGDevice(IDeviceSettings device_settings)
			: base(device_settings)
		{
			IsLoggerNGDeviceFamily = true;
			SupportsNetworkConnection = true;
			IPConfigSupported = true;
			ExtSensorConfigSupported = true;
		}

		public override DeviceTypeEnum DeviceType
		{
			get { return DeviceTypeEnum.LoggerNGDevice; }
		}

		public override string TypeDescription()
		{
			return TransLator.TransLate("DEVICE_TYPE_LOGGER_NG", "<Logger NG>");
		}

		public override string DirectoryName()
		{
			return DIR_NAME;
		}
	}
}
