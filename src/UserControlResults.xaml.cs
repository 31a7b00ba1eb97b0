/*
 * Shows a query's rows as a paged grid, reading them on a background thread through a
 * ThreadedReader that receives the UI dispatcher and the FinishResults callback. Reload resets the
 * page and row-count selectors, starts a new reader thread for the current SQL and selects page 1.
 * Later page or page-size changes copy PageSize and RowStart into the reader and interrupt its
 * thread. FinishResults builds the grid columns once per GridView, binds the current page and
 * extends the page list to cover every cached row. Dispose releases the reader and thread; it runs
 * on application exit and before navigating away.
 */
using AdHocQ.GetResults;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml;
using Microsoft.Win32;

namespace AdHocQ
{
  public sealed partial class UserControlResults : UserControl, IDisposable
  {
    /// <summary>
    /// Passed to Navigation.PreviousPage when the query is not direct.
    /// </summary>
    private const NavigationPage ThisPage = NavigationPage.Results;
    /// <summary>
    /// Both are replaced on every Reload and shared by FinishResults, pagination, copy and Dispose.
    /// </summary>
    private ThreadedReader myThreadedReader;
    private Thread myReaderThread;
    public UserControlResults()
    {
      InitializeComponent();
      // Index 0 selects 10 rows, which matches the page size of 10 handed to the reader in Reload.
      ComboBoxRows.Items.Add(10); ComboBoxRows.Items.Add(40); ComboBoxRows.Items.Add(100);
      ComboBoxRows.SelectedIndex = 0;
      ButtonShowQuery.Visibility = Visibility.Hidden;
      // Makes Dispose run on application exit as well as on navigation.
      App.Current.Exit += new ExitEventHandler(CurrentExit);
    }
    /// <summary>
    /// Window.GetWindow returns null while the control is not inside a window, hence the null
    /// checks around the cursor calls.
    /// </summary>
    private WindowAdHocQ TheWindow
    {
      get { return (WindowAdHocQ)Window.GetWindow(this); }
    }
    private Connection TheConnection
    {
      get { return TheWindow.TheConnection; }
    }
    private Query TheQuery
    {
      get { return TheWindow.TheQuery; }
    }
    public void Reload()
    {
      ButtonPrevious.Content = Navigation.ResultsBackButtonContent(TheQuery.IsDirect);
      TextBlockTitle.Text = Navigation.ResultsPageTitle(TheQuery.IsDirect);
      ButtonPreviousMenu.Content = Navigation.ResultsPreviousMenuContent(TheQuery.IsDirect);
      // The menu is rebuilt on each Reload; the Results entry is shown checked and gets no click
      // handler.
      MenuPrevious.Items.Clear(); MenuItem menuItem;
      foreach (NavigationDisplay d in Navigation.ResultsPreviousMenuItemHeaders(TheQuery.IsDirect))
      {
        menuItem = new MenuItem(); menuItem.Header = d; menuItem.IsChecked = d.Page == NavigationPage.Results;
        if (d.Page != NavigationPage.Results) { menuItem.Click += new RoutedEventHandler(PreviousMenuItem_Click); }
        MenuPrevious.Items.Add(menuItem);
      }
      // The waiting cursor stays until FinishResults restores it on either its error or its
      // success path.
      if (TheWindow != null) { TheWindow.WaitingCursor(); }
      // Clearing the selection before the items leaves page 1 as the only, unselected entry.
      ComboBoxPage.SelectedItem = null; ComboBoxPage.Items.Clear(); ComboBoxPage.Items.Add(1);
      // These controls stay disabled until FinishResults succeeds.
      ButtonPageBack.IsEnabled = false; ButtonPageNext.IsEnabled = false;
      ButtonCopy.IsEnabled = false; ButtonExportResults.IsEnabled = false; ComboBoxRows.IsEnabled = false; ComboBoxPage.IsEnabled = false;
      TextBoxQuery.Text = TheQuery.Sql(TheConnection);
      try
      {
        this.ListViewResults.View = new GridView();
        FinishHandler callback = new FinishHandler(FinishResults);
        // Starts at row 0 with 10 rows per page, matching the initial combo selections.
        myThreadedReader = new ThreadedReader(this.Dispatcher, callback, TheConnection.ConnectionType, TheConnection.ConnectionStringTruePassword(), TheQuery.Sql(TheConnection), TheQuery.SelectedExpressions, 0, 10);
        myReaderThread = new Thread(new ThreadStart(myThreadedReader.Start));
        myReaderThread.Start();
      }
      catch (OutOfMemoryException x) { ShowException(x.Message); }
      catch (ThreadStateException x) { ShowException(x.Message); }
      // SelectedItem was nulled above, so it is normally null here; selecting 1 raises
      // SelectionChanged, which calls GetResultsForPage, and the return avoids fetching twice.
      if (ComboBoxPage.SelectedItem == null || (int)ComboBoxPage.SelectedItem != 1) { ComboBoxPage.SelectedItem = 1; return; }
      GetResultsForPage();
    }
    public void FinishResults()
    {
      // On error the controls disabled by Reload stay disabled; only the message and cursor
      // change.
      if (!String.IsNullOrEmpty(myThreadedReader.ErrorMessage))
      {
        ShowException(myThreadedReader.ErrorMessage);
        if (TheWindow != null) { TheWindow.ReadyCursor(); }
        return;
      }
      // Re-syncs the reader with the page and row selections, which may have changed while it was
      // reading.
      this.SetReaderValues();
      ObservableCollection<StringCollection> results = myThreadedReader.CurrentPage();
      this.TextBlockQueryFeedback.Text = "Obtaining results...\n" + results.Count + " rows.";
      this.BorderQueryFeedback.Style = (Style)App.Current.Resources["Border_Feedback_Good"];
      this.FillGridView(results);
      int rows = (int)this.ComboBoxRows.SelectedValue;
      // Pages are only appended here. With 35 cached rows and 10 per page: 1×10, 2×10 and 3×10 are
      // below 35, so pages 2, 3 and 4 are added, and 4×10 = 40 stops the loop.
      while (this.LastPage() * rows < myThreadedReader.Cache.Tables[0].Rows.Count)
      {
        ComboBoxPage.Items.Add(this.LastPage() + 1);
      }
      // Back is enabled above page 1, Next below the last page.
      int page = (int)this.ComboBoxPage.SelectedValue;
      this.ButtonPageBack.IsEnabled = page > 1;
      this.ButtonPageNext.IsEnabled = page < this.LastPage();
      ComboBoxPage.IsEnabled = true; this.ComboBoxRows.IsEnabled = true;
      // Copy and export are enabled only when the cached table has rows.
      ButtonExportResults.IsEnabled = myThreadedReader.Cache.Tables[0].Rows.Count > 0;
      ButtonCopy.IsEnabled = this.ButtonExportResults.IsEnabled;
      if (TheWindow != null) { TheWindow.ReadyCursor(); }
    }
    /// <summary>
    /// Width is floored at 700. The list height is the height minus the list's top minus 115,
    /// floored at 150. A top of 0 (not yet laid out) is treated as 185, so a height of 800 gives
    /// 800 − 185 − 115 = 500.
    /// </summary>
    public void ChangeSize(double width, double height)
    {
      if (Visibility == Visibility.Visible)
      {
        double w = width;
        if (w < 700) { w = 700; }
        this.Width = w;
        Point p = this.ListViewResults.TranslatePoint(new Point(0, 0), this); double listTop = p.Y;
        if (listTop == 0) { listTop = 185; }
        double y = height - listTop - 115;
        if (y < 150) { y = 150; }
        this.ListViewResults.MaxHeight = y;
      }
      else { this.Width = width; }
    }
    #region " Background process "
    /// <summary>
    /// Called on exit and before each navigation, so the reader thread does not outlive the page.
    /// </summary>
    public void Dispose()
    {
      if (myThreadedReader != null) { myThreadedReader.Dispose(); }
      if (myReaderThread != null) { myReaderThread.Abort(); }
      GC.SuppressFinalize(this);
    }
    private void CurrentExit(object sender, ExitEventArgs e)
    {
      this.Dispose();
    }
    #endregion
    #region " Pagination "
    private void ComboBoxPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // A null value occurs while the items are cleared or the index is set to −1, and is ignored.
      if (ComboBoxPage.SelectedValue == null) { return; }
      GetResultsForPage();
    }
    private void ButtonPageBack_Click(object sender, RoutedEventArgs e)
    {
      if (ComboBoxPage.SelectedValue == null) { return; }
      if (ComboBoxPage.SelectedIndex == 0) { return; }
      // Moving the index raises SelectionChanged, which fetches the new page.
      ComboBoxPage.SelectedIndex--;
    }
    private void ButtonPageNext_Click(object sender, RoutedEventArgs e)
    {
      if (ComboBoxPage.SelectedValue == null) { return; }
      if (ComboBoxPage.SelectedIndex == ComboBoxPage.Items.Count - 1) { return; }
      ComboBoxPage.SelectedIndex++;
    }
    private void ComboBoxRows_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Before the first Reload there is no reader, so the initial selection made in the
      // constructor does nothing.
      if (ComboBoxRows.SelectedValue == null || myThreadedReader == null) { return; }
      int rows = (int)ComboBoxRows.SelectedValue;
      // Deselecting first makes the item changes below raise only null selections, which fetch
      // nothing.
      ComboBoxPage.SelectedIndex = -1;
      while (this.LastPage() * rows < myThreadedReader.Cache.Tables[0].Rows.Count)
      {
        ComboBoxPage.Items.Add(this.LastPage() + 1);
      }
      // Drop trailing pages that would start at or beyond the last row, but never page 1. For
      // example, 100 rows changed from 10 to 100 per page leaves only page 1, since 1 × 100 ≥ 100.
      while (this.LastPage() > 1 && (this.LastPage() - 1) * rows >= myThreadedReader.Cache.Tables[0].Rows.Count)
      {
        ComboBoxPage.Items.RemoveAt(this.LastPage() - 1);
      }
      // Picks the page that contains the reader's current first row. RowStart 40 at 10 per page
      // gives page 5; at 100 per page it gives page 1.
      int page = (myThreadedReader.RowStart / rows) + 1;
      ComboBoxPage.SelectedValue = page;
      GetResultsForPage();
    }
    /// <summary>
    /// Shows pending feedback, pushes the page values to the reader, then interrupts its thread.
    /// The cursor is restored in FinishResults.
    /// </summary>
    private void GetResultsForPage()
    {
      if (TheWindow != null) { TheWindow.WaitingCursor(); }
      TextBlockQueryFeedback.Text = "Obtaining results...\n";
      BorderQueryFeedback.Style = (Style)App.Current.Resources["Border_Feedback_Unknown"];
      try
      {
        this.SetReaderValues();
        myReaderThread.Interrupt();
      }
      catch (SecurityException x) { ShowException(x.Message); }
    }
    /// <summary>
    /// Page 3 at 40 rows per page gives RowStart (3 − 1) × 40 = 80.
    /// </summary>
    private void SetReaderValues()
    {
      int page = (int)ComboBoxPage.SelectedValue;
      myThreadedReader.PageSize = (int)ComboBoxRows.SelectedValue;
      myThreadedReader.RowStart = (page - 1) * myThreadedReader.PageSize;
    }
    #endregion
    #region " ListView "
    private void ShowException(string exceptionMessage)
    {
      // The SQL is repeated in the error text so the failing command is visible.
      TextBlockQueryFeedback.Text = "AdHocQ encountered an error.\n\nThe SQL command was:\n" + TheQuery.Sql(TheConnection) +
                              "\nThe error message was:\n" + exceptionMessage;
      BorderQueryFeedback.Style = (Style)App.Current.Resources["Border_Feedback_Bad"];
    }
    private void FillGridView(ObservableCollection<StringCollection> page)
    {
      GridView gridView = (GridView)this.ListViewResults.View;
      // Reload assigns a fresh GridView, so columns are rebuilt for each query but reused across
      // pages.
      if (gridView.Columns.Count == 0)
      {
        for (int j = 0; j < myThreadedReader.Cache.Tables[0].Columns.Count; j++)
        {
          GridViewColumn column = new GridViewColumn();
          // Every cell draws left and bottom borders; the last column also draws a right border.
          string borderThickness = "1,0,0,1";
          if (j == myThreadedReader.Cache.Tables[0].Columns.Count - 1) { borderThickness = "1,0,1,1"; }
          string template = string.Empty;
          template += "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">";
          template += "  <Border BorderBrush=\"#FFBBBBBB\" BorderThickness=\"" + borderThickness + @""" Margin=""-6,-2,-6,-2"">";
          template += "    <TextBlock Margin=\"6,2,6,2\">";
          template += "      <TextBlock.Text>";
          // Binds each cell by index j into the row's string list, matching the cached table's
          // column order.
          template += "        <Binding Path=\"[" + j + "]\"></Binding>";
          template += "      </TextBlock.Text>";
          template += "    </TextBlock>";
          template += "  </Border>";
          template += "</DataTemplate>";
          StringReader stringReader = new StringReader(template);
          XmlReader xmlReader = XmlReader.Create(stringReader);
          DataTemplate dataTemplate = (DataTemplate)XamlReader.Load(xmlReader);
          column.CellTemplate = dataTemplate;
          // WPF header text treats a single underscore as an access-key marker, so it is doubled
          // to show literally.
          column.Header = myThreadedReader.Cache.Tables[0].Columns[j].ColumnName.Replace("_", "__");
          column.HeaderContainerStyle = (Style)App.Current.Resources["ColumnHeader"];
          gridView.Columns.Add(column);
        }
      }
      Binding binding = new Binding(); binding.Source = page;
      this.ListViewResults.SetBinding(ListView.ItemsSourceProperty, binding);
    }
    private int LastPage()
    {
      // Requires a non-empty page list: Reload seeds it with 1 and the trimming loop keeps page 1.
      return (int)ComboBoxPage.Items[ComboBoxPage.Items.Count - 1];
    }
    private void ButtonExportResults_Click(object sender, RoutedEventArgs e)
    {
      SaveFileDialog dialog = new SaveFileDialog();
      dialog.Title = "Save Results"; dialog.DefaultExt = "csv"; dialog.Filter = "Comma-separated values (*.csv)|*.csv|Comma-separated values (*.txt)|*.txt";
      dialog.ShowDialog();
      // An empty file name means the dialog was cancelled.
      if (String.IsNullOrEmpty(dialog.FileName)) { return; }
      // The export window gets the connection and full SQL rather than the cached page, so it runs
      // the query itself.
      WindowResultsExport exporter = new WindowResultsExport();
      exporter.FileName = dialog.FileName;
      exporter.ConnectionType = TheConnection.ConnectionType;
      exporter.ConnectionString = TheConnection.ConnectionStringTruePassword();
      exporter.Sql = TheQuery.Sql(TheConnection);
      exporter.Show();
    }
    private void ButtonSaveQuery_Click(object sender, RoutedEventArgs e)
    {
      SaveFileDialog dialog = new SaveFileDialog();
      dialog.Title = "Save Query"; dialog.DefaultExt = "qry"; dialog.Filter = "AdHocQ queries (*.qry)|*qry";
      dialog.ShowDialog();
      if (String.IsNullOrEmpty(dialog.FileName)) { return; }
      IQueryDto dto = TheQuery.Dto();
      string contentSerialized = QueryDto.Serialize(dto);
      TextWriter tw = new StreamWriter(dialog.FileName);
      tw.Write(contentSerialized); tw.Close();
      // Adds the saved file to the window's list of previous queries.
      TheWindow.UpdatePreviousQueries(dialog.FileName);

      MessageBox.Show("The query has been saved.", "Save query");
    }
    private void ButtonCopy_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        this.CopyToClipboard();
      }
      catch (COMException)
      {
        // The clipboard can be held briefly by another process; the copy is retried once after 100
        // ms before the user is told.
        Thread.Sleep(100);
        try
        {
          this.CopyToClipboard();
        }
        catch (COMException)
        {
          MessageBox.Show("Sorry, the clipboard is currently inaccessible.");
        }
      }
    }
    /// <summary>
    /// Writes a header row from the cached column names, followed by only the rows of the current
    /// page. A comma separates items within a row and a newline follows each row's last item.
    /// </summary>
    private void CopyToClipboard()
    {
      StringWriter sw = new StringWriter(CultureInfo.CurrentCulture);
      int c;
      for (c = 0; c < myThreadedReader.Cache.Tables[0].Columns.Count; c++)
      {
        string field = myThreadedReader.Cache.Tables[0].Columns[c].ColumnName;
        if (c < myThreadedReader.Cache.Tables[0].Columns.Count - 1)
        {
          Csv.WriteItemAndComma(sw, field);
        }
        else
        {
          Csv.WriteItemAndNewLine(sw, field);
        }
      }
      ObservableCollection<StringCollection> results = myThreadedReader.CurrentPage();
      for (int row = 0; row < results.Count; row++)
      {
        List<string> values = results[row];
        for (int v = 0; v < values.Count; v++)
        {
          string value = values[v];
          if (v < values.Count - 1)
          {
            Csv.WriteItemAndComma(sw, value);
          }
          else
          {
            Csv.WriteItemAndNewLine(sw, value);
          }
        }
      }
      Clipboard.SetText(sw.ToString(), TextDataFormat.Text);
      MessageBox.Show("Copied " + results.Count + " rows to clipboard.");
    }
    #endregion
    #region " Navigation "
    private void ButtonShowQuery_Click(object sender, RoutedEventArgs e)
    {
      ButtonShowQuery.Visibility = Visibility.Hidden;
      ButtonHideQuery.Visibility = Visibility.Visible;
      TextBoxQuery.Visibility = Visibility.Visible;
      // Showing or hiding the query text moves the list, so the window recomputes the control
      // sizes.
      TheWindow.ChangeControlSizes();
    }
    private void ButtonHideQuery_Click(object sender, RoutedEventArgs e)
    {
      ButtonShowQuery.Visibility = Visibility.Visible;
      ButtonHideQuery.Visibility = Visibility.Hidden;
      TextBoxQuery.Visibility = Visibility.Hidden;
      TheWindow.ChangeControlSizes();
    }
    private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
    {
      // Clicks are ignored while the page is hidden or the button is disabled.
      if (this.Visibility != Visibility.Visible) { return; }
      if (!ButtonPrevious.IsEnabled) { return; }
      if (this.TheQuery.IsDirect)
      {
        // Direct queries go back to AskQuery; other queries go to the page before Results. Both
        // paths dispose the reader first.
        this.Dispose();
        MenuPrevious.IsOpen = false;
        this.TheWindow.ReloadAndShowPage(NavigationPage.AskQuery);
        return;
      }
      this.Dispose();
      MenuPrevious.IsOpen = false;
      this.TheWindow.ReloadAndShowPage(Navigation.PreviousPage(ThisPage));
    }
    private void ButtonPreviousMenu_Click(object sender, RoutedEventArgs e)
    {
      MenuPrevious.PlacementTarget = ButtonPreviousMenu; MenuPrevious.IsOpen = true;
    }
    private void PreviousMenuItem_Click(object sender, RoutedEventArgs e)
    {
      MenuItem menuItem = (MenuItem)sender;
      // Each item's header is the NavigationDisplay it was built from in Reload, which carries the
      // target page.
      NavigationDisplay display = (NavigationDisplay)menuItem.Header;
      this.Dispose();
      TheWindow.ReloadAndShowPage(display.Page);
    }
    #endregion
  }
}
