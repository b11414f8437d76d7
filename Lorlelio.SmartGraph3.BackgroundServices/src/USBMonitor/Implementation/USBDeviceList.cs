/*
 * Keeps the currently connected USB devices in a list and guards every add, remove and lookup made
 * through its own methods with one named critical section. A device added through AddDevice has
 * its connection's ConnectionClosed event wired to OnCloseConnection. When that connection closes,
 * the device is found again by its connection's destination address and removed, which also
 * unhooks the handler. Lookups return null when nothing matches, when the lock cannot be taken, or
 * when an exception is caught and logged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Lorlelio.Communication.Implementation;
using Lorlelio.Tools.Locking;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.USBMonitor.Implementation
{
    #region public class USBDeviceList : List<USBDevice>
    public class USBDeviceList : List<USBDevice>
    {
        #region public void AddDevice(USBDevice usb_device)
        /// <summary>
        /// The handler is hooked before the device enters the list, both under the lock. If the
        /// section cannot be taken, the call returns without adding anything and without any log
        /// entry. Exceptions are logged, not rethrown.
        /// </summary>
        public void AddDevice(USBDevice usb_device)
        {
            if (!m_critical_section.LockSection(MethodBase.GetCurrentMethod().Name))
                return;

            try
            {
                usb_device.USBConn.ConnectionClosed+=OnCloseConnection;
                Add(usb_device);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(@"{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                m_critical_section.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }

        }
        #endregion

        #region public void RemoveDevice(USBDevice usb_device)
        /// <summary>
        /// Unhooks the handler and then removes the entry. List.Remove drops only the first entry
        /// equal to usb_device, so a device added twice stays listed once.
        /// </summary>
        public void RemoveDevice(USBDevice usb_device)
        {

            if (!m_critical_section.LockSection(MethodBase.GetCurrentMethod().Name))
                return;

            try
            {
                usb_device.USBConn.ConnectionClosed-=OnCloseConnection;
                Remove(usb_device);
            }
            catch(Exception ex)
            {
                ErrorLog.WriteLog(@"{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                m_critical_section.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion

        #region public USBConnection GetConnectionForDevice(UInt64 device_specific_id)
        /// <summary>
        /// Returns the connection of the first device whose DeviceSpecificId equals the argument. A
        /// device whose id was read as 0, such as a blank one, is found by a query for 0.
        /// </summary>
        public USBConnection GetConnectionForDevice(UInt64 device_specific_id)
        {

            if (!m_critical_section.LockSection(MethodBase.GetCurrentMethod().Name))
                return null;

            try
            {
                foreach (USBDevice usb_device in this)
                {
                    if (usb_device.DeviceSpecificId.Equals(device_specific_id))
                    {
                        return usb_device.USBConn;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(@"{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return null;

            }
            finally
            {
                m_critical_section.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion

        #region public USBDevice GetDeviceByUSBPathName(string device_name)
        public USBDevice GetDeviceByUSBPathName(string device_name)
        {

            if (!m_critical_section.LockSection(MethodBase.GetCurrentMethod().Name))
                return null;

            try
            {
                foreach (USBDevice usb_device in this)
                {
                    // The comparison is ordinal in effect and case-sensitive, and it checks the
                    // path against Conn.DestinationAddress. The first match wins.
                    if (String.Compare(device_name, usb_device.Conn.DestinationAddress, StringComparison.InvariantCulture) == 0)
                    {
                        return usb_device;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(@"{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
            finally
            {
                m_critical_section.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion

        #region public void OnCloseConnection(object sender)
        /// <summary>
        /// Senders that are not USBConnection instances are ignored. The lookup and the removal
        /// each take and release the section on their own, so the list can change between the two
        /// calls.
        /// </summary>
        public void OnCloseConnection(object sender)
        {
            USBConnection usb_connection = sender as USBConnection;

            if (usb_connection == null)
                return;

            USBDevice usb_device = GetDeviceByUSBPathName(usb_connection.DestinationAddress);
            if(usb_device!=null)
            {
                RemoveDevice(usb_device);
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// This one section is shared by the four locking methods above. Members inherited from
        /// List&lt;USBDevice&gt;, such as Add, Count or enumeration by a caller, take no lock.
        /// </summary>
        private readonly CriticalSection m_critical_section = new CriticalSection(@"USBDeviceList", 5000, DebugFlags.DebugUSBDeviceListLocking);
        #endregion

    }
    #endregion
}
