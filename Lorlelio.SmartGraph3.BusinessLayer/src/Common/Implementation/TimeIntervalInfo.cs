using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation
{
    /// <summary>
    /// Where the time intervals of TimeIVEnum begin.
    /// </summary>
    public static class TimeIntervalInfo
    {
        /// <summary>
        /// The start of the interval that holds the time: intervals are counted from midnight of
        /// 0001-01-01, so a day starts at midnight and a week on a Monday.
        /// </summary>
        public static DateTime IntervalStartsAt(DateTime time, TimeIVEnum interval)
        {
            long interval_ticks = (long)interval * TimeSpan.TicksPerSecond;
            return new DateTime(time.Ticks - time.Ticks % interval_ticks, time.Kind);
        }
    }
}
