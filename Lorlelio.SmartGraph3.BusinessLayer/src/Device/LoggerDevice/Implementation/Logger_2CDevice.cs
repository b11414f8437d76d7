/*
 * Sets up the two-channel serial logger on top of the LoggerDevice base. The constructor fixes its
 * type code, channel limit, supported operations and local altitude range, and the overrides give
 * its device type, translated name and directory name.
 */
using System;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation
{
	/// <summary>
	/// Two-channel serial logger (type code 5): configurable, with clock, reset and value store.
	/// </summary>
	[Serializable]
	public class Logger_2CDevice : LoggerDevice
	{
		public const string DIR_NAME = "Logger_2c";

		public Logger_2CDevice(IDeviceSettings device_settings)
			: base(device_settings)
		{
			m_logger_type = 5;
			MaxActiveChannels = 2;
			CanWriteConfig = true;
			CanSetClock = true;
			CanReset = true;
			CanStoreValues = true;
			StoreActiveSupported = true;
			StoreParamsSupported = true;
			ActChannelSupported = true;
			LocalAltitudeMax = 2000;
			LocalAltitudeMin = -100;
			// This runs after the flags are set, so the poll parameters are initialised with value
			// storage enabled.
			ConfigData.InitPollParams(CanStoreValues);
		}

		public override DeviceTypeEnum DeviceType
		{
			get { return DeviceTypeEnum.Logger2CDevice; }
		}

		public override string TypeDescription()
		{
			return TransLator.TransLate("DEVICE_TYPE_LOGGER_2C", "<Logger 2C>");
		}

		public override string DirectoryName()
		{
			return DIR_NAME;
		}
	}
}
