using System.Collections;
using System.ComponentModel;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation
{
	/// <summary>
	/// Sorts table rows by their time stamp rather than by the text of the date column.
	/// </summary>
	public class DateTimeComparer : IComparer
	{
		public ListSortDirection SortDirection { get; set; }

		public int Compare(object x, object y)
		{
			SG3TableRow row_x = x as SG3TableRow;
			SG3TableRow row_y = y as SG3TableRow;
			int result = row_x == null ? (row_y == null ? 0 : -1) : (row_y == null ? 1 : row_x.Date.CompareTo(row_y.Date));
			return SortDirection == ListSortDirection.Ascending ? result : -result;
		}
	}
}
