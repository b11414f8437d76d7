using System.Windows;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.GuiConfigDialogs
{
	/// <summary>
	/// Renames a snapshot; OK closes with DialogResult true and CommandEditSnapShot takes the name.
	/// </summary>
	public partial class DlgEditSnapshot : Window
	{
		public DlgEditSnapshot(Window owner)
		{
			Owner = owner;
			InitializeComponent();
			Title = TransLator.TransLate("DLG_EDIT_SNAPSHOT", "<snapshot>");
			mx_button_ok.Content = TransLator.TransLate("BUTTON_OK", "<ok>");
			mx_btn_cancel.Content = TransLator.TransLate("BUTTON_CANCEL", "<cancel>");
		}

		private void OnButtonOkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
