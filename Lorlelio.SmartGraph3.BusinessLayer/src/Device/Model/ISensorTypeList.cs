/*
 * Declares an enumerable set of sensor types that is filled from a list of concrete SensorType
 * objects. It is searched by SensorTypeEnum for a type or its default color, and saved to or
 * loaded from a config file with a bool result.
 */
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
    public interface ISensorTypeList : IEnumerable<ISensorType>
    {
        void LoadList(IList<SensorType> type_list);
        ISensorType GetSensorTypeByEnum(SensorTypeEnum seach_type);
        System.Windows.Media.Color GetDefaultColor(Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation.SensorTypeEnum search_type);
        bool WriteToConfigFile(string filename);
        bool ReadFromConfigFile(string filename);
    }
}
