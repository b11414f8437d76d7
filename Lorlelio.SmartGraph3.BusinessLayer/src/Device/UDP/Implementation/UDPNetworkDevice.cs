/*
 * Holds what a UDP scan learned about one network device and exposes it as bindable properties.
 * Each setter stores its field, then raises PropertyChanged for itself and for every computed
 * property that reads that field, so a bound view also refreshes the derived texts. The active
 * state comes from comparing LastIO with LastScanTime. The network settings are kept as a current
 * set and an edited set, and SetEditedValues resets the edited set from the current one. Three
 * flags track a configuration change request.
 */
using System;
using System.ComponentModel;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Implementation
{
    /// <summary>
    /// A device found by the UDP scan. It counts as active while its last answer (LastIO) is not
    /// older than the last scan.
    /// </summary>
    [Serializable]
    public class UDPNetworkDevice : IUDPNetworkDevice
    {
        /// <summary>
        /// The time of the last scan; together with m_last_io it decides DeviceIsActive.
        /// </summary>
        private DateTime m_last_scan_time;
        private DateTime m_last_io;
        private INetworkConfigAttributes m_current_network_config = new NetworkConfigAttributes();
        private INetworkConfigAttributes m_edited_network_config = new NetworkConfigAttributes();
        private bool m_is_new_device;
        private string m_device_name = "";
        private ulong m_mac_addr;
        private bool m_config_change_request_pending;
        private bool m_config_change_response_received;
        private bool m_config_change_successful;

        /// <summary>
        /// Bound views are not sent along when the device crosses remoting.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public UDPNetworkDevice(DateTime last_scan, DateTime last_io)
        {
            m_last_scan_time = last_scan;
            m_last_io = last_io;
        }

        /// <summary>
        /// The handler is copied to a local first, so a listener leaving between the null check and
        /// the calls cannot cause a call on null. With no listener, nothing is raised.
        /// </summary>
        private void NotifyPropertyChanged(params string[] property_names)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
                return;
            foreach (string property_name in property_names)
            {
                handler(this, new PropertyChangedEventArgs(property_name));
            }
        }

        public DateTime LastScanTime
        {
            get { return m_last_scan_time; }
            set
            {
                m_last_scan_time = value;
                // A new scan time can flip DeviceIsActive, so the active text and its tooltip are
                // announced as well.
                NotifyPropertyChanged("LastScanTime", "DeviceIsActive", "DeviceActiveString", "DeviceActiveToolTip");
            }
        }

        public bool DeviceIsActive
        {
            // Equal times count as active: an answer stamped exactly at the scan time is active,
            // while one stamped a tick earlier is not.
            get { return m_last_io.Ticks >= m_last_scan_time.Ticks; }
        }

        public string DeviceActiveString
        {
            get
            {
                return DeviceIsActive ? TransLator.TransLate("UDP_DEVICE_ACTIVE", "<active>")
                                      : TransLator.TransLate("UDP_DEVICE_INACTIVE", "<inactive>");
            }
        }

        public string DeviceActiveToolTip
        {
            get
            {
                return DeviceIsActive ? TransLator.TransLate("UDP_DEVICE_ACTIVE_TOOLTIP", "<device answered the last scan>")
                                      : TransLator.TransLate("UDP_DEVICE_INACTIVE_TOOLTIP", "<device did not answer the last scan>");
            }
        }

        public INetworkConfigAttributes CurrentNetworkConfig
        {
            get { return m_current_network_config; }
            set
            {
                m_current_network_config = value;
                // The IP text and the network tooltip read this object, so they are announced too.
                // Changes made inside the config object itself raise nothing here.
                NotifyPropertyChanged("CurrentNetworkConfig", "IpAddressString", "NetworkDeviceToolTip");
            }
        }

        public INetworkConfigAttributes EditedNetworkConfig
        {
            get { return m_edited_network_config; }
            set
            {
                m_edited_network_config = value;
                // Only the edited set itself is announced, because no computed property reads it.
                NotifyPropertyChanged("EditedNetworkConfig");
            }
        }

        public bool IsNewDevice
        {
            get { return m_is_new_device; }
            set
            {
                m_is_new_device = value;
                NotifyPropertyChanged("IsNewDevice", "DeviceNameToolTip");
            }
        }

        public string DeviceName
        {
            get { return m_device_name; }
            set
            {
                // Null is stored as empty, so DeviceNameToolTip and ToString never see null.
                m_device_name = value ?? "";
                NotifyPropertyChanged("DeviceName", "DeviceNameToolTip");
            }
        }

        public string DeviceNameToolTip
        {
            get
            {
                // A new device shows a fixed hint instead of its name.
                return m_is_new_device ? TransLator.TransLate("UDP_DEVICE_NEW", "<device not yet known to the program>")
                                       : m_device_name;
            }
        }

        public string NetworkDeviceToolTip
        {
            get { return string.Format("{0} {1}", MacAddrString, IpAddressString); }
        }

        public ulong MacAddr
        {
            get { return m_mac_addr; }
            set
            {
                m_mac_addr = value;
                NotifyPropertyChanged("MacAddr", "MacAddrString", "NetworkDeviceToolTip");
            }
        }

        /// <summary>
        /// The six bytes of the address, most significant first: 0x5345A26C3001 gives
        /// "53-45-A2-6C-30-01".
        /// </summary>
        public string MacAddrString
        {
            get
            {
                // BitConverter gives the bytes in machine order, so on a little-endian machine
                // bytes[0] is the lowest byte. Only bytes 0 to 5 are shown, which leaves out the
                // upper 16 bits of the value.
                byte[] bytes = BitConverter.GetBytes(m_mac_addr);
                return string.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}", bytes[5], bytes[4], bytes[3], bytes[2], bytes[1], bytes[0]);
            }
        }

        public string IpAddressString
        {
            get
            {
                // With no current config or no address, the text is empty instead of throwing.
                if (m_current_network_config == null || m_current_network_config.IpAddress == null)
                    return "";
                return m_current_network_config.IpAddress.ToString();
            }
        }

        public DateTime LastIO
        {
            get { return m_last_io; }
            set
            {
                m_last_io = value;
                // A new answer time changes the time texts and may make the device active, so all
                // of these are announced.
                NotifyPropertyChanged("LastIO", "LastIOString", "LastIOStringToolTip", "DeviceIsActive", "DeviceActiveString", "DeviceActiveToolTip");
            }
        }

        public string LastIOString
        {
            // DateTime.MinValue marks a device that has not answered yet and gives empty text.
            // Otherwise "T" shows only the long time, and the tooltip's "G" adds the date.
            get { return m_last_io == DateTime.MinValue ? "" : m_last_io.ToString("T"); }
        }

        public string LastIOStringToolTip
        {
            get { return m_last_io == DateTime.MinValue ? "" : m_last_io.ToString("G"); }
        }

        /// <summary>
        /// The three config-change flags are set independently, and each announces only itself
        /// because no computed property reads them.
        /// </summary>
        public bool ConfigChangeRequestPending
        {
            get { return m_config_change_request_pending; }
            set
            {
                m_config_change_request_pending = value;
                NotifyPropertyChanged("ConfigChangeRequestPending");
            }
        }

        public bool ConfigChangeResponseReceived
        {
            get { return m_config_change_response_received; }
            set
            {
                m_config_change_response_received = value;
                NotifyPropertyChanged("ConfigChangeResponseReceived");
            }
        }

        public bool ConfigChangeSuccessful
        {
            get { return m_config_change_successful; }
            set
            {
                m_config_change_successful = value;
                NotifyPropertyChanged("ConfigChangeSuccessful");
            }
        }

        /// <summary>
        /// The edited settings start again from a copy of the current ones.
        /// </summary>
        public void SetEditedValues()
        {
            // A missing current set is replaced by a new default one before cloning. The result
            // goes through the EditedNetworkConfig setter, so listeners are told.
            EditedNetworkConfig = (m_current_network_config ?? new NetworkConfigAttributes()).DeepClone();
        }

        public override string ToString()
        {
            // A device with no address set shows "00-00-00-00-00-00", and one with no IP shows an
            // empty IP part.
            return string.Format("{0} {1} {2}", m_device_name, MacAddrString, IpAddressString);
        }
    }
}
