using System;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.Tools.IniFile;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation
{
	/// <summary>
	/// The configured serial ports in section [SerialPorts] of the program's INI file:
	/// Count=n, then PortName0/IsActive0 ... for each port.
	/// </summary>
	[Serializable]
	public class SerialPortConfig : ISerialPortConfig
	{
		private const string SECTION = "SerialPorts";

		private readonly IProgramSettings m_program_settings;

		public SerialPortConfig(IProgramSettings program_settings)
		{
			m_program_settings = program_settings;
			ConfiguredSerialPorts = new SerialPortInfoList();
		}

		public SerialPortInfoList ConfiguredSerialPorts { get; private set; }

		/// <summary>
		/// Set by the remoting client on the copy remoting hands it: WriteSerialPortConfig then
		/// hands the settings back to the service, which writes its own INI file and uses them.
		/// </summary>
		[field: NonSerialized]
		public Func<bool> WriteToService { private get; set; }

		internal void Read(IniFile ini_file)
		{
			int count = ini_file.IniReadInt32(SECTION, "Count", 0);

			ConfiguredSerialPorts.Clear();
			for (int i = 0; i < count; i++)
			{
				string port_name = ini_file.IniReadUniString(SECTION, "PortName" + i, "");
				if (String.IsNullOrEmpty(port_name) || ConfiguredSerialPorts.GetPortByName(port_name) != null)
					continue;

				SerialPortInfo port_info = new SerialPortInfo(port_name);
				port_info.IsConfigured = true;
				port_info.IsActive = ini_file.IniReadBool(SECTION, "IsActive" + i, false);
				ConfiguredSerialPorts.Add(port_info);
			}
		}

		internal bool Write(IniFile ini_file)
		{
			bool ret_val = ini_file.IniWriteInt32(SECTION, "Count", ConfiguredSerialPorts.Count);

			for (int i = 0; i < ConfiguredSerialPorts.Count && ret_val; i++)
			{
				ret_val = ini_file.IniWriteUniString(SECTION, "PortName" + i, ConfiguredSerialPorts[i].PortName)
					&& ini_file.IniWriteBool(SECTION, "IsActive" + i, ConfiguredSerialPorts[i].IsActive);
			}
			return ret_val;
		}

		public bool WriteSerialPortConfig()
		{
			try
			{
				if (WriteToService != null)
					return WriteToService();
				return Write(new IniFile(m_program_settings.IniFileName));
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
					MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
		}
	}
}
