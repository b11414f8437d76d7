namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model
{
	/// <summary>
	/// The process-wide keep-running flag that the background loops check.
	/// </summary>
	public interface IAppControl
	{
		bool KeepRunning { get; }
		/// <summary>
		/// Clears KeepRunning, so the loops end.
		/// </summary>
		void ShutDown();
	}
}
