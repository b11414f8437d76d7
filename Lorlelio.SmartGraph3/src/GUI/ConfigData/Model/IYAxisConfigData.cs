/*
 * Describes a y-axis's stored settings: grid lines, an optional fixed min-max range, a read-only
 * sensor-type description and a dummy-axis flag.
 */
namespace Lorlelio.SmartGraph3.GUI.ConfigData.Model
{
    public interface IYAxisConfigData
    {
        bool ShowGridLines { get; set; }

        bool FixedRange { get; set; }

        double RangeMin { get; set; }

        double RangeMax { get; set; }

        string SensorTypeDescription { get; }

        bool IsDummyYAxis { get; set; }

    }
}
