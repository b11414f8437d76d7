/*
 * A WPF dialog window that shows view, page, diagram, y-axis and curve display settings. Its
 * constructor attaches the window to its owner, builds the XAML-defined controls and then fills
 * their captions and tooltips with translated text. The dialog's state and logic live in a view
 * model found through DataContext, not in this class. The handlers here only let the user drag the
 * window, confirm the dialog with OK, and pass focus loss on the range minimum and maximum fields
 * to that view model.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lorlelio.SmartGraph3.BusinessLayer;
using Lorlelio.Tools.Translator;
using Lorlelio.Tools.Logging;

using Lorlelio.Tools;
using Color = System.Windows.Media.Color;

namespace Lorlelio.SmartGraph3.Dialogs.GuiConfigDialogs
{
    /// <summary>
    /// Interaction logic for DlgCompleteDataDisplaySettings.xaml
    /// </summary>
    public partial class DlgCompleteDataDisplaySettings : Window
    {
        #region Constructors


        //************* Constructors *********************************************

        //*************************************************************************
        // Name:		DlgCompleteDataDisplaySettings
        // Description:
        //
        //
        //*************************************************************************
        public DlgCompleteDataDisplaySettings(Window owner)
        {
            // The owner is set before anything else, so it is in place before the caller shows the
            // window.
            Owner = owner;
            InitializeComponent();
            // This must follow InitializeComponent, because the named controls it writes to do not
            // exist until InitializeComponent has created them.
            SetLanguage();
        }

        #endregion

        #region Methods


        //************* Methods ***************************************************

        //*************************************************************************
        // Name:		SetLanguage
        // Description:
        //  Set text for the gui components with language-dependent text.
        //
        //*************************************************************************

        void SetLanguage()
        {
            // Each call passes a translation key and a bracketed English text. The window title is
            // set first because the next line reads it back.
            Title = TransLator.TransLate("DLG_VIEW_SETTINGS", "<view settings>");

            // Copies the translated title into the mx_titlebar element, so the caption there
            // matches Title.
            mx_titlebar.Text = Title;
            mx_label_data_display_settings.Text =TransLator.TransLate("DLG_VIEW_SETTINGS_LABEL_VIEW_SETTINGS", "<view settings>");
            mx_label_data_display_name.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_VIEW_NAME", "<name>");
            mx_label_data_display_description.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_VIEW_DESCRIPTION", "<description>");
            // The checkbox captions in this block are set through Text, while those in the
            // diagram, y-axis and curve blocks are set through Content. The first kind are text
            // elements placed beside their checkboxes, the second are checkboxes that carry their
            // own caption.
            mx_checkbox_sync_diagrams.Text =TransLator.TransLate("DLG_VIEW_SETTINGS_SYNC_DIAGRAMS", "<synchronize diagrams>");
            mx_checkbox_show_slider.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_SHOW_SLIDER", "<show slider>");
            mx_button_ok.Content =TransLator.TransLate("BUTTON_OK", "<ok>");
            mx_btn_cancel.Content = TransLator.TransLate("BUTTON_CANCEL", "<cancel>");

            mx_label_page_list.Text =TransLator.TransLate("DLG_VIEW_SETTINGS_PAGE_LIST", "<pages>");

            mx_label_page_settings.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_LABEL_PAGE_SETTINGS", "<page settings>");
            mx_label_page_name.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_PAGE_SETTINGS_PAGE_NAME", "<name>");
            mx_label_page_description.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_PAGE_SETTINGS_PAGE_DESCRIPTION", "<description>");
            mx_label_diagram_list.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_PAGE_SETTINGS_DIAGRAM_LIST", "<diagrams>");
            mx_checkbox_show_only_sel_dia_text.Text =TransLator.TransLate("DLG_VIEW_SETTINGS_PAGE_SHOW_ONLY_SELECTED_DIAGRAM_IN_TAB", "<show only selected diagram in table>");
            // The tooltip goes on mx_check_show_only_selected_diagram_in_table, while the caption
            // goes on the separate element mx_checkbox_show_only_sel_dia_text. Captions and
            // tooltips for this option therefore live on two different controls, and the same
            // holds for the statistics option below.
            mx_check_show_only_selected_diagram_in_table.ToolTip =TransLator.TransLate("DLG_VIEW_SETTINGS_TOOLTIP_PAGE_SHOW_ONLY_SELECTED_DIAGRAM_IN_TAB", "<show only values from sensor channels of the currently selected diagram in table>");
            mx_checkbox_calculate_statistics.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_PAGE_CALCULATE_STATISTICS", "<calculate statistical values");
            mx_check_calculate_statistics_in_table.ToolTip =TransLator.TransLate("DLG_VIEW_SETTINGS_TOOLTIP_CALCULATE_STATISTICS", "<calculate and show statistical values like average, standard deviation etc.");
            mx_label_diagram_settings.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_LABEL_DIAGRAM_SETTINGS", "<diagram settings>");
            mx_label_diagram_name.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_DIAGRAM_SETTINGS_DIAGRAM_NAME", "<name>");
            mx_checkbox_show_legend.Content = TransLator.TransLate("DLG_VIEW_SETTINGS_DIAGRAM_SETTINGS_SHOW_LEGEND", "<show legend>");
            mx_checkbox_show_xaxis_grid.Content = TransLator.TransLate("DLG_VIEW_SETTINGS_DIAGRAM_SETTINGS_SHOW_XAXIS_GRID", "<show xaxis grid>");
            mx_label_channel_list.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_DIAGRAM_SETTINGS_CHANNEL_LIST", "<curves>");
            mx_label_yaxis_list.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_DIAGRAM_SETTINGS_YAXIS_LIST", "<y-axis>");
            mx_button_change_channel_assignment.Content =TransLator.TransLate("DLG_VIEW_SETTINGS_DIAGRAM_SETTINGS_CHANGE_CHANNEL_ASSIGNMENT", "<change channel assignment>");


            mx_label_yaxis_settings.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_LABEL_YAXIS_SETTINGS", "<y-axis settings>");
            mx_checkbox_show_grid.Content = TransLator.TransLate("DLG_VIEW_SETTINGS_YAXIS_SHOW_GRID", "<show grid>");
            mx_checkbox_fixed_range.Content = TransLator.TransLate("DLG_VIEW_SETTINGS_YAXIS_FIXED_RANGE", "<fixed range>");
            mx_label_range_min.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_YAXIS_RANGE_MIN", "<range min>");
            mx_label_range_max.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_YAXIS_RANGE_MAX", "<range max>");


            mx_label_curve_settings.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_LABEL_CURVE_SETTINGS", "<curve settings>");
            mx_checkbox_is_displayed.Content = TransLator.TransLate("DLG_VIEW_SETTINGS_CURVE_SETTINGS_IS_DISPLAYED", "<is displayed>");
            mx_checkbox_show_alarm_limits.Content = TransLator.TransLate("DLG_VIEW_SETTINGS_CURVE_SETTINGS_SHOW_ALARM_LIMITS", "<show alarm limits>");
            mx_label_linestyle.Text = TransLator.TransLate("DLG_VIEW_SETTINGS_CURVE_SETTINGS_LINE_STYLE", "<line style>");
            mx_button_change_color.Content = TransLator.TransLate("DLG_VIEW_SETTINGS_CHANGE_CURVE_COLOR", "<change color>");

            // OK and Cancel are given the same texts as earlier in this method, so the result is
            // the same as the first assignment.
            mx_button_ok.Content = TransLator.TransLate("BUTTON_OK", "<ok>");
            mx_btn_cancel.Content =TransLator.TransLate("BUTTON_CANCEL", "<cancel>");
        }

        #endregion

        #region Event Handler


        //************* Event Handler *********************************************


        //*************************************************************************
        // Name:		DragWindow
        // Description:
        //
        //
        //*************************************************************************
        private void DragWindow(object sender, MouseButtonEventArgs args)
        {
            // DragMove lets the user move the window with the mouse. WPF throws
            // InvalidOperationException if the left mouse button is not pressed when it is called.
            DragMove();
        }


        //*************************************************************************
        // Name:		OnButtonOkClick
        // Description:
        //
        //
        //*************************************************************************
        private void OnButtonOkClick(object sender, RoutedEventArgs e)
        {
            // Nothing here validates or copies the settings. Confirming only sets the dialog
            // result, and any changes made are those the bound view model already holds.
            try
            {
                // Setting DialogResult to true closes the window and makes ShowDialog return true.
                // If the window was not opened with ShowDialog, WPF throws
                // InvalidOperationException instead.
                this.DialogResult = true;
            }
            catch (Exception exc)
            {
                // Logs the declaring type and method name, such as
                // "…DlgCompleteDataDisplaySettings.OnButtonOkClick() exception", with the
                // exception text filled in for {0}. The dialog then stays open.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}",
                                  exc.ToString());
            }
        }
        //*************************************************************************
        // Name:		OnRangeMinLostFocus
        // Description:
        //
        //
        //*************************************************************************
        private void OnRangeMinLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The view model is taken from DataContext with "as", so a missing or different
            // DataContext gives null instead of an exception.
            var localVm = this.DataContext as DlgCompleteDataDisplaySettingsViewModel;
            // When DataContext is not a DlgCompleteDataDisplaySettingsViewModel, losing focus does
            // nothing. The argument false marks the minimum field.
            if (localVm != null)
                localVm.OnRangeMinMaxLostFocus(false);
        }
        //*************************************************************************
        // Name:		OnRangeMaxLostFocus
        // Description:
        //
        //
        //*************************************************************************
        private void OnRangeMaxLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var localVm = this.DataContext as DlgCompleteDataDisplaySettingsViewModel;
            // Shares the view model call with the minimum handler, but passes true to mark the
            // maximum field.
            if (localVm != null)
                localVm.OnRangeMinMaxLostFocus(true);
        }

        #endregion
    }
}
