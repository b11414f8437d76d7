using System;

using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// 	Messkanalgruppe, enthält den Sensortyp, konfigurationsspezifische Daten
	/// und Messkanaldaten
	/// </summary>
    public interface ISensorChannelGroupConfigData
    {
	    /// <summary>
	    /// Releases the group's resources; declared here because the interface does not derive from
	    /// IDisposable.
	    /// </summary>
	    void Dispose();

	    /// <summary>
	    /// Current values, holding the state as last read or written.
	    /// </summary>
	    IChangeableSensorChannelGroupAttributes CurrentValues { get; set; }
		/// <summary>
		/// Edited values; the ...Changed properties compare them against CurrentValues.
		/// </summary>
		IChangeableSensorChannelGroupAttributes EditedValues { get; set; }

		/// <summary>
		/// 	eindeutige Kanalgruppen-Nummer für einen bestimmten
		/// Messkanal
		/// </summary>
		uint ChGroupId { get; set; }

		/// <summary>
		/// Aktueller Sensorgruppen-Konfigurationszustand entspricht Sensorkanaldatenquelle
		/// </summary>
	    bool GroupConfigChanged { get; }

		/// <summary>
		/// Alarmierung soll aktiv sein
		/// </summary>
		bool AlarmActive { get; }

		/// <summary>
		/// Alarmierung soll (immer) beim Speichermesswert überwacht werden
		/// </summary>
		bool AlarmAtSample { get; }

		/// <summary>
		/// Alarm soll bei Messwertunterschreitung des low-Wertes erst auftreten, wenn Messwert-low + alarmHyst überschritten ist
		/// und HIGH + Hyst eingehalten ist.
		/// </summary>
		double AlarmHyst { get; }

		/// <summary>
		/// Alarm soll bei Messwertüberschreitung des high-Wertes ausgelöst werden
		/// </summary>
		double AlarmMax { get; }

		/// <summary>
		/// Alarm soll bei Messwertunterschreitung des low-Wertes ausgelöst werden
		/// </summary>
		double AlarmMin { get; }

		/// <summary>
		/// Recipient group to notify when an alarm fires.
		/// </summary>
		uint AlarmRecipientGroup { get; }

		/// <summary>
		/// Liefert von der Gruppenkonfiguration evtl. abweichende variable maximale Alarmwerte
		/// </summary>
		ISensorValueList AlarmMaxValues { get;  }

		/// <summary>
		/// Liefert von der Gruppenkonfiguration evtl. abweichende variable minimale Alarmwerte
		/// </summary>
		ISensorValueList AlarmMinValues { get; }

		/// <summary>
		/// einer der Alarmmaxmin-Werte von Gerätedaten abweichend
		/// </summary>
		bool DeviceAlarmConfigChanged { get; }

		/// <summary>
		/// betrifft die in der smartGRAPH-DB verwalteten Daten
		/// </summary>
		bool SG3AlarmConfigChanged { get; }

		/// <summary>
		/// Anzahl der im Anzeigewert anzuzeigenden Nachkommastellen
		/// </summary>
		ushort DecimalPlaces { get; }

		/// <summary>
		/// editierung der Nachkommastellen-Anzahl
		/// </summary>
		bool DecimalPlacesChanged { get; }

		/// <summary>
		/// Wert für Offsetdaten-Anzeige
		/// </summary>
	    byte ValOffsetDataType { get; set; }

		/// <summary>
		/// Offsetwert, falls die Option im Gerät verfügbar ist, ansonsten 0
		/// </summary>
	    double ValOffset { get; }

	    /// <summary>
	    /// Von neutraler Konfigurationsansicht aus aufgerufen
	    /// Ermittelt ob ValueOffset im Gerät bezüglich Konfigurierung aktiv ist
	    /// </summary>
	    bool ValueOffsetChanged { get; }

		/// <summary>
		/// Gerätesensorgruppenbeschreibung, kann von Nutzer benannt werden
		/// </summary>
		string SensorDescription { get; }

		/// <summary>
		/// True if the sensor description has been edited.
		/// </summary>
		bool SensorDescriptionChanged { get; }

		/// <summary>
		/// Sensorkanalgruppenname, kann von Nutzer benannt werden
		/// </summary>
		string SensorName { get; }

		/// <summary>
		/// True if the sensor name has been edited.
		/// </summary>
		bool SensorNameChanged { get; }

		/// <summary>
		/// Setzt die aktuellen Konfigurationsdaten in die editierten Konfigurationsdaten, wenn einzeln StoreActive- oder PollActive-- Änderung ohne
		/// Schreibaktion werden sollen
		/// </summary>
		void SetGroupEditedValues();

		/// <summary>
		/// Sets the edited values from set_data rather than from this group's current values.
		/// </summary>
		void SetGroupEditedValues(ISensorChannelGroupConfigData set_data);

		/// <summary>
		/// Setzt die editierten Konfigurationsdaten in die aktuellen Konfigurationsdaten nach einem Schreibvorgang
		/// </summary>
	    void SetChangedGroupValues();
		/// <summary>
		/// Gibt an, ob das Gerät/die Gruppe noch mit dem gespeicherten Wert überein stimmt
		/// </summary>
		/// <returns></returns>
		bool GetStoredConfigChanged();

		/// <summary>
		/// Kopiert Attribute der Sensorchannelgroupconfigdata die nicht wie UserOffsets und Alarmierungsparamter direkt
		/// ins Gerät geschrieben werden.
		/// </summary>
		/// <param name="source"></param>
		void CopyNonStoredAttributes(ISensorChannelGroupConfigData source);

		/// <summary>
		/// Setzt die aktuellen Non-Stored Aattribute als EDIT-Attribute, wenn sonst nicht gesetzt.
		/// </summary>
		void SetNonStoredGroupValues();

		/// <summary>
		/// Display text for the group.
		/// </summary>
		string ToString();

		/// <summary>
		/// Schreibt diese Datei in ini-Datei
		/// </summary>
		/// <param name="protocol_manager"></param>
		/// <param name="sensor_ini"></param>
		/// <param name="directory_name"></param>
		/// <returns></returns>
		bool WriteToIni(IProtocolManager protocol_manager, Tools.IniFile.IniFile sensor_ini, string directory_name);

		/// <summary>
		/// Schreibt die aktuellen Alarmwertlisten in Datei
		/// </summary>
		/// <param name="protocol_manager"></param>
		/// <param name="directory_name"></param>
		/// <returns></returns>
		bool WriteAlarmValueLists(IProtocolManager protocol_manager, string directory_name);

		/// <summary>
		/// Liest die aktuellen Alarmwertlisten aus Datei
		/// </summary>
		/// <param name="protocol_manager"></param>
		/// <param name="directory_name"></param>
		/// <returns></returns>
		bool ReadAlarmValueLists(IProtocolManager protocol_manager, string directory_name);

		/// <summary>
		/// Liest die Gruppenkonfiguration aus ini-Datei
		/// </summary>
		/// <param name="protocol_manager"></param>
		/// <param name="sensor_ini"></param>
		/// <param name="val_min"></param>
		/// <param name="val_max"></param>
		/// <param name="directory_name"></param>
		/// <returns></returns>
		bool ReadFromIni(IProtocolManager protocol_manager, Tools.IniFile.IniFile sensor_ini, double val_min, double val_max, string directory_name);
	}

} // end of namespace
