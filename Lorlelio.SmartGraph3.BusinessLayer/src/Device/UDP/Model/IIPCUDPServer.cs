/*
 * Declares the UDP server calls a GUI client makes: getting the device list, broadcasting a scan
 * that can clear the list, and sending an edited network configuration.
 */
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model
{
    public interface IIPCUDPServer
    {
        IUDPNetworkDeviceList GetUDPDeviceList(ISG3GuiClient client);
        void SendBroadCastScan(ISG3GuiClient client, bool clear_list);
        void SendEditedNetworkConfig(ISG3GuiClient client, IUDPNetworkDevice udp_dev);
    }
}
