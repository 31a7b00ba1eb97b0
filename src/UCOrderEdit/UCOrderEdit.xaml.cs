using AdHocQ.Properties;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace AdHocQ.UCOrderEdit
{
    /// <summary>
    /// Each row reports its own id back to the page that owns it, which then finds the row by id
    /// and not by position.
    /// </summary>
    public delegate void MoveUpHandler (int id);
    public delegate void MoveDownHandler (int id);
    public delegate void DeleteHandler (int id);

    /// <summary>
    /// Interaction logic for UCOrderEdit.xaml
    /// </summary>
    public partial class UserControlOrderEdit : UserControl
    {
        private MoveUpHandler myMoveUpMethod;
        private MoveDownHandler myMoveDownMethod;
        private DeleteHandler myDeleteMethod;
        private ReadOnlyCollection<SelectExpression> myOrderableExpressions;
        private string myDatabaseType;
        private int myId;
        /// <summary>
        /// Shows the orderable expressions in a list and selects the one matching selectionItem; if
        /// none matches, or selectionItem is null, the first entry is chosen.
        /// </summary>
        public UserControlOrderEdit(int id,
                                    SelectExpression selectionItem,
                                    ReadOnlyCollection<SelectExpression> orderableExpressions,
                                    string databaseType,
                                    MoveUpHandler moveUpMethod,
                                    MoveDownHandler moveDownMethod,
                                    DeleteHandler deleteMethod)
        {
            myId = id;
            myOrderableExpressions = orderableExpressions;
            myDatabaseType = databaseType;
            myMoveUpMethod = moveUpMethod;
            myMoveDownMethod = moveDownMethod;
            myDeleteMethod = deleteMethod;
            InitializeComponent();
            ButtonMoveUp.Content = Preamble.MoveUpText;
            ButtonMoveDown.Content = Preamble.MoveDownText;
            ButtonDelete.Content = Preamble.DeleteText;
            // The string array is assumed to line up index for index with orderableExpressions.
            string[] stringOrderableExpressions = Connection.StringsOfSelectableExpressions(databaseType,
                                                                                            orderableExpressions);
            int index = 0;
            for (int i = 0; i < myOrderableExpressions.Count; i++)
            {
                SelectExpression orderableExpression = myOrderableExpressions[i];
                string stringOrderableExpression = stringOrderableExpressions[i];
                ListBoxItem newItem = new ListBoxItem();
                newItem.Tag = orderableExpression;
                newItem.Content = stringOrderableExpression;
                ListBoxOrderableExpressions.Items.Add(newItem);
                // If several entries match, the last match wins.
                if (orderableExpression.Matches(selectionItem))
                {
                    index = ListBoxOrderableExpressions.Items.Count - 1;
                }
            }
            if (ListBoxOrderableExpressions.Items.Count > 0)
            {
                ListBoxOrderableExpressions.SelectedIndex = index;
            }
        }

        public int Id
        {
            get { return myId;}
        }


        /// <summary>
        /// Throws if the list is empty, because there is then no selected item to cast.
        /// </summary>
        public SelectExpression SelectionItem
        {
            get 
            {
                ListBoxItem item = (ListBoxItem)ListBoxOrderableExpressions.SelectedItem;
                return (SelectExpression)item.Tag;
            }
        }


        public bool IsAscending
        {
            get
            {
                // IsChecked is nullable; the cast assumes it has been set, which the IsAscending
                // setter always does.
                return (bool)RadioButtonAscending.IsChecked;
            }
            set
            {
                RadioButtonAscending.IsChecked = value;
                RadioButtonDescending.IsChecked = !value;
            }
        }


        public void UpdateDetails(bool isFirst, bool isLast)
        {
            ButtonMoveUp.IsEnabled = !isFirst;
            ButtonMoveDown.IsEnabled = !isLast;
        }

        private void ButtonMoveUp_Click(object sender, RoutedEventArgs e)
        {
            // Guards against a click reaching the handler while the button is disabled, such as
            // moving the top row up.
            if (!ButtonMoveUp.IsEnabled)
            {
                return;
            }
            myMoveUpMethod(myId);
        }

        private void ButtonMoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (!ButtonMoveDown.IsEnabled)
            {
                return;
            }
            myMoveDownMethod(myId);
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            myDeleteMethod(myId);
        }
    }
}
