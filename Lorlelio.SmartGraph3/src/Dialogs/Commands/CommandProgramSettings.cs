/*
 * Opens the modal program settings dialog and remembers whether it was confirmed. When the
 * parameter is a curve view model, the sensor type of its channel is passed to the dialog's view
 * model; otherwise null is passed. A constructor flag makes the dialog open on its colors tab.
 * After the dialog closes, ColorChanged reports whether DialogResult was true, so callers read it
 * after Execute returns.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation;


namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
	class CommandProgramSettings : ICommand
	{
		private readonly Window					    m_parent_window;
		private readonly bool					    m_show_color;
		/// <summary>
		/// This is the only mutable state; each Execute overwrites it and ColorChanged reads it.
		/// </summary>
		private bool							    m_color_changed;
		private readonly IAppSettings			    m_app_settings;
		private readonly IDialogManager			    m_dialog_manager;
		private readonly IBackgroundServices	    m_background_services;


		public CommandProgramSettings(
			Window parent_window,
			IAppSettings app_settings,
			IDialogManager dialog_manager,
			IBackgroundServices background_services,
			bool show_color = false
		)
		{
			m_parent_window			= parent_window;
			m_show_color			= show_color;
			m_background_services	= background_services;
			m_app_settings			= app_settings;
			m_dialog_manager		= dialog_manager;
		}

		public void Execute( object parameter )
		{
		    CurveViewModel curve_view_model = parameter as CurveViewModel;
		    // This stays null for any parameter that is not a CurveViewModel, including null.
		    ISensorTypeInfo sensor_type_info = null;
		    if ( curve_view_model != null )
		    {
		        sensor_type_info = curve_view_model.SensorChannel.ChannelSensorType;
		    }
			DlgProgramSettings dialog_window = new DlgProgramSettings( m_parent_window );
			DlgProgramSettingsViewModel view_model = new DlgProgramSettingsViewModel(
				m_parent_window,
				dialog_window,
			    sensor_type_info,
				m_app_settings,
				m_dialog_manager,
				m_background_services
			);
			dialog_window.DataContext = view_model;
		    // With show_color set, the dialog opens on the colors tab.
		    if ( m_show_color )
		    {
		        dialog_window.mx_tab_colors.IsSelected = true;
		    }
			dialog_window.ShowDialog();
			// DialogResult is a nullable bool, so false and null both count as unchanged; a dialog
			// closed without confirming yields false.
			m_color_changed = dialog_window.DialogResult == true;
		}

		/// <summary>
		/// Holds the outcome of the most recent Execute, and is false before the first run.
		/// </summary>
		public bool ColorChanged
		{
			get
			{
				return m_color_changed;
			}
		}

		public bool CanExecute( object parameter )
		{
			return true;
		}

		public event EventHandler CanExecuteChanged;
	} // end of class CommandProgramSettings
} // end of namespace Lorlelio.SmartGraph3.Dialogs.Commands
