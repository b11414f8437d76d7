/*
 * Describes a table's stored settings: the selected-diagram filter, sort column index and
 * direction, statistics flag, height, visibility and print title.
 */
namespace Lorlelio.SmartGraph3.GUI.ConfigData.Model
{
    public interface ITableConfigData
    {
        bool ShowSelectedDiagramOnly { get; set; }

        int SortColumnIndex { get; set; }

        bool SortColumnAscending { get; set; }

        bool CalcStatisticValues { get; set; }

        double TableHeight { get; set; }

        bool TableVisible { get; set; }

        string PrintTitle { get; set; }
    }
}
