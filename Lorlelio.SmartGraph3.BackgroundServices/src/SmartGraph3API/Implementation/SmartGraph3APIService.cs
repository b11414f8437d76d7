/*
 * Answers each API call by resolving ids against the data store and copying what it finds into the
 * message types. Every operation except GetDeviceList first turns the device id string into a
 * device through GetDevice. The channel operations then look up the channel in that device's
 * sensor list through GetChannel, so a bad id ends the call with a Client fault before any values
 * are read. Request times pass through ToStoreTime before they reach the store, and store enums
 * are mapped to the API enums. The host creates one instance and lets calls run at the same time,
 * so the read-only data source is its only state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.SmartGraph3API.Implementation
{
	/// <summary>
	/// Answers the SmartGraph3 API from the data store. The contract declares no fault types, so an
	/// unknown device or channel (or an id that is no guid) is answered with a plain SOAP fault
	/// (FaultException, code Client).
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class SmartGraph3APIService : ISmartGraph3API
	{
		/// <summary>
		/// Given by the host at construction and used by every concurrent call; nothing here locks
		/// around it.
		/// </summary>
		private readonly ISG3DataSource m_data_source;

		public SmartGraph3APIService(ISG3DataSource data_source)
		{
			m_data_source = data_source;
		}

		public GetDeviceListResponse GetDeviceList(GetDeviceListRequest request)
		{
			List<SG3APIDeviceIdentification> device_list = new List<SG3APIDeviceIdentification>();
			// The null argument is passed on as is. Devices keep the order the data source returns
			// them in, and an empty store gives an empty array rather than null.
			foreach (IDevice device in m_data_source.GetAllDevices(null))
			{
				device_list.Add(new SG3APIDeviceIdentification
				{
					DeviceId = device.SG3DeviceId.ToString(),
					DeviceName = device.DeviceDisplayName,
					DeviceType = GetAPIDeviceType(device.DeviceType),
					SerialNumber = device.ConfigData.DeviceSpecificId
				});
			}
			return new GetDeviceListResponse(device_list.ToArray());
		}

		public GetDeviceInformationResponse GetDeviceInformation(GetDeviceInformationRequest request)
		{
			// Throws a Client fault for an unknown or malformed id, so no partial response is
			// built.
			IDevice device = GetDevice(request.DeviceId);
			List<SG3APIChannelInformation> channel_list = new List<SG3APIChannelInformation>();
			foreach (ISensorChannel channel in device.SensorList)
			{
				// Unit becomes an empty string when the channel has no type info or its type has
				// no unit. A missing value type becomes Unknown through GetAPIValueType.
				channel_list.Add(new SG3APIChannelInformation
				{
					ChannelId = channel.SG3SensorId.ToString(),
					ChannelNr = channel.ChannelNr,
					ChannelName = channel.SensorDisplayName,
					SensorType = channel.SensorTypeDisplayName,
					Unit = channel.STypeInfo != null && channel.STypeInfo.SensorUnit != null ? channel.STypeInfo.SensorUnit.UnitString : "",
					ValueType = GetAPIValueType(channel.ValueType),
					IsActive = channel.IsActive,
					ValMin = channel.ValMin,
					ValMax = channel.ValMax
				});
			}
			return new GetDeviceInformationResponse(new SG3APIDeviceInformation
			{
				DeviceId = device.SG3DeviceId.ToString(),
				DeviceName = device.DeviceDisplayName,
				DeviceDescription = device.DeviceDisplayDescription,
				DeviceType = GetAPIDeviceType(device.DeviceType),
				TypeDescription = device.TypeDescription(),
				SerialNumber = device.ConfigData.DeviceSpecificId,
				Channels = channel_list.ToArray()
			});
		}

		public GetMeasureValuesResponse GetMeasureValues(GetMeasureValuesRequest request)
		{
			// The device is resolved first, so an unknown device faults before the channel id is
			// parsed.
			ISensorChannel channel = GetChannel(GetDevice(request.DeviceId), request.ChannelId);
			ISensorValueList value_list;
			// This is reached only with valid ids, so a read failure is logged with the channel id
			// and reported as a Server fault rather than a Client one.
			if (!m_data_source.ReadSensorValues(channel, out value_list, ToStoreTime(request.StartTime), ToStoreTime(request.EndTime)))
			{
				ErrorLog.WriteLog("{0}.{1}(): values of channel {2} could not be read", MethodBase.GetCurrentMethod().DeclaringType,
					MethodBase.GetCurrentMethod().Name, request.ChannelId);
				throw new FaultException(new FaultReason("measured values could not be read"), new FaultCode("Server"));
			}
			// Values are copied in the order the store returns them; nothing is sorted or filtered
			// here.
			return new GetMeasureValuesResponse(value_list.Select(v => new SG3APISensorValue
			{
				MeasureTime = v.MeasureTime,
				Value = v.Value,
				IsValid = v.IsValid,
				ErrorCode = v.ErrorCode
			}).ToArray());
		}

		public GetAlarmSettingsHistoryResponse GetAlarmSettingsHistory(GetAlarmSettingsHistoryRequest request)
		{
			ISensorChannelGroupConfigData group = GetChannel(GetDevice(request.DeviceId), request.ChannelId).ChannelGroupConfigData;
			// Both bounds are converted once and shared by the min and max histories, so both
			// lists start at the same ValidFrom.
			DateTime start_time = ToStoreTime(request.StartTime);
			DateTime end_time = ToStoreTime(request.EndTime);
			return new GetAlarmSettingsHistoryResponse(
				GetAlarmHistory(group.AlarmMinValues, group.AlarmMin, start_time, end_time),
				GetAlarmHistory(group.AlarmMaxValues, group.AlarmMax, start_time, end_time),
				group.AlarmActive);
		}

		public GetLastValueTimeForDeviceResponse GetLastValueTimeForDevice(GetLastValueTimeForDeviceRequest request)
		{
			// Passed by ref, so the response carries whatever the data source leaves in it,
			// starting from MinValue.
			DateTime last_time = DateTime.MinValue;
			m_data_source.GetLastValueDateTimeForDevice(GetDevice(request.DeviceId), ref last_time);
			return new GetLastValueTimeForDeviceResponse(last_time);
		}

		/// <summary>
		/// The varying limits stored for the channel group (AlarmMinValues/AlarmMaxValues) over the
		/// range: first the limit in force at start_time (the last change before it, or the group's
		/// fixed limit when there is none), then each change within the range.
		/// </summary>
		private static SG3APIAlarmValue[] GetAlarmHistory(ISensorValueList alarm_values, double group_limit, DateTime start_time, DateTime end_time)
		{
			// Sorted by time here so that the in-force lookup and the range filter do not depend
			// on the store's order.
			List<ISensorValue> ordered = alarm_values.OrderBy(v => v.MeasureTime).ToList();
			// Uses <= so a change exactly at start_time counts as in force. The range filter below
			// uses > start_time, so that change is not listed twice.
			ISensorValue in_force = ordered.LastOrDefault(v => v.MeasureTime <= start_time);
			// Example: changes at 08:00 to 10, at 12:00 to 15 and at 18:00 to 20. A range from
			// 10:00 to 16:00 gives (10:00, 10) and (12:00, 15), while a range from 07:00 to 09:00
			// gives (07:00, group_limit) and (08:00, 10).
			List<SG3APIAlarmValue> history = new List<SG3APIAlarmValue>
			{
				new SG3APIAlarmValue { ValidFrom = start_time, Value = in_force != null ? in_force.Value : group_limit }
			};
			// A change exactly at end_time is included; later ones are dropped.
			history.AddRange(ordered.Where(v => v.MeasureTime > start_time && v.MeasureTime <= end_time)
				.Select(v => new SG3APIAlarmValue { ValidFrom = v.MeasureTime, Value = v.Value }));
			return history.ToArray();
		}

		private IDevice GetDevice(string device_id)
		{
			Guid device_guid;
			// A null or non-guid string skips the lookup and leaves device null, so it ends in the
			// same fault as an unknown guid.
			IDevice device = Guid.TryParse(device_id, out device_guid) ? m_data_source.GetDeviceBySG3Id(null, device_guid) : null;
			if (device == null)
			{
				ErrorLog.WriteLog("{0}.{1}(): unknown device id {2}", MethodBase.GetCurrentMethod().DeclaringType,
					MethodBase.GetCurrentMethod().Name, device_id);
				throw new FaultException(new FaultReason("unknown device id " + device_id), new FaultCode("Client"));
			}
			return device;
		}

		private static ISensorChannel GetChannel(IDevice device, string channel_id)
		{
			Guid channel_guid;
			ISensorChannel channel = null;
			if (Guid.TryParse(channel_id, out channel_guid))
			{
				// Looked up in the device's own sensor list, not in the data source; the first
				// channel with the guid wins.
				channel = device.SensorList.FirstOrDefault(c => c.SG3SensorId == channel_guid);
			}
			if (channel == null)
			{
				ErrorLog.WriteLog("{0}.{1}(): unknown channel id {2} of device {3}", MethodBase.GetCurrentMethod().DeclaringType,
					MethodBase.GetCurrentMethod().Name, channel_id, device.SG3DeviceId);
				throw new FaultException(new FaultReason("unknown channel id " + channel_id), new FaultCode("Client"));
			}
			return channel;
		}

		/// <summary>
		/// The store compares local times; a time sent without an offset counts as local.
		/// </summary>
		private static DateTime ToStoreTime(DateTime time)
		{
			// Only Utc is converted: in a zone one hour ahead, 12:00Z becomes 13:00, while Local
			// and Unspecified times pass through unchanged.
			return time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time;
		}

		/// <summary>
		/// T3000 is the handheld that the HandheldNG class covers (USBVidPidInfo); the other
		/// handhelds have no type of their own in the API.
		/// </summary>
		private static SG3APIDeviceTypeEnum GetAPIDeviceType(DeviceTypeEnum device_type)
		{
			// The three classic logger types all map to DataLogger, and a device type not listed
			// here becomes Unknown rather than Other.
			switch (device_type)
			{
				case DeviceTypeEnum.LoggerNGDevice:
					return SG3APIDeviceTypeEnum.NetworkLogger;
				case DeviceTypeEnum.LoggerDevice:
				case DeviceTypeEnum.Logger2CDevice:
				case DeviceTypeEnum.Logger4CDevice:
					return SG3APIDeviceTypeEnum.DataLogger;
				case DeviceTypeEnum.LoggerA1SdiDevice:
					return SG3APIDeviceTypeEnum.A1SDI;
				case DeviceTypeEnum.HandheldNGDevice:
					return SG3APIDeviceTypeEnum.T3000;
				case DeviceTypeEnum.OtherDevice:
				case DeviceTypeEnum.HandheldNGDeviceXp:
				case DeviceTypeEnum.HandheldNGDeviceXc:
					return SG3APIDeviceTypeEnum.Other;
				default:
					return SG3APIDeviceTypeEnum.Unknown;
			}
		}

		private static SG3APIValueTypeEnum GetAPIValueType(IValueTypeInfo value_type)
		{
			// A channel without value type info is treated as Invalid, which has no case and so
			// maps to Unknown.
			switch (value_type != null ? value_type.ValTypeEnum : ValueTypeEnum.Invalid)
			{
				case ValueTypeEnum.Min: return SG3APIValueTypeEnum.Min;
				case ValueTypeEnum.Max: return SG3APIValueTypeEnum.Max;
				case ValueTypeEnum.Avg: return SG3APIValueTypeEnum.Avg;
				case ValueTypeEnum.Act: return SG3APIValueTypeEnum.Act;
				case ValueTypeEnum.Sum: return SG3APIValueTypeEnum.Sum;
				case ValueTypeEnum.Vct: return SG3APIValueTypeEnum.Vct;
				case ValueTypeEnum.Mod: return SG3APIValueTypeEnum.Mod;
				default: return SG3APIValueTypeEnum.Unknown;
			}
		}
	}
}
