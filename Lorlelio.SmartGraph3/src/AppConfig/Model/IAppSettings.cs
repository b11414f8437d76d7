/*
 * Gathers the application's settings behind read-only properties (program, GUI, diagram, language,
 * sensor types, auto-update), together with the GUI client and the current user, and offers
 * bool-returning write methods for the diagram, background-colour, sensor-type and application
 * settings.
 */
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;

namespace Lorlelio.SmartGraph3.AppConfig.Model
{
    public interface IAppSettings
    {
        IProgramSettings ProgramSettings { get; }
        IGuiSettings GuiSettings { get; }
        IDiagramSettings DiagramSettings { get; }
        bool WriteDiagramConfig();
        bool WriteDiagramBgColorSettings();
        ILanguageSettings LanguageSettings { get; }
        ISensorTypeList SensorTypeList { get; }
        bool WriteSensorTypeConfig();
        IAutoUpdateSettings AutoUpdateSettings { get; }
        ISG3GuiClient Client { get; }
        /// <summary>
        /// CurrentUser is the only settable member, while the role flags below are get-only.
        /// </summary>
        ISG3User CurrentUser { get; set; }
        bool UserManagementActive { get; }
        bool UserIsAdmin { get; }
        bool UserIsDeviceManager { get; }
        bool WriteAppSettings();
        /// <summary>
        /// User settings are initialised from a background-services object supplied by the caller,
        /// and the result comes back as a bool.
        /// </summary>
        bool InitUserSettings(IBackgroundServices background_services);
    }
}
