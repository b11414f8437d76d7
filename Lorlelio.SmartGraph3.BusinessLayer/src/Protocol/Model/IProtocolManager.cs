/*
 * Extends protocol management with ProtocolEventAdded, an event that passes the sender and the
 * added protocol event through ProtocolEventDelegate.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters;

using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model
{
    public delegate void ProtocolEventDelegate(object sender, IProtocolEvent e);

    public interface IProtocolManager : IIPCProtocolManager
    {
        event ProtocolEventDelegate ProtocolEventAdded;
    }
}
