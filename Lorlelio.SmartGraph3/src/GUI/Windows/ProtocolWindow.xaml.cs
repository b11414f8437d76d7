using System.Windows;

namespace Lorlelio.SmartGraph3.GUI.Windows
{
	/// <summary>
	/// The event protocol of the last days, newest first; new events appear as they are added.
	/// </summary>
	public partial class ProtocolWindow : Window
	{
		public ProtocolWindow(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}
}
