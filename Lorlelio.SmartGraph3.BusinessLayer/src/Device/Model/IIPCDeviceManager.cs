using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
    /// <summary>
    /// Geräteverwalterschnittstelle für Prozessübergreifenden Aufruf vom GuiClient
    /// </summary>
    public interface IIPCDeviceManager
    {
		/// <summary>
		/// Bricht Auswerteaktion in Geraeteverwalter ab
		/// </summary>
	    void AbortPoll(ISG3GuiClient client, IDevice device);

		/// <summary>
		/// Löscht Gerätespeicher im Backgroundthread
		/// </summary>
		/// <param name="client"></param>
		/// <param name="dev"></param>
		/// <param name="manual_action"></param>
		/// <returns></returns>
		bool ClearMemory(ISG3GuiClient client, IDevice dev, bool manual_action);

		/// <summary>
		/// Liest Gerätekonfiguration im Backgroundthread
		/// </summary>
		/// <param name="client"></param>
		/// <param name="dev"></param>
		/// <param name="manual_action"></param>
		/// <returns></returns>
		bool ReadConfig(ISG3GuiClient client, IDevice dev, bool manual_action);

		/// <summary>
		/// Resettet Gerät im Backgroundthread
		/// </summary>
		/// <param name="client"></param>
		/// <param name="dev"></param>
		/// <param name="manual_action"></param>
		/// <returns></returns>
		bool Reset(ISG3GuiClient client, IDevice dev, bool manual_action);

		/// <summary>
		/// Synchronisiert Clock im Backgroundthread
		/// </summary>
		/// <param name="client"></param>
		/// <param name="dev"></param>
		/// <param name="manual_action"></param>
		/// <returns></returns>
		bool SyncClock(ISG3GuiClient client, IDevice dev, bool manual_action);

		/// <summary>
		/// Erfragt, ob Gerät in grundlegendem Account-Modus liegt, d.h. acceptpoll und pollactive an sind.
		/// </summary>
		/// <returns></returns>
		bool GetCanConnectToDevice(ISG3GuiClient client, IDevice device);

		/// <summary>
		/// Schreibt Konfigurationsänderungen im Backgroundthread
		/// </summary>
		/// <param name="client"></param>
		/// <param name="dev"></param>
		/// <param name="manual_action"></param>
		/// <returns></returns>
		bool WriteConfigChanges(ISG3GuiClient client, IDevice dev, bool manual_action);

		/// <summary>
		/// Liest Messwerte im Backgroundthread
		/// </summary>
		/// <param name="client"></param>
		/// <param name="dev"></param>
		/// <param name="manual_action"></param>
		/// <returns></returns>
		bool GetData(ISG3GuiClient client, IDevice dev, bool manual_action);

		/// <summary>
		/// Sucht ein bereits erfasstes oder ein neues Gerät mit angegebenem Port, IP-Adresse und
		/// startet ggf. den Auswertethread auf dem Gerät
		/// </summary>
		/// <param name="client"></param>
		/// <param name="port_info"></param>
		/// <param name="manual_action"></param>
		/// <returns></returns>
		bool GetSerialDeviceData(ISG3GuiClient client, AppBackground.Settings.Implementation.SerialPortInfo port_info, bool manual_action);

		/// <summary>
		/// Sucht ein bereits erfasstes oder ein neues Gerät mit angegebenem Port, IP-Adresse
		/// </summary>
		/// <param name="client"></param>
		/// <param name="host"></param>
		/// <param name="port"></param>
		/// <param name="manual_action"></param>
		/// <param name="direct_ip_connection">Für Distributionsmodul-Geräteverbindung schaltet es SG3Protocol in Tastaturmodus</param>
		/// <returns></returns>
		bool IdentifyDevice(ISG3GuiClient client, string host, ushort port, bool manual_action, bool direct_ip_connection = false);

		/// <summary>
		/// Sucht nach Geräte, wenn nötig erzeuge und identifiziere Geräte auf serieller Schnittstelle
		/// </summary>
		/// <param name="client"></param>
		/// <param name="port_info"></param>
		/// <param name="manual_action"></param>
		/// <returns></returns>
		bool IdentifySerialDevice(ISG3GuiClient client, AppBackground.Settings.Implementation.SerialPortInfo port_info, bool manual_action);

		/// <summary>
		/// Informiert ob angeschlossene Gerät aus irgendwelchen Gründen nicht im Idle-Zustnd sind
		/// </summary>
		/// <param name="client"></param>
		/// <param name="device"></param>
		/// <returns></returns>
		bool GetDeviceIsBusy(ISG3GuiClient client, IDevice device);

		/// <summary>
		/// installiert Firmware-Update-Datei sofort oder zeitgesteuert syncrhon
		/// </summary>
		/// <param name="client"></param>
		/// <param name="device_specific_id"></param>
		/// <param name="firmware_file"></param>
		/// <returns></returns>
		bool InstallDeviceFirmware(ISG3GuiClient client, ulong device_specific_id, IFirmwareUpdateFile firmware_file);

		/// <summary>
		/// Aktualisert Firmware des Geräts mit angegebener Datei
		/// </summary>
		/// <param name="client"></param>
		/// <param name="dev"></param>
		/// <param name="firmware_file"></param>
		/// <returns></returns>
		bool UpdateDeviceFirmware(ISG3GuiClient client, IDevice dev, IFirmwareUpdateFile firmware_file);

		/// <summary>
		/// Legt binäre ini-Datei Distributionsmodulkonfiguration in Datei ab
		/// </summary>
		/// <param name="client"></param>
		/// <param name="dev"></param>
		/// <param name="config_file"></param>
		/// <returns></returns>
		bool ReadBinaryDeviceConfig(ISG3GuiClient client, IDevice dev, IBinaryDeviceConfigFile config_file);

		/// <summary>
		/// Legt binäre ini-Current-Datei Distributionsmodulkonfiguration in Gerät ab
		/// </summary>
		/// <param name="client"></param>
		/// <param name="dev"></param>
		/// <param name="config_file"></param>
		/// <returns></returns>
		bool WriteBinaryDeviceConfig(ISG3GuiClient client, IDevice dev, IBinaryDeviceConfigFile config_file);
	}

} // end of namespace
