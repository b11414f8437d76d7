using System;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.Tools.IniFile;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation
{
	/// <summary>
	/// The settings of the background services, all in the program's INI file: the program
	/// settings, the device settings and the serial port configuration. Remoting carries them by
	/// value.
	/// </summary>
	[Serializable]
	public class BackgroundSetgs : IBackgroundSettings
	{
		private readonly DeviceSetgs m_device_settings = new DeviceSetgs();
		private readonly SerialPortConfig m_serial_port_config;

		public BackgroundSetgs(IProgramSettings program_settings)
		{
			ProgramSettings = program_settings;
			m_serial_port_config = new SerialPortConfig(program_settings);
		}

		public IProgramSettings ProgramSettings { get; private set; }

		public IDeviceSettings DeviceSettings
		{
			get { return m_device_settings; }
		}

		public ISerialPortConfig SerialPortConfig
		{
			get { return m_serial_port_config; }
		}

		/// <summary>
		/// Reads the program settings too; a missing file or value keeps its default.
		/// </summary>
		public bool ReadBackgroundSettings()
		{
			try
			{
				bool ret_val = ProgramSettings.ReadProgramSettings();
				IniFile ini_file = new IniFile(ProgramSettings.IniFileName);

				m_device_settings.Read(ini_file);
				m_serial_port_config.Read(ini_file);
				return ret_val;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
					MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
		}

		public bool WriteBackgroundSettings()
		{
			try
			{
				IniFile ini_file = new IniFile(ProgramSettings.IniFileName);

				return ProgramSettings.WriteToIni(ini_file, ProgramSettings.MainIniSectionName)
					&& m_device_settings.Write(ini_file)
					&& m_serial_port_config.Write(ini_file);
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
