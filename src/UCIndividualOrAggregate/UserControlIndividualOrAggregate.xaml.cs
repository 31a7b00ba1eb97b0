/*
 * Lets the user choose, for one column, whether it is selected as its plain value or as one or
 * more aggregates, and turns that choice into select expressions. The constructor sets the radio
 * buttons and check boxes from any existing aggregates. It then hides the check boxes that the
 * column type or the database type rules out. Each radio or check-box handler runs CheckStatus,
 * which shows a feedback border when aggregate mode has no usable aggregate and then notifies the
 * owner; IsOkay reads that border. SelectedExpressionTypes counts only boxes that are both checked
 * and visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace AdHocQ.UCIndividualOrAggregate
{
    /// <summary>
    /// Interaction logic for UserControlIndividualOrAggregate.xaml
    /// </summary>
    public partial class UserControlIndividualOrAggregate : UserControl
    {
        /// <summary>
        /// Called after every status check so the owner can re-read IsOkay; it stays null until the
        /// end of the constructor.
        /// </summary>
        private StatusUpdateHandler myStatusUpdateDelegate;
        private QualifiedColumn myColumn;
        private string myAlias;

        public UserControlIndividualOrAggregate(QualifiedColumn column, string alias, ColumnType columnType, StatusUpdateHandler statusUpdateDelegate, string databaseType, ReadOnlyCollection<ExpressionType> columnAggregates)
        {
            InitializeComponent();

            TextBlockAlias.Text = alias;
            myColumn = column;
            myAlias = alias;

            // No existing aggregates means individual mode. Count All is pre-checked, so switching
            // to aggregate mode already has one aggregate chosen.
            if (columnAggregates.Count == 0)
            {
                RadioButtonIndividual.IsChecked = true;
                GroupBoxAggregates.Visibility = Visibility.Collapsed;
                CheckBoxCountAll.IsChecked = true;
            }
            else
            {
                RadioButtonAggregate.IsChecked = true;
                GroupBoxAggregates.Visibility = Visibility.Visible;
                // Types other than the six aggregates tested here, such as Value, are ignored.
                foreach (ExpressionType expressionType in columnAggregates)
                {
                    if (expressionType == ExpressionType.Average)
                    {
                        CheckBoxAverage.IsChecked = true;
                    }
                    else if (expressionType == ExpressionType.CountAll)
                    {
                        CheckBoxCountAll.IsChecked = true;
                    }
                    else if (expressionType == ExpressionType.CountUnique)
                    {
                        CheckBoxCountDistinct.IsChecked = true;
                    }
                    else if (expressionType == ExpressionType.Maximum)
                    {
                        CheckBoxMaximum.IsChecked = true;
                    }
                    else if (expressionType == ExpressionType.Minimum)
                    {
                        CheckBoxMinimum.IsChecked = true;
                    }
                    else if (expressionType == ExpressionType.Sum)
                    {
                        CheckBoxSum.IsChecked = true;
                    }
                }
            }

            // Appending the column's string form gives this control's pair of radio buttons a
            // group name of its own, so a choice in one column's control doesn't uncheck another
            // column's buttons.
            RadioButtonAggregate.GroupName += column;
            RadioButtonIndividual.GroupName += column;

            // Hides aggregates that don't suit the column type. Boolean keeps only the two counts,
            // Character loses Average and Sum, and DateTime loses Sum.
            switch (columnType)
            {
                case ColumnType.Boolean:
                    CheckBoxMinimum.Visibility = Visibility.Collapsed;
                    CheckBoxAverage.Visibility = Visibility.Collapsed;
                    CheckBoxMaximum.Visibility = Visibility.Collapsed;
                    CheckBoxSum.Visibility = Visibility.Collapsed;
                    break;
                case ColumnType.Character:
                    CheckBoxAverage.Visibility = Visibility.Collapsed;
                    CheckBoxSum.Visibility = Visibility.Collapsed;
                    break;
                case ColumnType.DateTime:
                    CheckBoxSum.Visibility = Visibility.Collapsed;
                    break;
            }

            // SQL Server Compact and both Access types lose Count Distinct, and SQL Server Compact
            // also loses Average for DateTime columns. Combined with the column-type rule, a
            // DateTime column on SQL Server Compact keeps only Minimum, Maximum and Count All.
            switch (databaseType)
            {
                case Connection.SqlServerCompact:
                    CheckBoxCountDistinct.Visibility = Visibility.Collapsed;
                    if (columnType == ColumnType.DateTime)
                    {
                        CheckBoxAverage.Visibility = Visibility.Collapsed;
                    }
                    break;
                case Connection.MSAccess2000:
                    CheckBoxCountDistinct.Visibility = Visibility.Collapsed;
                    break;
                case Connection.MSAccess2007:
                    CheckBoxCountDistinct.Visibility = Visibility.Collapsed;
                    break;
            }

            // The delegate is assigned only now, so a CheckStatus run while the boxes were being
            // set above could not notify the owner; this call reports the finished state once.
            myStatusUpdateDelegate = statusUpdateDelegate;
            CheckStatus();
        }

        /// <summary>
        /// Reads the result of the last CheckStatus instead of recomputing it, which stays current
        /// because every toggle handler calls CheckStatus.
        /// </summary>
        public bool IsOkay
        {
            get
            {
                return (BorderFeedback.Visibility == Visibility.Collapsed);
            }
        }

        public bool IsIndividual
        {
            get
            {
                return RadioButtonIndividual.IsChecked == true;
            }
        }

        /// <summary>
        /// In aggregate mode, returns the checked and visible aggregates in the fixed order
        /// Minimum, Average, Maximum, Sum, Count Distinct, Count All, whatever order they were
        /// ticked in. The result can be empty. In individual mode it returns the single type Value.
        /// For example, a Character column loaded with Sum starts in aggregate mode with Sum
        /// checked but hidden, so the result is empty and the feedback border shows.
        /// </summary>
        public ReadOnlyCollection<ExpressionType> SelectedExpressionTypes()
        {
            List<ExpressionType> types = new List<ExpressionType>();
            if (RadioButtonAggregate.IsChecked == true)
            {
                if (CheckBoxMinimum.IsChecked == true && CheckBoxMinimum.Visibility == Visibility.Visible)
                {
                    types.Add(ExpressionType.Minimum);
                }
                if (CheckBoxAverage.IsChecked == true && CheckBoxAverage.Visibility == Visibility.Visible)
                {
                    types.Add(ExpressionType.Average);
                }
                if (CheckBoxMaximum.IsChecked == true && CheckBoxMaximum.Visibility == Visibility.Visible)
                {
                    types.Add(ExpressionType.Maximum);
                }
                if (CheckBoxSum.IsChecked == true && CheckBoxSum.Visibility == Visibility.Visible)
                {
                    types.Add(ExpressionType.Sum);
                }
                if (CheckBoxCountDistinct.IsChecked == true && CheckBoxCountDistinct.Visibility == Visibility.Visible)
                {
                    types.Add(ExpressionType.CountUnique);
                }
                if (CheckBoxCountAll.IsChecked == true && CheckBoxCountAll.Visibility == Visibility.Visible)
                {
                    types.Add(ExpressionType.CountAll);
                }
            }
            else
            {
                types.Add(ExpressionType.Value);
            }
            return types.AsReadOnly();
        }

        /// <summary>
        /// Builds one expression per selected type, each with the same alias and column. Individual
        /// mode yields exactly one, and choosing Minimum and Sum yields two.
        /// </summary>
        public ReadOnlyCollection<SelectExpression> SelectionItems()
        {
            List<SelectExpression> items = new List<SelectExpression>();
            foreach (ExpressionType expressionType in SelectedExpressionTypes())
            {
                items.Add(new SelectExpression(myAlias, myColumn, expressionType));
            }
            return items.AsReadOnly();
        }

        private void RadioButtonIndividual_Checked(object sender, RoutedEventArgs e)
        {
            if (GroupBoxAggregates == null)
            {
                // control has not yet been initialised
                return;
            }

            // Collapsing the group box doesn't clear the aggregate check boxes; their ticks return
            // if aggregate mode is chosen again, and SelectedExpressionTypes ignores them while
            // individual mode is on.
            GroupBoxAggregates.Visibility = Visibility.Collapsed;
            CheckStatus();
        }

        private void RadioButtonAggregate_Checked(object sender, RoutedEventArgs e)
        {
            if (GroupBoxAggregates == null)
            {
                // control has not yet been initialised
                return;
            }

            GroupBoxAggregates.Visibility = Visibility.Visible;
            CheckStatus();
        }

        private void CheckStatus()
        {
            if (BorderFeedback == null)
            {
                // control has not yet been initialised
                return;
            }

            // Individual mode always passes; aggregate mode needs at least one aggregate that is
            // both checked and visible.
            if (RadioButtonAggregate.IsChecked == true && !AreCheckedAggregates())
            {
                BorderFeedback.Visibility = Visibility.Visible;
            }
            else
            {
                BorderFeedback.Visibility = Visibility.Collapsed;
            }

            if (myStatusUpdateDelegate != null)
            {
                myStatusUpdateDelegate();
            }
        }

        /// <summary>
        /// A first entry of Value means individual mode, because that list then holds only Value.
        /// </summary>
        private bool AreCheckedAggregates()
        {
            ReadOnlyCollection<ExpressionType> types = SelectedExpressionTypes();
            if (types.Count == 0)
            {
                return false;
            }
            else if (types[0] == ExpressionType.Value)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Every check-box Checked and Unchecked handler below only re-runs CheckStatus, keeping
        /// the feedback border and the owner in step with each toggle.
        /// </summary>
        private void CheckBoxCountDistinct_Checked(object sender, RoutedEventArgs e)
        {
            CheckStatus();
        }

        private void CheckBoxCountAll_Checked(object sender, RoutedEventArgs e)
        {
            CheckStatus();
        }

        private void CheckBoxMinimum_Checked(object sender, RoutedEventArgs e)
        {
            CheckStatus();
        }

        private void CheckBoxAverage_Checked(object sender, RoutedEventArgs e)
        {
            CheckStatus();
        }

        private void CheckBoxMaximum_Checked(object sender, RoutedEventArgs e)
        {
            CheckStatus();
        }

        private void CheckBoxSum_Checked(object sender, RoutedEventArgs e)
        {
            CheckStatus();
        }

        private void CheckBoxCountDistinct_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckStatus();
        }

        private void CheckBoxCountAll_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckStatus();
        }

        private void CheckBoxMinimum_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckStatus();
        }

        private void CheckBoxAverage_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckStatus();
        }

        private void CheckBoxMaximum_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckStatus();
        }

        private void CheckBoxSum_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckStatus();
        }
    }
}
