/*
 * Applies the port choices from the serial port dialog to a serial port configuration. Execute
 * walks the list it is given and removes a configured port when it is unchecked. It adds an
 * unconfigured port when it is checked, and it writes the configuration only if at least one of
 * these happened. The configuration object comes from the constructor, so every change goes to
 * that object. CanExecute returns true, so the command is always enabled.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.Dialogs
{
    public class CommandConfigureSerialPortsOk : ICommand
    {
        public CommandConfigureSerialPortsOk(ISerialPortConfig serial_port_config)
        {
            m_serial_port_config = serial_port_config;
        }

        /// <summary>
        /// executes the 'ok' command
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            try
            {
                var changed = false;

                // A parameter of another type throws here and the catch below logs it; a null
                // parameter passes the cast and hits the check below.
                var selected_ports = (SerialPortInfoList)parameter;

                if (selected_ports == null)
                {
                    return;
                }

                foreach (var port in selected_ports)
                {
                    // The name lookup picks the branch, so a port that is checked and already
                    // configured, or unchecked and not configured, changes nothing.
                    var configured_port = m_serial_port_config.ConfiguredSerialPorts.GetPortByName(port.PortName);

                    if (configured_port != null)
                    {
                        if (!port.IsConfigured)
                        {
                            m_serial_port_config.ConfiguredSerialPorts.Remove(configured_port);
                            changed = true;
                        }
                    }
                    else
                    {
                        if (port.IsConfigured)
                        {
                            // The instance from the passed list is added, not a new object.
                            m_serial_port_config.ConfiguredSerialPorts.Add(port);
                            changed = true;
                        }
                    }
                }

                // If nothing changed, the file is not written; for example, unchecking one
                // configured port of three removes it, sets changed and triggers one write.
                if (changed)
                {
                    m_serial_port_config.WriteSerialPortConfig();
                }
            }
            catch (Exception e)
            {
                // Errors, including a failed write, are logged and not rethrown, so the caller
                // gets no sign that the save failed.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", e.ToString());
            }
        }

        /// <summary>
        /// check if execution is possible / allowed
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        private readonly ISerialPortConfig m_serial_port_config;
    }
}
