/*
 * Dialog that produces one query condition, either built from a column alias, an operator and up
 * to two values on the Build tab, or typed as raw SQL on the Edit tab. The caller hands in the
 * query, any old condition and the database type before the window loads; loading then restores
 * the old condition into the matching tab. Column and operator changes drive UpdateVisibility,
 * which shows only the value boxes the operator needs and then validates them. Both tabs' checks
 * write the same feedback text and ButtonOkay.IsEnabled, which is why OK re-runs the check for the
 * tab in view before building NewCondition.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace AdHocQ
{
    public partial class WindowCondition : Window
    {
        /// <summary>
        /// Indices match the tab order in the TabControl.
        /// </summary>
        const int BuildTabIndex = 0;
        const int EditTabIndex = 1;

        Query myQuery;

        /// <summary>
        /// Condition being edited, or null for a new one; read only in Window_Loaded.
        /// </summary>
        QueryCondition myOldCondition;
        /// <summary>
        /// Set only when OK succeeds; stays null after Cancel.
        /// </summary>
        QueryCondition myNewCondition;
        string myDatabaseType;

        public WindowCondition()
        {
            InitializeComponent();
        }

        public QueryCondition NewCondition
        {
            get { return myNewCondition; }
        }


        /// <summary>
        /// Combo item i is the alias of ColumnsCollection[i]; every handler relies on this by
        /// indexing ColumnsCollection with the combo's SelectedIndex. Must be called before the
        /// window loads, since loading and the selection handlers read myQuery.
        /// </summary>
        public void SetQuery(Query value)
        {
            this.myQuery = value;

            // Add each column alias once.
            for (int i = 0; i < this.myQuery.ColumnsCollection.Count; i++) {
                QualifiedColumn qualifiedColumn = this.myQuery.ColumnsCollection[i];
                string columnAlias = this.myQuery.ColumnsToAliases[qualifiedColumn];
                this.ComboBoxColumnAlias.Items.Add(columnAlias);
            }

            // Set current selection.
            this.ComboBoxColumnAlias.SelectedIndex = 0;
        }

        public void SetOldCondition(QueryCondition value)
        {
            this.myOldCondition = value;
        }

        public void SetDatabaseType(string value)
        {
            this.myDatabaseType = value;
        }


        private void ButtonOkay_Click(object sender, RoutedEventArgs e)
        {
            // Build uses the structured condition. Edit wraps the raw text as a direct condition.
            // OK is shared by both tabs and left as the other tab's check may have set it, so the
            // shown tab is checked again first.
            if (this.TabControl.SelectedIndex == BuildTabIndex) {
                ValidateBuiltSQL();
                if (!this.ButtonOkay.IsEnabled) {
                    return;
                }
                myNewCondition = BuiltCondition();
            }
            else {
                // The handler ignores its event arguments, so null is passed to re-run the raw SQL
                // check on demand.
                TextBoxSQL_TextChanged(this.TextBoxSQL, null);
                // Empty text is no condition.
                if (!this.ButtonOkay.IsEnabled || this.TextBoxSQL.Text.Length == 0) {
                    return;
                }
                myNewCondition = new QueryCondition(this.TextBoxSQL.Text);
            }

            this.DialogResult = true; // closes window
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false; // closes window
        }


        /// <summary>
        /// The operator list depends on the column type, so it is rebuilt on each column change and
        /// reset to Equal. UpdateVisibility is also called directly so the value boxes and checks
        /// refresh even when the operator selection itself does not change.
        /// </summary>
        private void ComboBoxColumnAlias_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int columnAliasIndex = this.ComboBoxColumnAlias.SelectedIndex;
            QualifiedColumn qualifiedColumn = this.myQuery.ColumnsCollection[columnAliasIndex];
            ColumnType columnType = this.myQuery.ColumnsToTypes[qualifiedColumn];
       
            this.ComboBoxOperator.ItemsSource = QueryCondition.OperatorArray(columnType);
            this.ComboBoxOperator.SelectedItem = QueryCondition.Equal;

            UpdateVisibility(); // including condition validation
        }

        private void ComboBoxOperator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateVisibility(); // including condition validation
        }

        // Controls the visibility of the value text boxes and their quote labels.
        private void UpdateVisibility()
        {
            int columnAliasIndex = this.ComboBoxColumnAlias.SelectedIndex;
            QualifiedColumn qualifiedColumn = this.myQuery.ColumnsCollection[columnAliasIndex];
            ColumnType columnType = this.myQuery.ColumnsToTypes[qualifiedColumn];

            Visibility quoteVisibility = Visibility.Hidden;
            if (columnType == ColumnType.Character)
                quoteVisibility = Visibility.Visible;

            string comparisonOperator = (string)ComboBoxOperator.SelectedItem;
            Visibility value1Visibility = Visibility.Collapsed;
            Visibility value2Visibility = Visibility.Collapsed;
          
            if (QueryCondition.IsOneArgOp(comparisonOperator)) {
                value1Visibility = Visibility.Visible;
            }
            else if (QueryCondition.IsTwoArgOp(comparisonOperator)) {
                value1Visibility = Visibility.Visible;
                value2Visibility = Visibility.Visible;
            }

            LabelValue1.Visibility = value1Visibility;
            BorderValue1.Visibility = value1Visibility;
            TextBoxValue1.Visibility = value1Visibility;
            if (value1Visibility == Visibility.Collapsed) {
                LabelQuote1a.Visibility = value1Visibility;
                LabelQuote1b.Visibility = value1Visibility;
            }
            else {
                LabelQuote1a.Visibility = quoteVisibility;
                LabelQuote1b.Visibility = quoteVisibility;
            }

            LabelValue2.Visibility = value2Visibility;
            BorderValue2.Visibility = value2Visibility;
            TextBoxValue2.Visibility = value2Visibility;
            if (value2Visibility == Visibility.Collapsed) {
                LabelQuote2a.Visibility = value2Visibility;
                LabelQuote2b.Visibility = value2Visibility;
            }
            else {
                LabelQuote2a.Visibility = quoteVisibility;
                LabelQuote2b.Visibility = quoteVisibility;
            }

            ValidateBuiltSQL();
        }

        // Creates a condition based on the current selections in the UI,
        // no validation should be required (assumes validation complete)
        private QueryCondition BuiltCondition()
        {
            int columnAliasIndex = this.ComboBoxColumnAlias.SelectedIndex;
            QualifiedColumn qualifiedColumn = this.myQuery.ColumnsCollection[columnAliasIndex];
            string columnAlias = this.myQuery.ColumnsToAliases[qualifiedColumn];
            ColumnType columnType = this.myQuery.ColumnsToTypes[qualifiedColumn];

            string comparisonOperator = (string)ComboBoxOperator.SelectedItem;

            if (QueryCondition.IsZeroArgOp(comparisonOperator)) {
                return new QueryCondition(qualifiedColumn, columnAlias,
                    columnType, comparisonOperator);
            }
            else if (QueryCondition.IsOneArgOp(comparisonOperator)) {
                string v1 = TextBoxValue1.Text;
                if (columnType == ColumnType.DateTime) {
                    // we already know the string can be parsed, in the culture that validation used
                    DateTime temp = DateTime.Parse(v1, System.Globalization.CultureInfo.CurrentCulture);
                    v1 = temp.ToString(Constants.DateTimeFormat,
                        System.Globalization.CultureInfo.InvariantCulture);
                }

                return new QueryCondition(qualifiedColumn, columnAlias,
                    columnType, comparisonOperator, v1);
            }
            else if (QueryCondition.IsTwoArgOp(comparisonOperator)) {
                string v1 = TextBoxValue1.Text;
                string v2 = TextBoxValue2.Text;
                if (columnType == ColumnType.DateTime) {
                    // we already know the string can be parsed, in the culture that validation used
                    DateTime temp = DateTime.Parse(v1, System.Globalization.CultureInfo.CurrentCulture);
                    v1 = temp.ToString(Constants.DateTimeFormat,
                        System.Globalization.CultureInfo.InvariantCulture);
                    v2 = DateTime.Parse(v2, System.Globalization.CultureInfo.CurrentCulture).ToString(Constants.DateTimeFormat,
                        System.Globalization.CultureInfo.InvariantCulture);
                }

                return new QueryCondition(qualifiedColumn, columnAlias, columnType,
                    comparisonOperator, v1, v2);
            }
            else {
                throw new InvalidOperationException("Could not build condition");
            }
        }

        /// <summary>
        /// Only reachable when the built values are valid, since ValidateBuiltSQL enables this
        /// button. Setting the text raises TextBoxSQL_TextChanged, so the converted SQL is checked
        /// for the Edit tab before the tab switches.
        /// </summary>
        private void ButtonConvert_Click(object sender, RoutedEventArgs e)
        {
            this.TextBoxSQL.Text = BuiltCondition().Sql(myDatabaseType, false);
            this.TabControl.SelectedIndex = EditTabIndex;
        }


        private void TextBoxValue1_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateBuiltSQL();
        }

        private void TextBoxValue2_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateBuiltSQL();
        }

        /// <summary>
        /// Checks text against the selected column's type; an empty or null result means the text
        /// is acceptable.
        /// </summary>
        private string ValidateValue(string text)
        {
            int columnAliasIndex = this.ComboBoxColumnAlias.SelectedIndex;
            QualifiedColumn qualifiedColumn = this.myQuery.ColumnsCollection[columnAliasIndex];
            ColumnType columnType = this.myQuery.ColumnsToTypes[qualifiedColumn];
            return QueryCondition.ValidateValue(columnType, text);
        }

        /// <summary>
        /// Hidden or collapsed boxes count as valid, so zero-argument operators always pass. Each
        /// bad box gets a thickness-2 border and its message; with both bad the text is "Value: "
        /// plus the first message, a newline, then "Second value: " plus the second. Convert and OK
        /// are enabled or disabled together.
        /// </summary>
        private void ValidateBuiltSQL()
        {
            string message = string.Empty;

            if (this.TextBoxValue1.Visibility == Visibility.Visible) {
                string m = ValidateValue(this.TextBoxValue1.Text);
                if (!string.IsNullOrEmpty(m)) {
                    message += "Value: " + m;
                    this.BorderValue1.BorderThickness = new Thickness(2);
                }
                else {
                    this.BorderValue1.BorderThickness = new Thickness(0);
                }
            }

            if (this.TextBoxValue2.Visibility == Visibility.Visible) {
                string m = ValidateValue(this.TextBoxValue2.Text);
                if (!string.IsNullOrEmpty(m)) {
                    if (!string.IsNullOrEmpty(message)) {
                        message += "\n";
                    }
                    message += "Second value: " + m;
                    this.BorderValue2.BorderThickness = new Thickness(2);
                }
                else {
                    this.BorderValue2.BorderThickness = new Thickness(0);
                }
            }

            if (!string.IsNullOrEmpty(message)) {
                this.TextBlockConditionFeedback.Text = message;
                this.BorderConditionFeedback.Style = (Style)(Application.Current.Resources["Border_Feedback_Bad"]);
                this.ButtonConvert.IsEnabled = false;
                this.ButtonOkay.IsEnabled = false;
            }
            else {
                this.TextBlockConditionFeedback.Text = "Press OK when you're ready.";
                this.BorderConditionFeedback.Style = (Style)(Application.Current.Resources["Border_Feedback_Good"]);
                this.ButtonConvert.IsEnabled = true;
                this.ButtonOkay.IsEnabled = true;
            }
        }

        /// <summary>
        /// Each listed word found adds one entry, in the case typed, with repeats kept; empty
        /// tokens from adjacent split characters match nothing. For "x = 1;DROP t" the semicolon
        /// padding yields tokens x, =, 1, ;, DROP, t, so the feedback reads "Condition can not
        /// contain: ; DROP" and OK is disabled. The Convert button is not touched here.
        /// </summary>
        private void TextBoxSQL_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only whole tokens between the split characters match, ignoring case. "DROP" is
            // caught, while "dropped" is not. A semicolon is always a token of its own.
            string[] badWords = new string[] { "grant", "delete", "insert", "drop", "do", "exec", "begin",
                "end", "alter", "replace", "truncate", "update", "create", "rename", "merge",
                "transaction", "commit", ";" };
            char[] splitChars = new char[] { ' ', '\t', '\r', '\n', '\f', '\v', ',', '(', ')', '"', '\'', '-', '{', '}' };

            List<string> containedBadWords = new List<string>();
            // Padding each semicolon with spaces makes it a token even when it touches other text.
            string[] words = TextBoxSQL.Text.Replace(";", " ; ").Split(splitChars);
            foreach (string word in words) {
                if (badWords.Contains(word, StringComparer.OrdinalIgnoreCase)) {
                    containedBadWords.Add(word);
                }
            }

            if (containedBadWords.Count == 0) {
                this.BorderSQL.BorderThickness = new Thickness(0);
                this.TextBlockConditionFeedback.Text = "Press OK when you're ready.";
                this.BorderConditionFeedback.Style = (Style)(Application.Current.Resources["Border_Feedback_Good"]);
                this.ButtonOkay.IsEnabled = true;
            }
            else {
                string message = "Condition can not contain:";
                foreach (string word in containedBadWords) {
                    message += " " + word;
                }

                this.BorderSQL.BorderThickness = new Thickness(2);
                this.TextBlockConditionFeedback.Text = message;
                this.BorderConditionFeedback.Style = (Style)(Application.Current.Resources["Border_Feedback_Bad"]);
                this.ButtonOkay.IsEnabled = false;
            }
        }

        /// <summary>
        /// With no old condition the dialog keeps the defaults SetQuery chose. A direct condition
        /// opens on the Edit tab with its SQL, whose text change runs the raw SQL check.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.myOldCondition == null) {
                return;
            }

            if (this.myOldCondition.IsDirect) {
                this.TabControl.SelectedIndex = EditTabIndex;
                this.TextBoxSQL.Text = this.myOldCondition.Sql(this.myDatabaseType, false);
            }
            else {
                this.TabControl.SelectedIndex = BuildTabIndex;

                // If the old column is no longer in the query, the first column stays selected.
                if (this.myQuery.ColumnsToAliases.ContainsKey(this.myOldCondition.Column)) {
                    this.ComboBoxColumnAlias.SelectedItem = this.myQuery.ColumnsToAliases[this.myOldCondition.Column];
                }

                // Set after the column, because a column change resets the operator list to Equal
                // and would undo this choice.
                this.ComboBoxOperator.SelectedItem = this.myOldCondition.Operator;

                this.TextBoxValue1.Text = this.myOldCondition.Value1;
                this.TextBoxValue2.Text = this.myOldCondition.Value2;
            }
        }


    }
}
