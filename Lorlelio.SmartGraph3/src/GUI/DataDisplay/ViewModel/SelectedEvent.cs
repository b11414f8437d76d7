/*
 * Callback that passes the configuration of the selected diagram.
 */
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{
    public delegate void SelectedEvent(IDiagramConfigData diagram_config_data);
}
