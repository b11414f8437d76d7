using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model
{
	/// <summary>
	/// The serial ports the user configured for devices.
	/// </summary>
	public interface ISerialPortConfig
	{
		SerialPortInfoList ConfiguredSerialPorts { get; }
		bool WriteSerialPortConfig();
	}
}
