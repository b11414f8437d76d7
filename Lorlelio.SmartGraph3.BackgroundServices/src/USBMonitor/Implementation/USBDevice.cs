/*
 * Wraps one open USB connection and hands it out both as USBConnection and as the general
 * IConnection. The USB vendor, product and version ids are read from that connection on each
 * access. The device's own identity is held in settable properties, which stay at their type
 * defaults until they are set.
 */
using System;
using Lorlelio.Communication.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BackgroundServices.USBMonitor.Implementation
{
    /// <summary>
    /// An attached USB device: its open connection and the identity read from it. The USB ids
    /// come from the connection.
    /// </summary>
    public class USBDevice : IUSBDevice
    {
        private readonly USBConnection m_usb_connection;

        public USBDevice(USBConnection usb_connection)
        {
            m_usb_connection = usb_connection;
        }

        public USBConnection USBConn
        {
            get { return m_usb_connection; }
        }

        public IConnection Conn
        {
            get { return m_usb_connection; }
        }

        /// <summary>
        /// Nothing in this class fills these three in, and they are not checked when set.
        /// </summary>
        public ulong DeviceSpecificId { get; set; }
        public ushort DeviceConfigCRC { get; set; }
        public Guid SG3DeviceId { get; set; }

        public ushort USBVendorID
        {
            get { return m_usb_connection.USBVendorID; }
        }

        public ushort USBProductID
        {
            get { return m_usb_connection.USBProductID; }
        }

        public ushort USBVersionNumber
        {
            get { return m_usb_connection.USBVersionNumber; }
        }
    }
}
