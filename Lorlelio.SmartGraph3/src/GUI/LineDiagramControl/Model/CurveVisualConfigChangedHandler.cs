/*
 * Handler type for ILineDiagramCurveModel.VisualConfigChangedEvent, whose sender is the curve
 * model itself.
 */
namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model
{
    public delegate void CurveVisualConfigChangedHandler(ILineDiagramCurveModel sender);
}
