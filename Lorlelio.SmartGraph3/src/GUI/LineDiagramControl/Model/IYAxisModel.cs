/*
 * Describes a y-axis in the line-diagram model, placed between its parent x-axis and the curve
 * models it holds in a dictionary keyed by identifier. It extends the stored y-axis settings with
 * a converter, unit, colour, value and channel bounds and fixed-end flags, and it takes a concrete
 * YAxisConfigData through SetConfigData. Events report model changes with arguments and visual
 * changes; RaiseVisualConfigChangedEvent lets callers trigger the visual event, and
 * ChangeDummyStatus sets the dummy flag for a given identifier.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.View;
using System.Windows.Media;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model
{
    public delegate void YAxisModelChangedHandler(IYAxisModel sender, ModelChangedEventArgs event_args);

    public delegate void YAxisVisualConfigChangedHandler(IYAxisModel sender);

    public interface IYAxisModel : ILineDiagramModelElement, IYAxisConfigData
    {
        event YAxisModelChangedHandler ModelChangedEvent;
        event YAxisVisualConfigChangedHandler VisualConfigChangedEvent;

        IXAxisModel Parent { get; set; }

        IAxisConverter Converter { get; set; }

        string UnitString { get; }

        Color LineColor { get; set; }

        double YMinValue { get; }

        double YMaxValue { get; }

        double ChannelMin { get; }

        double ChannelMax { get; }
        
        bool MaxFixed { get; }
        bool MinFixed { get; }

        int NumCurveModels { get; }

        IDictionary<object, ILineDiagramCurveModel> CurveModels { get; }

        double XMinValue();

        double XMaxValue();

        void LoadData();

        bool IsAxisRangeValid();

        void SetConfigData(YAxisConfigData config_data);

        void Insert(ILineDiagramCurveModel line_diagram_curve_model);

        void Remove(ILineDiagramCurveModel line_diagram_curve_model);

        ILineDiagramCurveModel GetCurveModel(object identifier);

        void RaiseVisualConfigChangedEvent();

        YAxisConfigData ConfigData { get; }

        void ChangeDummyStatus(object identifier, bool is_dummy);
    }
}
