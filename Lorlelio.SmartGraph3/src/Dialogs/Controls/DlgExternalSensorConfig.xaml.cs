using System.Windows;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	/// <summary>
	/// Edits the external sensor ports of a device.
	/// </summary>
	public partial class DlgExternalSensorConfig : Window
	{
		public DlgExternalSensorConfig(Window owner)
		{
			Owner = owner;
			InitializeComponent();
			mx_btn_cancel.Content = TransLator.TransLate("BUTTON_CANCEL", "<cancel>");
		}
	}
}
