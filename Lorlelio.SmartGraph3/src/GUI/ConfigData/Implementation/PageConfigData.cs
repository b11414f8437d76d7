/*
 * Holds the saved state of one page (name, description, diagram visibility, table settings and its
 * diagrams keyed by id) and writes it to or reads it back from a Page XML element. Table settings
 * live in a private TableConfigData, and the page's table properties forward to it, so the XML
 * stores them as plain Page tags. Writing and reading both go through ConfigXml, with the reader
 * asking for the tags in the same order the writer emits them. Diagram elements follow the scalar
 * tags, and the reader reads them one after another until none is left, then closes the element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Implementation
{
	/// <summary>
	/// Saved state of one page: its diagrams and its table. The table members of the page stand
	/// for the ones of TableConfig.
	/// </summary>
	[Serializable]
	public class PageConfigData : IPageConfigData
	{
		private const string XML_TAG_PAGE = "Page";

		/// <summary>
		/// Table settings behind TableConfig and the forwarding properties; the copy constructor
		/// replaces this default instance with a copy of the source's table, which readonly still
		/// allows inside a constructor.
		/// </summary>
		private readonly TableConfigData m_table_config = new TableConfigData();

		public PageConfigData()
		{
			// Every new page gets a fresh id; the copy constructor and the reader overwrite it
			// when they have one.
			PageId = Guid.NewGuid();
			Name = "";
			DiagramsVisible = true;
			// Keyed by DiagramId, so lookups and removals go by diagram id.
			DiagramConfigDataList = new Dictionary<Guid, DiagramConfigData>();
		}

		/// <summary>
		/// Copies the source with its diagrams; the copy keeps the source's id.
		/// </summary>
		public PageConfigData(IPageConfigData source, IDiagramSettings diagram_settings) : this()
		{
			PageId = source.PageId;
			Name = source.Name;
			Description = source.Description;
			DiagramsVisible = source.DiagramsVisible;
			// A separate TableConfigData copied value by value, so changing the copy's sort or
			// height does not touch the source's table.
			m_table_config = new TableConfigData(source.TableConfig);
			// Each diagram is rebuilt through DiagramConfigData's copy constructor under its own
			// DiagramId; Dictionary.Add throws if two source diagrams share one id.
			foreach (DiagramConfigData diagram in source.DiagramConfigDataList.Values)
				DiagramConfigDataList.Add(diagram.DiagramId, new DiagramConfigData(diagram, diagram_settings));
		}

		public string Name { get; set; }
		public string Description { get; set; }
		public Guid PageId { get; set; }
		public Dictionary<Guid, DiagramConfigData> DiagramConfigDataList { get; private set; }
		public ITableConfigData TableConfig { get { return m_table_config; } }
		public bool DiagramsVisible { get; set; }

		/// <summary>
		/// These setters write through to m_table_config, so the values seen here and through
		/// TableConfig are always the same.
		/// </summary>
		public string PrintTitle { get { return m_table_config.PrintTitle; } set { m_table_config.PrintTitle = value; } }
		public bool ShowSelectedDiagramOnly { get { return m_table_config.ShowSelectedDiagramOnly; } set { m_table_config.ShowSelectedDiagramOnly = value; } }
		public int SortColumnIndex { get { return m_table_config.SortColumnIndex; } set { m_table_config.SortColumnIndex = value; } }
		public bool SortColumnAscending { get { return m_table_config.SortColumnAscending; } set { m_table_config.SortColumnAscending = value; } }
		public bool CalcStatisticValues { get { return m_table_config.CalcStatisticValues; } set { m_table_config.CalcStatisticValues = value; } }
		public double TableHeight { get { return m_table_config.TableHeight; } set { m_table_config.TableHeight = value; } }
		public bool TableVisible { get { return m_table_config.TableVisible; } set { m_table_config.TableVisible = value; } }

		public int GetNumRealYAxis()
		{
			// Sums the count of every diagram, so a page without diagrams gives 0; for example two
			// diagrams with 2 and 1 real axes give 3.
			return DiagramConfigDataList.Values.Sum(diagram => diagram.GetNumRealYAxis());
		}

		public void WritePageToXml(XmlWriter xml_text_writer)
		{
			xml_text_writer.WriteStartElement(XML_TAG_PAGE);
			ConfigXml.Write(xml_text_writer, "PageId", PageId);
			ConfigXml.Write(xml_text_writer, "Name", Name);
			ConfigXml.Write(xml_text_writer, "Description", Description);
			ConfigXml.Write(xml_text_writer, "PrintTitle", PrintTitle);
			ConfigXml.Write(xml_text_writer, "ShowSelectedDiagramOnly", ShowSelectedDiagramOnly);
			ConfigXml.Write(xml_text_writer, "SortColumnIndex", SortColumnIndex);
			ConfigXml.Write(xml_text_writer, "SortColumnAscending", SortColumnAscending);
			ConfigXml.Write(xml_text_writer, "CalcStatisticValues", CalcStatisticValues);
			ConfigXml.Write(xml_text_writer, "TableHeight", TableHeight);
			ConfigXml.Write(xml_text_writer, "TableVisible", TableVisible);
			// Diagrams are written after all scalar tags, and the reader expects them there.
			ConfigXml.Write(xml_text_writer, "DiagramsVisible", DiagramsVisible);
			foreach (DiagramConfigData diagram in DiagramConfigDataList.Values)
				diagram.WriteToXml(xml_text_writer);
			xml_text_writer.WriteEndElement();
			// A newline text node after the element puts each page on its own line in the file.
			xml_text_writer.WriteString("\n");
		}

		/// <summary>
		/// Reads one Page element if the reader stands on one, else answers null.
		/// </summary>
		public static PageConfigData ReadPageFromXml(XmlReader reader, IDiagramSettings diagram_settings)
		{
			if (!ConfigXml.IsAt(reader, XML_TAG_PAGE))
				return null;
			reader.ReadStartElement(XML_TAG_PAGE);
			PageConfigData data = new PageConfigData();
			// The default is the fresh id the constructor just made, so a Page without a PageId
			// tag gets a new id instead of an empty one.
			data.PageId = ConfigXml.Read(reader, "PageId", data.PageId);
			data.Name = ConfigXml.Read(reader, "Name", "");
			data.Description = ConfigXml.Read(reader, "Description", "");
			data.PrintTitle = ConfigXml.Read(reader, "PrintTitle", "");
			data.ShowSelectedDiagramOnly = ConfigXml.Read(reader, "ShowSelectedDiagramOnly", false);
			// These defaults match TableConfigData's own (ascending sort, table visible), so a
			// missing tag and a new page look the same.
			data.SortColumnIndex = ConfigXml.Read(reader, "SortColumnIndex", 0);
			data.SortColumnAscending = ConfigXml.Read(reader, "SortColumnAscending", true);
			data.CalcStatisticValues = ConfigXml.Read(reader, "CalcStatisticValues", false);
			data.TableHeight = ConfigXml.Read(reader, "TableHeight", 0.0);
			data.TableVisible = ConfigXml.Read(reader, "TableVisible", true);
			data.DiagramsVisible = ConfigXml.Read(reader, "DiagramsVisible", true);
			DiagramConfigData diagram;
			// ReadFromXml returns null once the reader no longer stands on a diagram element,
			// which ends the loop; zero diagrams give an empty page.
			while ((diagram = DiagramConfigData.ReadFromXml(reader, diagram_settings)) != null)
				data.DiagramConfigDataList[diagram.DiagramId] = diagram;
			// Consumes the closing Page tag so the caller can read the next element.
			ConfigXml.ReadEnd(reader, XML_TAG_PAGE);
			return data;
		}
	}
}
