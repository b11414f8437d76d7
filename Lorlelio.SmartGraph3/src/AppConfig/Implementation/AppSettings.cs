/*
 * Builds and holds the application's configuration objects, along with the identity of the current
 * user and client. The constructor reads program settings first and passes that object to the
 * language, auto-update and GUI settings. It then creates a client and a user whose ids are
 * Guid.Empty, which the permission properties read as "user management off". Diagram and
 * sensor-type settings need background services, so only InitUserSettings creates them, and it
 * must run before any member that reaches the diagram proxy. WriteAppSettings saves the same
 * groups back in a fixed order.
 */
using System;

using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Implementation;
using Lorlelio.Tools.Translator;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.AppConfig.Implementation
{
    [Serializable]
    public class AppSettings : IAppSettings
    {
        #region private members

        /// <summary>
        /// Stays null until InitUserSettings creates it. DiagramSettings, WriteDiagramConfig,
        /// WriteDiagramBgColorSettings and WriteSensorTypeConfig all dereference it, so calling any
        /// of them earlier throws a NullReferenceException.
        /// </summary>
        private IDiagramSettingsProxy m_diagram_settings_proxy = null;

        #endregion

        #region constructor

        public AppSettings()
        {
            // Init rethrows any exception after logging it, so a failed read makes construction
            // itself fail instead of yielding a half-built instance.
            Init();
        }
        #endregion

        #region private methods

        private void Init()
        {
            try
            {
                // Program settings are created and read first because each settings object below
                // is handed this instance and is built after it already holds the stored values.
                ProgramSettings = new ProgSettings();
                ProgramSettings.ReadProgramSettings();

                LanguageSettings = new LangSettings(ProgramSettings);
                // The translator is set up at once with the language the language settings report,
                // so translated texts are available from here on.
                LanguageSettings.InitTranslator(LanguageSettings.GetLanguage());

                AutoUpdateSettings = new AutoUpdSettings(ProgramSettings);

                GuiSettings = new GuiSettings(ProgramSettings);
                
                Client = new SG3GuiClient(true);
                CurrentUser = new SG3User();
                // Both ids start as Guid.Empty, which UserManagementActive reads as no user
                // management. Until a real user id is set, UserIsAdmin and UserIsDeviceManager
                // both return true.
                CurrentUser.UserId = Guid.Empty;
                Client.UserId = Guid.Empty;

                // ReadIni reads program settings again and then loads the auto-update and GUI
                // values. Its false result on failure is not checked here.
                ReadIni();          
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                ex.ToString());
                // A bare throw keeps the original stack trace, which throw ex would reset.
                throw;
            }
        }

        /// <summary>
        /// read data from ini
        /// </summary>
        public bool ReadIni()
        {
            // Unlike Init, this method logs failures and returns false, so a caller can retry a
            // reload without losing the existing objects.
            try
            {
                ProgramSettings.ReadProgramSettings();
                AutoUpdateSettings.ReadIni();

                GuiSettings.ReadGuiSettings();

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                ex.ToString());

                return false;
            }
        }

        #endregion

        #region IAppSettings interface

        /// <summary>
        /// read config data.
        /// <remarks>
        /// is using background call. it should not be used in initialisation.
        /// </remarks>
        /// </summary>
        public bool InitUserSettings(IBackgroundServices background_services)
        {
            try
            {
                // Both proxies get this instance and the background services passed in, which the
                // parameterless constructor does not have.
                SensorTypeConfig = new SensorTypeConfigProxy(this, background_services, ProgramSettings);

                m_diagram_settings_proxy = new DiagramSettingsProxy(this, background_services, 
                                                                    ProgramSettings, LanguageSettings);
                // Diagram configuration and its background colours are read before the sensor
                // types. An exception at any step is logged and returns false, and objects
                // assigned before it stay in place.
                m_diagram_settings_proxy.ReadDiagramConfig();
                m_diagram_settings_proxy.ReadDiagramBackgroundColorSettings();
                
                SensorTypeConfig.ReadSensorTypeConfig();

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                ex.ToString());

                return false;
            }
        }

        /// <summary>
        /// save config data
        /// </summary>
        public bool WriteAppSettings()
        {
            // The steps run in this order; a failed program-settings write or the first exception
            // stops the rest. Writes done before it stay written. The results of
            // WriteDiagramConfig and WriteSensorTypeConfig are ignored.
            try
            {
                // save config
                if (!ProgramSettings.WriteProgramSettings())
                    return false;
                WriteDiagramConfig();
                WriteSensorTypeConfig();
                AutoUpdateSettings.WriteIni();

                GuiSettings.WriteGuiSettings();

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                ex.ToString());

                return false;
            }
        }

        /// <summary>
        /// write new diagram configuration to watch dog config file and activate it in service
        /// </summary>
        public bool WriteDiagramConfig()
        {
            // Returns the proxy's own result unchanged.
            return m_diagram_settings_proxy.WriteDiagramConfig();
        }

        /// <summary>
        /// write new diagram background color configuration to watch dog config file and activate it in service
        /// </summary>
        public bool WriteDiagramBgColorSettings()
        {
            return m_diagram_settings_proxy.WriteDiagramBgColorSettings();
        }

        public bool WriteSensorTypeConfig()
        {
            bool result = SensorTypeConfig.WriteSensorTypeConfig();
            // The colour change event is raised whether or not the write succeeded, so listeners
            // refresh even after a failed save. Only the write's result is returned.
            DiagramSettings.InvokeColorChangeEvent();

            return result;
        }

        public IProgramSettings ProgramSettings { get; private set; }
        public IGuiSettings GuiSettings { get; private set; }
        /// <summary>
        /// Forwards to the proxy, so it is usable only after InitUserSettings.
        /// </summary>
        public IDiagramSettings DiagramSettings { get { return m_diagram_settings_proxy.DiagramSettings; } }
        /// <summary>
        /// configuration regarding language
        /// </summary>
        public ILanguageSettings LanguageSettings { get; private set; }
        /// <summary>
        /// configuration regarding auto update
        /// </summary>
        public IAutoUpdateSettings AutoUpdateSettings { get; private set; }

        /// <summary>
        /// configuration regarding sensor types and alarms
        /// </summary>
        public ISensorTypeConfigProxy SensorTypeConfig { get; private set; }
        /// <summary>
        /// sensor type list from file
        /// </summary>
        public ISensorTypeList SensorTypeList { get { return SensorTypeConfig.SensorTypeList; } }

        /// <summary>
        /// identification of client (guid)
        /// </summary>
        public ISG3GuiClient Client { get; private set; }

        /// <summary>
        /// object describing current user of client
        /// </summary>
        public ISG3User CurrentUser { get; set; }
        /// <summary>
        /// this is true when using user management service
        /// </summary>
        public bool UserManagementActive { get { if (CurrentUser != null && !CurrentUser.UserId.Equals(Guid.Empty)) return true; else return false; } }

        /// <summary>
        /// With user management off, every user counts as administrator; otherwise only the
        /// Administrator role does. Example: right after construction UserId is Guid.Empty,
        /// UserManagementActive is false, and this returns true.
        /// </summary>
        public bool UserIsAdmin
        {
            get
            {
                if (!UserManagementActive) return true;
                return CurrentUser.UserRole.Equals(SG3UserRoleTypeEnum.Administrator);
            }
        }

        public bool UserIsDeviceManager
        {
            get
            {
                if (CurrentUser == null || CurrentUser.UserId.Equals(Guid.Empty)) return true;
                if (CurrentUser.UserRole.Equals(SG3UserRoleTypeEnum.Administrator)) return true;
                return (CurrentUser.UserRole.Equals(SG3UserRoleTypeEnum.DeviceManager));
            }
        }
        #endregion
    }
}
