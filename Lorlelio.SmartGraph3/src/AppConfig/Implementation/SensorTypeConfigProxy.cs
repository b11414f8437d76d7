/*
 * Keeps a SensorTypeList and loads or saves its sensor type colour XML through the per-user config
 * file store. Both methods ask the base class GetUserFile for a working path, offering a default
 * under AppDataPath, and log and return false if that fails. A write saves the list to that path,
 * logs the path if the save fails, and hands the file to PutFile only when user management is
 * active.
 */
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.AppConfig.Implementation
{
    public class SensorTypeConfigProxy : AConfigFileProxy, ISensorTypeConfigProxy
    {
        /// <summary>
        /// Built at field initialisation, independent of the constructor arguments, and exposed
        /// unchanged through SensorTypeList; reads fill this instance and writes save it.
        /// </summary>
        private readonly ISensorTypeList m_sensor_type_list = new SensorTypeList();

        private const string CONFIG_FILENAME = "SensorTypeColors.xml";

        #region Con/Destructors

        public SensorTypeConfigProxy(IAppSettings app_settings, IBackgroundServices background_services, IProgramSettings program_settings) :
            base(background_services.UserSpecificConfigFileStore, app_settings)
        {
            AppSettings = app_settings;
            BackgroundServices = background_services;
            ProgramSettings = program_settings;
        }

        private IProgramSettings ProgramSettings { get; }
        private IAppSettings AppSettings { get; }
        private IBackgroundServices BackgroundServices { get; }

        #endregion

        /// <summary>
        /// Joins with a single backslash whether or not AppDataPath already ends in one, e.g.
        /// C:\Data gives C:\Data\SensorTypeColors.xml.
        /// </summary>
        private string DefaultSensorTypeColorConfigFile
        {
            get
            {
                if (ProgramSettings.AppDataPath.EndsWith("\\"))
                    return ProgramSettings.AppDataPath + CONFIG_FILENAME;

                return ProgramSettings.AppDataPath + "\\" + CONFIG_FILENAME;
            }
        }


        public ISensorTypeList SensorTypeList { get { return m_sensor_type_list; } }


        public bool ReadSensorTypeConfig()
        {
            string file = null;
            if (!GetUserFile(CONFIG_FILENAME, DefaultSensorTypeColorConfigFile, ref file))
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): could not get file ?");
                return false;
            }

            return m_sensor_type_list.ReadFromConfigFile(file);
        }

        /// <summary>
        /// Unlike the read, a failed save is logged together with the path. PutFile is reached only
        /// after a successful save and only with user management active.
        /// </summary>
        public bool WriteSensorTypeConfig()
        {
            string file = null;
            if (!GetUserFile(CONFIG_FILENAME, DefaultSensorTypeColorConfigFile, ref file))
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): could not get file ?");
                return false;
            }

            if (!m_sensor_type_list.WriteToConfigFile(file))
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): error writing to config file {0}", file);
                return false;
            }

            if (AppSettings.UserManagementActive)
                return PutFile(file, CONFIG_FILENAME);

            return true;
        }
    }
}
