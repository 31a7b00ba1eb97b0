using AdHocQ.GetSchemaTables;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AdHocQ
{
    /// <summary>
    /// This user-control allows the ad hoc user to select the tables that comprise the hypothetical join
    /// used in the Ad Hoc query.
    /// </summary>
    public partial class UserControlAskTables : UserControl
    {
        /// <summary>
        /// Identifies this page to the navigation helpers; the constructor passes
        /// NavigationPage.AskTables directly rather than this constant, so both must name the same
        /// page.
        /// </summary>
        private const NavigationPage ThisPage = NavigationPage.AskTables;
        private List<SchemaTable> mySchemaTables;
        private GetSchemaTables.StartHandler myStartDel;
        private IAsyncResult myAsyncResult;
        private List<SelectedTable> mySelectedTables;
        /// <summary>
        /// Ids are only ever incremented while the control lives and reset in Reload, so a deleted
        /// join's id is never reused before the next reload, and ids stay unique among the join
        /// controls.
        /// </summary>
        private int myLastTableJoinId;

        /// <summary>
        /// Constructs the control.
        /// </summary>
        public UserControlAskTables()
        {
            InitializeComponent();

            this.ButtonPrevious.Content = AdHocQ.Navigation.BackButtonContent(NavigationPage.AskTables);
            this.TextBlockTitle.Text = AdHocQ.Navigation.PageTitle(NavigationPage.AskTables);
            this.ButtonNext.Content = AdHocQ.Navigation.NextButtonContent(NavigationPage.AskTables);

            // Fill previous menu and attach event handlers.
            this.ButtonPreviousMenu.Content = AdHocQ.Navigation.PreviousMenuContent(NavigationPage.AskTables);
            this.MenuPrevious.Items.Clear();
            foreach (NavigationDisplay nd in Navigation.PreviousMenuItemHeaders(NavigationPage.AskTables))
            {
                MenuItem mi = new MenuItem();
                mi.Header = nd;
                // The current page is shown checked but gets no click handler, so choosing it from
                // the menu does nothing.
                mi.IsChecked = (nd.Page == NavigationPage.AskTables);

                if (nd.Page != NavigationPage.AskTables)
                {
                    mi.Click += new RoutedEventHandler(PreviousMenuItem_Click);
                }
                this.MenuPrevious.Items.Add(mi);
            }

            // Starts empty so that filtering and checks work before the background load has
            // finished.
            mySchemaTables = new List<SchemaTable>();
        }

        /// <summary>
        /// Finds the application's main window.
        /// </summary>
        private WindowAdHocQ TheWindow
        {
            get
            {
                return (WindowAdHocQ)Window.GetWindow(this);
            }
        }

        /// <summary>
        /// Finds the application's current connection.
        /// This uses the application's main window to identify the connection.
        /// </summary>
        private Connection TheConnection
        {
            get
            {
                return this.TheWindow.TheConnection;
            }
        }

        /// <summary>
        /// Finds the application's current query.
        /// This uses the application's main window to identify the query.
        /// </summary>
        private Query TheQuery
        {
            get
            {
                return this.TheWindow.TheQuery;
            }
        }

        /// <summary>
        /// Reloads all accessible tables from the current database.
        /// </summary>
        public void Reload()
        {
            // Reset before the joins are rebuilt from the query, so the first rebuilt join gets id
            // 1 and default aliases continue from there.
            this.myLastTableJoinId = 0;

            this.StackPanelTableJoins.Children.Clear();
            // Next stays disabled until FinishSchemaTables rebuilds the joins and CheckEnabled
            // finds them valid.
            this.ButtonNext.IsEnabled = false;
            // TheWindow is null while the control is not yet in a window, for example on the first
            // reload.
            if (this.TheWindow != null)
            {
                this.TheWindow.WaitingCursor();
            }

            this.BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Unknown"];
            this.TextBlockFeedback.Text = "Obtaining tables...\n";

            // Launch async dispatcher to reload tables in background.
            GetSchemaTables.StartHandler startDel = null;
            IAsyncResult asyncResult = null;
            // Only the latest Reload's load reaches FinishSchemaTables. A load that a later Reload
            // replaced while it ran is ended here and its tables are dropped.
            GetSchemaTables.FinishHandler finishDel = (schemaTables, exceptionMessage) =>
            {
                if (startDel == this.myStartDel)
                {
                    this.FinishSchemaTables(schemaTables, exceptionMessage);
                }
                else
                {
                    startDel.EndInvoke(asyncResult);
                }
            };
            DelegatedSchemaTables delSchemaTables = new DelegatedSchemaTables(this.Dispatcher, finishDel, this.TheConnection);
            this.myStartDel = startDel = new GetSchemaTables.StartHandler(delSchemaTables.Start);
            // Runs the table load on a thread-pool thread; the result comes back through the
            // dispatcher into FinishSchemaTables, which calls EndInvoke on this same async result.
            this.myAsyncResult = asyncResult = this.myStartDel.BeginInvoke(null, null);
        }

        /// <summary>
        /// Completes loading of tables.
        /// </summary>
        /// <param name="schemaTables">The schema tables</param>
        /// <param name="exceptionMessage">Error message, if any.</param>
        public void FinishSchemaTables(ReadOnlyCollection<SchemaTable> schemaTables, string exceptionMessage)
        {
            // Pairs with the BeginInvoke in Reload; this releases the async call and rethrows any
            // exception raised in Start.
            this.myStartDel.EndInvoke(this.myAsyncResult);
            if (this.TheWindow != null)
            {
                this.TheWindow.ReadyCursor();
            }

            if (!string.IsNullOrEmpty(exceptionMessage))
            {
                // The list is refiltered even on failure so it shows the tables from before the
                // error rather than stale selection state; the joins are not rebuilt, so Next
                // stays disabled.
                this.ListBoxTableFilter();
                // Appended to the "Obtaining tables..." line set in Reload rather than replacing
                // it.
                this.TextBlockFeedback.Text += exceptionMessage;
                this.BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
                return;
            }

            this.mySchemaTables = new List<SchemaTable>();
            this.mySchemaTables.AddRange(schemaTables);
            // Sorted once here so every filtered list keeps the same order; this relies on
            // SchemaTable being comparable.
            this.mySchemaTables.Sort();

            this.ListBoxTableFilter();

            if (this.mySchemaTables.Count == 0)
            {
                this.TextBlockFeedback.Text += "No errors were encountered, but no tables were found.";
                this.BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Unknown"];
                return;
            }
            else if (this.mySchemaTables.Count == 1)
            {
                this.TextBlockFeedback.Text += "One table found";
                this.BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Good"];
            }
            else
            {
                this.TextBlockFeedback.Text += this.mySchemaTables.Count + " tables found";
                this.BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Good"];
            }

            Visibility vis = Visibility.Visible;
            // With fewer than 10 tables the filter is hidden, since the whole list fits without
            // it; a filter typed earlier still applies while hidden.
            if (this.mySchemaTables.Count < 10)
            {
                vis = Visibility.Collapsed;
            }
            this.LabelFilter.Visibility = vis;
            this.TextBoxFilter.Visibility = vis;

            WinTableJoin.CheckHandler checkDel = new WinTableJoin.CheckHandler(this.CheckTableJoin);
            WinTableJoin.LhsSelectedTablesHandler lstDel = new WinTableJoin.LhsSelectedTablesHandler(this.LhsSelectedTables);

            // Rebuilds one join control per table already saved in the query, numbering them 1, 2,
            // 3 in query order.
            foreach (SelectedTable st in this.TheQuery.TheSelectedTables)
            {
                this.myLastTableJoinId++;
                MoveUpHandler upDel = new MoveUpHandler(this.MoveUpTableJoin);
                MoveDownHandler downDel = new MoveDownHandler(this.MoveDownTableJoin);
                DeleteHandler deleteDel = new DeleteHandler(this.DeleteTableJoin);
                TableAliasModifiedHandler modifiedDel = new TableAliasModifiedHandler(this.TableAliasModified);
                UserControlTableJoin utj = new UserControlTableJoin(this.myLastTableJoinId, st,
                    upDel, downDel, deleteDel, modifiedDel,
                    checkDel, lstDel);
                this.StackPanelTableJoins.Children.Add(utj);
            }

            // Runs CheckEnabled, which overwrites the "N tables found" feedback set above.
            UpdateTableJoins();
        }

        /// <summary>
        /// Checks a potential join.
        /// </summary>
        /// <param name="id">Identifies the particular join.</param>
        /// <param name="schemaTable">The schema table on the right-hand-side to join to the left-hand side.</param>
        /// <param name="tableAlias">Alias for the schema table on the right-hand-side.</param>
        /// <param name="column1Alias">Alias for the left-hand-side column for the join.</param>
        /// <param name="isTop">Is this the top of the joins list (so no join condition required).</param>
        /// <returns>String describing reason/reasons for potential check failure, or string.Empty if check succeeds.</returns>
        public string CheckTableJoin(int id, SchemaTable schemaTable, string tableAlias, string column1Alias, bool isTop)
        {
            bool foundSchemaTable = false;
            foreach (SchemaTable st in this.mySchemaTables)
            {
                // Matches by display string, so two schema-table objects with the same text count
                // as the same table.
                if (st.ToString().Equals(schemaTable.ToString()))
                {
                    foundSchemaTable = true;
                }
            }

            if (!foundSchemaTable)
            {
                // Returned first, because the alias checks below only matter for a table that
                // still exists in this database.
                return "The schema-table '" + schemaTable + "' was not found.";
            }

            string aliasMessage = UserControlAskTablesHelper.CheckTableAlias(tableAlias);
            if (!string.IsNullOrEmpty(aliasMessage))
            {
                return aliasMessage;
            }

            bool foundAliasMatch = false;

            foreach (UserControlTableJoin utj in this.StackPanelTableJoins.Children)
            {

                if (utj.Id != id)
                {
                    // Case-insensitive, since aliases differing only by case would clash in SQL;
                    // the join's own alias is skipped by id.
                    if (utj.SelectedTable.TableAlias.ToUpperInvariant() == tableAlias.ToUpperInvariant())
                    {
                        return "The alias '" + tableAlias + "' is not unique.";
                    }
                    // The top join has no join condition, so its left-hand alias is never looked
                    // up.
                    if (!isTop)
                    {
                        // The left-hand alias may name any other join, not only one above it;
                        // CheckEnabled does not enforce the order.
                        if (utj.SelectedTable.TableAlias.ToUpperInvariant() == column1Alias.ToUpperInvariant())
                        {
                            foundAliasMatch = true;
                        }
                    }
                }
                // No id check here, so a join's alias may not equal its own table name either, for
                // example alias "Orders" on table Orders.
                if (utj.SelectedTable.SchemaTable.Table.ToUpperInvariant() == tableAlias.ToUpperInvariant())
                {
                    return "The alias '" + tableAlias + "' can not be used, as it is also a table name.";
                }
            }

            if (!isTop)
            {
                if (!foundAliasMatch)
                {
                    return "The alias '" + column1Alias + "' does not exist any more.";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Changes the control's overall size.
        /// </summary>
        /// <param name="width">Optimal width of the control.</param>
        public void ChangeSize(double width)
        {
            if (this.Visibility == Visibility.Visible)
            {
                double optimal = width;
                // The width never drops below 400 while visible; for example, 320 becomes 400 and
                // 650 stays 650.
                if (optimal < 400)
                {
                    optimal = 400;
                }
                this.Width = optimal;
            }
            else
            {
                this.Width = width;
            }
        }

        /// <summary>
        /// Fills the list of tables in the list-box.
        /// </summary>
        private void ListBoxTableFilter()
        {
            // Kept so the same table stays highlighted after the filter changes, if it still
            // matches.
            SchemaTable initialSelected = (SchemaTable)this.ListBox_SchemaTables.SelectedValue;
            if (initialSelected == null && this.TheQuery.TheSelectedTables.Count > 0)
            {
                initialSelected = this.TheQuery.TheSelectedTables.Last().SchemaTable;
            }

            List<SchemaTable> filteredList = new List<SchemaTable>();

            // Case-insensitive substring match; an empty filter matches every table.
            string filter = this.TextBoxFilter.Text.ToUpperInvariant();
            foreach (SchemaTable st in this.mySchemaTables)
            {
                string stUpper = st.ToString().ToUpperInvariant();
                if (stUpper.Contains(filter))
                {
                    filteredList.Add(st);
                }
            }

            this.ListBox_SchemaTables.ItemsSource = filteredList;
            if (this.ListBox_SchemaTables.Items.Contains(initialSelected))
            {
                this.ListBox_SchemaTables.SelectedValue = initialSelected;
            }
            else if (this.TheQuery.TheSelectedTables.Count > 0
                && this.ListBox_SchemaTables.Items.Contains(this.TheQuery.TheSelectedTables.Last().SchemaTable))
            {
                this.ListBox_SchemaTables.SelectedValue = this.TheQuery.TheSelectedTables.Last().SchemaTable;
            }
            else
            {
                // Falls back to the first row; on an empty list this leaves nothing selected.
                this.ListBox_SchemaTables.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Responds to a double-click on a table by adding table.
        /// </summary>
        /// <param name="sender">Not currently used.</param>
        /// <param name="e">Describes state of mouse button-double-click.</param>
        private void ListBox_Tables_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Clicked on text or whitespace within list-box row.
            if (e.OriginalSource is TextBlock || e.OriginalSource is Border)
            {
                AddTableJoin();
            }
        }

        /// <summary>
        /// Responds to filter change by changing list.
        /// </summary>
        /// <param name="sender">Not currently used.</param>
        /// <param name="e">Not currently used.</param>
        private void TextBox_Filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ListBoxTableFilter();
        }

        /// <summary>
        /// Adds a new or overriding table join to the list of tables.
        /// </summary>
        /// <param name="sender">Not currently used.</param>
        /// <param name="e">Not currently used.</param>
        private void ButtonAddTable_Click(object sender, RoutedEventArgs e)
        {
            this.AddTableJoin();
        }

        /// <summary>
        /// Adds a new or overriding table join to the list of tables.
        /// </summary>
        private void AddTableJoin()
        {
            if (this.ListBox_SchemaTables.SelectedValue == null)
            {
                return;
            }

            this.TheWindow.WaitingCursor();

            // The first table needs no join condition, so its dialog is skipped and it is added at
            // once with the default alias.
            bool isFirstJoin = (this.StackPanelTableJoins.Children.Count == 0);
            SchemaTable st = (SchemaTable)this.ListBox_SchemaTables.SelectedValue;
            // Default aliases follow the id that the new join will get, for example "t4" when the
            // last id was 3.
            string newTableAlias = "t" + (this.myLastTableJoinId + 1);

            WinTableJoin.CheckHandler checkDel = new WinTableJoin.CheckHandler(this.CheckTableJoin);
            WinTableJoin.LhsSelectedTablesHandler lstDel = new WinTableJoin.LhsSelectedTablesHandler(this.LhsSelectedTables);
            WinTableJoin.WindowTableJoin wtj = new WinTableJoin.WindowTableJoin(this.myLastTableJoinId + 1, isFirstJoin,
                st, newTableAlias,
                new QualifiedColumn(), true,
                new QualifiedColumn(), true,
                this.TheConnection,
                checkDel, lstDel);
            wtj.Owner = this.TheWindow;
            if (!isFirstJoin)
            {
                wtj.ShowDialog();
                this.TheWindow.ReadyCursor();
                bool? dialogResult = wtj.DialogResult;
                // Only an explicit false (cancel) aborts; a null result is treated as accepted.
                if ((!dialogResult.GetValueOrDefault()) && dialogResult.HasValue)
                {
                    return;
                }
            }

            // Also reached for the first join, where no dialog was shown; a second ReadyCursor is
            // harmless.
            this.TheWindow.ReadyCursor();
            // The id is advanced only once the join is accepted, so a cancelled dialog leaves no
            // gap.
            this.myLastTableJoinId++;
            SelectedTable selectedTable = new SelectedTable(st, wtj.TableAlias,
                wtj.Column1, wtj.Column1SideIsMatched, wtj.Column2, wtj.Column2SideIsMatched);
            MoveUpHandler upDel = new MoveUpHandler(this.MoveUpTableJoin);
            MoveDownHandler downDel = new MoveDownHandler(this.MoveDownTableJoin);
            DeleteHandler deleteDel = new DeleteHandler(this.DeleteTableJoin);
            TableAliasModifiedHandler modifiedDel = new TableAliasModifiedHandler(this.TableAliasModified);
            UserControlTableJoin utj = new UserControlTableJoin(this.myLastTableJoinId,
                selectedTable,
                upDel, downDel, deleteDel, modifiedDel,
                checkDel, lstDel);
            this.StackPanelTableJoins.Children.Add(utj);

            this.UpdateTableJoins();
        }

        /// <summary>
        /// Shows details of a highlighted table.
        /// </summary>
        /// <param name="sender">Not currently used.</param>
        /// <param name="e">Not currently used.</param>
        private void ButtonTableInfo_Click(object sender, RoutedEventArgs e)
        {
            SchemaTable st = (SchemaTable)this.ListBox_SchemaTables.SelectedValue;
            if (st == null)
            {
                return;
            }

            this.TheWindow.WaitingCursor();

            WindowTableInfo info = new WindowTableInfo(this.TheConnection, st);
            // Shown modeless, so the user can keep several table-info windows open while editing
            // joins.
            info.Show();

            this.TheWindow.ReadyCursor();
        }

        /// <summary>
        /// Identifies the schema tables that are on the left-hand-size of
        /// the specified join.
        /// </summary>
        /// <param name="id">Identifies join.</param>
        /// <returns>The schema tables to the left of the named join.</returns>
        private ReadOnlyCollection<SelectedTable> LhsSelectedTables(int id)
        {
            List<SelectedTable> selectedTables = new List<SelectedTable>();

            foreach (UserControlTableJoin utj in this.StackPanelTableJoins.Children)
            {
                // Returns only the joins above the given one in display order; an unknown id
                // returns all of them.
                if (utj.Id == id)
                {
                    return selectedTables.AsReadOnly();
                }
                else
                {
                    selectedTables.Add(utj.SelectedTable);
                }
            }
            return selectedTables.AsReadOnly();
        }

        /// <summary>
        /// Updates details of the list of user-controls handling the right-hand-sides of table joins.
        /// </summary>
        private void UpdateTableJoins()
        {
            for (int i = 0; i < this.StackPanelTableJoins.Children.Count; i++)
            {
                UserControlTableJoin utj = (UserControlTableJoin)this.StackPanelTableJoins.Children[i];
                bool isTop = (i == 0);
                bool isBottom = (i == (this.StackPanelTableJoins.Children.Count - 1));
                utj.UpdateDetails(isTop, isBottom);
            }

            if (this.StackPanelTableJoins.Children.Count == 0)
            {
                this.ButtonAddTable.Content = "_Add Selected Table";
            }
            else
            {
                this.ButtonAddTable.Content = "_Add Selected Table...";
            }

            this.CheckEnabled();
        }

        /// <summary>
        /// Moves a particular table-join up the table-join list (if it is movable).
        /// </summary>
        /// <param name="id">Identifies the table-join.</param>
        private void MoveUpTableJoin(int id)
        {
            // Starts at 1 because the top join cannot move up; an unknown id does nothing.
            for (int i = 1; i < this.StackPanelTableJoins.Children.Count; i++)
            {
                UserControlTableJoin utj = (UserControlTableJoin)this.StackPanelTableJoins.Children[i];
                if (utj.Id == id)
                {
                    this.StackPanelTableJoins.Children.RemoveAt(i);
                    // Inserting the same control again is allowed because RemoveAt has detached it
                    // from the panel first.
                    this.StackPanelTableJoins.Children.Insert(i - 1, utj);
                    this.UpdateTableJoins();
                    return;
                }
            }
        }

        /// <summary>
        /// Moves a particular table-join down the table-join list (if it is movable).
        /// </summary>
        /// <param name="id">Identifies the table-join.</param>
        private void MoveDownTableJoin(int id)
        {
            // Stops before the last index because the bottom join cannot move down.
            for (int i = 0; i < (this.StackPanelTableJoins.Children.Count - 1); i++)
            {
                UserControlTableJoin utj = (UserControlTableJoin)this.StackPanelTableJoins.Children[i];
                if (utj.Id == id)
                {
                    this.StackPanelTableJoins.Children.RemoveAt(i);
                    this.StackPanelTableJoins.Children.Insert(i + 1, utj);
                    this.UpdateTableJoins();
                    return;
                }
            }
        }

        /// <summary>
        /// Deletes a table-join from the list of table-joins.
        /// </summary>
        /// <param name="id">Identifies the table-join.</param>
        private void DeleteTableJoin(int id)
        {
            for (int i = 0; i < this.StackPanelTableJoins.Children.Count; i++)
            {
                UserControlTableJoin utj = (UserControlTableJoin)this.StackPanelTableJoins.Children[i];
                if (utj.Id == id)
                {
                    this.StackPanelTableJoins.Children.RemoveAt(i);
                    this.UpdateTableJoins();
                    return;
                }
            }
        }

        /// <summary>
        /// Updates details of the list of table-joins when a particular table-join's alias has been changed.
        /// </summary>
        /// <param name="oldTableAlias">Old alias.</param>
        /// <param name="newTableAlias">New alias.</param>
        private void TableAliasModified(string oldTableAlias, string newTableAlias)
        {
            foreach (UserControlTableJoin utj in this.StackPanelTableJoins.Children)
            {
                // Every join referring to the old alias on its left-hand side is repointed, so
                // renaming an alias does not break its dependants.
                utj.UpdateColumn1TableAlias(oldTableAlias, newTableAlias);
            }

            this.UpdateTableJoins();
        }

        /// <summary>
        /// Checks user-interface elements that link to the next control,
        /// and enables if they have a sensible state.
        /// </summary>
        private void CheckEnabled()
        {
            if (this.StackPanelTableJoins.Children.Count == 0)
            {
                this.ButtonNext.IsEnabled = false;
                this.TextBlockFeedback.Text = "Please select a table.";
                this.BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Unknown"];
            }
            else
            {
                bool someErrors = false;
                int index = 0;
                foreach (UserControlTableJoin utj in this.StackPanelTableJoins.Children)
                {
                    bool isTop = (index == 0);
                    // Every join is rechecked after any change, since a move, delete or rename can
                    // invalidate joins other than the one edited.
                    bool isInError = (!string.IsNullOrEmpty(this.CheckTableJoin(utj.Id,
                        utj.SelectedTable.SchemaTable, utj.SelectedTable.TableAlias,
                        utj.SelectedTable.Column1Qualification ?? string.Empty, isTop)));
                    if (isInError)
                    {
                        someErrors = true;
                    }
                    utj.ShowInError(isInError);
                    index++;
                }

                if (someErrors)
                {
                    this.ButtonNext.IsEnabled = false;
                    this.TextBlockFeedback.Text = "Edit the highlighted tables to correct errors.";
                    this.BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
                }
                else
                {
                    // Snapshot in display order, taken only when every join is valid;
                    // ButtonNext_Click saves this, so Next must stay disabled whenever it may be
                    // stale.
                    this.mySelectedTables = new List<SelectedTable>();
                    foreach (UserControlTableJoin utj in this.StackPanelTableJoins.Children)
                    {
                        this.mySelectedTables.Add(utj.SelectedTable);
                    }

                    this.TextBlockFeedback.Text = "Move on to the next page when you have finished selecting tables.";
                    this.BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Good"];
                    this.ButtonNext.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Goes to previous page and saves results.
        /// </summary>
        /// <param name="sender">Not currently used.</param>
        /// <param name="e">Not currently used.</param>
        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks (for example from access keys) while the page is hidden or navigation
            // is disabled.
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }

            if (!this.ButtonPrevious.IsEnabled)
            {
                return;
            }

            // Closed first so the menu does not stay open over the next page.
            this.MenuPrevious.IsOpen = false;

            this.TheWindow.ReloadAndShowPage(AdHocQ.Navigation.PreviousPage(NavigationPage.AskTables));
        }

        /// <summary>
        /// Shows the menu of alternative navigation options.
        /// Users can jump to these pages if they wish, or they can go back and forth using the
        /// back and next buttons.
        /// </summary>
        /// <param name="sender">The menu button, which does not use this.</param>
        /// <param name="e">Unused.</param>
        private void ButtonPreviousMenu_Click(object sender, RoutedEventArgs e)
        {
            this.MenuPrevious.PlacementTarget = this.ButtonPreviousMenu;
            this.MenuPrevious.IsOpen = true;
        }

        /// <summary>
        /// Deals with the user clicking on one of the menu items for moving back several
        /// pages at a time with one click.
        /// </summary>
        /// <param name="sender">The menu item.</param>
        /// <param name="e">Unused.</param>
        private void PreviousMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            NavigationDisplay nd = (NavigationDisplay)mi.Header;

            this.TheWindow.ReloadAndShowPage(nd.Page);
        }


        /// <summary>
        /// Goes to the next page and saves results.
        /// </summary>
        /// <param name="sender">Not currently used.</param>
        /// <param name="e">Not currently used.</param>
        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }

            if (!this.ButtonNext.IsEnabled)
            {
                return;
            }

            // Saves the tables into the query only when moving forward; Previous and menu jumps
            // drop unsaved edits.
            this.TheQuery.SetSelectedTables(this.mySelectedTables.AsReadOnly());

            this.MenuPrevious.IsOpen = false;
            this.TheWindow.ReloadAndShowPage(AdHocQ.Navigation.NextPage(NavigationPage.AskTables));
        }
    }
}
