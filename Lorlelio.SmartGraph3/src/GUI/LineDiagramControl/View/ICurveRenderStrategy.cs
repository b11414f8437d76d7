/*
 * Renders a curve model onto a curve view, which supplies its size, a model-view converter and a
 * DrawLine primitive.
 */
using System.Windows;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;


namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.View
{
    public interface ICurveRenderStrategy
    {
        void Render(ILineDiagramCurveModel line_diagram_curve_model, ILineDiagramCurveView line_diagram_curve_view);
    }
}
