/*
 * Sets up the program settings window. The constructor attaches the owner if there is one, loads
 * the XAML and centres the window on the screen when there is no owner. It then fills every tab
 * header, label, checkbox caption and tooltip with translated text. The OK handler only sets
 * DialogResult, and no setting values are read or stored in this code. DragWindow lets the window
 * be moved by a custom title bar.
 */
using System;
using System.Windows;
using System.Reflection;
using System.Windows.Input;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs
{
    /// <summary>
    /// Interaction logic for DlgProgramSettings.xaml
    /// </summary>
    public partial class DlgProgramSettings : Window
    {
        #region contructors

        public DlgProgramSettings(Window owner)
        {
            // With no owner, the window has nothing to centre over, so the check further down
            // centres it on the screen instead.
            if (owner != null)
            {
                Owner = owner;
            }

            InitializeComponent();

            // This runs after InitializeComponent, so it replaces any startup location set in the
            // XAML.
            if (owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // SetLanguage must come after InitializeComponent because it writes to the named mx_
            // elements, which are null until the XAML is loaded.
            SetLanguage();
        }

        #endregion

        /// <summary>
        /// set language
        /// </summary>
        private void SetLanguage()
        {
            // Each call passes a key and a text in angle brackets; the title is translated once
            // and copied into mx_titlebar so the custom title bar matches the window title.
            Title = TransLator.TransLate("DLG_PROGRAM_SETTINGS", "<program settings>");
            mx_titlebar.Text = Title;

            mx_tab_data_displays.Header = TransLator.TransLate("DLG_PROGRAM_SETTINGS_TAB_VIEW_SETTINGS", "<view settings>");
            mx_tab_folders.Header = TransLator.TransLate("DLG_PROGRAM_SETTINGS_TAB_FOLDERS", "<folders>");
            mx_tab_colors.Header = TransLator.TransLate("DLG_PROGRAM_SETTINGS_COLORS", "<colors>");

            mx_label_app_data_path.Text = TransLator.TransLate("DLG_PROGRAM_SETTINGS_APP_DATA_PATH", "<application data path>");
            mx_label_user_specific_data_path.Text = TransLator.TransLate("DLG_PROGRAM_SETTINGS_USER_SPECIFIC_DATA_PATH", "<user data path>");

            mx_label_max_curves_per_diagram.Text = TransLator.TransLate("DLG_PROGRAM_SETTINGS_MAX_CURVES_PER_DIAGRAM", "<max curves per diagram>");
            mx_label_max_diagrams_per_page.Text = TransLator.TransLate("DLG_PROGRAM_SETTINGS_MAX_DIAGRAMS_PER_PAGE", "<max diagrams per page>");
            mx_label_max_yaxis_per_diagram.Text = TransLator.TransLate("DLG_PROGRAM_SETTINGS_MAX_YAXIS_PER_DIAGRAM", "<max y-axis per diagram>");
            mx_checkbox_show_errors_in_table.Content = TransLator.TransLate("DLG_PROGRAM_SETTINGS_SHOW_ERRORS_IN_TABLE", "<show error values in table>");

            mx_label_stype_colors.Text = TransLator.TransLate("DLG_PROGRAM_SETTINGS_SENSOR_TYPE_COLORS", "<sensor type colors>");

            mx_label_diagram_color.Text = TransLator.TransLate("DLG_PROGRAM_SETTINGS_DIAGRAM_BG_COLOR", "<diagram background color>");

            mx_rb_dia_color_dark.Content = TransLator.TransLate("DLG_PROGRAM_SETTINGS_DIAGRAM_BG_COLOR_DARK", "<dark>");
            mx_rb_dia_color_light.Content = TransLator.TransLate("DLG_PROGRAM_SETTINGS_DIAGRAM_BG_COLOR_LIGHT", "<light>");

            mx_tab_update.Header = TransLator.TransLate("DLG_PROGRAM_SETTINGS_TAB_UPDATE", "<software update>");
            mx_checkbox_auto_check_for_updates.Content = TransLator.TransLate("DLG_PROGRAM_SETTINGS_AUTO_CHECK_UPDATES", "<automatic check for updates>");
            mx_label_auto_update_check_interval.Text = TransLator.TransLate("DLG_PROGRAM_SETTINGS_AUTO_CHECK_INTERVAL", "<auto check interval>");

            mx_checkbox_show_gaps_in_diagram.Content = TransLator.TransLate("DLG_PROGRAM_SETTINGS_SHOW_GAPS_IN_DIAGRAM", "<show gaps in diagrams after>");
            // The same tooltip key is used on the checkbox, the combo box and the label, so
            // hovering over any part of the gap setting shows the same explanation.
            mx_checkbox_show_gaps_in_diagram.ToolTip = TransLator.TransLate("DLG_PROGRAM_SETTINGS_TOOLTIP_SHOW_GAPS_IN_DIAGRAM", "<show gaps in diagrams if the specified number (or more) of measure values are missing>");
            mx_combo_valid_show_gaps_in_diagram_after.ToolTip = TransLator.TransLate("DLG_PROGRAM_SETTINGS_TOOLTIP_SHOW_GAPS_IN_DIAGRAM", "<show gaps in diagrams if the specified number (or more) of measure values are missing>");
            mx_label_show_gaps_in_diagram_after.Text = TransLator.TransLate("DLG_PROGRAM_SETTINGS_NUM_MISSING_VALUES", "<missing values>");
            mx_label_show_gaps_in_diagram_after.ToolTip = TransLator.TransLate("DLG_PROGRAM_SETTINGS_TOOLTIP_SHOW_GAPS_IN_DIAGRAM", "<show gaps in diagrams if the specified number (or more) of measure values are missing>");

            mx_tab_other.Header = TransLator.TransLate("DLG_PROGRAM_SETTINGS_TAB_OTHER", "<other>");
            mx_checkbox_device_clock_sync_enabled.Content = TransLator.TransLate("DLG_PROGRAM_SETTINGS_DEVICE_CLOCK_SYNC_DEFAULT_ENABLED", "<device clock sync active - default>");
            mx_checkbox_device_clock_sync_enabled.ToolTip = TransLator.TransLate("DLG_PROGRAM_SETTINGS_TOOLTIP_DEVICE_CLOCK_SYNC_DEFAULT_ENABLED", "<pre set device clock sync active (yes/no) for new devices to this value>");
            mx_label_default_temperature.Text = TransLator.TransLate("DLG_PROGRAM_SETTINGS_DEFAULT_TEMPERATURE", "<default temperature>");
            // The unit captions use the shared UNIT_ keys rather than keys for this dialog, so
            // their text matches other places that use those keys.
            mx_checkbox_deg_c.Content = TransLator.TransLate("UNIT_DEG_C", "<°C>");
            mx_checkbox_deg_f.Content = TransLator.TransLate("UNIT_DEG_F", "<°F>");
            mx_checkbox_deg_any.Content = TransLator.TransLate("DLG_PROGRAM_SETTINGS_UNIT_ANY", "<any>");

            mx_checkbox_sg3api_active.Content = TransLator.TransLate("DLG_PROGRAM_SETTINGS_SG3API_ACTIVE", "<SmartGraph3 API active>");
            mx_label_sg3api_port.Text = TransLator.TransLate("DLG_PROGRAM_SETTINGS_SG3API_PORT", "<port>");
            mx_label_end_autopoll_limit.Text = TransLator.TransLate("DLG_PROGRAM_SETTINGS_END_AUTOPOLL_ERRROR_LIMIT", "<autopoll error limit>");
            // The tooltip text says that a limit of 0 means auto poll is never ended.
            mx_label_end_autopoll_limit.ToolTip = TransLator.TransLate("DLG_PROGRAM_SETTINGS_TOOLTIP_END_AUTOPOLL_ERROR_LIMIT", "<end auto poll if more than the specified number of errors occured consecutively. 0 = do not end auto poll");

            mx_button_ok.Content = TransLator.TransLate("BUTTON_OK", "<ok>");
            mx_btn_cancel.Content = TransLator.TransLate("BUTTON_CANCEL", "<cancel>");
        }

        /// <summary>
        /// DragMove works only while the left mouse button is held down and throws
        /// InvalidOperationException otherwise, so this handler suits a left-button-down event.
        /// </summary>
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
                // Setting DialogResult closes the window and makes ShowDialog return true; if the
                // window was opened with Show, this throws InvalidOperationException, which is
                // logged below.
                DialogResult = true;
            }
            catch (Exception exception)
            {
                // The log entry gets the class and method name through reflection, so it names
                // this handler without a hard-coded string.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", exception.ToString());
            }
        }
    }
}
