using System.Windows;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	/// <summary>
	/// Hosts DeviceEditControl (the device's configuration) and SensorEditControl (the selected
	/// channel's settings); DeviceEditViewModel saves.
	/// </summary>
	public partial class DlgEditDevice : Window
	{
		public DlgEditDevice(Window owner)
		{
			Owner = owner;
			InitializeComponent();
			mx_btn_cancel.Content = TransLator.TransLate("BUTTON_CANCEL", "<cancel>");
		}
	}
}
