using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace AdHocQ
{
  public partial class WindowTableInfo : Window
  {
    //--
    //-- Members
    //--

    private SchemaTable mySchemaTable;
    private Connection myConnection;

    private AdHocQ.GetColumnTypes.StartHandler myStartColumnDel;
    private System.IAsyncResult myAsyncColumnResult;
    private ObservableCollection<ColumnTypeTuple> myInfoItemsSource;

    //--
    //-- Constructor
    //--

    /// <summary>
    /// Come here after choosing "Info" from menu of table header.
    /// </summary>
    public WindowTableInfo(
      Connection connection
      , SchemaTable schemaTable)
    {
      // Store.
      myConnection = connection;
      mySchemaTable = schemaTable;

      // Associate with <Window> tag in XAML file.
      InitializeComponent();

      // Title.
      Title = schemaTable.ToString();

      // GUI.
      myInfoItemsSource = new ObservableCollection<ColumnTypeTuple>();
      DataGridTableInfo.ItemsSource = myInfoItemsSource;

      // Get.
      GetInfo();
    }

    //--
    //-- Methods
    //--

    private void GetInfo()
    {
      Cursor = Cursors.Wait;

      // Set up delegates.
      AdHocQ.GetColumnTypes.FinishHandler finishDel = FinishColumnTypes;
      // The Dispatcher is handed over so the finish handler can run on the UI thread, where it
      // sets controls directly.
      var del = new AdHocQ.GetColumnTypes.DelegatedColumnTypes(Dispatcher,
        finishDel, myConnection);
      myStartColumnDel = del.Start;

      // Start.
      List<SelectedTable> theSelections = new List<SelectedTable>();
      // An empty alias is passed because only this one table is looked up.
      theSelections.Add(new SelectedTable(mySchemaTable, String.Empty));
      // Runs the lookup on a thread-pool thread; FinishColumnTypes receives this result and passes
      // it to EndInvoke.
      myAsyncColumnResult = myStartColumnDel.BeginInvoke(theSelections.AsReadOnly(), null, null);
    }

    /// <summary>
    /// Callback.
    /// </summary>
    private void FinishColumnTypes(Dictionary<QualifiedColumn, ColumnType> columnsToTypes
      , string exceptionMessage)
    {
      // Always must call EndInvoke.
      myStartColumnDel.EndInvoke(myAsyncColumnResult);
      // The cursor is reset before the error check so it is restored on both paths.
      Cursor = Cursors.Arrow;

      // Exception?
      if (!String.IsNullOrEmpty(exceptionMessage))
      {
        // Show feedback.
        TextBlockFeedback.FontStyle = FontStyles.Normal;
        TextBlockFeedback.Text = exceptionMessage;
        // The style key must exist in application resources, or the cast fails on a null lookup.
        BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
        BorderFeedback.Visibility = Visibility.Visible;

        // Hide grid.
        DataGridTableInfo.Visibility = Visibility.Collapsed;

        // On error the grid is hidden and the window keeps its current size.
        return;
      }

      // Clear data grid. List doesn't fire change events, so ObservableCollection must be used.
      myInfoItemsSource.Clear();

      // To list.
      foreach (QualifiedColumn qColumn in columnsToTypes.Keys)
      {
        // Rows appear in the dictionary's enumeration order, which is not guaranteed to follow
        // column order.
        var columnType = columnsToTypes[qColumn];
        var tuple = new ColumnTypeTuple(qColumn, columnType);
        myInfoItemsSource.Add(tuple);
      }

      // Hide feedback.
      BorderFeedback.Visibility = Visibility.Collapsed;

      // Show grid.
      DataGridTableInfo.Visibility = Visibility.Visible;

      // Window size
      DataGridTableInfo.UpdateLayout();

      // Width
      Width = DataGridTableInfo.ActualWidth + 80;

      // Height
      var height = DataGridTableInfo.ActualHeight + 80;
      // Height is capped at 500 so a wide table scrolls in the grid instead of growing the window;
      // for example, a grid 700 high gives 780, then 500.
      if (height > 500)
      {
        height = 500;
      }
      Height = height;
    }
  }
}
