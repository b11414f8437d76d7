/*
 * Exposes one data display's settings for binding, and passes display-level properties straight
 * through to the DataDisplayViewModel. Selection cascades: setting SelectedPage picks that page's
 * selected diagram, and the diagram then picks its first non-dummy y axis and its first curve.
 * Each step raises PropertyChanged for the properties that depend on it. RangeMin, RangeMax and
 * the line-style properties read the current selection, so they give 0 or null while nothing is
 * selected. Edits go straight to the live objects; ApplyChanges then redraws diagrams and rebuilds
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.Dialogs.Controls;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.GuiConfigDialogs
{
	/// <summary>
	/// The settings of a data display, one of its pages, diagrams, y axes and curves. The controls
	/// edit the display's view models directly (on Cancel the factory shows the display as it was
	/// before); ApplyChanges redraws the diagrams and rebuilds the tables afterwards.
	/// </summary>
	public class DlgCompleteDataDisplaySettingsViewModel : INotifyPropertyChanged
	{
		private readonly DataDisplayViewModel m_data_display;
		private readonly IAppSettings m_app_settings;
		private IPageViewModel m_selected_page;
		private IDiagramViewModel m_selected_diagram;
		private YAxisConfigData m_selected_y_axis;
		private CurveViewModel m_selected_curve;

		public DlgCompleteDataDisplaySettingsViewModel(DataDisplayViewModel data_display, IAppSettings app_settings)
		{
			m_data_display = data_display;
			m_app_settings = app_settings;
			// Starts the selection cascade, so the dialog opens on the display's current page,
			// with that page's diagram, axis and curve.
			SelectedPage = data_display.SelectedPage;
			// Changing the color needs a curve, so the command is disabled while none is selected.
			ChangeColorCommand = new RelayCommand(p => ChangeColor(), p => SelectedCurve != null);
		}

		public string Name { get { return m_data_display.Name; } set { m_data_display.Name = value; } }
		public string Description { get { return m_data_display.Description; } set { m_data_display.Description = value; } }
		public bool CanEditNameAndDescription { get { return m_data_display.CanEditNameAndDescription; } }
		public bool CanUnSyncDiagrams { get { return m_data_display.CanUnSyncDiagrams; } }
		public bool DiagramsSynchronized { get { return m_data_display.DiagramsSynchronized; } set { m_data_display.DiagramsSynchronized = value; } }
		public bool ShowSlider { get { return m_data_display.ShowSlider; } set { m_data_display.ShowSlider = value; } }
		public ObservableCollection<IPageViewModel> Pages { get { return m_data_display.Pages; } }

		public IPageViewModel SelectedPage
		{
			get { return m_selected_page; }
			set
			{
				m_selected_page = value;
				NotifyPropertyChanged("SelectedPage");
				// The diagram is assigned after the page is announced, so bindings see the new
				// page before its diagram, axis and curve change.
				SelectedDiagram = value != null ? value.SelectedDiagram : null;
			}
		}

		public IDiagramViewModel SelectedDiagram
		{
			get { return m_selected_diagram; }
			set
			{
				m_selected_diagram = value;
				NotifyPropertyChanged("SelectedDiagram");
				// Dummy y axes are skipped. When a diagram has only dummy axes, the axis becomes
				// null and the range shows 0 to 0.
				SelectedYAxis = value != null ? value.YAxesConfigDataList.FirstOrDefault(axis => !axis.IsDummyYAxis) : null;
				SelectedCurve = value != null ? value.Curves.FirstOrDefault() : null;
			}
		}

		public YAxisConfigData SelectedYAxis
		{
			get { return m_selected_y_axis; }
			set
			{
				m_selected_y_axis = value;
				NotifyPropertyChanged("SelectedYAxis");
				// RangeMin and RangeMax have no fields of their own, so they are announced
				// whenever the axis they read from changes.
				NotifyPropertyChanged("RangeMin");
				NotifyPropertyChanged("RangeMax");
			}
		}

		public double RangeMin
		{
			get { return m_selected_y_axis != null ? m_selected_y_axis.RangeMin : 0.0; }
			// Writes made while no axis is selected are dropped.
			set { if (m_selected_y_axis != null) m_selected_y_axis.RangeMin = value; }
		}

		public double RangeMax
		{
			get { return m_selected_y_axis != null ? m_selected_y_axis.RangeMax : 0.0; }
			set { if (m_selected_y_axis != null) m_selected_y_axis.RangeMax = value; }
		}

		/// <summary>
		/// Keeps the fixed range valid: when the value just left makes min not less than max, the
		/// other end moves by one unit.
		/// </summary>
		public void OnRangeMinMaxLostFocus(bool is_max)
		{
			// Min less than max needs no change; equal values count as invalid. Leaving max at 5
			// while min is 8 sets min to 4. Leaving min at 8 while max is 5 sets max to 9.
			if (m_selected_y_axis == null || m_selected_y_axis.RangeMin < m_selected_y_axis.RangeMax)
				return;
			if (is_max)
				m_selected_y_axis.RangeMin = m_selected_y_axis.RangeMax - 1.0;
			else
				m_selected_y_axis.RangeMax = m_selected_y_axis.RangeMin + 1.0;
			// The axis was written directly rather than through the setters, so both properties
			// are announced here.
			NotifyPropertyChanged("RangeMin");
			NotifyPropertyChanged("RangeMax");
		}

		public CurveViewModel SelectedCurve
		{
			get { return m_selected_curve; }
			set
			{
				m_selected_curve = value;
				NotifyPropertyChanged("SelectedCurve");
				// LineStyles depends on the curve's color and SelectedLineStyle on its style, so
				// both refresh when the curve changes.
				NotifyPropertyChanged("LineStyles");
				NotifyPropertyChanged("SelectedLineStyle");
			}
		}

		public List<LineStyleInfoViewModel> LineStyles
		{
			get
			{
				// These names are only fallback texts, picked by the style's index. The array
				// needs at least as many entries as CurveConfigData.LineStyles, or indexing
				// throws.
				string[] names = { "solid", "dash", "dot", "dash dot", "dash dot dot" };
				// A new list is built on every read, each entry drawn in the curve's color, or
				// black without a curve. A color change therefore shows only after LineStyles is
				// announced again.
				return CurveConfigData.LineStyles.Select((style, index) => new LineStyleInfoViewModel(style, SelectedCurve != null ? SelectedCurve.LineColor : System.Windows.Media.Colors.Black,
				                                                       TransLator.TransLate("LINE_STYLE_" + index, "<" + names[index] + ">"), m_app_settings.DiagramSettings)).ToList();
			}
		}

		public LineStyleInfoViewModel SelectedLineStyle
		{
			// LineStyles builds new objects on every read, so the match is by LineStyle value, not
			// by reference. The result is null when the curve's style is not in the list.
			get { return SelectedCurve != null ? LineStyles.FirstOrDefault(style => style.LineStyle == SelectedCurve.LineStyle) : null; }
			set { if (SelectedCurve != null && value != null) SelectedCurve.LineStyle = value.LineStyle; }
		}

		public ICommand ChangeColorCommand { get; private set; }

		private void ChangeColor()
		{
			// The picker starts at the curve's current color; the new color is taken only on OK.
			MyColorPicker picker = new MyColorPicker { SelectedColor = SelectedCurve.LineColor, Margin = new Thickness(8) };
			Button ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(8) };
			StackPanel panel = new StackPanel();
			panel.Children.Add(picker);
			panel.Children.Add(ok);
			Window window = new Window { Title = TransLator.TransLate("DLG_VIEW_SETTINGS_CHANGE_CURVE_COLOR", "<change color>"), Content = panel,
			                             SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner,
			                             Owner = Application.Current.Windows.OfType<DlgCompleteDataDisplaySettings>().FirstOrDefault() };
			// Closing with the window's close button leaves DialogResult unset, so ShowDialog
			// returns false and the color is kept.
			ok.Click += (sender, e) => window.DialogResult = true;
			if (window.ShowDialog() == true)
			{
				SelectedCurve.LineColor = picker.SelectedColor;
				// LineStyles is announced again so its previews take the new color.
				NotifyPropertyChanged("LineStyles");
			}
		}

		/// <summary>
		/// Shows the edited settings in the diagrams and tables.
		/// </summary>
		public void ApplyChanges()
		{
			// Only pages of the concrete PageViewModel type are refreshed, because RebuildTable is
			// called on that type.
			foreach (PageViewModel page in m_data_display.Pages.OfType<PageViewModel>())
			{
				foreach (IDiagramViewModel diagram in page.Diagrams)
					diagram.LDViewModel.RaiseChanged();
				page.RebuildTable();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string property_name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property_name));
		}
	}
}
