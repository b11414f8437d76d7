/*
 * Opens the modal data-export dialog. A new dialog window is paired with a view model that
 * receives the parent window, the factory, the data source, the background services, the app
 * settings and the display view model passed as the parameter. The command is always enabled.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.Dialogs.Export;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.SmartGraph3.GUI.Model;

namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
    internal class CommandExportData : ICommand
    {

        readonly Window m_parent_window;

        readonly IDataSource m_data_source;

        readonly IBackgroundServices m_background_services;

        readonly IAppSettings m_app_settings;

        readonly ISG3Factory m_factory;

        public CommandExportData(Window parent_window, ISG3Factory factory, IDataSource data_source, IBackgroundServices background_services, IAppSettings app_settings) 
        {
            m_parent_window = parent_window;
            m_data_source = data_source;
            m_background_services = background_services;
            m_app_settings = app_settings;
            m_factory = factory;
        }

        public void Execute(object parameter)
        {
            // A parameter that is not an IDataDisplayViewModel becomes null and is still handed to
            // the dialog's view model unchecked.
            var view_model = parameter as IDataDisplayViewModel;
            var dlg = new DlgExportData( m_parent_window );
            var dlg_view_model = new DlgExportDataViewModel(m_parent_window, dlg, view_model, m_data_source, m_factory, m_background_services, m_app_settings);
            // The DataContext is set before ShowDialog so bindings see the view model when the
            // window opens; ShowDialog blocks until it closes, and its result is ignored.
            dlg.DataContext = dlg_view_model;
            dlg.ShowDialog();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

    }

}
