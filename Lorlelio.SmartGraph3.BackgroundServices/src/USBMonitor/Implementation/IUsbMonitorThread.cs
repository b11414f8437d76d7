/*
 * Adds thread control to ISG3USBMonitor: start, end, and a flag showing whether the thread
 * started.
 */
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;

namespace Lorlelio.SmartGraph3.BackgroundServices.USBMonitor.Implementation
{
    public interface IUsbMonitorThread : ISG3USBMonitor
    {
        bool ThreadStarted { get; }
        void StartUSBMonitorThread();
        void EndUSBMonitorThread();
    }
}
