/*
 * Sets up the four-channel serial logger by reusing the two-channel setup and changing only its
 * type code, channel limit, device type, translated name and directory name.
 */
using System;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation
{
	/// <summary>
	/// Four-channel serial logger (type code 40), otherwise as the two-channel logger.
	/// </summary>
	[Serializable]
	public class Logger_4CDevice : Logger_2CDevice
	{
		/// <summary>
		/// This hides the base constant of the same name. DirectoryName is overridden as well, so
		/// the four-channel name is returned even through a base reference.
		/// </summary>
		public const string DIR_NAME = "Logger_4c";

		public Logger_4CDevice(IDeviceSettings device_settings)
			: base(device_settings)
		{
			// The base constructor has already run, including InitPollParams, so only the type
			// code and the channel count are overwritten here.
			m_logger_type = 40;
			MaxActiveChannels = 4;
		}

		public override DeviceTypeEnum DeviceType
		{
			get { return DeviceTypeEnum.Logger4CDevice; }
		}

		public override string TypeDescription()
		{
			return TransLator.TransLate("DEVICE_TYPE_LOGGER_4C", "<Logger 4C>");
		}

		public override string DirectoryName()
		{
			return DIR_NAME;
		}
	}
}
