using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.GUI.Model
{
	/// <summary>
	/// A device as the GUI shows it: the device from the data source with its channels.
	/// </summary>
	public interface IGuiDevice
	{
		IDevice Device { get; }

		Guid DeviceId { get; }

		string DisplayName { get; }

		IList<IGuiSensorChannel> Channels { get; }
	}
}
