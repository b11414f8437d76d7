using System;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.View
{
	/// <summary>
	/// One interval of the time scale under a diagram, with its label.
	/// </summary>
	public class DateTimeScaleIntervalViewModel
	{
		public DateTimeScaleIntervalViewModel(DateTime start, DateTime end, string description)
		{
			Start = start;
			End = end;
			Description = description;
		}

		public DateTime Start { get; private set; }

		public DateTime End { get; private set; }

		public string Description { get; private set; }
	}
}
