/*
 * Gives callers in the same process direct access to the background services by forwarding every
 * member to the object returned by SG3BackgroundServices.Instance. The constructor loads
 * background settings from the program settings, hands them to that object and starts its
 * services. After that, the properties and methods only read from or call into that object, and
 * Disconnect stops its services.
 */
using Lorlelio.SmartGraph3.BackgroundServices.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.BusinessLayer.UserSpecificConfigData.Model;

namespace Lorlelio.SmartGraph3.EmbeddedServices.Implementation
{
    public class DirectBackgroundServices : IBackgroundServices
    {
        /// <summary>
        /// Every member reads or calls through this reference, which the constructor sets once.
        /// </summary>
        private readonly ISG3BackgroundServices m_sg3_background_services;

        public DirectBackgroundServices(IProgramSettings program_settings)
        {
            IBackgroundSettings background_setgs = new BackgroundSetgs(program_settings);
            // The settings are read before they are assigned, so the services that start below see
            // the loaded values rather than an unread settings object.
            background_setgs.ReadBackgroundSettings();
            m_sg3_background_services = SG3BackgroundServices.Instance;
            m_sg3_background_services.BackgroundSettings = background_setgs;
            // The settings must be assigned before this call so that the services start with them;
            // the null argument is passed on unchanged.
            m_sg3_background_services.StartServices(null);
        }

        public IUserSpecificConfigFileStore UserSpecificConfigFileStore
        {
            get { return m_sg3_background_services.UserSpecificConfigFileStore; }
        }

        public IBackgroundSettings GetBackgroundSettings()
        {
            return m_sg3_background_services.BackgroundSettings;
        }

        /// <summary>
        /// This only swaps the settings reference on the background services; nothing is restarted
        /// here.
        /// </summary>
        public void SetBackroundSettings(IBackgroundSettings settings)
        {
            m_sg3_background_services.BackgroundSettings = settings;
        }

        public ISmartGraph3APIServer SmartGraph3API
        {
            get { return m_sg3_background_services.SmartGraph3API; }
        }

        public bool StartSG3API()
        {
            return m_sg3_background_services.StartSG3API();
        }

        public bool StopSG3API()
        {
            return m_sg3_background_services.StopSG3API();
        }

        public IDataSource DataSource
        {
            get { return m_sg3_background_services.DataSource; }
        }

        public IUSBMonitor USBMonitor
        {
            get { return m_sg3_background_services.USBMonitor; }
        }

        public IDeviceManager DeviceManager
        {
            get { return m_sg3_background_services.DeviceManager; }
        }

        public IProtocolManager ProtocolManager
        {
            get { return m_sg3_background_services.ProtocolManager; }
        }

        public IUDPServer UDPServer
        {
            get { return m_sg3_background_services.UDPServer; }
        }

        public ISmartGraphUserManager UserManager
        {
            get { return m_sg3_background_services.UserManager; }
        }

        /// <summary>
        /// The reference stays set after the services stop, so later member calls still reach the
        /// same object.
        /// </summary>
        public void Disconnect()
        {
            m_sg3_background_services.StopServices();
        }
    }
}
