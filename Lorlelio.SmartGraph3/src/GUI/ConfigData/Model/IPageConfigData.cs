/*
 * Describes one page's stored settings: names, print title, id, diagrams keyed by Guid and a table
 * configuration, plus table options and visibility flags for the table and the diagrams. The page
 * can also write itself to a caller-supplied XmlWriter.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Model
{
    public interface IPageConfigData
    {
        String Name { get; set; }

        String Description { get; set; }

        String PrintTitle { get; set; }

        Guid PageId { get; set; }

        Dictionary<Guid, DiagramConfigData> DiagramConfigDataList { get; }

        ITableConfigData TableConfig { get; }

        /// <summary>
        /// These table options share names with the properties of ITableConfigData, so a page
        /// exposes them both directly and through TableConfig.
        /// </summary>
        bool ShowSelectedDiagramOnly { get; set; }

        int SortColumnIndex { get; set; }

        bool SortColumnAscending { get; set; }

        bool CalcStatisticValues { get; set; }

        double TableHeight { get; set; }

        bool TableVisible { get; set; }

        bool DiagramsVisible { get; set; }

        int GetNumRealYAxis();

        void WritePageToXml(System.Xml.XmlWriter xml_text_writer);
    }
}
