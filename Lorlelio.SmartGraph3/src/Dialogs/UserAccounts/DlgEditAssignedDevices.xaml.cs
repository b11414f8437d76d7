using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs.UserAccounts
{
	/// <summary>
	/// Chooses the devices a user may see.
	/// </summary>
	public partial class DlgEditAssignedDevices : Window
	{
		public DlgEditAssignedDevices(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
