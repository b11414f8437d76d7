using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation
{
	/// <summary>
	/// A serial port by name: whether it is configured for devices, present on this machine
	/// (IsAvailable) and active for polling.
	/// </summary>
	[Serializable]
	public class SerialPortInfo
	{
		public SerialPortInfo(string port_name)
		{
			PortName = port_name;
		}

		public string PortName { get; private set; }
		public bool IsActive { get; set; }
		public bool IsAvailable { get; set; }
		public bool IsConfigured { get; set; }
	}
}
