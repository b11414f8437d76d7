using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.DeviceManager.Implementation
{
    /// <summary>
    /// The automatic poll: a thread that, once a second, starts the poll of every device whose
    /// poll parameters (AutoPollActive, AutoPollStart + n * AutoPollInterval up to AutoPollEnd)
    /// make it due and that is not busy. It runs while the process keeps running and until
    /// StopDeviceManagerThread.
    /// </summary>
    public partial class SG3DeviceManager
    {
        private const int POLL_CHECK_MS = 1000;

        /// <summary>
        /// The device list is read again when the data store reports a device or poll change,
        /// and at the latest after this time.
        /// </summary>
        private static readonly TimeSpan DEVICE_LIST_MAX_AGE = TimeSpan.FromMinutes(1);

        /// <summary>
        /// An AutoResetEvent keeps a Set made while the thread is not waiting, so a change reported
        /// during StartDuePolls ends the next wait at once. Several Sets before one wait count as
        /// one.
        /// </summary>
        private readonly AutoResetEvent m_wake_event = new AutoResetEvent(false);
        private Thread m_thread;
        private volatile bool m_stop_thread;
        /// <summary>
        /// Starts true so that the first pass reads the device list.
        /// </summary>
        private volatile bool m_device_list_changed = true;
        private IDeviceList m_poll_devices;
        private DateTime m_poll_devices_read = DateTime.MinValue;

        /// <summary>
        /// Per device (SG3 id): the poll parameters the next poll time was worked out from, and
        /// that time.
        /// </summary>
        private readonly Dictionary<Guid, KeyValuePair<string, DateTime>> m_next_polls = new Dictionary<Guid, KeyValuePair<string, DateTime>>();

        public void StartDeviceManagerThread()
        {
            lock (m_lock)
            {
                // A second start while the thread lives does nothing, so OnDataChange is
                // subscribed once per running thread.
                if (m_thread != null && m_thread.IsAlive)
                {
                    return;
                }
                m_stop_thread = false;
                m_device_list_changed = true;
                DataSource.DataChangeEvent += OnDataChange;
                m_thread = new Thread(RunDeviceManagerThread);
                m_thread.Name = "DeviceManagerThread";
                m_thread.IsBackground = true;
                m_thread.Start();
            }
            ErrorLog.WriteLog("{0}.{1}(): started", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Ends the poll thread and tells the running actions to stop.
        /// </summary>
        public void StopDeviceManagerThread()
        {
            Thread thread;
            List<IDevice> working_devices;
            lock (m_lock)
            {
                m_stop_thread = true;
                thread = m_thread;
                m_thread = null;
                // Copied under the lock; AbortDeviceAction is then called outside it, so m_lock is
                // not held while the devices are called.
                working_devices = new List<IDevice>(m_busy_devices.Values);
                foreach (IDevice device in working_devices)
                {
                    m_abort_requests.Add(device.SG3DeviceId);
                }
            }
            foreach (IDevice device in working_devices)
            {
                device.AbortDeviceAction();
            }
            // Ends the thread's wait at once, so it sees m_stop_thread without waiting up to
            // POLL_CHECK_MS.
            m_wake_event.Set();
            if (thread != null)
            {
                // Only the call that took a running thread unsubscribes, so a second stop does not
                // unsubscribe twice. Action threads are background threads and are not waited for.
                DataSource.DataChangeEvent -= OnDataChange;
                if (!thread.Join(5000))
                {
                    ErrorLog.WriteLog("{0}.{1}(): thread does not end !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                }
            }
            ErrorLog.WriteLog("{0}.{1}(): stopped", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
        }

        private void OnDataChange(object sender, IDeviceDataChangeEventArgs e)
        {
            // New values for a device leave the poll list as it is. Every other change marks the
            // list to be read again and wakes the thread; null arguments are ignored.
            if (e != null && e.EventType != DeviceEventTypeEnum.EventTypeNewDataForDevice)
            {
                m_device_list_changed = true;
                m_wake_event.Set();
            }
        }

        private void RunDeviceManagerThread()
        {
            while (AppCntl.Instance.KeepRunning && !m_stop_thread)
            {
                try
                {
                    // A failing pass is logged and the loop goes on, so the polls continue.
                    StartDuePolls();
                }
                catch (Exception ex)
                {
                    ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
                }
                m_wake_event.WaitOne(POLL_CHECK_MS);
            }
            ErrorLog.WriteLog("{0}.{1}(): ends", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
        }

        private void StartDuePolls()
        {
            DateTime now = DateTime.Now;
            // The list is read again on the first pass, after a reported change, or once it is
            // older than DEVICE_LIST_MAX_AGE. The flag is cleared before the read, so a change
            // reported during the read causes another read on the next pass.
            if (m_device_list_changed || m_poll_devices == null || now - m_poll_devices_read > DEVICE_LIST_MAX_AGE)
            {
                m_device_list_changed = false;
                m_poll_devices = DataSource.GetAllDevices(null);
                m_poll_devices_read = now;
            }
            foreach (IDevice device in m_poll_devices)
            {
                // Checked per device so that a stop ends a long list early.
                if (m_stop_thread)
                {
                    return;
                }
                IDeviceConfigData config = device.ConfigData;
                // Devices without auto poll, or with device specific id 0, lose their plan. When
                // they are enabled again they get a fresh next poll time.
                if (!config.AutoPollActive || config.DeviceSpecificId == 0)
                {
                    lock (m_lock)
                    {
                        m_next_polls.Remove(device.SG3DeviceId);
                    }
                    continue;
                }
                // Key of the poll parameters. Any change of start, interval or end gives another
                // key, and the next poll time is worked out again.
                string poll_params = String.Format("{0}|{1}|{2}", config.AutoPollStart.Ticks, (int)config.AutoPollInterval, config.AutoPollEnd.Ticks);
                DateTime next_poll;
                lock (m_lock)
                {
                    KeyValuePair<string, DateTime> entry;
                    // A plan made on first sight, or after the parameters changed, starts from
                    // now. Slots already past are not polled, and a slot exactly at now is due at
                    // once.
                    if (!m_next_polls.TryGetValue(device.SG3DeviceId, out entry) || entry.Key != poll_params)
                    {
                        entry = new KeyValuePair<string, DateTime>(poll_params, NextPollTime(config, now));
                        m_next_polls[device.SG3DeviceId] = entry;
                    }
                    next_poll = entry.Value;
                    // Not due yet, so the entry stays as it is. Once a slot is due, the plan moves
                    // on before the action starts. The new plan is worked out from now plus one
                    // tick, so the slot just taken, which may equal now, is not due again on the
                    // next pass.
                    if (next_poll > now)
                    {
                        continue;
                    }
                    // the following slot; a poll still running when it comes makes that slot pass
                    m_next_polls[device.SG3DeviceId] = new KeyValuePair<string, DateTime>(poll_params, NextPollTime(config, now.AddTicks(1)));
                }
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDeviceManager))
                {
                    ErrorLog.WriteLog("{0}.{1}(): poll of {2} due at {3}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, device, next_poll);
                }
                // quiet_if_busy is true, so a device busy with another action is skipped without
                // an event. The poll parameters are null, so DoGetData takes them from the
                // device's own configuration.
                StartDeviceAction(null, device, false, false, true, "AutoPoll",
                                  (dev, connection) => DoGetData(null, dev, connection, null, false));
            }
        }

        /// <summary>
        /// The first poll slot (AutoPollStart + n * AutoPollInterval) at or after time, or
        /// DateTime.MaxValue past AutoPollEnd or without an interval.
        /// </summary>
        private static DateTime NextPollTime(IDeviceConfigData config, DateTime time)
        {
            // AutoPollInterval is in seconds; 600 s gives 6,000,000,000 ticks. Zero or less means
            // no poll.
            long interval = (long)config.AutoPollInterval * TimeSpan.TicksPerSecond;
            if (interval <= 0)
            {
                return DateTime.MaxValue;
            }
            DateTime next_poll = config.AutoPollStart;
            if (time > next_poll)
            {
                // Rounds up, giving the first slot at or after time. For example, start 08:00,
                // interval 600 s and time 08:25 give 25 / 10 = 2.5, so 3 slots and 08:30. Time
                // 08:20 gives exactly 2 slots and 08:20 itself.
                long slots = ((time - next_poll).Ticks + interval - 1) / interval;
                // Keeps AddTicks from passing DateTime.MaxValue, where it would throw
                // ArgumentOutOfRangeException. Such a slot counts as never.
                if (slots > (DateTime.MaxValue - next_poll).Ticks / interval)
                {
                    return DateTime.MaxValue;
                }
                next_poll = next_poll.AddTicks(slots * interval);
            }
            // A time before AutoPollStart gives AutoPollStart itself. The end is inclusive, so a
            // slot equal to AutoPollEnd is still polled.
            return next_poll > config.AutoPollEnd ? DateTime.MaxValue : next_poll;
        }

        /// <summary>
        /// The next automatic poll of the device, DateTime.MinValue when none is planned.
        /// </summary>
        private DateTime GetNextPollTime(Guid device_id)
        {
            lock (m_lock)
            {
                KeyValuePair<string, DateTime> entry;
                // A plan with no slot left (DateTime.MaxValue) is reported like no plan at all, as
                // DateTime.MinValue.
                if (m_next_polls.TryGetValue(device_id, out entry) && entry.Value != DateTime.MaxValue)
                {
                    return entry.Value;
                }
                return DateTime.MinValue;
            }
        }
    }
}
