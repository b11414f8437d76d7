using System.Collections.Generic;

using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// 	Gerätelistenschnittstelle
	/// </summary>
    public interface IDeviceList : IList<IDevice>
    {
		/// <summary>
		/// Finds a listed device that matches src_dev by its device-specific attributes, as opposed
		/// to its SG3 id.
		/// </summary>
		IDevice GetDeviceByDeviceSpecificAttributes(IDevice src_dev);
		/// <summary>
		/// Erfragt ein Gerät mit bestimmter DeviceSpecificId und Objekt-Typ
		/// </summary>
		/// <param name="device_id"></param>
		/// <returns></returns>
		IDevice GetDeviceByDeviceSpecificId(ulong device_id, System.Type dev_type);

	    /// <summary>
	    /// Same lookup as the overload above, but takes the device type enum instead of a
	    /// System.Type.
	    /// </summary>
	    IDevice GetDeviceByDeviceSpecificId(ulong device_id, DeviceTypeEnum dev_type);

		/// <summary>
	    /// Erfragt ein Gerät mit SG3-DeviceId
	    /// </summary>
	    /// <param name="device_id"></param>
	    /// <returns></returns>
		IDevice GetDeviceBySG3Id(System.Guid device_id);

		/// <summary>
		/// Erfragt einen DeviceChannel mit SG3-SensorId
		/// </summary>
		/// <param name="channel_id"></param>
		/// <param name="device"></param>
		/// <returns></returns>
		ISensorChannel GetChannelBySG3Id(System.Guid channel_id, ref IDevice device);

		/// <summary>
		/// Erfragt einen DeviceChannel mit SG3-SensorId
		/// </summary>
		/// <param name="channel_id"></param>
		/// <returns></returns>
		ISensorChannel GetChannelBySG3Id(System.Guid channel_id);

		/// <summary>
		/// Erfragt Gerät anhand eines Sensors eines Geräts
		/// </summary>
		/// <param name="sensor_id"></param>
		/// <returns></returns>
		IDevice GetDeviceForSensor(System.Guid sensor_id);

		/// <summary>
		/// Ermittelt aktuell um eins erhöhte SG3-Nr von Geräten
		/// </summary>
		/// <returns></returns>
	    ulong GetNextDeviceNr();

		/// <summary>
		/// Entfern Gerät aus derzeitiger internen Liste
		/// </summary>
		/// <param name="compare_dev"></param>
		void RemoveDevice(IDevice compare_dev);

	    /// <summary>
	    /// Fügt Device in die Liste ein
	    /// </summary>
	    /// <param name="connected_device"></param>
	    void AddDevice(IDevice connected_device);

		/// <summary>
		/// Sortiert, genutzt um nach Geräteverbindungsoperation eine sinnvolle Reihenfolge
		/// (erst am Anfang identifizierte katalogisierte Geräte, danach unbekannte SN)
		/// zu erhalten - genutzt in Geräteverbindungsdialogen und Config-Anzeige.
		/// </summary>
	    void Sort();

	    /// <summary>
	    /// Sortiert, genutzt um nach Geräteverbindungsoperation eine sinnvolle Reihenfolge
	    /// (erst am Anfang identifizierte katalogisierte Geräte, danach unbekannte SN)
	    /// zu erhalten - genutzt in Geräteverbindungsdialogen und Config-Anzeige.
	    /// </summary>
	    /// <param name="comparison"/>
	    void Sort(System.Comparison<IDevice> comparison);

	    /// <summary>
	    /// Sortiert, genutzt um nach Geräteverbindungsoperation eine sinnvolle Reihenfolge
	    /// (erst am Anfang identifizierte katalogisierte Geräte, danach unbekannte SN)
	    /// zu erhalten - genutzt in Geräteverbindungsdialogen und Config-Anzeige.
	    /// </summary>
	    /// <param name="comparer"/>
	    void Sort(IComparer<IDevice> comparer);

	    /// <summary>
	    /// Sortiert, genutzt um nach Geräteverbindungsoperation eine sinnvolle Reihenfolge
	    /// (erst am Anfang identifizierte katalogisierte Geräte, danach unbekannte SN)
	    /// zu erhalten - genutzt in Geräteverbindungsdialogen und Config-Anzeige.
	    /// </summary>
	    /// <param name="index"/>
	    /// <param name="count"/>
	    /// <param name="comparer"/>
	    void Sort(int index, int count, IComparer<IDevice> comparer);

	    /// <summary>
		/// Vergleichsfunktion zur Sortierung nach deviceType-Class und Seriennr
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		int CompareDeviceBySG3Nr(IDevice a, IDevice b);
    }

} // end of namespace
