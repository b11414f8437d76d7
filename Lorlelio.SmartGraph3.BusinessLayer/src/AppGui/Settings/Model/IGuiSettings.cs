namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model
{
	public interface IGuiSettings
	{
		bool ReadGuiSettings();
		bool WriteGuiSettings();
		/// <summary>
		/// Shows the program logo in the image.
		/// </summary>
		void AssignLogo(System.Windows.Controls.Image image);
	}
}
