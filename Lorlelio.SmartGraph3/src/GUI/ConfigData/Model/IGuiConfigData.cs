/*
 * Holds the whole GUI configuration: the ids of the selected data display, page and diagram, plus
 * separate dictionaries of device and user data displays keyed by Guid. Its methods move through
 * the hierarchy of data display, page, diagram and curve by id, in both directions, for example
 * from a diagram id up to its page or data display. They also delete entries at each level, add
 * curves to a diagram, and write or read the data-display configuration as an XML file named by
 * the caller.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Model
{
    public interface IGuiConfigData
    {
        Guid SelectedDataDisplayId { get; set; }

        Guid SelectedPageId { get; set; }

        Guid SelectedDiagramId { get; set; }

        Dictionary<Guid, DeviceDataDisplayConfigData> DeviceDataDisplayConfigList { get; }

        Dictionary<Guid, UserDataDisplayConfigData> UserDataDisplayConfigList { get; }

        void SortDeviceDataDisplays();

        IPageConfigData GetPageConfig(Guid page_id);

        Guid GetDiagramPageId(Guid diagram_id);

        Guid GetPageDataDisplayId(Guid page_id);

        DataDisplayConfigData GetPageDataDisplayConfig(Guid page_id);

        Guid GetDiagramDataDisplayId(Guid diagram_id);

        DataDisplayConfigData GetDiagramDataDisplay(Guid diagram_id);

        DiagramConfigData GetDiagramConfig(Guid diagram_id);

        /// <summary>
        /// A curve is addressed by the pair of its diagram id and sensor id, in line with
        /// ICurveConfigData.SensorId.
        /// </summary>
        CurveConfigData GetCurveConfigData(Guid diagram_id, Guid sensor_id);

        /// <summary>
        /// Curve deletion is the only delete method here that reports a bool; the others return
        /// void.
        /// </summary>
        bool DeleteCurveFromConfig(Guid diagram_id, Guid sensor_id);

        DataDisplayConfigData GetDataDisplayConfig(Guid data_display_id);

        DeviceDataDisplayConfigData GetDeviceDataDisplayConfig(Guid data_display_id);

        UserDataDisplayConfigData GetUserDataDisplayConfig(Guid data_display_id);

        void DeleteDeviceFromConfig(Guid device_id);

        void WriteDataDisplayXmlConfigFile(string filename);

        void ReadDataDisplayXmlConfigFile(string filename);

        void DeletePageFromConfig(Guid page_id);

        void DeleteDiagramFromConfig(Guid diagram_id);

        void DeleteDataDisplayFromConfig(Guid data_display_id);

        void AddCurveConfig(Guid diagram_id, CurveConfigData curve_config_data);
    }
}
