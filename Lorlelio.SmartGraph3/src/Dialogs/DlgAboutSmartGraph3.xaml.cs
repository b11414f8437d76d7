using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;
using System;


namespace Lorlelio.SmartGraph3.Dialogs
{
	/// <summary>
	/// Interaktionslogik für DlgAboutSmartGraph3.xaml
	/// </summary>
	public partial class DlgAboutSmartGraph3 : Window
	{
		private IGuiSettings GuiSettings { get; set; }

		public DlgAboutSmartGraph3(Window owner, IGuiSettings gui_settings)
		{
			GuiSettings = gui_settings;
			Owner = owner;
			InitializeComponent();
			// InitializeComponent must run first, because it creates the named mx_ elements that
			// SetLanguage fills.
			SetLanguage();
		}

		private void SetLanguage()
		{
            Title = TransLator.TransLate("DLG_ABOUT_SMARTGRAPH3", "<about>");
  
			this.mx_titlebar.Text	= Title;
			this.mx_label_version.Text = this.ProgramVersion;

            // The end year comes from the system clock each time the dialog opens.
            this.mx_label_copyright.Text = String.Format( "© 2012-{0} Example Instruments GmbH, Sampletown", DateTime.Now.Year );

			this.GuiSettings.AssignLogo(this.mx_logo);
		}

		#region propertys

		/// <summary>
		/// Returns program version
		/// </summary>
		private string ProgramVersion
		{
			get
			{
                return String.Format("Version {0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Version.Major,
                                                            Assembly.GetExecutingAssembly().GetName().Version.Minor,
                                                            Assembly.GetExecutingAssembly().GetName().Version.Build);
			}
		}
		#endregion propertys

		#region events
		/// <summary>
		/// Drags the window with the mouse
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void DragWindow(object sender, MouseButtonEventArgs args)
		{
			// WPF's DragMove works only while the left mouse button is held down.
			DragMove();
		}

		/// <summary>
		/// Things to do on mouse click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnButtonOkClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// Setting DialogResult closes the window. WPF throws if the window was not opened
				// with ShowDialog, so that failure is logged instead of propagating.
				this.DialogResult = true;
			}
			catch (System.Exception ex)
			{
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", ex.ToString());
			}
		}

		private void Hyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e )
		{
            // Hands the absolute URI to the operating system shell. Marking the event handled
            // stops further routing of the navigation request.
            Process.Start( new ProcessStartInfo( e.Uri.AbsoluteUri ) );
			e.Handled = true;
		}
		#endregion events
	}
}
