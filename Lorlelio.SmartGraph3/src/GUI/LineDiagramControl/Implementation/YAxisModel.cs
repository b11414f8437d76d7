/*
 * Groups the curve models of a diagram that share one sensor-type description, which is also the
 * axis identifier, and computes the value range the axis shows. Fixed range, limits, grid lines
 * and the dummy flag are read and written through the YAxisConfigData, so replacing it with
 * SetConfigData switches all of them at once. Insert makes this axis the curve's Parent, through
 * which the curve reaches the x axis range. Insert and a successful Remove raise ModelChangedEvent
 * with the curve identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation
{
	/// <summary>
	/// A y axis of a diagram with the curves of one sensor type; its range is the fixed range of its
	/// config or else the range of its curves' values.
	/// </summary>
	public class YAxisModel : IYAxisModel
	{
		/// <summary>
		/// Keyed by curve identifier; for LineDiagramCurveModel that is the sensor id.
		/// </summary>
		private readonly Dictionary<object, ILineDiagramCurveModel> m_curve_models = new Dictionary<object, ILineDiagramCurveModel>();

		public YAxisModel(YAxisConfigData config_data)
		{
			ConfigData = config_data;
			Converter = new AxisConverter();
			LineColor = Colors.Black;
		}

		public event YAxisModelChangedHandler ModelChangedEvent;
		public event YAxisVisualConfigChangedHandler VisualConfigChangedEvent;

		public object Identifier { get { return SensorTypeDescription; } }

		public YAxisConfigData ConfigData { get; private set; }

		public void SetConfigData(YAxisConfigData config_data)
		{
			ConfigData = config_data;
			RaiseVisualConfigChangedEvent();
		}

		public bool ShowGridLines { get { return ConfigData.ShowGridLines; } set { ConfigData.ShowGridLines = value; } }
		public bool FixedRange { get { return ConfigData.FixedRange; } set { ConfigData.FixedRange = value; } }
		public double RangeMin { get { return ConfigData.RangeMin; } set { ConfigData.RangeMin = value; } }
		public double RangeMax { get { return ConfigData.RangeMax; } set { ConfigData.RangeMax = value; } }
		public string SensorTypeDescription { get { return ConfigData.SensorTypeDescription; } }
		public bool IsDummyYAxis { get { return ConfigData.IsDummyYAxis; } set { ConfigData.IsDummyYAxis = value; } }

		public IXAxisModel Parent { get; set; }

		public IAxisConverter Converter { get; set; }

		public string UnitString
		{
			get { return m_curve_models.Values.Select(c => c.UnitString).FirstOrDefault() ?? ""; }
		}

		public Color LineColor { get; set; }

		/// <summary>
		/// Both ends follow the single FixedRange flag, so the axis has no way to fix only one end.
		/// </summary>
		public bool MaxFixed { get { return FixedRange; } }
		public bool MinFixed { get { return FixedRange; } }

		/// <summary>
		/// Lower end of the axis; without a fixed range the curves' range with a margin of 5 %.
		/// </summary>
		public double YMinValue
		{
			get
			{
				if (FixedRange)
					return RangeMin;
				// Example: curves spanning 10 to 30 give a margin of 1, so the axis shows 9 to 31.
				// With no curve values, 0 and 1 are used, which gives -0.05 to 1.05.
				double min = ValueRange(c => c.MinValue).DefaultIfEmpty(0.0).Min();
				double max = ValueRange(c => c.MaxValue).DefaultIfEmpty(1.0).Max();
				return min - Margin(min, max);
			}
		}

		public double YMaxValue
		{
			get
			{
				if (FixedRange)
					return RangeMax;
				// Computed the same way as YMinValue, so both ends use the same margin.
				double min = ValueRange(c => c.MinValue).DefaultIfEmpty(0.0).Min();
				double max = ValueRange(c => c.MaxValue).DefaultIfEmpty(1.0).Max();
				return max + Margin(min, max);
			}
		}

		private static double Margin(double min, double max)
		{
			// When all values are equal, for example all 5, a margin of 1 gives 4 to 6, so the
			// range is never empty.
			return max > min ? (max - min) * 0.05 : 1.0;
		}

		private IEnumerable<double> ValueRange(Func<ILineDiagramCurveModel, double> selector)
		{
			// NaN is filtered out, so curves without loaded values don't affect the range.
			return m_curve_models.Values.Select(selector).Where(v => !double.IsNaN(v));
		}

		/// <summary>
		/// Without curves both ChannelMin and ChannelMax are 0.
		/// </summary>
		public double ChannelMin { get { return m_curve_models.Values.Select(c => c.ChannelMinValue).DefaultIfEmpty(0.0).Min(); } }
		public double ChannelMax { get { return m_curve_models.Values.Select(c => c.ChannelMaxValue).DefaultIfEmpty(0.0).Max(); } }

		public int NumCurveModels { get { return m_curve_models.Count; } }

		public IDictionary<object, ILineDiagramCurveModel> CurveModels { get { return m_curve_models; } }

		/// <summary>
		/// Returns NaN when no curve has points, which XAxisModel skips.
		/// </summary>
		public double XMinValue() { return ValueRange(c => c.XMinValue).DefaultIfEmpty(double.NaN).Min(); }

		public double XMaxValue() { return ValueRange(c => c.XMaxValue).DefaultIfEmpty(double.NaN).Max(); }

		public void LoadData()
		{
			foreach (ILineDiagramCurveModel curve_model in m_curve_models.Values)
				curve_model.LoadData();
		}

		public bool IsAxisRangeValid()
		{
			// Without a fixed range, finite values plus the positive margin always pass this
			// check; with a fixed range, RangeMax must exceed RangeMin.
			return YMaxValue > YMinValue;
		}

		public void Insert(ILineDiagramCurveModel line_diagram_curve_model)
		{
			line_diagram_curve_model.Parent = this;
			// A curve with the same identifier replaces the earlier one.
			m_curve_models[line_diagram_curve_model.Identifier] = line_diagram_curve_model;
			if (ModelChangedEvent != null)
				ModelChangedEvent(this, new ModelChangedEventArgs(line_diagram_curve_model.Identifier, true));
		}

		public void Remove(ILineDiagramCurveModel line_diagram_curve_model)
		{
			// The event is raised only when a curve with that identifier was present.
			if (m_curve_models.Remove(line_diagram_curve_model.Identifier) && ModelChangedEvent != null)
				ModelChangedEvent(this, new ModelChangedEventArgs(line_diagram_curve_model.Identifier, false));
		}

		public ILineDiagramCurveModel GetCurveModel(object identifier)
		{
			ILineDiagramCurveModel curve_model;
			m_curve_models.TryGetValue(identifier, out curve_model);
			return curve_model;
		}

		public void RaiseVisualConfigChangedEvent()
		{
			if (VisualConfigChangedEvent != null)
				VisualConfigChangedEvent(this);
		}

		public void ChangeDummyStatus(object identifier, bool is_dummy)
		{
			// The static Equals also handles a null identifier, so only a match changes the flag.
			if (Equals(identifier, Identifier))
			{
				IsDummyYAxis = is_dummy;
				RaiseVisualConfigChangedEvent();
			}
		}
	}
}
