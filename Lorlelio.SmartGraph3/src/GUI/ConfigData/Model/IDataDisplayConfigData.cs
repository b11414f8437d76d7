/*
 * Describes a data display's stored settings: its id, name, description, time window,
 * synchronisation and slider flags, print title, and pages keyed by Guid.
 */
using System;
using System.Collections.Generic;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Model
{
    public interface IDataDisplayConfigData
    {
        Guid DataDisplayId { get; set; }

        string Name { get; set; }

        string Description { get; set; }

        DateTime StartDateTime { get; set; }

        DateTime EndDateTime { get; set; }

        bool DiagramsSynchronized { get; set; }

        bool ShowSlider { get; set; }

        string PrintTitle { get; set; }

        /// <summary>
        /// The property is get-only but returns a mutable Dictionary, so pages are added to or
        /// removed from the returned instance.
        /// </summary>
        Dictionary<Guid, IPageConfigData> PageConfigDataList { get; }

        bool ContainsSensor(Guid sensor_id);
    }
}
