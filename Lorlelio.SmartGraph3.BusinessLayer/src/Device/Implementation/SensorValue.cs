using System;
using System.Globalization;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    /// <summary>
    /// One measured value with its time. In a sensor value file each value is a record of
    /// ByteLength bytes, little endian:
    ///   [0-7] UTC ticks of the measure time  [8-9] its offset from UTC in minutes
    ///   [10-17] value (double)  [18] device error code  [19] flags (bit 0 = valid)
    /// MeasureTime and MeasureTicks give the measure time in local time.
    /// </summary>
    [Serializable]
    public class SensorValue : ISensorValue
    {
        public const int ByteLength = 20;

        private const int MaxOffsetMinutes = 14 * 60;

        private DateTimeOffset m_measure_time;
        private double m_value;
        private bool m_is_valid;
        private byte m_error_code;

        public SensorValue()
        {
            Clear();
        }

        /// <summary>
        /// A time without kind counts as local time.
        /// </summary>
        public DateTime MeasureTime
        {
            get
            {
                if (m_measure_time == DateTimeOffset.MinValue || m_measure_time == DateTimeOffset.MaxValue)
                    return m_measure_time.DateTime;
                return m_measure_time.LocalDateTime;
            }
            set
            {
                if (value == DateTime.MinValue || value == DateTime.MaxValue)
                    m_measure_time = value == DateTime.MinValue ? DateTimeOffset.MinValue : DateTimeOffset.MaxValue;
                else
                    m_measure_time = new DateTimeOffset(value);
            }
        }

        public DateTimeOffset MeasureDateTimeOffset
        {
            get { return m_measure_time; }
            set { m_measure_time = value; }
        }

        public long MeasureTicks
        {
            get { return MeasureTime.Ticks; }
        }

        public double Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public bool IsValid
        {
            get { return m_is_valid; }
            set { m_is_valid = value; }
        }

        /// <summary>
        /// 0 means no error; setting a code also sets IsValid (valid only for 0).
        /// </summary>
        public byte ErrorCode
        {
            get { return m_error_code; }
            set
            {
                m_error_code = value;
                m_is_valid = value == 0;
            }
        }

        public string ErrorString
        {
            get
            {
                if (m_error_code == 0)
                    return "";
                return TransLator.TransLate("SENSOR_VALUE_ERROR", "<sensor error>") + " " + m_error_code;
            }
        }

        public void Clear()
        {
            m_measure_time = DateTimeOffset.MinValue;
            m_value = 0;
            m_error_code = 0;
            m_is_valid = true;
        }

        public byte[] ToByteArray()
        {
            byte[] array = new byte[ByteLength];
            Buffer.BlockCopy(BitConverter.GetBytes(m_measure_time.UtcTicks), 0, array, 0, 8);
            Buffer.BlockCopy(BitConverter.GetBytes((short)m_measure_time.Offset.TotalMinutes), 0, array, 8, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(m_value), 0, array, 10, 8);
            array[18] = m_error_code;
            array[19] = (byte)(m_is_valid ? 1 : 0);
            return array;
        }

        /// <summary>
        /// Refuses (and leaves this value unchanged) a record whose time, offset or flags cannot
        /// be, as in a damaged file.
        /// </summary>
        public bool FromByteArray(byte[] array)
        {
            if (array == null || array.Length < ByteLength)
                return false;
            long utc_ticks = BitConverter.ToInt64(array, 0);
            short offset = BitConverter.ToInt16(array, 8);
            if (utc_ticks < DateTime.MinValue.Ticks || utc_ticks > DateTime.MaxValue.Ticks ||
                Math.Abs((int)offset) > MaxOffsetMinutes || array[19] > 1)
                return false;
            DateTimeOffset utc = new DateTimeOffset(utc_ticks, TimeSpan.Zero);
            long local_ticks = utc_ticks + offset * TimeSpan.TicksPerMinute;
            if (local_ticks < DateTime.MinValue.Ticks || local_ticks > DateTime.MaxValue.Ticks)
                return false;
            m_measure_time = utc.ToOffset(TimeSpan.FromMinutes(offset));
            m_value = BitConverter.ToDouble(array, 10);
            m_error_code = array[18];
            m_is_valid = array[19] == 1;
            return true;
        }

        public void SetFromSensorValue(ISensorValue set_value)
        {
            m_measure_time = set_value.MeasureDateTimeOffset;
            m_value = set_value.Value;
            m_error_code = set_value.ErrorCode;
            m_is_valid = set_value.IsValid;
        }

        /// <summary>
        /// The raw 0..65535 spans min_val..max_val. An empty range leaves the value invalid.
        /// </summary>
        public bool SetLoggerFormattedValue(ushort raw_value, double min_val, double max_val)
        {
            if (!(max_val > min_val))
            {
                m_is_valid = false;
                return false;
            }
            m_value = min_val + raw_value * (max_val - min_val) / ushort.MaxValue;
            m_error_code = 0;
            m_is_valid = true;
            return true;
        }

        /// <summary>
        /// The inverse of SetLoggerFormattedValue, rounded and held inside 0..65535.
        /// </summary>
        public ushort GetLoggerFormattedValue(double min_val, double max_val)
        {
            if (!(max_val > min_val))
                return 0;
            double raw = Math.Round((m_value - min_val) / (max_val - min_val) * ushort.MaxValue);
            return (ushort)Math.Max(0, Math.Min(ushort.MaxValue, raw));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:o} {1}{2}", m_measure_time, m_value,
                m_is_valid ? "" : " (invalid" + (m_error_code != 0 ? " " + m_error_code : "") + ")");
        }
    }
}
