using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs.Export
{
	/// <summary>
	/// Exports the measured values of a data display to a CSV file.
	/// </summary>
	public partial class DlgExportData : Window
	{
		public DlgExportData(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
