/*
 * Handler type for ILineDiagramCurveModel.ModelChangedEvent, whose sender is the curve model
 * itself.
 */
namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model
{
    public delegate void CurveModelChangedHandler(ILineDiagramCurveModel sender);
}
