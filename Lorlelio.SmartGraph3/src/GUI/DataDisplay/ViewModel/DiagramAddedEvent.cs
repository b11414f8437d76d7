/*
 * Callback that passes the page view model and the diagram view model added to it.
 */
namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{
    public delegate void DiagramAddedEvent(IPageViewModel page_view_model, IDiagramViewModel diagram_view_model);
}
