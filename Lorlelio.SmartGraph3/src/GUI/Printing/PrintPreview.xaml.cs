using System.Windows;

namespace Lorlelio.SmartGraph3.GUI.Printing
{
	/// <summary>
	/// Shows the printout of a data display; the viewer's print button prints it.
	/// </summary>
	public partial class PrintPreview : Window
	{
		public PrintPreview(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
