using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace AdHocQ.UCOrderEdit
{
    /// <summary>
    /// Interaction logic for UserControlOrderEdit.xaml
    /// </summary>
    public partial class UserControlOrderEdit : UserControl
    {
        private int myId;
        private MoveUpHandler myMoveUpDelegate;
        private MoveDownHandler myMoveDownDelegate;
        private DeleteHandler myDeleteDelegate;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">relative position in list</param>
        /// <param name="selectionItem">current selection</param>
        /// <param name="selectionItemsCollection">list of items that can be selected</param>
        /// <param name="databaseType">like "SQL Server Compact Edition"</param>
        /// <param name="moveUpDelegate">method called this->app when the up button is pressed</param>
        /// <param name="moveDownDelegate">method called this->app when the down button is pressed</param>
        /// <param name="deleteDelegate">method called this->app when the delete button is pressed</param>
        public UserControlOrderEdit(int id, SelectExpression selectionItem, ReadOnlyCollection<SelectExpression> selectionItemsCollection, string databaseType, MoveUpHandler moveUpDelegate, MoveDownHandler moveDownDelegate, DeleteHandler deleteDelegate)
        {
            this.InitializeComponent();
            myId = id;
            myMoveUpDelegate = moveUpDelegate;
            myMoveDownDelegate = moveDownDelegate;
            myDeleteDelegate = deleteDelegate;

            TextBlockOrderBy.Text = "Order by";

            // Display each of the items that can be selected in the list.
            foreach (SelectExpression selectionItemFromCollection in selectionItemsCollection)
            {
                // Items that cannot be ordered on this database type are left out of the list. The
                // check that follows can still select one of them, because it runs on every item,
                // whether it was added or not.
                if (selectionItemFromCollection.Orderable(databaseType))
                {
                    ComboBoxSelectionItems.Items.Add(selectionItemFromCollection);
                }

                if (selectionItemFromCollection.Matches(selectionItem))
                {
                    ComboBoxSelectionItems.SelectedItem = selectionItemFromCollection;
                }
            }

            // Size the combo box items appropriately.  We want the column names to line up in column.
            int longest = 0;
            foreach (var item in ComboBoxSelectionItems.Items)
            {
                if (item.ToString().Length > longest)
                {
                    longest = item.ToString().Length;
                }
            }

            // If nothing matched, the first orderable item is selected. If no item was orderable,
            // the index stays at -1 and SelectionItem returns null.
            if (ComboBoxSelectionItems.SelectedIndex == -1)
            {
                ComboBoxSelectionItems.SelectedIndex = 0;
            }

            ComboBoxSelectionItems.MinWidth = longest * 10;
            this.MinWidth = 370 + (longest * 10);
        }

        /// <summary>
        /// Returns the id passed in constructor.
        /// </summary>
        public int Id
        {
            get { return myId; }
        }

        /// <summary>
        /// Returns the currently selected <see cref="SelectExpression"/>.
        /// </summary>
        public SelectExpression SelectionItem
        {
            get { return (SelectExpression)ComboBoxSelectionItems.SelectedItem; }
        }

        /// <summary>
        /// Accessor (get/set) for the ORDER BY ASC setting if true.
        /// </summary>
        public bool IsAscending
        {
            // Index 0 is "ascending" and index 1 is "descending", following the item order in the
            // XAML.
            get { return ComboBoxAscOrDesc.SelectedIndex == 0; }
            set
            {
                if (value)
                {
                    ComboBoxAscOrDesc.SelectedIndex = 0;
                }
                else
                {
                    ComboBoxAscOrDesc.SelectedIndex = 1;
                }
            }
        }

        /// <summary>
        /// Update the "Order by" text and the up and down buttons.
        /// </summary>
        /// <param name="isTop">has to be true for the first sort</param>
        /// <param name="isBottom">true for the last sort</param>
        public void UpdateDetails(bool isTop, bool isBottom)
        {
            // Only the first row reads "Order by"; each later row reads "then by". Up is disabled
            // on the first row and Down on the last.
            if (isTop)
            {
                TextBlockOrderBy.Text = "Order by";
            }
            else
            {
                TextBlockOrderBy.Text = "then by";
            }

            ButtonUp.IsEnabled = !isTop;
            ButtonDown.IsEnabled = !isBottom;
        }

        /// <summary>
        /// The up button was pressed, ask the application to move up.
        /// </summary>
        /// <param name="sender">[ignored]</param>
        /// <param name="e">[ignored]</param>
        private void ButtonUp_Click(object sender, RoutedEventArgs e)
        {
            // Only the id is passed back, so the owner must keep ids matched to rows after it
            // moves or deletes any.
            myMoveUpDelegate(Id);
        }

        /// <summary>
        /// The down button was pressed, ask the application to move down.
        /// </summary>
        /// <param name="sender">[ignored]</param>
        /// <param name="e">[ignored]</param>
        private void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            myMoveDownDelegate(Id);
        }

        /// <summary>
        /// The delete button was pressed, ask the app to delete us.
        /// </summary>
        /// <param name="sender">[ignored]</param>
        /// <param name="e">[ignored]</param>
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            myDeleteDelegate(Id);
        }
    }
}
