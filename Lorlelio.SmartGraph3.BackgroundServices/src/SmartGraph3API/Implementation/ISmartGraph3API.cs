using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Xml.Serialization;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BackgroundServices.SmartGraph3API.Implementation
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
    public enum SG3APIDeviceTypeEnum
    {
        NetworkLogger,
        DataLogger,
        A1SDI,
        T3000,
        Other,
		Unknown
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.graphservice.example/SmartGraph3API/APIV01/")]
	public enum SG3APIValueTypeEnum
	{
		Min,
		Max,
		Avg,
		Act,
		Sum,
		Vct,
		Mod,
		Unknown
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.graphservice.example/SmartGraph3API/APIV01/", ConfigurationName="ISmartGraph3API")]
    public interface ISmartGraph3API
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://www.graphservice.example/SmartGraph3API/APIV01/GetDeviceList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="DeviceIdentification")]
		GetDeviceListResponse GetDeviceList(GetDeviceListRequest request);

		[System.ServiceModel.OperationContractAttribute(Action = "http://www.graphservice.example/SmartGraph3API/APIV01/GetDeviceInformation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="DeviceInformation")]
        GetDeviceInformationResponse GetDeviceInformation(GetDeviceInformationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.graphservice.example/SmartGraph3API/APIV01/GetMeasureValues", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="SensorValues")]
        GetMeasureValuesResponse GetMeasureValues(GetMeasureValuesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.graphservice.example/SmartGraph3API/APIV01/GetAlarmSettingsHistory", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="AlarmMinValue")]
        GetAlarmSettingsHistoryResponse GetAlarmSettingsHistory(GetAlarmSettingsHistoryRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.graphservice.example/SmartGraph3API/APIV01/GetLastValueTimeForDevice", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="DeviceLastValueTime")]
        GetLastValueTimeForDeviceResponse GetLastValueTimeForDevice(GetLastValueTimeForDeviceRequest request);
    }
}
