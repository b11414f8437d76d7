using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs
{
	/// <summary>
	/// Chooses the devices and serial ports to poll now.
	/// </summary>
	public partial class DlgManualPollDevices : Window
	{
		public DlgManualPollDevices(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
