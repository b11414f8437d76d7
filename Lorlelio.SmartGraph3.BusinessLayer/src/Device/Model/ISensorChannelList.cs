using System;
using System.Collections.Generic;

using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// Liste der verschiedenen Messkanäle eines Geräts
	/// </summary>
    public interface ISensorChannelList : IList<ISensorChannel>
    {
		/// <summary>
		/// Finds the channel matching sensor_info by its device-specific attributes, as opposed to
		/// its SG3 id.
		/// </summary>
		ISensorChannel GetSensorByDeviceSpecificAttributes(ISensorChannel sensor_info);
		/// <summary>
		/// Erfragt einen Sensor mit SG3-DeviceId
		/// </summary>
		/// <param name="sg3_sensor_id"></param>
		/// <returns></returns>
		ISensorChannel GetSensorBySG3Id(Guid sg3_sensor_id);

		/// <summary>
		/// Erfragt einen Sensorchannel mit DeviceChannelNr
		/// </summary>
		/// <param name="channel_nr"></param>
		/// <returns></returns>
		ISensorChannel GetSensorByChannelNr(ushort channel_nr);

		/// <summary>
		/// Wieviele aktive Sensorkanäle sind in Gerät verwendet
		/// </summary>
		/// <returns></returns>
		uint GetNumActiveChannels();

		/// <summary>
		/// Liefert unter Beruecksichtigung Sensortyp und Raumzeitverschiebungssensortyp
		/// den Actilog-Logger-Sensor channel für die gesuchte Information
		/// </summary>
		/// <param name="device_channel"></param>
		/// <param name="val_typ"></param>
		/// <param name="sensor_type"></param>
		/// <returns></returns>
		ISensorChannel GetLoggerSensorChannel(ushort device_channel, ValueTypeEnum val_typ, ILoggerSensorTypeInfo sensor_type);

		/// <summary>
		/// Sagt aus ob Kanäle noch mit der via store abgefragten Konfiguration übereinstimmen
		/// </summary>
		/// <returns></returns>
		bool GetStoredConfigChanged();

		/// <summary>
		/// Gibt an ob Kanal mit Kanalid aktiv ist
		/// </summary>
		/// <returns></returns>
		bool GetChannelGroupIsActive(uint channel_group_id);

		/// <summary>
		/// Erfragt den ersten Sensor einer Kanalgruppe
		/// </summary>
		/// <param name="channel_group_id"></param>
		/// <returns></returns>
		ISensorChannel GetFirstSensorOfChannelGroup(uint channel_group_id);

		/// <summary>
		/// Sorts the channels in place.
		/// </summary>
		void Sort();
		/// <summary>
		/// Sorts the channels using the given comparison.
		/// </summary>
		void Sort(Comparison<ISensorChannel> comparison);
		/// <summary>
		/// Sorts the channels using the given comparer.
		/// </summary>
		void Sort(IComparer<ISensorChannel> comparer);
	}

} // end of namespace
