/*
 * Wraps one sensor value and its channel for the measure value table. The alarm state is worked
 * out once in the constructor from the channel group's maximum and minimum alarm limits and does
 * not change afterwards. ValueString formats the value, and ToString builds a multi-line text of
 * name, value, unit, time and an alarm note.
 */
using System;
using System.Globalization;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation
{
	/// <summary>
	/// One value of the measure value table, shown with the channel's decimal places; an invalid
	/// value shows its error text, and a value beyond the channel's alarm limit at its time counts
	/// as an alarm value.
	/// </summary>
	public class SG3TableCell
	{
		private readonly ISensorValue m_sensor_value;
		private readonly IGuiSensorChannel m_sensor_channel;

		public SG3TableCell(ISensorValue sensor_value, IGuiSensorChannel sensor_channel, IAlarmValueCalculator alarm_value_calculator, IAppSettings app_settings)
		{
			m_sensor_value = sensor_value;
			m_sensor_channel = sensor_channel;
			// A GuiSensorChannel without an underlying channel has no group, so its cells are
			// never alarm values.
			ISensorChannelGroupConfigData group = sensor_channel.SensorChannel != null ? sensor_channel.SensorChannel.ChannelGroupConfigData : null;
			if (group != null && group.AlarmActive)
			{
				// The maximum limits are checked with true and the minimum limits with false; when
				// the maximum already gives an alarm, the minimum is not checked.
				IsAlarmValue = alarm_value_calculator.IsAlarmValue(group.AlarmMaxValues, sensor_value, true)
				               || alarm_value_calculator.IsAlarmValue(group.AlarmMinValues, sensor_value, false);
			}
		}

		public bool IsValid { get { return m_sensor_value.IsValid; } }

		public bool IsAlarmValue { get; private set; }

		public string ValueString
		{
			get
			{
				if (!IsValid)
					return m_sensor_value.ErrorString;
				// The format is "F" plus the channel's decimal places: with 2 places, 21.456 gives
				// "21.46", using the current culture's decimal separator.
				return m_sensor_value.Value.ToString("F" + m_sensor_channel.DecimalPlaces, CultureInfo.CurrentCulture);
			}
		}

		public override string ToString()
		{
			// Without a sensor type or unit the unit part is empty, leaving a trailing space after
			// the value.
			string unit = m_sensor_channel.ChannelSensorType != null && m_sensor_channel.ChannelSensorType.SensorUnit != null
				? m_sensor_channel.ChannelSensorType.SensorUnit.UnitString : "";
			string text = String.Format("{0}: {1} {2}\n{3}", m_sensor_channel.Name, ValueString, unit,
			                            m_sensor_value.MeasureTime.ToString("G", CultureInfo.CurrentCulture));
			if (IsAlarmValue)
				text += "\n" + TransLator.TransLate("TABLE_CELL_ALARM_VALUE", "<alarm value>");
			return text;
		}
	}
}
