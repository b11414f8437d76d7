/*
 * Base of both kinds of data display. It owns the pages, keyed by page id, and the snapshots, plus
 * the time range and view flags of the display. Writing emits the display's own tags, then every
 * page, then every snapshot. Reading expects the same order and ends each list at the first
 * element that is not of its kind. The copy constructor builds new PageConfigData objects from the
 * source's pages, but adds the source's snapshot objects themselves to its own list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Implementation
{
	/// <summary>
	/// Saved state of one data display (a device's own display or one the user made): its pages
	/// and snapshots. The subclasses write the enclosing element and their own tags, then call the
	/// base to write and read what is kept here.
	/// </summary>
	[Serializable]
	public abstract class DataDisplayConfigData : IDataDisplayConfigData
	{
		/// <summary>
		/// These are the element names of the two subclasses; GuiConfigData uses the same strings
		/// to decide which subclass to create when reading.
		/// </summary>
		protected const string XML_TAG_DEVICE_DATA_DISPLAY = "DeviceDataDisplay";
		protected const string XML_TAG_USER_DATA_DISPLAY = "UserDataDisplay";

		protected IProtocolManager m_protocol_manager;
		protected IAppSettings m_app_settings;
		protected IDiagramSettings m_diagram_settings;

		protected DataDisplayConfigData(IProtocolManager protocol_manager, IDiagramSettings diagram_settings, IAppSettings app_settings)
		{
			m_protocol_manager = protocol_manager;
			m_diagram_settings = diagram_settings;
			m_app_settings = app_settings;
			// Every new display gets a fresh id; copying, or a DataDisplayId tag in the file,
			// overwrites it.
			DataDisplayId = Guid.NewGuid();
			Name = "";
			DiagramsSynchronized = true;
			ShowSlider = true;
			EndDateTime = DateTime.Now;
			// The default range is the day before construction; for example, a display built at
			// 10:00 spans 10:00 yesterday to 10:00 today.
			StartDateTime = EndDateTime.AddDays(-1);
			PageConfigDataList = new Dictionary<Guid, IPageConfigData>();
			SnapShots = new List<SnapShotConfigData>();
		}

		protected DataDisplayConfigData(DataDisplayConfigData config_data, IProtocolManager protocol_manager, IDiagramSettings diagram_settings, IAppSettings app_settings)
			: this(protocol_manager, diagram_settings, app_settings)
		{
			DataDisplayId = config_data.DataDisplayId;
			Name = config_data.Name;
			Description = config_data.Description;
			StartDateTime = config_data.StartDateTime;
			EndDateTime = config_data.EndDateTime;
			DiagramsSynchronized = config_data.DiagramsSynchronized;
			ShowSlider = config_data.ShowSlider;
			PrintTitle = config_data.PrintTitle;
			foreach (IPageConfigData page in config_data.PageConfigDataList.Values)
				PageConfigDataList.Add(page.PageId, new PageConfigData(page, diagram_settings));
			SnapShots.AddRange(config_data.SnapShots);
		}

		public Guid DataDisplayId { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public DateTime StartDateTime { get; set; }
		public DateTime EndDateTime { get; set; }
		public bool DiagramsSynchronized { get; set; }
		public bool ShowSlider { get; set; }
		public string PrintTitle { get; set; }
		public Dictionary<Guid, IPageConfigData> PageConfigDataList { get; private set; }

		/// <summary>
		/// The snapshots taken of this display.
		/// </summary>
		public List<SnapShotConfigData> SnapShots { get; private set; }

		public IDiagramSettings DiagramSettings { get { return m_diagram_settings; } }

		public bool ContainsSensor(Guid sensor_id)
		{
			// True when any curve of any diagram on any page shows the sensor; false for a display
			// without pages.
			return PageConfigDataList.Values.Any(page => page.DiagramConfigDataList.Values.Any(diagram => diagram.ContainsSensor(sensor_id)));
		}

		public virtual void WriteToXML(XmlWriter xml_text_writer)
		{
			ConfigXml.Write(xml_text_writer, "DataDisplayId", DataDisplayId);
			ConfigXml.Write(xml_text_writer, "Name", Name);
			ConfigXml.Write(xml_text_writer, "Description", Description);
			ConfigXml.Write(xml_text_writer, "Start", StartDateTime);
			ConfigXml.Write(xml_text_writer, "End", EndDateTime);
			ConfigXml.Write(xml_text_writer, "DiagramsSynchronized", DiagramsSynchronized);
			ConfigXml.Write(xml_text_writer, "ShowSlider", ShowSlider);
			ConfigXml.Write(xml_text_writer, "PrintTitle", PrintTitle);
			foreach (IPageConfigData page in PageConfigDataList.Values)
				page.WritePageToXml(xml_text_writer);
			foreach (SnapShotConfigData snapshot in SnapShots)
				snapshot.WriteToXml(xml_text_writer);
		}

		/// <summary>
		/// Reads what WriteToXML wrote; the subclass has read its start tag and reads the end tag.
		/// </summary>
		public virtual bool ReadFromXML(XmlReader xml_text_reader)
		{
			// A missing DataDisplayId tag keeps the id made by the constructor, and a missing
			// Start or End tag keeps the default range.
			DataDisplayId = ConfigXml.Read(xml_text_reader, "DataDisplayId", DataDisplayId);
			Name = ConfigXml.Read(xml_text_reader, "Name", "");
			Description = ConfigXml.Read(xml_text_reader, "Description", "");
			StartDateTime = ConfigXml.Read(xml_text_reader, "Start", StartDateTime);
			EndDateTime = ConfigXml.Read(xml_text_reader, "End", EndDateTime);
			DiagramsSynchronized = ConfigXml.Read(xml_text_reader, "DiagramsSynchronized", true);
			ShowSlider = ConfigXml.Read(xml_text_reader, "ShowSlider", true);
			PrintTitle = ConfigXml.Read(xml_text_reader, "PrintTitle", "");
			PageConfigData page;
			// Pages are read until the next element is not a page; a repeated PageId replaces the
			// earlier page.
			while ((page = PageConfigData.ReadPageFromXml(xml_text_reader, m_diagram_settings)) != null)
				PageConfigDataList[page.PageId] = page;
			SnapShotConfigData snapshot;
			// Snapshots must follow the last page, as WriteToXML puts them; a page that comes
			// after a snapshot is not read by these loops.
			while ((snapshot = SnapShotConfigData.ReadFromXml(xml_text_reader, m_diagram_settings)) != null)
				SnapShots.Add(snapshot);
			// The result is always true; a malformed value throws from its XmlConvert call
			// instead.
			return true;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
