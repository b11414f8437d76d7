/*
 * Maps a device unit code to a unit name and a UnitTypeEnum value, with INI read and write
 * addressed by section and unit index.
 */
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.Tools.IniFile;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model
{
    public interface IL2PExtPortUnit
    {
        byte UnitCode { get; set; }
        string UnitName { get; set; }
        UnitTypeEnum GetUnitType();
        bool WriteToIni(IniFile ini_file, string section, int unit_index);
        bool ReadFromIni(IniFile ini_file, string section, int unit_index);
    }
}
