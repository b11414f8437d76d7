using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model
{
	/// <summary>
	/// The settings of the background services. Remoting carries them by value, so an
	/// implementation is [Serializable].
	/// </summary>
	public interface IBackgroundSettings
	{
		IProgramSettings ProgramSettings { get; }
		IDeviceSettings DeviceSettings { get; }
		ISerialPortConfig SerialPortConfig { get; }

		bool ReadBackgroundSettings();
		bool WriteBackgroundSettings();
	}
}
