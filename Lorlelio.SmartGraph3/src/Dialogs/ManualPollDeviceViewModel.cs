using System.ComponentModel;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.Dialogs
{
	/// <summary>
	/// One row of the manual poll dialog: a device, or a configured serial port with no device known
	/// on it yet. Ticking IsActive marks the row as changed, so CommandDoManualPoll saves it.
	/// </summary>
	public class ManualPollDeviceViewModel : INotifyPropertyChanged
	{
		private bool m_is_active;

		public ManualPollDeviceViewModel(IDevice device, SerialPortInfo port_info, bool is_available)
		{
			TheDevice = device;
			PortInfo = port_info;
			IsSerialDevice = port_info != null;
			IsAvailable = is_available;
			AutoPollActive = device != null && device.ConfigData.AutoPollActive;
			m_is_active = device != null ? device.ConfigData.ManualPollActive : port_info.IsActive;
		}

		public IDevice TheDevice { get; private set; }

		public SerialPortInfo PortInfo { get; private set; }

		public bool IsSerialDevice { get; private set; }

		public bool IsAvailable { get; private set; }

		public bool AutoPollActive { get; private set; }

		public bool DataChanged { get; private set; }

		public bool IsActive
		{
			get { return m_is_active; }
			set
			{
				if (m_is_active == value)
					return;
				m_is_active = value;
				DataChanged = true;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("IsActive"));
			}
		}

		public string Name
		{
			get
			{
				string name = TheDevice != null ? TheDevice.DeviceDisplayName : "?";
				return PortInfo != null ? name + " (" + PortInfo.PortName + ")" : name;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
