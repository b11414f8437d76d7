/*
 * Builds its content in code: a wrapping text, a progress bar, a link area and a close button,
 * stacked in one panel. ShowStatus replaces the text, progress and link from one manager report.
 * Closing the window calls the manager's OnCloseStatusWindow, which clears StatusWindowOpen.
 * ShowStatus sets WPF controls, so it has to be called on the window's thread.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lorlelio.SmartGraph3.AutoUpdate.Model;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.AutoUpdate.Implementation
{
	/// <summary>
	/// Shows the reports of the auto-update manager: its text, the progress and, when a new version
	/// exists, the link to it.
	/// </summary>
	public class AutoUpdateStatusWindow : Window
	{
		private readonly TextBlock m_text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) };
		private readonly ProgressBar m_progress = new ProgressBar { Height = 12, Margin = new Thickness(4) };
		private readonly TextBlock m_link = new TextBlock { Margin = new Thickness(4) };

		public AutoUpdateStatusWindow(Window owner, IAutoUpdateManager auto_update_manager)
		{
			Owner = owner;
			Title = TransLator.TransLate("DLG_SOFTWARE_UPDATE", "<software update>");
			Width = 360;
			// The width is fixed and the height follows the content, so longer wrapped text makes
			// the window taller.
			SizeToContent = SizeToContent.Height;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			StackPanel panel = new StackPanel { Margin = new Thickness(8) };
			panel.Children.Add(m_text);
			panel.Children.Add(m_progress);
			panel.Children.Add(m_link);
			// IsCancel lets Escape close the window as well.
			Button close = new Button { Content = TransLator.TransLate("BUTTON_CLOSE", "<close>"), IsCancel = true, MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right };
			close.Click += (sender, e) => Close();
			panel.Children.Add(close);
			Content = panel;
			Closed += auto_update_manager.OnCloseStatusWindow;
		}

		public void ShowStatus(string text, string update_url, bool update_available, bool finished, int percent)
		{
			m_text.Text = text;
			// The manager's percent of 0 to 100 fits the ProgressBar's default range of 0 to 100.
			m_progress.Value = percent;
			// The link area is rebuilt on each report, so a link shows only while the latest
			// report says a version is available and gives an address.
			m_link.Inlines.Clear();
			if (update_available && !String.IsNullOrEmpty(update_url))
			{
				Hyperlink link = new Hyperlink(new Run(update_url)) { NavigateUri = new Uri(update_url, UriKind.RelativeOrAbsolute) };
				// In a plain Window a Hyperlink does not navigate by itself; this handler passes
				// the address to Process.Start to open it.
				link.RequestNavigate += (sender, e) => Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
				m_link.Inlines.Add(link);
			}
		}
	}
}
