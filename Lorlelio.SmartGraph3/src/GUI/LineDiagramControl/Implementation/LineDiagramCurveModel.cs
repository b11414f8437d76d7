/*
 * Holds one sensor channel's values as CurvePoints and gives the renderer the visible points, the
 * alarm limit steps and the value ranges. The curve must sit in a y axis that sits in an x axis
 * (Parent.Parent): that x axis supplies the time range LoadData reads and the bounds the range
 * methods use. Without it, LoadData yields no points and the bounds fall back to the whole double
 * range. LoadData replaces the point list and raises ModelChangedEvent. The style, colour and
 * alarm setters write through to the curve config and raise VisualConfigChangedEvent. Three
 * polyline strategies draw the curve and both alarm lines from the getters here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.View;
using Lorlelio.SmartGraph3.GUI.Model;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation
{
	/// <summary>
	/// The values of one sensor channel as a curve: LoadData reads the channel's values for the
	/// time range of the x axis, and the appearance comes from the curve's config.
	/// </summary>
	public class LineDiagramCurveModel : ILineDiagramCurveModel
	{
		private readonly IGuiSensorChannel m_sensor_channel;
		private readonly CurveConfigData m_config_data;
		/// <summary>
		/// Only LoadData and Dispose replace this list, and neither edits it in place. The range
		/// methods treat it as ordered by time, with the first point earliest.
		/// </summary>
		private List<CurvePoint> m_points = new List<CurvePoint>();

		public LineDiagramCurveModel(IGuiSensorChannel sensor_channel, CurveConfigData config_data, IDiagramSettings diagram_settings)
		{
			m_sensor_channel = sensor_channel;
			m_config_data = config_data;
			// The line width is a fixed default here and is not taken from the curve config.
			LineWidth = 1.5;
			LineStyleNotYetSet = false;
			// Each strategy is handed the model and calls back into its getter, so it always draws
			// from the current point list.
			RenderStrategy = new PolylineRenderStrategy(model => model.GetCurvePointsInRange());
			AlarmMinRenderStrategy = new PolylineRenderStrategy(model => model.GetAlarmMinValuesInRange());
			AlarmMaxRenderStrategy = new PolylineRenderStrategy(model => model.GetAlarmMaxValuesInRange());
			// Falls back to a white background when no diagram settings are given.
			DiagramBackgroundColor = new SolidColorBrush(diagram_settings != null ? diagram_settings.DiagramBackgroundColor : Colors.White);
		}

		public event CurveModelChangedHandler ModelChangedEvent;
		public event CurveVisualConfigChangedHandler VisualConfigChangedEvent;

		public object Identifier { get { return SensorId; } }

		public IYAxisModel Parent { get; set; }

		public Guid SensorId { get { return m_sensor_channel.SensorId; } }

		public IGuiSensorChannel SensorChannel { get { return m_sensor_channel; } }

		/// <summary>
		/// These are the x axis' shown range in ticks. Without an x axis they span the whole double
		/// range, so every point counts as inside.
		/// </summary>
		private double RangeMin { get { return Parent != null && Parent.Parent != null ? Parent.Parent.CurrentMinValue : double.MinValue; } }
		private double RangeMax { get { return Parent != null && Parent.Parent != null ? Parent.Parent.CurrentMaxValue : double.MaxValue; } }

		/// <summary>
		/// Reads the channel's values of the x axis' current range.
		/// </summary>
		public void LoadData()
		{
			List<CurvePoint> points = new List<CurvePoint>();
			// Without a valid x range the point list becomes empty, not stale.
			if (Parent != null && Parent.Parent != null && Parent.Parent.IsAxisRangeValid())
			{
				// The tick bounds are truncated to long for DateTime; IsAxisRangeValid keeps them
				// within DateTime's tick range.
				m_sensor_channel.ReadValues(new DateTime((long)RangeMin), new DateTime((long)RangeMax));
				foreach (ISensorValue value in m_sensor_channel.SensorValues)
				{
					// An invalid value is kept as a NaN point, so the curve shows a gap at that
					// time instead of joining its neighbours.
					points.Add(new CurvePoint(value.MeasureTime.Ticks, value.IsValid ? value.Value : double.NaN));
				}
			}
			// The new list is assigned before the event, so handlers already read the new points.
			m_points = points;
			if (ModelChangedEvent != null)
				ModelChangedEvent(this);
		}

		/// <summary>
		/// Returns NaN when there are no points; YAxisModel drops NaN when it combines curves.
		/// </summary>
		public double XMinValue { get { return m_points.Count > 0 ? m_points[0].X : double.NaN; } }
		public double XMaxValue { get { return m_points.Count > 0 ? m_points[m_points.Count - 1].X : double.NaN; } }
		/// <summary>
		/// DefaultIfEmpty avoids Min throwing when there is no valid point and yields NaN instead.
		/// </summary>
		public double MinValue { get { return ValidValues.DefaultIfEmpty(double.NaN).Min(); } }
		public double MaxValue { get { return ValidValues.DefaultIfEmpty(double.NaN).Max(); } }
		public double ChannelMinValue { get { return m_sensor_channel.SensorChannel.ValMin; } }
		public double ChannelMaxValue { get { return m_sensor_channel.SensorChannel.ValMax; } }

		private IEnumerable<double> ValidValues { get { return m_points.Where(p => p.IsValid).Select(p => p.Y); } }

		public ICurveRenderStrategy RenderStrategy { get; set; }
		public ICurveRenderStrategy AlarmMinRenderStrategy { get; set; }
		public ICurveRenderStrategy AlarmMaxRenderStrategy { get; set; }

		public string LegendShortDescription { get { return m_sensor_channel.Name; } }

		public string LegendLongDescription
		{
			// For example, "T1 (Room) [°C]"; a channel without a unit gives "[]".
			get { return String.Format("{0} ({1}) [{2}]", m_sensor_channel.Name, m_sensor_channel.Description, UnitString); }
		}

		public bool LineStyleNotYetSet { get; set; }

		public DashStyle LineStyle
		{
			get { return m_config_data.LineStyle; }
			set { m_config_data.LineStyle = value; RaiseVisualConfigChanged(); }
		}

		public double LineWidth { get; set; }

		public Color LineColor
		{
			get { return m_config_data.LineColor; }
			set { m_config_data.LineColor = value; RaiseVisualConfigChanged(); }
		}

		public Brush LineBrush
		{
			get { return m_config_data.LineBrush; }
			set
			{
				// Only a SolidColorBrush changes the colour, and other brushes are ignored.
				// Setting goes through LineColor, so the config is updated and the event is
				// raised.
				SolidColorBrush brush = value as SolidColorBrush;
				if (brush != null)
					LineColor = brush.Color;
			}
		}

		public string SensorTypeDescription
		{
			get { return m_sensor_channel.ChannelSensorType != null ? m_sensor_channel.ChannelSensorType.Description : ""; }
		}

		public string UnitString
		{
			get
			{
				ISensorTypeInfo sensor_type = m_sensor_channel.ChannelSensorType;
				return sensor_type != null && sensor_type.SensorUnit != null ? sensor_type.SensorUnit.UnitString : "";
			}
		}

		public bool ShowAlarmLimits
		{
			get { return m_config_data.ShowAlarmLimits; }
			set { SetShowAlarmLimits(value); }
		}

		public void SetShowAlarmLimits(bool show_limits)
		{
			m_config_data.ShowAlarmLimits = show_limits;
			RaiseVisualConfigChanged();
		}

		public bool ShowCurve { get { return m_config_data.ShowCurve; } }

		public IEnumerable<CurvePoint> CurvePointsInRange()
		{
			return GetCurvePointsInRange();
		}

		/// <summary>
		/// The points inside the x axis' range, with the neighbour on each side so the line runs to
		/// the border of the view.
		/// </summary>
		public List<CurvePoint> GetCurvePointsInRange()
		{
			// Example: with points at X = 10, 20, 30, 40 and a range of 15 to 35, first is 1 and
			// last is 2. Widening gives 0 to 3, so all four points are returned. If every point
			// lies before RangeMin, the result is empty.
			int first = m_points.FindIndex(p => p.X >= RangeMin);
			if (first < 0)
				return new List<CurvePoint>();
			int last = m_points.FindLastIndex(p => p.X <= RangeMax);
			first = Math.Max(0, first - 1);
			last = Math.Min(m_points.Count - 1, last + 1);
			return last >= first ? m_points.GetRange(first, last - first + 1) : new List<CurvePoint>();
		}

		public List<CurvePoint> GetAlarmMinValuesInRange()
		{
			// A channel without group config data has no alarm limits, which gives an empty list.
			return GetAlarmValuesInRange(m_sensor_channel.SensorChannel.ChannelGroupConfigData != null ? m_sensor_channel.SensorChannel.ChannelGroupConfigData.AlarmMinValues : null);
		}

		public List<CurvePoint> GetAlarmMaxValuesInRange()
		{
			return GetAlarmValuesInRange(m_sensor_channel.SensorChannel.ChannelGroupConfigData != null ? m_sensor_channel.SensorChannel.ChannelGroupConfigData.AlarmMaxValues : null);
		}

		/// <summary>
		/// An alarm history holds the limit that applies from each entry's time on (an invalid entry
		/// switches the alarm off); it is drawn as steps across the x range.
		/// </summary>
		private List<CurvePoint> GetAlarmValuesInRange(ISensorValueList alarm_values)
		{
			// Example: entries (t=5, 50) and (t=20, 60) with a range of 10 to 30. t=5 only sets
			// the limit to 50; t=20 adds (10,50), (20,50) and (20,60); the end adds (30,60),
			// giving a step from 50 to 60.
			List<CurvePoint> points = new List<CurvePoint>();
			if (alarm_values == null || alarm_values.Count == 0)
				return points;
			double limit = double.NaN;
			foreach (ISensorValue alarm_value in alarm_values.OrderBy(v => v.MeasureTime))
			{
				double time = alarm_value.MeasureTime.Ticks;
				double new_limit = alarm_value.IsValid ? alarm_value.Value : double.NaN;
				// The entries are sorted by time, so once one lies past the range, all later ones
				// do too.
				if (time > RangeMax)
					break;
				// Entries at or before RangeMin only set the limit the line starts with.
				if (time > RangeMin)
				{
					if (points.Count == 0)
						points.Add(new CurvePoint(RangeMin, limit));
					points.Add(new CurvePoint(time, limit));
					points.Add(new CurvePoint(time, new_limit));
				}
				limit = new_limit;
			}
			// When no change falls inside the range, the line is flat at the last earlier limit,
			// or NaN (no line) if there was none.
			if (points.Count == 0)
				points.Add(new CurvePoint(RangeMin, limit));
			points.Add(new CurvePoint(RangeMax, limit));
			return points;
		}

		public SolidColorBrush DiagramBackgroundColor { get; set; }

		public void RaiseVisualConfigChanged()
		{
			if (VisualConfigChangedEvent != null)
				VisualConfigChangedEvent(this);
		}

		public void Dispose()
		{
			// Dropping the handlers and the points stops this curve from notifying and keeps it
			// from holding data after removal.
			ModelChangedEvent = null;
			VisualConfigChangedEvent = null;
			m_points = new List<CurvePoint>();
		}
	}
}
