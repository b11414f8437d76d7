/*
 * Extends the stored page settings with a disposable view model that keeps an observable list of
 * diagram view models, a selected diagram, the page's sensor channels and a table view model. Four
 * fixed LineDiagramView slots sit next to the diagram collection. Diagrams can be added, removed
 * either by view model or by line-diagram view model, checked for membership and selected, and
 * events report additions, removals and selection. Commands cover diagrams, page deletion,
 * synchronisation, settings, printing and the slider, and sizing properties control the statistics
 * table and the grid splitter.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.View;
using System.Collections.ObjectModel;
using Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation;
using Lorlelio.SmartGraph3.GUI.Model;
using System.Windows.Input;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;
using System.Windows;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{
    public interface IPageViewModel : IPageConfigData, IDisposable
    {
        event DiagramAddedEvent DiagramAdded;

        event DiagramRemovedEvent DiagramRemoved;

        event DiagramSelectedEvent Selected;

        IList<IGuiSensorChannel> Channels { get; }

        ObservableCollection<IDiagramViewModel> Diagrams { get; }

        LineDiagramView LDView0 { get; }

        LineDiagramView LDView1 { get; }

        LineDiagramView LDView2 { get; }

        LineDiagramView LDView3 { get; }

        ITableViewModel Table { get; set; }

        void Add(IDiagramViewModel diagram_view_model);

        void Remove(IDiagramViewModel diagram_view_model);

        void Remove(LineDiagramViewModel line_diagram_vm);

        bool Contains(IDiagramViewModel diagram_view_model);                

        void SelectDiagram(LineDiagramViewModel line_diagram_view_model);

        void Select();

        ICommand AddDiagramCommand { get; set; }

        ICommand RemoveDiagramCommand { get; set; }

        ICommand SelectPageCommand { get; set; }

        ICommand SelectDiagramCommand { get; set; }

        ICommand DeletePageCommand { get; set; }

        ICommand SynchronizeDiagramsCommand { get; set; }

        ICommand PageSettingsCommand { get; set; }

        ICommand PrintPageCommand { get; set; }

        ICommand PrintTableCommand { get; set; }

        ICommand ShowSliderCommand { get; set; }

        IDiagramViewModel SelectedDiagram { get; set; }

        IPageConfigData ConfigData { get; }

        bool PageCreationInProgress { get; set; }

        int StatisticsTableMaxHeight { get; set; }

        /// <summary>
        /// Three table sizes differ in type: StatisticsTableHeight is a WPF GridLength,
        /// StatisticsTableMaxHeight is an int and the inherited TableHeight is a double.
        /// </summary>
        GridLength StatisticsTableHeight { get; set; }

        bool ShowSlider { get; set; }

        void OnMinimumWindow(object sender, bool is_minimum);

        int GridSplitterHeight { get; }
    }
}
