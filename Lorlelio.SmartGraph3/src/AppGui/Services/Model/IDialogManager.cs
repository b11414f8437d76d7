using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Services.Model
{
	/// <summary>
	/// Opens the GUI's modeless windows on behalf of the commands. The main window owns the one
	/// implementation (GUI.DialogManager); the 8 commands that use it import this namespace.
	/// </summary>
	public interface IDialogManager
	{
		/// <summary>
		/// Shows the device status window. activate is true when the user asked for it (menu) and
		/// false when it is opened automatically before a manual poll.
		/// </summary>
		void ShowDeviceStatusDlg(ISG3GuiClient client, bool activate);

		void ShowProtocolDlg();
	}
}
