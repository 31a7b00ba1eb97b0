/*
 * Wizard page where the user builds the query's ordering as a vertical stack of order-edit
 * controls. Reload rebuilds the stack from the query's order parts and drops any whose expression
 * is no longer orderable. Each control gets a fresh id, and its move-up, move-down and delete
 * callbacks find it by that id in the stack. After every change, UpdateOrders tells each control
 * whether it is first or last. The query changes only on Next, which copies the stack in order
 * into new order parts; Previous and the previous-page menu leave without saving.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace AdHocQ
{
    /// <summary>
    /// Interaction logic for UserControlAskOrder.xaml
    /// </summary>
    public partial class UserControlAskOrder : UserControl
    {

        #region Constants

        /// <summary>
        /// Selects this page's titles, button texts and menu entries from Navigation.
        /// </summary>
        private const NavigationPage ThisPage = NavigationPage.AskOrder;

        #endregion

        #region Private Fields

        // The unique identifying number that will be assigned to the new UCOrderEdit.
        private int myLastOrderEditId;

        #endregion

        #region Constructor

        public UserControlAskOrder()
        {
            InitializeComponent();
            this.ButtonPrevious.Content = Navigation.BackButtonContent(ThisPage);
            this.TextBlockTitle.Text = Navigation.PageTitle(ThisPage);
            this.ButtonNext.Content = Navigation.NextButtonContent(ThisPage);
            this.ButtonPreviousMenu.Content = Navigation.PreviousMenuContent(ThisPage);
            // The entry for this page is shown checked and gets no click handler, so choosing it
            // does nothing.
            this.MenuPrevious.Items.Clear();
            foreach (NavigationDisplay nd in Navigation.PreviousMenuItemHeaders(ThisPage))
            {
                MenuItem menuItem = new MenuItem();
                menuItem.Header = nd;
                menuItem.IsChecked = (nd.Page == ThisPage);
                if (nd.Page != ThisPage)
                {
                    menuItem.Click += new RoutedEventHandler(PreviousMenuItem_Click);
                }
                this.MenuPrevious.Items.Add(menuItem);
            }
            // Create and add a button to be used for creating new Orders.
            {
                // The create button is the only child of StackPanelNewOrder, and Reload enables it
                // by index 0.
                ButtonOrderCreate buttonOrderCreate = new ButtonOrderCreate();
                buttonOrderCreate.Click += new RoutedEventHandler(ButtonOrderCreate_Click);
                this.StackPanelNewOrder.Children.Add(buttonOrderCreate);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// These are resolved on every use, so they work only once the control is inside a
        /// WindowAdHocQ.
        /// </summary>
        private WindowAdHocQ TheWindow
        {
            get { return (WindowAdHocQ)Window.GetWindow(this); }
        }


        private Query TheQuery
        {
            get { return TheWindow.TheQuery; }
        }


        private Connection TheConnection
        {
            get { return TheWindow.TheConnection; }
        }

        #endregion

        #region Public Methods


        public void Reload()
        {
            // Ids restart because the stack is cleared; they need to be unique only within the
            // current stack.
            myLastOrderEditId = 0;
            // Clear out any existing children. 
            this.StackPanelEditOrders.Children.Clear();
            // Add back Order objects as needed.
            for (int i = 0; i < TheQuery.OrderParts.Count; i++)
            {
                OrderPart orderPart = TheQuery.OrderParts[i];
                QualifiedColumn column = orderPart.Expression.Column;
                // The column's text is the default alias, replaced by the query's alias for that
                // column when one exists.
                String alias = column.ToString();
                if (TheQuery.ColumnsToAliases.ContainsKey(column))
                {
                    alias = TheQuery.ColumnsToAliases[column];
                }
                SelectExpression selectionItem = orderPart.Expression;
                // The alias is written onto the order part's own expression object, not a copy
                // made here.
                selectionItem.Alias = alias;
                // Don't add this orderPart onto screen if it's not appropriate. There could have been changes to 
                // which expressions are valid for ordering since this OrderPart was created, requiring it to be removed.
                bool appropriateOrderExpression = false;
                // Any single match among the orderable expressions is enough to keep the part.
                foreach (SelectExpression se in TheQuery.OrderableExpressions)
                {
                    if (selectionItem.Matches(se))
                    {
                        appropriateOrderExpression = true;
                    }
                }
                if (appropriateOrderExpression)
                {
                    AddOrderEdit(selectionItem, orderPart.IsAscending);
                }
            }
            // Creating orders is disabled when the query has nothing orderable.
            this.StackPanelNewOrder.Children[0].IsEnabled = (this.TheQuery.OrderableExpressions.Count > 0);
        }


        /// <summary>
        /// When visible, the width is at least 350, or the first order edit's MinWidth plus 50. For
        /// example, a width of 300 with a MinWidth of 420 gives 470. When hidden, the width is used
        /// as given.
        /// </summary>
        public void ChangeSize(double width)
        {
            // Minimum width calculations.
            if (this.Visibility == Visibility.Visible)
            {
                double calculatedMinimumWidth = 350.0;
                if (StackPanelEditOrders.Children.Count > 0)
                {
                    UCOrderEdit.UserControlOrderEdit orderEdit = (UCOrderEdit.UserControlOrderEdit)StackPanelEditOrders.Children[0];
                    calculatedMinimumWidth = orderEdit.MinWidth + 50.0;
                }
                double realWidth = width;
                if (realWidth < calculatedMinimumWidth)
                {
                    realWidth = calculatedMinimumWidth;
                }
                this.Width = realWidth;
            }
            else
            {
                this.Width = width;
            }
        }

        #endregion

        #region Event Handlers

        private void ButtonOrderCreate_Click(Object sender, RoutedEventArgs e)
        {
            // Add a new, ascending order with no expression chosen yet.
            AddOrderEdit(null, true);
        }

        private void AddOrderEdit (SelectExpression selectionItem,
                                   bool isAscending)
        {
            // Incremented before use, so the first id after Reload is 1. Deletions never reuse an
            // id.
            myLastOrderEditId++;
            UCOrderEdit.MoveUpHandler moveUpMethod = new UCOrderEdit.MoveUpHandler(MoveUpOrderEdit);
            UCOrderEdit.MoveDownHandler moveDownMethod = new UCOrderEdit.MoveDownHandler(MoveDownOrderEdit);
            UCOrderEdit.DeleteHandler deleteMethod = new UCOrderEdit.DeleteHandler(DeleteOrderEdit);
            UCOrderEdit.UserControlOrderEdit newItem = new UCOrderEdit.UserControlOrderEdit(myLastOrderEditId, 
                                                                              selectionItem,
                                                                              TheQuery.OrderableExpressions,
                                                                              TheConnection.DatabaseType,
                                                                              moveUpMethod,
                                                                              moveDownMethod,
                                                                              deleteMethod);
            newItem.IsAscending = isAscending;
            this.StackPanelEditOrders.Children.Add(newItem);
            // Update the details of how many orders we have and everything.
            UpdateOrders();
            // Lets the window resize its controls to fit the added row.
            TheWindow.ChangeControlSizes();
        }

                
        private void UpdateOrders()
        {
            for (int i = 0; i < this.StackPanelEditOrders.Children.Count; i++)
            {
                UCOrderEdit.UserControlOrderEdit orderEdit = (UCOrderEdit.UserControlOrderEdit)this.StackPanelEditOrders.Children[i];
                bool isFirst = (i == 0);
                bool isLast = (i == this.StackPanelEditOrders.Children.Count - 1);
                orderEdit.UpdateDetails(isFirst, isLast);
            }
        }


        private void MoveUpOrderEdit(int id)
        {
            // Starts at index 1 because the top item cannot move up; an unknown id, or the top
            // item's id, changes nothing.
            for (int i = 1; i < this.StackPanelEditOrders.Children.Count; i++)
            {
                UCOrderEdit.UserControlOrderEdit orderEdit = (UCOrderEdit.UserControlOrderEdit)this.StackPanelEditOrders.Children[i];
                if (orderEdit.Id == id)
                {
                    this.StackPanelEditOrders.Children.RemoveAt(i);
                    this.StackPanelEditOrders.Children.Insert(i - 1, orderEdit);
                    UpdateOrders();
                    break;
                }
            }
        }


        private void MoveDownOrderEdit(int id)
        {
            // Stops before the last index because the bottom item cannot move down.
            for (int i = 0; i < this.StackPanelEditOrders.Children.Count - 1; i++)
            {
                UCOrderEdit.UserControlOrderEdit orderEdit = (UCOrderEdit.UserControlOrderEdit)this.StackPanelEditOrders.Children[i];
                if (orderEdit.Id == id)
                {
                    this.StackPanelEditOrders.Children.RemoveAt(i);
                    this.StackPanelEditOrders.Children.Insert(i + 1, orderEdit);
                    UpdateOrders();
                    break;
                }
            }
        }

        private void DeleteOrderEdit(int id)
        {
            for (int i = 0; i < this.StackPanelEditOrders.Children.Count; i++)
            {
                UCOrderEdit.UserControlOrderEdit orderEdit = (UCOrderEdit.UserControlOrderEdit)this.StackPanelEditOrders.Children[i];
                if (orderEdit.Id == id)
                {
                    this.StackPanelEditOrders.Children.RemoveAt(i);
                    UpdateOrders();
                    break;
                }
            }
        }


        /// <summary>
        /// Ignored when the page is hidden or the button is disabled. Edits on this page are not
        /// saved into the query.
        /// </summary>
        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }
            if (!this.ButtonPrevious.IsEnabled)
            {
                return;
            }
            this.MenuPrevious.IsOpen = false;
            this.TheWindow.ReloadAndShowPage(Navigation.PreviousPage(ThisPage));
        }


        private void ButtonPreviousMenu_Click(object sender, RoutedEventArgs e)
        {
            // Anchors the menu under the button that was clicked.
            this.MenuPrevious.PlacementTarget = (Button)sender;
            this.MenuPrevious.IsOpen = true;
        }

        private void PreviousMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            // The header is the NavigationDisplay set when the menu was built in the constructor.
            NavigationDisplay nd = (NavigationDisplay)mi.Header;
            TheWindow.ReloadAndShowPage(nd.Page);
        }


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
            // The stack's top-to-bottom order becomes the order of the query's order parts.
            List<OrderPart> orderList = new List<OrderPart>();
            for (int i = 0; i < StackPanelEditOrders.Children.Count; i++)
            {
                UCOrderEdit.UserControlOrderEdit orderEdit = (UCOrderEdit.UserControlOrderEdit)StackPanelEditOrders.Children[i];
                OrderPart orderPart = new OrderPart(orderEdit.SelectionItem, orderEdit.IsAscending);
                orderList.Add(orderPart);
            }
            TheQuery.SetOrderParts(orderList.AsReadOnly());
            this.MenuPrevious.IsOpen = false;
            this.TheWindow.ReloadAndShowPage(Navigation.NextPage(ThisPage));
        }

        #endregion

  
    }
}
