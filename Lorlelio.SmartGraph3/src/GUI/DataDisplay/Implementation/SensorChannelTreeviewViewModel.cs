using Lorlelio.SmartGraph3.GUI.Model;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation
{
	/// <summary>
	/// A sensor channel entry of the channel list, which can be added to a diagram.
	/// </summary>
	public class SensorChannelTreeviewViewModel
	{
		public SensorChannelTreeviewViewModel(IGuiDevice device, IGuiSensorChannel sensor_channel)
		{
			Device = device;
			SensorChannel = sensor_channel;
		}

		public IGuiDevice Device { get; private set; }

		public IGuiSensorChannel SensorChannel { get; private set; }

		public string Name { get { return Device.DisplayName + ": " + SensorChannel.Name; } }

		public override string ToString()
		{
			return Name;
		}
	}
}
