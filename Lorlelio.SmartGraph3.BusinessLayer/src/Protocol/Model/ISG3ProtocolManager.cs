namespace Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model
{
    /// <summary>
    /// The protocol manager as the engine's own parts hold it; it is handed on wherever an
    /// IProtocolManager is expected.
    /// </summary>
    public interface ISG3ProtocolManager : IProtocolManager
    {
    }
}
