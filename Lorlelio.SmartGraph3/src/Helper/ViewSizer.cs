using System.Windows;

namespace Lorlelio.SmartGraph3.Helper
{
	/// <summary>
	/// Keeps a window within the screen's working area.
	/// </summary>
	public static class ViewSizer
	{
		public static void SizeView(Window view)
		{
			view.MaxWidth = SystemParameters.WorkArea.Width;
			view.MaxHeight = SystemParameters.WorkArea.Height;
		}
	}
}
