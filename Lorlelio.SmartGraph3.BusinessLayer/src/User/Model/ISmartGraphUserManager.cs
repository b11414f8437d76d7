namespace Lorlelio.SmartGraph3.BusinessLayer.User.Model
{
	/// <summary>
	/// The user manager as the GUI holds it (in-process or through the remoting proxy).
	/// </summary>
	public interface ISmartGraphUserManager : IIPCSmartGraphUserManager
	{
	}
}
