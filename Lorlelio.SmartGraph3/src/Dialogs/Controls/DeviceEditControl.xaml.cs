/*
 * Code-behind for the device edit user control, which only fills in the visible texts of its XAML
 * elements. The constructor builds the element tree and then calls SetLanguage. That method sets
 * each tab header, label, checkbox, radio button and button caption from TransLator.TransLate,
 * passing a key and a bracketed English text. SetLanguage is public and can be called again after
 * construction to reapply the texts.
 */
using System.Windows.Controls;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
    /// <summary>
    /// Interaction logic for DeviceEditControl.xaml
    /// </summary>
    public partial class DeviceEditControl : UserControl
    {
        public DeviceEditControl()
        {
            // InitializeComponent must run first, because until it does the mx_ element fields are
            // null and SetLanguage would throw a NullReferenceException.
            InitializeComponent();
            SetLanguage();
        }

        /// <summary>
        /// Every assignment is independent, so their order does not matter. Tab headers use Header,
        /// TextBlocks use Text, and checkboxes, radio buttons and buttons use Content.
        /// </summary>
        public void SetLanguage()
        {
            // Three of the tab headers are set here. The auto-poll and network tab headers are set
            // further down, next to their own fields.
            mx_tab_info.Header = TransLator.TransLate("DLG_DEVICE_CONFIG_TAB_INFO", "<information>");
            mx_tab_store_mode.Header = TransLator.TransLate("DLG_DEVICE_CONFIG_TAB_STORE_MODE", "<store mode>");
            mx_tab_preselection.Header = TransLator.TransLate("DLG_DEVICE_CONFIG_TAB_PRESELECTION", "<preselection>");

            // Labels for the fields that identify the device: its number, description, name and
            // type.
            mx_label_sg_device_nr.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_SG_DEV_NR", "<SmartGraph Nr:>");
            mx_label_device_description.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_DEVICE_DESCRIPTION", "<description:>");
            mx_label_device_name.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_DEVICE_NAME", "<name:>");
            mx_label_device_type.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_DEVICE_TYPE", "<type:>");

            // Labels for the device-specific id and the year/month/sequence field.
            mx_label_devicespecific_id.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_DEVICE_SPEC_ID", "<device-id:>");
            mx_label_yearmonthseq.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_YEARMONTHSEQ", "<year/month/no:>");

            // Labels for the version and build fields: software, part list, project, hardware,
            // EEPROM and circuit diagram revision, plus local altitude.
            mx_label_sw_ver.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_SW_VER", "<software version:>");
            mx_label_partslist.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_PARTLIST", "<part list:>");
            mx_label_project_no.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_PROJECT_NO", "<project:>");
            mx_label_hw_version.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_HW_VERSION", "<hardware-version:>");
            mx_label_ee_version.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_EE_VERSION", "<eeprom-version:>");
            mx_label_circuit_dgr.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_CIRCUIT_DIAGRAM_REV", "<circuit diagram>");
            mx_label_local_altitude.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_LOCAL_ALTITUDE", "<local altitude>");

            // These two checkboxes cover the device's own button and its alarm buzzer.
            mx_checkbox_device_button_disabled.Content= TransLator.TransLate("DLG_DEVICE_CONFIG_DEVICE_BUTTON_DISABLED", "<device button disabled>");
            mx_checkbox_device_speaker_disabled.Content= TransLator.TransLate("DLG_DEVICE_CONFIG_DEVICE_SPEAKER_DISABLED", "<device (alarm) buzzer disabled>");

            // Labels on the store mode tab for the sample interval, storage mode and store
            // interval.
            mx_label_sample_interval.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_SAMPLE_INTERVAL", "<sample interval:>");
            mx_label_storage_mode.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_STORAGE_MODE", "<storage mode:>");
            // Both labels use the same key, so they always show the same text.
            mx_label_storage_channels_1.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_STORAGE_CHANNELS", "<store value types:>");
            mx_label_storage_channels_2.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_STORAGE_CHANNELS", "<store value types:>");
            mx_label_store_interval.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_STORE_INTERVAL", "<store interval:>");
            // The two radio buttons choose between start/stop storage and circular (ring) storage.
            mx_rb_startstop.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_STARTSTOP", "<start/stop>");
            mx_rb_ringmode.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_RINGMODE", "<circular mode>");
            // Four checkboxes choose which value types are stored: average, maximum, minimum and
            // actual.
            mx_checkbox_avg.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_AVERAGE", "<average>");
            mx_checkbox_max.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_MAX", "<maximum>");
            mx_checkbox_min.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_MIN", "<minimum>");
            mx_checkbox_act.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_ACT", "<actual>");
            mx_button_sensor_active_config.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_SENSOR_ACTIVE_CONFIG", "<active channels>");

            // Label for the store capacity field.
            mx_label_store_capacity.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_STORE_CAPACITY", "<store capacity>");

            // The label and the checkbox use different keys, so the heading and the "sync clock
            // every" caption can differ.
            mx_label_sync_clock.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_SYNC_CLOCK", "<auto sync clock>");
            mx_checkbox_sync_clock.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_CHECK_SYNC_CLOCK", "<sync clock every>");

            // Texts on the preselection tab: the active checkbox and the date and time labels.
            mx_checkbox_presel_active.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_PRESEL_ACTIVE", "<preselection active>");
            mx_label_presel_date.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_PRESEL_DATE", "<date>");
            mx_label_presel_time.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_PRESEL_TIME", "<time>");

            // Caption of the checkbox that turns storing on.
            mx_checkbox_store_active.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_STORE_ACTIVE", "<store active>");

            // Auto-poll tab: the header, the active switch and the option to read stored data.
            mx_tab_auto_poll.Header = TransLator.TransLate("DLG_DEVICE_CONFIG_TAB_AUTO_POLL", "<auto-poll>");
            mx_checkbox_autopoll_active.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_AUTOPOLL_ACTIVE", "<auto-poll active>");
            mx_checkbox_autopoll_read_store.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_AUTOPOLL_READ_STORE", "<read stored data>");

            // Labels for the poll interval and the start and stop times of auto-polling.
            mx_label_autopoll_iv.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_AUTOPOLL_IV", "<poll interval>");
            mx_label_autopoll_start.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_AUTOPOLL_START", "<start>");
            mx_label_autopoll_end.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_AUTOPOLL_END", "<stop>");

            // Caption of the checkbox for using an IP connect address.
            mx_check_use_connect_addr.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_USE_CONNECT_ADDR", "<ip connect address>");

            mx_tab_network_config.Header = TransLator.TransLate("DLG_DEVICE_CONFIG_TAB_NETWORK", "<network>");

            // Heading for the IP configuration block on the network tab.
            mx_label_ip_config.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_IP_CONFIG", "<ip configuration>");

            // Caption of the checkbox that turns DHCP on.
            mx_checkbox_dhcp_active.Content = TransLator.TransLate("DLG_DEVICE_CONFIG_DHCP_ACTIVE", "<dhcp active>");

            // Labels for the static address fields: IP address, subnet mask and gateway.
            mx_label_ip_addr.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_IP_ADDR", "<ip address>");
            mx_label_subnet.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_SUBNET_MASK", "<subnet mask>");
            mx_label_gw.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_DEFAULT_GATEWAY", "<gateway>");

            // The port block has a heading plus three labels: the device's TCP and UDP ports and
            // the PC's UDP port.
            mx_label_ip_ports.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_IP_PORTS", "<ip ports>");
            mx_label_device_tcp_port.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_DEVICE_TCP_PORT", "<device tcp port>");
            mx_label_device_udp_port.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_DEVICE_UDP_PORT", "<device udp port>");
            mx_label_pc_udp_port.Text = TransLator.TransLate("DLG_DEVICE_CONFIG_PC_UDP_PORT", "<pc udp port>");
        }

    }

}
