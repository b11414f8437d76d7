/*
 * Pairs a diagram-settings object with bool-returning read and write methods for the diagram
 * config and for its background-colour settings.
 */
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;

namespace Lorlelio.SmartGraph3.AppConfig.Model
{
    public interface IDiagramSettingsProxy
    {
        IDiagramSettings DiagramSettings { get; }

        bool ReadDiagramBackgroundColorSettings();
        bool WriteDiagramBgColorSettings();

        bool ReadDiagramConfig();
        bool WriteDiagramConfig();

    }
}
