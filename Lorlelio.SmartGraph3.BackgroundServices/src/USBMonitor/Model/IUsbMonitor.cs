/*
 * USB monitor contract: run and end a monitor loop, raise NewDeviceNeedsFirmware, and look up a
 * connection by device id.
 */
using System;
using Lorlelio.Communication.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;

namespace Lorlelio.SmartGraph3.BackgroundServices.USBMonitor.Model
{
    public interface IUsbMonitor
    {
        event NewDeviceNeedsFirmwareEvent NewDeviceNeedsFirmware;
        void RunMonitorLoop();
        void EndMonitor();
        USBConnection GetConnectionForDevice(UInt64 device_specific_id);
    }
}
