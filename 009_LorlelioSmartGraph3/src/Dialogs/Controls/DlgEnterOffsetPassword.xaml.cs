using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	public partial class DlgEnterOffsetPassword : Window
	{
		public DlgEnterOffsetPassword(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
