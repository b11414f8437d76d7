using System.Windows;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	/// <summary>
	/// Chooses the channels a device measures.
	/// </summary>
	public partial class DlgEditActiveSensorChannels : Window
	{
		public DlgEditActiveSensorChannels(Window owner)
		{
			Owner = owner;
			InitializeComponent();
			mx_btn_cancel.Content = TransLator.TransLate("BUTTON_CANCEL", "<cancel>");
		}
	}
}
