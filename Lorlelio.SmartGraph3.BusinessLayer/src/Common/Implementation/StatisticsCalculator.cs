using System;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation
{
    /// <summary>
    /// Statistics of one channel's values: count, sum and squared sum, minimum and maximum with
    /// their times. Invalid values are not counted. The Get* texts show the numbers with the
    /// channel's decimal places in the current culture and are empty while no value was added.
    /// </summary>
    public class StatisticsCalculator : IStatisticsCalculator
    {
        private readonly string m_number_format;
        private double m_num_values;
        private double m_sum;
        private double m_squared_sum;
        private double m_min;
        private double m_max;
        private DateTime m_min_time;
        private DateTime m_max_time;

        public StatisticsCalculator(int decimal_places)
        {
            m_number_format = "F" + Math.Max(0, decimal_places);
            Clear();
        }

        public void Clear()
        {
            m_num_values = 0;
            m_sum = 0;
            m_squared_sum = 0;
            m_min = double.NaN;
            m_max = double.NaN;
            m_min_time = DateTime.MinValue;
            m_max_time = DateTime.MinValue;
        }

        /// <summary>
        /// On equal values the first one keeps its time as the minimum's or maximum's time.
        /// </summary>
        public void AddValue(ISensorValue sensor_value)
        {
            if (sensor_value == null || !sensor_value.IsValid)
                return;
            double v = sensor_value.Value;
            if (m_num_values == 0 || v < m_min)
            {
                m_min = v;
                m_min_time = sensor_value.MeasureTime;
            }
            if (m_num_values == 0 || v > m_max)
            {
                m_max = v;
                m_max_time = sensor_value.MeasureTime;
            }
            m_num_values++;
            m_sum += v;
            m_squared_sum += v * v;
        }

        private string Number(double value)
        {
            return m_num_values > 0 ? value.ToString(m_number_format) : "";
        }

        private string Time(DateTime time, string format)
        {
            return m_num_values > 0 ? time.ToString(format) : "";
        }

        public string GetAvg() { return Number(Avg); }
        public string GetMin() { return Number(Min); }
        public string GetMinDateTime() { return Time(m_min_time, "G"); }
        public string GetMinDate() { return Time(m_min_time, "d"); }
        public string GetMinTime() { return Time(m_min_time, "T"); }
        public string GetMax() { return Number(Max); }
        public string GetMaxDateTime() { return Time(m_max_time, "G"); }
        public string GetMaxDate() { return Time(m_max_time, "d"); }
        public string GetMaxTime() { return Time(m_max_time, "T"); }
        public string GetStddev() { return Number(Stddev); }
        public string GetVariance() { return Number(Variance); }

        public double NumValues { get { return m_num_values; } }
        public double SumValue { get { return m_sum; } }
        public double SquaredSum { get { return m_squared_sum; } }
        public double Avg { get { return m_num_values > 0 ? m_sum / m_num_values : double.NaN; } }
        public double SquaredAvg { get { return m_num_values > 0 ? m_squared_sum / m_num_values : double.NaN; } }

        /// <summary>
        /// Population variance (divided by N); rounding can make the difference slightly negative,
        /// so it is cut at 0.
        /// </summary>
        public double Variance
        {
            get { return m_num_values > 0 ? Math.Max(0, SquaredAvg - Avg * Avg) : double.NaN; }
        }

        public double Stddev { get { return Math.Sqrt(Variance); } }

        /// <summary>
        /// Sample standard deviation (divided by N-1); needs two values.
        /// </summary>
        public double StddevN1
        {
            get { return m_num_values > 1 ? Math.Sqrt(Variance * m_num_values / (m_num_values - 1)) : double.NaN; }
        }

        public double Min { get { return m_min; } }
        public double Max { get { return m_max; } }
    }
}
