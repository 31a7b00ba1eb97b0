/*
 * A wizard page that lists the current query's columns in a grid and lets the user give each one
 * an alias. Reload starts a background column-type lookup over the selected tables, and its finish
 * callback leads to FinishColumnTypes. That method stores the types, fills the grid from the
 * query's columns and saved aliases, and reports how many columns were found and which saved
 * aliases no longer match a column. Edits are revalidated on each cell change, and Next stores the
 * aliases in the query and moves on only when they pass validation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AdHocQ {
  /// <summary>
  /// Interaction logic for UserControlAskAliases.xaml
  /// </summary>
  public partial class UserControlAskAliases : UserControl {
    #region Constructor

    private const NavigationPage ThisPage = NavigationPage.AskAliases;

    /// <summary>
    /// Fills the navigation captions and builds the previous-page menu. The entry for this page is
    /// checked and gets no click handler, so choosing it does nothing.
    /// </summary>
    public UserControlAskAliases() {
      InitializeComponent();
      ButtonPrevious.Content = Navigation.BackButtonContent(NavigationPage.AskAliases);
      TextBlockTitle.Text = Navigation.PageTitle(NavigationPage.AskAliases);
      ButtonNext.Content = Navigation.NextButtonContent(NavigationPage.AskAliases);
      ButtonPreviousMenu.Content = Navigation.PreviousMenuContent(NavigationPage.AskAliases);
      MenuPrevious.Items.Clear();
      foreach (NavigationDisplay nd in Navigation.PreviousMenuItemHeaders(NavigationPage.AskAliases)) {
        MenuItem m = new MenuItem();
        m.Header = nd;
        m.IsChecked = (nd.Page == NavigationPage.AskAliases);
        if (nd.Page != NavigationPage.AskAliases) {
          m.Click += PreviousMenuItem_Click;
        }
        MenuPrevious.Items.Add(m);
      }

      // The grid stays bound to this one collection; FinishColumnTypes refills it with Clear and
      // Add rather than replacing it, so the binding is kept.
      myAliasItemsSource = new ObservableCollection<ColumnAliasTuple>();
      DataGridAliases.ItemsSource = myAliasItemsSource;
    }

    #endregion Constructor

    #region Main window

    /// <summary>
    /// Resolves the hosting window on each access. It is null until the control sits in a window,
    /// which is why the cursor calls check for it first.
    /// </summary>
    private WindowAdHocQ TheWindow { get { return (WindowAdHocQ)Window.GetWindow(this); } }
    private Connection TheConnection { get { return TheWindow.TheConnection; } }
    private Query TheQuery { get { return TheWindow.TheQuery; } }

    #endregion Main window

    #region Reload

    private ObservableCollection<ColumnAliasTuple> myAliasItemsSource;   // The actual thing behind DataGridAliases.ItemsSource
    private GetColumnTypes.StartHandler myStartDel;                      // Delegate to GetColumnTypes()
    private IAsyncResult myAsyncResult;                                  // Result of a BeginInvoke()

    /// <summary>
    /// Next stays disabled and the feedback shows unknown until the lookup finishes, so the user
    /// cannot move on with stale columns.
    /// </summary>
    public void Reload() {

      ButtonNext.IsEnabled = false;
      if (TheWindow != null) {
        TheWindow.WaitingCursor();
      }
      BorderColumnsFeedback.Style = (Style)App.Current.Resources["Border_Feedback_Unknown"];
      TextBlockColumnsFeedback.Text = "Obtaining columns...\n";

      // These locals are captured by the finish lambda, so each callback holds the delegate and
      // result of its own lookup to compare with the latest one.
      GetColumnTypes.StartHandler startDel = null;
      IAsyncResult asyncResult = null;
      // Only the latest Reload's lookup reaches FinishColumnTypes. A lookup that a later Reload
      // replaced while it ran is ended here and its columns are dropped.
      GetColumnTypes.FinishHandler finishDel = (columnsToTypes, exceptionMessage) => {
        if (startDel == myStartDel) {
          FinishColumnTypes(columnsToTypes, exceptionMessage);
        }
        else {
          startDel.EndInvoke(asyncResult);
        }
      };
      AdHocQ.GetColumnTypes.DelegatedColumnTypes delColumnTypes = new GetColumnTypes.DelegatedColumnTypes(Dispatcher, finishDel, TheConnection);
      myStartDel = startDel = delColumnTypes.Start;
      // The delegate and its IAsyncResult are kept so FinishColumnTypes can call EndInvoke on the
      // same pair.
      myAsyncResult = asyncResult = myStartDel.BeginInvoke(TheQuery.TheSelectedTables, null, null);
    }

    /// <summary>
    /// Ends the latest lookup first. On an error the message is appended to the feedback, the
    /// border turns bad and Next stays disabled.
    /// </summary>
    public void FinishColumnTypes(Dictionary<QualifiedColumn, ColumnType> columnsToTypes, string exceptionMessage) {
      myStartDel.EndInvoke(myAsyncResult);
      if (TheWindow != null) {
        TheWindow.ReadyCursor();
      }
      if (!string.IsNullOrEmpty(exceptionMessage)) {
        TextBlockColumnsFeedback.Text += exceptionMessage;
        BorderColumnsFeedback.Style = (Style)App.Current.Resources["Border_Feedback_Bad"];
        ButtonNext.IsEnabled = false;
        return;
      }
      TheQuery.SetColumnsToTypes(columnsToTypes);
      myAliasItemsSource.Clear();
      foreach (QualifiedColumn qc in TheQuery.ColumnsCollection) {
        // An alias equal to the column's own text is shown blank. For example, column a.x with
        // stored alias "a.x" displays an empty cell, and FullAliases turns a blank back into
        // "a.x".
        string qcAlias = string.Empty;
        if (TheQuery.ColumnsToAliases.ContainsKey(qc)) {
          if (TheQuery.ColumnsToAliases[qc].ToString() != qc.ToString()) {
            qcAlias = TheQuery.ColumnsToAliases[qc].ToString();
          }
        }
        myAliasItemsSource.Add(new ColumnAliasTuple(qc, qcAlias));
      }
      // Next is enabled only when at least one column was found.
      if (TheQuery.ColumnsCollection.Count == 0) {
        TextBlockColumnsFeedback.Text += "No errors were encountered, but no columns were found";
        BorderColumnsFeedback.Style = (Style)App.Current.Resources["Border_Feedback_Unknown"];
        ButtonNext.IsEnabled = false;
      }
      else if (TheQuery.ColumnsCollection.Count == 1) {
        TextBlockColumnsFeedback.Text += "One column found";
        BorderColumnsFeedback.Style = (Style)App.Current.Resources["Border_Feedback_Good"];
        ButtonNext.IsEnabled = true;
      }
      else {
        TextBlockColumnsFeedback.Text += (TheQuery.ColumnsCollection.Count + " columns found");
        BorderColumnsFeedback.Style = (Style)App.Current.Resources["Border_Feedback_Good"];
        ButtonNext.IsEnabled = true;
      }

      // Were there improperly referenced columns in the aliases?
      if (TheQuery.ColumnsToAliases.Count != 0) {
        // Collects stored alias keys that are not among the query's current columns.
        List<QualifiedColumn> notCommon = new List<QualifiedColumn>();
        var keysCollection = TheQuery.ColumnsToAliases.Keys;
        for (int loop = 0; loop < keysCollection.Count; loop++) {
          QualifiedColumn thisColumn = keysCollection.ElementAt(loop);
          if (!TheQuery.ColumnsCollection.Contains(thisColumn)) {
            notCommon.Add(thisColumn);
          }
        }
        // The wording follows the count. With no columns it reads "no columns were found,
        // including:", otherwise "N columns found, but not including:". Each stale column follows
        // on its own line, with its alias in parentheses when it differs from the column text.
        if (notCommon.Count > 0) {
          if (TheQuery.ColumnsCollection.Count == 0) {
            TextBlockColumnsFeedback.Text += ", including:";
          }
          else {
            TextBlockColumnsFeedback.Text += ", but not including:";
          }
          BorderColumnsFeedback.Style = (Style)App.Current.Resources["Border_Feedback_Unknown"];
          for (int loop = 0; loop < notCommon.Count; loop++) {
            QualifiedColumn thisColumn = notCommon[loop];
            TextBlockColumnsFeedback.Text += ("\n  " + thisColumn);
            string thisColumnAlias = TheQuery.ColumnsToAliases[thisColumn];
            if (thisColumnAlias != thisColumn.ToString()) {
              TextBlockColumnsFeedback.Text += (" (" + thisColumnAlias + ")");
            }
          }
        }
      }

      // Every outcome that reaches here ends the feedback sentence with a full stop.
      TextBlockColumnsFeedback.Text += ".";
      Focus(0);                    // so the first cell is available for editing
    }

    /// <summary>
    /// Width is at least 400. The grid's maximum height is the height minus the grid top minus 180,
    /// but never under 150. For example, height 700 with top 260 gives 260, while height 500 gives
    /// 60, which is raised to 150.
    /// </summary>
    public void ChangeSize(double width, double height) {
      if (this.Visibility == Visibility.Visible) {    // ignore size changes for hidden pages
        double w = width;
        if (w < 400) {
          w = 400;
        }
        this.Width = w;
        Point listTopLeft = DataGridAliases.TranslatePoint(new Point(0, 0), this);
        // The grid's top offset is 0 before layout, hence the fallback.
        double listTop = listTopLeft.Y;
        if (listTop == 0) {
          listTop = 260;                     // default
        }
        double listHeight = height - listTop - 180;            // What's left on the bottom
        if (listHeight < 150) {
          listHeight = 150;
        }
        DataGridAliases.MaxHeight = listHeight;
      }
      else {
        this.Width = width;
      }
    }

    private void DataGridAliases_CurrentCellChanged(object sender, EventArgs e) {
      // Old flaky outcomes includes showing Good, when FullAliases is not still good.
      // But also, failing to show Bad for something that is Bad.
      // So after a Current Cell change, recompute FullAliases and re-run the validation.

      ValidateAliases(FullAliases());
    }

    /// <summary>
    /// Builds the alias map from the grid rows and uses the column text wherever the alias was left
    /// blank, so every row has an entry.
    /// </summary>
    private Dictionary<QualifiedColumn, string> FullAliases() {
      Dictionary<QualifiedColumn, string> result = new Dictionary<QualifiedColumn, string>();
      foreach (ColumnAliasTuple tuple in myAliasItemsSource) {
        string alias;
        if (string.IsNullOrEmpty(tuple.Alias)) {
          alias = tuple.Column.ToString();
        }
        else {
          alias = tuple.Alias;
        }
        result.Add(tuple.Column, alias);
      }
      return result;
    }

    /// <summary>
    /// The helper's reason means failure, and an empty or null reason means the aliases are valid.
    /// The feedback border is made visible in both cases.
    /// </summary>
    private bool ValidateAliases(Dictionary<QualifiedColumn, string> columnAliases) {
      string reason = UserControlAskAliasesHelper.ValidateAliases(columnAliases);
      if (!string.IsNullOrEmpty(reason)) {
        TextBlockAliasesFeedback.Text = reason;
        BorderAliasesFeedback.Style = (Style)App.Current.Resources["Border_Feedback_Bad"];
        BorderAliasesFeedback.Visibility = Visibility.Visible;
        return false;
      }

      TextBlockAliasesFeedback.Text = "Aliases all okay";
      BorderAliasesFeedback.Style = (Style)App.Current.Resources["Border_Feedback_Good"];
      BorderAliasesFeedback.Visibility = Visibility.Visible;
      return true;
    }

    #endregion Reload

    #region Buttons

    /// <summary>
    /// Clicks are ignored on hidden pages or while the button is disabled.
    /// </summary>
    private void ButtonPrevious_Click(object sender, RoutedEventArgs e) {
      if (this.Visibility != Visibility.Visible) return;       // ignore hidden pages
      if (!ButtonPrevious.IsEnabled) return;
      MenuPrevious.IsOpen = false;
      TheWindow.ReloadAndShowPage(Navigation.PreviousPage(NavigationPage.AskAliases));
    }

    private void ButtonPreviousMenu_Click(object sender, RoutedEventArgs e) {
      MenuPrevious.PlacementTarget = ButtonPreviousMenu;
      MenuPrevious.IsOpen = true;
    }

    /// <summary>
    /// Each menu item's Header holds the NavigationDisplay set in the constructor, which names the
    /// target page.
    /// </summary>
    private void PreviousMenuItem_Click(object sender, RoutedEventArgs e) {
      MenuItem m = (MenuItem)sender;
      NavigationDisplay nd = (NavigationDisplay)m.Header;
      TheWindow.ReloadAndShowPage(nd.Page);
    }

    private void ButtonNext_Click(object sender, RoutedEventArgs e) {
      if (this.Visibility != Visibility.Visible) return;       // ignore hidden pages
      if (!ButtonNext.IsEnabled) return;
      ButtonNext.Focus();                                       // So all data grid edits become definitive.
      Dictionary<QualifiedColumn, string> columnAliases = FullAliases();
      // Aliases are stored in the query only after validation passes; otherwise the page stays
      // open and shows the bad feedback.
      if (!ValidateAliases(columnAliases)) return;
      TheQuery.SetColumnsToAliases(columnAliases);
      MenuPrevious.IsOpen = false;
      TheWindow.ReloadAndShowPage(Navigation.NextPage(NavigationPage.AskAliases));
    }

    private void DataGridAliases_GotFocus(object sender, RoutedEventArgs e) {
      // User only sees one cell at a time going into edit mode, so select their position at all times
      if (!DataGridAliases.CurrentCell.IsValid) {
        Focus(0);                              // Something's not right if this happens
        return;
      }
      DataGridAliases.BeginEdit();
    }

    /// <summary>
    /// Makes the cell in the second grid column of row rowNum current and starts editing it. A row
    /// past the end falls back to row 0, and an empty grid does nothing.
    /// </summary>
    private void Focus(int rowNum) {
      // Put focus on the appropriate alias - Should only happen the first time
      if (DataGridAliases.Items.Count == 0) return;
      if (rowNum >= DataGridAliases.Items.Count) {     // should not happen
        Focus(0);
        return;
      }
      DataGridAliases.CurrentCell = new DataGridCellInfo(DataGridAliases.Items[rowNum], DataGridAliases.Columns[1]);
      DataGridAliases.BeginEdit();
    }

    /// <summary>
    /// Finds the edited row by its Column and moves editing to the next row. On the last row loop+1
    /// equals Count, so Focus wraps to row 0: with 3 rows, editing row 2 calls Focus(3), which
    /// becomes Focus(0).
    /// </summary>
    private void DataGridAliases_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e) {
      // User only sees one cell at a time going into edit mode, so select their position at all times
      ColumnAliasTuple editedColumnAliasTuple = (ColumnAliasTuple)e.Row.Item;
      for (int loop = 0; loop < DataGridAliases.Items.Count; loop++) {
        ColumnAliasTuple columnAliasTuple = (ColumnAliasTuple)DataGridAliases.Items[loop];
        if (editedColumnAliasTuple.Column == columnAliasTuple.Column) {
          Focus(loop + 1);
        }
      }
    }

    #endregion Buttons
  }
}
