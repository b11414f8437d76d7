using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs
{
	/// <summary>
	/// Finds the firmware for a device in a firmware update list and sends it to the device.
	/// </summary>
	public partial class DlgUpdateFirmware : Window
	{
		public DlgUpdateFirmware(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
