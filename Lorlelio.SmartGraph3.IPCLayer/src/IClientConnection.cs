/*
 * Declares the reconnection contract for client connections inside this IPC layer.
 */
namespace Lorlelio.SmartGraph3.IPCLayer.Implementation
{
    internal interface IClientConnection
    {
        bool ReConnect();
    }
}
