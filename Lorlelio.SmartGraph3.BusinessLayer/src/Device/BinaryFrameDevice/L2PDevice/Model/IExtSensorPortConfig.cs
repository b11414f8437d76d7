/*
 * A 32-bit port configuration word with byte accessors, stored in an INI section under a port
 * index; Byte0 is read-only and Byte1 has no accessor.
 */
using Lorlelio.Tools.IniFile;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model
{
    public interface IExtSensorPortConfig
    {
        uint PortConfig { get; set; }
        byte Byte0 { get; }
        byte Byte2 { get; set; }
        byte Byte3 { get; set; }
        bool WriteToIni(IniFile ini_file, string section, int port_index);
        bool ReadFromIni(IniFile ini_file, string section, int port_index);
    }
}
