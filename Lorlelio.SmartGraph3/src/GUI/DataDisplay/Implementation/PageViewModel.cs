/*
 * Presents one page of a data display by wrapping its page config data, building one
 * DiagramViewModel per configured diagram and keeping a table view model in step with the
 * diagrams' channels and time range. Selecting, adding or removing a diagram, or changing
 * ShowSelectedDiagramOnly or CalcStatisticValues, feeds Channels, CurrentStart and CurrentEnd into
 * RebuildTable. Slider moves flow both ways: a diagram's slider moves the other diagrams and the
 * table, and the table's slider moves every diagram. Adding and removing also update the config's
 * DiagramConfigDataList and raise DiagramAdded or DiagramRemoved, while PageCreationInProgress
 * holds back table rebuilds during construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.View;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation
{
	/// <summary>
	/// One page of a data display: its diagrams and the table (measure values and statistics) of
	/// the channels they show, over the time range shown.
	/// </summary>
	public class PageViewModel : IPageViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared with the caller: the wrapper properties below write straight into it, so edits on
		/// the page are edits of the page config.
		/// </summary>
		private readonly PageConfigData m_config_data;
		private readonly DataDisplayViewModel m_data_display;
		private readonly ISG3Factory m_factory;
		private readonly IAppSettings m_app_settings;
		/// <summary>
		/// Backing field of SelectedDiagram; the constructor sets it directly, so the setter's
		/// notification and rebuild are skipped there.
		/// </summary>
		private IDiagramViewModel m_selected_diagram;
		private int m_statistics_table_max_height;
		private GridLength m_statistics_table_height = GridLength.Auto;
		private bool m_show_slider = true;

		public PageViewModel(PageConfigData config_data, DataDisplayViewModel data_display, ISG3Factory factory, IAppSettings app_settings)
		{
			m_config_data = config_data;
			m_data_display = data_display;
			m_factory = factory;
			m_app_settings = app_settings;
			PageCreationInProgress = true;
			Diagrams = new ObservableCollection<IDiagramViewModel>();
			// Diagram order follows the dictionary's enumeration of values, which decides the
			// first selected diagram and which diagram LDView0 to LDView3 return; AddDiagram is
			// used rather than Add because the configs are already in the list and no DiagramAdded
			// event should fire.
			foreach (DiagramConfigData diagram_config in config_data.DiagramConfigDataList.Values.ToList())
				AddDiagram(new DiagramViewModel(diagram_config, this, factory, app_settings));
			m_selected_diagram = Diagrams.FirstOrDefault();
			if (m_selected_diagram != null)
				((DiagramViewModel)m_selected_diagram).IsSelected = true;

			AddDiagramCommand = new RelayCommand(p => AddNewDiagram());
			// Acts on the command parameter when it is a diagram, else on the selected diagram; it
			// can execute only when one of the two exists.
			RemoveDiagramCommand = new RelayCommand(p => Remove((p as IDiagramViewModel) ?? SelectedDiagram), p => (p as IDiagramViewModel ?? SelectedDiagram) != null);
			SelectPageCommand = new RelayCommand(p => Select());
			SelectDiagramCommand = new RelayCommand(p => SelectedDiagram = p as IDiagramViewModel, p => p is IDiagramViewModel);
			// Can execute only while the data display has more than one page, so a page cannot
			// delete the last one.
			DeletePageCommand = new RelayCommand(p => m_data_display.DeletePage(this), p => m_data_display.Pages.Count > 1);

			// Built after the diagrams and selection exist, since Channels, CurrentStart and
			// CurrentEnd read them; until here Table is null and RebuildTable returns early.
			Table = new TableViewModel(app_settings, Channels, CurrentStart, CurrentEnd, config_data.TableConfig);
			Table.SliderMoved += OnTableSliderMoved;
			PageCreationInProgress = false;
		}

		#region IPageConfigData

		/// <summary>
		/// Name is the only wrapped property that raises PropertyChanged.
		/// </summary>
		public string Name { get { return m_config_data.Name; } set { m_config_data.Name = value; NotifyPropertyChanged("Name"); } }
		public string Description { get { return m_config_data.Description; } set { m_config_data.Description = value; } }
		public string PrintTitle { get { return m_config_data.PrintTitle; } set { m_config_data.PrintTitle = value; } }
		public Guid PageId { get { return m_config_data.PageId; } set { m_config_data.PageId = value; } }
		public Dictionary<Guid, DiagramConfigData> DiagramConfigDataList { get { return m_config_data.DiagramConfigDataList; } }
		public ITableConfigData TableConfig { get { return m_config_data.TableConfig; } }

		public bool ShowSelectedDiagramOnly
		{
			get { return m_config_data.ShowSelectedDiagramOnly; }
			// Switching changes which diagrams supply Channels, so the table is rebuilt.
			set { m_config_data.ShowSelectedDiagramOnly = value; RebuildTable(); }
		}

		public int SortColumnIndex { get { return m_config_data.SortColumnIndex; } set { m_config_data.SortColumnIndex = value; } }
		public bool SortColumnAscending { get { return m_config_data.SortColumnAscending; } set { m_config_data.SortColumnAscending = value; } }

		public bool CalcStatisticValues
		{
			get { return m_config_data.CalcStatisticValues; }
			set { m_config_data.CalcStatisticValues = value; RebuildTable(); }
		}

		public double TableHeight { get { return m_config_data.TableHeight; } set { m_config_data.TableHeight = value; } }
		public bool TableVisible { get { return m_config_data.TableVisible; } set { m_config_data.TableVisible = value; } }
		public bool DiagramsVisible { get { return m_config_data.DiagramsVisible; } set { m_config_data.DiagramsVisible = value; } }
		public int GetNumRealYAxis() { return m_config_data.GetNumRealYAxis(); }
		public void WritePageToXml(XmlWriter xml_text_writer) { m_config_data.WritePageToXml(xml_text_writer); }

		#endregion

		public IPageConfigData ConfigData { get { return m_config_data; } }

		public DataDisplayViewModel DataDisplay { get { return m_data_display; } }

		public event DiagramAddedEvent DiagramAdded;
		public event DiagramRemovedEvent DiagramRemoved;
		public event DiagramSelectedEvent Selected;
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The channels of the table: those of the selected diagram, or with ShowSelectedDiagramOnly
		/// off those of all diagrams, each once.
		/// </summary>
		public IList<IGuiSensorChannel> Channels
		{
			get
			{
				// With ShowSelectedDiagramOnly on but nothing selected, all diagrams are used.
				// Example: diagram A shows c1 and c2 and diagram B shows c2 and c3; with the flag
				// off the result is c1, c2, c3 (Distinct keeps the first occurrence), with it on
				// and A selected it is c1, c2.
				IEnumerable<IDiagramViewModel> diagrams = ShowSelectedDiagramOnly && SelectedDiagram != null ? new[] { SelectedDiagram } : (IEnumerable<IDiagramViewModel>)Diagrams;
				return diagrams.SelectMany(diagram => diagram.Curves).Select(curve => curve.SensorChannel).Distinct().ToList();
			}
		}

		public ObservableCollection<IDiagramViewModel> Diagrams { get; private set; }

		public LineDiagramView LDView0 { get { return GetLDView(0); } }
		public LineDiagramView LDView1 { get { return GetLDView(1); } }
		public LineDiagramView LDView2 { get { return GetLDView(2); } }
		public LineDiagramView LDView3 { get { return GetLDView(3); } }

		private LineDiagramView GetLDView(int index)
		{
			// An index past the last diagram yields null, so on a two-diagram page LDView2 and
			// LDView3 are null.
			return index < Diagrams.Count ? Diagrams[index].LDView : null;
		}

		public ITableViewModel Table { get; set; }

		/// <summary>
		/// The statistics rows of the table, which DiagramPage binds on the page.
		/// </summary>
		public List<StatisticsTableRow> StatisticsTable { get { return Table != null ? Table.StatisticsTable : null; } }

		/// <summary>
		/// The time range of the table: that of the data display when its diagrams are
		/// synchronized, else that of the selected diagram.
		/// </summary>
		private DateTime CurrentStart
		{
			get { return m_data_display.DiagramsSynchronized || SelectedDiagram == null ? m_data_display.CurrentStartDateTime : SelectedDiagram.LDViewModel.CurrentStartDateTime; }
		}

		private DateTime CurrentEnd
		{
			get { return m_data_display.DiagramsSynchronized || SelectedDiagram == null ? m_data_display.CurrentEndDateTime : SelectedDiagram.LDViewModel.CurrentEndDateTime; }
		}

		public void RebuildTable()
		{
			// Skips rebuilds while the page is being created or before Table exists, which setters
			// such as ShowSelectedDiagramOnly may trigger.
			if (PageCreationInProgress || Table == null)
				return;
			Table.ReBuildTable(Channels, CurrentStart, CurrentEnd);
			// StatisticsTable is read through Table, so both bindings are told to refresh.
			NotifyPropertyChanged("Table");
			NotifyPropertyChanged("StatisticsTable");
		}

		private void AddNewDiagram()
		{
			DiagramConfigData diagram_config = new DiagramConfigData(m_app_settings.DiagramSettings)
			{
				Name = TransLator.TransLate("DIAGRAM_DEFAULT_NAME", "<diagram>") + " " + (Diagrams.Count + 1),
				StartDateTime = CurrentStart,
				EndDateTime = CurrentEnd
			};
			// Add, not AddDiagram, so the new diagram is registered in the config list, reported
			// through DiagramAdded and selected.
			Add(new DiagramViewModel(diagram_config, this, m_factory, m_app_settings));
		}

		private void AddDiagram(IDiagramViewModel diagram_view_model)
		{
			Diagrams.Add(diagram_view_model);
			// The diagram's own Selected event makes it the page's selected diagram; the handler
			// captures this view model.
			diagram_view_model.Selected += config => SelectedDiagram = diagram_view_model;
		}

		public void Add(IDiagramViewModel diagram_view_model)
		{
			// The indexer overwrites an entry with the same id instead of throwing; the cast needs
			// ConfigData to be a DiagramConfigData.
			DiagramConfigDataList[diagram_view_model.DiagramId] = (DiagramConfigData)diagram_view_model.ConfigData;
			AddDiagram(diagram_view_model);
			if (DiagramAdded != null)
				DiagramAdded(this, diagram_view_model);
			// Through the setter this rebuilds the table only when ShowSelectedDiagramOnly is on
			// or the diagrams are not synchronized.
			SelectedDiagram = diagram_view_model;
		}

		public void Remove(IDiagramViewModel diagram_view_model)
		{
			// Null, or a diagram not on this page, leaves everything unchanged, so a second Remove
			// of the same diagram does nothing.
			if (diagram_view_model == null || !Diagrams.Remove(diagram_view_model))
				return;
			DiagramConfigDataList.Remove(diagram_view_model.DiagramId);
			if (DiagramRemoved != null)
				DiagramRemoved(this, diagram_view_model);
			// Disposed after the DiagramRemoved handlers have run, so they still get a live
			// object.
			diagram_view_model.Dispose();
			if (SelectedDiagram == diagram_view_model)
				SelectedDiagram = Diagrams.FirstOrDefault();
			// Always rebuilt, because the removed diagram's channels must leave the table even
			// when the selection did not change.
			RebuildTable();
		}

		public void Remove(LineDiagramViewModel line_diagram_vm)
		{
			// When no diagram holds this view model, null is passed and the other Remove returns
			// at once.
			Remove(Diagrams.FirstOrDefault(diagram => diagram.LDViewModel == line_diagram_vm));
		}

		public bool Contains(IDiagramViewModel diagram_view_model)
		{
			return Diagrams.Contains(diagram_view_model);
		}

		public void SelectDiagram(LineDiagramViewModel line_diagram_view_model)
		{
			IDiagramViewModel diagram = Diagrams.FirstOrDefault(d => d.LDViewModel == line_diagram_view_model);
			if (diagram != null)
				SelectedDiagram = diagram;
		}

		public void Select()
		{
			if (Selected != null)
				Selected(this);
		}

		public IDiagramViewModel SelectedDiagram
		{
			get { return m_selected_diagram; }
			set
			{
				// Reassigning the current diagram does nothing, which avoids a needless rebuild.
				if (m_selected_diagram == value)
					return;
				m_selected_diagram = value;
				// Only DiagramViewModel instances carry IsSelected; other implementations are left
				// as they are.
				foreach (DiagramViewModel diagram in Diagrams.OfType<DiagramViewModel>())
					diagram.IsSelected = diagram == value;
				NotifyPropertyChanged("SelectedDiagram");
				// Selection matters to the table only when it picks the channels or,
				// unsynchronized, the time range; a synchronized page showing all diagrams needs
				// no rebuild.
				if (ShowSelectedDiagramOnly || !m_data_display.DiagramsSynchronized)
					RebuildTable();
			}
		}

		/// <summary>
		/// A user moved the time range of a diagram of this page.
		/// </summary>
		public void OnDiagramTimeIntervalChanged(IDiagramViewModel diagram, DateTime start_dt, DateTime end_dt)
		{
			if (m_data_display.DiagramsSynchronized)
			{
				// Synchronized diagrams share the data display's range, so the change goes there
				// instead of to this page alone.
				m_data_display.SetTimeInterval(start_dt, end_dt, true);
			}
			else
			{
				// Selecting the moved diagram makes CurrentStart and CurrentEnd follow it; the
				// explicit rebuild is needed because the setter returns early when that diagram
				// was already selected.
				SelectedDiagram = diagram;
				RebuildTable();
			}
		}

		/// <summary>
		/// The slider was moved in a diagram: the other diagrams and the table follow.
		/// </summary>
		public void OnDiagramSliderMoved(object sender, DateTime date_time)
		{
			// While the slider is hidden, diagram slider moves are ignored; moves coming from the
			// table are not checked here.
			if (!ShowSlider)
				return;
			foreach (IDiagramViewModel diagram in Diagrams)
				if (diagram.LDView != sender)
					diagram.LDViewModel.MoveSlider(sender, date_time, false);
			// Relies on Table, which the constructor always sets.
			Table.OnSliderMoved(sender, date_time);
		}

		private void OnTableSliderMoved(object sender, DateTime date_time)
		{
			// Here the table is the sender, so every diagram is moved.
			foreach (IDiagramViewModel diagram in Diagrams)
				diagram.LDViewModel.MoveSlider(sender, date_time, false);
		}

		public ICommand AddDiagramCommand { get; set; }
		public ICommand RemoveDiagramCommand { get; set; }
		public ICommand SelectPageCommand { get; set; }
		public ICommand SelectDiagramCommand { get; set; }
		public ICommand DeletePageCommand { get; set; }
		public ICommand SynchronizeDiagramsCommand { get; set; }
		public ICommand PageSettingsCommand { get; set; }
		public ICommand PrintPageCommand { get; set; }
		public ICommand PrintTableCommand { get; set; }
		public ICommand ShowSliderCommand { get; set; }

		/// <summary>
		/// Public and settable; while it is true, RebuildTable does nothing.
		/// </summary>
		public bool PageCreationInProgress { get; set; }

		public int StatisticsTableMaxHeight
		{
			get { return m_statistics_table_max_height; }
			set
			{
				if (m_statistics_table_max_height == value)
					return;
				m_statistics_table_max_height = value;
				NotifyPropertyChanged("StatisticsTableMaxHeight");
			}
		}

		public GridLength StatisticsTableHeight
		{
			get { return m_statistics_table_height; }
			set
			{
				if (m_statistics_table_height == value)
					return;
				m_statistics_table_height = value;
				NotifyPropertyChanged("StatisticsTableHeight");
			}
		}

		public bool ShowSlider
		{
			get { return m_show_slider; }
			set
			{
				// No equality check: every assignment pushes the value to the table and notifies,
				// and Table must be set.
				m_show_slider = value;
				Table.ShowSlider = value;
				NotifyPropertyChanged("ShowSlider");
			}
		}

		/// <summary>
		/// A window at its minimum size shows the diagrams only.
		/// </summary>
		public void OnMinimumWindow(object sender, bool is_minimum)
		{
			// Only hides the table on reaching the minimum size; leaving it does not show the
			// table again.
			if (is_minimum && TableVisible)
			{
				TableVisible = false;
				// TableVisible's setter does not notify, so the notification is raised here.
				NotifyPropertyChanged("TableVisible");
			}
		}

		public int GridSplitterHeight { get { return 5; } }

		private void NotifyPropertyChanged(string property_name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property_name));
		}

		/// <summary>
		/// Disposes the table and every diagram without raising DiagramRemoved or touching
		/// DiagramConfigDataList, so the page config keeps its diagrams.
		/// </summary>
		public void Dispose()
		{
			if (Table != null)
				Table.Dispose();
			foreach (IDiagramViewModel diagram in Diagrams)
				diagram.Dispose();
			Diagrams.Clear();
		}
	}
}
