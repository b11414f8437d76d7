/*
 * Records the engine's events: AddEvent builds a ProtocolEvent, appends it to the day file for its
 * own timestamp while holding a file critical section, and then raises ProtocolEventAdded outside
 * that lock. GetProtocolEntries takes the same critical section, so within this instance a read
 * never runs alongside an append. It picks day files by the date in their names and leaves the
 * exact time filtering to ProtocolDataFile. The protocol path is read from the engine's
 * BackgroundSettings on every access, so those settings must be set before the first event is
 * written or read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.Tools.Locking;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.ProtocolManager.Implementation
{
    /// <summary>
    /// The engine's protocol (event log): each event is raised to the listeners and, when it is
    /// to be logged, appended to the day file "Protocol_yyyyMMdd.xml" under the protocol path.
    /// </summary>
    public class SG3ProtocolManager : ISG3ProtocolManager
    {
        private const string FILE_PREFIX = "Protocol_";
        private const string FILE_EXTENSION = ".xml";

        private readonly ISG3BackgroundServices m_sg3_background_services;
        private readonly IProtocolDataFile m_data_file = new ProtocolDataFile();
        /// <summary>
        /// Guards all writes and reads of the day files. LockSection can fail; AddEvent then logs
        /// the event text and skips the write, and GetProtocolEntries returns false.
        /// </summary>
        private readonly CriticalSection m_critical_section_file = new CriticalSection("ProtocolFile", 10000,
            DebugFlags.DebugProtocolFile);

        public SG3ProtocolManager(ISG3BackgroundServices sg3_background_services)
        {
            m_sg3_background_services = sg3_background_services;
        }

        public event ProtocolEventDelegate ProtocolEventAdded;

        /// <summary>
        /// Read on every call, so a changed protocol path is used from the next event on.
        /// </summary>
        private string ProtocolPath
        {
            get
            {
                string path = m_sg3_background_services.BackgroundSettings.ProgramSettings.ProtocolPath;
                // The trailing backslash lets GetFileName concatenate without a separator, so
                // "D:\Log" becomes "D:\Log\". A null path throws here and is caught by the calling
                // method.
                if (!path.EndsWith(@"\"))
                {
                    path = path + @"\";
                }
                return path;
            }
        }

        public void AddEvent(ISG3GuiClient client, bool is_error, ElementTypeEnum element_type, Guid element_id,
            EventTypeEnum event_type, SG3ErrorCodeEnum sg3_error_code, string additional_object_info,
            string additional_error_text, bool notify_user, bool log_event = true)
        {
            IProtocolEvent evt = new ProtocolEvent(client, is_error,
                new SG3Element(new SG3ElementType(element_type), element_id),
                new ProtocolEntryEventType(event_type), sg3_error_code, additional_object_info,
                additional_error_text, notify_user, log_event);

            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugProtocol))
            {
                ErrorLog.WriteLog("{0}.{1}(): {2}", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, evt.ToString());
            }
            // With log_event false, no file is touched, but the event is still built, debug-logged
            // and raised to the listeners.
            if (log_event)
            {
                if (m_critical_section_file.LockSection(MethodBase.GetCurrentMethod().Name))
                {
                    try
                    {
                        string path = ProtocolPath;
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        // The file is chosen by the event's own time, not by the time of writing.
                        // The boolean returned by AppendEvent is ignored, because AppendEvent logs
                        // its own failures.
                        m_data_file.AppendEvent(GetFileName(path, evt.EventDateTime), evt);
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType,
                                          MethodBase.GetCurrentMethod().Name, exc.ToString());
                    }
                    finally
                    {
                        m_critical_section_file.ReleaseSection(MethodBase.GetCurrentMethod().Name);
                    }
                }
                else
                {
                    ErrorLog.WriteLog("{0}.{1}(): error locking protocol file - event not written: {2}",
                                      MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name,
                                      evt.ToString());
                }
            }
            // The listeners are told after the file is written and outside the lock; a failing
            // listener is only logged.
            try
            {
                // The handlers run synchronously on the caller's thread. If one throws, the
                // handlers after it in the invocation list are not called.
                ProtocolEventAdded?.Invoke(this, evt);
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception in event handler {2}", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, exc.ToString());
            }
        }

        /// <summary>
        /// Reads the day files from start_date's day to end_date's day and returns their events
        /// within the range, oldest first.
        /// </summary>
        public bool GetProtocolEntries(DateTime start_date, DateTime end_date, ref List<IProtocolEvent> evt_list)
        {
            // A null list is replaced, and the new list reaches the caller through ref.
            if (evt_list == null)
            {
                evt_list = new List<IProtocolEvent>();
            }
            if (!m_critical_section_file.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return false;
            }
            try
            {
                var path = new DirectoryInfo(ProtocolPath);
                if (!path.Exists)
                {
                    // A missing folder means nothing has been logged yet, so the call succeeds
                    // with no events added.
                    return true;
                }
                // Keyed by day, so files are read oldest first. Each date maps to exactly one file
                // name, so Add does not meet duplicate keys.
                var files = new SortedList<DateTime, string>();
                foreach (FileInfo fi in path.GetFiles(FILE_PREFIX + "*" + FILE_EXTENSION))
                {
                    DateTime day;
                    string date_part = Path.GetFileNameWithoutExtension(fi.Name).Substring(FILE_PREFIX.Length);
                    // Only names whose remainder parses exactly as yyyyMMdd count; other files
                    // matching the pattern are skipped. Days are compared without their time, so
                    // with start_date at 14:00 on day D the file for D is still read, and
                    // ReadProtocolEvents drops its events before 14:00.
                    if (DateTime.TryParseExact(date_part, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day) &&
                        day >= start_date.Date && day <= end_date.Date)
                    {
                        files.Add(day, fi.FullName);
                    }
                }
                // A failing file does not stop the loop, but the result becomes false. Events read
                // from that file before the failure stay in read_list.
                bool ok = true;
                var read_list = new List<IProtocolEvent>();
                foreach (string file_name in files.Values)
                {
                    ok &= m_data_file.ReadProtocolEvents(file_name, start_date, end_date, read_list);
                }
                // The caller's list is extended only after the loop finishes, so an exception in
                // the loop leaves evt_list untouched.
                evt_list.AddRange(read_list);
                return ok;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType,
                                  MethodBase.GetCurrentMethod().Name, exc.ToString());
                return false;
            }
            finally
            {
                m_critical_section_file.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        private static string GetFileName(string path, DateTime event_time)
        {
            // Invariant culture keeps the date digits in the file name independent of the
            // machine's locale, which lets GetProtocolEntries parse them back.
            return String.Format(CultureInfo.InvariantCulture, "{0}{1}{2:yyyyMMdd}{3}", path, FILE_PREFIX, event_time, FILE_EXTENSION);
        }
    }
}
