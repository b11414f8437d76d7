/*
 * Wraps the inherited data-display configuration in its own XML element for user-defined displays.
 * Writing emits the start tag, lets the base class write the body and then closes the element.
 * Reading consumes the same start tag, lets the base class parse the body and then checks the
 * closing tag. Write failures are logged and reported to the protocol manager as a file-writing
 * error event rather than rethrown. Read failures are logged, and the end-tag check is still run
 * so the caller gets a result instead of an exception.
 */
using System;
using System.Xml;
using Lorlelio.Tools.XML;
using System.Reflection;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Implementation
{
    [Serializable]
    public class UserDataDisplayConfigData : DataDisplayConfigData
    {
        #region constructors

        public UserDataDisplayConfigData(IProtocolManager protocol_manager, IDiagramSettings diagram_settings, IAppSettings app_settings) :
            base(protocol_manager, diagram_settings, app_settings)
        {
        }

        public UserDataDisplayConfigData(UserDataDisplayConfigData config_data, IProtocolManager protocol_manager, IDiagramSettings diagram_settings, IAppSettings app_settings) :
            base(config_data, protocol_manager, diagram_settings, app_settings)
        {
        }

        #endregion constructors

        public override void WriteToXML(XmlWriter xml_text_writer)
        {
            try
            {
                xml_text_writer.WriteStartElement(XML_TAG_USER_DATA_DISPLAY);
                // The newline is written as text content, so it becomes part of the element's text
                // and puts the base class's output on its own line in the file.
                xml_text_writer.WriteString("\n");

                base.WriteToXML(xml_text_writer);

                xml_text_writer.WriteEndElement();
                xml_text_writer.WriteString("\n");
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
                // The event is tagged as a user view with an empty element id, and names the
                // configuration file as the failing target.
                m_protocol_manager.AddEvent(m_app_settings.Client, true, ElementTypeEnum.UserView, Guid.Empty, EventTypeEnum.Exception,
                    SG3ErrorCodeEnum.ErrorWritingFile, "ViewConfiguration.xml", ex.Message, true, true);
            }
        }

        #region read data from XML

        public override bool ReadFromXML(XmlReader xml_text_reader)
        {
            bool ret_val = true;

            MyXmlFormatter my_xml_formatter = new MyXmlFormatter();

            try
            {
                xml_text_reader.ReadStartElement(XML_TAG_USER_DATA_DISPLAY);

                // A failing base read only clears the result, and the end-tag check below still
                // runs, so a bad body does not skip the closing-tag handling.
                if (!base.ReadFromXML(xml_text_reader))
                {
                    ret_val = false;
                }

                if (!my_xml_formatter.ReadEndTag(xml_text_reader, XML_TAG_USER_DATA_DISPLAY, XML_TAG_USER_DATA_DISPLAY, XML_TAG_DEVICE_DATA_DISPLAY))
                {
                    ret_val = false;
                }

                return ret_val;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
                // After an exception the return value is whatever ReadEndTag reports, so a read
                // that threw partway can still return true.
                return my_xml_formatter.ReadEndTag(xml_text_reader, XML_TAG_USER_DATA_DISPLAY, XML_TAG_USER_DATA_DISPLAY, XML_TAG_DEVICE_DATA_DISPLAY);
            }
        }

        #endregion read data from XML
    }
}
