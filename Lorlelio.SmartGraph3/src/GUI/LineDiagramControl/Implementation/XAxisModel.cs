/*
 * Holds a diagram's shown time range and its y axes. Insert makes this axis the Parent of each y
 * axis, and through it the curves reach CurrentMinValue and CurrentMaxValue when they load data.
 * SetAxisRange raises ModelChangedEvent; Insert and a successful Remove raise YAxesChangedEvent
 * with the y axis identifier. Dispose disposes the curves of all y axes, then clears the axes and
 * the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation
{
	/// <summary>
	/// The time axis of a diagram (values in ticks) with the diagram's y axes, keyed by sensor
	/// type. CurrentMinValue/CurrentMaxValue is the range shown, MinValue()/MaxValue() the range of
	/// the data loaded.
	/// </summary>
	public class XAxisModel : IXAxisModel
	{
		/// <summary>
		/// Keyed by y axis identifier; inserting an axis with an existing identifier replaces the
		/// old one.
		/// </summary>
		private readonly Dictionary<object, IYAxisModel> m_y_axes = new Dictionary<object, IYAxisModel>();

		public XAxisModel(object identifier)
		{
			Identifier = identifier;
			Converter = new AxisConverter();
			Unit = "";
		}

		public event XAxisModelChangedHandler ModelChangedEvent;
		public event XAxisVisualConfigChangedHandler VisualConfigChangedEvent;
		public event YAxesChangedHandler YAxesChangedEvent;

		public object Identifier { get; private set; }

		public IAxisConverter Converter { get; set; }

		public double MinValue()
		{
			// Axes without data return NaN and are skipped. If no axis has data, the current shown
			// minimum is returned.
			return m_y_axes.Values.Select(axis => axis.XMinValue()).Where(v => !double.IsNaN(v)).DefaultIfEmpty(CurrentMinValue).Min();
		}

		public double MaxValue()
		{
			return m_y_axes.Values.Select(axis => axis.XMaxValue()).Where(v => !double.IsNaN(v)).DefaultIfEmpty(CurrentMaxValue).Max();
		}

		public double CurrentMaxValue { get; private set; }

		public double CurrentMinValue { get; private set; }

		public bool IsAxisRangeValid()
		{
			// Requires a positive width within DateTime's tick range, so curves can turn both
			// bounds into DateTime values.
			return CurrentMaxValue > CurrentMinValue && CurrentMinValue >= DateTime.MinValue.Ticks && CurrentMaxValue <= DateTime.MaxValue.Ticks;
		}

		/// <summary>
		/// The values are stored as given. A minimum above the maximum is accepted but makes
		/// IsAxisRangeValid false, so curves then load nothing.
		/// </summary>
		public void SetAxisRange(double min, double max)
		{
			CurrentMinValue = min;
			CurrentMaxValue = max;
			if (ModelChangedEvent != null)
				ModelChangedEvent(this);
		}

		public string Unit { get; set; }

		public int NumYAxes { get { return m_y_axes.Count; } }

		public IDictionary<object, IYAxisModel> YAxes { get { return m_y_axes; } }

		public void Insert(IYAxisModel y_axis_model)
		{
			y_axis_model.Parent = this;
			m_y_axes[y_axis_model.Identifier] = y_axis_model;
			RaiseYAxesChanged(y_axis_model, true);
		}

		public void Remove(IYAxisModel y_axis_model)
		{
			// The event is raised only when an axis with that identifier was actually present.
			if (m_y_axes.Remove(y_axis_model.Identifier))
				RaiseYAxesChanged(y_axis_model, false);
		}

		private void RaiseYAxesChanged(IYAxisModel y_axis_model, bool added)
		{
			if (YAxesChangedEvent != null)
				YAxesChangedEvent(this, new ModelChangedEventArgs(y_axis_model.Identifier, added));
		}

		public IYAxisModel GetYAxis(object identifier)
		{
			IYAxisModel y_axis;
			// Returns null for an unknown identifier.
			m_y_axes.TryGetValue(identifier, out y_axis);
			return y_axis;
		}

		public ILineDiagramModelElement Parent { get; set; }

		public IYAxisModel GetDummyYAxis()
		{
			return m_y_axes.Values.FirstOrDefault(axis => axis.IsDummyYAxis);
		}

		public void RaiseVisualConfigChanged()
		{
			if (VisualConfigChangedEvent != null)
				VisualConfigChangedEvent(this);
		}

		public void Dispose()
		{
			foreach (IYAxisModel y_axis in m_y_axes.Values)
				foreach (ILineDiagramCurveModel curve in y_axis.CurveModels.Values)
					curve.Dispose();
			m_y_axes.Clear();
			ModelChangedEvent = null;
			VisualConfigChangedEvent = null;
			YAxesChangedEvent = null;
		}
	}
}
