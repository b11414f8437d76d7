namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model
{
	/// <summary>
	/// The remoting client's dispatcher switches on the long names, the proxies then check the
	/// short ones: each long name is the same value as its short name.
	/// </summary>
	public enum SG3BackgroundEventTypeEnum
	{
		DataSourceChange,
		DeviceStatusChange,
		NewDeviceNeedsFirmwareEvent,
		Protocol,
		UDPDeviceListChanged,

		DataSource_DataChanged_Event = DataSourceChange,
		DeviceManager_DeviceStatusChange_Event = DeviceStatusChange,
		USBMonitor_NewDeviceNeedsFirmware_Event = NewDeviceNeedsFirmwareEvent,
		ProtocolManager_ProtocolStatusChanged_Event = Protocol,
		UDPServer_UDPDeviceListChanged_Event = UDPDeviceListChanged
	}
}
