/*
 * Builds the program-wide settings object. The constructor creates and reads the program settings
 * first, then passes them into the language, diagram, auto-update and GUI sections, which are
 * built from them. It also creates a GUI client and an anonymous current user, then loads every
 * section through ReadIni. ReadIni and WriteIni reload or save all sections in a fixed order. The
 * role checks treat a missing user, or one with an empty id, as a local user with full rights.
 */
using System;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation
{
    [Serializable]
    public class AppSettings : IAppSettings
    {
        #region Constructor

        public AppSettings()
        {
            Init();
        }

        private void Init()
        {
            try
            {
                ProgramSettings = new ProgSettings();
                // Read here, before the dependent sections are constructed, because each of them
                // receives ProgramSettings in its constructor.
                ProgramSettings.ReadProgramSettings();

                LanguageSettings = new LangSettings(ProgramSettings);
                // The translator starts with the language that the language settings report,
                // before DiagramSettings is built from them.
                LanguageSettings.InitTranslator(LanguageSettings.GetLanguage());

                DiagramSettings = new DiaSettings(ProgramSettings, LanguageSettings);

                AutoUpdateSettings = new AutoUpdSettings(ProgramSettings);

                GuiSettings = new GuiSettings(ProgramSettings);

                Client = new SG3GuiClient(true);

                // An empty Guid marks that no one is logged in; the client id is set to the same
                // value. UserIsAdmin and UserIsDeviceManager then return true.
                CurrentUser = new SG3User {UserId = Guid.Empty};
                Client.UserId = Guid.Empty;


                // The bool result is ignored here: a failure inside ReadIni is logged and returns
                // false but does not stop construction. This also reads the program settings a
                // second time.
                ReadIni();
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                // Rethrowing makes construction fail instead of leaving an object whose later
                // sections are still null.
                throw;
            }
        }
        #endregion

        #region IAppSettings Members

        /// <summary>
        /// Reloads the sections in a fixed order. An exception in any reader skips the remaining
        /// ones, is logged, and yields false, while sections already reloaded keep their new
        /// values.
        /// </summary>
        public bool ReadIni()
        {
            try
            {
                ProgramSettings.ReadProgramSettings();
                DiagramSettings.ReadConfig();
                DiagramSettings.ReadDiagramBackgroundColorSettings();
                DiagramSettings.ReadSensorTypeColorConfig();

                AutoUpdateSettings.ReadIni();

                GuiSettings.ReadGuiSettings();

                return true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Program settings are written first, and if that returns false nothing else is written.
        /// Return values of the other writers are not checked, so only an exception from them makes
        /// the result false.
        /// </summary>
        public bool WriteIni()
        {
            try
            {
                if (!ProgramSettings.WriteProgramSettings())
                    return false;
                DiagramSettings.WriteConfig();
                AutoUpdateSettings.WriteIni();

                GuiSettings.WriteGuiSettings();

                return true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
            }
            return false;
        }

        public IProgramSettings ProgramSettings { get; private set; }

        public IGuiSettings GuiSettings { get; private set; }

        public IDiagramSettings DiagramSettings { get; private set; }

        public ILanguageSettings LanguageSettings { get; private set; }

        public IAutoUpdateSettings AutoUpdateSettings { get; private set; }

        public ISG3GuiClient Client { get; private set; }

        /// <summary>
        /// Settable so that login and logout can swap the user; null or an empty UserId both count
        /// as no one logged in.
        /// </summary>
        public ISG3User CurrentUser { get; set; }

        /// <summary>
        /// Example: with no one logged in the result is true; a logged-in user whose role is
        /// DeviceManager gets false.
        /// </summary>
        public bool UserIsAdmin
        {
            get
            {
                //noone logged in -->local user
                if (CurrentUser == null || CurrentUser.UserId.Equals(Guid.Empty))
                    return true;
                else
                    return CurrentUser.UserRole.Equals(SG3UserRoleTypeEnum.Administrator);
            }
        }

        /// <summary>
        /// Administrators pass this check as well as device managers.
        /// </summary>
        public bool UserIsDeviceManager
        {
            get
            {
                //noone logged in -->local user
                if (CurrentUser == null || CurrentUser.UserId.Equals(Guid.Empty))
                    return true;
                else
                    return CurrentUser.UserRole.Equals(SG3UserRoleTypeEnum.Administrator) || CurrentUser.UserRole.Equals(SG3UserRoleTypeEnum.DeviceManager);
            }
        }

        #endregion
    }
}
