/*
 * Tests one sensor value against a list of alarm values, as either a max or a min alarm.
 */
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Model
{
	public interface IAlarmValueCalculator
	{
		bool IsAlarmValue(ISensorValueList alarm_values, ISensorValue current_value, bool is_max_alarm);
	}
}
