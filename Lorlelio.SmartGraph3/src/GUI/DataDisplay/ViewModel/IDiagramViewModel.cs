/*
 * Extends the stored diagram settings with a disposable view model that holds observable curve
 * view models and links them to a line-diagram model, view model and view. Curves can be added
 * from a sensor-channel tree-view entry or from a curve view model, and they can be shown, hidden
 * or removed either by view model or by configuration. Events report added or removed curves,
 * selection, y-axis count changes and property changes. UpdateConfigData and SetTimeInterval keep
 * state in step, and dummy y-axes can be added and removed.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.View;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;
using Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation;
using System.ComponentModel;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{
    public interface IDiagramViewModel : IDiagramConfigData, IDisposable
    {
        IDiagramConfigData ConfigData { get; }

        string Description { get; set; }

        void Add(SensorChannelTreeviewViewModel sensor_channel_treeview_entry);

        void Show(CurveViewModel curve_view_model);

        void Show(ICurveConfigData curve_config_data);

        void Hide(CurveViewModel curve_view_model);

        void Hide(ICurveConfigData curve_config_data);

        void Add(CurveViewModel curve_view_model);

        void Remove(CurveViewModel curve_view_model);

        void Remove(ICurveConfigData curve_config_data);
        
        bool Contains(Guid channel_guid);
                
        void Select();

        ObservableCollection<CurveViewModel> Curves { get; }

        LineDiagramViewModel LDViewModel { get; set; }

        LineDiagramModel LDModel { get; }

        LineDiagramView LDView { get; set; }

        ICommand RemoveDiagramCommand { get; set; }      

        ICommand SelectDiagramCommand { get; set; }

        ICommand RemoveCurveCommand { get; set; }

        ICommand PrintDiagramCommand { get; set; }

        ICommand DiagramSettingsCommand { get; set; }

        event CurveAddedEvent CurveAdded;

        event CurveRemovedEvent CurveRemoved;

        event SelectedEvent Selected;

        event NumYAxisChangedEvent NumYAxisChanged;

        /// <summary>
        /// The event is declared directly rather than by inheriting INotifyPropertyChanged,
        /// although it uses the System.ComponentModel handler type.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        void UpdateConfigData();

        void SetTimeInterval(DateTime start_datetime, DateTime end_datetime);       
        
        void AddDummyYAxis();

        void RemoveDummyYAxis();
    }
}
