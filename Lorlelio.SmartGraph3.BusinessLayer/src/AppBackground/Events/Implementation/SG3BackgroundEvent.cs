/*
 * Wraps one event argument object together with the matching SG3BackgroundEventTypeEnum value.
 * Each public constructor takes one kind of argument and chains to the private constructor with
 * that kind's value. The setters are private, so the pair is fixed once built and receivers can
 * cast EventArguments by EventType.
 */
using System;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Implementation
{
	/// <summary>
	/// A background event as the service queues it for its clients; the constructor taken sets
	/// the event type. Crosses the remoting wire by value.
	/// </summary>
	[Serializable]
	public class SG3BackgroundEvent : ISG3BackgroundEvent
	{
		public SG3BackgroundEvent(IDeviceDataChangeEventArgs ea)
			: this(SG3BackgroundEventTypeEnum.DataSourceChange, ea)
		{
		}

		public SG3BackgroundEvent(IDeviceStatusEventArgs ea)
			: this(SG3BackgroundEventTypeEnum.DeviceStatusChange, ea)
		{
		}

		public SG3BackgroundEvent(INewDeviceNeedsFirmwareEventArguments ea)
			: this(SG3BackgroundEventTypeEnum.NewDeviceNeedsFirmwareEvent, ea)
		{
		}

		public SG3BackgroundEvent(IProtocolEvent ea)
			: this(SG3BackgroundEventTypeEnum.Protocol, ea)
		{
		}

		public SG3BackgroundEvent(IUDPDeviceListChangedEventArguments ea)
			: this(SG3BackgroundEventTypeEnum.UDPDeviceListChanged, ea)
		{
		}

		/// <summary>
		/// The arguments are held as object, so the whole event serializes only if the argument
		/// object is serializable too.
		/// </summary>
		private SG3BackgroundEvent(SG3BackgroundEventTypeEnum event_type, object event_arguments)
		{
			EventType = event_type;
			EventArguments = event_arguments;
		}

		public SG3BackgroundEventTypeEnum EventType { get; private set; }

		public object EventArguments { get; private set; }
	}
}
