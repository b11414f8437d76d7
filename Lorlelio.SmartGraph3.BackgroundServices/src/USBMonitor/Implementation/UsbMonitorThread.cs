/*
 * Runs USB monitoring on a dedicated worker thread and gives other callers device lookups and
 * firmware-needed notices. StartUSBMonitorThread launches RunUSBMonitor. RunUSBMonitor repeatedly
 * builds a monitor, subscribes to its firmware event and blocks in its loop. It uses the
 * native-window variant when the IPC settings use the service and the form variant otherwise, and
 * rebuilds the monitor after a one-second pause until the application stops running. Firmware
 * notices store the reporting device as the single blank device and reach subscribers without it;
 * a caller claims that device's connection once by asking GetConnectionForDevice for id 0. One
 * critical section guards the current monitor and the blank device across threads.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;

using Lorlelio.Communication.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
using Lorlelio.SmartGraph3.BackgroundServices.USBMonitor.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.Tools.Locking;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.USBMonitor.Implementation
{
    /// <summary>
    /// Wrapper for USB device handling.
    /// Watches USB for port changes.
    /// </summary>
    public class UsbMonitorThread : IUsbMonitorThread, ISG3USBMonitor, IUSBMonitor, IIPCUSBMonitor
    {
        private readonly ISG3BackgroundServices m_sg3_background_services = null;
        private readonly IIPCSettings m_ipc_settings = null;

        /// <summary>
        /// Replaced by the worker thread on each pass of RunUSBMonitor and null between passes;
        /// other threads reach it through EndUSBMonitorThread and GetConnectionForDevice.
        /// </summary>
        private IUsbMonitor m_usb_monitor = null;

        private Thread m_usb_thread;

        /// <summary>
        /// Set only after Thread.Start returns, so lookups return null until then even if the
        /// worker is already running; the worker clears it when RunUSBMonitor ends.
        /// </summary>
        private bool m_thread_started = false;

        /// <summary>
        /// Taken on the worker thread during its first pass and kept for later passes, so every
        /// form-based monitor gets the same worker-thread dispatcher.
        /// </summary>
        private Dispatcher m_thread_dispatcher;

        private readonly CriticalSection m_critical_section = new CriticalSection("USBMonitorThread", 5000, DebugFlags.DebugUSBServerLocking);
        /// <summary>
        /// Mirrors every delegate added through NewDeviceNeedsFirmware so that the finalizer can
        /// remove them all.
        /// </summary>
        private readonly ArrayList m_new_device_needs_firmware_delegates = new ArrayList();

        private ISG3ServiceBase m_service_base = null;

        #region Constructor/Destructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public UsbMonitorThread(ISG3BackgroundServices sg3_background_services,
                                IIPCSettings ipc_settings)
        {
            m_ipc_settings = ipc_settings;
            m_sg3_background_services = sg3_background_services;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~UsbMonitorThread()
        {
            // Runs during finalization and detaches every subscriber still attached through
            // NewDeviceNeedsFirmware.
            ClearNewDeviceEvent();
        }

        #endregion

        /// <summary>
        /// Access to shared object
        /// <seealso cref="AppControl"/>
        /// </summary>
        private IAppControl AppControl
        {
            get { return AppCntl.Instance; }
        }

        /// <summary>
        /// Indicates if thread was started.
        /// </summary>
        public bool ThreadStarted
        {
            get { return m_thread_started; }
        }

        #region Functions for businesslayer

        /// <summary>
        /// Starts the thread.
        /// </summary>
        public void StartUSBMonitorThread()
        {
            StartUSBMonitorThread(null);
        }

        /// <summary>
        /// Starts the thread with service support.
        /// </summary>
        public void StartUSBMonitorThread(ISG3ServiceBase service_base)
        {
            // Assigned before the started check, so a repeated call still replaces the service
            // base that the worker uses the next time it builds a native-window monitor.
            m_service_base = service_base;

            if (m_thread_started)
            {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugMsg))
                {
                    ErrorLog.WriteLog("{0}.{1}(): already started !?", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);
                }
                return;
            }

            try
            {
                m_usb_thread = new Thread(new ThreadStart(RunUSBMonitor));
                m_usb_thread.Name = "USBMonitorThread";
                m_usb_thread.Start();
                m_thread_started = true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e.ToString());
                m_thread_started = false;
            }
        }

        /// <summary>
        /// Quits the USB monitor thread.
        /// </summary>
        public void EndUSBMonitorThread()
        {
            if (!m_critical_section.LockSection(MethodInfo.GetCurrentMethod().Name))
            {
                return;
            }

            try
            {
                // Stops only the monitor loop that is running now; while AppControl.KeepRunning
                // stays true, the outer loop in RunUSBMonitor builds a new monitor after its
                // pause.
                m_usb_monitor.EndMonitor();
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e.ToString());
            }
            finally
            {
                m_critical_section.ReleaseSection(MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Returns if device with specific device id is connected.
        /// </summary>
        /// <param name="device_specific_id"></param>
        /// <returns></returns>
        public bool GetDeviceIsConnected(UInt64 device_specific_id)
        {
            // For id 0 this takes the blank-device path, so a true result also clears the stored
            // blank device, and its connection is dropped here.
            return GetConnectionForDevice(device_specific_id) != null;
        }

        /// <summary>
        /// Returns the connection object for this device. 
        /// </summary>
        public IConnection GetConnectionForDevice(UInt64 device_specific_id)
        {
            // No lookup is tried before the worker has been started or after it has ended.
            if (!m_thread_started)
            {
                return null;
            }

            if (!m_critical_section.LockSection(MethodInfo.GetCurrentMethod().Name))
            {
                return null;
            }

            try
            {
                // Id 0 stands for the device reported as needing firmware and is handed out once:
                // the first caller gets its connection and later callers get null until a new
                // report arrives.
                if (device_specific_id == 0)
                {
                    if (m_blank_device != null)
                    {
                        // If Conn is not a USBConnection, null is returned, but the blank device
                        // is still cleared.
                        USBConnection tmp = m_blank_device.Conn as USBConnection;
                        m_blank_device = null;
                        return (tmp);
                    }
                    return (null);
                }

                // Any other id is looked up in the current monitor's device list.
                return m_usb_monitor.GetConnectionForDevice(device_specific_id);
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e.ToString());
                return null;
            }
            finally
            {
                m_critical_section.ReleaseSection(MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Callback for device list recognizing new connection but without correct firmware.
        /// </summary>
        private void OnNewDeviceNeedsFirmware(IUSBDevice device, INewDeviceNeedsFirmwareEventArguments ea)
        {
            // The device is kept here instead of passed on, because subscribers receive null as
            // device; they fetch the connection through GetConnectionForDevice with id 0. A newer
            // report replaces an unclaimed one, whose connection is closed.
            bool locked = m_critical_section.LockSection(MethodInfo.GetCurrentMethod().Name);
            // The swap goes ahead even when the lock could not be taken, so a report is not
            // dropped.
            IUSBDevice unclaimed = m_blank_device;
            m_blank_device = device;
            if (locked)
            {
                m_critical_section.ReleaseSection(MethodInfo.GetCurrentMethod().Name);
            }
            if (unclaimed != null && unclaimed != device)
            {
                // Closing happens after the lock is released; when the same device is reported
                // twice, its connection stays open.
                unclaimed.Conn.Close();
            }
            RaiseNewDeviceNeedsFirmwareEvent(ea);
        }

        /// <summary>
        /// Last device recognized without correct firmware.
        /// </summary>
        private IUSBDevice m_blank_device;
        #endregion

        #region Device Update Event Delegate for core thread starts a new update thread

        /// <summary>
        /// Delegates for new device with outdated firmware recognized.
        /// </summary>
        public event NewDeviceNeedsFirmwareEvent InternalNewDeviceNeedsFirmwareEvent;

        /// <summary>
        /// Add and remove keep the backing event and the delegate list in step; removing a delegate
        /// that was never added leaves both unchanged.
        /// </summary>
        public event NewDeviceNeedsFirmwareEvent NewDeviceNeedsFirmware
        {
            add
            {
                InternalNewDeviceNeedsFirmwareEvent += value;
                m_new_device_needs_firmware_delegates.Add(value);
            }
            remove
            {
                InternalNewDeviceNeedsFirmwareEvent -= value;
                m_new_device_needs_firmware_delegates.Remove(value);
            }
        }

        private void RaiseNewDeviceNeedsFirmwareEvent(INewDeviceNeedsFirmwareEventArguments ea)
        {
            if (InternalNewDeviceNeedsFirmwareEvent != null)
            {
                // Subscribers always receive null as the device; ea is passed through unchanged.
                InternalNewDeviceNeedsFirmwareEvent(null, ea);
            }
        }

        /// <summary>
        /// Removes all delegates.
        /// </summary>
        private void ClearNewDeviceEvent()
        {
            foreach (NewDeviceNeedsFirmwareEvent d in m_new_device_needs_firmware_delegates)
            {
                InternalNewDeviceNeedsFirmwareEvent -= d;
            }
            m_new_device_needs_firmware_delegates.Clear();
        }

        #endregion

        #region Internal functions

        /// <summary>
        /// The thread that runs the USB monitor.
        /// </summary>
        private void RunUSBMonitor()
        {
            try
            {
                // run monitor until stop signal as monitoring might crash
                while (AppControl.KeepRunning)
                {
                    if (m_thread_dispatcher == null)
                    {
                        m_thread_dispatcher = Dispatcher.CurrentDispatcher;
                    }

                    try
                    {
                        // Read again on every pass, so a change in this setting is picked up when
                        // the next monitor is built.
                        if (m_ipc_settings.UseService)
                        {
                            m_usb_monitor = new UsbMonitorNativeWindow(m_sg3_background_services, m_service_base);
                        }
                        else
                        {
                            m_usb_monitor = new UsbMonitorForm(m_sg3_background_services, m_thread_dispatcher);
                        }

                        // Subscribed before RunMonitorLoop, so firmware notices raised by the
                        // monitor's first scan already reach this object.
                        m_usb_monitor.NewDeviceNeedsFirmware += new NewDeviceNeedsFirmwareEvent(OnNewDeviceNeedsFirmware);

                        // Blocks until the monitor's loop returns, either after EndMonitor, when
                        // the application stops, or on an exception, which is logged below.
                        m_usb_monitor.RunMonitorLoop();
                    }
                    catch (Exception e)
                    {
                        ErrorLog.WriteLog("{0}.{1}() exception {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e.ToString());
                    }

                    if (m_usb_monitor != null)
                    {
                        // Detaching before the reference is dropped stops a finished monitor from
                        // forwarding further notices into this object.
                        m_usb_monitor.NewDeviceNeedsFirmware -= new NewDeviceNeedsFirmwareEvent(OnNewDeviceNeedsFirmware);
                    }

                    m_usb_monitor = null;

                    // a monitor that cannot start is retried after a pause, not at once
                    if (AppControl.KeepRunning)
                    {
                        // The pause is skipped once the application is stopping, so shutdown is
                        // not delayed.
                        Thread.Sleep(1000);
                    }
                } // while

                // Reached once AppControl.KeepRunning is false; clearing the flag makes
                // GetConnectionForDevice return null and lets StartUSBMonitorThread start a new
                // thread.
                m_thread_started = false;
            }
            catch (Exception e)
            {
                // A failure outside the per-monitor try, such as in the dispatcher lookup or the
                // pause, ends the thread without a restart.
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e.ToString());
                m_thread_started = false;
            }
        }

        #endregion
    }
}
