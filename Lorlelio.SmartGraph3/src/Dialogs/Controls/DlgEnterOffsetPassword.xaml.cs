using System.Windows;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	/// <summary>
	/// Asks for the right to change a channel's user offset.
	/// </summary>
	public partial class DlgEnterOffsetPassword : Window
	{
		public DlgEnterOffsetPassword(Window owner)
		{
			Owner = owner;
			InitializeComponent();
			mx_btn_cancel.Content = TransLator.TransLate("BUTTON_CANCEL", "<cancel>");
		}
	}
}
