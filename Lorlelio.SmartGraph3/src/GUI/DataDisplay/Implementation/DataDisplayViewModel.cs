/*
 * Drives one data display. It builds a page view model for each saved page, tracks the selected
 * page and its 1-based number, applies time ranges to diagrams, and takes, shows and lists
 * snapshots. Time range, sync and slider flags live in the shared DataDisplayConfigData, so
 * changing them here changes the saved state directly. SetTimeInterval stores the range and passes
 * it to every diagram when DiagramsSynchronized is set, otherwise only to each page's selected
 * diagram, then rebuilds every page's table. AddPage(PageViewModel) is where pages get registered:
 * it records the page config, copies the slider flag and wires the interval buttons of present and
 * later diagrams.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.GUI.Commands;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation
{
	/// <summary>
	/// One data display (a tab of the main window): its pages, the time range shown, and its
	/// snapshots. With DiagramsSynchronized every diagram shows the display's time range.
	/// </summary>
	public class DataDisplayViewModel : IDataDisplayViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared with the caller; the properties below read and write it rather than keeping their
		/// own copies.
		/// </summary>
		private readonly DataDisplayConfigData m_config_data;
		private readonly IAppSettings m_app_settings;
		private readonly Window m_owner;
		/// <summary>
		/// Null when the display has no pages.
		/// </summary>
		private IPageViewModel m_selected_page;

		public DataDisplayViewModel(DataDisplayConfigData config_data, ISG3Factory factory, IAppSettings app_settings, Window owner)
		{
			m_config_data = config_data;
			TheFactory = factory;
			m_app_settings = app_settings;
			m_owner = owner;
			Pages = new ObservableCollection<IPageViewModel>();
			// OfType skips page configs of other types; ToList takes a copy first because AddPage
			// writes each page back into the same dictionary while the loop runs.
			foreach (PageConfigData page_config in config_data.PageConfigDataList.Values.OfType<PageConfigData>().ToList())
				AddPage(new PageViewModel(page_config, this, factory, app_settings));
			// Set through the field, so no PropertyChanged is raised while constructing.
			m_selected_page = Pages.FirstOrDefault();
			// A bindable copy of the config's snapshot list; RefreshSnapShots refills it after
			// changes.
			SnapShots = new ObservableCollection<SnapShotConfigData>(config_data.SnapShots);

			// CanExecute uses the 1-based page number: with 3 pages and the third selected, Next
			// is disabled and Previous is enabled.
			NextPage = new RelayCommand(p => SelectNextPage(), p => CurrentPageNumber < CurrentPageCount);
			PreviousPage = new RelayCommand(p => SelectPreviousPage(), p => CurrentPageNumber > 1);
			AddDiagramCommand = new RelayCommand(p => { if (SelectedPage != null) SelectedPage.AddDiagramCommand.Execute(null); });
			// Switching sync on is always allowed, but switching it off only where
			// CanUnSyncDiagrams holds; a display whose config is not a UserDataDisplayConfigData
			// that is synchronized cannot toggle.
			SynchronizeDiagramsCommand = new RelayCommand(p => DiagramsSynchronized = !DiagramsSynchronized, p => CanUnSyncDiagrams || !DiagramsSynchronized);
			SelectPageCommand = new RelayCommand(p => { IPageViewModel page = p as IPageViewModel; if (page != null) SelectPage(page.PageId); });
			ShowSliderCommand = new RelayCommand(p => ShowSlider = !ShowSlider);
			AddPageCommand = new RelayCommand(p => AddNewPage());
			TakeSnapShotCommand = new RelayCommand(p => TakeSnapShot());
			ShowSnapShotCommand = new RelayCommand(p => ShowSnapShot(p as SnapShotConfigData), p => p is SnapShotConfigData);
			// The cast relies on CanExecute, which allows only SnapShotConfigData parameters.
			EditSnapShotCommand = new RelayCommand(p => new CommandEditSnapShot(m_owner, DataDisplayId, TheFactory, (SnapShotConfigData)p).Execute(null), p => p is SnapShotConfigData);
			DeleteSnapShotCommand = new RelayCommand(p => new CommandDeleteSnapShot(DataDisplayId, TheFactory, ((SnapShotConfigData)p).SnapshotId).Execute(null), p => p is SnapShotConfigData);
			// Runs after all pages exist, so every diagram and table shows the saved range.
			SetStartEndTime();
		}

		#region IDataDisplayConfigData

		public Guid DataDisplayId { get { return m_config_data.DataDisplayId; } set { m_config_data.DataDisplayId = value; } }
		public string Name { get { return m_config_data.Name; } set { m_config_data.Name = value; NotifyPropertyChanged("Name"); } }
		public string Description { get { return m_config_data.Description; } set { m_config_data.Description = value; } }
		public DateTime StartDateTime { get { return m_config_data.StartDateTime; } set { m_config_data.StartDateTime = value; } }
		public DateTime EndDateTime { get { return m_config_data.EndDateTime; } set { m_config_data.EndDateTime = value; } }

		public bool DiagramsSynchronized
		{
			get { return m_config_data.DiagramsSynchronized; }
			set
			{
				m_config_data.DiagramsSynchronized = value;
				// Turning sync on pulls every diagram to the display's range; turning it off
				// leaves each diagram at its current range.
				if (value)
					SetTimeInterval(CurrentStartDateTime, CurrentEndDateTime, false);
				NotifyPropertyChanged("DiagramsSynchronized");
			}
		}

		public bool ShowSlider
		{
			get { return m_config_data.ShowSlider; }
			set
			{
				m_config_data.ShowSlider = value;
				// Every page gets the flag, so all diagram sliders show or hide together.
				foreach (IPageViewModel page in Pages)
					page.ShowSlider = value;
				NotifyPropertyChanged("ShowSlider");
			}
		}

		public string PrintTitle { get { return m_config_data.PrintTitle; } set { m_config_data.PrintTitle = value; } }
		public Dictionary<Guid, IPageConfigData> PageConfigDataList { get { return m_config_data.PageConfigDataList; } }
		public bool ContainsSensor(Guid sensor_id) { return m_config_data.ContainsSensor(sensor_id); }

		#endregion

		public DataDisplayConfigData ConfigData { get { return m_config_data; } }

		public ISG3Factory TheFactory { get; private set; }

		/// <summary>
		/// Only user displays allow renaming and unsynchronizing; any other config type answers
		/// false to both.
		/// </summary>
		public bool CanEditNameAndDescription { get { return m_config_data is UserDataDisplayConfigData; } }

		public bool CanUnSyncDiagrams { get { return m_config_data is UserDataDisplayConfigData; } }

		public event MinimumWindowEvent MinimumWindowSized;
		public event PropertyChangedEventHandler PropertyChanged;

		public void OnMinimumWindow(object sender, bool is_minimum)
		{
			// Pages are told first, then outside subscribers.
			foreach (IPageViewModel page in Pages)
				page.OnMinimumWindow(sender, is_minimum);
			if (MinimumWindowSized != null)
				MinimumWindowSized(sender, is_minimum);
		}

		public ObservableCollection<IPageViewModel> Pages { get; set; }

		public IPageViewModel SelectedPage
		{
			get { return m_selected_page; }
			private set
			{
				m_selected_page = value;
				NotifyPropertyChanged("SelectedPage");
				NotifyPropertyChanged("CurrentPageNumber");
			}
		}

		public int CurrentPageCount { get { return Pages.Count; } }

		/// <summary>
		/// IndexOf gives -1 for a null or unknown selection, so the number is 0; with the second of
		/// three pages selected it is 2.
		/// </summary>
		public int CurrentPageNumber { get { return Pages.IndexOf(SelectedPage) + 1; } }

		public void SelectPreviousPage()
		{
			// The previous page's zero-based index is the number minus 2: page number 3 selects
			// Pages[1].
			if (CurrentPageNumber > 1)
				SelectedPage = Pages[CurrentPageNumber - 2];
		}

		public void SelectNextPage()
		{
			// The number itself is the next page's zero-based index: page number 1 selects
			// Pages[1].
			if (CurrentPageNumber < CurrentPageCount)
				SelectedPage = Pages[CurrentPageNumber];
		}

		public ICommand NextPage { get; set; }
		public ICommand PreviousPage { get; set; }
		public ICommand AddDiagramCommand { get; set; }
		public ICommand SynchronizeDiagramsCommand { get; set; }
		public ICommand SelectPageCommand { get; set; }
		public ICommand DataDisplaySettingsCommand { get; set; }
		public ICommand PrintDataDisplayCommand { get; set; }
		public ICommand ShowSliderCommand { get; set; }
		public ICommand AddPageCommand { get; private set; }

		public void SelectOneHour() { SelectSpan(TimeSpan.FromHours(1)); }
		public void SelectOneDay() { SelectSpan(TimeSpan.FromDays(1)); }
		public void SelectOneWeek() { SelectSpan(TimeSpan.FromDays(7)); }
		/// <summary>
		/// Month and year spans are measured back from the current end, so they follow calendar
		/// lengths: a month back over a 28-day February gives 28 days, a year over a leap day 366.
		/// </summary>
		public void SelectOneMonth() { SelectSpan(CurrentEndDateTime - CurrentEndDateTime.AddMonths(-1)); }
		public void SelectOneYear() { SelectSpan(CurrentEndDateTime - CurrentEndDateTime.AddYears(-1)); }

		private void SelectSpan(TimeSpan span)
		{
			// The display's range moves when diagrams are synchronized or no diagram is selected;
			// otherwise only the selected diagram moves, measured back from its own end time.
			if (DiagramsSynchronized || SelectedPage == null || SelectedPage.SelectedDiagram == null)
				SetTimeInterval(CurrentEndDateTime - span, CurrentEndDateTime, true);
			else
				SelectedPage.SelectedDiagram.LDViewModel.SetTimeInterval(SelectedPage.SelectedDiagram.LDViewModel.CurrentEndDateTime - span,
				                                                          SelectedPage.SelectedDiagram.LDViewModel.CurrentEndDateTime, true);
		}

		/// <summary>
		/// The command behind the interval buttons of the diagrams ("H", "D", "W", "M", "Y").
		/// </summary>
		public void SelectInterval(object interval)
		{
			// A parameter that is not one of these strings, or not a string, does nothing.
			switch (interval as string)
			{
				case "H": SelectOneHour(); break;
				case "D": SelectOneDay(); break;
				case "W": SelectOneWeek(); break;
				case "M": SelectOneMonth(); break;
				case "Y": SelectOneYear(); break;
			}
		}

		public void AddPage(PageViewModel page_view_model)
		{
			// The indexer registers the config under the page id and replaces an existing entry
			// with the same id.
			PageConfigDataList[page_view_model.PageId] = page_view_model.ConfigData;
			Pages.Add(page_view_model);
			page_view_model.ShowSlider = ShowSlider;
			// Selecting a page in its own view selects it here.
			page_view_model.Selected += page => SelectPage(page.PageId);
			foreach (IDiagramViewModel diagram in page_view_model.Diagrams)
				diagram.LDViewModel.ShowTimeSelectionCommand = new RelayCommand(SelectInterval);
			page_view_model.DiagramAdded += (page, diagram) => diagram.LDViewModel.ShowTimeSelectionCommand = new RelayCommand(SelectInterval);
			NotifyPropertyChanged("CurrentPageCount");
		}

		/// <summary>
		/// Puts the diagram's config on a new page of this display.
		/// </summary>
		public void AddPage(IDiagramViewModel diagram_view_model)
		{
			// The number is one more than the current page count: with two pages the name ends in
			// 3.
			PageConfigData page_config = new PageConfigData { Name = TransLator.TransLate("PAGE_DEFAULT_NAME", "<page>") + " " + (Pages.Count + 1) };
			// A new DiagramId keeps the copy apart from the diagram it was taken from.
			DiagramConfigData diagram_config = new DiagramConfigData(diagram_view_model.ConfigData, m_config_data.DiagramSettings) { DiagramId = Guid.NewGuid() };
			page_config.DiagramConfigDataList.Add(diagram_config.DiagramId, diagram_config);
			PageViewModel page = new PageViewModel(page_config, this, TheFactory, m_app_settings);
			AddPage(page);
			SelectedPage = page;
		}

		private void AddNewPage()
		{
			PageConfigData page_config = new PageConfigData { Name = TransLator.TransLate("PAGE_DEFAULT_NAME", "<page>") + " " + (Pages.Count + 1) };
			PageViewModel page = new PageViewModel(page_config, this, TheFactory, m_app_settings);
			AddPage(page);
			// A new page starts with one diagram added through its own command.
			page.AddDiagramCommand.Execute(null);
			SelectedPage = page;
		}

		public void DeletePage(IPageViewModel page_view_model)
		{
			// A page not in this display changes nothing.
			if (!Pages.Remove(page_view_model))
				return;
			PageConfigDataList.Remove(page_view_model.PageId);
			// Disposed before the selection moves, then the first remaining page (or null) is
			// selected if it was the selected one.
			page_view_model.Dispose();
			if (SelectedPage == page_view_model)
				SelectedPage = Pages.FirstOrDefault();
			NotifyPropertyChanged("CurrentPageCount");
		}

		public DateTime CurrentStartDateTime { get { return m_config_data.StartDateTime; } }

		public DateTime CurrentEndDateTime { get { return m_config_data.EndDateTime; } }

		/// <summary>
		/// Shows the range: in every diagram when they are synchronized, else in the selected one;
		/// the tables follow.
		/// </summary>
		public void SetTimeInterval(DateTime start_dt, DateTime end_dt, bool add_to_undoredo)
		{
			// An empty or reversed range is ignored: start equal to end leaves config and diagrams
			// unchanged.
			if (end_dt <= start_dt)
				return;
			m_config_data.StartDateTime = start_dt;
			m_config_data.EndDateTime = end_dt;
			foreach (PageViewModel page in Pages.OfType<PageViewModel>())
			{
				foreach (IDiagramViewModel diagram in page.Diagrams)
					if (DiagramsSynchronized || diagram == page.SelectedDiagram)
						diagram.SetTimeInterval(start_dt, end_dt);
				// Every page's table is rebuilt, even on pages whose diagrams did not change.
				page.RebuildTable();
			}
		}

		/// <summary>
		/// Shows the saved time range of the display.
		/// </summary>
		public void SetStartEndTime()
		{
			// Unsynchronized diagrams keep their own ranges, set from their configs when built;
			// only the tables are refreshed.
			if (DiagramsSynchronized)
				SetTimeInterval(m_config_data.StartDateTime, m_config_data.EndDateTime, false);
			else
				foreach (PageViewModel page in Pages.OfType<PageViewModel>())
					page.RebuildTable();
		}

		public bool SelectPage(Guid page_id)
		{
			// Returns false and keeps the selection when no page has the id.
			IPageViewModel page = Pages.FirstOrDefault(p => p.PageId.Equals(page_id));
			if (page == null)
				return false;
			SelectedPage = page;
			return true;
		}

		public void UpdateConfigData()
		{
			// Copies each diagram's shown range into its config, so a snapshot or save records
			// what the diagrams show.
			foreach (IPageViewModel page in Pages)
				foreach (IDiagramViewModel diagram in page.Diagrams)
					diagram.UpdateConfigData();
		}

		#region snapshots

		public ObservableCollection<SnapShotConfigData> SnapShots { get; private set; }

		public ICommand TakeSnapShotCommand { get; private set; }
		public ICommand ShowSnapShotCommand { get; private set; }
		public ICommand EditSnapShotCommand { get; private set; }
		public ICommand DeleteSnapShotCommand { get; private set; }

		private void TakeSnapShot()
		{
			// Must run first: the snapshot copies the page configs, so they have to hold the
			// current diagram ranges.
			UpdateConfigData();
			// The name combines the display name with the range in the general short date-time
			// format of the current culture.
			string name = String.Format("{0} {1:g} - {2:g}", Name, CurrentStartDateTime, CurrentEndDateTime);
			m_config_data.SnapShots.Add(new SnapShotConfigData(name, m_config_data, m_config_data.DiagramSettings));
			RefreshSnapShots();
		}

		/// <summary>
		/// Shows the snapshot again: copies of its pages and diagrams take the place of the
		/// display's pages, then its time range is shown (unsynchronized diagrams keep their own).
		/// </summary>
		public void ShowSnapShot(SnapShotConfigData snapshot)
		{
			// Written to the config, not through the property, so the setter does not push the old
			// range to the diagrams before the snapshot's range is set.
			m_config_data.DiagramsSynchronized = snapshot.DiagramsSynchronized;
			// Old pages are disposed and both the page list and the config dictionary emptied, so
			// AddPage refills them from the snapshot alone.
			foreach (IPageViewModel page in Pages)
				page.Dispose();
			Pages.Clear();
			PageConfigDataList.Clear();
			foreach (IPageConfigData page_config in snapshot.PageConfigDataList.Values)
				AddPage(new PageViewModel(new PageConfigData(page_config, m_config_data.DiagramSettings), this, TheFactory, m_app_settings));
			SelectedPage = Pages.FirstOrDefault();
			// Set through the property so the newly built pages get the flag.
			ShowSlider = snapshot.ShowSlider;
			m_config_data.StartDateTime = snapshot.StartDateTime;
			m_config_data.EndDateTime = snapshot.EndDateTime;
			// Runs last, once pages and range are in place.
			SetStartEndTime();
		}

		/// <summary>
		/// Shows the snapshots of the config again, after one was renamed or deleted.
		/// </summary>
		public void RefreshSnapShots()
		{
			// Clears and refills the same collection, so bindings to SnapShots stay attached.
			SnapShots.Clear();
			foreach (SnapShotConfigData snapshot in m_config_data.SnapShots)
				SnapShots.Add(snapshot);
		}

		#endregion

		public override string ToString()
		{
			return Name;
		}

		private void NotifyPropertyChanged(string property_name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property_name));
		}

		public void Dispose()
		{
			// Each page is disposed before the list is emptied.
			foreach (IPageViewModel page in Pages)
				page.Dispose();
			Pages.Clear();
		}
	}
}
