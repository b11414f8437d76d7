/*
 * Loads and saves two per-user diagram settings files, a background colour file and a diagram
 * config file, for a DiaSettings instance that the proxy creates and exposes through
 * DiagramSettings. Each read or write first asks the base class GetUserFile for a working path,
 * passing a store name and a default path; if that fails, it logs and returns false. A read hands
 * the path to the settings object. A write does the same and then, only when user management is
 * active, passes the written file to PutFile, whose result becomes the method's result.
 */
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.AppConfig.Implementation
{
    internal class DiagramSettingsProxy : AConfigFileProxy, IDiagramSettingsProxy
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every read and write works on
        /// this same instance and a write saves whatever state it currently holds.
        /// </summary>
        private readonly IDiagramSettings m_diagram_settings;

        #region File name members

        /// <summary>
        /// Store name of the background colour file; DefaultDiagramBackgroundColorConfigFile also
        /// appends it to AppDataPath to build the default path.
        /// </summary>
        private const string CONFIG_FILENAME = "DiagramBackgroundColor.ini";
        /// <summary>
        /// Store name of the diagram config; unlike the colour file, its default path does not
        /// contain this name but is ProgramSettings.IniFileName.
        /// </summary>
        private const string DIAGRAM_CONFIG_FILENAME = "DiagramConfig.ini";

        #endregion

        #region Con/Destructors

        public DiagramSettingsProxy(IAppSettings app_settings, IBackgroundServices background_services, IProgramSettings program_settings, ILanguageSettings language_settings) :
            base(background_services.UserSpecificConfigFileStore, app_settings)
        {
            AppSettings = app_settings;
            BackgroundServices = background_services;
            ProgramSettings = program_settings;
            m_diagram_settings = new DiaSettings(program_settings, language_settings);
        }

        private IProgramSettings ProgramSettings { get; }
        private IAppSettings AppSettings { get; }
        private IBackgroundServices BackgroundServices { get; }

        #endregion


        public IDiagramSettings DiagramSettings { get { return m_diagram_settings; } }


        #region DIA backgroind color settings

        /// <summary>
        /// Joins AppDataPath and the file name with a single backslash: both C:\Data and C:\Data\
        /// give C:\Data\DiagramBackgroundColor.ini.
        /// </summary>
        private string DefaultDiagramBackgroundColorConfigFile
        {
            get
            {
                if (ProgramSettings.AppDataPath.EndsWith("\\"))
                    return ProgramSettings.AppDataPath + CONFIG_FILENAME;

                return ProgramSettings.AppDataPath + "\\" + CONFIG_FILENAME;
            }
        }

        public bool ReadDiagramBackgroundColorSettings()
        {
            string file = null;
            if (!GetUserFile(CONFIG_FILENAME, DefaultDiagramBackgroundColorConfigFile, ref file))
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): could not get file ?");
                return false;
            }

            return m_diagram_settings.ReadDiagramBackgroundColorSettings(file);
        }

        /// <summary>
        /// Saving happens in two steps: the settings object writes to the local path first, and
        /// only after that succeeds is the file handed to PutFile; with user management off, the
        /// local save alone decides the result.
        /// </summary>
        public bool WriteDiagramBgColorSettings()
        {
            string file = null;
            if (!GetUserFile(CONFIG_FILENAME, DefaultDiagramBackgroundColorConfigFile, ref file))
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): could not get file ?");
                return false;
            }

            if (!m_diagram_settings.WriteDiagramBgColorSettings(file))
                return false;

            if (AppSettings.UserManagementActive)
                return PutFile(file, CONFIG_FILENAME);

            return true;
        }

        #endregion

        #region Diagram config

        /// <summary>
        /// Offered to GetUserFile as the default path, so the diagram config's default location is
        /// the program's ini file and not a file named DiagramConfig.ini.
        /// </summary>
        private string DefaultDiagramConfigFilename
        {
            get
            {
                return ProgramSettings.IniFileName;
            }
        }

        public bool ReadDiagramConfig()
        {
            string file = null;
            if (!GetUserFile(DIAGRAM_CONFIG_FILENAME, DefaultDiagramConfigFilename, ref file))
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): could not get file ?");
                return false;
            }

            return m_diagram_settings.ReadDiagramConfig(file);
        }

        public bool WriteDiagramConfig()
        {
            string file = null;
            if (!GetUserFile(DIAGRAM_CONFIG_FILENAME, DefaultDiagramConfigFilename, ref file))
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): could not get file ?");
                return false;
            }

            // A failed local write returns false before PutFile, so a half-written file is never
            // handed to the store.
            if (!m_diagram_settings.WriteDiagramConfig(file))
                return false;

            if (AppSettings.UserManagementActive)
                return PutFile(file, DIAGRAM_CONFIG_FILENAME);

            return true;
        }

        #endregion
    }
}
