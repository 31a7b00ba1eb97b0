/*
 * Lets the user pick which column aliases the query outputs, and in what order, by moving alias
 * strings between an alphabetically sorted "choose from" list and an ordered "selected" list.
 * Reload fills both lists from the query held by the hosting window. Focus and selection events
 * call EnableButtons, which turns on either the add or the remove/reorder buttons. The Next button
 * copies the selected list's order into the query with SetSelectedAliases and then asks the window
 * to show the next page. The previous button and the previous menu navigate back without saving
 * the selection.
 */
namespace AdHocQ
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// User control for the page for the Select
    /// </summary>
    public partial class UserControlAskSelect : UserControl
    {
        /// <summary>
        /// This page
        /// </summary>
        private const NavigationPage ThisPage = NavigationPage.AskSelect;

//// EVENT HANDLERS ========================================================

        public UserControlAskSelect()
        {
            // Must run first because every named control used below is created here.
            this.InitializeComponent();

            this.ButtonPrevious.Content = Navigation.BackButtonContent(NavigationPage.AskSelect);
            this.TextBlockTitle.Text = Navigation.PageTitle(NavigationPage.AskSelect);
            this.ButtonNext.Content = Navigation.NextButtonContent(NavigationPage.AskSelect);

            this.ButtonPreviousMenu.Content = Navigation.PreviousMenuContent(NavigationPage.AskSelect);
            this.MenuPrevious.Items.Clear();
            // Builds the drop-down for jumping back to earlier pages. The entry for this page is
            // checked and gets no click handler, so choosing it does nothing.
            foreach (NavigationDisplay nd in Navigation.PreviousMenuItemHeaders(NavigationPage.AskSelect))
            {
                System.Windows.Controls.MenuItem mi = new System.Windows.Controls.MenuItem();
                mi.Header = nd;
                mi.IsChecked = (nd.Page == NavigationPage.AskSelect);
                if (nd.Page != NavigationPage.AskSelect)
                {
                    mi.Click += this.PreviousMenuItem_Click;
                }

                this.MenuPrevious.Items.Add(mi);
            }
        }

//// PROPERTIES ============================================================

        private WindowAdHocQ TheWindow
        {
            get
            {
                // Looks up the host window on every access rather than caching it. The cast
                // assumes the control sits inside a WindowAdHocQ.
                return (WindowAdHocQ)(Window.GetWindow(this));
            }
        }

        private Query TheQuery
        {
            get
            {
                return this.TheWindow.TheQuery;
            }
        }

//// METHODS ===============================================================

        /// <summary>
        /// Reload the contents of the page.
        /// </summary>
        public void Reload()
        {
            // Next starts disabled; the EnableButtons call at the end turns it back on only if the
            // selected list ends up non-empty.
            this.ButtonNext.IsEnabled = false;

            this.ListBoxChooseFrom.Items.Clear();
            this.ListBoxSelected.Items.Clear();
            for (int i = 0; i < this.TheQuery.ColumnsCollection.Count; i++)
            {
                QualifiedColumn qc = this.TheQuery.ColumnsCollection[i];
                // Lists hold alias strings, not QualifiedColumn objects, so every later move,
                // reorder and SetSelectedAliases call works on these strings.
                this.ListBoxChooseFrom.Items.Add(this.TheQuery.ColumnsToAliases[qc]);
            }

            // A null property name sorts by the items themselves, giving alphabetical order. The
            // selected list gets no sort, so its order is the output order.
            this.ListBoxChooseFrom.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(null, System.ComponentModel.ListSortDirection.Ascending));

            // Restores earlier choices in their saved order. An alias that is no longer among the
            // current columns' aliases is skipped.
            for (int i = 0; i < this.TheQuery.SelectedAliases.Count; i++)
            {
                string selectedAlias = this.TheQuery.SelectedAliases[i];
                if (this.ListBoxChooseFrom.Items.Contains(selectedAlias))
                {
                    this.ListBoxChooseFrom.Items.Remove(selectedAlias);
                    this.ListBoxSelected.Items.Add(selectedAlias);
                }
            }

            this.ListBoxChooseFrom.Focus();
            this.ListBoxChooseFrom.SelectedIndex = 0;
            // Focus was just put on the available list, so the page starts in add mode.
            this.EnableButtons(true);
        }

        /// <summary>
        /// Change size of page.
        /// </summary>
        /// <param name="width">New width</param>
        /// <param name="height">New height</param>
        public void ChangeSize(double width, double height)
        {
            if (this.Visibility == Visibility.Visible)
            {
                // Width is clamped to at least 700; for example, a width of 600 becomes 700.
                double d = width;
                if (d < 700)
                {
                    d = 700;
                }

                this.Width = d;

                // Measures the list's top edge relative to this control. A result of 0 means
                // layout has not happened yet.
                Point loc = this.ListBoxChooseFrom.TranslatePoint(new Point(0, 0), this);
                double listY = loc.Y;
                if (listY == 0) {
                    listY = 143.5; // these controls have not been drawn yet, this is our initial guess
                }

                // Leaves 100 below the lists, with a floor of 150. For example, height 600 with
                // listY 143.5 gives 356.5, while height 300 gives 56.5 and is raised to 150.
                double listHeight = height - listY - 100;
                if (listHeight < 150)
                {
                    listHeight = 150;
                }

                this.ListBoxChooseFrom.Height = listHeight;
                this.ListBoxSelected.Height = listHeight;
            }
            else
            {
                // A hidden page only tracks width; the list heights are set the next time this
                // runs while the page is visible.
                this.Width = width;
            }
        }

        /// <summary>
        /// Enable or disable buttons.
        /// </summary>
        /// <param name="addMode">Are we in "add" mode, as opposed to "remove" mode?</param>
        private void EnableButtons(bool addMode)
        {
            // Add mode enables the add buttons and disables the remove buttons; which list has
            // focus decides the mode.
            this.ButtonAddAll.IsEnabled = addMode;
            this.ButtonAdd.IsEnabled = addMode;
            this.ButtonRemove.IsEnabled = !addMode;
            this.ButtonRemoveAll.IsEnabled = !addMode;

            bool enableUp = false;
            bool enableDown = false;
            if (addMode)
            {
                // do not enable up/down
            }
            else
            {
                // Up is allowed only when the selection is not first, and Down only when it is not
                // last. For example, with 3 items and index 2 selected, only Top and Up are
                // enabled.
                if (this.ListBoxSelected.SelectedItem != null)
                {
                    if (this.ListBoxSelected.SelectedIndex > 0)
                    {
                        enableUp = true;
                    }

                    if (this.ListBoxSelected.SelectedIndex < this.ListBoxSelected.Items.Count - 1)
                    {
                        enableDown = true;
                    }
                }
            }

            this.ButtonTop.IsEnabled = enableUp;
            this.ButtonUp.IsEnabled = enableUp;
            this.ButtonDown.IsEnabled = enableDown;
            this.ButtonBottom.IsEnabled = enableDown;

            // Next depends only on the selected list having at least one alias, whichever mode is
            // active.
            this.ButtonNext.IsEnabled = this.ListBoxSelected.Items.Count > 0;
        }

        private void ListBoxChooseFrom_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            this.EnableButtons(true);
        }

        private void ListBoxChooseFrom_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.EnableButtons(true);
        }

        private void ListBoxSelected_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            this.EnableButtons(false);
        }

        private void ListBoxSelected_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.EnableButtons(false);
        }

        private void MoveAllLeftAndRight(ListBox from, ListBox to)
        {
            // Always takes from index 0, so items keep their relative order and are appended to
            // the end of the target.
            while (from.Items.Count > 0)
            {
                to.Items.Add(from.Items[0]);
                from.Items.RemoveAt(0);
            }

            // Selection and button state are only updated when the target list actually takes
            // focus.
            if (to.Focus())
            {
                to.SelectedIndex = 0;
                this.EnableButtons(to == this.ListBoxChooseFrom);
            }

            // Reapplies the ascending sort so aliases moved back into the available list appear in
            // alphabetical position.
            this.ListBoxChooseFrom.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(null, System.ComponentModel.ListSortDirection.Ascending));
        }

        private void ButtonAddAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.MoveAllLeftAndRight(this.ListBoxChooseFrom, this.ListBoxSelected);
        }

        private void ButtonRemoveAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.MoveAllLeftAndRight(this.ListBoxSelected, this.ListBoxChooseFrom);
        }

        private void MoveSelectedLeftAndRight(ListBox from, ListBox to)
        {
            // Returns without change when nothing is selected in the source list.
            string itemToMove = (string)(from.SelectedItem);
            if (itemToMove == null)
            {
                return;
            }

            // Remembers the index so that the next item down gets selected after the removal.
            int oldPosition = from.SelectedIndex;
            from.Items.Remove(itemToMove);
            to.Items.Add(itemToMove);

            if (from.Items.Count > 0)
            {
                from.Focus();
                // Clamps to the new last index. For example, removing index 3 from 4 items leaves
                // 3 items, so the selection moves to index 2.
                if (oldPosition > (from.Items.Count - 1))
                {
                    // we removed last item
                    oldPosition = from.Items.Count - 1;
                }

                from.SelectedIndex = oldPosition;
                this.EnableButtons(from == this.ListBoxChooseFrom);
            }
            else if (to.Focus())
            {
                to.SelectedIndex = 0;
                this.EnableButtons(to == this.ListBoxChooseFrom);
            }

            this.ListBoxChooseFrom.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(null, System.ComponentModel.ListSortDirection.Ascending));
        }

        private void ButtonAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.MoveSelectedLeftAndRight(this.ListBoxChooseFrom, this.ListBoxSelected);
        }

        private void ListBoxChooseFrom_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Reacts only when the click landed on an item's visuals (its TextBlock or Border),
            // not on other parts of the list.
            if (e.OriginalSource is System.Windows.Controls.TextBlock ||
                e.OriginalSource is System.Windows.Controls.Border)
            {
                // double click on an item - we add this item
                this.MoveSelectedLeftAndRight(this.ListBoxChooseFrom, this.ListBoxSelected);
            }
        }

        private void ButtonRemove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.MoveSelectedLeftAndRight(this.ListBoxSelected, this.ListBoxChooseFrom);
        }

        private void ListBoxSelected_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.TextBlock ||
                e.OriginalSource is System.Windows.Controls.Border)
            {
                // double click on an item
                this.MoveSelectedLeftAndRight(this.ListBoxSelected, this.ListBoxChooseFrom);
            }
        }

        /// <summary>
        /// pos is the index the item takes after it has been removed. For example, with A,B,C and C
        /// selected, Up passes 1: removal leaves A,B, and inserting at 1 gives A,C,B.
        /// </summary>
        private void MoveSelectedUpAndDown(int pos)
        {
            string itemToMove = (string)(this.ListBoxSelected.SelectedItem);
            if (itemToMove == null)
            {
                return;
            }

            this.ListBoxSelected.Items.Remove(itemToMove);
            this.ListBoxSelected.Items.Insert(pos, itemToMove);
            if (this.ListBoxSelected.Focus())
            {
                this.ListBoxSelected.SelectedIndex = pos;
                this.EnableButtons(false);
            }
        }

        private void ButtonTop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.MoveSelectedUpAndDown(0);
        }

        private void ButtonUp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Relies on EnableButtons disabling Up at index 0 and Down at the last index, which
            // keeps pos within range.
            this.MoveSelectedUpAndDown(this.ListBoxSelected.SelectedIndex - 1);
        }

        private void ButtonDown_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.MoveSelectedUpAndDown(this.ListBoxSelected.SelectedIndex + 1);
        }

        private void ButtonBottom_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Count - 1 is taken before removal. With 3 items this gives 2, and inserting at 2
            // into the two remaining items appends the item at the end.
            this.MoveSelectedUpAndDown(this.ListBoxSelected.Items.Count - 1);
        }

        private void ButtonPrevious_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Navigation is ignored while the page is hidden or the button is disabled.
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }

            if (!this.ButtonPrevious.IsEnabled)
            {
                return;
            }

            // Closes the back-navigation drop-down before the page is swapped.
            this.MenuPrevious.IsOpen = false;

            this.TheWindow.ReloadAndShowPage(Navigation.PreviousPage(NavigationPage.AskSelect));
        }

        private void ButtonPreviousMenu_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.MenuPrevious.PlacementTarget = this.ButtonPreviousMenu;
            this.MenuPrevious.IsOpen = true;
        }

        private void PreviousMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem senderMenuItem = (System.Windows.Controls.MenuItem)sender;
            // The header is the NavigationDisplay stored when the menu was built in the
            // constructor.
            NavigationDisplay nd = (NavigationDisplay)senderMenuItem.Header;
            this.TheWindow.ReloadAndShowPage(nd.Page);
        }

        private void ButtonNext_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }

            if (!this.ButtonNext.IsEnabled)
            {
                return;
            }

            // Copies the selected list top to bottom; that order becomes the query's selected
            // alias order.
            List<string> theSelectedAliases = new List<string>();
            for (int i = 0; i < this.ListBoxSelected.Items.Count; i++)
            {
                theSelectedAliases.Add((string)this.ListBoxSelected.Items[i]);
            }

            this.TheQuery.SetSelectedAliases(theSelectedAliases.AsReadOnly());

            this.MenuPrevious.IsOpen = false;
            this.TheWindow.ReloadAndShowPage(Navigation.NextPage(NavigationPage.AskSelect));
        }
    }
}
