using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs
{
	/// <summary>
	/// Chooses the language of the program's texts.
	/// </summary>
	public partial class DlgSelectLanguage : Window
	{
		public DlgSelectLanguage(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
