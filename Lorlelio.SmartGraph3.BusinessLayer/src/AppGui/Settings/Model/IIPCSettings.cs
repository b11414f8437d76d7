namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model
{
	/// <summary>
	/// Where the service's remoting server listens and whether the engine runs in the service.
	/// </summary>
	public interface IIPCSettings
	{
		string ServiceHost { get; }
		ushort ServicePort { get; }
		/// <summary>
		/// true: the engine runs in the service and the GUI reaches it by remoting; false: the GUI
		/// runs it in its own process.
		/// </summary>
		bool UseService { get; }

		bool ReadSettings();
	}
}
