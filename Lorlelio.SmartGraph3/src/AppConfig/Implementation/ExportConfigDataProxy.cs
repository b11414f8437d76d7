/*
 * Loads and saves CSV export settings for the current user through the user-specific config file
 * store handed to the base class. Read and write first get a file path from GetUserFile, with
 * ExportConfig.ini in the user data path as the default. ReadExportParams loads into the one
 * parameter object that ExportParams returns. A write goes to the local file, which goes back to
 * the store with PutFile only when user management is active.
 */
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Export.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Export.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.AppConfig.Implementation
{
    /// <summary>
    /// Keeps one CSVExportParams for the lifetime of the proxy, and ExportParams always returns it.
    /// </summary>
    internal class ExportConfigDataProxy : AConfigFileProxy, IExportConfigDataProxy
    {
        /// <summary>
        /// The same name serves as the key given to GetUserFile and PutFile and as the file name in
        /// the default path.
        /// </summary>
        private const string CONFIG_FILENAME = "ExportConfig.ini";

        #region Con/Destructors

        public ExportConfigDataProxy(IAppSettings app_settings, IBackgroundServices background_services) :
            base(background_services.UserSpecificConfigFileStore, app_settings)
        {
            AppSettings = app_settings;
            BackgroundServices = background_services;
        }

        private IAppSettings AppSettings { get; }
        private IBackgroundServices BackgroundServices { get; }

        #endregion

        /// <summary>
        /// ReadExportParams calls ReadExportConfig on this same object instead of creating a new
        /// one.
        /// </summary>
        private readonly ICSVExportParams m_csv_export_params = new CSVExportParams();

        public ICSVExportParams ExportParams { get { return m_csv_export_params; } }

        private string DefaultExportConfigFile
        {
            get
            {
                // Unlike the diagram and sensor type proxies, which use AppDataPath, this default
                // is under the user-specific data path.
                string file = AppSettings.ProgramSettings.UserSpecificDataPath;
                // The separator is added only when it is missing, so "...\Data" and "...\Data\"
                // both give "...\Data\ExportConfig.ini".
                if (!file.EndsWith("\\"))
                    file += "\\";
                file += CONFIG_FILENAME;
                return file;
            }
        }

        public bool ReadExportParams()
        {
            string file = null;
            // When no path is obtained, the failure is logged and false is returned without
            // reading.
            if (!GetUserFile(CONFIG_FILENAME, DefaultExportConfigFile, ref file))
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): could not get file ?");
                return false;
            }

            // The result of ReadExportConfig is not checked. True here means only that a file path
            // was obtained.
            m_csv_export_params.ReadExportConfig(file);
            return true;
        }

        public bool WriteExportParams()
        {
            string file = null;
            if (!GetUserFile(CONFIG_FILENAME, DefaultExportConfigFile, ref file))
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): could not get file ?");
                return false;
            }

            // The write result is checked before PutFile.
            if (!m_csv_export_params.WriteExportConfig(file))
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): could not write file ?");
                return false;
            }

            // Without user management, the local write is the whole save and true is returned.
            if (AppSettings.UserManagementActive)
                return PutFile(file, CONFIG_FILENAME);

            return true;
        }
    }
}
