using System.Windows;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.UserAccounts
{
	/// <summary>
	/// Edits a user (name, e-mail, role, password, device restriction); DlgEditUserViewModel saves.
	/// </summary>
	public partial class DlgEditUser : Window
	{
		public DlgEditUser(Window owner)
		{
			Owner = owner;
			InitializeComponent();
			Title = TransLator.TransLate("DLG_EDIT_USER", "<user>");
			mx_button_ok.Content = TransLator.TransLate("BUTTON_OK", "<ok>");
			mx_btn_cancel.Content = TransLator.TransLate("BUTTON_CANCEL", "<cancel>");
		}
	}
}
