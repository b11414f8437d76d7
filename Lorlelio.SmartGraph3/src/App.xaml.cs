using System;
using System.Reflection;
using System.Windows;
using Lorlelio.SmartGraph3.AppConfig.Implementation;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.AutoUpdate.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.Dialogs.Commands;
using Lorlelio.SmartGraph3.EmbeddedServices.Implementation;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.SmartGraph3.IPCLayer.Implementation;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3
{
	/// <summary>
	/// The GUI program. Start: settings, background services (in this process, or the service's over
	/// remoting when the IPC settings say the engine runs there), logon when user authorization is
	/// on, the user's settings, the saved layout, the main window and the update check. Exit: the
	/// settings and the layout are written and the background services disconnected.
	/// </summary>
	public partial class App : Application
	{
		private IBackgroundServices m_background_services;
		private IGuiConfigDataProxy m_gui_config;
		private MainWindowViewModel m_main_window_view_model;

		public IAppSettings AppSettings { get; private set; }

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			// Until the main window exists, closing a dialog (the logon) must not end the program.
			ShutdownMode = ShutdownMode.OnExplicitShutdown;
			try
			{
				AppSettings = new AppSettings();

				IIPCSettings ipc_settings = new IPCSettings(AppSettings.ProgramSettings);
				ipc_settings.ReadSettings();
				if (ipc_settings.UseService)
					m_background_services = new RemotingBackgroundServicesClient(ipc_settings, AppSettings.Client);
				else
					m_background_services = new DirectBackgroundServices(AppSettings.ProgramSettings);

				if (m_background_services.UserManager.GetUserAuthorizationEnabled(AppSettings.Client))
				{
					// A failed logon shuts the program down.
					new CommandLogon(null, m_background_services, AppSettings).Execute(null);
					if (!AppCntl.Instance.KeepRunning)
						return;
				}

				AppSettings.InitUserSettings(m_background_services);

				m_gui_config = new GuiConfigDataProxy(AppSettings, m_background_services, m_background_services.ProtocolManager);
				m_gui_config.ReadGuiConfigData();

				AutoUpdateManager auto_update_manager = new AutoUpdateManager(AppSettings);
				MainWindow main_window = new MainWindow();
				m_main_window_view_model = new MainWindowViewModel(main_window, AppSettings, m_background_services, m_gui_config, auto_update_manager);
				main_window.DataContext = m_main_window_view_model;
				MainWindow = main_window;
				ShutdownMode = ShutdownMode.OnMainWindowClose;
				main_window.Show();
				auto_update_manager.StartAutoUpdateManagerThread();
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
				MessageBox.Show(ex.Message, TransLator.TransLate("MSGBOX_CAPTION_ERROR", "<Error>"));
				Shutdown();
			}
		}

		protected override void OnExit(ExitEventArgs e)
		{
			try
			{
				if (m_main_window_view_model != null)
					m_main_window_view_model.Close();
				if (m_gui_config != null)
				{
					AppSettings.WriteAppSettings();
					m_gui_config.WriteGuiConfigData();
				}
				if (m_background_services != null)
					m_background_services.Disconnect();
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
			}
			AppCntl.Instance.ShutDown();
			base.OnExit(e);
		}
	}
}
