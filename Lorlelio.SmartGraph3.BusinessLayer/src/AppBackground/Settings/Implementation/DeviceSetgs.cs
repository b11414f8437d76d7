/*
 * Holds the device settings, with defaults set in the constructor. Read replaces each value from
 * the INI file, using the same constant as fallback, so a missing key gives the same value as a
 * new object. Write stores all seven values back under the same key names. The setters are
 * private, so only the constructor and Read change the values here.
 */
using System;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.Tools.IniFile;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation
{
	/// <summary>
	/// The device settings in section [DeviceSettings] of the program's INI file; a missing value
	/// keeps its default.
	/// </summary>
	[Serializable]
	public class DeviceSetgs : IDeviceSettings
	{
		private const string SECTION = "DeviceSettings";

		/// <summary>
		/// The port numbers are ushort, so each one read or written stays within 0 to 65535.
		/// </summary>
		private const ushort DEFAULT_DEVICE_UDP_PORT = 5001;
		private const ushort DEFAULT_PC_UDP_PORT = 5002;
		private const ushort DEFAULT_DEVICE_TCP_PORT = 5000;
		private const uint DEFAULT_LOGGERNG_TIMEOUT = 5000;
		private const int DEFAULT_MAX_DEVICE_BACKUP_DIRS = 5;
		private const string DEFAULT_UDP_BROADCAST_ADDRESS = "255.255.255.255";

		public DeviceSetgs()
		{
			DefaultDeviceUDPPort = DEFAULT_DEVICE_UDP_PORT;
			DefaultPCUDPPort = DEFAULT_PC_UDP_PORT;
			DefaultDeviceTCPPort = DEFAULT_DEVICE_TCP_PORT;
			LoggerNGTimeout = DEFAULT_LOGGERNG_TIMEOUT;
			MaxDeviceBackupDirs = DEFAULT_MAX_DEVICE_BACKUP_DIRS;
			UDPBroadcastAddress = DEFAULT_UDP_BROADCAST_ADDRESS;
		}

		public ushort DefaultDeviceUDPPort { get; private set; }
		public ushort DefaultPCUDPPort { get; private set; }
		public ushort DefaultDeviceTCPPort { get; private set; }
		/// <summary>
		/// This has no constant. The constructor leaves it at false, and Read also falls back to
		/// false.
		/// </summary>
		public bool AllowTallafenDevices { get; private set; }
		public uint LoggerNGTimeout { get; private set; }
		public int MaxDeviceBackupDirs { get; private set; }
		public string UDPBroadcastAddress { get; private set; }

		internal void Read(IniFile ini_file)
		{
			// Each key name here must match the one used in Write, or a saved value would not be
			// read back.
			DefaultDeviceUDPPort = ini_file.IniReadUInt16(SECTION, "DefaultDeviceUDPPort", DEFAULT_DEVICE_UDP_PORT);
			DefaultPCUDPPort = ini_file.IniReadUInt16(SECTION, "DefaultPCUDPPort", DEFAULT_PC_UDP_PORT);
			DefaultDeviceTCPPort = ini_file.IniReadUInt16(SECTION, "DefaultDeviceTCPPort", DEFAULT_DEVICE_TCP_PORT);
			AllowTallafenDevices = ini_file.IniReadBool(SECTION, "AllowTallafenDevices", false);
			LoggerNGTimeout = ini_file.IniReadUInt32(SECTION, "LoggerNGTimeout", DEFAULT_LOGGERNG_TIMEOUT);
			MaxDeviceBackupDirs = ini_file.IniReadInt32(SECTION, "MaxDeviceBackupDirs", DEFAULT_MAX_DEVICE_BACKUP_DIRS);
			UDPBroadcastAddress = ini_file.IniReadUniString(SECTION, "UDPBroadcastAddress", DEFAULT_UDP_BROADCAST_ADDRESS);
		}

		internal bool Write(IniFile ini_file)
		{
			// The && chain stops at the first write that fails and returns false. Values written
			// before that failure stay in the file. Example: if the third write fails, the two UDP
			// ports are saved and the rest are not.
			return ini_file.IniWriteUInt16(SECTION, "DefaultDeviceUDPPort", DefaultDeviceUDPPort)
				&& ini_file.IniWriteUInt16(SECTION, "DefaultPCUDPPort", DefaultPCUDPPort)
				&& ini_file.IniWriteUInt16(SECTION, "DefaultDeviceTCPPort", DefaultDeviceTCPPort)
				&& ini_file.IniWriteBool(SECTION, "AllowTallafenDevices", AllowTallafenDevices)
				&& ini_file.IniWriteUInt32(SECTION, "LoggerNGTimeout", LoggerNGTimeout)
				&& ini_file.IniWriteInt32(SECTION, "MaxDeviceBackupDirs", MaxDeviceBackupDirs)
				&& ini_file.IniWriteUniString(SECTION, "UDPBroadcastAddress", UDPBroadcastAddress);
		}
	}
}
