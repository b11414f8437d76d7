/*
 * Lays out the selected page of a data display on one FixedPage: the print title, the current time
 * range, a bitmap snapshot of each diagram's view, and the table as tab-separated text lines. All
 * of these go in a single StackPanel. Title is set before BuildDocument runs, because
 * BuildDocument takes the page's first line from it. The preview window's viewer shows and prints
 * the resulting FixedDocument.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.GUI.Printing
{
	/// <summary>
	/// Builds the printout (one A4 page) of the selected page of a data display: its title and time
	/// range, a picture of each diagram as shown, and the first rows of its table.
	/// </summary>
	class PrintPreviewViewModel : IDisposable
	{
		/// <summary>
		/// A4 in inches at 96 device-independent units per inch: 8.27 × 96 ≈ 794 wide and 11.69 ×
		/// 96 ≈ 1122 high.
		/// </summary>
		private const double PAGE_WIDTH = 96 * 8.27;
		private const double PAGE_HEIGHT = 96 * 11.69;
		/// <summary>
		/// Half an inch on every side, so the content column is about 794 - 96 ≈ 698 units wide.
		/// </summary>
		private const double MARGIN = 48;
		private const int MAX_TABLE_ROWS = 40;

		/// <summary>
		/// Throws ApplicationException when there is nothing to print.
		/// </summary>
		public PrintPreviewViewModel(Window preview_window, IDataDisplayViewModel view_model, IProtocolManager protocol_manager, IAppSettings app_settings)
		{
			if (view_model == null || view_model.SelectedPage == null)
				throw new ApplicationException("no data display page to print");
			// A null or empty PrintTitle falls back to the display's Name.
			Title = String.IsNullOrEmpty(view_model.PrintTitle) ? view_model.Name : view_model.PrintTitle;
			Document = BuildDocument(view_model);
		}

		public string Title { get; private set; }

		public FixedDocument Document { get; private set; }

		private FixedDocument BuildDocument(IDataDisplayViewModel view_model)
		{
			StackPanel content = new StackPanel { Width = PAGE_WIDTH - 2 * MARGIN };
			content.Children.Add(new TextBlock { Text = Title, FontSize = 16, FontWeight = FontWeights.Bold });
			content.Children.Add(new TextBlock { Text = String.Format(CultureInfo.CurrentCulture, "{0:g} - {1:g}", view_model.CurrentStartDateTime, view_model.CurrentEndDateTime), Margin = new Thickness(0, 0, 0, 8) });
			foreach (IDiagramViewModel diagram in view_model.SelectedPage.Diagrams)
			{
				// Diagrams without a view, or whose view has not been laid out yet and so has no
				// size, are left out, since the bitmap needs a positive pixel size.
				if (diagram.LDView == null || diagram.LDView.ActualWidth <= 0 || diagram.LDView.ActualHeight <= 0)
					continue;
				// At 96 DPI one pixel equals one unit, and the cast drops fractions, so a view
				// 640.7 wide gives a 640-pixel bitmap.
				RenderTargetBitmap bitmap = new RenderTargetBitmap((int)diagram.LDView.ActualWidth, (int)diagram.LDView.ActualHeight, 96, 96, PixelFormats.Pbgra32);
				bitmap.Render(diagram.LDView);
				content.Children.Add(new TextBlock { Text = diagram.Name, FontWeight = FontWeights.Bold });
				// Uniform stretch keeps the aspect ratio while the height is capped at 300 units.
				content.Children.Add(new Image { Source = bitmap, Stretch = Stretch.Uniform, MaxHeight = 300, Margin = new Thickness(0, 0, 0, 8) });
			}
			ITableViewModel table = view_model.SelectedPage.Table;
			if (table != null && table.Rows != null && table.Headers != null)
			{
				content.Children.Add(new TextBlock { Text = String.Join("\t", new[] { TransLator.TransLate("VIEWCTRL_HEADER_MEASURE_DATE", "<measure date>") }.Concat(table.Headers)), FontWeight = FontWeights.Bold });
				// Only the first MAX_TABLE_ROWS rows are printed, and a null cell prints as an
				// empty field so later values stay under their headers.
				foreach (SG3TableRow row in table.Rows.Take(MAX_TABLE_ROWS))
					content.Children.Add(new TextBlock { Text = String.Join("\t", new[] { row.DateTimeString }.Concat(row.Values.Select(cell => cell != null ? cell.ValueString : ""))) });
			}
			FixedPage page = new FixedPage { Width = PAGE_WIDTH, Height = PAGE_HEIGHT };
			FixedPage.SetLeft(content, MARGIN);
			FixedPage.SetTop(content, MARGIN);
			page.Children.Add(content);
			PageContent page_content = new PageContent();
			((System.Windows.Markup.IAddChild)page_content).AddChild(page);
			FixedDocument document = new FixedDocument();
			document.Pages.Add(page_content);
			return document;
		}

		public void Dispose()
		{
			Document = null;
		}
	}
}
