/*
 * Groups the settable navigation-bar commands for a line diagram: show all, zoom in and out, jump
 * to the start or end, step backward or forward in normal and big steps, and show the time
 * selection.
 */
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.View
{    
    public interface INavigationBarViewModel
    {
        ICommand ShowAllCommand { get; set; }
        ICommand ZoomInCommand { get; set; }
        ICommand ZoomOutCommand { get; set; }
        ICommand ToStartCommand { get; set; }
        ICommand ToEndCommand { get; set; }
        ICommand BackwardCommand { get; set; }
        ICommand BigBackwardCommand { get; set; }
        ICommand ForwardCommand { get; set; }
        ICommand BigForwardCommand { get; set; }
        ICommand ShowTimeSelectionCommand { get; set; }
    }
}
