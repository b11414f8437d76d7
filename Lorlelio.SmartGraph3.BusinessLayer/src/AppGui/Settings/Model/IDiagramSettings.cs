using System.Windows.Media;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model
{
	/// <summary>
	/// Diagram settings, read from and written to the files the caller names (per user or the
	/// machine's defaults).
	/// </summary>
	public interface IDiagramSettings
	{
		Color DiagramBackgroundColor { get; set; }

		bool ReadDiagramConfig(string file_name);
		bool WriteDiagramConfig(string file_name);
		bool ReadDiagramBackgroundColorSettings(string file_name);
		bool WriteDiagramBgColorSettings(string file_name);
		/// <summary>
		/// Tells the diagrams that colours changed.
		/// </summary>
		void InvokeColorChangeEvent();
	}
}
