/*
 * Groups external-sensor port configs, calculated channels and logger units, each list beside its
 * own byte count, so a count cannot exceed 255. The whole set is written to or read from an INI
 * file.
 */
using System.Collections.Generic;
using Lorlelio.Tools.IniFile;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model
{
    public interface IExtSensorConfigAttributes
    {
        byte NumExtPorts { get; set; }
        List<IExtSensorPortConfig> ExtSensorPorts { get; set; }
        byte NumCalcChannels { get; set; }
        List<ICalcChannelConfig> CalcChannels { get; set; }
        byte NumUnits { get; set; }
        List<IL2PExtPortUnit> LoggerUnits { get; set; }
        bool WriteToIni(IniFile ini_file);
        bool ReadFromIni(IniFile ini_file);
    }
}
