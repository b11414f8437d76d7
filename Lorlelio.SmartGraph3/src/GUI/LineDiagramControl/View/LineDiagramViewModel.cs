/*
 * Holds one diagram's shown time range, both in the model's x axis and in the diagram's config
 * data, and changes it for the navigation commands. Every change goes through SetTimeInterval: it
 * sets the axis range, stores the range in the config, reloads the model's data and raises Changed
 * so the view redraws. Only user steps are also raised through TimeIntervalChanged. As x converter
 * it holds Factor and Offset, which CalculateFactorsAndOffset sets from the range and view width
 * so that x = ticks × Factor + Offset. The slider time is separate state moved by MoveSlider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.View
{
	/// <summary>
	/// Time axis and navigation of one diagram: it holds the range shown, moves and zooms it,
	/// converts times to view x (as the x axis converter) and carries the slider.
	/// </summary>
	public class LineDiagramViewModel : INavigationBarViewModel, IXAxisViewModel
	{
		/// <summary>
		/// Zoom limits: zooming in stops once the span is 2 minutes or less, and zooming out once
		/// it reaches 365 × 50 days.
		/// </summary>
		private static readonly TimeSpan MIN_SPAN = TimeSpan.FromMinutes(2);
		private static readonly TimeSpan MAX_SPAN = TimeSpan.FromDays(365 * 50);

		private readonly DiagramConfigData m_config_data;

		public LineDiagramViewModel(LineDiagramModel model, DiagramConfigData config_data)
		{
			Model = model;
			m_config_data = config_data;
			Scale = new List<DateTimeScaleIntervalViewModel>();
			TransFormation = new MatrixTransform();
			ShowAllCommand = new RelayCommand(p => ShowAll());
			ZoomInCommand = new RelayCommand(p => ZoomIn(), p => CanZoomIn());
			ZoomOutCommand = new RelayCommand(p => ZoomOut(), p => CanZoomOut());
			ToStartCommand = new RelayCommand(p => ToStart());
			ToEndCommand = new RelayCommand(p => ToEnd());
			BackwardCommand = new RelayCommand(p => Backward());
			BigBackwardCommand = new RelayCommand(p => BigBackward());
			ForwardCommand = new RelayCommand(p => Forward());
			BigForwardCommand = new RelayCommand(p => BigForward());
			NavigationZoomToInterval = new RelayCommand(p => ZoomToInterval(p as DateTimeScaleIntervalViewModel));
			ShowGridLinesCommand = new RelayCommand(p => ShowGridLines = !ShowGridLines);
			// The range stored in the config is shown first, without loading data or raising any
			// event.
			Model.XAxis.SetAxisRange(config_data.StartDateTime.Ticks, config_data.EndDateTime.Ticks);
		}

		public LineDiagramModel Model { get; private set; }

		/// <summary>
		/// A user's step changed the range; a synchronized data display moves its other diagrams
		/// along.
		/// </summary>
		public event Action<DateTime, DateTime> TimeIntervalChanged;

		/// <summary>
		/// Anything shown changed; the view redraws.
		/// </summary>
		public event EventHandler Changed;

		public event SliderMoveEvent SliderMoved;

		public DateTime? SliderTime { get; private set; }

		#region INavigationBarViewModel

		public ICommand ShowAllCommand { get; set; }
		public ICommand ZoomInCommand { get; set; }
		public ICommand ZoomOutCommand { get; set; }
		public ICommand ToStartCommand { get; set; }
		public ICommand ToEndCommand { get; set; }
		public ICommand BackwardCommand { get; set; }
		public ICommand BigBackwardCommand { get; set; }
		public ICommand ForwardCommand { get; set; }
		public ICommand BigForwardCommand { get; set; }
		public ICommand ShowTimeSelectionCommand { get; set; }

		#endregion

		#region IXAxisViewModel

		public IList<DateTimeScaleIntervalViewModel> Scale { get; set; }
		public ICommand NavigationZoomToInterval { get; set; }
		public ICommand ShowGridLinesCommand { get; set; }

		public bool ShowGridLines
		{
			get { return m_config_data.ShowGridLines; }
			set { m_config_data.ShowGridLines = value; RaiseChanged(); }
		}

		/// <summary>
		/// The axis keeps its bounds as double ticks; they are cast back to DateTime here.
		/// </summary>
		public DateTime CurrentStartDateTime { get { return new DateTime((long)Model.XAxis.CurrentMinValue); } }
		public DateTime CurrentEndDateTime { get { return new DateTime((long)Model.XAxis.CurrentMaxValue); } }

		private TimeSpan Span { get { return CurrentEndDateTime - CurrentStartDateTime; } }

		public void ZoomToInterval(DateTimeScaleIntervalViewModel vm)
		{
			if (vm != null)
				SetTimeInterval(vm.Start, vm.End, true);
		}

		/// <summary>
		/// Shows the whole time of the curves' stored values.
		/// </summary>
		public void ShowAll()
		{
			DateTime first, last;
			// A single stored instant (first equals last) gets MIN_SPAN added, because
			// SetTimeInterval ignores an empty range.
			if (GetDataRange(out first, out last))
				SetTimeInterval(first, last > first ? last : first + MIN_SPAN, true);
		}

		public void ToStart()
		{
			DateTime first, last;
			// Keeps the current span and moves its start to the first stored value; with no data
			// nothing moves.
			if (GetDataRange(out first, out last))
				SetTimeInterval(first, first + Span, true);
		}

		public void ToEnd()
		{
			DateTime first, last;
			// With no data, the range ends at the present time instead.
			if (!GetDataRange(out first, out last))
				last = DateTime.Now;
			SetTimeInterval(last - Span, last, true);
		}

		private bool GetDataRange(out DateTime first, out DateTime last)
		{
			// Start inverted so that any curve's range replaces the bounds; if no channel reports
			// a range, last stays below first and the result is false.
			first = DateTime.MaxValue;
			last = DateTime.MinValue;
			foreach (LineDiagramCurveModel curve in Model.CurveModels)
			{
				DateTime curve_first, curve_last;
				if (curve.SensorChannel.GetValueTimeRange(out curve_first, out curve_last))
				{
					if (curve_first < first) first = curve_first;
					if (curve_last > last) last = curve_last;
				}
			}
			return last >= first;
		}

		/// <summary>
		/// The comparisons are strict: a span of exactly MIN_SPAN cannot zoom in.
		/// </summary>
		public bool CanZoomIn() { return Span > MIN_SPAN; }
		public bool CanZoomOut() { return Span < MAX_SPAN; }

		public void ZoomIn()
		{
			if (CanZoomIn())
				SetTimeInterval(CurrentStartDateTime + TimeSpan.FromTicks(Span.Ticks / 4), CurrentEndDateTime - TimeSpan.FromTicks(Span.Ticks / 4), true);
		}

		public void ZoomOut()
		{
			if (CanZoomOut())
				SetTimeInterval(CurrentStartDateTime - TimeSpan.FromTicks(Span.Ticks / 2), CurrentEndDateTime + TimeSpan.FromTicks(Span.Ticks / 2), true);
		}

		/// <summary>
		/// Small steps move the range by a quarter of its span and big steps by a whole span; the
		/// span itself stays.
		/// </summary>
		public void Backward() { Shift(-Span.Ticks / 4); }
		public void BigBackward() { Shift(-Span.Ticks); }
		public void Forward() { Shift(Span.Ticks / 4); }
		public void BigForward() { Shift(Span.Ticks); }

		private void Shift(long ticks)
		{
			SetTimeInterval(CurrentStartDateTime.AddTicks(ticks), CurrentEndDateTime.AddTicks(ticks), true);
		}

		/// <summary>
		/// Shows the range and loads its data. add_to_undoredo marks a user's step: only those are
		/// reported through TimeIntervalChanged (there is no undo list).
		/// </summary>
		public void SetTimeInterval(DateTime start_dt, DateTime end_dt, bool add_to_undoredo)
		{
			// An empty or reversed range is ignored and raises no event.
			if (end_dt <= start_dt)
				return;
			Model.XAxis.SetAxisRange(start_dt.Ticks, end_dt.Ticks);
			m_config_data.StartDateTime = start_dt;
			m_config_data.EndDateTime = end_dt;
			// Data is loaded before Changed, so the redraw already sees it.
			Model.LoadData();
			RaiseChanged();
			if (add_to_undoredo && TimeIntervalChanged != null)
				TimeIntervalChanged(start_dt, end_dt);
		}

		public MatrixTransform TransFormation { get; set; }

		public void CalculateFactorsAndOffset(double min, double max, double view_size)
		{
			// A zero or reversed range falls back to factor 1. Example: min 1000, max 3000 and
			// width 500 give Factor 0.25 and Offset −250, so tick 2000 maps to x 250.
			Factor = max > min ? view_size / (max - min) : 1.0;
			Offset = -min * Factor;
			// The same mapping as a matrix that scales and shifts x only.
			TransFormation = new MatrixTransform(Factor, 0, 0, 1, Offset, 0);
		}

		public double Offset { get; private set; }
		public double Factor { get; private set; }

		#endregion

		/// <summary>
		/// Moves the slider; a move by the user is reported through SliderMoved.
		/// </summary>
		public void MoveSlider(object sender, DateTime date_time, bool by_user)
		{
			SliderTime = date_time;
			// Any slider move redraws, whoever made it.
			RaiseChanged();
			if (by_user && SliderMoved != null)
				SliderMoved(sender, date_time);
		}

		public void RaiseChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			// Dropping all handlers stops further notifications and releases the subscribers.
			Changed = null;
			TimeIntervalChanged = null;
			SliderMoved = null;
		}
	}
}
