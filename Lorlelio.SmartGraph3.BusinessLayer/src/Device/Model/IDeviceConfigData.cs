using System;

using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation;
using Lorlelio.Tools.IniFile;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// Gerätekonfigurationsdaten
	/// </summary>
    public interface IDeviceConfigData
    {
		/// <summary>
		/// Die Eins-Kopie aktueller Gerätewerte und insbesondere nicht änderbarer Felder INHALTE IN INI-Datei gemäß Gerätekonfiguration
		/// </summary>
		IChangeableDeviceAttributes CurrentValues { get; set; }

		/// <summary>
		/// Die Zwei-Kopie der aktuellen Gerätewerte und insbesondere nicht änderbarer Felder INHALTE IN INI-Datei gemäß Gerätekonfiguration
		/// enthält nach dem Schreiben Editier-Werte um zu prüfen ob Editier-Werte seit letztem Schreiben geändert wurden
		/// </summary>
		IChangeableDeviceAttributes EditedValues { get; set; }

		/// <summary>
		/// Seriennummer im Gerät (bei DeviceType-Klasse Seriennummer aufgrund Länge identisch)
		/// </summary>
	    ulong DeviceSpecificId { get; set; }

		/// <summary>
		/// 	interne Gerätenummer
		/// </summary>
	    ushort SerialNr { get; set; }

	    /// <summary>
	    /// true = Einige Konfigurationsdaten des Geräts wurden geändert
	    /// </summary>
	    bool ConfigurationDataChanged { get; }

		/// <summary>
		/// (konvertierbarer) Monat + (konvertierbares) Jahr als 4-stellige Zahl
		/// wird auch in DeviceSpecificId eingebaut
		/// </summary>
		ushort MonthYear { get; set; }

		/// <summary>
		/// 1..12
		/// </summary>
	    ushort Month { get; }

		/// <summary>
		/// nach saubererem 2-stelligen YearMonthSerialNumber-Konzept mögl. null => undefined
		/// </summary>
	    ushort Year { get; }

		/// <summary>
		/// YYMM-Ziffern umgerechnet
		/// </summary>
	    string YearMonthSerialNumber { get; }

		/// <summary>
		/// 	Projekt ID, die für das Gerät verwendet wird
		/// </summary>
	    ushort ProjectNumber { get; set; }

		/// <summary>
		/// 	ReferenzBit: Hardwarezeichnungsnummerversion, evtl. bestimmtes Produkt mitspezifizieren
		/// </summary>
	    byte PartsListNr { get; set; }

		/// <summary>
		/// jeweilige Schaltplanbasisversion
		/// bei DeviceType-Class Logger identisch mit HardwareRevision
		/// </summary>
	    byte CircuitDiagramRevision { get; set; }

		/// <summary>
		/// Datei-Hardware-Version, Bit Bit7=SDDataflashVariante Bit6=WidescreenVariante Bit0..3=HardwareKleinversion
		/// </summary>
		byte HardwareRevision { get; set; }

		/// <summary>
		/// 	Softwareversion des microcontrollers
		/// </summary>
	    byte SoftwareVersion { get; set; }

		/// <summary>
		/// EE-Daten-Versionsummer
		/// </summary>
	    byte EEVersion { get; set; }

		/// <summary>
		/// 	Daten des persistenten Speichers
		/// </summary>
	    uint EESize { get; set; }

		/// <summary>
		/// Messintervall des Geräts in Sekunden
		/// </summary>
		uint SampleInterval { get; }

		/// <summary>
		/// Speicherintervall des Messwert-Speichers, Anzielintervaleinheiten
		/// </summary>
		uint StoreInterval { get; }

		/// <summary>
		/// Speicherintervall- oder StartStopMode wurde geändert
		/// </summary>
		bool StoreParamsChanged { get; }

		/// <summary>
		/// true = Geräte-Startpreselection aktiv
		/// </summary>
		bool PreselActive { get; }

		/// <summary>
		/// true = Startpreselection wurde geändert
		/// </summary>
		bool PreselActiveChanged { get; }

		/// <summary>
		/// Start der Gerätemessung, falls PreselActive
		/// </summary>
		DateTime PreselStartDateTime { get; }

		/// <summary>
		/// true = PreselektionsZeit wurde geändert
		/// </summary>
		bool PreselDateTimeChanged { get; }

		/// <summary>
		/// true = Stop-Start-Mode sonst StartMode, falls PreSel aktiv
		/// </summary>
	    bool StartStopMode { get; }

	    /// <summary>
	    /// True if StartStopMode differs between the current and the edited values.
	    /// </summary>
	    bool StartStopModeChanged { get; }

		/// <summary>
		/// Gerätename mit Unicode, kann von Nutzer benannt werden, kann min. 24 Zeichen unabhängig von Länge speichern.
		/// </summary>
	    string DeviceName { get; }

		/// <summary>
		/// True if the edited device name differs from the current one.
		/// </summary>
		bool DeviceNameChanged { get; }

		/// <summary>
		/// Gerätebeschreibung, kann von Nutzer benannt werden
		/// </summary>
		string DeviceDescription { get; }

		/// <summary>
		/// Für barometrische Höhenkorrektur des Druckwertes, in m ü. NN
		/// </summary>
	    double LocalAltitude { get; }

		/// <summary>
		/// True if the edited local altitude differs from the current one.
		/// </summary>
		bool LocalAltitudeChanged { get; }

		/// <summary>
		/// LicenseTypeString aus Konfg
		/// </summary>
	    string LicenseTypeString { get; }

	    /// <summary>
	    /// True if the license type has been changed by editing.
	    /// </summary>
	    bool LicenseTypeChanged { get; }

	    /// <summary>
	    /// ConfigCRC von Konfig => wird für Write-Operation gesetzt und immer mit der aus Gerät verglichen, sodass die Originalinformation immer wieder am Gerät verfügbar ist.
	    /// </summary>
	    ushort ConfigCRC { get; set; }

		/// <summary>
		/// 	Gerät soll selbstständig entsprechend Master-Poll-Konfiguration immer wieder abfragen
		/// </summary>
	    bool AutoPollActive { get; }

		/// <summary>
		/// 	alle n Stunden, n Tage, jede Stunde, jeden Tag bei Actilog NG jede Viertelstunde, alle 15 Sekunden oder Onlinemodus für
		/// LiveDatenansicht
		/// </summary>
		TimeIVEnum AutoPollInterval { get; }

		/// <summary>
		/// 	Start des Autopollings, wenn AutoPollActive
		/// </summary>
		DateTime AutoPollStart { get; }

		/// <summary>
		/// 	Ende, Start/+ Ende[Std:Min] des Autopollings, wenn AutoPollActive, kann []auch undefinierter Zeitpunkt
		/// </summary>
		DateTime AutoPollEnd { get; set; }

		/// <summary>
		/// 	Zusätzlich Store.-Wert mit jedem Autopoll lesen und speichern || Nur Aktuellwert lesen
		/// </summary>
		bool AutoPollReadStore { get; }
	
		/// <summary>
		/// Autopolling-Konfiguration hat sich geändert
		/// </summary>
		bool PollConfigChanged { get; }

		/// <summary>
		/// Gerätezeit mit Client-Zeit synchronisieren
		/// </summary>
		bool SyncClock { get; }

		/// <summary>
		/// 	SyncClockInterval, wenn SyncClock und AutoPollActive
		/// </summary>
		TimeIVEnum SyncClockInterval { get; }

		/// <summary>
		/// 	SyncClock wurde geändert, darf nur überschrieben werden, wenn die entsprechenden Params extern aus smartGRAPH
		/// geändert wurden
		/// </summary>
		bool SyncClockChanged { get; }

		/// <summary>
		/// letztes Gerätezeitsynchronisationsdatum, von smartGRAPH gesetzt und nur von dort gesetzt
		/// </summary>
		DateTimeOffset LastClockSync { get; }

		/// <summary>
		/// nächstes Gerätezeitsynchronisationsdatum, von smartGRAPH gesetzt und nur von dort gesetzt
		/// wird benötigt um verpasste SyncClocksessions evtl. nachzuholen
		/// </summary>
		DateTimeOffset NextClockSync { get; }

		/// <summary>
		/// letzte Gerätedatum, von smarTGRAPH beim Lesen der letzten Datei aktualisert
		/// </summary>
		DateTimeOffset LastDeviceFileTime { get; }

		/// <summary>
		/// Umschalten des manuellen Pollings - nur im abgeleiteten Dialog verwendbar.
		/// Enspricht der Umstellung des Comboboxitems.
		/// </summary>
	    bool ManualPollActive { get; set; }

		/// <summary>
		/// StartDateTime ist nicht undefiniert
		/// </summary>
		bool ManualPollStartDateTimeSpecified { get; set; }

		/// <summary>
		/// Gerätestarttimestamp
		/// </summary>
		DateTime ManualPollStartDateTime { get; set; }

		/// <summary>
		/// Manuelles Poll - Store
		/// </summary>
		bool ManualPollReadStore { get; set; }

		/// <summary>
		/// Manuelles Poll - Stream
		/// </summary>
		bool ManualPollReadOnlineMultiple { get; set; }

		/// <summary>
		/// Stream-Poll-Dauer - ab Aufruf
		/// </summary>
		TimeIVEnum ManualOnlinePollDuration { get; set; }

		/// <summary>
		/// Stream-Poll-Intervall - ab Aufruf
		/// </summary>
		TimeIVEnum ManualOnlinePollInterval { get; set; }

		/// <summary>
		///  		letzter erfolgreich verwendeter COM-Port Sonderfall LOC-39 für Tastengerät oder LOC-0 für netzwerk
		/// </summary>
	    int LastComPort { get; set; }

	    /// <summary>
	    /// Device variety, which StoreActive depends on, per the StoreActive comment.
	    /// </summary>
	    int DeviceVariety { get; }

		/// <summary>
		/// (Messung-Ein-ausschalten)- oder Variety-Abhängig Start/StopMode
		/// </summary>
	    bool StoreActive { get; }

   		/// <summary>
		/// (Messung-Ein-ausschalten)- oder Variety-Abhängig Start/StopMode
   		/// </summary>
		bool EditedStoreActive { get; set; }

		/// <summary>
		/// Startstopmode wurde verändert
		/// </summary>
		bool StoreActiveChanged { get; }

		/// <summary>
		/// Gibt an, ob das Gerät/die Gruppe noch mit dem gespeicherten Wert überein stimmt
		/// </summary>
		/// <returns></returns>
		bool GetStoredConfigChanged();

		/// <summary>
		/// Kopiert Attribute die nicht mit der Gerätekonfiguration geschrieben werden.
		/// </summary>
		/// <param name="source"></param>
		void CopyNonStoredAttributes(IDeviceConfigData source);

		/// <summary>
		/// Setzt die editierten Konfigurationsdaten in die aktuellen Konfigurationsdaten nach einem Schreibvorgang
		/// </summary>
		void SetChangedValues();

		/// <summary>
		/// Setzt die aktuellen Konfigurationsdaten in die editierten Konfigurationsdaten, wenn einzeln StoreActive- oder PollActive-- Änderung ohne
		/// Schreibaktion werden sollen
		/// </summary>
		void SetEditedValues();

		/// <summary>
		/// Display text for the configuration data.
		/// </summary>
		string ToString();
		/// <summary>
		/// Loads the configuration from ini_file; the two flags pass on the device's clock sync and
		/// store abilities, so that settings the device lacks can be handled.
		/// </summary>
		bool ReadFromIni(IniFile ini_file, bool can_sync_clock, bool can_store_values);
		/// <summary>
		/// Writes the configuration to ini_file; the bool result reports success.
		/// </summary>
		bool WriteToIni(IniFile ini_file);
		/// <summary>
		/// Writes only the last clock sync time to ini_file.
		/// </summary>
		void UpdateDeviceLastClockSync(IniFile ini_file);
		/// <summary>
		/// Initialisiert PollAttribute auf Werte, die dem Gerät entsprechen
		/// wird im Originalobjekt aufgerufen, wenn Gerät neu eingelesen wird
		/// </summary>
		/// <param name="can_store_values"></param>
		void InitPollParams(bool can_store_values);
		/// <summary>
		/// Reads the poll parameters; can_store_values has the same meaning as in InitPollParams.
		/// </summary>
		void ReadPollParams(IniFile ini_file, bool can_store_values);
		/// <summary>
		/// Writes only the poll parameters to ini_file.
		/// </summary>
		void WritePollParams(IniFile ini_file);
		/// <summary>
		/// Copies the poll settings over from source_data.
		/// </summary>
		void SetPollParams(IDeviceConfigData source_data);
        /// <summary>
        /// Writes the time of device_file to ini_file as the last device file time.
        /// </summary>
        void UpdateDeviceLastFileTime(IniFile ini_file, IDeviceFile device_file);
    }

} // end of namespace
