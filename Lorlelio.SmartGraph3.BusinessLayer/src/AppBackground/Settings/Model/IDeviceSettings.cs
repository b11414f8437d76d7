namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model
{
	/// <summary>
	/// Settings the device classes, the USB monitor, the UDP server and the data store take.
	/// </summary>
	public interface IDeviceSettings
	{
		ushort DefaultDeviceUDPPort { get; }
		ushort DefaultPCUDPPort { get; }
		ushort DefaultDeviceTCPPort { get; }
		bool AllowTallafenDevices { get; }
		/// <summary>
		/// Timeout in ms for opening a LoggerNG-type USB device.
		/// </summary>
		uint LoggerNGTimeout { get; }
		/// <summary>
		/// How many backup folders of deleted devices are kept.
		/// </summary>
		int MaxDeviceBackupDirs { get; }
		/// <summary>
		/// Where the UDP server sends its scans: the limited broadcast address unless a run points it elsewhere.
		/// </summary>
		string UDPBroadcastAddress { get; }
	}
}
