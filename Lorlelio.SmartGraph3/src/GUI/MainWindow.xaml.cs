/*
 * Builds the main window from its XAML and gives its menus, context menus, labels and button their
 * texts through the translator, with one fixed key per element. The texts are set once, when the
 * window is built. The exit entry closes the window.
 */
using System.Windows;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.GUI
{
	/// <summary>
	/// The main window: menus bound to MainWindowViewModel's commands, the lists of views, devices,
	/// channels and snapshots, and one tab per data display.
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			// InitializeComponent creates the named elements from the XAML; they are null before
			// it, so SetLanguage must come after.
			InitializeComponent();
			SetLanguage();
		}

		private void SetLanguage()
		{
			// The underscore in a default header such as _File marks the menu's access key in WPF.
			mx_menu_file.Header = TransLator.TransLate("MENU_FILE", "<_File>");
			mx_menu_user_admin.Header = TransLator.TransLate("MENU_USER_ADMIN", "<users>");
			mx_menu_program_settings.Header = TransLator.TransLate("MENU_PROGRAM_SETTINGS", "<program settings>");
			mx_menu_colors.Header = TransLator.TransLate("MENU_COLORS", "<colors>");
			mx_menu_language.Header = TransLator.TransLate("MENU_LANGUAGE", "<language>");
			mx_menu_export.Header = TransLator.TransLate("MENU_EXPORT", "<export>");
			mx_menu_print.Header = TransLator.TransLate("MENU_PRINT", "<print>");
			mx_menu_print_setup.Header = TransLator.TransLate("MENU_PRINT_SETUP", "<print setup>");
			mx_menu_exit.Header = TransLator.TransLate("MENU_EXIT", "<exit>");
			mx_menu_devices.Header = TransLator.TransLate("MENU_DEVICES", "<_Devices>");
			mx_menu_serial_ports.Header = TransLator.TransLate("MENU_SERIAL_PORTS", "<serial ports>");
			mx_menu_poll.Header = TransLator.TransLate("MENU_POLL", "<poll devices>");
			mx_menu_device_status.Header = TransLator.TransLate("MENU_DEVICE_STATUS", "<device status>");
			mx_menu_protocol.Header = TransLator.TransLate("MENU_PROTOCOL", "<protocol>");
			// Chained assignments give a main menu entry and its context menu twin the same text
			// from a single lookup.
			mx_menu_edit_device.Header = mx_context_edit_device.Header = TransLator.TransLate("MENU_EDIT_DEVICE", "<device configuration>");
			mx_menu_read_config.Header = mx_context_read_config.Header = TransLator.TransLate("MENU_READ_CONFIG", "<read configuration>");
			mx_menu_reset.Header = TransLator.TransLate("MENU_RESET", "<reset>");
			mx_menu_set_clock.Header = mx_context_set_clock.Header = TransLator.TransLate("MENU_SET_CLOCK", "<set clock>");
			mx_menu_delete_device.Header = mx_context_delete_device.Header = TransLator.TransLate("MENU_DELETE_DEVICE", "<delete device>");
			mx_menu_save_config.Header = TransLator.TransLate("MENU_SAVE_CONFIG", "<save configuration to file>");
			mx_menu_load_config.Header = TransLator.TransLate("MENU_LOAD_CONFIG", "<load configuration from file>");
			mx_menu_firmware.Header = TransLator.TransLate("MENU_FIRMWARE", "<firmware update>");
			mx_menu_license.Header = TransLator.TransLate("MENU_LICENSE", "<upgrade license>");
			mx_menu_view.Header = TransLator.TransLate("MENU_VIEW", "<_View>");
			mx_menu_new_view.Header = TransLator.TransLate("MENU_NEW_VIEW", "<new view>");
			mx_menu_view_settings.Header = TransLator.TransLate("MENU_VIEW_SETTINGS", "<view settings>");
			mx_menu_add_diagram.Header = TransLator.TransLate("MENU_ADD_DIAGRAM", "<add diagram>");
			mx_menu_snapshot.Header = TransLator.TransLate("MENU_SNAPSHOT", "<take snapshot>");
			mx_menu_help.Header = TransLator.TransLate("MENU_HELP", "<_Help>");
			mx_menu_software_update.Header = TransLator.TransLate("MENU_SOFTWARE_UPDATE", "<check for updates>");
			mx_menu_about.Header = TransLator.TransLate("MENU_ABOUT", "<about>");
			// Labels are TextBlocks and take Text, the button takes Content, and menu items take
			// Header.
			mx_label_views.Text = TransLator.TransLate("LABEL_VIEWS", "<views>");
			mx_label_devices.Text = TransLator.TransLate("LABEL_DEVICES", "<devices>");
			mx_label_channels.Text = TransLator.TransLate("LABEL_CHANNELS", "<channels>");
			mx_button_add_to_diagram.Content = TransLator.TransLate("BUTTON_ADD_TO_DIAGRAM", "<add to selected diagram>");
			mx_label_snapshots.Text = TransLator.TransLate("LABEL_SNAPSHOTS", "<snapshots>");
			mx_context_show_snapshot.Header = TransLator.TransLate("MENU_SHOW_SNAPSHOT", "<show>");
			mx_context_rename_snapshot.Header = TransLator.TransLate("MENU_RENAME_SNAPSHOT", "<rename>");
			mx_context_delete_snapshot.Header = TransLator.TransLate("MENU_DELETE_SNAPSHOT", "<delete>");
		}

		/// <summary>
		/// Close raises Closing and Closed just as the title bar button does.
		/// </summary>
		private void OnExitClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
