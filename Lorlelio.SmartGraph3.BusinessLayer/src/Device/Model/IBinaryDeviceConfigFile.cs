using System;
using System.IO;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// Binäre Gerätekonfiguration 
	/// </summary>
	public interface IBinaryDeviceConfigFile
	{
		/// <summary>
		/// Verzeichnis plus Dateinamen auf Platte
		/// </summary>
		string FileName { get; set; }

		/// <summary>
		/// binäre Startkonfiguration, gemäß Debug-Modus-Info-Tool
		/// </summary>
		byte[] ConfigData { get; set; }

		/// <summary>
		/// Projektnummer, gemäß Debug-Modus-Info-Tool
		/// </summary>
		uint ProjectNr { get; set; }

		/// <summary>
		/// Variety-Ziffer, gemäß Debug-Modus-Info-Tool
		/// </summary>
		uint DeviceVariety { get; set; }

		/// <summary>
		/// Gerätefirmwareversion, gemäß Debug-Modus-Info-Tool
		/// </summary>
		byte SoftwareVersion { get; set; }

		/// <summary>
		/// Schreibt die Konfigurationsdaten mit den sonstigen Attributen des Konfigurationsobjekts ins ini-File
		/// </summary>
		/// <param name="filename">Datei, die überschrieben wird</param>
		bool WriteToDisk(string filename);

		/// <summary>
		/// Liest die Konfigurationsdaten aus der angegebenen Konfigurations-Datei auf Disk und
		/// erwartet die sonstigen Attribute des Konfigurationsobjekts evtl. vorher im Objekt belegt
		/// zu haben.
		/// </summary>
		/// <param name="filename">Datei, die gelesen wird</param>
		/// <returns>true, falls korrekt eingelesen</returns>
		bool ReadFromDisk(string filename);
	}

} // end of namespace
