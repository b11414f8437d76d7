/*
 * Wraps a data-source device for the GUI by building one GuiSensorChannel per entry of its sensor
 * list, and each channel shares the same data source and client.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.GUI.Model;

namespace Lorlelio.SmartGraph3.GUI.Implementation
{
	/// <summary>
	/// A device of the data source with one GuiSensorChannel per sensor channel.
	/// </summary>
	public class GuiDevice : IGuiDevice
	{
		public GuiDevice(IDevice device, IDataSource data_source, ISG3GuiClient client)
		{
			Device = device;
			Channels = new List<IGuiSensorChannel>();
			// A device with a null sensor list gets an empty channel list, so Channels is never
			// null.
			if (device.SensorList != null)
			{
				foreach (ISensorChannel channel in device.SensorList)
				{
					Channels.Add(new GuiSensorChannel(channel, data_source, client));
				}
			}
		}

		public IDevice Device { get; private set; }

		public Guid DeviceId { get { return Device.SG3DeviceId; } }

		public string DisplayName { get { return Device.DeviceDisplayName; } }

		public IList<IGuiSensorChannel> Channels { get; private set; }

		public override string ToString()
		{
			return DisplayName;
		}
	}
}
