using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	public partial class DlgExternalSensorConfig : Window
	{
		public DlgExternalSensorConfig(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
