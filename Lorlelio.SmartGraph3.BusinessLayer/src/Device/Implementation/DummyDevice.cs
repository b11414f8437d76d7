using System;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
	/// <summary>
	/// Placeholder device the data source hands out (GetDummyDevice) where a device object is needed
	/// but no real device stands behind it: it has no capabilities, so every device action is refused.
	/// </summary>
	[Serializable]
	public class DummyDevice : Device
	{
		public const string DIR_NAME = "Dummy";

		/// <summary>
		/// Passes a freshly constructed DeviceConfigData to the base, since no device configuration
		/// is ever read for a dummy.
		/// </summary>
		public DummyDevice(IDeviceSettings device_settings)
			: base(device_settings, new DeviceConfigData())
		{
			// Set after the base constructor has run, so the dummy is marked as not offering
			// measured values whatever the base left here.
			CanReportValues = false;
		}

		public override DeviceTypeEnum DeviceType
		{
			get { return DeviceTypeEnum.OtherDevice; }
		}

		public override string TypeDescription()
		{
			return TransLator.TransLate("DEVICE_TYPE_DUMMY", "<no device>");
		}

		public override string DirectoryName()
		{
			// A constant, so every dummy device gives the same folder name.
			return DIR_NAME;
		}

		public override ISensorChannel NewSensorChannel()
		{
			// The plain base channel, which writes and reads no device-specific INI keys of its
			// own.
			return new SensorChannel();
		}

		public override bool ReadDeviceConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, ISG3DataSource data_source, IProtocolManager protocol_manager, IConnection connection)
		{
			return NotSupported("reading the configuration");
		}

		public override bool WriteDeviceConfig(ISG3GuiClient client, IConnection connection)
		{
			return NotSupported("writing the configuration");
		}

		public override bool ReadBinaryConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, IConnection connection, IBinaryDeviceConfigFile config_file)
		{
			return NotSupported("a binary configuration");
		}

		public override bool WriteBinaryConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, IConnection connection, IBinaryDeviceConfigFile config_file)
		{
			return NotSupported("a binary configuration");
		}
	}
}
