/*
 * Prints a data display through a modal print preview. Execute accepts either a data display view
 * model or the config data of a display. For config data, it first makes that display the selected
 * one on the main window view model and then prints the selection. The preview view model is built
 * before the window is shown. If that construction throws an ApplicationException, the preview is
 * skipped. Any other failure is logged and also recorded as a printing error event through the
 * protocol manager.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.SmartGraph3.GUI.Printing;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;


namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
	class CommandPrintDataDisplay : ICommand
	{
		private readonly MainWindowViewModel	   m_main_window_view_model;
		private readonly IProtocolManager	       m_protocol_manager;
		private readonly IAppSettings			   m_app_settings;
		private readonly Window					   m_parent_window;

		public CommandPrintDataDisplay(
			Window parent_window,
			MainWindowViewModel main_window_view_model,
			IAppSettings app_settings,
            IProtocolManager protocol_manager
		)
		{
			m_parent_window = parent_window;
			m_protocol_manager = protocol_manager;
			m_main_window_view_model = main_window_view_model;
			m_app_settings = app_settings;
		}

		public void Execute( object parameter )
		{
		    IDataDisplayViewModel view_model = parameter as IDataDisplayViewModel;
		    if ( view_model == null )
		    {
		        IDataDisplayConfigData data_display_config_data = parameter as IDataDisplayConfigData ;
		        if ( data_display_config_data == null )
		        {
		            // A null parameter, or one of any other type, fails both casts, so the command
		            // returns without printing or logging.
		            return;
		        }
		        // The selection is switched only when the ids differ; either way, the selected
		        // display is the one printed.
		        if ( ! m_main_window_view_model.SelectedDataDisplay.DataDisplayId.Equals( data_display_config_data.DataDisplayId ) )
		        {
		            m_main_window_view_model.SelectDataDisplay( data_display_config_data.DataDisplayId );
		        }
		        view_model = m_main_window_view_model.SelectedDataDisplay;
		    }
			try
			{
				PrintPreview preview_window = new PrintPreview( m_parent_window );

				PrintPreviewViewModel preview_view_model = null;
				try
				{
					preview_view_model = new PrintPreviewViewModel(
						preview_window,
						view_model, m_protocol_manager,
						m_app_settings
					);
				}
				catch ( ApplicationException app_exc )
				{
				    // Construction threw, so the variable was never assigned; the null check below
				    // then skips showing the preview entirely.
				    preview_view_model = null;
				    // This failure is logged only when the PrintHighlevel debug flag is active,
				    // and unlike the outer handler it adds no protocol event.
				    if ( ErrorLog.IsDebugLevelActive( DebugFlags.PrintHighlevel ) )
				    {
				        ErrorLog.WriteLog(
				            "{0}.{1}(): error preparing print preview {2}",
				            MethodBase.GetCurrentMethod().DeclaringType,
				            MethodBase.GetCurrentMethod().Name,
				            app_exc.ToString()
				        );
				    }
				}
				if ( preview_view_model != null )
				{
				    preview_window.DataContext = preview_view_model;
				    // Errors while the preview is open are caught here, so the view model below is
				    // still disposed.
				    try
				    {
				        preview_window.ShowDialog();
				    }
				    catch ( Exception exception )
				    {
				        ErrorLog.WriteLog(
				            "{0}.{1}(): exception {2}",
				            MethodBase.GetCurrentMethod().DeclaringType,
				            MethodBase.GetCurrentMethod().Name,
				            exception.ToString()
				        );
				    }
				    preview_view_model.Dispose();
				}
			}
			catch( Exception exception )
			{
				ErrorLog.WriteLog(
					"{0}.{1}(): exception {2}",
					MethodBase.GetCurrentMethod().DeclaringType,
					MethodBase.GetCurrentMethod().Name,
					exception.ToString()
				);
				// Besides the log entry, a PrintingError event is added for the current client,
				// carrying the translated view label and the exception message.
				m_protocol_manager.AddEvent(
					m_app_settings.Client,
					false,
					ElementTypeEnum.System,
					Guid.Empty,
					EventTypeEnum.PrintingError,
					SG3ErrorCodeEnum.ErrorGenericPrinitingError,
					TransLator.TransLate( "VIEW_ELEMENT_VIEW", "<view>" ),
					exception.Message,
					true,
					false
				);
			}
		}

		public bool CanExecute( object parameter )
		{
			// Always enabled; unusable parameters are filtered inside Execute instead.
			return true;
		}

		public event EventHandler CanExecuteChanged;
	} // end of class CommandPrintDataDisplay
} // end of namespace Lorlelio.SmartGraph3.Dialogs.Commands
