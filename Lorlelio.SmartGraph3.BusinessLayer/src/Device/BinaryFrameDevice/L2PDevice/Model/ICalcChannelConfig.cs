/*
 * Settings of one calculated channel: source group, order offset, scale factor, offset, decimals,
 * unit code and sensor type. It is written to and read from an INI section under a channel index,
 * and compared with another config by Equals.
 */
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.Tools.IniFile;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model
{
    public interface ICalcChannelConfig
    {
        byte CalcSrcChannelGroup { get; set; }
        byte CalcOrderOffsetFirst { get; set; }
        float CalcScaleFactor { get; set; }
        float CalcOffset { get; set; }
        byte NumDecimals { get; set; }
        byte UnitCode { get; set; }
        SensorTypeEnum SG3SensorType { get; set; }
        bool WriteToIni(IniFile ini_file, string section, int channel_index);
        bool ReadFromIni(IniFile ini_file, string section, int channel_index);
        bool Equals(ICalcChannelConfig compare_config);
    }
}
