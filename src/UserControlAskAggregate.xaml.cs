/*
 * A wizard page that gives each selected column of the window's shared query its own row, where
 * the user keeps it as a plain column or picks aggregate expressions, plus a box for removing
 * duplicate rows. Reload rebuilds those rows from the query held by the hosting window, so it can
 * only run once the control sits inside that window. Each row reports its changes through
 * StatusUpdate, which decides what may be pressed. Next writes every row's expressions and the
 * distinct flag into the query and moves on, while the previous button and menu leave the query
 * untouched.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using AdHocQ.UCIndividualOrAggregate;

namespace AdHocQ
{
    /// <summary>
    /// With Have a Query with many columns selected, this lets the user decide whether to
    /// just select columns for display it/or apply an aggregating expression like "minimum", "maximum",
    /// "count", "sum" or "average".
    /// </summary>
    public partial class UserControlAskAggregate : UserControl
    {
        /// <summary>
        /// This page's identity sets the navigation captions and marks its own entry in the
        /// previous-pages menu.
        /// </summary>
        const NavigationPage ThisPage = NavigationPage.AskAggregate;

        #region Constructor

        public UserControlAskAggregate()
        {
            InitializeComponent();
            ButtonPrevious.Content = Navigation.BackButtonContent(ThisPage);
            TextBlockTitle.Text = Navigation.PageTitle(ThisPage);
            ButtonNext.Content = Navigation.NextButtonContent(ThisPage);
            ButtonPreviousMenu.Content = Navigation.PreviousMenuContent(ThisPage);
            MenuPrevious.Items.Clear();
            // The entry for this page is shown checked and gets no click handler, so picking it
            // does nothing; every other entry navigates through PreviousMenuItem_Click.
            foreach (NavigationDisplay nd in Navigation.PreviousMenuItemHeaders(ThisPage))
            {
                MenuItem mi = new MenuItem();
                mi.Header = nd;
                mi.IsChecked = (nd.Page == ThisPage);
                if (nd.Page != ThisPage)
                {
                    mi.Click += new RoutedEventHandler(PreviousMenuItem_Click);
                }
                MenuPrevious.Items.Add(mi);
            }
        }

        #endregion

        #region Properties

        private WindowAdHocQ TheWindow
        {
            // The cast expects the hosting window to be WindowAdHocQ; before the control is placed
            // in a window, GetWindow gives null and the two properties below throw.
            get { return (WindowAdHocQ)Window.GetWindow(this); }
        }

        private Query TheQuery { get { return TheWindow.TheQuery; } }

        private Connection TheConnection { get { return TheWindow.TheConnection; } }


        #endregion

        #region Public and Portected Methods

        public void Reload()
        {
            // One handler is shared by all rows, so a change in any row re-evaluates the whole
            // page.
            StatusUpdateHandler handler = new StatusUpdateHandler(StatusUpdate);
            this.StackPanelAggregations.Children.Clear();
            foreach (string alias in TheQuery.SelectedAliases)
            {
                // Both lookups use indexers, so every selected alias must be in AliasesToColumns
                // and its column in ColumnsToTypes, or a KeyNotFoundException is thrown.
                QualifiedColumn qc = TheQuery.AliasesToColumns[alias];
                ColumnType ct = TheQuery.ColumnsToTypes[qc];
                // The row starts from the aggregates already recorded in the query for this
                // column.
                ReadOnlyCollection<ExpressionType> expressions = TheQuery.SelectedColumnAggregates(qc);
                UserControlIndividualOrAggregate uc = new UserControlIndividualOrAggregate(qc, alias, ct, handler, TheConnection.DatabaseType, expressions);
                this.StackPanelAggregations.Children.Add(uc);
            }
            this.CheckBoxRemoveDuplicates.IsChecked = TheQuery.SelectDistinct;
        }

        public void ChangeSize(double width)
        {
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                // While visible the width never drops below 500: a request of 420 gives 500, one
                // of 800 stays 800; while hidden it is taken as given.
                double w = width;
                if (w < 500)
                {
                    w = 500;
                }
                this.Width = w;                
            }
            else
            {
                this.Width = width;
            }
            StatusUpdate();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reflects that an individual expression, which can be zero (just aggregated) or more (needing group by), has
        /// changed.  Make sure we have at least one or none for all, and then set the Group By selector
        /// accordingly.
        /// </summary>
        private void StatusUpdate()
        {
            // Both flags start true, so a page with no rows enables Next and the remove-duplicates
            // box.
            bool allIndividuals = true;
            bool allOkay = true;
            foreach (UserControlIndividualOrAggregate userControlIndividualOrAggregate in this.StackPanelAggregations.Children)
            {
                if (!userControlIndividualOrAggregate.IsIndividual)
                {
                    allIndividuals = false;
                }
                if (!userControlIndividualOrAggregate.IsOkay)
                {
                    allOkay = false;
                }
            }
            // Removing duplicates is offered only when no row aggregates.
            this.CheckBoxRemoveDuplicates.IsEnabled = allIndividuals;
            this.ButtonNext.IsEnabled = allOkay;
        }

        #endregion

        #region Handling Navigation (and Resizing)

        private void ButtonPrevious_Click(object sender, RoutedEventArgs ea)
        {
            // Clicks arriving while the page is hidden are ignored.
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }
            this.MenuPrevious.IsOpen = false;
            this.TheWindow.ReloadAndShowPage(Navigation.PreviousPage(ThisPage));
        }

        private void ButtonPreviousMenu_Click(object sender, RoutedEventArgs ea)
        {
            // The menu opens anchored to the small menu button beside Previous.
            MenuPrevious.PlacementTarget = this.ButtonPreviousMenu;
            this.MenuPrevious.IsOpen = true;
        }

        private void PreviousMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem m = (MenuItem)sender;
            NavigationDisplay display = (NavigationDisplay)m.Header;
            this.TheWindow.ReloadAndShowPage(display.Page);
        }
        
        private void ButtonNext_Click(object sender, RoutedEventArgs ea)
        {
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }

            // Each row's expressions are appended in panel order, so the query's selection follows
            // the order of the rows on screen.
            List<SelectExpression> selectionItems = new List<SelectExpression>();
            foreach (UserControlIndividualOrAggregate userControlIndividualOrAggregate in this.StackPanelAggregations.Children)
            {
                foreach (SelectExpression selectItem in userControlIndividualOrAggregate.SelectionItems())
                {
                    selectionItems.Add(selectItem);
                }
            }
            this.TheQuery.SetSelectedExpressions(selectionItems.AsReadOnly());

            // IsChecked is a nullable bool, so comparing with true turns an unset state into
            // false.
            this.TheQuery.SelectDistinct = this.CheckBoxRemoveDuplicates.IsChecked == true;
            this.MenuPrevious.IsOpen = false;
            this.TheWindow.ReloadAndShowPage(Navigation.NextPage(ThisPage));
        }

        #endregion
    }
}
