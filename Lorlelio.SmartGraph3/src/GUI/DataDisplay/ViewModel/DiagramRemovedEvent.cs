/*
 * Callback that passes the page view model and the diagram view model removed from it.
 */
namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{    
    public delegate void DiagramRemovedEvent(IPageViewModel page_view_model, IDiagramViewModel diagram_view_model);
}
