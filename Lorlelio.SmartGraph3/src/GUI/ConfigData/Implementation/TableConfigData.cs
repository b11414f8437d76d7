/*
 * Holds the table settings of one page as plain properties with no XML of its own. The
 * parameterless constructor sets ascending sort and a visible table; the copy constructor takes
 * all seven values from the source.
 */
using System;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Implementation
{
	/// <summary>
	/// Table settings of a page; the page writes them with its own tags.
	/// </summary>
	[Serializable]
	public class TableConfigData : ITableConfigData
	{
		public TableConfigData()
		{
			SortColumnAscending = true;
			TableVisible = true;
		}

		/// <summary>
		/// Does not chain to the parameterless constructor; every property comes from the source
		/// instead.
		/// </summary>
		public TableConfigData(ITableConfigData source)
		{
			ShowSelectedDiagramOnly = source.ShowSelectedDiagramOnly;
			SortColumnIndex = source.SortColumnIndex;
			SortColumnAscending = source.SortColumnAscending;
			CalcStatisticValues = source.CalcStatisticValues;
			TableHeight = source.TableHeight;
			TableVisible = source.TableVisible;
			PrintTitle = source.PrintTitle;
		}

		public bool ShowSelectedDiagramOnly { get; set; }
		public int SortColumnIndex { get; set; }
		public bool SortColumnAscending { get; set; }
		public bool CalcStatisticValues { get; set; }
		public double TableHeight { get; set; }
		public bool TableVisible { get; set; }
		public string PrintTitle { get; set; }
	}
}
