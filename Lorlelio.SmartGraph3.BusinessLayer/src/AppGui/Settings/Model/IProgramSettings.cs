/*
 * Declares the application-wide settings: log file handling, data, download and protocol
 * directories, the INI file name, a debug flag and the SOAP API switch and port.
 * ReadProgramSettings and WriteProgramSettings report success as bool, while WriteToIni writes
 * into an IniFile and section the caller supplies.
 */
using Lorlelio.Tools.IniFile;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model
{
    public interface IProgramSettings
    {
        string MainIniSectionName { get; }
        string LogFileName { get; set; }
        ulong MaxLogSize { get; set; }
        bool ArchiveLog { get; set; }
        string AppDataPath { get; set; }
        string PollConfigDataPath { get; }
        string UserSpecificDataPath { get; set; }
        string MachineSpecificDataPath { get; }
        string DownloadPath { get; }
        string ProtocolPath { get; }
        string IniFileName { get; set; }
        bool DebugMode { get; }
        /// <summary>
        /// The SmartGraph3 API (SOAP) runs on this port while it is active.
        /// </summary>
        bool SG3APIActive { get; set; }
        /// <summary>
        /// Held as a ushort, so any value from 0 to 65535 can be stored, and the contract itself
        /// does no range check.
        /// </summary>
        ushort SG3APIPort { get; set; }

        bool ReadProgramSettings();
        bool WriteToIni(IniFile ini_file, string section);
        bool WriteProgramSettings();
    }
}
