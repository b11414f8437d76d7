using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Lorlelio.SmartGraph3.BackgroundServices.SmartGraph3API.Implementation
{
	// The messages of ISmartGraph3API: document/literal bare (the contract names each response's
	// single part with [return: MessageParameter]), serialized by the XmlSerializer in the
	// contract's namespace. Devices and channels are named by their SG3 guid as a string; times
	// are the local measure times as the data store keeps them.
	// A body member also carries [XmlElement]/[XmlArray] with the namespace: Mono's serializer
	// leaves the part element unqualified without it.

	[GeneratedCode("System.Xml", "4.0.30319.33440")]
	[Serializable]
	[XmlType(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
	public partial class SG3APIDeviceIdentification
	{
		[XmlElement(Order = 0)]
		public string DeviceId { get; set; }

		[XmlElement(Order = 1)]
		public string DeviceName { get; set; }

		[XmlElement(Order = 2)]
		public SG3APIDeviceTypeEnum DeviceType { get; set; }

		/// <summary>
		/// The device's own id (serial number), as the device reports it.
		/// </summary>
		[XmlElement(Order = 3)]
		public ulong SerialNumber { get; set; }
	}

	[GeneratedCode("System.Xml", "4.0.30319.33440")]
	[Serializable]
	[XmlType(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
	public partial class SG3APIChannelInformation
	{
		[XmlElement(Order = 0)]
		public string ChannelId { get; set; }

		[XmlElement(Order = 1)]
		public ushort ChannelNr { get; set; }

		[XmlElement(Order = 2)]
		public string ChannelName { get; set; }

		[XmlElement(Order = 3)]
		public string SensorType { get; set; }

		[XmlElement(Order = 4)]
		public string Unit { get; set; }

		[XmlElement(Order = 5)]
		public SG3APIValueTypeEnum ValueType { get; set; }

		[XmlElement(Order = 6)]
		public bool IsActive { get; set; }

		[XmlElement(Order = 7)]
		public double ValMin { get; set; }

		[XmlElement(Order = 8)]
		public double ValMax { get; set; }
	}

	[GeneratedCode("System.Xml", "4.0.30319.33440")]
	[Serializable]
	[XmlType(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
	public partial class SG3APIDeviceInformation
	{
		[XmlElement(Order = 0)]
		public string DeviceId { get; set; }

		[XmlElement(Order = 1)]
		public string DeviceName { get; set; }

		[XmlElement(Order = 2)]
		public string DeviceDescription { get; set; }

		[XmlElement(Order = 3)]
		public SG3APIDeviceTypeEnum DeviceType { get; set; }

		[XmlElement(Order = 4)]
		public string TypeDescription { get; set; }

		[XmlElement(Order = 5)]
		public ulong SerialNumber { get; set; }

		[XmlArray(Order = 6)]
		[XmlArrayItem("Channel", IsNullable = false)]
		public SG3APIChannelInformation[] Channels { get; set; }
	}

	[GeneratedCode("System.Xml", "4.0.30319.33440")]
	[Serializable]
	[XmlType(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
	public partial class SG3APISensorValue
	{
		[XmlElement(Order = 0)]
		public DateTime MeasureTime { get; set; }

		[XmlElement(Order = 1)]
		public double Value { get; set; }

		[XmlElement(Order = 2)]
		public bool IsValid { get; set; }

		[XmlElement(Order = 3)]
		public byte ErrorCode { get; set; }
	}

	/// <summary>
	/// An alarm limit and the time from which it applies.
	/// </summary>
	[GeneratedCode("System.Xml", "4.0.30319.33440")]
	[Serializable]
	[XmlType(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
	public partial class SG3APIAlarmValue
	{
		[XmlElement(Order = 0)]
		public DateTime ValidFrom { get; set; }

		[XmlElement(Order = 1)]
		public double Value { get; set; }
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(IsWrapped = false)]
	public partial class GetDeviceListRequest
	{
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(IsWrapped = false)]
	public partial class GetDeviceListResponse
	{
		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 0)]
		[XmlArray(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		[XmlArrayItem("Device", IsNullable = false)]
		public SG3APIDeviceIdentification[] DeviceIdentification;

		public GetDeviceListResponse()
		{
		}

		public GetDeviceListResponse(SG3APIDeviceIdentification[] DeviceIdentification)
		{
			this.DeviceIdentification = DeviceIdentification;
		}
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(IsWrapped = false)]
	public partial class GetDeviceInformationRequest
	{
		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 0)]
		[XmlElement(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		public string DeviceId;

		public GetDeviceInformationRequest()
		{
		}

		public GetDeviceInformationRequest(string DeviceId)
		{
			this.DeviceId = DeviceId;
		}
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(IsWrapped = false)]
	public partial class GetDeviceInformationResponse
	{
		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 0)]
		[XmlElement(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		public SG3APIDeviceInformation DeviceInformation;

		public GetDeviceInformationResponse()
		{
		}

		public GetDeviceInformationResponse(SG3APIDeviceInformation DeviceInformation)
		{
			this.DeviceInformation = DeviceInformation;
		}
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(IsWrapped = false)]
	public partial class GetMeasureValuesRequest
	{
		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 0)]
		[XmlElement(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		public string DeviceId;

		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 1)]
		[XmlElement(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		public string ChannelId;

		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 2)]
		[XmlElement(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		public DateTime StartTime;

		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 3)]
		[XmlElement(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		public DateTime EndTime;

		public GetMeasureValuesRequest()
		{
		}

		public GetMeasureValuesRequest(string DeviceId, string ChannelId, DateTime StartTime, DateTime EndTime)
		{
			this.DeviceId = DeviceId;
			this.ChannelId = ChannelId;
			this.StartTime = StartTime;
			this.EndTime = EndTime;
		}
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(IsWrapped = false)]
	public partial class GetMeasureValuesResponse
	{
		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 0)]
		[XmlArray(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		[XmlArrayItem("SensorValue", IsNullable = false)]
		public SG3APISensorValue[] SensorValues;

		public GetMeasureValuesResponse()
		{
		}

		public GetMeasureValuesResponse(SG3APISensorValue[] SensorValues)
		{
			this.SensorValues = SensorValues;
		}
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(IsWrapped = false)]
	public partial class GetAlarmSettingsHistoryRequest
	{
		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 0)]
		[XmlElement(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		public string DeviceId;

		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 1)]
		[XmlElement(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		public string ChannelId;

		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 2)]
		[XmlElement(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		public DateTime StartTime;

		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 3)]
		[XmlElement(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		public DateTime EndTime;

		public GetAlarmSettingsHistoryRequest()
		{
		}

		public GetAlarmSettingsHistoryRequest(string DeviceId, string ChannelId, DateTime StartTime, DateTime EndTime)
		{
			this.DeviceId = DeviceId;
			this.ChannelId = ChannelId;
			this.StartTime = StartTime;
			this.EndTime = EndTime;
		}
	}

	/// <summary>
	/// Each list starts with the limit in force at the start of the range, followed by the changes
	/// within the range.
	/// </summary>
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(IsWrapped = false)]
	public partial class GetAlarmSettingsHistoryResponse
	{
		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 0)]
		[XmlArray(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		[XmlArrayItem("AlarmValue", IsNullable = false)]
		public SG3APIAlarmValue[] AlarmMinValue;

		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 1)]
		[XmlArray(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		[XmlArrayItem("AlarmValue", IsNullable = false)]
		public SG3APIAlarmValue[] AlarmMaxValue;

		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 2)]
		[XmlElement(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		public bool AlarmActive;

		public GetAlarmSettingsHistoryResponse()
		{
		}

		public GetAlarmSettingsHistoryResponse(SG3APIAlarmValue[] AlarmMinValue, SG3APIAlarmValue[] AlarmMaxValue, bool AlarmActive)
		{
			this.AlarmMinValue = AlarmMinValue;
			this.AlarmMaxValue = AlarmMaxValue;
			this.AlarmActive = AlarmActive;
		}
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(IsWrapped = false)]
	public partial class GetLastValueTimeForDeviceRequest
	{
		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 0)]
		[XmlElement(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		public string DeviceId;

		public GetLastValueTimeForDeviceRequest()
		{
		}

		public GetLastValueTimeForDeviceRequest(string DeviceId)
		{
			this.DeviceId = DeviceId;
		}
	}

	/// <summary>
	/// DateTime.MinValue when the device has no values yet.
	/// </summary>
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[MessageContract(IsWrapped = false)]
	public partial class GetLastValueTimeForDeviceResponse
	{
		[MessageBodyMember(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/", Order = 0)]
		[XmlElement(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
		public DateTime DeviceLastValueTime;

		public GetLastValueTimeForDeviceResponse()
		{
		}

		public GetLastValueTimeForDeviceResponse(DateTime DeviceLastValueTime)
		{
			this.DeviceLastValueTime = DeviceLastValueTime;
		}
	}
}
