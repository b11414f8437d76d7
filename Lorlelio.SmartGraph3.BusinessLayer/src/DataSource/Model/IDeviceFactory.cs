/*
 * Fills a device list from a storage directory, or obtains the device behind an IConnection,
 * returning config-changed, new-device and event-raised flags by ref.
 */
using System.IO;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model
{
    public interface IDeviceFactory
    {
        void ReadDeviceList(ISG3DataSource data_source, DirectoryInfo type_dir_info, IDeviceList device_list);
        IDevice GetConnectedDevice(ISG3GuiClient client, IConnection connection, ref bool config_changed, ref bool is_new, ref bool config_change_raised);
    }
}
