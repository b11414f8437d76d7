/*
 * Extends the stored data-display settings with the view-model side: an observable page collection
 * with a selected page, its page count and page number, and navigation to the next or previous
 * page. Preset methods select an hour, day, week, month or year, and commands for the view are
 * bindable. Pages can be added from a page view model or from a diagram view model, deleted, and
 * selected by id, and UpdateConfigData pushes state back into ConfigData. A minimum-window
 * notification is received through OnMinimumWindow and also offered as the MinimumWindowSized
 * event.
 */
using System;
using System.Windows.Input;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;
using Lorlelio.SmartGraph3.GUI.Model;
using System.Collections.ObjectModel;
using Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{
    public interface IDataDisplayViewModel : IDataDisplayConfigData
    {
        void OnMinimumWindow(object sender, bool is_minimum);

        event MinimumWindowEvent MinimumWindowSized;

        ObservableCollection<IPageViewModel> Pages { get; set; }

        IPageViewModel SelectedPage { get; }

        int CurrentPageCount { get; }

        int CurrentPageNumber { get; }

        void SelectPreviousPage();

        void SelectNextPage();

        ICommand NextPage { get; set; }

        ICommand PreviousPage { get; set; }

        ICommand AddDiagramCommand { get; set; }

        ICommand SynchronizeDiagramsCommand { get; set; }

        ICommand SelectPageCommand { get; set; }

        ICommand DataDisplaySettingsCommand { get; set; }

        ICommand PrintDataDisplayCommand { get; set; }

        ICommand ShowSliderCommand { get; set; }

        void SelectOneHour();

        void SelectOneDay();

        void SelectOneWeek();

        void SelectOneMonth();

        void SelectOneYear();

        void AddPage(PageViewModel page_view_model);

        void DeletePage(IPageViewModel page_view_model);

        /// <summary>
        /// These get-only times are separate from the StartDateTime and EndDateTime inherited from
        /// IDataDisplayConfigData; SetTimeInterval is the settable path and takes a flag for
        /// undo-redo.
        /// </summary>
        DateTime CurrentEndDateTime { get; }

        DateTime CurrentStartDateTime { get; }

        void SetTimeInterval(DateTime start_dt, DateTime end_dt, bool add_to_undoredo);

        void SetStartEndTime();

        void AddPage(IDiagramViewModel diagram_view_model);

        bool SelectPage(Guid page_id);

        ISG3Factory TheFactory { get; }

        void UpdateConfigData();

        DataDisplayConfigData ConfigData { get; }

        bool CanEditNameAndDescription { get; }

        bool CanUnSyncDiagrams { get; }

    }
}
