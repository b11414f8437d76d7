/*
 * When executed, records a ProgramOptionChanged event with no error code in the protocol for the
 * current client. It opens no dialog, ignores its parameter and is always enabled.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.GUI.Printing;


namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
	class CommandPrintSetup : ICommand
	{
		private readonly IProtocolManager	m_protocol_manager;
		private readonly IAppSettings		m_app_settings;

		public CommandPrintSetup(
			IProtocolManager protocol_manager,
			IAppSettings app_settings )
		{
			m_protocol_manager = protocol_manager;
			m_app_settings = app_settings;
		}

		public void Execute( object parameter )
		{
			// The event text is the command's class name and the detail text is empty.
			m_protocol_manager.AddEvent(
				m_app_settings.Client,
				false,
				ElementTypeEnum.System,
				Guid.Empty,
				EventTypeEnum.ProgramOptionChanged,
				SG3ErrorCodeEnum.NoError,
				"CommandPrintSetup",
				"",
				true,
				false );
		}

		public bool CanExecute( object parameter )
		{
			return true;
		}

		public event EventHandler CanExecuteChanged;
	} // end of class CommandPrintSetup
} // end of namespace Lorlelio.SmartGraph3.Dialogs.Commands
