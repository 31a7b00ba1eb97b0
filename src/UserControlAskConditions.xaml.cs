/*
 * Hosts a wizard page where the user builds a tree of And, Or and Single conditions for the query.
 * Reload turns the query's existing condition, or an empty And root, into a one-root node tree
 * that is bound to the tree view. The same CreateNode, EditNode and DeleteNode methods are handed
 * as delegates to every node. Each one changes both the QueryCondition children and the matching
 * node's ChildNodes, then calls CheckAllValid to update the feedback and the Next button. Next
 * writes the root condition back to the query before moving to the next page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AdHocQ.ConditionNodeModel;

namespace AdHocQ
{
    public partial class UserControlAskConditions : UserControl
    {
        private const NavigationPage ThisPage = NavigationPage.AskConditions;

        /// <summary>
        /// Rebuilt on every Reload. Its single root node's Condition is what ButtonNext_Click
        /// stores in the query, and what CheckAllValid validates.
        /// </summary>
        private ConditionNodeCollectionWrapper myAllConditionsViewModel;

        public UserControlAskConditions()
        {
            InitializeComponent();
            // Every caption and menu entry comes from Navigation for this page, so this page's
            // texts stay consistent with the other pages.
            ButtonPrevious.Content = Navigation.BackButtonContent(NavigationPage.AskConditions);
            LabelBlockTitle.Content = Navigation.PageTitle(NavigationPage.AskConditions);
            ButtonNext.Content = Navigation.NextButtonContent(NavigationPage.AskConditions);
            ButtonPreviousMenu.Content = Navigation.PreviousMenuContent(NavigationPage.AskConditions);
            MenuPrevious.Items.Clear();
			foreach(NavigationDisplay nd in Navigation.PreviousMenuItemHeaders(NavigationPage.AskConditions)) {
				MenuItem mi = new MenuItem();
				mi.Header = nd;
                // The entry for the current page is shown checked and gets no click handler, so
                // choosing it does nothing.
                mi.IsChecked = (nd.Page == NavigationPage.AskConditions);
                if (nd.Page != NavigationPage.AskConditions) {
					mi.Click += PreviousMenuItem_Click;
				}					
                MenuPrevious.Items.Add(mi);
			}
            // If the control is not yet hosted in a window, TheWindow is null here, so Reload
            // falls back to an empty And root and an empty database type.
            Reload();
        }

        private WindowAdHocQ TheWindow
        {
    	    get
            {
                // Looked up on every access. Window.GetWindow returns null while the control is
                // not in a window, and the cast requires the host to be a WindowAdHocQ.
                return (WindowAdHocQ)Window.GetWindow(this);
            }
        }

		private Query TheQuery
		{
			get
			{
				// Dereferences TheWindow without a check, so callers must test TheWindow for null
				// first, as Reload and CheckAllValid do.
				return TheWindow.TheQuery;
			}
		}

		public void Reload()
        {
            // Kept disabled until CheckAllValid below decides whether the tree is valid.
            ButtonNext.IsEnabled = false;
            QueryCondition rootCondition = new QueryCondition(ConditionKind.And);
            if (TheWindow != null)
            {
                if (TheQuery.Condition != null)
                {
                    // The existing tree's aliases and column types are refreshed from the query's
                    // current maps before it is displayed and validated.
                    TheQuery.Condition.ResetAliases(TheQuery.ColumnsToAliases);
                    TheQuery.Condition.ResetColumnTypes(TheQuery.ColumnsToTypes);
                    rootCondition = TheQuery.Condition;
                }
            }
            string databaseType = string.Empty;
            if (TheWindow != null && TheWindow.TheConnection != null)
            {
                databaseType = TheWindow.TheConnection.DatabaseType;
            }
            ConditionNodeModel.CreateHandler createNodeDelegate = CreateNode;
            ConditionNodeModel.EditHandler editNodeDelegate = EditNode;
            ConditionNodeModel.DeleteHandler deleteNodeDelegate = DeleteNode;
            myAllConditionsViewModel = new ConditionNodeCollectionWrapper(rootCondition, databaseType, createNodeDelegate, editNodeDelegate, deleteNodeDelegate);
            // Must come after the wrapper is built, because CheckAllValid reads the root through
            // myAllConditionsViewModel.
            CheckAllValid();
            this.DataContext = myAllConditionsViewModel; 
            // The wrapper holds exactly one root node, so Items[0] is the root. Selecting it gives
            // the Return and Delete keys a target straight away.
            if (TreeViewConditions.Items.Count > 0)
            {
                ConditionNodeModel.ConditionNode firstNode = (ConditionNodeModel.ConditionNode)TreeViewConditions.Items[0];
                firstNode.IsSelected = true;
            }
            LabelBlockTitle.Target = TreeViewConditions;
        }

        public void DeleteNode(ConditionNodeModel.ConditionNode node)
        {
            // Callers must check IsDeletable first. The Delete key handler does this, so it never
            // reaches this exception.
            if (!node.IsDeletable)
            {
                throw new InvalidOperationException("Can not delete node: " + node.LabelContent);
            }
            MessageBoxResult result = System.Windows.MessageBox.Show("Delete this condition:\n   " + node.LabelContent, "Confirm delete", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result != MessageBoxResult.OK)
            {
                return;
            }
            ConditionNodeModel.ConditionNode parentNode = node.ParentNode;
            // The condition model is changed first. If that fails, neither the model nor the tree
            // has been touched.
            if (!parentNode.Condition.Children.Remove(node.Condition))
            {
                System.Windows.MessageBox.Show("Could not remove condition from query");
                return;
            }
            if (!parentNode.ChildNodes.Remove(node))
            {
                System.Windows.MessageBox.Show("Could not remove condition node from tree");
                // Rolls the model back so it matches the tree again. Add appends, so the restored
                // condition can end up in a different position among its siblings.
                parentNode.Condition.Children.Add(node.Condition);
            }
            CheckAllValid();
            parentNode.OnValidityChanged();
        }

        /// <summary>
        /// The node passed in is a placeholder whose Condition is null (see CreateOrEditCondition).
        /// Its NewKind chooses between an empty And or Or group and a Single condition built in a
        /// dialog.
        /// </summary>
        public void CreateNode(ConditionNodeModel.ConditionNode node)
        {
            if (!node.IsCreatable)
            {
                throw new InvalidOperationException("Can not create node: " + node.LabelContent);
            }
            QueryCondition condition;
            if (node.NewKind == ConditionKind.And || node.NewKind == ConditionKind.Or)
            {
                // A new group has no children, so CheckFamilyValid may report it invalid until
                // sub-conditions are added, as the feedback text warns.
                condition = new QueryCondition(node.NewKind);
            }
            else if (node.NewKind == ConditionKind.Single)
            {
                WindowCondition windowCondition = new WindowCondition();
                windowCondition.Owner = TheWindow;
                windowCondition.SetQuery(TheQuery);
                windowCondition.SetDatabaseType(TheWindow.TheConnection.DatabaseType);
                windowCondition.ShowDialog();
                if (windowCondition.DialogResult == false)
                {
                    return;
                }
                condition = windowCondition.NewCondition;
            }
            else
            {
                throw new InvalidOperationException("Double-click on unrecognised new node kind");
            }
            ConditionNodeModel.ConditionNode parentNode = node.ParentNode;
            QueryCondition parentCondition = parentNode.Condition;
            // The condition is appended to the end of the parent's Children, while the tree node
            // is placed where the placeholder was.
            parentCondition.Children.Add(condition);
            ConditionNodeModel.CreateHandler createNodeDelegate = CreateNode;
            ConditionNodeModel.EditHandler editNodeDelegate = EditNode;
            ConditionNodeModel.DeleteHandler deleteNodeDelegate = DeleteNode;
            // Unlike Reload, this requires TheWindow.TheConnection to be non-null.
            ConditionNodeModel.ConditionNode newNode = new ConditionNodeModel.ConditionNode(condition, parentNode, TheWindow.TheConnection.DatabaseType, createNodeDelegate, editNodeDelegate, deleteNodeDelegate);
            int index = parentNode.ChildNodes.IndexOf(node);
            // Inserting at the placeholder's index pushes the placeholder down one place. For
            // example, with children [A, B, placeholder], index 2 gives [A, B, new, placeholder].
            parentNode.ChildNodes.Insert(index, newNode);
            CheckAllValid();
            newNode.OnValidityChanged();
            parentNode.OnValidityChanged();
        }

        public void EditNode(ConditionNodeModel.ConditionNode node)
        {
            if (!node.IsEditable)
            {
                throw new InvalidOperationException("Can not edit node: " + node.LabelContent);
            }
            WindowCondition windowCondition = new WindowCondition();
            windowCondition.Owner = TheWindow;
            windowCondition.SetQuery(TheQuery);
            QueryCondition cond = node.Condition;
            windowCondition.SetOldCondition(cond);
            windowCondition.SetDatabaseType(TheWindow.TheConnection.DatabaseType);
            windowCondition.ShowDialog();
            if (windowCondition.DialogResult == false)
            {
                return;
            }
            // The old condition is replaced by removing it and appending the new one. Its position
            // in the parent's Children therefore moves to the end, while the tree node stays in
            // place.
            if (!node.ParentNode.Condition.Children.Remove(cond))
            {
                System.Windows.MessageBox.Show("Could not replace condition");
                return;
            }
            node.ParentNode.Condition.Children.Add(windowCondition.NewCondition);
            // The node is pointed at the new condition so that later edits and deletes find it in
            // the parent's Children.
            node.Condition = windowCondition.NewCondition;
            CheckAllValid();
            node.OnValidityChanged();
        }

        public void ChangeSize(double width)
        {
            // The 300-pixel minimum applies only while the page is visible. For example, 250
            // becomes 300 and 500 stays 500, while a hidden page takes 250 as given.
            if (this.Visibility == Visibility.Visible)
            {
                double minWidth = 300;
                if (width < minWidth)
                {
                    width = minWidth;
                }
                this.Width = width;
                return;
            }
            this.Width = width;
        }

        private void CheckAllValid()
        {
            bool allValid = false;
            // With no window or no column collection, nothing can be checked against, so the tree
            // counts as valid.
            if (TheWindow == null || TheQuery.ColumnsCollection == null)
            {
                allValid = true;
            }
            else
            {
                // The whole tree is validated from the single root, against the query's columns.
                allValid = myAllConditionsViewModel.ConditionNodeCollection.First().Condition.CheckFamilyValid(TheQuery.ColumnsCollection);
            }
            if (allValid)
            {
                TextBlockFeedback.Text = "All conditions are valid.";
                BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Good"];
                // Next is enabled only when the whole tree is valid.
                ButtonNext.IsEnabled = true;
            }
            else
            {
                TextBlockFeedback.Text = "Some conditions from the current query are invalid (highlighted in red above).  Note that 'Any of these' or 'All of these' conditions that you have added must have sub-conditions.";
                BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
                ButtonNext.IsEnabled = false;
            }
        }

        private void ConditionNode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CreateOrEditCondition();
            }
            else if (e.Key == Key.Delete)
            {
                ConditionNodeModel.ConditionNode node = (ConditionNodeModel.ConditionNode)TreeViewConditions.SelectedItem;
                if (node == null)
                {
                    return;
                }
                // Nodes that are not deletable are ignored silently here instead of reaching
                // DeleteNode's exception.
                if (!node.IsDeletable)
                {
                    return;
                }
                DeleteNode(node);
            }
        }

        private void ConditionNode_MouseDoubleClick(object sender, EventArgs e)
        {
            CreateOrEditCondition();
        }

		private void CreateOrEditCondition()
        {
            ConditionNodeModel.ConditionNode node = (ConditionNodeModel.ConditionNode)TreeViewConditions.SelectedItem;
            if (node == null)
            {
                return;
            }
            if (node.Condition != null)
            {
                // And and Or group nodes have nothing to edit, so double-click and Return do
                // nothing on them.
                if (node.Condition.TheKind == ConditionKind.And || node.Condition.TheKind == ConditionKind.Or)
                {
                    return;
                }
            }    
            if (node.Condition != null && node.Condition.TheKind == ConditionKind.Single)
            {
                EditNode(node);
            }
            else if (node.Condition == null)
            {
                // A node without a condition is the placeholder for adding a new child.
                CreateNode(node);
            }
            else
            {
                throw new InvalidOperationException("Double-click on unrecognised node kind");
            }
        }

        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Both navigation buttons ignore clicks while the page is hidden or the button is
            // disabled.
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }
            if (!ButtonPrevious.IsEnabled)
            {
                return;
            }
            // Closes the previous-pages menu in case it is still open, before the page changes.
            MenuPrevious.IsOpen = false;
            TheWindow.ReloadAndShowPage(Navigation.PreviousPage(NavigationPage.AskConditions));
        }

		private void ButtonPreviousMenu_Click(object sender, RoutedEventArgs e)
        {
            // Anchors the drop-down menu to its own button before opening it.
            MenuPrevious.PlacementTarget = ButtonPreviousMenu;
            MenuPrevious.IsOpen = true;
		}

		private void PreviousMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = (System.Windows.Controls.MenuItem)sender;
            // The header is the NavigationDisplay stored when the menu was built in the
            // constructor.
            NavigationDisplay nd = (NavigationDisplay)mi.Header;
            TheWindow.ReloadAndShowPage(nd.Page);
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }
            if (!ButtonNext.IsEnabled)
            {
                return;
            }
            // The root condition is saved to the query before navigating, so the next page sees
            // the edited tree.
            TheQuery.Condition = myAllConditionsViewModel.ConditionNodeCollection.First().Condition;
            MenuPrevious.IsOpen = false;
            TheWindow.ReloadAndShowPage(Navigation.NextPage(NavigationPage.AskConditions));
        }
    }

    /// <summary>
    /// Gives the TreeView a one-item observable collection holding the root node, which has no
    /// parent node.
    /// </summary>
    public class ConditionNodeCollectionWrapper
    {
        private readonly ObservableCollection<ConditionNodeModel.ConditionNode> myConditionNodeCollection;

        public ConditionNodeCollectionWrapper(QueryCondition rootCondition, string databaseType, ConditionNodeModel.CreateHandler createNodeDelegate, ConditionNodeModel.EditHandler editNodeDelegate, ConditionNodeModel.DeleteHandler deleteNodeDelegate)
        {
            ConditionNodeModel.ConditionNode rootNode = new ConditionNodeModel.ConditionNode(rootCondition, null, databaseType, createNodeDelegate, editNodeDelegate, deleteNodeDelegate);
            myConditionNodeCollection = new ObservableCollection<ConditionNodeModel.ConditionNode> { rootNode };
        }

        public ObservableCollection<ConditionNodeModel.ConditionNode> ConditionNodeCollection
        {
            get
            {
                return myConditionNodeCollection;
            }
        }
    }
}
