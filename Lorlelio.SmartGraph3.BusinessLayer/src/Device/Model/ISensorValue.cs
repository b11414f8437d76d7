/*
 * Declares one measurement. Its time is exposed as a DateTime, a DateTimeOffset and ticks,
 * alongside a double value, a validity flag and an error code. It converts to and from byte arrays
 * and to and from a ushort logger value scaled between a minimum and maximum.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
    public interface ISensorValue
    {
        DateTime MeasureTime { get; set; }
        DateTimeOffset MeasureDateTimeOffset { get; set; }
        long MeasureTicks { get; }
        double Value { get; set; }
        bool IsValid { get; set; }
        byte ErrorCode { get; set; }
        string ErrorString { get; }
        void Clear();
        byte[] ToByteArray();
        bool FromByteArray(byte[] array);
        void SetFromSensorValue(ISensorValue set_value);
        bool SetLoggerFormattedValue(ushort raw_value, double min_val, double max_val);
        ushort GetLoggerFormattedValue(double min_val, double max_val);
        string ToString();
    }
}
