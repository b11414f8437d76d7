namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model
{
	/// <summary>
	/// One background event queued for a remote client. EventArguments holds the event's own
	/// arguments (IDeviceDataChangeEventArgs, IDeviceStatusEventArgs, ...), as EventType tells.
	/// </summary>
	public interface ISG3BackgroundEvent
	{
		SG3BackgroundEventTypeEnum EventType { get; }
		object EventArguments { get; }
	}
}
