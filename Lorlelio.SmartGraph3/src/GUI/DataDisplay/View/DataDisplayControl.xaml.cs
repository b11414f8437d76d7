/*
 * Code-behind for a WPF user control that shows data tables and a diagram page, plus three
 * multi-value converters used by its table cells. The control's handlers forward toggle-button
 * state to the diagram page and copy view-model flags onto context-menu check marks. Each
 * converter reads a row from values[0] and a 1-based column index from values[1], then looks up
 * that column's cell at index minus one. Exceptions in the constructor and converters are logged
 * rather than rethrown, so a converter falls back to a default value instead of failing the
 * binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation;
using System.Reflection;
using Lorlelio.Tools.Logging;
using System.Globalization;
using System.ComponentModel;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.View
{
  /// <summary>
  /// interaction window for DataDisplayControl.xaml
  /// </summary>
  public partial class DataDisplayControl : UserControl, IDisposable
  {
    /// <summary>
    /// InitializeComponent is skipped in the designer, and a failure is only logged, so the named
    /// parts can stay null after construction.
    /// </summary>
    public DataDisplayControl()
    {
      try
      {
        if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
        {
          InitializeComponent();
        }
      }
      catch (Exception exx)
      {
        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "() exception {0}",
          exx.ToString());
      }
    }

    /// <summary>
    /// Only the diagram page is disposed; the null check covers a constructor that skipped or
    /// failed initialization.
    /// </summary>
    public void Dispose()
    {
      if (mx_diagram_page != null)
        mx_diagram_page.Dispose();

    }

    /// <summary>
    /// IsChecked is a nullable bool, so comparing with true turns an indeterminate (null) state
    /// into false.
    /// </summary>
    private void OnButtonShowHideDiaClick(object sender, RoutedEventArgs e)
    {
      if (mx_diagram_page != null && mx_button_showhide_diagram != null)
        mx_diagram_page.OnButtonShowHideDiaClick(mx_button_showhide_diagram.IsChecked == true);
    }

    /// <summary>
    /// Check marks are refreshed from the view model each time the pointer enters the menu, so they
    /// match its current flags; without a DataSource view model they keep their last state.
    /// </summary>
    private void OnContextMenuMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
      DataDisplayViewModel viewmdl = DataContext as DataDisplayViewModel;
      if (viewmdl != null)
      {
        mx_menu_item_diagrams_synchronized.IsChecked = viewmdl.DiagramsSynchronized;
        mx_menu_item_show_slider.IsChecked = viewmdl.ShowSlider;
      }
    }
  }

  #region converters
  /// <summary>
  /// This converter changes cell text color if its value is not valid. set red if it is alarm value
  /// </summary>
  public class TableCellForegroundConverter : IMultiValueConverter
  {
    /// <summary>
    /// Column index 3 reads Values[2]; an index of 0 or below returns black, and an index past the
    /// end throws, is logged, and also returns black.
    /// </summary>
    public object Convert(object[] values, Type target_type, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        if (values[0] is SG3TableRow)
        {
          SG3TableRow row_item = values[0] as SG3TableRow;
          if (values[1] is int)
          {
            int cell_index = (int)values[1];
            // now find cell
            if (cell_index > 0 && row_item != null && row_item.Values != null)
            {
              SG3TableCell cell = row_item.Values[cell_index - 1];
              if (cell != null)
              {
                // Validity is checked before the alarm flag, so an invalid alarm cell is shown
                // IndianRed, not Red.
                if (!cell.IsValid)
                  return new SolidColorBrush(Colors.IndianRed);
                if (row_item.Values[cell_index - 1].IsAlarmValue)
                  return new SolidColorBrush(Colors.Red);
              }
            }
          }
        }
      }
      catch (Exception exx)
      {
        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "() exception {0}",
          exx.ToString());
      }
      // Black is the default for a non-row, a non-int index, a null cell, or any caught exception.
      return new SolidColorBrush(Colors.Black);
    }
    public object[] ConvertBack(
      object value,
      System.Type[] target_type,
      object parameter,
      System.Globalization.CultureInfo culture)
    {
      // Only one-way conversion is supported; a two-way binding would throw here.
      throw new NotImplementedException();
    }

  }

  public class TableCellToolTipConverter : IMultiValueConverter
  {
    /// <summary>
    /// Returns the cell's ToString text for the same 1-based index lookup, or an empty string when
    /// no cell is found.
    /// </summary>
    public object Convert(object[] values, Type target_type, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        if (values[0] is SG3TableRow)
        {
          SG3TableRow row_item = values[0] as SG3TableRow;
          if (values[1] is int)
          {
            int cell_index = (int)values[1];
            // now find cell
            if (cell_index > 0 && row_item != null && row_item.Values != null)
            {
              SG3TableCell cell = row_item.Values[cell_index - 1];
              if (cell != null)
                return cell.ToString();
            }
          }
        }
      }
      catch (Exception exx)
      {
        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "() exception {0}",
          exx.ToString());
      }
      return "";
    }
    public object[] ConvertBack(
      object value,
      System.Type[] target_types,
      object parameter,
      System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }

  public class StatisticsCellToolTipConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type target_type, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        if (values[0] is StatisticsTableRow)
        {
          StatisticsTableRow row_item = values[0] as StatisticsTableRow;
          if (values[1] is int)
          {
            int cell_index = (int)values[1];
            // The row builds the text itself from the 0-based column index; no upper bound is
            // checked here, so an out-of-range index depends on the row's ToolTip handling or is
            // logged by the catch.
            if (cell_index > 0 && row_item != null)
              return row_item.ToolTip(cell_index - 1);
          }
        }
      }
      catch (Exception exx)
      {
        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "() exception {0}",
          exx.ToString());
      }
      return "";
    }
    public object[] ConvertBack(
      object value,
      System.Type[] target_types,
      object parameter,
      System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }

  #endregion converters
}
