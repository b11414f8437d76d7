/*
 * Draws one line diagram on a WPF canvas from its view model and passes the user's clicks and
 * wheel turns back to it. When the DataContext changes, the view unhooks from the old view model's
 * Changed event, registers itself with the new diagram, builds the navigation buttons and redraws;
 * each later Changed event leads to Redraw, queued onto the UI thread when needed. Redraw clears
 * the canvas and rebuilds everything. It first sets the x factor and offset from the shown range,
 * then, for each y axis, sets that axis as the current y converter before the curve strategies
 * call back into DrawLine. The converter and the current pen are therefore shared state that must
 * be set in this order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.View
{
	/// <summary>
	/// The line diagram: a navigation bar over a canvas that shows the time scale, one value scale
	/// per y axis and each curve as polylines. Its DataContext is the diagram's view model; the view
	/// registers itself there as LDView and redraws when the diagram's view model reports a change.
	/// </summary>
	public class LineDiagramView : DockPanel, ILineDiagramCurveView
	{
		/// <summary>
		/// Width of one value scale column left of the plot area; m_left is this times the number
		/// of y axes, and at least one column.
		/// </summary>
		private const double AXIS_WIDTH = 55.0;
		/// <summary>
		/// Margins around the plot area in canvas units: the bottom one holds the time labels, and
		/// the top one is added to every y drawn.
		/// </summary>
		private const double BOTTOM_MARGIN = 20.0;
		private const double TOP_MARGIN = 6.0;
		private const double RIGHT_MARGIN = 10.0;

		/// <summary>
		/// The transparent background lets the canvas take clicks and wheel turns where nothing is
		/// drawn; ClipToBounds keeps lines outside the range from spilling past the canvas.
		/// </summary>
		private readonly Canvas m_canvas = new Canvas { ClipToBounds = true, Background = Brushes.Transparent };
		private readonly StackPanel m_navigation_bar = new StackPanel { Orientation = Orientation.Horizontal };
		/// <summary>
		/// Both converters start as plain AxisConverters; Redraw replaces the x converter with the
		/// view model and the y converter with each axis's own converter in turn.
		/// </summary>
		private readonly ModelViewConverter m_converter;
		private IDiagramViewModel m_diagram;
		/// <summary>
		/// Left edge of the plot area, set by Redraw. DrawLine, click handling and ActualViewWidth
		/// all depend on it, so it is stale until the first Redraw.
		/// </summary>
		private double m_left;
		/// <summary>
		/// Pen state for DrawLine, set by SetPen before each curve. m_polyline is the polyline
		/// still being extended; SetPen resets it to null so a new pen never continues an old line.
		/// </summary>
		private Brush m_stroke = Brushes.Black;
		private DoubleCollection m_dashes;
		private double m_stroke_width = 1.0;
		private Polyline m_polyline;

		public LineDiagramView()
		{
			MinHeight = 150;
			m_converter = new ModelViewConverter(new AxisConverter(), new AxisConverter());
			SetDock(m_navigation_bar, Dock.Top);
			Children.Add(m_navigation_bar);
			Children.Add(m_canvas);
			// Factors and margins derive from the canvas size, so any resize redraws.
			m_canvas.SizeChanged += (sender, e) => Redraw();
			m_canvas.MouseLeftButtonDown += OnCanvasMouseLeftButtonDown;
			m_canvas.MouseWheel += OnCanvasMouseWheel;
			DataContextChanged += OnDataContextChanged;
		}

		#region ILineDiagramCurveView

		/// <summary>
		/// Plot width without the axis columns and right margin, kept at 1 or more so a tiny canvas
		/// never gives a zero or negative scale.
		/// </summary>
		public double ActualViewWidth { get { return Math.Max(1.0, m_canvas.ActualWidth - m_left - RIGHT_MARGIN); } }

		public double ActualViewHeight { get { return Math.Max(1.0, m_canvas.ActualHeight - BOTTOM_MARGIN - TOP_MARGIN); } }

		public IModelViewConverter Converter { get { return m_converter; } }

		/// <summary>
		/// Draws a line in view coordinates with the pen of the curve being rendered; lines that
		/// join up go into one polyline.
		/// </summary>
		public void DrawLine(Point start, Point end)
		{
			// Strategies give points relative to the plot area; this shifts them into canvas
			// coordinates.
			start.Offset(m_left, TOP_MARGIN);
			end.Offset(m_left, TOP_MARGIN);
			// A line extends the current polyline only when it starts exactly where the last point
			// lies. Otherwise, because this is the first line, an invalid point left a gap, or a
			// new pen was set, a new polyline begins at start.
			if (m_polyline == null || m_polyline.Points[m_polyline.Points.Count - 1] != start)
			{
				m_polyline = new Polyline { Stroke = m_stroke, StrokeThickness = m_stroke_width, StrokeDashArray = m_dashes };
				m_polyline.Points.Add(start);
				m_canvas.Children.Add(m_polyline);
			}
			m_polyline.Points.Add(end);
		}

		#endregion

		private LineDiagramViewModel ViewModel { get { return m_diagram != null ? m_diagram.LDViewModel : null; } }

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Unhook while m_diagram still refers to the old diagram, so the old view model no
			// longer triggers redraws here.
			if (ViewModel != null)
				ViewModel.Changed -= OnViewModelChanged;
			m_diagram = DataContext as IDiagramViewModel;
			// Buttons are bound to the old view model's commands, so they are rebuilt for each
			// DataContext.
			m_navigation_bar.Children.Clear();
			if (m_diagram == null || ViewModel == null)
				return;
			m_diagram.LDView = this;
			ViewModel.Changed += OnViewModelChanged;
			AddButton("|<", ViewModel.ToStartCommand, null);
			AddButton("<<", ViewModel.BigBackwardCommand, null);
			AddButton("<", ViewModel.BackwardCommand, null);
			AddButton("-", ViewModel.ZoomOutCommand, null);
			AddButton("+", ViewModel.ZoomInCommand, null);
			AddButton(">", ViewModel.ForwardCommand, null);
			AddButton(">>", ViewModel.BigForwardCommand, null);
			AddButton(">|", ViewModel.ToEndCommand, null);
			AddButton(TransLator.TransLate("DIAGRAM_NAV_SHOW_ALL", "<all>"), ViewModel.ShowAllCommand, null);
			// All interval buttons share ShowTimeSelectionCommand and differ only by the parameter
			// H, D, W, M or Y.
			foreach (string interval in new[] { "H", "D", "W", "M", "Y" })
				AddButton(TransLator.TransLate("DIAGRAM_NAV_INTERVAL_" + interval, "<1 " + interval.ToLowerInvariant() + ">"), ViewModel.ShowTimeSelectionCommand, interval);
			AddButton("#", ViewModel.ShowGridLinesCommand, null);
			AddButton("x", m_diagram.RemoveDiagramCommand, m_diagram);
			Redraw();
		}

		private void AddButton(string content, ICommand command, object parameter)
		{
			// A command the view model leaves null gets no button.
			if (command != null)
				m_navigation_bar.Children.Add(new Button { Content = content, Command = command, CommandParameter = parameter, MinWidth = 24, Margin = new Thickness(1) });
		}

		private void OnViewModelChanged(object sender, EventArgs e)
		{
			// Changed may be raised off the UI thread, and canvas children may only be touched on
			// it, so the redraw is then queued to the dispatcher.
			if (Dispatcher.CheckAccess())
				Redraw();
			else
				Dispatcher.BeginInvoke(new Action(Redraw));
		}

		private void OnCanvasMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (m_diagram == null)
				return;
			m_diagram.Select();
			Point position = e.GetPosition(m_canvas);
			// Bring the click into plot coordinates, as the converter expects.
			position.Offset(-m_left, -TOP_MARGIN);
			// Only clicks within the plot width move the slider, and only after Redraw has set a
			// factor; Factor stays 0 until then. The click's x becomes a time in ticks and is
			// reported as a user's move.
			if (position.X >= 0 && position.X <= ActualViewWidth && ViewModel.Factor != 0)
				ViewModel.MoveSlider(this, new DateTime((long)m_converter.View2Model(position).X), true);
		}

		private void OnCanvasMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (ViewModel == null)
				return;
			// A positive delta (wheel turned away from the user) halves the shown span about its
			// centre; any other delta doubles it.
			if (e.Delta > 0)
				ViewModel.ZoomIn();
			else
				ViewModel.ZoomOut();
			// Marked handled so the wheel turn does not bubble on to parent elements.
			e.Handled = true;
		}

		/// <summary>
		/// Draws the whole diagram again from its model.
		/// </summary>
		public void Redraw()
		{
			try
			{
				// Everything is drawn anew each time, so clearing first keeps old shapes from
				// piling up; without a view model or before layout the canvas stays empty.
				m_canvas.Children.Clear();
				if (ViewModel == null || m_canvas.ActualWidth <= 0 || m_canvas.ActualHeight <= 0)
					return;
				XAxisModel x_axis = ViewModel.Model.XAxis;
				List<IYAxisModel> y_axes = x_axis.YAxes.Values.ToList();
				// Example: three y axes give m_left = 3 × 55 = 165; no axes still reserve 55.
				m_left = AXIS_WIDTH * Math.Max(1, y_axes.Count);
				double width = ActualViewWidth;
				double height = ActualViewHeight;

				// The selected diagram gets a border twice as thick.
				Rectangle area = new Rectangle { Width = width, Height = height, Stroke = Brushes.Gray, StrokeThickness = IsSelectedDiagram ? 2 : 1 };
				LineDiagramCurveModel any_curve = ViewModel.Model.CurveModels.FirstOrDefault();
				// The plot background comes from the first curve, or white without curves.
				area.Fill = any_curve != null ? any_curve.DiagramBackgroundColor : Brushes.White;
				AddAt(area, m_left, TOP_MARGIN);

				// Factor and offset must be set before the time scale, the slider and the curves,
				// since all of them turn ticks into x through them. Example: a range of 3 600 000
				// 000 ticks on a plot 600 wide gives Factor 1/6 000 000.
				ViewModel.CalculateFactorsAndOffset(x_axis.CurrentMinValue, x_axis.CurrentMaxValue, width);
				m_converter.XAxisConverter = ViewModel;
				m_converter.SetViewHeight(height);
				DrawTimeScale(x_axis, width, height);

				for (int index = 0; index < y_axes.Count; index++)
				{
					IYAxisModel y_axis = y_axes[index];
					// Each axis's converter is sized and made current even for a dummy axis, which
					// then draws neither scale nor curves.
					y_axis.Converter.CalculateFactorsAndOffset(y_axis.YMinValue, y_axis.YMaxValue, height);
					m_converter.YAxisConverter = y_axis.Converter;
					if (y_axis.IsDummyYAxis)
						continue;
					// Axis 0 takes the column next to the plot and later axes lie further left;
					// only axis 0 may draw horizontal grid lines.
					DrawValueScale(y_axis, m_left - AXIS_WIDTH * (index + 1), width, height, index == 0);
					foreach (LineDiagramCurveModel curve in y_axis.CurveModels.Values.OfType<LineDiagramCurveModel>().Where(c => c.ShowCurve))
					{
						// SetPen also ends the current polyline, so two curves are never joined.
						SetPen(curve.LineBrush, curve.LineStyle.Dashes, curve.LineWidth);
						curve.RenderStrategy.Render(curve, this);
						if (curve.ShowAlarmLimits)
						{
							SetPen(Brushes.Red, DashStyles.Dash.Dashes, 1.0);
							curve.AlarmMinRenderStrategy.Render(curve, this);
							curve.AlarmMaxRenderStrategy.Render(curve, this);
						}
					}
				}
				// Drawn last, the slider and legend lie above the curves in the canvas order.
				DrawSlider(height);
				if (m_diagram.ShowLegend)
					DrawLegend();
			}
			catch (Exception ex)
			{
				// A failure while drawing is logged and not passed on; whatever was drawn so far
				// stays.
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
			}
		}

		private bool IsSelectedDiagram
		{
			get
			{
				// Only this concrete diagram view model exposes IsSelected; any other diagram
				// counts as not selected.
				DataDisplay.Implementation.DiagramViewModel diagram = m_diagram as DataDisplay.Implementation.DiagramViewModel;
				return diagram != null && diagram.IsSelected;
			}
		}

		private void SetPen(Brush stroke, DoubleCollection dashes, double width)
		{
			m_stroke = stroke;
			m_dashes = dashes;
			m_stroke_width = width;
			m_polyline = null;
		}

		private void DrawTimeScale(XAxisModel x_axis, double width, double height)
		{
			// Picks the finest step whose labels fit the width. The intervals start at a step
			// boundary at or before the range start and are stored on the view model.
			DateTimeScale scale = DateTimeScale.Select(x_axis.CurrentMinValue, x_axis.CurrentMaxValue, width);
			ViewModel.Scale = scale.CalculateScale();
			foreach (DateTimeScaleIntervalViewModel interval in ViewModel.Scale)
			{
				double x = interval.Start.Ticks * ViewModel.Factor + ViewModel.Offset;
				// The first interval may start left of the plot and then gets no tick or label.
				if (x < 0 || x > width)
					continue;
				if (ViewModel.ShowGridLines)
					AddLine(m_left + x, TOP_MARGIN, m_left + x, TOP_MARGIN + height, Brushes.LightGray);
				AddLine(m_left + x, TOP_MARGIN + height, m_left + x, TOP_MARGIN + height + 4, Brushes.Gray);
				AddText(interval.Description, m_left + x + 2, TOP_MARGIN + height + 2, Brushes.Black);
			}
		}

		private void DrawValueScale(IYAxisModel y_axis, double left, double width, double height, bool grid)
		{
			// Five labels evenly spaced from YMinValue to YMaxValue; example: 0..100 gives 0, 25,
			// 50, 75 and 100.
			const int steps = 4;
			AddText(y_axis.UnitString, left + 2, 0, Brushes.Black);
			for (int step = 0; step <= steps; step++)
			{
				double value = y_axis.YMinValue + (y_axis.YMaxValue - y_axis.YMinValue) * step / steps;
				// Only the y of the converted point is used, so the time of 0 does not matter.
				double y = TOP_MARGIN + m_converter.Model2View(new CurvePoint(0, value)).Y;
				if (grid && y_axis.ShowGridLines)
					AddLine(m_left, y, m_left + width, y, Brushes.LightGray);
				// G4 keeps four significant digits (12.3456 shows as 12.35); the text is raised 8
				// units so it sits about on its line.
				AddText(value.ToString("G4", CultureInfo.CurrentCulture), left + 2, y - 8, Brushes.Black);
			}
			AddLine(left + AXIS_WIDTH - 1, TOP_MARGIN, left + AXIS_WIDTH - 1, TOP_MARGIN + height, Brushes.Gray);
		}

		private void DrawSlider(double height)
		{
			if (ViewModel.SliderTime == null)
				return;
			// The slider uses the same factor and offset as the time scale and is left out when it
			// falls outside the plot.
			double x = ViewModel.SliderTime.Value.Ticks * ViewModel.Factor + ViewModel.Offset;
			if (x >= 0 && x <= ActualViewWidth)
				AddLine(m_left + x, TOP_MARGIN, m_left + x, TOP_MARGIN + height, Brushes.DarkOrange);
		}

		private void DrawLegend()
		{
			// Alpha 0xC0 keeps curves partly visible under the legend.
			StackPanel legend = new StackPanel { Background = new SolidColorBrush(Color.FromArgb(0xC0, 0xFF, 0xFF, 0xFF)) };
			foreach (LineDiagramCurveModel curve in ViewModel.Model.CurveModels.Where(c => c.ShowCurve))
			{
				StackPanel entry = new StackPanel { Orientation = Orientation.Horizontal, ToolTip = curve.LegendLongDescription };
				entry.Children.Add(new Rectangle { Width = 16, Height = 3, Fill = curve.LineBrush, Margin = new Thickness(2, 0, 4, 0) });
				entry.Children.Add(new TextBlock { Text = curve.LegendShortDescription });
				legend.Children.Add(entry);
			}
			// Without a visible curve, no empty legend box is added.
			if (legend.Children.Count > 0)
				AddAt(legend, m_left + 4, TOP_MARGIN + 4);
		}

		private void AddLine(double x1, double y1, double x2, double y2, Brush stroke)
		{
			m_canvas.Children.Add(new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = stroke, StrokeThickness = 1 });
		}

		private void AddText(string text, double x, double y, Brush foreground)
		{
			AddAt(new TextBlock { Text = text, Foreground = foreground, FontSize = 10 }, x, y);
		}

		/// <summary>
		/// The caller passes canvas coordinates, margins included.
		/// </summary>
		private void AddAt(UIElement element, double x, double y)
		{
			Canvas.SetLeft(element, x);
			Canvas.SetTop(element, y);
			m_canvas.Children.Add(element);
		}
	}
}
