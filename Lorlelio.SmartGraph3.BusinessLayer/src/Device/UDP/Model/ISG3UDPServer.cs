/*
 * Combines the UDP server's change event with its client calls. It adds a lookup of a device's
 * address by MAC and a server thread started by StartUDPServerThread and reported by
 * ThreadStarted.
 */
using System.Net.Sockets;

using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;


namespace Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model
{
    public interface ISG3UDPServer : IUDPServer, IIPCUDPServer
    {
        string GetAddressForDevice(ISG3GuiClient client, ulong device_mac);
        bool ThreadStarted { get; }
        void StartUDPServerThread();
    }
}
