/*
 * Callback that receives a diagram's configuration and the configuration of the curve added to it.
 */
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{    
    public delegate void CurveAddedEvent(IDiagramConfigData diagram_config_data, ICurveConfigData curve_config_data);
}
