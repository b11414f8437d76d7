/*
 * Kinds of device change carried by data-change events; zero, EventTypeUnknown, is the default.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation
{
    [Serializable]
	public enum DeviceEventTypeEnum
	{
		EventTypeUnknown = 0,
		EventTypeDeviceConfigChanged,
		EventTypeNewDataForDevice,
		EventTypeDeviceDeleted,
		EventTypeDevicePollConfigChanged,
		EventTypeSensorTypesChanged,
        EventTypeShowDeviceStatus
	}
}
