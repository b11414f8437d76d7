/*
 * Describes one plotted curve keyed by sensor id, with a parent y-axis model. It loads its data,
 * reports its x and y extents separately from the channel bounds, and returns the points in range.
 * Alarm minimum and maximum points have their own getters and render strategies. Styling, legend
 * text and the unit sit alongside, and two events keep data changes apart from visual changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.View;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model
{
    public interface ILineDiagramCurveModel : ILineDiagramModelElement
    {
        event CurveModelChangedHandler ModelChangedEvent;

        event CurveVisualConfigChangedHandler VisualConfigChangedEvent;

        void LoadData();

        IYAxisModel Parent { get; set; }

        double XMinValue { get; }
        double XMaxValue { get; }
        double MinValue { get; }
        double MaxValue { get; }
        double ChannelMinValue { get; }
        double ChannelMaxValue { get; }

        Guid SensorId { get; }

        ICurveRenderStrategy RenderStrategy { get; set; }
                
        string LegendShortDescription { get; }
        string LegendLongDescription { get; }

        bool LineStyleNotYetSet { get; set; }
        DashStyle LineStyle { get; set; }
        double LineWidth { get; set; }
        Color LineColor { get; set; }
        Brush LineBrush { get; set; }

        string SensorTypeDescription { get; }

        string UnitString { get; }

        bool ShowAlarmLimits { get; set; }

        void SetShowAlarmLimits(bool show_limits);

        /// <summary>
        /// CurvePointsInRange yields an IEnumerable, while GetCurvePointsInRange returns a List.
        /// </summary>
        IEnumerable<CurvePoint> CurvePointsInRange();

        List<CurvePoint> GetCurvePointsInRange();

        ICurveRenderStrategy AlarmMinRenderStrategy { get; set; }
        ICurveRenderStrategy AlarmMaxRenderStrategy { get; set; }
        List<CurvePoint> GetAlarmMinValuesInRange();
        List<CurvePoint> GetAlarmMaxValuesInRange();

        SolidColorBrush DiagramBackgroundColor { get; set; }

        void Dispose();
    }
}
