namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model
{
	public interface IAutoUpdateSettings
	{
		bool ReadIni();
		bool WriteIni();
	}
}
