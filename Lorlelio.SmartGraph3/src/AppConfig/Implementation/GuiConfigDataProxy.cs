/*
 * Reads and writes the view configuration XML of a GuiConfigData object, which this proxy creates
 * from the protocol manager and app settings and exposes as ConfigData. Both directions get a
 * working path from the base class GetUserFile, offering a default under the user-specific data
 * folder, and log and return false if no path is given. After a write, the file goes to PutFile
 * only when user management is active.
 */
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.AppConfig.Implementation
{
    public class GuiConfigDataProxy : AConfigFileProxy, IGuiConfigDataProxy
    {
        /// <summary>
        /// The same object serves every read and write, so a write saves whatever state the last
        /// read and any later changes left in it.
        /// </summary>
        private readonly IGuiConfigData m_config_data;

        #region XML View Config filename constants

        private const string CONFIG_FILENAME = "ViewConfiguration.xml";

        #endregion

        #region Con/Destructors

        public GuiConfigDataProxy(IAppSettings app_settings, IBackgroundServices background_services, IProtocolManager protocol_manager) :
            base(background_services.UserSpecificConfigFileStore, app_settings)
        {
            AppSettings = app_settings;
            BackgroundServices = background_services;
            m_config_data = new GuiConfigData(protocol_manager, app_settings);
        }

        private IAppSettings AppSettings { get; }
        private IBackgroundServices BackgroundServices { get; }

        #endregion

        public IGuiConfigData ConfigData { get { return m_config_data; } }

        private string UserSpecificDataPath
        {
            get
            {
                return AppSettings.ProgramSettings.UserSpecificDataPath;
            }
        }

        /// <summary>
        /// Adds a backslash only when the user data path lacks one, so one separator sits between
        /// the folder and ViewConfiguration.xml.
        /// </summary>
        private string DefaultDataDisplaysConfigFileName
        {
            get
            {
                string file = UserSpecificDataPath;
                if (!file.EndsWith("\\"))
                    file += "\\";
                file += CONFIG_FILENAME;
                return file;
            }
        }

        /// <summary>
        /// Returns true once a path is obtained; the outcome of ReadDataDisplayXmlConfigFile is not
        /// part of the return value.
        /// </summary>
        public bool ReadGuiConfigData()
        {
            string file = null;
            if (!GetUserFile(CONFIG_FILENAME, DefaultDataDisplaysConfigFileName, ref file))
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): could not get file ?");
                return false;
            }

            m_config_data.ReadDataDisplayXmlConfigFile(file);
            return true;
        }

        /// <summary>
        /// As with reading, true here means a path was found and, with user management active,
        /// PutFile succeeded; the XML write's own outcome is not checked.
        /// </summary>
        public bool WriteGuiConfigData()
        {
            string file = null;
            if (!GetUserFile(CONFIG_FILENAME, DefaultDataDisplaysConfigFileName, ref file))
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): could not get file ?");
                return false;
            }

            m_config_data.WriteDataDisplayXmlConfigFile(file);

            if (AppSettings.UserManagementActive)
                return PutFile(file, CONFIG_FILENAME);

            return true;
        }
    }
}
