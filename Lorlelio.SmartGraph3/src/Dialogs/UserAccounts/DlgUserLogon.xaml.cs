using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs.UserAccounts
{
	/// <summary>
	/// Asks for user name and password; DlgUserLogonViewModel checks them.
	/// </summary>
	public partial class DlgUserLogon : Window
	{
		public DlgUserLogon(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
