using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	public partial class DlgChangeLoggerSensorType : Window
	{
		public DlgChangeLoggerSensorType(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
