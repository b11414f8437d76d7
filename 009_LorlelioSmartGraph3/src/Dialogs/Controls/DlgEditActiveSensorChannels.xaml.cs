using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	public partial class DlgEditActiveSensorChannels : Window
	{
		public DlgEditActiveSensorChannels(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
