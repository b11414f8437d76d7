/*
 * Registers the Windows service with the install tooling: the RunInstaller attribute lets the
 * installer find this class, and InitializeComponent adds a process installer running as
 * LocalSystem and a service installer named SmartGraph3Service with automatic start.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
namespace SmartGraph3Service
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller SG3ServiceProcessInstaller;
        private ServiceInstaller SG3ServiceInstaller;
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void SG3ServiceProcessInstaller_AfterInstall(object sender, InstallEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// This service name matches the ServiceName set in SG3Service.
        /// </summary>
        private void InitializeComponent()
        {
            SG3ServiceProcessInstaller = new ServiceProcessInstaller();
            SG3ServiceInstaller = new ServiceInstaller();
            // SG3ServiceProcessInstaller
            SG3ServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            SG3ServiceProcessInstaller.Password = null;
            SG3ServiceProcessInstaller.Username = null;
            SG3ServiceProcessInstaller.AfterInstall += SG3ServiceProcessInstaller_AfterInstall;
            // SG3ServiceInstaller
            SG3ServiceInstaller.ServiceName = "SmartGraph3Service";
            SG3ServiceInstaller.StartType = ServiceStartMode.Automatic;
            // ProjectInstaller
            Installers.AddRange(new Installer[] {
                                                    SG3ServiceProcessInstaller,
                                                    SG3ServiceInstaller});
        }
    }
}
