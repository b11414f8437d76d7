/*
 * Page-level selection callback; it passes only the page view model, not the diagram that was
 * selected.
 */
namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{
    public delegate void DiagramSelectedEvent(IPageViewModel page_view_model);
}
