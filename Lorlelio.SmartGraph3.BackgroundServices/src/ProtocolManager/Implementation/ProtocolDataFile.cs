using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.ProtocolManager.Implementation
{
    /// <summary>
    /// A protocol file is an XML document with a ProtocolEventList root holding one
    /// ProtocolEvent element per event, in the layout ProtocolEvent writes and reads itself.
    /// </summary>
    internal class ProtocolDataFile : IProtocolDataFile
    {
        /// <summary>
        /// Loads the file (or starts a new document), appends the event and saves it again. A
        /// file that cannot be loaded is renamed to "*_yyyyMMddHHmmss.error" and a new one begun.
        /// </summary>
        public bool AppendEvent(string file_name, IProtocolEvent evt)
        {
            try
            {
                var xml_dom = new XmlDocument();
                if (File.Exists(file_name))
                {
                    try
                    {
                        xml_dom.Load(file_name);
                    }
                    catch (XmlException exc)
                    {
                        string error_name = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_{1:yyyyMMddHHmmss}.error", file_name, DateTime.Now);
                        ErrorLog.WriteLog("{0}.{1}(): file {2} is corrupt, moved to {3} - {4}",
                                          MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name,
                                          file_name, error_name, exc.Message);
                        File.Move(file_name, error_name);
                        xml_dom = new XmlDocument();
                    }
                }
                if (xml_dom.DocumentElement == null)
                {
                    xml_dom.AppendChild(xml_dom.CreateXmlDeclaration("1.0", "utf-8", null));
                    xml_dom.AppendChild(xml_dom.CreateElement(ProtocolEvent.XML_TAG_PROTOCOL_EVENT_LIST));
                }
                if (!evt.WriteToXml(xml_dom))
                {
                    return false;
                }
                xml_dom.Save(file_name);
                return true;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception writing file {2} - {3}",
                                  MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name,
                                  file_name, exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Adds the events of the file whose time lies within start_date and end_date (both
        /// included, compared as the recorded clock time).
        /// </summary>
        public bool ReadProtocolEvents(string file_name, DateTime start_date, DateTime end_date, IList<IProtocolEvent> event_list)
        {
            try
            {
                using (var text_reader = new XmlTextReader(file_name))
                {
                    text_reader.WhitespaceHandling = WhitespaceHandling.None;
                    text_reader.MoveToContent();
                    while (!text_reader.EOF)
                    {
                        if (text_reader.NodeType == XmlNodeType.Element && text_reader.Name == ProtocolEvent.XML_TAG_PROTOCOL_EVENT)
                        {
                            IProtocolEvent evt = new ProtocolEvent(text_reader);
                            if (evt.EventDateTime >= start_date && evt.EventDateTime <= end_date)
                            {
                                event_list.Add(evt);
                            }
                        }
                        else
                        {
                            text_reader.Read();
                        }
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception reading file {2} - {3}",
                                  MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name,
                                  file_name, exc.ToString());
                return false;
            }
        }
    }
}
