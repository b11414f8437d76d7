using System;
using System.Collections.Generic;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation
{
	[Serializable]
	public class SerialPortInfoList : List<SerialPortInfo>
	{
		/// <summary>
		/// Port names compare without case ("COM1" = "com1"); null when the port is not in the list.
		/// </summary>
		public SerialPortInfo GetPortByName(string port_name)
		{
			return Find(port => String.Equals(port.PortName, port_name, StringComparison.OrdinalIgnoreCase));
		}
	}
}
