/*
 * Shows the device status and protocol windows, owned by the main window. Each window is created
 * on its first call and reused while it stays open; when it closes, its view model is disposed and
 * the field is cleared, so the next call builds a fresh one. Calls from another thread are posted
 * to the owner's dispatcher with BeginInvoke and return before the window is shown.
 */
using System;
using System.Windows;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.GUI.Windows;

namespace Lorlelio.SmartGraph3.GUI
{
	/// <summary>
	/// Opens the main window's two modeless windows, one of each at a time: the device status
	/// window and the protocol window. Callable from any thread.
	/// </summary>
	public class DialogManager : IDialogManager
	{
		private readonly Window m_owner;
		private readonly IBackgroundServices m_background_services;
		private readonly IAppSettings m_app_settings;
		private DeviceStatusWindow m_device_status_window;
		private ProtocolWindow m_protocol_window;

		public DialogManager(Window owner, IBackgroundServices background_services, IAppSettings app_settings)
		{
			m_owner = owner;
			m_background_services = background_services;
			m_app_settings = app_settings;
		}

		public void ShowDeviceStatusDlg(ISG3GuiClient client, bool activate)
		{
			// Off the UI thread the call is posted to the owner's dispatcher and repeated there,
			// since windows can only be used on that thread.
			if (!m_owner.Dispatcher.CheckAccess())
			{
				m_owner.Dispatcher.BeginInvoke(new Action(() => ShowDeviceStatusDlg(client, activate)));
				return;
			}
			if (m_device_status_window == null)
			{
				DeviceStatusViewModel view_model = new DeviceStatusViewModel(m_background_services, client, m_owner.Dispatcher);
				m_device_status_window = new DeviceStatusWindow(m_owner) { DataContext = view_model };
				// Clearing the field on close is what lets a later call create a new window
				// instead of showing a closed one.
				m_device_status_window.Closed += (sender, e) => { view_model.Dispose(); m_device_status_window = null; };
			}
			// Set before every Show, so with activate false an already open window is brought up
			// without taking the focus.
			m_device_status_window.ShowActivated = activate;
			m_device_status_window.Show();
			if (activate)
				m_device_status_window.Activate();
		}

		public void ShowProtocolDlg()
		{
			if (!m_owner.Dispatcher.CheckAccess())
			{
				m_owner.Dispatcher.BeginInvoke(new Action(ShowProtocolDlg));
				return;
			}
			if (m_protocol_window == null)
			{
				ProtocolViewModel view_model = new ProtocolViewModel(m_background_services, m_app_settings.Client, m_owner.Dispatcher);
				m_protocol_window = new ProtocolWindow(m_owner) { DataContext = view_model };
				m_protocol_window.Closed += (sender, e) => { view_model.Dispose(); m_protocol_window = null; };
			}
			// Unlike the device status window, this one is always activated.
			m_protocol_window.Show();
			m_protocol_window.Activate();
		}
	}
}
