/*
 * Describes one diagram's stored settings: names, id, time window, legend and grid-line flags,
 * curves keyed by Guid, a y-axis list and two bindable commands.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Model
{
    public interface IDiagramConfigData
    {
        String Name { get; set; }

        String PrintTitle { get; set; }

        Guid DiagramId { get; set; }

        DateTime StartDateTime { get; set; }

        DateTime EndDateTime { get; set; }

        Boolean ShowLegend { get; set; }

        Boolean ShowGridLines { get; set; }

        /// <summary>
        /// Both collections use the concrete CurveConfigData and YAxisConfigData classes rather
        /// than interfaces, so callers depend on those implementation types.
        /// </summary>
        Dictionary<Guid, CurveConfigData> CurveConfigDataList { get; }

        List<YAxisConfigData> YAxesConfigDataList { get; }

        int GetNumRealYAxis();

        ICommand AssignDiagramSensorsCommand { get; set; }

        ICommand ShowLegendCommand { get; set; }

        bool ContainsSensor(Guid sensor_id);
    }
}
