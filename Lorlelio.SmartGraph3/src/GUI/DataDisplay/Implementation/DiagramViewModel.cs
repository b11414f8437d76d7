/*
 * Builds and runs one diagram of a page. The constructor wraps the DiagramConfigData in a
 * LineDiagramModel and LineDiagramViewModel, turns each saved curve whose sensor the factory
 * resolves into a CurveViewModel, and shows the saved time range. Adding or removing a curve
 * updates the config's curve dictionary, the line diagram and the page's table; it also raises
 * CurveAdded or CurveRemoved, and NumYAxisChanged when the y-axis count changes. Navigation inside
 * the line diagram and slider moves are passed to the page, while SetTimeInterval and
 * UpdateConfigData carry ranges between the page and the config.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.View;
using Lorlelio.SmartGraph3.GUI.Model;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation
{
	/// <summary>
	/// One diagram of a page: its curves, built from the diagram config and the factory's sensor
	/// channels, drawn by a line diagram (model, view model, view).
	/// </summary>
	public class DiagramViewModel : IDiagramViewModel
	{
		/// <summary>
		/// The same config object backs the line diagram model and view model, so edits through
		/// either land in it.
		/// </summary>
		private readonly DiagramConfigData m_config_data;
		/// <summary>
		/// Receives time navigation, slider moves, removal requests and table rebuilds from this
		/// diagram.
		/// </summary>
		private readonly PageViewModel m_page;
		private readonly IAppSettings m_app_settings;
		private bool m_is_selected;

		public DiagramViewModel(DiagramConfigData config_data, PageViewModel page, ISG3Factory factory, IAppSettings app_settings)
		{
			m_config_data = config_data;
			m_page = page;
			m_app_settings = app_settings;
			Curves = new ObservableCollection<CurveViewModel>();
			LDModel = new LineDiagramModel(config_data);
			LDViewModel = new LineDiagramViewModel(LDModel, config_data);
			// Ranges changed inside the line diagram go to the page, which decides which diagrams
			// and tables follow.
			LDViewModel.TimeIntervalChanged += OnTimeIntervalChanged;
			LDViewModel.SliderMoved += (sender, date_time) => m_page.OnDiagramSliderMoved(sender, date_time);

			// Iterates a copy of the values; a curve whose sensor the factory does not know is
			// skipped but its config entry stays in the dictionary.
			foreach (CurveConfigData curve_config in config_data.CurveConfigDataList.Values.ToList())
			{
				IGuiSensorChannel channel = factory.GetSensorChannel(curve_config.SensorId);
				if (channel != null)
					AddCurve(new CurveViewModel(channel, curve_config, NewCurveModel(channel, curve_config)));
			}

			RemoveDiagramCommand = new RelayCommand(p => m_page.Remove(this));
			SelectDiagramCommand = new RelayCommand(p => Select());
			RemoveCurveCommand = new RelayCommand(p => Remove(p as CurveViewModel), p => p is CurveViewModel);
			AssignDiagramSensorsCommand = new RelayCommand(p => Add(p as SensorChannelTreeviewViewModel), p => p is SensorChannelTreeviewViewModel);
			// The legend flag is stored in the config, then the diagram is redrawn.
			ShowLegendCommand = new RelayCommand(p => { ShowLegend = !ShowLegend; LDViewModel.RaiseChanged(); });
			// Shows the saved range without an undo entry.
			LDViewModel.SetTimeInterval(config_data.StartDateTime, config_data.EndDateTime, false);
		}

		private LineDiagramCurveModel NewCurveModel(IGuiSensorChannel channel, CurveConfigData curve_config)
		{
			LineDiagramCurveModel curve_model = new LineDiagramCurveModel(channel, curve_config, m_app_settings.DiagramSettings);
			// Every visual change of a curve redraws the whole diagram.
			curve_model.VisualConfigChangedEvent += sender => LDViewModel.RaiseChanged();
			return curve_model;
		}

		public bool IsSelected
		{
			get { return m_is_selected; }
			// The diagram is redrawn so its selected state shows.
			set { m_is_selected = value; NotifyPropertyChanged("IsSelected"); LDViewModel.RaiseChanged(); }
		}

		#region IDiagramConfigData

		public string Name { get { return m_config_data.Name; } set { m_config_data.Name = value; NotifyPropertyChanged("Name"); } }
		public string PrintTitle { get { return m_config_data.PrintTitle; } set { m_config_data.PrintTitle = value; } }
		public Guid DiagramId { get { return m_config_data.DiagramId; } set { m_config_data.DiagramId = value; } }
		public DateTime StartDateTime { get { return m_config_data.StartDateTime; } set { m_config_data.StartDateTime = value; } }
		public DateTime EndDateTime { get { return m_config_data.EndDateTime; } set { m_config_data.EndDateTime = value; } }
		public bool ShowLegend { get { return m_config_data.ShowLegend; } set { m_config_data.ShowLegend = value; NotifyPropertyChanged("ShowLegend"); } }
		public bool ShowGridLines { get { return m_config_data.ShowGridLines; } set { m_config_data.ShowGridLines = value; LDViewModel.RaiseChanged(); } }
		public Dictionary<Guid, CurveConfigData> CurveConfigDataList { get { return m_config_data.CurveConfigDataList; } }
		public List<YAxisConfigData> YAxesConfigDataList { get { return m_config_data.YAxesConfigDataList; } }
		public int GetNumRealYAxis() { return m_config_data.GetNumRealYAxis(); }
		public ICommand AssignDiagramSensorsCommand { get; set; }
		public ICommand ShowLegendCommand { get; set; }
		public bool ContainsSensor(Guid sensor_id) { return m_config_data.ContainsSensor(sensor_id); }

		#endregion

		public IDiagramConfigData ConfigData { get { return m_config_data; } }

		public string Description { get; set; }

		public ObservableCollection<CurveViewModel> Curves { get; private set; }

		public LineDiagramViewModel LDViewModel { get; set; }

		public LineDiagramModel LDModel { get; private set; }

		public LineDiagramView LDView { get; set; }

		public ICommand RemoveDiagramCommand { get; set; }
		public ICommand SelectDiagramCommand { get; set; }
		public ICommand RemoveCurveCommand { get; set; }
		public ICommand PrintDiagramCommand { get; set; }
		public ICommand DiagramSettingsCommand { get; set; }

		public event CurveAddedEvent CurveAdded;
		public event CurveRemovedEvent CurveRemoved;
		public event SelectedEvent Selected;
		public event NumYAxisChangedEvent NumYAxisChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Adds the channel of the entry as a new curve in the default colour of its sensor type.
		/// </summary>
		public void Add(SensorChannelTreeviewViewModel sensor_channel_treeview_entry)
		{
			// A null entry or a sensor already in the diagram is ignored, so each sensor appears
			// at most once.
			if (sensor_channel_treeview_entry == null || Contains(sensor_channel_treeview_entry.SensorChannel.SensorId))
				return;
			IGuiSensorChannel channel = sensor_channel_treeview_entry.SensorChannel;
			CurveConfigData curve_config = new CurveConfigData(channel.SensorId, m_app_settings.DiagramSettings) { Name = channel.Name, Description = channel.Description };
			// The sensor type's default colour is used only when both the type and the type list
			// exist; otherwise the colour stays as the CurveConfigData constructor left it.
			if (channel.ChannelSensorType != null && m_app_settings.SensorTypeList != null)
				curve_config.LineColor = m_app_settings.SensorTypeList.GetDefaultColor(channel.ChannelSensorType.STypeEnum);
			// Stored under the sensor id; Add below writes the same entry again.
			CurveConfigDataList[channel.SensorId] = curve_config;
			Add(new CurveViewModel(channel, curve_config, NewCurveModel(channel, curve_config)));
		}

		public void Add(CurveViewModel curve_view_model)
		{
			CurveConfigDataList[curve_view_model.ConfigData.SensorId] = curve_view_model.ConfigData;
			// The axis count before and after tells whether the curve added an axis: 1 before and
			// 2 after raises NumYAxisChanged with true.
			int num_axes = LDModel.XAxis.NumYAxes;
			AddCurve(curve_view_model);
			// Data is loaded only after the model holds the curve.
			curve_view_model.CurveModel.LoadData();
			if (CurveAdded != null)
				CurveAdded(m_config_data, curve_view_model.ConfigData);
			if (num_axes != LDModel.XAxis.NumYAxes && NumYAxisChanged != null)
				NumYAxisChanged(DiagramId, true);
			LDViewModel.RaiseChanged();
			// The page's table follows the new curve set.
			m_page.RebuildTable();
		}

		private void AddCurve(CurveViewModel curve_view_model)
		{
			Curves.Add(curve_view_model);
			LDModel.AddCurve(curve_view_model.CurveModel);
		}

		public void Remove(CurveViewModel curve_view_model)
		{
			// Only a curve held by this diagram is removed; anything else returns at once.
			if (curve_view_model == null || !Curves.Remove(curve_view_model))
				return;
			int num_axes = LDModel.XAxis.NumYAxes;
			// Model and config are both cleared by sensor id, so the curve is neither drawn nor
			// saved.
			LDModel.RemoveCurve(curve_view_model.ConfigData.SensorId);
			CurveConfigDataList.Remove(curve_view_model.ConfigData.SensorId);
			if (CurveRemoved != null)
				CurveRemoved(m_config_data, curve_view_model.ConfigData);
			// Raised with false only when the removal dropped an axis.
			if (num_axes != LDModel.XAxis.NumYAxes && NumYAxisChanged != null)
				NumYAxisChanged(DiagramId, false);
			LDViewModel.RaiseChanged();
			m_page.RebuildTable();
		}

		public void Remove(ICurveConfigData curve_config_data)
		{
			Remove(FindCurve(curve_config_data));
		}

		public void Show(CurveViewModel curve_view_model)
		{
			if (curve_view_model != null)
				curve_view_model.ShowCurve = true;
		}

		public void Show(ICurveConfigData curve_config_data)
		{
			Show(FindCurve(curve_config_data));
		}

		public void Hide(CurveViewModel curve_view_model)
		{
			if (curve_view_model != null)
				curve_view_model.ShowCurve = false;
		}

		public void Hide(ICurveConfigData curve_config_data)
		{
			Hide(FindCurve(curve_config_data));
		}

		private CurveViewModel FindCurve(ICurveConfigData curve_config_data)
		{
			// Matches by sensor id, not by reference, so any config of the same sensor finds the
			// curve; null gives null and the callers then do nothing.
			return curve_config_data == null ? null : Curves.FirstOrDefault(curve => curve.ConfigData.SensorId.Equals(curve_config_data.SensorId));
		}

		public bool Contains(Guid channel_guid)
		{
			return ContainsSensor(channel_guid);
		}

		public void Select()
		{
			// The page handles the selection; without a subscriber nothing happens.
			if (Selected != null)
				Selected(m_config_data);
		}

		public void UpdateConfigData()
		{
			// Copies the range the line diagram currently shows, which may differ from the config
			// after navigation.
			m_config_data.StartDateTime = LDViewModel.CurrentStartDateTime;
			m_config_data.EndDateTime = LDViewModel.CurrentEndDateTime;
		}

		public void SetTimeInterval(DateTime start_datetime, DateTime end_datetime)
		{
			// Range set from outside, recorded without an undo entry.
			LDViewModel.SetTimeInterval(start_datetime, end_datetime, false);
		}

		/// <summary>
		/// A user's navigation in this diagram: a synchronized display moves all its diagrams,
		/// otherwise only the page's table follows.
		/// </summary>
		private void OnTimeIntervalChanged(DateTime start_dt, DateTime end_dt)
		{
			m_page.OnDiagramTimeIntervalChanged(this, start_dt, end_dt);
		}

		/// <summary>
		/// A dummy y axis takes the room of an axis without drawing one, so that the diagrams of a
		/// synchronized page keep the same time axis width.
		/// </summary>
		public void AddDummyYAxis()
		{
			// At most one dummy axis exists per diagram.
			if (LDModel.XAxis.GetDummyYAxis() != null)
				return;
			// A dummy axis has an empty sensor type.
			YAxisConfigData axis_config = new YAxisConfigData("") { IsDummyYAxis = true };
			// Added to both the config list and the model, so it is saved and drawn.
			YAxesConfigDataList.Add(axis_config);
			LDModel.XAxis.Insert(new YAxisModel(axis_config));
			if (NumYAxisChanged != null)
				NumYAxisChanged(DiagramId, true);
			LDViewModel.RaiseChanged();
		}

		public void RemoveDummyYAxis()
		{
			// The cast gives null if the returned axis is not a YAxisModel, and then nothing is
			// removed.
			YAxisModel dummy = LDModel.XAxis.GetDummyYAxis() as YAxisModel;
			if (dummy == null)
				return;
			LDModel.XAxis.Remove(dummy);
			// Removes the same config object the axis model was built from.
			YAxesConfigDataList.Remove(dummy.ConfigData);
			if (NumYAxisChanged != null)
				NumYAxisChanged(DiagramId, false);
			LDViewModel.RaiseChanged();
		}

		private void NotifyPropertyChanged(string property_name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property_name));
		}

		public void Dispose()
		{
			// Line diagram parts are disposed before the curves are cleared.
			LDViewModel.Dispose();
			LDModel.Dispose();
			Curves.Clear();
			// Clearing the events drops every subscriber, so this diagram no longer holds
			// references to the page's handlers.
			CurveAdded = null;
			CurveRemoved = null;
			Selected = null;
			NumYAxisChanged = null;
		}
	}
}
