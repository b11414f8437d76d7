using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs
{
	/// <summary>
	/// Takes the licence key of a device.
	/// </summary>
	public partial class DlgUpgradeLicense : Window
	{
		public DlgUpgradeLicense(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
