using System;
using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	/// <summary>
	/// The arguments of TimeSelectedChangedEventHandler: the time chosen before and now.
	/// </summary>
	public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
	{
		public TimeSelectedChangedRoutedEventArgs(RoutedEvent routed_event, DateTime old_time, DateTime new_time) : base(routed_event)
		{
			OldTime = old_time;
			NewTime = new_time;
		}

		public DateTime OldTime { get; private set; }

		public DateTime NewTime { get; private set; }
	}
}
