/*
 * Sets up the serial port selection window. The constructor sets the owner, loads the XAML and
 * translates the title, the title bar and both buttons. DragWindow moves the window, and the OK
 * handler closes it with a true result. The port list and the configuration command are not
 * handled in this class.
 */
using System;
using System.Windows;
using System.Reflection;
using System.Windows.Input;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
using System.IO.Ports;

namespace Lorlelio.SmartGraph3.Dialogs
{
    /// <summary>
    /// Interaction logic for dlgSelectSerialPorts.xaml
    /// </summary>
    public partial class DlgSelectSerialPorts : Window
    {
        #region constructors

        public DlgSelectSerialPorts(Window owner)
        {
            // Owner is assigned as given, null included, and this code sets no startup location.
            Owner = owner;
            InitializeComponent();
            SetLanguage();
        }

        #endregion

        /// <summary>
        /// set language
        /// </summary>
        private void SetLanguage()
        {
            Title = TransLator.TransLate("DLG_COMM_CONFIG", "<configure communication>");
            mx_titlebar.Text = Title;
            mx_btn_cancel.Content = TransLator.TransLate("BUTTON_CANCEL", "<cancel>");
            mx_button_ok.Content = TransLator.TransLate("BUTTON_OK", "<ok>");
        }

        public void DragWindow(object sender, MouseButtonEventArgs args)
        {
            this.DragMove();
        }

        /// <summary>
        /// handler for buton ok click
        /// </summary>
        /// <param name="sender">the caller</param>
        /// <param name="e">the event</param>
        private void OnButtonOkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // This only closes the dialog with a true result; it applies no port changes
                // itself, and if the window was not opened with ShowDialog, the exception is
                // logged below.
                DialogResult = true;
            }
            catch (Exception exception)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", exception.ToString());
            }
        }
    }
}
