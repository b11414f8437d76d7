using System.Windows;

namespace Lorlelio.SmartGraph3.GUI.Windows
{
	/// <summary>
	/// Shows the latest status of each device as the device manager reports it.
	/// </summary>
	public partial class DeviceStatusWindow : Window
	{
		public DeviceStatusWindow(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
