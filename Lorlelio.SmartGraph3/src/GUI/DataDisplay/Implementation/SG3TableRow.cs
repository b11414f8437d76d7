using System;
using System.Globalization;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation
{
	/// <summary>
	/// One row of the measure value table: a time stamp with one cell per channel (null where the
	/// channel has no value at that time).
	/// </summary>
	public class SG3TableRow
	{
		public DateTime Date { get; set; }

		public SG3TableCell[] Values { get; set; }

		public string DateTimeString
		{
			get { return Date.ToString("G", CultureInfo.CurrentCulture); }
		}

		public void Clear()
		{
			Values = null;
		}
	}
}
