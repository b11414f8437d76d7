/*
 * Code-behind for a page that shows diagrams above a measure-value table, with a statistics table
 * and an expander for the table. When a grid's item source updates, it rebuilds that grid's
 * columns, and it restores the sort state that the view model keeps in SortColumnIndex and
 * SortColumnAscending. Expander, splitter, size and show/hide handlers all funnel into
 * CalcRowHeights, which lays out the two grid rows. Layout updates keep the statistics columns as
 * wide as the measure columns above them. The page shares its state through the IPageViewModel in
 * DataContext and through a cached ScrollViewer that paging and selection scrolling both use.
 */
using System;
using System.Windows.Controls;
using System.Reflection;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation;
using Lorlelio.SmartGraph3.GUI.DataDisplay;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.View
{
  public partial class DiagramPage : UserControl, IDisposable
  {
    #region fields

    /// <summary>
    /// Found lazily on first paging or selection change by searching the measure-value grid's
    /// visual tree. It stays null until that grid has a ScrollViewer descendant, so every user
    /// checks it again, and once found it is never reset.
    /// </summary>
    ScrollViewer		m_scroll_viewer = null; // cache the value

    #endregion

    #region constructor / destructor

    /// <summary>
    /// InitializeComponent is skipped when LicenseManager reports design time, leaving the named
    /// elements null there. Exceptions are logged rather than thrown, so a failed load yields an
    /// empty control instead of crashing the host.
    /// </summary>
    public DiagramPage ()
    {
      try
      {
        if (!System.ComponentModel.LicenseManager.UsageMode.Equals (LicenseUsageMode.Designtime))
        {
          InitializeComponent ();
        }
      }
      catch (Exception e)
      {
        ErrorLog.WriteLog (MethodInfo.GetCurrentMethod ().DeclaringType + "." + MethodBase.GetCurrentMethod ().Name + "() exception {0}",
         e.ToString ());
      }
    }

    #endregion

    #region public fuctions

    /// <summary>
    /// Only removes the generated columns from both grids; handlers, bindings and the cached scroll
    /// viewer are left as they are.
    /// </summary>
    public void Dispose ()
    {
      ClearMeasureValueTable ();
      ClearStatisticsTable ();
    }

    /// <summary>
    /// Depth-first pre-order search: child i and its whole subtree are checked before child i+1, so
    /// a grandchild under the first child wins over a later direct child. Returns null when nothing
    /// matches.
    /// </summary>
    private ChildItem FindVisualChild<ChildItem> (DependencyObject obj) where ChildItem : DependencyObject
    {
      for (int i = 0; i < VisualTreeHelper.GetChildrenCount (obj); i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild (obj, i);
        if (child != null && child is ChildItem)
          return (ChildItem)child;
        ChildItem childOfChild = FindVisualChild<ChildItem> (child);
        if (childOfChild != null)
          return childOfChild;
      }
      return null;
    }

    #endregion

    #region event handling

    /// <summary>
    /// Rebuilds the measure columns each time the item source transfers: one date column, then one
    /// column per entry in the first row's Values, then the stored sort is re-applied. Columns are
    /// added only when ItemsSource is a List&lt;SG3TableRow&gt;; any other source leaves the grid
    /// with no columns.
    /// </summary>
    private void OnMeasureValueTableSourceUpdated (object sender, DataTransferEventArgs e)
    {
      try
      {
        ClearMeasureValueTable ();
        IPageViewModel view_model = DataContext as IPageViewModel;
        if (view_model == null)
          return;

        CalcRowHeights (view_model.DiagramsVisible, view_model.TableVisible);
        ITableViewModel table_view_model = view_model.Table;

        List<SG3TableRow> table_row_list = mx_measure_value_table.ItemsSource as List<SG3TableRow> ;
        if (table_row_list != null)
        {
          // An empty list gets a single unbound placeholder column with a translated header, and
          // no sort is applied.
          if (table_row_list.Count == 0)
          {
            DataGridTextColumn text_column1 = new DataGridTextColumn ();
            text_column1.Header = TransLator.TransLate("VIEWCTRL_HEADER_NO_DATA", "<no data>");
            mx_measure_value_table.Columns.Add (text_column1);
            return;
          }

          // The column count comes from the first row only, and Headers is read with the same
          // index, so it needs at least that many entries. A short Headers throws, which is logged
          // and leaves the remaining columns missing.
          SG3TableRow	table_row = table_row_list[0];
          DataGridTextColumn	text_column = new DataGridTextColumn ();

          // Date
          text_column.Binding = new System.Windows.Data.Binding ("DateTimeString");
          text_column.Header = TransLator.TransLate ("VIEWCTRL_HEADER_MEASURE_DATE", "<measure date>");
          text_column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
          text_column.CanUserReorder = false;
          Style dateTimeColumnStyle = this.FindResource ("DateTimeColumn") as Style;
          if (dateTimeColumnStyle != null)
            text_column.CellStyle = dateTimeColumnStyle;
          mx_measure_value_table.Columns.Add (text_column);

          // Values
          Style valueColumnStyle = this.FindResource ("ValueColumn") as Style;
          for (int column_index = 0; column_index < table_row.Values.Length; column_index++)
          {
            text_column = new DataGridTextColumn ();
            if (valueColumnStyle != null)
              text_column.CellStyle = valueColumnStyle;
            // For example, column_index 2 binds each cell to Values[2].ValueString of its row.
            string binding_name = string.Format ("Values[{0}].ValueString", column_index);
            text_column.Binding = new System.Windows.Data.Binding (binding_name);
            text_column.Header = table_view_model.Headers[column_index];

            mx_measure_value_table.Columns.Add (text_column);
          }

          // The cast relies on WPF giving IList sources a ListCollectionView as their default
          // view.
          ListCollectionView collection_view = (ListCollectionView) CollectionViewSource.GetDefaultView (mx_measure_value_table.ItemsSource);
          // check if there is sortation since last selection of diagram
          bool is_no_standard_sortation = false;

          // Index 0 means the date column, handled by the custom comparer below. Any other index
          // that is inside the column count gets a plain SortDescription on that column's
          // SortMemberPath. The date column is counted, so with 3 values there are 4 columns and a
          // stored index of 4 falls back to the date sort.
          if (!view_model.SortColumnIndex.Equals (0))
          {
            if (mx_measure_value_table.Columns != null)
            {
              if (view_model.SortColumnIndex < mx_measure_value_table.Columns.Count)
              {
                collection_view.SortDescriptions.Clear ();
                collection_view.CustomSort = null;

                // Clears the arrow on the date column so only the restored column shows a sort
                // direction.
                DataGridColumn	column1 = mx_measure_value_table.Columns[0];
                if (column1 != null)
                {
                  column1.SortDirection = null;
                }

                DataGridColumn	column = mx_measure_value_table.Columns[view_model.SortColumnIndex];
                if (column != null)
                {
                  // Initialized, then overwritten in both branches from SortColumnAscending.
                  ListSortDirection direction1 = ListSortDirection.Ascending;
                  if (view_model.SortColumnAscending)
                    direction1 = ListSortDirection.Ascending;
                  else
                    direction1 = ListSortDirection.Descending;
                  column.SortDirection = direction1;

                  // add ourself sort description, so it's visible from extern
                  collection_view.SortDescriptions.Add (new SortDescription (column.SortMemberPath, direction1));
                  is_no_standard_sortation = true;
                }
              }
            }
          }

          // Reached when the index is 0, out of range, or no column was found: clears any
          // SortDescriptions and sorts by date in the stored direction.
          if (!is_no_standard_sortation)
          {
            collection_view.SortDescriptions.Clear ();
            collection_view.CustomSort = null;

            DateTimeComparer  date_time_comparer = new DateTimeComparer ();
            date_time_comparer.SortDirection = view_model.SortColumnAscending ? ListSortDirection.Ascending : ListSortDirection.Descending;
            collection_view.CustomSort = date_time_comparer;

            DataGridColumn	column = mx_measure_value_table.Columns[0];
            if (column != null)
            {
              column.SortDirection = view_model.SortColumnAscending ? ListSortDirection.Ascending : ListSortDirection.Descending;
            }
          }
        }
      }
      catch (Exception x)
      {
        ErrorLog.WriteLog (MethodInfo.GetCurrentMethod ().DeclaringType + "." + MethodBase.GetCurrentMethod ().Name + "() exception {0}",
         x.ToString ());
      }
    }

    /// <summary>
    /// Removes columns only; the ItemsSource binding and the rows stay.
    /// </summary>
    private void ClearMeasureValueTable ()
    {
      try
      {
        if (mx_measure_value_table != null && mx_measure_value_table.Columns != null)
          mx_measure_value_table.Columns.Clear ();
      }
      catch (Exception e)
      {
        ErrorLog.WriteLog (MethodInfo.GetCurrentMethod ().DeclaringType + "." + MethodBase.GetCurrentMethod ().Name + "() exception {0}",
         e.ToString ());
      }
    }

    private void ClearStatisticsTable ()
    {
      try
      {
        if (mx_statistics_table != null && mx_statistics_table.Columns != null)
          mx_statistics_table.Columns.Clear ();
      }
      catch (Exception e)
      {
        ErrorLog.WriteLog (MethodInfo.GetCurrentMethod ().DeclaringType + "." + MethodBase.GetCurrentMethod ().Name + "() exception {0}",
         e.ToString ());
      }
    }

    /// <summary>
    /// Reads the expander's ActualHeight, so it is called after layout from the layout-updated
    /// handler. With statistics on, the max height is 160 when the horizontal scroll bar shows and
    /// 140 otherwise. An expander at most that tall fixes the height to its own, e.g. 120 with no
    /// scroll bar gives max 140 and height 120. A taller expander, e.g. 300, gives Auto. With
    /// statistics off, max height 0 collapses the table.
    /// </summary>
    private void CheckStatisticsTableHeight ()
    {
      try
      {
        IPageViewModel view_model = DataContext as IPageViewModel ;
        if (view_model == null)
          return; 
        if (view_model.CalcStatisticValues == true)
        {
          ScrollViewer statistics_table_scroll_viewer = FindVisualChild<ScrollViewer> (mx_statistics_table);
          if (statistics_table_scroll_viewer != null)
          {
            if (statistics_table_scroll_viewer.ComputedHorizontalScrollBarVisibility.Equals (Visibility.Visible))
            {
              view_model.StatisticsTableMaxHeight = 160; // bottom scrollbar visible
            }
            else
            {
              view_model.StatisticsTableMaxHeight = 140; // no bottom scrollbar visible
            }
            if (mx_measure_table_expander.ActualHeight <= view_model.StatisticsTableMaxHeight)
            {
              // the expander is smaller than the MaxHeight, so it shows the complete statistics table
              view_model.StatisticsTableHeight = new GridLength (mx_measure_table_expander.ActualHeight);
            }
            else
            {
              // the table can be scrolled
              view_model.StatisticsTableHeight = GridLength.Auto;
            }
          }
        }
        else
        {
          // visibility is collapsed!
          view_model.StatisticsTableMaxHeight = 0;
          view_model.StatisticsTableHeight = GridLength.Auto;
        }
      }
      catch (Exception e)
      {
        ErrorLog.WriteLog (MethodInfo.GetCurrentMethod ().DeclaringType + "." + MethodBase.GetCurrentMethod ().Name + "() exception {0}",
         e.ToString ());
      }
    }

    /// <summary>
    /// Runs on every layout pass of the measure grid, copying each measure column's actual width to
    /// the statistics column at the same index so they line up. Columns with no counterpart are
    /// skipped.
    /// </summary>
    private void OnMeasureValueTableLayoutUpdated (object sender, EventArgs e)
    {
      try
      {
        for (int column_index = 0; column_index < mx_measure_value_table.Columns.Count; column_index++)
        {
          if (mx_statistics_table.Columns.Count > column_index)
            mx_statistics_table.Columns[column_index].Width = mx_measure_value_table.Columns[column_index].ActualWidth;
        }
      }
      catch (Exception x)
      {
        ErrorLog.WriteLog (MethodInfo.GetCurrentMethod ().DeclaringType + "." + MethodBase.GetCurrentMethod ().Name + "() exception {0}",
         x.ToString ());
      }
      // Outside the try, so the height check still runs if copying widths throws.
      CheckStatisticsTableHeight ();
    }

    /// <summary>
    /// Rebuilds the statistics columns: a row-header column bound to RowHeader with the date-column
    /// style, then NumChannels columns taken from the first row. Only a
    /// List&lt;StatisticsTableRow&gt; is handled, and an empty list gets only the row-header
    /// column.
    /// </summary>
    private void OnStatisticsTableSourceUpdated (object sender, DataTransferEventArgs e)
    {
      try
      {
        ClearStatisticsTable ();

        IPageViewModel view_model = DataContext as IPageViewModel ;
        if (view_model == null)
          return; 

        List<StatisticsTableRow> statistics_rows = mx_statistics_table.ItemsSource as List<StatisticsTableRow> ;
        if (statistics_rows == null)
          return;
        DataGridTextColumn	text_column = new DataGridTextColumn ();

        // first column is titlebar
        Style dateTimeColumnStyle = this.FindResource ("DateTimeColumn") as Style;
        if (dateTimeColumnStyle != null)
          text_column.CellStyle = dateTimeColumnStyle;
        text_column.Binding = new System.Windows.Data.Binding ("RowHeader");
        mx_statistics_table.Columns.Add (text_column);

        // statistics
        Style statisticsColumnStyle = this.FindResource ("StatisticsColumn") as Style;
        if (statistics_rows.Count > 0)
        {
          for (int column_index = 0; column_index < statistics_rows[0].NumChannels; column_index++)
          {
            text_column = new DataGridTextColumn ();
            if (statisticsColumnStyle != null)
              text_column.CellStyle = statisticsColumnStyle;
            // The ".[n]" path binds to the row object's own indexer, e.g. ".[1]" shows row[1].
            string binding_name = string.Format (".[{0}]", column_index);    
            text_column.Binding = new System.Windows.Data.Binding (binding_name);
            mx_statistics_table.Columns.Add (text_column);
          }
        }
      }
      catch (Exception x)
      {
        ErrorLog.WriteLog (MethodInfo.GetCurrentMethod ().DeclaringType + "." + MethodBase.GetCurrentMethod ().Name + "() exception {0}",
         x.ToString ());
      }
    }

    /// <summary>
    /// The new direction is the opposite of the column's current one: Ascending becomes Descending,
    /// and null or Descending becomes Ascending. DisplayIndex and direction are stored in the view
    /// model so OnMeasureValueTableSourceUpdated can restore them after the next source update.
    /// </summary>
    void OnMeasureValueTableSorting (object sender, DataGridSortingEventArgs e)
    {
      try
      {
        ListSortDirection direction = e.Column.SortDirection == ListSortDirection.Ascending ?
          ListSortDirection.Descending : ListSortDirection.Ascending;

        IPageViewModel view_model = DataContext as IPageViewModel;
        if (view_model != null)
        {
          view_model.SortColumnIndex = e.Column.DisplayIndex;
          view_model.SortColumnAscending = direction == ListSortDirection.Ascending;
        }

        // if we have a special sortation
        if (e.Column.DisplayIndex == 0)
        {
          // Without a DataContext this returns before setting Handled, so the DataGrid applies its
          // default sort to the date column.
          if (DataContext == null)
            return;

          e.Column.SortDirection = direction;
          ListCollectionView view = (ListCollectionView) CollectionViewSource.GetDefaultView (mx_measure_value_table.ItemsSource);

          DateTimeComparer date_time_comparer = new DateTimeComparer ();
          date_time_comparer.SortDirection = direction;
          view.CustomSort = date_time_comparer;

          e.Handled = true;
        }
        else
        {
          e.Handled = false;
        }
      }
      catch (Exception x)
      {
        ErrorLog.WriteLog (MethodInfo.GetCurrentMethod ().DeclaringType + "." + MethodBase.GetCurrentMethod ().Name + "() exception {0}",
         x.ToString ());
      }
    }

    /// <summary>
    /// Collapsing always means diagrams shown and table hidden. CalcRowHeights needs a view model,
    /// so there is nothing to do without one.
    /// </summary>
    private void OnTableExpanderCollapsed (object sender, RoutedEventArgs e)
    {
      try
      {
        if (!(DataContext is IPageViewModel))
          return; 
        CalcRowHeights (true, false);
      }
      catch (Exception x)
      {
        ErrorLog.WriteLog (MethodInfo.GetCurrentMethod ().DeclaringType + "." + MethodBase.GetCurrentMethod ().Name + "() exception {0}",
         x.ToString ());
      }
    }

    /// <summary>
    /// 160 is used only without a view model, giving the expander row a fixed height and enabling
    /// the splitter. With a view model, the current diagram visibility is kept and the table is
    /// forced visible.
    /// </summary>
    private void OnTableExpanderExpanded (object sender, RoutedEventArgs e)
    {
      try
      {
        double table_expander_height = 160;
        IPageViewModel view_model = DataContext as IPageViewModel;
        if (view_model != null)
        {
          CalcRowHeights (view_model.DiagramsVisible, true);
        }
        else
        {
          mx_data_display_splitter.IsEnabled = true;
          mx_table_expander_row.Height = new GridLength (table_expander_height);
        }
      }
      catch (Exception x)
      {
        ErrorLog.WriteLog (MethodInfo.GetCurrentMethod ().DeclaringType + "." + MethodBase.GetCurrentMethod ().Name + "() exception {0}",
         x.ToString ());
      }
    }

    /// <summary>
    /// Saves the expander row's pixel height as the preferred TableHeight only when the table is
    /// expanded, has a height and shares space with the diagrams. It then re-applies the layout,
    /// which reads TableHeight back.
    /// </summary>
    private void OnTableExpanderSizeChanged (object sender, System.EventArgs event_args)
    {
      IPageViewModel page_view_model = DataContext as IPageViewModel;
      if (page_view_model == null)
        return;

      if (mx_measure_table_expander.IsExpanded == true && mx_measure_table_expander.ActualHeight > 0 && page_view_model.DiagramsVisible == true)
        page_view_model.TableHeight = mx_table_expander_row.Height.Value;

      CalcRowHeights (page_view_model.DiagramsVisible, page_view_model.TableVisible);
    }

    /// <summary>
    /// Same save-and-reapply after a splitter drag, but table visibility comes from the expander's
    /// IsExpanded rather than the view model.
    /// </summary>
    private void OnGridSplitterDragCompleted (object sender, DragCompletedEventArgs e)
    {
      IPageViewModel view_model = DataContext as IPageViewModel;
      if (view_model == null)
        return;

      if (mx_measure_table_expander.IsExpanded && mx_measure_table_expander.ActualHeight > 0 && view_model.DiagramsVisible == true)
        view_model.TableHeight = mx_table_expander_row.Height.Value;

      CalcRowHeights (view_model.DiagramsVisible, mx_measure_table_expander.IsExpanded);
    }

    /// <summary>
    /// With diagrams shown, only the table row height is recorded. In table-only mode the expander
    /// height derives from the grid's ActualHeight, so the layout is recomputed to fill the new
    /// size.
    /// </summary>
    private void OnGridSizeChanged (object sender, System.Windows.SizeChangedEventArgs event_args)
    {
      IPageViewModel page_view_model = DataContext as IPageViewModel;
      if (page_view_model == null)
        return;

      if (page_view_model.DiagramsVisible)
      {
        page_view_model.TableHeight = mx_table_expander_row.Height.Value;
      }
      else
      {
        CalcRowHeights (page_view_model.DiagramsVisible, page_view_model.TableVisible);
      }
    }

    #endregion

    #region public functions

    /// <summary>
    /// Public toggle for the diagrams. Hiding them while the table is hidden first expands the
    /// expander, so the page never ends with both parts hidden.
    /// </summary>
    public void OnButtonShowHideDiaClick (bool diagram_visible)
    {
      IPageViewModel page_view_model = DataContext as IPageViewModel;
      if (page_view_model == null)
        return;
      page_view_model.DiagramsVisible = diagram_visible;
      if (diagram_visible)
      {
        CalcRowHeights (true, page_view_model.TableVisible);
      }
      else
      {
        if (page_view_model.TableVisible == false)
        {
          mx_measure_table_expander.IsExpanded = true;
        }
        // else: table is already visible, do nothing!
        CalcRowHeights (false, true);
      }
    }

    #endregion

    #region private functions

    /// <summary>
    /// Sets the view model flags, splitter, expander and both row heights for the three allowed
    /// combinations; both false is coerced to both true.
    /// </summary>
    private void CalcRowHeights (bool diagrams_visible, bool table_visible)
    {
      IPageViewModel view_model = DataContext as IPageViewModel ;
      if (view_model == null)
        return; 

      if (diagrams_visible == false && table_visible == false)
      {
        diagrams_visible = true;
        table_visible = true;
      }

      if (diagrams_visible)
      {
        view_model.DiagramsVisible = true;
        mx_diagrams_row.Height = new GridLength (1, GridUnitType.Star);

        if (table_visible == true)
        {
          view_model.TableVisible = true;
          mx_data_display_splitter.IsEnabled = true;
          mx_measure_table_expander.IsExpanded = true;
          double table_height = view_model.TableHeight;

          // A stored height below 30 is replaced by a default of 200 with statistics or 80
          // without.
          if (table_height < 30)
          {
            if (view_model.CalcStatisticValues == true)
              table_height = 200;
            else
              table_height = 80;
          }

          // A height that would leave less than 30 pixels becomes half the grid, e.g. grid 400 and
          // TableHeight 390: 390 >= 370, so the height is 200.
          if (table_height >= (mx_content_grid.ActualHeight - 30))
            table_height = mx_content_grid.ActualHeight / 2;

          mx_measure_table_expander.Height = table_height;
          mx_table_expander_row.Height = new GridLength (table_height);

        }
        else // now: diagrams=true, table = false
        {
          view_model.TableVisible = false;
          mx_data_display_splitter.IsEnabled = false;
          mx_measure_table_expander.IsExpanded = false;
          // The collapsed expander keeps a fixed 30-pixel height while its row sizes to content.
          mx_measure_table_expander.Height = 30;
          mx_table_expander_row.Height = GridLength.Auto;
        }
      }
      else // now: diagrams = false, table = true
      {
        view_model.DiagramsVisible = false;
        if (table_visible == true)
        {
          view_model.TableVisible = true;
          mx_data_display_splitter.IsEnabled = false;
          mx_measure_table_expander.IsExpanded = true;
          mx_diagrams_row.Height = new GridLength (0);

          // Forces a layout pass so ActualHeight reflects the zero-height diagrams row before the
          // expander is sized to the grid minus the splitter.
          mx_content_grid.UpdateLayout ();
          double expander_height = mx_content_grid.ActualHeight - mx_data_display_splitter.ActualHeight;
          mx_measure_table_expander.Height = expander_height;
          mx_table_expander_row.Height = new GridLength (1, GridUnitType.Star);
        }
      }
    }

    /// <summary>
    /// Key.Next and Key.Prior are WPF's PageDown and PageUp keys.
    /// </summary>
    private void OnKeyDown (object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Next || e.Key == Key.Prior)
      {
        ProcessPageUpDown (e);
      }
    }

    /// <summary>
    /// Static pre-order search like FindVisualChild, limited to Visual; returns null when no child
    /// matches.
    /// </summary>
    private static T GetVisualChild<T> (Visual parent) where T : Visual
    {
      T child = default (T);

      int numVisuals = VisualTreeHelper.GetChildrenCount (parent);
      for (int i = 0; i < numVisuals; i++)
      {
        Visual v = (Visual)VisualTreeHelper.GetChild (parent, i);
        child = v as T;
        if (child == null)
        {
          child = GetVisualChild<T> (v);
        }
        if (child != null)
        {
          break;
        }
      }
      return child;
    }

    /// <summary>
    /// Pages the cached scroll viewer and marks the key handled. If no scroll viewer exists yet,
    /// the event stays unhandled.
    /// </summary>
    private void ProcessPageUpDown (KeyEventArgs e)
    {
      // cache value
      if (m_scroll_viewer == null)
        m_scroll_viewer = GetVisualChild<ScrollViewer> (mx_measure_value_table);
      if (m_scroll_viewer == null)
        return;

      if (e.Key == Key.Prior)
      {
        m_scroll_viewer.PageUp ();
        e.Handled = true;
      }
      if (e.Key == Key.Next)
      {
        m_scroll_viewer.PageDown ();
        e.Handled = true;
      }
    }

    /// <summary>
    /// Lets outside callers page the table through the same cached scroll viewer, with no key event
    /// involved.
    /// </summary>
    public void PageUp ()
    {
      PageUpDown (true);
    }

    public void PageDown ()
    {
      PageUpDown (false);
    }

    private void PageUpDown (bool up)
    {
      // cache value
      if (m_scroll_viewer == null)
        m_scroll_viewer = GetVisualChild<ScrollViewer> (mx_measure_value_table);
      if (m_scroll_viewer == null)
        return;
      if (up)
      {
        m_scroll_viewer.PageUp ();
      }
      else
      {
        m_scroll_viewer.PageDown ();
      }
    }

    /// <summary>
    /// An element counts as visible when its top-left or bottom-right corner lies inside the
    /// container, so a row cut off at the top or bottom still counts.
    /// </summary>
    private bool IsUserVisible (FrameworkElement element, FrameworkElement container)
    {
      if (!element.IsVisible)
        return false;

      Rect bounds = element.TransformToAncestor (container).TransformBounds (
         new Rect (0.0, 0.0, element.ActualWidth, element.ActualHeight));
      Rect rect = new Rect (0.0, 0.0, container.ActualWidth, container.ActualHeight);
      return rect.Contains (bounds.TopLeft) || rect.Contains (bounds.BottomRight);
    }

    /// <summary>
    /// Counts rows whose generated container is on screen; items without a container give null from
    /// ContainerFromItem and are not counted. Every item is walked, so the cost grows with the item
    /// count.
    /// </summary>
    private int GetNumVisibleRows (DataGrid data_grid)
    {
      int num_visible_rows = 0;
      try
      {
        if (data_grid.Items != null)
        {
          foreach (object item in data_grid.Items)
          {
            DependencyObject row_container = data_grid.ItemContainerGenerator.ContainerFromItem (item);
            if (row_container is FrameworkElement && IsUserVisible (row_container as FrameworkElement, data_grid))
            {
              num_visible_rows++;
            }
          }
        }
      }
      catch (Exception x)
      {
        ErrorLog.WriteLog (MethodInfo.GetCurrentMethod ().DeclaringType + "." + MethodBase.GetCurrentMethod ().Name + "() exception {0}",
         x.ToString ());
      }
      // the last rows are not fully visible, maybe scroll bar and empty rows
      num_visible_rows -= 3;
      if (num_visible_rows < 0)
        num_visible_rows = 0;
      return num_visible_rows;
    }

    /// <summary>
    /// Works out the direction by comparing the dates of the removed and added rows. When the
    /// slider is shown, it resets the sort to ascending date if needed, then scrolls so the
    /// selected row is in view. The check compares the row index directly with
    /// ContentVerticalOffset and the visible-row count.
    /// </summary>
    private void OnTableSelectedItemChanged (object sender, SelectionChangedEventArgs e)
    {
      // end date selection in slider was clicked, changing of the endtime!
      bool forwards = false;
      if (e.AddedItems.Count >= 1 && e.RemovedItems.Count >= 1)
      {
        SG3TableRow oldItem = e.RemovedItems[0] as SG3TableRow; 
        SG3TableRow newItem = e.AddedItems[0] as SG3TableRow;
        if (oldItem != null && newItem != null )
          forwards = oldItem.Date < newItem.Date ;
      }

      IPageViewModel page_view_model = this.DataContext as IPageViewModel ;
      if (page_view_model != null)
      {
        // With the slider hidden there is no re-sort and no scrolling.
        if (!page_view_model.ShowSlider)
          return;

        // Index 0 ascending is the default; any other state is reset so the rows are back in
        // ascending date order.
        bool do_sorting = false;
        if (page_view_model.SortColumnIndex != 0)
          do_sorting= true;
        else if (!page_view_model.SortColumnAscending)
          do_sorting = true;

        if (do_sorting)
        {
          page_view_model.SortColumnIndex = 0;
          page_view_model.SortColumnAscending = true;

          ListCollectionView collection_view = (ListCollectionView) CollectionViewSource.GetDefaultView (mx_measure_value_table.ItemsSource);
          
          collection_view.SortDescriptions.Clear ();
          collection_view.CustomSort = null;
          
          DateTimeComparer date_time_comparer = new DateTimeComparer ();
          date_time_comparer.SortDirection = page_view_model.SortColumnAscending ? ListSortDirection.Ascending : ListSortDirection.Descending;

          collection_view.CustomSort = date_time_comparer;

          DataGridColumn column = mx_measure_value_table.Columns[0];
          if (column != null)
          {
            column.SortDirection = page_view_model.SortColumnAscending ? ListSortDirection.Ascending : ListSortDirection.Descending;
          }
        }
      }

      if (m_scroll_viewer == null)
        m_scroll_viewer = GetVisualChild<ScrollViewer> (mx_measure_value_table);
      if (m_scroll_viewer == null)
        return;
      int selected_index = mx_measure_value_table.SelectedIndex;
      if (selected_index < 0)
        return;

      // calculate how many rows are visible and then check if the new selected item
      // is in this range. if not, scroll. Should be consistent with the slider behaviour 
      // of the xy diagram
      int num_visible_rows = GetNumVisibleRows (mx_measure_value_table);

      // A row inside offset..offset+visible needs no scroll, e.g. offset 10 with 9 visible rows
      // keeps indices 10 to 19 in place.
      if (selected_index >= m_scroll_viewer.ContentVerticalOffset &&
           selected_index <= (m_scroll_viewer.ContentVerticalOffset + num_visible_rows))
        return;

      // Moving backwards puts the selected row at the top. Moving forwards puts it near the
      // bottom, e.g. index 30 with 9 visible rows gives offset 21, floored at 0.
      int new_vertical_offset = selected_index;

      if (forwards == true)
      {
        new_vertical_offset = selected_index - num_visible_rows;
        if (new_vertical_offset < 0)
          new_vertical_offset = 0;
      }

      m_scroll_viewer.ScrollToVerticalOffset (new_vertical_offset);
    }

    /// <summary>
    /// Refreshes the check marks from the view model each time the mouse enters the context menu;
    /// this needs the concrete PageViewModel, not just the interface.
    /// </summary>
    private void OnContextMenuMouseEnter (object sender, MouseEventArgs e)
    {
      PageViewModel page_view_model = this.DataContext as PageViewModel ;
      if (page_view_model != null)
      {
        mx_menu_item_show_only_selected_diagram_sensors.IsChecked = page_view_model.ShowSelectedDiagramOnly;
        mx_menu_item_calc_statistic_values.IsChecked = page_view_model.CalcStatisticValues;
      }
    }

    #endregion

  }
}
