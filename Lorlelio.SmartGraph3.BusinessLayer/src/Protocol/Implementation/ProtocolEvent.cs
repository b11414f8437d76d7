/*
 * Records one protocol (log) event, such as an error or action on a device, channel or other
 * element, and moves it to and from XML. An event is either built at runtime with the current
 * local time, or rebuilt from a ProtocolEvent element that WriteToXml wrote earlier. Both paths
 * give a non-null client, and the XML path always gives non-null element, event type and info
 * strings. GetElementName and GetDisplayText look up current device and channel names through an
 * IDataSource to produce readable text. NotifyUser and LogEvent are not written to XML, so a
 * loaded event reports false for both.
 */
using System;
using System.Xml;
using System.Reflection;
using Lorlelio.Tools.XML;
using Lorlelio.Tools.Translator;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation
{
    /// <summary>
    /// class ProtocolEvent
    /// </summary>
    [Serializable]
    public class ProtocolEvent : IProtocolEvent
    {
        /// <summary>
        /// The list tag is public because WriteToXml appends each event under a ProtocolEventList
        /// node that the caller must already have created in the document.
        /// </summary>
        public const string XML_TAG_PROTOCOL_EVENT_LIST = "ProtocolEventList";
        public const string XML_TAG_PROTOCOL_EVENT = "ProtocolEvent";
        private const string XML_TAG_EVENT_DATETIME = "EventDateTime";
        private const string XML_TAG_IS_ERROR = "IsError";
        private const string XML_TAG_USERID = "UserId";
        private const string XML_TAG_ELEMENT_TYPE = "EventElementType";
        private const string XML_TAG_ELEMENT_ID = "EventElementId";
        private const string XML_TAG_EVENT_TYPE = "EventType";
        private const string XML_TAG_ADD_ELEMENT_INFO = "AdditionalElementInfo";
        private const string XML_TAG_ERROR_INFO = "ErrorInfo";
        private const string XML_TAG_ADD_ERROR_INFO = "AdditionalErrorInfo";
        private const string XML_TAG_MACHINE_NAME = "MachineName";

        private readonly SG3Element m_event_object;
        private readonly IProtocolEntryEventType m_event_type;
        private DateTimeOffset m_event_datetime;
        /// <summary>
        /// Readonly and only assigned in the runtime constructor, so this and m_log_event are false
        /// for every event loaded from XML.
        /// </summary>
        private readonly bool m_notify_user;
        private readonly SG3ErrorCodeEnum m_sg3_error_code;
        private readonly bool m_log_event;
        private readonly bool m_is_error;
        private readonly Guid m_user_id = Guid.Empty;
        private readonly ISG3GuiClient m_client;
        private readonly string m_additional_object_info = "";
        private readonly string m_additional_error_info = "";
        /// <summary>
        /// Defaults to the local machine for runtime events. The XML constructor overwrites it with
        /// the stored name, or with "" when the tag is absent.
        /// </summary>
        private readonly string m_machine_name = Environment.MachineName;

        /// <summary>
        /// constructor for create at runtime
        /// </summary>
        public ProtocolEvent(ISG3GuiClient client,  bool is_error, SG3Element event_object, ProtocolEntryEventType event_type, SG3ErrorCodeEnum sg3_error_code, string additional_obj_info, string additional_error_info, bool notify_user, bool log_event)
        {
            m_is_error = is_error;
            // A null client is replaced by a placeholder with empty client and user ids, so Client
            // and UserId are never null for a runtime event.
            if (client != null)
            {
                m_user_id = client.UserId;
                m_client = client;
            }
            else
            {
                m_client = new SG3GuiClient(false);
                m_user_id = Guid.Empty;
                m_client.UserId = Guid.Empty;
            }
            m_event_object = event_object;
            m_additional_object_info = additional_obj_info;
            m_additional_error_info = additional_error_info;
            m_event_type = event_type;
            // DateTime.Now has Local kind, so the offset is the machine's current UTC offset.
            // WriteToXml serialises the offset with the value.
            m_event_datetime = new DateTimeOffset(DateTime.Now);
            m_notify_user = notify_user;
            m_sg3_error_code = sg3_error_code;
            m_log_event = log_event;
       }

         /// <summary>
        /// constructor for load file
        /// </summary>
        /// <param name="text_reader"></param>
        public ProtocolEvent(XmlTextReader text_reader)
        {
            string result_tag = "";
            MyXmlFormatter my_xml_utils = new MyXmlFormatter();

            // The tags below are read in the same order WriteToXml writes them, because
            // XmlTextReader only moves forward through the element.
            text_reader.ReadStartElement(XML_TAG_PROTOCOL_EVENT);
            if (my_xml_utils.GetXmlTag(text_reader, XML_TAG_EVENT_DATETIME, ref result_tag))
            {
                // The RoundtripKind parse keeps the DateTimeKind of the stored text. The cast then
                // uses a zero offset for UTC values and the local offset for other kinds.
                m_event_datetime = (DateTimeOffset)XmlConvert.ToDateTime(result_tag, XmlDateTimeSerializationMode.RoundtripKind);
            }
            else
            {
                // The timestamp is the only mandatory tag. A missing one aborts loading with a
                // translated error that names the tag.
                throw new SmartGraphException(TransLator.TransLate("ERROR_XML_TAG_NOT_FOUND", "<xml tag not found>"), XML_TAG_EVENT_DATETIME);
            }
            // When IsError is absent the readonly field keeps its default of false.
            if (my_xml_utils.GetXmlTag(text_reader, XML_TAG_IS_ERROR, ref result_tag))
            {
                m_is_error = XmlConvert.ToBoolean(result_tag);
            }
            if (my_xml_utils.GetXmlTag(text_reader, XML_TAG_USERID, ref result_tag))
            {
                m_user_id = Guid.Parse(result_tag);
            }
            else
            {
                m_user_id = Guid.Empty;
            }
            // Loaded events get a fresh placeholder client that carries only the stored user id.
            m_client = new SG3GuiClient(false);
            m_client.UserId = m_user_id;
            if (my_xml_utils.GetXmlTag(text_reader, XML_TAG_MACHINE_NAME, ref result_tag))
            {
                m_machine_name = result_tag;
            }
            else
            {
                m_machine_name = "";
            }
            SG3ElementType event_element_type;
            if (my_xml_utils.GetXmlTag(text_reader, XML_TAG_ELEMENT_TYPE, ref result_tag))
            {
                // Stored numbers outside ElementTypeEnum fall back to Unknown. For example, a
                // value not defined in the enum yields an Unknown element instead of an invalid
                // cast value. Non-numeric text makes Int32.Parse throw, and nothing here catches
                // it.
                int type = Int32.Parse(result_tag);
                if (Enum.IsDefined(typeof(ElementTypeEnum), type))
                {
                    event_element_type = new SG3ElementType((ElementTypeEnum)type);
                }
                else
                {
                    event_element_type = new SG3ElementType(ElementTypeEnum.Unknown);
                }
            }
            else
            {
                event_element_type = new SG3ElementType(ElementTypeEnum.Unknown);
            }
            // A missing id becomes Guid.Empty, but a malformed one makes Guid.Parse throw out of
            // the constructor.
            Guid event_element_id;
            if (my_xml_utils.GetXmlTag(text_reader, XML_TAG_ELEMENT_ID, ref result_tag))
            {
                event_element_id = Guid.Parse(result_tag);
            }
            else
            {
                event_element_id = Guid.Empty;
            }
            m_event_object = new SG3Element(event_element_type, event_element_id);
            if (my_xml_utils.GetXmlTag(text_reader, XML_TAG_EVENT_TYPE, ref result_tag))
            {
                int type = Int32.Parse(result_tag);
                if (Enum.IsDefined(typeof(EventTypeEnum), type))
                {
                    m_event_type = new ProtocolEntryEventType((EventTypeEnum)type);
                }
                else
                {
                    m_event_type = new ProtocolEntryEventType(EventTypeEnum.Unknown);
                }
            }
            else
            {
                m_event_type = new ProtocolEntryEventType(EventTypeEnum.Unknown);
            }
            // The ErrorInfo tag holds the numeric SG3ErrorCodeEnum value, not the description text
            // that the ErrorInfo property returns.
            if (my_xml_utils.GetXmlTag(text_reader, XML_TAG_ERROR_INFO, ref result_tag))
            {
                int type = Int32.Parse(result_tag);
                if (Enum.IsDefined(typeof(SG3ErrorCodeEnum), type))
                {
                    m_sg3_error_code = (SG3ErrorCodeEnum)type;
                }
                else
                {
                    m_sg3_error_code = SG3ErrorCodeEnum.Unknown;
                }
            }
            else
            {
                m_sg3_error_code = SG3ErrorCodeEnum.Unknown;
            }
            // Writing omits empty additional info, so a missing tag here means "", and null never
            // survives a round trip.
            if (my_xml_utils.GetXmlTag(text_reader, XML_TAG_ADD_ELEMENT_INFO, ref result_tag))
            {
                m_additional_object_info = result_tag;
            }
            else
            {
                m_additional_object_info = "";
            }
            if (my_xml_utils.GetXmlTag(text_reader, XML_TAG_ADD_ERROR_INFO, ref result_tag))
            {
                m_additional_error_info = result_tag;
            }
            else
            {
                m_additional_error_info = "";
            }
            // This consumes the closing ProtocolEvent tag, which leaves the reader positioned for
            // the next event in the list.
            text_reader.ReadEndElement();
        }
        /// <summary>
        /// Write protocol event to xml
        /// </summary>
        /// <param name="xml_dom"></param>
        public bool WriteToXml(XmlDocument xml_dom)
        {
            MyXmlFormatter my_xml_utils = new MyXmlFormatter();

            try
            {
                // This is an XPath lookup from the document node, so it only matches a document
                // element named ProtocolEventList.
                XmlNode root = xml_dom.SelectSingleNode(XML_TAG_PROTOCOL_EVENT_LIST);
                XmlElement xml_element = xml_dom.CreateElement(XML_TAG_PROTOCOL_EVENT);
                // The element is filled in before the root check. If the root is missing, the
                // finished element is simply dropped.
                my_xml_utils.AddXmlElement(xml_dom, xml_element, XML_TAG_EVENT_DATETIME, XmlConvert.ToString(EventDateTimeOffset));
                my_xml_utils.AddXmlElement(xml_dom, xml_element, XML_TAG_IS_ERROR, XmlConvert.ToString(IsError));
                my_xml_utils.AddXmlElement(xml_dom, xml_element, XML_TAG_USERID, XmlConvert.ToString(UserId));
                my_xml_utils.AddXmlElement(xml_dom, xml_element, XML_TAG_MACHINE_NAME, m_machine_name);
                my_xml_utils.AddXmlElement(xml_dom, xml_element, XML_TAG_ELEMENT_TYPE, XmlConvert.ToString((Int32)EventObject.ElementType.ElementType));
                my_xml_utils.AddXmlElement(xml_dom, xml_element, XML_TAG_ELEMENT_ID, XmlConvert.ToString(EventObject.ElementId));
                my_xml_utils.AddXmlElement(xml_dom, xml_element, XML_TAG_EVENT_TYPE, XmlConvert.ToString((Int32)EventType.EventType));
                my_xml_utils.AddXmlElement(xml_dom, xml_element, XML_TAG_ERROR_INFO, XmlConvert.ToString((Int32)m_sg3_error_code));
                // Optional tags are written only when non-empty, which matches the defaults used
                // when loading.
                if (AdditionalObjectInfo != null && AdditionalObjectInfo.Length > 0)
                {
                    my_xml_utils.AddXmlElement(xml_dom, xml_element, XML_TAG_ADD_ELEMENT_INFO, AdditionalObjectInfo);
                }
                if (AdditionalErrorInfo != null && AdditionalErrorInfo.Length > 0)
                {
                    my_xml_utils.AddXmlElement(xml_dom, xml_element, XML_TAG_ADD_ERROR_INFO, AdditionalErrorInfo);
                }
                // A missing root is logged and reported as false, not thrown, just like any
                // exception below.
                if (root == null)
                {
                    ErrorLog.WriteLog("{0}.{1}(): no root node !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                    return false;
                }
                else
                {
                    root.AppendChild(xml_element);
                    return true;
                }
            }
            catch (Exception exception)
            {
                Lorlelio.Tools.Logging.ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exception.ToString());
                return false;
            }
        }

        public ISG3GuiClient Client
        {
            get { return m_client; }
        }
        public DateTime EventDateTime
        {
            // This drops the offset and gives the clock time as it was recorded, so events from
            // machines in other time zones are not normalised.
            get { return m_event_datetime.DateTime; }
        }
        public DateTimeOffset EventDateTimeOffset
        {
            get { return m_event_datetime; }
        }
        public bool IsError
        {
            get { return m_is_error; }
        }
        public Guid UserId
        {
            get { return m_user_id; }
        }
        public ISG3Element EventObject
        {
            get { return m_event_object; }
        }

        public IProtocolEntryEventType EventType
        {
            get { return m_event_type; }
        }

        public string EventTypeString
        {
            get { return m_event_type.Description; }
        }

        public bool NotifyUser
        {
            get { return m_notify_user; }
        }

        /// <summary>
        /// This returns a description of the stored error code, while WriteToXml stores the code
        /// number itself.
        /// </summary>
        public string ErrorInfo
        {
            get { return SG3Error.Description(m_sg3_error_code); }
        }

        public string AdditionalObjectInfo
        {
            get { return m_additional_object_info; }
        }

        public string AdditionalErrorInfo
        {
            get { return m_additional_error_info; }
        }

        public string ElementTypeName
        {
            get { return EventObject.ElementType.Description; }
        }

        /// <summary>
        /// This builds a display name from live data-source lookups plus AdditionalObjectInfo. It
        /// only looks up devices and sensor channels; other element types start from an empty name.
        /// </summary>
        public string GetElementName(ISG3GuiClient client, IDataSource data_source)
        {
            IDevice device = null;
            ISensorChannel channel = null;

            string additional_obj_info = "";
            switch (EventObject.ElementType.ElementType)
            {
                case ElementTypeEnum.Device:
                    device = data_source.GetDeviceBySG3Id(client, EventObject.ElementId);
                    if (device != null)
                    {
                        additional_obj_info = device.DeviceDisplayDescription;
                    }
                    else
                    {
                        additional_obj_info = "";
                    }
                    break;
                case ElementTypeEnum.SensorChannel:
                    // The channel lookup also fills in its owning device through the ref argument.
                    // A channel without a found device gives no name, and a device alone gives
                    // only the device description.
                    channel = data_source.GetChannelAndDeviceBySG3ChannelId(client, EventObject.ElementId, ref device);
                    if (device != null)
                    {
                        additional_obj_info = device.DeviceDisplayDescription;
                        if (channel != null)
                        {
                            additional_obj_info += " - ";
                            additional_obj_info += channel.SensorDisplayDescription;
                        }
                    }
                    else
                    {
                        additional_obj_info = "";
                    }
                    break;
                case ElementTypeEnum.System:
                case ElementTypeEnum.UserView:
                case ElementTypeEnum.Alarm:
                case ElementTypeEnum.User:
                default:
                    additional_obj_info = "";
                    break;
            }
            // The stored info is appended in brackets, or used alone when the lookup gave nothing.
            // For example, device "D1" with info "X" gives "D1 [X]". Info starting with the
            // \\?\hid prefix is shown as "USB", which gives "D1 [USB]".
            if (AdditionalObjectInfo != null)
            {
                if (AdditionalObjectInfo.Length > 0)
                {
                    if (AdditionalObjectInfo.StartsWith(@"\\?\hid"))
                    {
                        if (additional_obj_info.Length > 0)
                        {
                            additional_obj_info += String.Format(" [{0}]", "USB");
                        }
                        else
                        {
                            additional_obj_info = "USB";
                        }
                    }
                    else
                    {
                        if (additional_obj_info.Length > 0)
                        {
                            additional_obj_info += String.Format(" [{0}]", AdditionalObjectInfo);
                        }
                        else
                        {
                            additional_obj_info = AdditionalObjectInfo;
                        }
                    }
                }
            }
            else
            {
                // A null AdditionalObjectInfo clears the result, even when a device or channel
                // name was found above.
                additional_obj_info = "";
            }
            return additional_obj_info;
        }

        public string GetDisplayText(ISG3GuiClient client, IDataSource data_source)
        {
            // The output is the element name, event type description, error description, and the
            // additional error info in parentheses. An empty additional error still leaves "()" at
            // the end.
            return String.Format("{0} {1} {2} ({3})", GetElementName(client, data_source), EventType.Description, ErrorInfo, AdditionalErrorInfo);
        }
        public bool LogEvent
        {
            get { return m_log_event; }
        }
      	/// <summary>
      	/// This is for logging and diagnostics. EventObject and EventType are formatted through
      	/// their own ToString, and the machine name and LogEvent are left out.
      	/// </summary>
      	public override string ToString()
        {
            return String.Format(" EventDateTime: [{0}] UserID: [{1}] EventObject: [{2}] AdditionalObjectInfo: [{3}] EvtType: [{4}] ErrorInfo [{5}] AdditionalErrorInfo: [{6}] NotifyUser: [{7}]",
                EventDateTime, UserId, EventObject, AdditionalObjectInfo, EventType, ErrorInfo, AdditionalErrorInfo, NotifyUser);
        }
    }
}
