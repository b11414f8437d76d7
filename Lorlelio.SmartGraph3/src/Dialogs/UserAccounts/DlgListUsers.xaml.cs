using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs.UserAccounts
{
	/// <summary>
	/// The administrator's list of users; DlgListUsersViewModel adds, edits and deletes.
	/// </summary>
	public partial class DlgListUsers : Window
	{
		public DlgListUsers(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
