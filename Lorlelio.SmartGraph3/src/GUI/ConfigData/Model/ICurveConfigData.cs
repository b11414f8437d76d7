/*
 * Describes one curve's stored settings, keyed by sensor id: visibility, line colour and dash
 * style, alarm-limit display, name and description.
 */
using System;
using System.Windows.Media;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Model
{
    public interface ICurveConfigData
    {
        Guid SensorId { get; set; }

        bool ShowCurve { get; set; }

        Color LineColor { get; set; }

        /// <summary>
        /// The brush, background colour and dashes are get-only, so callers change the line's look
        /// only through LineColor and LineStyle.
        /// </summary>
        Brush LineBrush { get; }

        SolidColorBrush DiagramBackgroundColor { get; }

        DashStyle LineStyle { get; set; }

        DoubleCollection Dashes { get; }

        bool ShowAlarmLimits { get; set; }

        string Name { get; set; }

        string Description { get; set; }
    }
}
