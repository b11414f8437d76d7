/*
 * Extends the axis factor-and-offset contract with x-axis view-model behaviour: a list of scale
 * intervals, grid-line control, the same navigation actions as the navigation bar, zoom checks,
 * and setting a time interval with an undo-redo flag. It exposes the current start and end times
 * and a settable matrix transform.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.View
{
    public interface IXAxisViewModel : IAxisConverter, IDisposable
    {
        IList<DateTimeScaleIntervalViewModel> Scale { get; set; }
        ICommand NavigationZoomToInterval { get; set; }
        ICommand ShowGridLinesCommand { get; set; }
        bool ShowGridLines { get; set; }

        void ZoomToInterval(DateTimeScaleIntervalViewModel vm);
        void ShowAll();
        void ToStart();
        void ToEnd();
        bool CanZoomIn();
        bool CanZoomOut();
        void ZoomIn();
        void ZoomOut();
        void Backward();
        void BigBackward();
        void Forward();
        void BigForward();

        void SetTimeInterval(DateTime start_dt, DateTime end_dt, bool add_to_undoredo);

        DateTime CurrentEndDateTime { get; }
        DateTime CurrentStartDateTime { get; }

        MatrixTransform TransFormation { get; set; }
    }
}
