/*
 * Keeps a queue of pending background events for each remote GUI client, keyed by client ID, so
 * that events can be fanned out to every client and later collected by polling. AddEvent appends
 * each event to every registered client's list. GetEventsForClient registers an unknown client on
 * its first poll, hands back the list it has built up and puts a fresh empty list in its place.
 * Each poll also stamps the client's last IO time, and before each fan-out any client idle for
 * more than five minutes is dropped. The public methods share one critical section, and an
 * exception inside the locked region is logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Implementation;
using Lorlelio.Tools.Locking;
using Lorlelio.Tools.Logging;
using ErrorLog = Lorlelio.Tools.Logging.ErrorLog;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model;
using Events = Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events;

namespace Lorlelio.SmartGraph3.Service.Remoting
{
    /// <summary>
    /// handling class for event queue - contains 1 list per remote client
    /// </summary>
    internal class SG3EventClientList
    {
        /// <summary>
        /// maximum inactivity time before removing a client from the list - 5 minutes
        /// </summary>
        private const long MAX_DELTA_TICKS = 5 * 60 * TimeSpan.TicksPerSecond;

        /// <summary>
        /// critical section
        /// </summary>
        private readonly CriticalSection m_critical_section_event_list = new CriticalSection("EventList", 1000, DebugFlags.DEBUG_ENABLE_LOGGING_LOCKING);

        /// <summary>
        /// dictionary which contains list for faster acces by client ID
        /// </summary>
        private readonly Dictionary<Guid, SG3EventClient> m_event_dictionary = new Dictionary<Guid, SG3EventClient>();

        /// <summary>
        /// removes a client ID from the dictionary
        /// </summary>
        /// <param name="client">client ID to be removed</param>
        public void RemoveClient(ISG3GuiClient client)
        {
            // This trace line is written only when lock-request logging is enabled, and it comes
            // before the lock attempt so that it appears even if locking fails.
            if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_ENABLE_LOGGING_LOCK_REQUESTS))
            {
                ErrorLog.WriteLog("{0}.{1}(): called - trying to lock",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name);
            }

            // If the section can't be obtained the method gives up and the client's entry stays in
            // place, because the dictionary is only touched while the lock is held.
            if (!m_critical_section_event_list.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                ErrorLog.WriteLog("{0}.{1}(): could not lock event list !",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name);
                return;
            }

            try
            {
                // Removing an ID that isn't registered is not treated as an error; it only writes
                // a log line, and that line is written whatever the debug flags are.
                if (m_event_dictionary.ContainsKey(client.ClientId))
                {
                    m_event_dictionary.Remove(client.ClientId);
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_ENABLE_EVENT_LOGGING))
                    {
                        ErrorLog.WriteLog("{0}.{1}(): - removed entry for client {2}",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name,
                            client.ClientId);
                    }
                }
                else
                {
                    ErrorLog.WriteLog("{0}.{1}(): no entry for client {2}",
                        MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name,
                        client.ClientId);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name,
                    ex.ToString());
            }
            finally
            {
                // The lock is released in finally, so it is freed after both normal completion and
                // a logged exception; the early return above comes before the try, so a release
                // only ever follows a successful lock.
                m_critical_section_event_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// returns all events for a given client
        /// </summary>
        /// <param name="client">client ID to be used</param>
        public IList<ISG3BackgroundEvent> GetEventsForClient(ISG3GuiClient client)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_ENABLE_LOGGING_LOCK_REQUESTS))
            {
                ErrorLog.WriteLog("{0}.{1}(): called - trying to lock",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name);
            }

            if (!m_critical_section_event_list.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                ErrorLog.WriteLog("{0}.{1}(): could not lock event list !",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name);

                // When the lock fails the caller gets an empty list, which looks the same as
                // having no events; anything already queued stays there until the next poll.
                return new List<ISG3BackgroundEvent>();
            }

            try
            {
                // A client is registered only by polling, and AddEvent delivers only to IDs
                // already in the dictionary, so events raised before a client's first poll are
                // never queued for it.
                if (!m_event_dictionary.ContainsKey(client.ClientId))
                {
                    m_event_dictionary.Add(client.ClientId, new SG3EventClient(client.ClientId));
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_ENABLE_EVENT_LOGGING))
                    {
                        ErrorLog.WriteLog("{0}.{1}(): - added entry for client {2}",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name,
                            client.ClientId);
                    }
                }
                // The list is swapped rather than copied and cleared, so the returned object is
                // cut off from the dictionary and later AddEvent calls go into the new list.
                // Example: with 3 events queued, this poll returns those 3; one later AddEvent
                // lands in the new list, and the next poll returns 1.
                IList<ISG3BackgroundEvent> result = m_event_dictionary[client.ClientId].EventList;
                m_event_dictionary[client.ClientId].EventList = new List<ISG3BackgroundEvent>();
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_ENABLE_EVENT_LOGGING))
                {
                    ErrorLog.WriteLog("{0}.{1}(): - {2} events in list for client {3}",
                        MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name,
                        result.Count,
                        client.ClientId);
                }

                // store time of IO to detect idle client
                m_event_dictionary[client.ClientId].LastIoTicks = DateTimeOffset.Now.Ticks;

                return result;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name,
                    ex.ToString());

                // An exception here gives the caller an empty list, the same result as a failed
                // lock.
                return new List<ISG3BackgroundEvent>();
            }
            finally
            {
                m_critical_section_event_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// checks for client timeout
        /// </summary>
        private void CheckClientTimeout()
        {
            // This method takes no lock of its own; it is called only from AddEvent, while the
            // section is already held.
            try
            {
                long delta = 0;
                // The current time is read once, so every client is measured against the same
                // instant.
                long now = DateTimeOffset.Now.Ticks;
                bool delete_item = false;
                // Removing an entry while a foreach over Keys is running would break the
                // enumerator. So each pass removes at most one entry, breaks out and starts again,
                // until a full pass removes nothing. Example: with 2 expired clients out of 5 it
                // takes 3 passes.
                do
                {
                    delete_item = false;
                    foreach(Guid guid in m_event_dictionary.Keys)
                    {
                        // GetEventsForClient stamps LastIoTicks in the same locked call that
                        // creates the entry, so every entry has a poll time. Example: a client
                        // that last polled 360 s ago has a delta of 3,600,000,000 ticks, which is
                        // over the limit of 3,000,000,000, so it is removed.
                        delta = now - m_event_dictionary[guid].LastIoTicks;
                        if (delta > MAX_DELTA_TICKS)
                        {
                            // Expiry is always logged, whatever the debug flags are, with the idle
                            // time shown as a TimeSpan.
                            ErrorLog.WriteLog("{0}.{1}(): last IO for client {2} was {3} - EXPIRED - removing entry",
                                MethodBase.GetCurrentMethod().DeclaringType,
                                MethodBase.GetCurrentMethod().Name,
                                guid,
                                new TimeSpan(delta));

                            m_event_dictionary.Remove(guid);
                            delete_item = true;
                            break;
                        }
                    }
                }
                while (delete_item);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name,
                    ex.ToString());
            }
        }

        /// <summary>
        /// adds an event for all registered clients
        /// </summary>
        /// <param name="evt">event to be sent to client</param>
        public void AddEvent(SG3BackgroundEvent evt)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_ENABLE_LOGGING_LOCK_REQUESTS))
            {
                ErrorLog.WriteLog("{0}.{1}(): called - trying to lock",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name);
            }

            if (!m_critical_section_event_list.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                ErrorLog.WriteLog("{0}.{1}(): could not lock event list !",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name);

                return;
            }

            try
            {
                // Idle clients are pruned only here, just before the fan-out; if no events arrive,
                // idle entries stay in the dictionary.
                CheckClientTimeout();

                // iterate through all clients
                foreach (Guid id in m_event_dictionary.Keys)
                {
                    // send event unconditional - client will toss away events for other robot pools
                    m_event_dictionary[id].EventList.Add(evt);
                    // Appending to a client's list changes only that list and not the dictionary,
                    // so the enumeration over Keys stays valid.
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_ENABLE_EVENT_LOGGING))
                    {
                        ErrorLog.WriteLog("{0}.{1}(): {2} event added for client {3}",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name,
                            evt.EventType,
                            id);
                    }
                }
            }
            catch (Exception ex)
            {
                // If an exception is thrown partway through the fan-out, it is logged and the
                // clients not yet reached don't get this event.
                ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name,
                    ex.ToString());
            }
            finally
            {
                // The lock is released in finally, as in the other public methods, whether the
                // fan-out finishes or stops on a logged exception.
                m_critical_section_event_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}
