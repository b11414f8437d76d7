/*
 * Holds the observable list of UDP network devices and wraps each of its six list methods in one
 * named critical section, so callers can clear, add, look up and time-stamp devices one at a time.
 * Each of these methods takes the section first and returns a neutral result (nothing, null or 0)
 * when it cannot. Exceptions are logged rather than thrown, and the section is released in
 * finally. Devices are matched by MacAddr.
 */
using System;
using System.Reflection;
using System.Collections.ObjectModel;
using Lorlelio.Tools.Locking;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Implementation
{
    [Serializable]
    public class UDPNetworkDeviceList : ObservableCollection<IUDPNetworkDevice>, IUDPNetworkDeviceList
    {
        public UDPNetworkDeviceList()
            : base()
        {

        }

        /// <summary>
        /// Every public method takes this section before touching the list
        /// and releases it in finally. The 5000 looks like the lock wait, so a caller blocked
        /// longer gets nothing done.
        /// </summary>
        private readonly CriticalSection m_critical_section = new CriticalSection("UDPNetworkDeviceList", 
            5000, DebugFlags.REPORT_CS_LOCK);


        public void ClearList()
        {
            // LockSection returns false when the section is not obtained. The method then leaves
            // before the try, so ReleaseSection is never called for a section it does not hold.
            if (!m_critical_section.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return;
            }
            try
            {
                // Clear raises the collection's reset notification, so CollectionChanged
                // subscribers run while the section is still held.
                Clear();
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
            }
            finally
            {
                m_critical_section.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        public void AddDevice(IUDPNetworkDevice device)
        {
            if (!m_critical_section.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return;
            }
            try
            {
                // There is no duplicate check. Adding a second device with an existing MacAddr
                // gives two entries, and GetDevice then returns the earlier one.
                Add(device);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
            }
            finally
            {
                m_critical_section.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Linear search returning the first device whose MacAddr matches. It returns null for no
        /// match, for a lock that was not obtained and for an exception, and callers cannot tell
        /// these cases apart.
        /// </summary>
        public IUDPNetworkDevice GetDevice(UInt64 mac_addr)
        {
            if (!m_critical_section.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return null;
            }
            try
            {
                foreach (IUDPNetworkDevice device in this)
                {
                    if (device.MacAddr == mac_addr)
                    {
                        return device;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
                return null;
            }
            finally
            {
                // The finally block runs after the return value is chosen in try or catch, so the
                // section is released before the caller receives the device.
                m_critical_section.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        public void UpdateLastIO(UInt64 mac_addr)
        {
            if (!m_critical_section.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return;
            }
            try
            {
                // Unlike GetDevice, this loop does not stop at the first match. Every device with
                // this MAC is stamped, and an unknown MAC changes nothing.
                foreach (IUDPNetworkDevice device in this)
                {
                    if (device.MacAddr == mac_addr)
                    {
                        // DateTime.Now is local time and is read once per matching device.
                        device.LastIO = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
            }
            finally
            {
                m_critical_section.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        public void UpdateLastScanTime(DateTime last_device_scan)
        {
            if (!m_critical_section.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return;
            }
            try
            {
                // Every device in the list gets the same scan time, whatever its MAC, and an empty
                // list is left unchanged.
                foreach (IUDPNetworkDevice device in this)
                {
                    device.LastScanTime = last_device_scan;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
            }
            finally
            {
                m_critical_section.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Counts while holding the critical section; returns 0 if the lock cannot be taken.
        /// </summary>
        public int GetNumNewDevices()
        {
            int retval = 0;
            if (!m_critical_section.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return retval;
            }
            try
            {
                foreach (var device in this)
                {
                    // Example: with three devices of which two report IsNewDevice, retval ends at
                    // 2.
                    if (device.IsNewDevice)
                    {
                        retval++;
                    }
                }
                return retval;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
                // Returns 0 rather than the partial count already held in retval, so a failed
                // count looks the same as a lock timeout.
                return 0;
            }
            finally
            {
                m_critical_section.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}
