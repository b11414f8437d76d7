using System;

using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// 	Schnittstelle eines neutralen Actilog-Gerätes, welches im Gerätemanager verwaltet wird
	/// </summary>
    public interface IDevice
    {
		/// <summary>
		/// Typ des Devices (Logger, Actilog, ActilogNG...)
		/// </summary>
		DeviceTypeEnum DeviceType { get; }

		/// <summary>
		/// für Anzeigesteuerung: true = Logger, Smartlog,Smartsense
		/// </summary>
	    bool IsLoggerDeviceFamily { get; }

		/// <summary>
		/// für Anzeigesteuerung: true = Smartlog NG, Smartsense NG und IndoorsNG
		/// </summary>
	    bool IsLoggerNGDeviceFamily { get; }

		/// <summary>
		/// für Anzeigesteuerung: true = HandheldNG und IndoorsNG
		/// </summary>
	    bool IsHandheldNGDeviceFamily { get; }

		/// <summary>
		/// für Anzeigesteuerung: true = Logger-/HandheldNG-Familie
		/// </summary>
	    bool IsNGDeviceFamily { get; }

		/// <summary>
		/// Kann Textlabel zur Beschreibung auf Gerät beschreiben
		/// </summary>
	    bool DeviceLabelSupported { get; }

		/// <summary>
		/// Unterstützt StoreActive (die Messung ein- und ausschalten) nicht Start/StopMode
		/// </summary>
	    bool StoreActiveSupported { get; }

		/// <summary>
		/// Unterstützt volle Speichermesskonfiguration (Mess-/Speicherintervall, Start-Stopmode, Preselection)
		/// </summary>
	    bool StoreParamsSupported { get; }

		/// <summary>
		/// Unterstützt getrennt konfigurierbare Device-Button-Deaktivierung für lokale und serielle bzw. USB-Verbindung
		/// </summary>
	    bool DeviceButtonDisabledSupported { get; }

		/// <summary>
		/// Unterstützt getrennt konfigurierbare Device-Speaker-Deaktivierung für lokale und serielle bzw. USB-Verbindung
		/// </summary>
		bool SpeakerDisabledSupported { get; }

		/// <summary>
		/// Parameter LocalAltitude im Gerät wird unterstützt
		/// </summary>
		bool DeviceAltitudeSupported { get; }

      	/// <summary>
		/// Gerät unterstützt die Tool-basierte Änderung der LicenseType-Definition (Konfiguration)
      	/// </summary>
	    bool LicenseSupported { get; }

		/// <summary>
		/// Unterstützung der Erweiterten Sensorkonfiguration (Plug-In-Sensoren)
		/// </summary>
	    bool ExtSensorConfigSupported { get; }

		/// <summary>
		/// Unterstützt getrennte Aktivierung jedes Kanals
		/// </summary>
	    bool ChannelStoreActiveSupported { get; }

		/// <summary>
		/// Unterstützt Displayzeilennummer für Sensorkanalgruppen
		/// </summary>
	    bool ChGroupDisplayLineSupported { get; }

		/// <summary>
		/// Unterstützt Alarmeinstellungen für Sensorkanalgruppen
		/// </summary>
		bool ChGroupAlarmSettingsSupported { get; }

		/// <summary>
		/// Unterstützt Sensorsystemoffset für Sensorkanalgruppen
		/// </summary>
	    bool ChGroupUserOffsetSupported { get; }

	    /// <summary>
	    /// Sensorkanäle unterstützen Label
	    /// </summary>
	    bool ChannelGroupLabelSupported { get; }

		/// <summary>
		/// unterstützte aktive Kanalanzahl
		/// </summary>
	    ushort MaxActiveChannels { get; }

		/// <summary>
		/// Unterstützt Änderung der Konfiguration auf Gerät
		/// </summary>
	    bool CanWriteConfig { get; }

		/// <summary>
		/// Unterstützt Setzen der Geräteuhr mit Rechnerzeit
		/// </summary>
	    bool CanSetClock { get; }

		/// <summary>
		/// Unterstützt wird mit Geräteneustart
		/// </summary>
	    bool CanReset { get; }

		/// <summary>
		/// Gerät kann Messwerte liefern
		/// </summary>
	    bool CanReportValues { get; }

		/// <summary>
		/// Unterstützt firmwareupdate
		/// </summary>
	    bool CanUpdateFirmware { get; }

		/// <summary>
		/// Unterstützt Lizenz-Upgrade
		/// </summary>
	    bool CanUpgradeLicense { get; }

		/// <summary>
		/// Unterstützt OnlineNonMeasuringmode (bestimmte IndoorsNG-Versionen)
		/// </summary>
	    bool DeviceSupportsCurrentDataMC { get; }

		/// <summary>
		/// Unterstützt Store-Values-Funktion
		/// </summary>
	    bool CanStoreValues { get; }

		/// <summary>
		/// Gerät unterstützt das begrenzte Abfragen ausgedünnter Schnappschusswerte
		/// </summary>
		bool StoresSnapShots { get; }

		/// <summary>
		/// Unterstützt Anzeige des aktiven, abgefragten Kanals
		/// </summary>
		bool ActChannelSupported { get; }

		/// <summary>
		/// Unterstützt Kommunikation über Ethernet
		/// </summary>
		bool SupportsNetworkConnection { get; }

		/// <summary>
		/// Unterstützt Kommunikation über USB
		/// </summary>
		bool SupportsUSBConnection { get; }

		/// <summary>
		/// Unterstützt Kommunikation über serielle Schnittstelle
		/// </summary>
		bool SupportsSerialConnection { get; }

		/// <summary>
		/// Unterstützung der Einstellung der IP-Konfiguration (fester IP oder DHCP)
		/// </summary>
		bool IPConfigSupported { get; }

		/// <summary>
		/// Unterstützung der Einstellung der seriellen Schnittstellenkonfiguration
		/// </summary>
		bool SerialConfigSupported { get; }

		/// <summary>
		/// Zähler der Abfragefehler
		/// </summary>
		ushort PollErrorCounter { get; set; }

		/// <summary>
		/// Maximalwert der Gerätenamenlänge
		/// </summary>
		int MaxDeviceNameLength { get; }

		/// <summary>
		/// Begrenzung der mit smartGRAPH verwaltbarer Kanäle pro Kanalgruppe
		/// </summary>
	    bool RestrictDefaultTempChannels { get; }

		/// <summary>
		/// 	Eindeutige 8-stellige Seriennummer
		/// Alle Geräte-Klassen müssen diese Eigenschaft unter dem Interface-Namen überschreiben um an
		/// Basis-Klasse zu heften
		/// </summary>
	    ulong SG3DeviceNr { get; set; }

		/// <summary>
		/// eindeutige SG3-Guid
		/// </summary>
	    Guid SG3DeviceId { get; set; }

	    /// <summary>
	    /// 	Text Anzeige für Gerät hinterlegt
	    /// </summary>
		string DeviceDisplayName { get; }

		/// <summary>
		/// 	Beschreibung für das Gerät hinterlegt
		/// </summary>
	    string DeviceDisplayDescription { get; }

		/// <summary>
		/// Details zum Text des letzten Fehlers
		/// </summary>
	    string LastErrorDetail { get; }

		/// <summary>
		/// Enum-Zahlwert des letzten Fehlercodes
		/// </summary>
		SG3ErrorCodeEnum LastSG3ErrorCode { get; }

		/// <summary>
		/// enthält Aktiv- und InActiv-Zustand der Sensorkanäle
		/// </summary>
		ISensorChannelList SensorList { get; }

		/// <summary>
		/// Enthält die konfigurationsrelevanten Daten des Geräts
		/// </summary>
	    IDeviceConfigData ConfigData { get; }

		/// <summary>
		/// für Barometrerniveaukorrektur eingestellter Maximalwert in m ü. NN
		/// kann von == max-Wert im Gerät abweichen, falls neuere smartGRAPH-Version neue
		/// Auflösung so vorgegeben hat.
		/// </summary>
	    double LocalAltitudeMax { get; }

		/// <summary>
		/// für Barometrerniveaukorrektur eingestellter Minimalwert in m ü. NN
		/// kann von == min-Wert im Gerät abweichen, falls neuere smartGRAPH-Version neue
		/// Auflösung so vorgegeben hat.
		/// </summary>
		double LocalAltitudeMin { get; }

		/// <summary>
		/// Display text for the device.
		/// </summary>
		string ToString();
		/// <summary>
		/// Builds the device's own directory path below parent_dir; the device data is read from
		/// and written to that directory.
		/// </summary>
		string GetDeviceDirectoryName(string parent_dir);
		/// <summary>
		/// Loads the stored device state from directory_name through data_source; returns false if
		/// the read does not succeed.
		/// </summary>
		bool ReadFromDirectory(ISG3DataSource data_source, string directory_name);
		/// <summary>
		/// Stores the device state in directory_name; client and device_status_sender let progress
		/// be reported while the write runs.
		/// </summary>
		bool WriteToDirectory(ISG3GuiClient client, IDeviceStatusSender device_status_sender, ISG3DataSource data_source, string directory_name);
		/// <summary>
		/// Persists only the last clock sync time, without rewriting the rest of the device files.
		/// </summary>
		void UpdateDeviceLastClockSync(string directory_name);
        /// <summary>
        /// Persists only the time of device_file as the last device file time.
        /// </summary>
        void UpdateDeviceLastFileTime(string directory_name, IDeviceFile device_file);
		/// <summary>
		/// Writes just the poll parameters to the device directory, apart from the full
		/// configuration.
		/// </summary>
		void WritePollParams(string directory_name);
		/// <summary>
		/// Reads back the poll parameters written by WritePollParams.
		/// </summary>
		void ReadPollParams(string directory_name);
		/// <summary>
		/// Requests that the device action currently running be aborted.
		/// </summary>
		void AbortDeviceAction();

		/// <summary>
		/// Reads the configuration from the device over the connection; the bool result reports
		/// success.
		/// </summary>
		bool ReadDeviceConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, ISG3DataSource data_source, IProtocolManager protocol_manager, IConnection connection);
		/// <summary>
		/// Transfers firmware_update_file to the device over the connection, reporting status as it
		/// goes.
		/// </summary>
		bool UpdateFirmware(ISG3GuiClient client, IDataSource data_source, IDeviceStatusSender device_status_sender, IConnection connection, IFirmwareUpdateFile firmware_update_file);
	    /// <summary>
	    /// Compares this device with comp_dev.
	    /// </summary>
	    bool CompareToDevice(IDevice comp_dev);
		/// <summary>
		/// Writes the edited configuration to the device over the connection.
		/// </summary>
		bool WriteDeviceConfig(ISG3GuiClient client, IConnection connection);
		/// <summary>
		/// Fetches current readings from the device, stamped with meas_time.
		/// </summary>
		bool GetCurrentData(ISG3GuiClient client, IConnection connection, DateTime meas_time);
		/// <summary>
		/// Reads the values the device has stored, starting at start_date, and keeps them through
		/// data_source.
		/// </summary>
		bool GetStoredData(ISG3GuiClient client, IDeviceStatusSender device_status_sender, ISG3DataSource data_source, IProtocolManager protocol_manager, IConnection connection, DateTime start_date);
		/// <summary>
		/// Clears the device's value memory; data_source is passed as well, so locally kept data
		/// can be involved.
		/// </summary>
		bool ClearDataStore(ISG3GuiClient client, ISG3DataSource data_source, IConnection connection);
		/// <summary>
		/// Sets the device clock over the connection.
		/// </summary>
		bool SyncClock(ISG3GuiClient client, IConnection connection);
		/// <summary>
		/// Restarts the device; this is only meaningful where CanReset is true.
		/// </summary>
		bool Reset(ISG3GuiClient client, IConnection connection);
		/// <summary>
		/// Factory for a channel object of the type that matches this device class.
		/// </summary>
		ISensorChannel NewSensorChannel();

	    /// <summary>
	    /// Beschreibung des Typs des Messgeräts (Logger, Actilog 4...
	    /// </summary>
	    /// <returns></returns>
	    string TypeDescription();

		/// <summary>
		/// Liefert Namen für bei Neuanlage verwendeten Devicenamen, falls keine vom 
		/// Device hier hinterlegt wird.
		/// </summary>
		/// <returns></returns>
	    string DefaultName();

		/// <summary>
		/// Pfadname des Gerätes in smartGRAPH wird konstruiert aus DeviceType und SG3-DeviceNr
		/// </summary>
		/// <returns></returns>
	    string DirectoryName();

	    /// <summary>
	    /// Vergleicht IDevice-Objekte anhand der eindeutigen Geräte-Id-Attribute DeviceType und SG3-DeviceNr
	    /// </summary>
	    /// <param name="other"></param>
	    /// <returns></returns>
	    bool Equals(IDevice other);

	    /// <summary>
	    /// Must stay consistent with Equals, which compares DeviceType and the SG3 device number.
	    /// </summary>
	    int GetHashCode();

		/// <summary>
		/// Vergleicht IDevice-Objekte anhand der eindeutigen Geräte-Id-Attribute DeviceType und SG3-DeviceNr
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		bool Equals(object obj);

		/// <summary>
		/// Kopiert Attribute die nicht mit der Gerätekonfiguration geschrieben werden, in Struktur
		/// ConfigData. IsActive und Alarmdaten in Sensorliste
		/// </summary>
		/// <param name="source"></param>
		void CopyNonStoredAttributes(IDevice source);

	    /// <summary>
	    /// Aktueller Status des Geräts
	    /// </summary>
	    IDeviceStatus Status { get; set; }

	    /// <summary>
	    /// Sets Status and reports the change through device_status_sender; percent_complete
	    /// defaults to 0.0.
	    /// </summary>
	    void SetStatus(ISG3GuiClient client, IDeviceStatusSender device_status_sender, DeviceStatusEnum status_enum, double percent_complete = 0.0);
	    /// <summary>
	    /// Overload for the idle state that carries the next poll time instead of a progress value.
	    /// </summary>
	    void SetStatus(ISG3GuiClient client, IDeviceStatusSender device_status_sender, DeviceStatusEnum status_enum, DateTime next_poll_time);

		/// <summary>
		/// True if the device supports reading and writing the binary configuration below.
		/// </summary>
		bool BinaryDeviceConfigSupported { get; }
		/// <summary>
		/// Reads the binary configuration from the device into config_file.
		/// </summary>
		bool ReadBinaryConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, IConnection connection, IBinaryDeviceConfigFile config_file);
		/// <summary>
		/// Writes config_file's binary configuration to the device.
		/// </summary>
		bool WriteBinaryConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, IConnection connection, IBinaryDeviceConfigFile config_file);
    }

} // end of namespace
