using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model
{
    /// <summary>
    /// Read-only view of the program-wide settings. Only saving is exposed; reading happens when
    /// the implementation is constructed.
    /// </summary>
    public interface IAppSettings
    {
        /// <summary>
        /// methods for providing common program-wide settings
        /// </summary>
        IProgramSettings ProgramSettings { get; }

        IGuiSettings GuiSettings { get; }

        IDiagramSettings DiagramSettings { get; }

        ILanguageSettings LanguageSettings { get; }

        IAutoUpdateSettings AutoUpdateSettings { get; }

        /// <summary>
        /// Connection to the server used by the GUI. Its user id is kept in step with the logged-in
        /// user.
        /// </summary>
        ISG3GuiClient Client { get; }

        /// <summary>
        /// credentials of currently logged in user
        /// </summary>
        ISG3User CurrentUser { get; set; }

        /// <summary>
        /// flag indicating whether the current user has admin rights
        /// </summary>
        bool UserIsAdmin { get; }

        /// <summary>
        /// flag indicating whether the current user has device manager rights
        /// </summary>
        bool UserIsDeviceManager { get; }

        /// <summary>
        /// saves the current settings in the used media (file for example)
        /// </summary>
        bool WriteIni();
    }
}
