/*
 * Declares an observable list of UDP network devices that can be cleared, added to and searched by
 * MAC address. It can update one device's last I/O time by MAC, update the last scan time for the
 * list, and count new devices.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;


namespace Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model
{
    public interface IUDPNetworkDeviceList : IList<IUDPNetworkDevice>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        void ClearList(); 

        void AddDevice(IUDPNetworkDevice device);
        IUDPNetworkDevice GetDevice(ulong mac_addr);
        void UpdateLastIO(ulong mac_addr);
        void UpdateLastScanTime(DateTime last_device_scan);

        int GetNumNewDevices();
    }
}
