/*
 * Takes sensor values one at a time and reports statistics both as doubles and as formatted
 * strings, including minimum and maximum with their date and time. Clear starts a fresh series.
 */
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Model
{
    public interface IStatisticsCalculator
    {
        void Clear();
        void AddValue(ISensorValue sensor_value);
        string GetAvg();
        string GetMin();
        string GetMinDateTime();
        string GetMinDate();
        string GetMinTime();
        string GetMax();
        string GetMaxDateTime();
        string GetMaxDate();
        string GetMaxTime();
        string GetStddev();
        string GetVariance();

        /// <summary>
        /// The count is typed double, not an integer.
        /// </summary>
        double NumValues { get;}
        double SumValue { get; }
        double SquaredSum { get; }
        double Avg { get; }
        double SquaredAvg { get; }
        double Stddev { get; }
        double StddevN1 { get; }
        double Variance { get;}
        double Min { get; }
        double Max { get; }
    }
}
