/*
 * Saves and restores a device-bound display configuration as XML, nesting the base class's
 * settings inside its own element. WriteToXML writes the device id and device number before
 * delegating to the base writer. ReadFromXML reads them back in the same order, so the two methods
 * must stay in step. After a successful read, the display id is set to the device id. A static
 * comparer orders instances by device number.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Lorlelio.Tools.XML;
using Lorlelio.Tools.Logging;
using System.Xml.Serialization;
using System.Xml;
using Lorlelio.SmartGraph3.GUI.ConfigData;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.AppConfig.Model;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Implementation
{
    [Serializable()]
    public class DeviceDataDisplayConfigData : DataDisplayConfigData
    {
        private const string XML_TAG_DATA_DISPLAY_DEVICE_ID = "ViewDeviceId";
        private const string XML_TAG_DATA_DISPLAY_DEVICE_NR = "ViewDeviceNr";

        #region Fields and Properties

        public Guid DeviceId { get; set; }
        public UInt64 SG3DeviceNr { get; set; }

        #endregion Fields and Properties
        
        #region Construction

        public DeviceDataDisplayConfigData(
            Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model.IProtocolManager protocol_manager,
            IDiagramSettings diagram_settings,
            IAppSettings app_settings)
            : base(protocol_manager, diagram_settings, app_settings)
        {
        }

        /// <summary>
        /// Copy constructor: the base copies its own state, then the device id and number are
        /// copied from config_data.
        /// </summary>
        public DeviceDataDisplayConfigData(
            DeviceDataDisplayConfigData config_data,
            Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model.IProtocolManager protocol_manager,
            IDiagramSettings diagram_settings,
            Lorlelio.SmartGraph3.AppConfig.Model.IAppSettings app_settings)
            : base(config_data, protocol_manager, diagram_settings, app_settings)
        {
            this.DeviceId = config_data.DeviceId;
            this.SG3DeviceNr = config_data.SG3DeviceNr;
        }

        public override void WriteToXML(XmlWriter xml_text_writer)
        {
            try
            {
                xml_text_writer.WriteStartElement(XML_TAG_DEVICE_DATA_DISPLAY);
                xml_text_writer.WriteString("\n");

                // XmlConvert writes culture-independent text, which ReadFromXML parses back with
                // XmlConvert.ToGuid and ToUInt64.
                xml_text_writer.WriteElementString(XML_TAG_DATA_DISPLAY_DEVICE_ID, XmlConvert.ToString(this.DeviceId));
                xml_text_writer.WriteString("\n");

                xml_text_writer.WriteElementString(XML_TAG_DATA_DISPLAY_DEVICE_NR, XmlConvert.ToString(this.SG3DeviceNr));

                // Base settings are written inside the device element after the two device tags,
                // the order ReadFromXML expects.
                base.WriteToXML(xml_text_writer);

                xml_text_writer.WriteEndElement();
                xml_text_writer.WriteString("\n");
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog(
                    MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}",
                    e.ToString());
                // Besides logging, a config file error event naming ViewConfiguration.xml is
                // raised; the exception is not rethrown, so the method returns normally.
                this.m_protocol_manager.AddEvent(this.m_app_settings.Client, true,
                    Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation.ElementTypeEnum.UserView, System.Guid.Empty,
                    Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation.EventTypeEnum.ConfigFileError,
                    Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation.SG3ErrorCodeEnum.ErrorWritingFile,
                    "ViewConfiguration.xml",
                    e.Message, true, true);
            }
        }

        public override bool ReadFromXML(XmlReader xml_text_reader)
        {
            string s = "";
            bool ret = true;
            MyXmlFormatter formatter = new MyXmlFormatter();

            try
            {
                xml_text_reader.ReadStartElement(XML_TAG_DEVICE_DATA_DISPLAY);

                // When the id tag is not obtained, ret becomes false and the base read below is
                // skipped; the number tag is optional and leaves SG3DeviceNr unchanged when
                // GetXmlTag returns false.
                if(formatter.GetXmlTag(xml_text_reader, XML_TAG_DATA_DISPLAY_DEVICE_ID, ref s))
                {
                    this.DeviceId = XmlConvert.ToGuid(s);
                    ret = true;
                }
                else
                {
                    ret = false;
                }

                if(formatter.GetXmlTag(xml_text_reader, XML_TAG_DATA_DISPLAY_DEVICE_NR, ref s))
                {
                    this.SG3DeviceNr = XmlConvert.ToUInt64(s);
                }

                // base is called AFTER ID was read 
                if(ret && !base.ReadFromXML(xml_text_reader)) ret = false;

                // Only after both the id and the base read succeed is DataDisplayId overwritten
                // with the device id, replacing any value the base read set.
                if (ret) this.DataDisplayId = DeviceId;

                // plus endtag for nested elements 
                if (!formatter.ReadEndTag(xml_text_reader, XML_TAG_DEVICE_DATA_DISPLAY, XML_TAG_DEVICE_DATA_DISPLAY, XML_TAG_USER_DATA_DISPLAY))
                {
                    ret = false;
                }

                return ret;

            }
            catch (Exception e)
            {
                // After logging, the result is whatever ReadEndTag returns while it moves the
                // reader past the element's end tag.
                ErrorLog.WriteLog(
                    MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}",
                    e.ToString());

                // forward the EndTag und read forward 
                return formatter.ReadEndTag(xml_text_reader, XML_TAG_DEVICE_DATA_DISPLAY, XML_TAG_DEVICE_DATA_DISPLAY, XML_TAG_USER_DATA_DISPLAY);
            }
        }

        //
        // FUNCTIONS 
        //
        public static int CompareBySG3Nr(DeviceDataDisplayConfigData a, DeviceDataDisplayConfigData b)
        {
            // Returns 1 whenever exactly one argument is null and 0 when both are; otherwise
            // compares device numbers, e.g. 3 against 7 gives a negative value.
            if (a == null)
            {
                if (b != null)
                    return 1;
                else
                    return 0;
            }
            if (b == null)
                return 1;
            else
                return a.SG3DeviceNr.CompareTo(b.SG3DeviceNr);
        }
        #endregion
    }
}
