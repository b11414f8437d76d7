using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation
{
    /// <summary>
    /// Converts between DateTime/DateTimeOffset and the devices' UTC32 time: seconds since
    /// 1970-01-01 00:00:00 UTC in an unsigned 32-bit number.
    /// </summary>
    public class DateTimeCalculator
    {
        private static readonly DateTime m_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A local or unspecified time is taken as local time and converted to UTC first. Times
        /// before 1970 give 0, times after 2106-02-07 06:28:15 UTC give uint.MaxValue.
        /// </summary>
        public uint DateTime2UTC32(DateTime date_time)
        {
            DateTime utc = date_time.Kind == DateTimeKind.Utc ? date_time : date_time.ToUniversalTime();
            double seconds = Math.Floor((utc - m_epoch).TotalSeconds);
            if (seconds <= 0)
                return 0;
            if (seconds >= uint.MaxValue)
                return uint.MaxValue;
            return (uint)seconds;
        }

        /// <summary>
        /// The result has offset zero (UTC).
        /// </summary>
        public DateTimeOffset UTC2DateTimeOffset(uint utc32)
        {
            return new DateTimeOffset(m_epoch.AddSeconds(utc32));
        }
    }
}
