/*
 * Holds one diagram of a page: its time range, legend and grid flags, the curves keyed by sensor
 * id and the list of y axes. It writes or reads all of this as a Diagram element. The diagram
 * settings given to the constructor are passed on to each curve it creates, so the curves can draw
 * the diagram background. The two command properties are set from outside and are neither copied
 * nor saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Implementation
{
	/// <summary>
	/// Saved state of one diagram: time range, legend, grid, its curves and y axes.
	/// </summary>
	[Serializable]
	public class DiagramConfigData : IDiagramConfigData
	{
		private const string XML_TAG_DIAGRAM = "Diagram";

		private readonly IDiagramSettings m_diagram_settings;

		public DiagramConfigData(IDiagramSettings diagram_settings)
		{
			m_diagram_settings = diagram_settings;
			// A new diagram gets a fresh id and a range that ends at construction time and starts
			// one day before.
			DiagramId = Guid.NewGuid();
			Name = "";
			ShowLegend = true;
			ShowGridLines = true;
			EndDateTime = DateTime.Now;
			StartDateTime = EndDateTime.AddDays(-1);
			CurveConfigDataList = new Dictionary<Guid, CurveConfigData>();
			YAxesConfigDataList = new List<YAxisConfigData>();
		}

		/// <summary>
		/// Copies the source with its curves and axes; the copy keeps the source's id.
		/// </summary>
		public DiagramConfigData(IDiagramConfigData source, IDiagramSettings diagram_settings) : this(diagram_settings)
		{
			DiagramId = source.DiagramId;
			Name = source.Name;
			PrintTitle = source.PrintTitle;
			StartDateTime = source.StartDateTime;
			EndDateTime = source.EndDateTime;
			ShowLegend = source.ShowLegend;
			ShowGridLines = source.ShowGridLines;
			foreach (CurveConfigData curve in source.CurveConfigDataList.Values)
				CurveConfigDataList.Add(curve.SensorId, new CurveConfigData(curve, diagram_settings));
			foreach (YAxisConfigData axis in source.YAxesConfigDataList)
				YAxesConfigDataList.Add(new YAxisConfigData(axis));
		}

		public string Name { get; set; }
		public string PrintTitle { get; set; }
		public Guid DiagramId { get; set; }
		public DateTime StartDateTime { get; set; }
		public DateTime EndDateTime { get; set; }
		public bool ShowLegend { get; set; }
		public bool ShowGridLines { get; set; }
		public Dictionary<Guid, CurveConfigData> CurveConfigDataList { get; private set; }
		public List<YAxisConfigData> YAxesConfigDataList { get; private set; }
		public ICommand AssignDiagramSensorsCommand { get; set; }
		public ICommand ShowLegendCommand { get; set; }

		public int GetNumRealYAxis()
		{
			// Counts the axes not flagged as dummy; for example, three axes of which one is a
			// dummy give 2.
			return YAxesConfigDataList.Count(axis => !axis.IsDummyYAxis);
		}

		public bool ContainsSensor(Guid sensor_id)
		{
			// Curves are keyed by sensor id, so this is a single key lookup.
			return CurveConfigDataList.ContainsKey(sensor_id);
		}

		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement(XML_TAG_DIAGRAM);
			ConfigXml.Write(writer, "DiagramId", DiagramId);
			ConfigXml.Write(writer, "Name", Name);
			ConfigXml.Write(writer, "PrintTitle", PrintTitle);
			ConfigXml.Write(writer, "Start", StartDateTime);
			ConfigXml.Write(writer, "End", EndDateTime);
			ConfigXml.Write(writer, "ShowLegend", ShowLegend);
			ConfigXml.Write(writer, "ShowGridLines", ShowGridLines);
			// Curves are written before the axes, which is the order ReadFromXml expects.
			foreach (CurveConfigData curve in CurveConfigDataList.Values)
				curve.WriteToXml(writer);
			foreach (YAxisConfigData axis in YAxesConfigDataList)
				axis.WriteToXml(writer);
			writer.WriteEndElement();
			// Puts the next element of the page on its own line, like the newline ConfigXml.Write
			// adds after each tag.
			writer.WriteString("\n");
		}

		/// <summary>
		/// Reads one Diagram element if the reader stands on one, else answers null.
		/// </summary>
		public static DiagramConfigData ReadFromXml(XmlReader reader, IDiagramSettings diagram_settings)
		{
			if (!ConfigXml.IsAt(reader, XML_TAG_DIAGRAM))
				return null;
			reader.ReadStartElement(XML_TAG_DIAGRAM);
			DiagramConfigData data = new DiagramConfigData(diagram_settings);
			// If the file has no DiagramId, the fresh id from the constructor stays; a missing
			// Start or End keeps the constructor's range.
			data.DiagramId = ConfigXml.Read(reader, "DiagramId", data.DiagramId);
			data.Name = ConfigXml.Read(reader, "Name", "");
			data.PrintTitle = ConfigXml.Read(reader, "PrintTitle", "");
			data.StartDateTime = ConfigXml.Read(reader, "Start", data.StartDateTime);
			data.EndDateTime = ConfigXml.Read(reader, "End", data.EndDateTime);
			data.ShowLegend = ConfigXml.Read(reader, "ShowLegend", true);
			data.ShowGridLines = ConfigXml.Read(reader, "ShowGridLines", true);
			CurveConfigData curve;
			while ((curve = CurveConfigData.ReadFromXml(reader, diagram_settings)) != null)
				data.CurveConfigDataList[curve.SensorId] = curve;
			YAxisConfigData axis;
			while ((axis = YAxisConfigData.ReadFromXml(reader)) != null)
				data.YAxesConfigDataList.Add(axis);
			// Consumes the Diagram end tag and skips elements the loops above did not take, so the
			// reader stands on whatever follows the diagram.
			ConfigXml.ReadEnd(reader, XML_TAG_DIAGRAM);
			return data;
		}
	}
}
