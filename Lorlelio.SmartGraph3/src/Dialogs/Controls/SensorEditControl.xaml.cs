/*
 * A WPF user control for editing a sensor's information, alarm and display settings. The
 * constructor builds the XAML elements and then fills every tab header, label, checkbox and radio
 * button text through TransLator. The offset field is guarded by a modal password dialog that
 * opens when the field gets keyboard focus. Two flags carry the state between focus events:
 * whether the password was accepted, and whether the dialog is showing now.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
    /// <summary>
    /// Interaction logic for SensorEditControl.xaml
    /// </summary>
    public partial class SensorEditControl : UserControl
    {
        /// <summary>
        /// Set only when the password dialog returns true and never cleared, so the offset stays
        /// unlocked for the rest of this control's life.
        /// </summary>
        bool m_password_entered;
        /// <summary>
        /// Blocks re-entry while the modal dialog is open, since opening it or moving focus can
        /// raise focus events again.
        /// </summary>
        bool m_pw_window_open;

        public SensorEditControl()
        {
            // Must come before SetLanguage, because the named elements it writes to are created
            // here.
            InitializeComponent();
            SetLanguage();
        }

        void SetLanguage()
        {
            // Each text is the result of TransLate for a resource key, with a bracketed default
            // text as the second argument.
            mx_tab_info.Header                      = TransLator.TransLate("DLG_SENSOR_EDIT_TAB_INFO", "<information>");
            mx_label_sensor_description.Text        = TransLator.TransLate("DLG_SENSOR_EDIT_SENSOR_DESCR", "<description>");
            mx_label_sensor_name.Text               = TransLator.TransLate("DLG_SENSOR_EDIT_SENSOR_NAME", "<name>");
            mx_label_offset.Text                    = TransLator.TransLate("DLG_SENSOR_EDIT_USER_OFFSET", "<offset>");
            mx_label_sensortype.Text                = TransLator.TransLate("DLG_SENSOR_EDIT_SENSOR_TYPE", "<sensor type:>");
            mx_label_sensorpcb.Text                 = TransLator.TransLate("DLG_SENSOR_EDIT_SENSOR_PCB", "<sensor-pcb:>");
            mx_label_device_channel.Text            = TransLator.TransLate("DLG_SENSOR_EDIT_DEVICE_CHANNEL_GROUP", "<channel group>");
            mx_label_device_sub_channel.Text        = TransLator.TransLate("DLG_SENSOR_EDIT_DEVICE_CHANNEL", "<device channel>");
            mx_tab_alarm.Header                     = TransLator.TransLate("DLG_SENSOR_EDIT_TAB_ALARM", "<alarm>");
            mx_checkbox_alarm_active.Content        = TransLator.TransLate("DLG_SENSOR_EDIT_ALARM_ACTIVE", "<alarm active>");
            mx_label_alarm_mode.Text                = TransLator.TransLate("DLG_SENSOR_EDIT_ALARM_MODE", "<alarm at>");
            mx_rb_alarm_store.Content               = TransLator.TransLate("DLG_SENSOR_EDIT_ALARM_AT_STORING", "<storing>");
            mx_rb_alarm_sample.Content              = TransLator.TransLate("DLG_SENSOR_EDIT_ALARM_AT_SAMPLE", "<sample>");
            mx_label_alarm_min.Text                 = TransLator.TransLate("DLG_SENSOR_EDIT_ALARM_MIN", "<alarm min>");
            mx_label_alarm_max.Text                 = TransLator.TransLate("DLG_SENSOR_EDIT_ALARM_MAX", "<alarm max>");
            mx_label_alarm_hyst.Text                = TransLator.TransLate("DLG_SENSOR_EDIT_ALARM_HYST", "<alarm hyst>");
            mx_button_show_alarm_history.Content    = TransLator.TransLate("DLG_SENSOR_EDIT_SHOW_ALARM_HISTORY", "<show alarm history>");
            mx_tab_display.Header                   = TransLator.TransLate("DLG_SENSOR_EDIT_TAB_DISPLAY", "<display>");
            mx_label_display_palces.Text            = TransLator.TransLate("DLG_SENSOR_EDIT_DISPLAY_PLACES", "<display places>");
            mx_label_display_line_nr.Text           = TransLator.TransLate("DLG_SENSOR_EDIT_DISPLAY_LINE_NR", "<display line nr>");
        }

        /// <summary>
        /// Handles the offset field getting keyboard focus and asks for the password until one has
        /// been accepted.
        /// </summary>
        private void OnOffsetGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(!m_password_entered && !m_pw_window_open)
            {
                m_pw_window_open = true;
                // The window that hosts this control is handed to the dialog.
                DlgEnterOffsetPassword _dlg = new DlgEnterOffsetPassword(Window.GetWindow(this));
                DlgEnterOffsetPasswordViewModel _dlg_vm = new DlgEnterOffsetPasswordViewModel(_dlg);
                _dlg.DataContext = _dlg_vm;
                _dlg.ShowDialog();
                // DialogResult is a nullable bool, so both false and null (closed without a
                // result) take the else branch.
                if(_dlg.DialogResult == true)
                {
                    m_password_entered = true;
                }
                else
                {
                    // Moving focus away keeps the offset from being edited without the password.
                    mx_edit_sensor_description.Focus();
                }

                // Cleared only after the focus move, so any focus event raised by that move cannot
                // reopen the dialog.
                m_pw_window_open = false;
            }
        }
    }
}
