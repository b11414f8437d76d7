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
using Lorlelio.Tools.Locking;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BackgroundServices.USBMonitor.Implementation
{
    /// <summary>
    /// Implementation of USBMonitor in a native window
    /// </summary>
    internal class UsbMonitorNativeWindow : IUsbMonitor
    {
        /// <summary>
        /// Cleared only by EndMonitor; RunMonitorLoop checks it once per pass, so stopping can take
        /// up to about one second.
        /// </summary>
        private bool m_keep_running = true;

        private readonly ISG3BackgroundServices m_sg3_background_services = null;
        private readonly UsbMonitorCore m_usb_core = null;

        /// <summary>
        /// Guards m_device_list against concurrent access from GetConnectionForDevice callers; the
        /// 2000 passed here is the lock wait used by LockSection, and a failed lock makes callers
        /// give up rather than block.
        /// </summary>
        private readonly CriticalSection m_critical_section = new CriticalSection("USBDeviceList", 2000, DebugFlags.DebugUSBDeviceListLocking);

        /// <summary>
        /// Mirrors every handler added through NewDeviceNeedsFirmware so the finalizer can detach
        /// them all without knowing the subscribers.
        /// </summary>
        private readonly ArrayList m_new_device_needs_firmware_delegates = new ArrayList();
        private readonly USBDeviceList m_device_list = new USBDeviceList();

        private IntPtr Handle { get; set; }
        private readonly ISG3ServiceBase m_service_base = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public UsbMonitorNativeWindow(ISG3BackgroundServices sg3_background_services, ISG3ServiceBase service_base)
        {
            m_sg3_background_services = sg3_background_services;

            m_service_base = service_base;
            // without a service base (started with none) no handle receives device notices
            Handle = (service_base != null) ? service_base.SG3ServiceHandle : IntPtr.Zero;

            // The firmware handler is attached before the first scan, so a device found by that
            // scan can already raise the event.
            m_usb_core = new UsbMonitorCore(m_sg3_background_services, Handle, true);
            m_usb_core.NewDeviceNeedsFirmware += new NewDeviceNeedsFirmwareEvent(OnNewDeviceNeedsFirmware);
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~UsbMonitorNativeWindow()
        {
            // Detaches from the core first so no new notification arrives while the handler list
            // is being emptied.
            m_usb_core.NewDeviceNeedsFirmware -= new NewDeviceNeedsFirmwareEvent(OnNewDeviceNeedsFirmware);
            ClearNewDeviceNeedsFirmwareEvent();
        }

        /// <summary>
        /// Loop for USB monitor thread.
        /// </summary>
        public void RunMonitorLoop()
        {
            // read the devices before entering the device update loop, once this monitor's
            // firmware handlers are attached: a blank device found here is listed, so only this
            // scan reports it
            m_usb_core.ScanDevices(null, m_device_list, null);

            // One scan per second; the loop exits after EndMonitor clears the flag, when the
            // process shuts down (also if EndMonitor came before this monitor existed) or when
            // CheckDevices throws.
            while (m_keep_running && AppCntl.Instance.KeepRunning)
            {
                CheckDevices();
                Thread.Sleep(1000);
            }

            // the plugged-in devices' connections are closed, so their reader threads end
            foreach (USBDevice usb_device in m_device_list.ToArray())
            {
                DeleteDevice(usb_device);
            }
        }

        /// <summary>
        /// Reads devices from core and checks for changes. Updates device list.
        /// </summary>
        private void CheckDevices()
        {
            // Filled by the scan below; it is compared against m_device_list in both directions,
            // and a device counts as the same one when its DestinationAddress matches.
            USBDeviceList old_device_list = new USBDeviceList();

            m_usb_core.ScanDevices(null, old_device_list, m_device_list);

            // check new device list against old list
            foreach (USBDevice usb_device in old_device_list)
            {
                // Only devices whose path is not yet in m_device_list are added, so a device that
                // stays plugged in is added once.
                if (m_device_list.GetDeviceByUSBPathName(usb_device.USBConn.DestinationAddress) == null)
                {
                    if (Lorlelio.Tools.Logging.ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                    {
                        Lorlelio.Tools.Logging.ErrorLog.WriteLog("{0}.{1}(): adding new device to device list", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);
                    }

                    AddDevice(usb_device);
                }
            }

            // check old device list against new list and remove vanished devices
            bool loop;
            // Enumeration restarts after each deletion because DeleteDevice may change
            // m_device_list during the foreach. The loop ends only when a full pass finds no
            // device missing from the scan.
            do
            {
                loop = false;
                foreach (USBDevice usb_device in m_device_list)
                {
                    if (old_device_list.GetDeviceByUSBPathName(usb_device.USBConn.DestinationAddress) == null)
                    {
                        if (Lorlelio.Tools.Logging.ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                        {
                            Lorlelio.Tools.Logging.ErrorLog.WriteLog("{0}.{1}(): cosing a device connection to remove it from device list", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);
                        }

                        DeleteDevice(usb_device);
                        loop = true;
                        break;
                    }
                }
            } while (loop);
        }

        /// <summary>
        /// Adds device to list.
        /// </summary>
        /// <param name="device"></param>
        private void AddDevice(USBDevice device)
        {
            // If the lock times out the device is not added this pass. The next scan still sees it
            // as new and tries again.
            if (!m_critical_section.LockSection(MethodInfo.GetCurrentMethod().Name))
            {
                Lorlelio.Tools.Logging.ErrorLog.WriteLog("{0}.{1}(): could not lock section", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);
                return;
            }

            try
            {
                m_device_list.AddDevice(device);
            }
            catch (Exception e)
            {
                Lorlelio.Tools.Logging.ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e.ToString());
            }
            finally
            {
                m_critical_section.ReleaseSection(MethodInfo.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// Deletes one device from list.
        /// </summary>
        /// <param name="device"></param>
        private void DeleteDevice(USBDevice device)
        {
            if (!m_critical_section.LockSection(MethodInfo.GetCurrentMethod().Name))
            {
                Lorlelio.Tools.Logging.ErrorLog.WriteLog("{0}.{1}(): could not lock section", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);
                return;
            }

            // A failure while closing handles is logged and the lock is still released in finally.
            try
            {
                device.USBConn.CloseHandles();
            }
            catch (Exception e)
            {
                Lorlelio.Tools.Logging.ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e.ToString());
            }
            finally
            {
                m_critical_section.ReleaseSection(MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Breaks USB monitor thread loop.
        /// </summary>
        public void EndMonitor()
        {
            m_keep_running = false;
        }

        /// <summary>
        /// Callback for device list recognizing new connection but without correct firmware.
        /// </summary>
        private void OnNewDeviceNeedsFirmware(IUSBDevice device, INewDeviceNeedsFirmwareEventArguments ea)
        {
            RaiseNewDeviceNeedsFirmwareEvent(device, ea);
        }



        /// <summary>
        /// Delegates for new device with outdated firmware recognized.
        /// </summary>
        public event NewDeviceNeedsFirmwareEvent NewDeviceNeedsFirmware
        {
            // Both the event and the mirror list are updated so they stay in step; the same
            // handler added twice appears twice in both.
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

        private event NewDeviceNeedsFirmwareEvent InternalNewDeviceNeedsFirmwareEvent;

        private void RaiseNewDeviceNeedsFirmwareEvent(IUSBDevice device, INewDeviceNeedsFirmwareEventArguments ea)
        {
            // The check and the call read the event field separately, so a handler removed from
            // another thread between them can leave a null.
            if (InternalNewDeviceNeedsFirmwareEvent != null)
            {
                InternalNewDeviceNeedsFirmwareEvent(device, ea);
            }
        }

        /// <summary>
        /// Removes all delegates.
        /// </summary>
        private void ClearNewDeviceNeedsFirmwareEvent()
        {
            foreach (NewDeviceNeedsFirmwareEvent d in m_new_device_needs_firmware_delegates)
            {
                InternalNewDeviceNeedsFirmwareEvent -= d;
            }
            m_new_device_needs_firmware_delegates.Clear();
        }

        /// <summary>
        /// Returns the connection object for this device. 
        /// </summary>
        public USBConnection GetConnectionForDevice(UInt64 device_specific_id)
        {
            // Returns null both when the lock times out and when the lookup throws, so callers
            // cannot tell those cases from an unknown device.
            if (!m_critical_section.LockSection(MethodInfo.GetCurrentMethod().Name))
            {
                Lorlelio.Tools.Logging.ErrorLog.WriteLog("{0}.{1}(): could not lock section", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);
                return null;
            }

            try
            {
                return m_device_list.GetConnectionForDevice(device_specific_id);
            }
            catch (Exception e)
            {
                Lorlelio.Tools.Logging.ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e.ToString());
                return null;
            }
            finally
            {
                m_critical_section.ReleaseSection(MethodInfo.GetCurrentMethod().Name);
            }
        }
    }
}
