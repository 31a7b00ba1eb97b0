/*
 * Shows one table of a join list as a bordered entry and lets the user edit, move or delete it.
 * The owner supplies an id and callbacks. The up, down and delete buttons pass that id back
 * through their delegates. Editing opens a WindowTableJoin dialog, copies its results into the
 * SelectedTable and reports the alias change. After reordering, the owner calls UpdateDetails so
 * the entry knows whether it is the top table, which shows no join columns, and it calls
 * ShowInError to colour the border.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AdHocQ.WinTableJoin;

namespace AdHocQ
{
    /// <summary>
    /// Interaction logic for UserControlTableJoin.xaml
    /// </summary>
    public partial class UserControlTableJoin : UserControl
    {
        private SelectedTable mySelectedTable;
        private bool myIsTop;
        private int myId;
        private MoveUpHandler myMoveUpDelegate;
        private MoveDownHandler myMoveDownDelegate;
        private DeleteHandler myDeleteDelegate;
        private TableAliasModifiedHandler myTableAliasModifiedDelegate;
        private CheckHandler myCheckTableJoinDelegate;
        private LhsSelectedTablesHandler myLhsSelectedTablesDelegate;

        public UserControlTableJoin(int id, SelectedTable selectedTable, MoveUpHandler moveUpDelegate, MoveDownHandler moveDownDelegate, DeleteHandler deleteDelegate, TableAliasModifiedHandler tableAliasModifiedDelegate, CheckHandler checkDelegate, LhsSelectedTablesHandler lhsSelectedTablesDelegate)
        {
            InitializeComponent();
            myId = id;
            mySelectedTable = selectedTable;

            myMoveUpDelegate = moveUpDelegate;
            myMoveDownDelegate = moveDownDelegate;
            myDeleteDelegate = deleteDelegate;
            myTableAliasModifiedDelegate = tableAliasModifiedDelegate;
            myCheckTableJoinDelegate = checkDelegate;
            myLhsSelectedTablesDelegate = lhsSelectedTablesDelegate;

            UpdateDescription();
        }

        public int Id
        {
            get
            {
                return myId;
            }
        }

        public SelectedTable SelectedTable
        {
            get
            {
                return mySelectedTable;
            }
        }

        /// <summary>
        /// The control must be inside a WindowAdHocQ, since the cast throws for any other window
        /// type.
        /// </summary>
        private WindowAdHocQ TheWindow
        {
            get
            {
                return (WindowAdHocQ)Window.GetWindow(this);
            }
        }

        private Connection TheConnection
        {
            get
            {
                return TheWindow.TheConnection;
            }
        }

        /// <summary>
        /// The up and down buttons are disabled at the ends of the list, so the top entry can't
        /// move up and the bottom entry can't move down. myIsTop starts false, so until the first
        /// call the description includes the join-column line.
        /// </summary>
        public void UpdateDetails(bool isTop, bool isBottom)
        {
            ButtonUp.IsEnabled = !isTop;
            ButtonDown.IsEnabled = !isBottom;
            myIsTop = isTop;

            UpdateDescription();
        }

        /// <summary>
        /// Used when some table's alias changes: a first join column qualified with the old alias
        /// follows the rename. Column2 is left as it is.
        /// </summary>
        public void UpdateColumn1TableAlias(string oldTableAlias, string newTableAlias)
        {
            if (mySelectedTable.Column1Qualification == oldTableAlias)
            {
                mySelectedTable.Column1Qualification = newTableAlias;
            }

            UpdateDescription();
        }

        public void ShowInError(bool isError)
        {
            if (isError)
            {
                BorderControl.BorderBrush = Brushes.Red;
            }
            else
            {
                BorderControl.BorderBrush = Brushes.Blue;
            }
        }

        private void UpdateDescription()
        {
            TextBlockDescription.Text = mySelectedTable.SchemaTable + ", alias " + mySelectedTable.TableAlias;

            // Only non-top tables show a second line: either the two join columns, each with its
            // side from JoinSideToString, or a placeholder when either column is missing.
            if (!myIsTop)
            {
                if (mySelectedTable.Column1 == null || mySelectedTable.Column2 == null)
                {
                    TextBlockDescription.Text += "\n[Join columns need specifying]";
                }
                else
                    TextBlockDescription.Text
                        += "\n"
                        + mySelectedTable.Column1
                        + " (" + SelectedTable.JoinSideToString(mySelectedTable.Column1SideIsMatched) + ")"
                        + " = "
                        + mySelectedTable.Column2
                        + " (" + SelectedTable.JoinSideToString(mySelectedTable.Column2SideIsMatched) + ")";
            }
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            // Missing join columns are passed as new empty QualifiedColumn objects, so the dialog
            // always gets a column to show.
            WindowTableJoin windowTableJoin = new WindowTableJoin(myId, myIsTop, mySelectedTable.SchemaTable, mySelectedTable.TableAlias, mySelectedTable.Column1 ?? new QualifiedColumn(), mySelectedTable.Column1SideIsMatched, mySelectedTable.Column2 ?? new QualifiedColumn(), mySelectedTable.Column2SideIsMatched, TheConnection, myCheckTableJoinDelegate, myLhsSelectedTablesDelegate);
            windowTableJoin.Owner = TheWindow;
            windowTableJoin.ShowDialog();
            // A cancelled dialog leaves the table unchanged and sends no alias notification.
            if (windowTableJoin.DialogResult == false)
            {
                return;
            }

            string oldTableAlias = mySelectedTable.TableAlias;

            mySelectedTable.TableAlias = windowTableJoin.TableAlias;
            mySelectedTable.Column1 = windowTableJoin.Column1;
            mySelectedTable.Column1SideIsMatched = windowTableJoin.Column1SideIsMatched;
            mySelectedTable.Column2 = windowTableJoin.Column2;
            mySelectedTable.Column2SideIsMatched = windowTableJoin.Column2SideIsMatched;

            UpdateDescription();
            // Sent even when the alias didn't change. It passes the alias from before the edit, so
            // the owner can update anything that refers to it, such as other entries through
            // UpdateColumn1TableAlias.
            myTableAliasModifiedDelegate(oldTableAlias, mySelectedTable.TableAlias);
        }

        private void ButtonUp_Click(object sender, RoutedEventArgs e)
        {
            myMoveUpDelegate(Id);
        }

        private void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            myMoveDownDelegate(Id);
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            myDeleteDelegate(Id);
        }
    }
}
