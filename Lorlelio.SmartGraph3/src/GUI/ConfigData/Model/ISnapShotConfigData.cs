/*
 * Describes a snapshot that has a read-only id, a settable name, a time window, synchronisation
 * and slider flags, and pages keyed by Guid.
 */
using System;
using System.Collections.Generic;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Model
{
    public interface ISnapShotConfigData
    {
        Guid SnapshotId { get;  }

        string Name { get; set; }

        DateTime StartDateTime { get; set; }

        DateTime EndDateTime { get; set; }

        bool DiagramsSynchronized { get; set; }

        bool ShowSlider { get; set; }

        Dictionary<Guid, IPageConfigData> PageConfigDataList { get; }
    }
}
