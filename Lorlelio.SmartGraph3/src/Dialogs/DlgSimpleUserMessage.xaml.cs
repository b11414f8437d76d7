using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs
{
	/// <summary>
	/// Shows one message with an OK button.
	/// </summary>
	public partial class DlgSimpleUserMessage : Window
	{
		public DlgSimpleUserMessage(Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}
	}

	/// <summary>
	/// The message DlgSimpleUserMessage shows.
	/// </summary>
	public class DlgSimpleUserMessageViewModel
	{
		public string UserMessage { get; set; }
	}
}
