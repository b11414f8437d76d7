namespace Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model
{
	/// <summary>
	/// The SmartGraph3 API host as the GUI holds it (in-process or through the remoting proxy).
	/// </summary>
	public interface ISmartGraph3APIServer : IIPCSmartGraph3API
	{
	}
}
