/*
 * Declares one recorded protocol event: its client, time, error flag, user, element, event type,
 * notification and logging flags, and error texts. The element name and display text are built
 * from a given client and data source. The event can also write itself into an XML document and
 * report whether that succeeded.
 */
using System;
using System.Xml;

using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model
{
    public interface IProtocolEvent
    {
        bool WriteToXml(XmlDocument xml_dom);

        ISG3GuiClient Client { get; }
        DateTime EventDateTime { get; }
        DateTimeOffset EventDateTimeOffset { get; }
        bool IsError { get; }
        Guid UserId { get; }
        ISG3Element EventObject { get; }
        IProtocolEntryEventType EventType { get; }
        string EventTypeString { get; }
        bool NotifyUser { get; }
        string ErrorInfo { get; }
        string AdditionalObjectInfo { get; }
        string AdditionalErrorInfo { get; }
        string ElementTypeName { get; }
        string GetElementName(ISG3GuiClient client, IDataSource data_source);
        bool LogEvent { get; }
        String GetDisplayText(ISG3GuiClient client, IDataSource data_source);
        String ToString();
    }
}
