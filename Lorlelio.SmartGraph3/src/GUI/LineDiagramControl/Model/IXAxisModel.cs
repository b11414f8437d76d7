/*
 * Describes the x-axis of a line-diagram model, which holds y-axis models in a dictionary keyed by
 * object identifier and has its own converter, unit and range. Three events use the concrete
 * XAxisModel as sender: model changes, visual changes, and y-axis collection changes that come
 * with event arguments. Min and max are methods while the current range values are properties, and
 * a dummy y-axis can be fetched.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;


namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model
{
    public delegate void XAxisModelChangedHandler(XAxisModel sender);

    public delegate void XAxisVisualConfigChangedHandler(XAxisModel sender);

    public delegate void YAxesChangedHandler(XAxisModel sender, ModelChangedEventArgs event_args);

    public interface IXAxisModel : ILineDiagramModelElement, IDisposable
    {
        event XAxisModelChangedHandler ModelChangedEvent;
        event XAxisVisualConfigChangedHandler VisualConfigChangedEvent;
        event YAxesChangedHandler YAxesChangedEvent;

        IAxisConverter Converter { get; set; }

        double MinValue();

        double MaxValue();

        double CurrentMaxValue { get; }

        double CurrentMinValue { get; }

        bool IsAxisRangeValid();

        void SetAxisRange(double min, double max);

        string Unit { get; set; }

        int NumYAxes { get; }

        IDictionary<object, IYAxisModel> YAxes { get; }

        void Insert(IYAxisModel y_axis_model);

        void Remove(IYAxisModel y_axis_model);

        IYAxisModel GetYAxis(object identifier);
        
        ILineDiagramModelElement Parent { get; set; }

        IYAxisModel GetDummyYAxis();
    }
}
