/*
 * Gives render strategies their drawing surface: its actual width and height, a model-view
 * converter and a method that draws one line between two points.
 */
using System;
using System.Windows;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.View
{    
    public interface ILineDiagramCurveView
    {
        double ActualViewWidth { get; }
        double ActualViewHeight { get; }

        IModelViewConverter Converter { get; }

        void DrawLine(Point start, Point end);
    }
}
