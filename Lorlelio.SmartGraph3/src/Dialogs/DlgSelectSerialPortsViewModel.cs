/*
 * Builds the list for the serial port selection dialog. On construction, it reads the port names
 * present on the machine and sorts them. Each one becomes an available entry, marked as configured
 * if the configuration knows its name. Configured ports not present on the machine are then
 * appended as unavailable. The list is exposed as SerialConnections, and the OK command, built on
 * the same configuration, applies the user's changes when it gets that list back.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs
{
    public class DlgSelectSerialPortsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public CommandConfigureSerialPortsOk PortConfigOkCommand
        {
            get { return m_port_config_ok_command; }
            set { m_port_config_ok_command = value; }
        }

        #region constructors

        public DlgSelectSerialPortsViewModel(ISerialPortConfig serial_port_config)
        {
            try
            {
                m_serial_port_config = serial_port_config;
                m_port_config_ok_command = new CommandConfigureSerialPortsOk(m_serial_port_config);

                // m_port_names is filled by its field initializer, which runs before this
                // constructor body; for example, {"COM10","COM2","COM1"} sorts to COM1, COM2,
                // COM10 because length is compared first.
                Array.Sort(m_port_names, new PortNameComparer());

                foreach (var port in m_port_names)
                {
                    var port_info = new SerialPortInfo(port);
                    port_info.IsAvailable = true;

                    // Only the name is checked; the list holds the new port_info object, not the
                    // configured one.
                    if (m_serial_port_config.ConfiguredSerialPorts.GetPortByName(port) != null)
                    {
                        port_info.IsConfigured = true;
                    }

                    m_serial_port_list.Add(port_info);
                }

                // add configured ports which are currently not connected

                foreach (var configured_port in m_serial_port_config.ConfiguredSerialPorts)
                {
                    var curr_port = m_serial_port_list.GetPortByName(configured_port.PortName);

                    if (curr_port == null)
                    {
                        // Missing ports are added as the same objects the configuration holds, so
                        // checking or unchecking them in the dialog changes those configuration
                        // objects directly.
                        configured_port.IsConfigured = true;
                        configured_port.IsAvailable = false;
                        m_serial_port_list.Add(configured_port);
                    }

                    // This marks every configured entry, including those whose name matched a
                    // present port, even though for those the list holds a different object.
                    configured_port.IsConfigured = true;
                }
            }
            catch (Exception e)
            {
                // A failure part way through leaves the list partly filled instead of passing the
                // exception to the dialog.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", e.ToString());
            }
        }

        #endregion

        public SerialPortInfoList SerialConnections
        {
            get { return m_serial_port_list; }
            set { m_serial_port_list = value; }
        }

        private CommandConfigureSerialPortsOk m_port_config_ok_command;

        /// <summary>
        /// sort list with user defined comparer method
        /// </summary>
        public class PortNameComparer : IComparer
        {
            int IComparer.Compare(Object x, Object y)
            {
                if (x is string && y is string)
                {
                    var x1 = (string)x;
                    var y1 = (string)y;

                    // Shorter names sort first; names of equal length are compared with the
                    // invariant culture, and pairs that are not both strings use a
                    // case-insensitive comparison.
                    if (x1.Length != y1.Length)
                    {
                        return x1.Length.CompareTo(y1.Length);
                    }

                    return String.Compare(x1, y1, StringComparison.InvariantCulture);
                }

                return (new CaseInsensitiveComparer()).Compare(x, y);
            }
        }

        #region INotifyPropertyChanged Eventinterface

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String property_name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property_name));
            }
        }
        #endregion

        /// <summary>
        /// GetPortNames runs once for each view model, so ports plugged in after the dialog opens
        /// do not appear in the list.
        /// </summary>
        private readonly string[] m_port_names = System.IO.Ports.SerialPort.GetPortNames();
        private readonly ISerialPortConfig m_serial_port_config;

        private SerialPortInfoList m_serial_port_list = new SerialPortInfoList();
    }
}
