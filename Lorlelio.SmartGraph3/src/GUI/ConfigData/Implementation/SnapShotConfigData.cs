/*
 * Captures a named copy of a data display's time range, sync and slider flags and pages, and
 * writes it to or reads it from a SnapShot XML element that contains the pages' own Page elements.
 * The public constructor gives every snapshot a new id and copies each page through
 * PageConfigData's copy constructor, which keeps page ids. The private constructor serves the
 * reader, so a stored id survives a save and reload.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Implementation
{
	/// <summary>
	/// A named copy of a data display's view (time range, pages, diagrams) that can be shown again.
	/// </summary>
	[Serializable]
	public class SnapShotConfigData : ISnapShotConfigData
	{
		private const string XML_TAG_SNAPSHOT = "SnapShot";

		/// <summary>
		/// Only the reader and the public constructor call this; it fixes the id and starts with an
		/// empty page list.
		/// </summary>
		private SnapShotConfigData(Guid snapshot_id)
		{
			SnapshotId = snapshot_id;
			PageConfigDataList = new Dictionary<Guid, IPageConfigData>();
		}

		/// <summary>
		/// A new Guid per call, so two snapshots of the same display never share an id.
		/// </summary>
		public SnapShotConfigData(string name, IDataDisplayConfigData source, IDiagramSettings diagram_settings) : this(Guid.NewGuid())
		{
			Name = name;
			StartDateTime = source.StartDateTime;
			EndDateTime = source.EndDateTime;
			DiagramsSynchronized = source.DiagramsSynchronized;
			ShowSlider = source.ShowSlider;
			foreach (IPageConfigData page in source.PageConfigDataList.Values)
				PageConfigDataList.Add(page.PageId, new PageConfigData(page, diagram_settings));
		}

		public Guid SnapshotId { get; private set; }
		public string Name { get; set; }
		public DateTime StartDateTime { get; set; }
		public DateTime EndDateTime { get; set; }
		public bool DiagramsSynchronized { get; set; }
		public bool ShowSlider { get; set; }
		public Dictionary<Guid, IPageConfigData> PageConfigDataList { get; private set; }

		/// <summary>
		/// Lists and menus that show a snapshot display its name.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement(XML_TAG_SNAPSHOT);
			ConfigXml.Write(writer, "SnapshotId", SnapshotId);
			ConfigXml.Write(writer, "Name", Name);
			ConfigXml.Write(writer, "Start", StartDateTime);
			ConfigXml.Write(writer, "End", EndDateTime);
			ConfigXml.Write(writer, "DiagramsSynchronized", DiagramsSynchronized);
			ConfigXml.Write(writer, "ShowSlider", ShowSlider);
			// Pages follow the scalar tags, in the order the reader expects.
			foreach (IPageConfigData page in PageConfigDataList.Values)
				page.WritePageToXml(writer);
			writer.WriteEndElement();
			writer.WriteString("\n");
		}

		/// <summary>
		/// Reads one SnapShot element if the reader stands on one, else answers null.
		/// </summary>
		public static SnapShotConfigData ReadFromXml(XmlReader reader, IDiagramSettings diagram_settings)
		{
			if (!ConfigXml.IsAt(reader, XML_TAG_SNAPSHOT))
				return null;
			reader.ReadStartElement(XML_TAG_SNAPSHOT);
			// A SnapShot without a SnapshotId tag gets a new id.
			SnapShotConfigData data = new SnapShotConfigData(ConfigXml.Read(reader, "SnapshotId", Guid.NewGuid()));
			data.Name = ConfigXml.Read(reader, "Name", "");
			// Missing Start and End default to the day ending at the time of reading, a 24-hour
			// range.
			data.StartDateTime = ConfigXml.Read(reader, "Start", DateTime.Now.AddDays(-1));
			data.EndDateTime = ConfigXml.Read(reader, "End", DateTime.Now);
			data.DiagramsSynchronized = ConfigXml.Read(reader, "DiagramsSynchronized", true);
			data.ShowSlider = ConfigXml.Read(reader, "ShowSlider", true);
			PageConfigData page;
			// Stops at the first element that is not a Page; a repeated PageId keeps the last page
			// read.
			while ((page = PageConfigData.ReadPageFromXml(reader, diagram_settings)) != null)
				data.PageConfigDataList[page.PageId] = page;
			ConfigXml.ReadEnd(reader, XML_TAG_SNAPSHOT);
			return data;
		}
	}
}
