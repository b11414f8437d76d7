/*
 * Combines the USB monitor's firmware event with the connection check. It adds a lookup of the
 * communication connection for a device id and a monitor thread that is started with a service
 * base object.
 */
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation;


namespace Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model
{
    public interface ISG3USBMonitor : IUSBMonitor, IIPCUSBMonitor
    {
        IConnection GetConnectionForDevice(ulong device_specific_id);
        void StartUSBMonitorThread(ISG3ServiceBase service_base);
    }
}
