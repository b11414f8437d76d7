using System;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation
{
    /// <summary>
    /// The alarm values of a channel group are the history of one limit: each entry holds the limit
    /// that applies from its time on, an invalid entry marks the alarm as switched off from then on.
    /// </summary>
    public class AlarmValueCalculator : IAlarmValueCalculator
    {
        /// <summary>
        /// Takes the latest limit set at or before the value's time. A value lies in alarm when it is
        /// above that limit (is_max_alarm) or below it; invalid values, a missing history and a
        /// switched-off alarm never are.
        /// </summary>
        public bool IsAlarmValue(ISensorValueList alarm_values, ISensorValue current_value, bool is_max_alarm)
        {
            if (alarm_values == null || current_value == null || !current_value.IsValid)
                return false;

            ISensorValue limit = null;
            foreach (ISensorValue alarm_value in alarm_values)
            {
                if (alarm_value.MeasureDateTimeOffset <= current_value.MeasureDateTimeOffset &&
                    (limit == null || alarm_value.MeasureDateTimeOffset >= limit.MeasureDateTimeOffset))
                {
                    limit = alarm_value;
                }
            }
            if (limit == null || !limit.IsValid)
                return false;

            return is_max_alarm ? current_value.Value > limit.Value : current_value.Value < limit.Value;
        }
    }
}
