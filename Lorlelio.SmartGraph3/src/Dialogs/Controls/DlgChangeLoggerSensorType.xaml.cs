using System.Windows;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	/// <summary>
	/// Chooses the sensor type of each channel of a logger.
	/// </summary>
	public partial class DlgChangeLoggerSensorType : Window
	{
		public DlgChangeLoggerSensorType(Window owner)
		{
			Owner = owner;
			InitializeComponent();
			mx_btn_cancel.Content = TransLator.TransLate("BUTTON_CANCEL", "<cancel>");
		}
	}
}
