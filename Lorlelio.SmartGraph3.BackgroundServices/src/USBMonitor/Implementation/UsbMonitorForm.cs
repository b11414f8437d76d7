/*
 * A hidden Windows Forms window receives USB device-change notices and keeps a device list
 * current. Its handle goes to UsbMonitorCore, which fills the shared USBDeviceList with a scan at
 * construction and then updates it from WM_DEVICECHANGE in WndProc. Those updates and
 * GetConnectionForDevice lookups share one critical section. RunMonitorLoop blocks in ShowDialog
 * until EndMonitor closes the form through the supplied Dispatcher. Firmware-needed notices from
 * the core are passed on to NewDeviceNeedsFirmware subscribers, and the finalizer detaches them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Threading;

using Microsoft.Win32;

using Lorlelio.Communication.Implementation;
using Lorlelio.SmartGraph3.BackgroundServices.USBMonitor.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.Tools;
using Lorlelio.Tools.Locking;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.USBMonitor.Implementation
{
	public class UsbMonitorForm : Form, IUsbMonitor
	{
		private readonly ISG3BackgroundServices m_sg3_background_services;
		private readonly UsbMonitorCore m_usb_core;
		private readonly Dispatcher m_dispatcher;

		private delegate void EndMonitorDelegate();

		/// <summary>
		/// Mirrors every handler added through NewDeviceNeedsFirmware so
		/// ClearNewDeviceNeedsFirmwareEvent can remove each one; a handler added twice is listed
		/// twice.
		/// </summary>
		private readonly ArrayList m_new_device_needs_firmware_delegates = new ArrayList();

		/// <summary>
		/// Guards m_device_list; LockSection can fail, and then callers log and skip their work
		/// rather than touch the list unguarded.
		/// </summary>
		private readonly CriticalSection m_critical_section = new CriticalSection("USBDeviceList", 2000, DebugFlags.DebugUSBDeviceListLocking);
		private readonly USBDeviceList m_device_list = new USBDeviceList();

		public UsbMonitorForm(ISG3BackgroundServices sg3_background_services, Dispatcher dispatcher)
		{
			m_sg3_background_services = sg3_background_services;
			m_dispatcher = dispatcher;

			InitializeComponent();

			MakeInvisible();

			// Reading Handle creates the native window if it does not exist yet, so the core is
			// given a live handle; this must follow InitializeComponent and MakeInvisible.
			m_usb_core = new UsbMonitorCore(m_sg3_background_services, Handle, false);
			m_usb_core.NewDeviceNeedsFirmware += OnNewDeviceNeedsFirmware;
			// The first scan fills m_device_list before any message loop runs; it is not taken
			// under the critical section.
			m_usb_core.ScanDevices(null, m_device_list, null);
		}

		private void MakeInvisible()
		{
			FormBorderStyle = FormBorderStyle.None;
			Visible = false;
			Text = "SmartGraph3 USBMonitor";
			Location = new Point(0, 0);
			this.Height = 0;
			this.Width = 0;
		}

		/// <summary>
		/// Unhooks from the core and drops all subscribers so neither keeps calling into this form.
		/// </summary>
		~UsbMonitorForm()
		{
			m_usb_core.NewDeviceNeedsFirmware -= OnNewDeviceNeedsFirmware;
			ClearNewDeviceNeedsFirmwareEvent();
		}

		/// <summary>
		/// ShowDialog runs a modal message loop and blocks the caller until the form closes; device
		/// changes reach WndProc only while it runs.
		/// </summary>
		public void RunMonitorLoop()
		{
			ShowDialog();
		}

		public void EndMonitor()
		{
			CloseFormViaDisplatcher();
		}

		/// <summary>
		/// Invoke runs EndUsbMonitor synchronously on the dispatcher's thread; with a null
		/// dispatcher nothing is closed and the loop keeps running. Failures are logged, not
		/// thrown.
		/// </summary>
		public void CloseFormViaDisplatcher()
		{
			try
			{
				var end_monitor_delegate = new EndMonitorDelegate(EndUsbMonitor);
				if (m_dispatcher != null)
					m_dispatcher.Invoke(end_monitor_delegate, DispatcherPriority.Normal);
			}
			catch (Exception e)
			{
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e);
			}
		}

		private void EndUsbMonitor()
		{
			try
			{
				Close();
			}
			catch (Exception e)
			{
				ErrorLog.WriteLog("{0}.{1}() exception {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e);
			}
		}

		private void OnNewDeviceNeedsFirmware(IUSBDevice device, INewDeviceNeedsFirmwareEventArguments ea)
		{
			RaiseNewDeviceNeedsFirmwareEvent(device, ea);
		}

		private event NewDeviceNeedsFirmwareEvent InternalNewDeviceNeedsFirmwareEvent;
		/// <summary>
		/// Wraps the private event so that each add or remove is also recorded in
		/// m_new_device_needs_firmware_delegates.
		/// </summary>
		public event NewDeviceNeedsFirmwareEvent NewDeviceNeedsFirmware
		{
			add
			{
				InternalNewDeviceNeedsFirmwareEvent += value;
				m_new_device_needs_firmware_delegates.Add(value);
			}
			remove
			{
				InternalNewDeviceNeedsFirmwareEvent -= value;
				m_new_device_needs_firmware_delegates.Remove(value);
			}
		}

		private void RaiseNewDeviceNeedsFirmwareEvent(IUSBDevice device, INewDeviceNeedsFirmwareEventArguments ea)
		{
			// The local copy keeps the null check and the call on the same delegate even if a
			// handler is removed in between.
			var ev = InternalNewDeviceNeedsFirmwareEvent;
			if (ev != null)
				ev(device, ea);
		}

		private void ClearNewDeviceNeedsFirmwareEvent()
		{
			foreach (NewDeviceNeedsFirmwareEvent ev in m_new_device_needs_firmware_delegates)
				InternalNewDeviceNeedsFirmwareEvent -= ev;
			m_new_device_needs_firmware_delegates.Clear();
		}



		/// <summary>
		/// Returns null when the lock times out or the lookup throws, so callers must treat null as
		/// a possible answer.
		/// </summary>
		public USBConnection GetConnectionForDevice(ulong device_specific_id)
		{
			if (!m_critical_section.LockSection(MethodInfo.GetCurrentMethod().Name))
			{
				ErrorLog.WriteLog("{0}.{1}(): could not lock section", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);
				return null;
			}
			try
			{
				return m_device_list.GetConnectionForDevice(device_specific_id);
			}
			catch (Exception e)
			{
				ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e);
				return null;
			}
			finally
			{
				m_critical_section.ReleaseSection(MethodInfo.GetCurrentMethod().Name);
			}
		}

		protected override void WndProc(ref Message m)
		{
			try
			{
				// The device list is updated only while the section is
				// held, so GetConnectionForDevice never reads it mid-change. If the lock fails,
				// the change is only logged and this notice is lost.
				if (m.Msg == Win32DeviceManagement.WM_DEVICECHANGE)
				{
					if (!m_critical_section.LockSection(MethodInfo.GetCurrentMethod().Name))
					{
						ErrorLog.WriteLog("{0}.{1}(): could not lock section", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name);
					}
					else
					{
						try
						{
							m_usb_core.OnDeviceChange(m, m_device_list, null);
						}
						catch (Exception e)
						{
							ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e);
						}
						finally
						{
							m_critical_section.ReleaseSection(MethodInfo.GetCurrentMethod().Name);
						}
					}
				}
				// Runs for every message, including device changes whose lock attempt failed.
				base.WndProc(ref m);
			}
			catch (Exception e)
			{
				ErrorLog.WriteLog("{0}.{1}() exception {2}", MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e);
				// Exceptions from message handling are logged and then rethrown to the message
				// loop.
				throw;
			}
		}

		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Layout only; MakeInvisible later overrides the border, text, location and size set here.
		/// </summary>
		private void InitializeComponent()
		{
			textBox1 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(12, 24);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(268, 230);
			this.textBox1.TabIndex = 0;
			// 
			// UsbMonitor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ControlBox = false;
			this.Controls.Add(this.textBox1);
			this.MaximizeBox = false;
			this.Name = "UsbMonitor";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "SmartGraph3";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TextBox textBox1;

	}
}
