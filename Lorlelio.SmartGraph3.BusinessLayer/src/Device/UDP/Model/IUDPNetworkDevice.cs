/*
 * Declares one device found by UDP scanning, which raises property change notifications so views
 * can bind to it. It keeps the network configuration currently in effect apart from an edited
 * copy. A configuration change request is tracked through pending, response received and success
 * flags. Read-only strings and tooltips present the device's activity, name, MAC, IP address and
 * last I/O time.
 */
using System;
using System.ComponentModel;

using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model
{
    public interface IUDPNetworkDevice : INotifyPropertyChanged
    {
        DateTime LastScanTime { get; set; }
        bool DeviceIsActive { get; }
        string DeviceActiveString { get; }
        string DeviceActiveToolTip { get; }
        INetworkConfigAttributes CurrentNetworkConfig { get; set; }
        INetworkConfigAttributes EditedNetworkConfig { get; set; }
        bool IsNewDevice { get; set; }
        string DeviceName { get; set; }
        string DeviceNameToolTip { get; }
        string NetworkDeviceToolTip { get; }
        ulong MacAddr { get; set; }
        string MacAddrString { get; }
        string IpAddressString { get; }
        DateTime LastIO { get; set; }
        string LastIOString { get; }
        string LastIOStringToolTip { get;}
        bool ConfigChangeRequestPending { get; set; }
        bool ConfigChangeResponseReceived { get; set; }
        bool ConfigChangeSuccessful { get; set; }
        void SetEditedValues();
    }
}
