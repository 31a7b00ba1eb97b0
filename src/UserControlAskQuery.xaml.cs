/*
 * Runs the wizard page where the user chooses a query: continue the current one, start a new one,
 * type SQL, reopen a recent file or browse for one. Each radio button or input change calls
 * ValidateChoice. It sets the feedback border and text, enables Load and Next, and records in
 * myIsQueryOkay whether Next can proceed at once. When Next is pressed on a choice that still
 * needs a file, TryNext sets myAmTryingNext. LoadQuery then reads and deserializes the file into
 * the window's shared query and goes on to DoNext if that succeeds. The recent-file list lives in
 * application settings, newest first and capped at nine entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
namespace AdHocQ
{
    public partial class UserControlAskQuery
    {
        #region Members and Constructor

        /// <summary>
        /// This control's place in the navigation order; its title and button captions are derived
        /// from it.
        /// </summary>
        private const NavigationPage ThisPage = NavigationPage.AskQuery;
        /// <summary>
        /// True when Next may go on at once. False when a file must be loaded first or the input
        /// cannot be used.
        /// </summary>
        private bool myIsQueryOkay;
        /// <summary>
        /// TryNext sets this so that a successful LoadQuery continues to DoNext. Every failure path
        /// in LoadQuery clears it.
        /// </summary>
        private bool myAmTryingNext;

        public UserControlAskQuery()
        {
            InitializeComponent();

            ButtonPrevious.Content = Navigation.BackButtonContent(ThisPage);
            TextBlockTitle.Text = Navigation.PageTitle(ThisPage);
            ButtonNext.Content = Navigation.NextButtonContent(ThisPage);

            // Fill ComboBox with previous queries:
            ComboBoxPreviousQueries.ItemsSource = Properties.Settings.Default.PreviousQueries;
            // Preselects the first, most recent, entry. With an empty list nothing is selected.
            if(ComboBoxPreviousQueries.Items.Count > 0)
            {
                ComboBoxPreviousQueries.SelectedIndex = 0;
            }
        }

        #endregion Members and Constructor

        private WindowAdHocQ TheWindow
        {
            // Looked up on every access. GetWindow gives null until the control sits in a window,
            // and the cast throws inside any other window type.
            get { return (WindowAdHocQ)System.Windows.Window.GetWindow(this); }
        }

        /// <summary>
        /// The query is held by the window, so assigning here replaces the window's query, not a
        /// copy kept by this page.
        /// </summary>
        private Query TheQuery
        {
            get { return TheWindow.TheQuery; }
            set { TheWindow.TheQuery = value; }
        }

        public void Reload()
        {
            // Reload whenever the control is brought out of hiding, so 
            // defaults need to be re-set, and text boxes re-filled:

            myIsQueryOkay = false;
            // Both flags are cleared so that a load-then-Next begun on an earlier visit cannot
            // carry over.
            myAmTryingNext = false;

            // RadioButtonCurrentQuery:
            if(TheQuery.IsDirect)
            {
                // For a direct query the current-query option is hidden and its SQL is put back in
                // the text box. If the text changes, TextChanged also checks the SQL option.
                RadioButtonCurrentQuery.Visibility = System.Windows.Visibility.Collapsed;

                TextBoxSQL.Text = TheQuery.DirectSql();
                RadioButtonEnterSQL.IsChecked = true;
            }
            else
            {
                // With no selected tables the current-query option is hidden and New Query becomes
                // the default.
                if(TheQuery.TheSelectedTables.Count == 0)
                {
                    RadioButtonCurrentQuery.Visibility = System.Windows.Visibility.Collapsed;
                    RadioButtonNewQuery.IsChecked = true;
                }
                else
                {
                    RadioButtonCurrentQuery.Visibility = System.Windows.Visibility.Visible;
                    RadioButtonCurrentQuery.IsChecked = true;
                }
            }

            // Called explicitly because checking a radio button that is already checked raises no
            // Checked event, so the feedback would otherwise stay out of date.
            ValidateChoice();
        }

        public void UpdatePreviousQueries(string queryLocation)
        {
            // Update the ComboBox and its data source, adding location of most recently loaded query.
            // Do NOT leave the selection changed event enabled - we will have to manually set more than one
            // selection controls as a result of succesfully loading a new location (and we need those
            // controls updated before the event is fired).

            ComboBoxPreviousQueries.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(ComboBoxPreviousQueries_SelectionChanged);
            string oldSelection = (string)ComboBoxPreviousQueries.SelectedValue;

            // Removes every copy of the location before inserting it at the front, so reloading a
            // file moves it to the top instead of listing it twice.
            while(Properties.Settings.Default.PreviousQueries.Contains(queryLocation))
            {
                Properties.Settings.Default.PreviousQueries.Remove(queryLocation);
            }
            Properties.Settings.Default.PreviousQueries.Insert(0, queryLocation);
            // Trims from the end, where the oldest entries are, until nine remain. Ten entries
            // after the insert lose the last one.
            while(Properties.Settings.Default.PreviousQueries.Count > 9)
            {
                Properties.Settings.Default.PreviousQueries.RemoveAt(Properties.Settings.Default.PreviousQueries.Count - 1);
            }
            // Need to force the new properties to be saved, otherwise they won't be saved until the window is
            // closed, and any dependent (listbox) code will not see the new value until then.
            Properties.Settings.Default.Save();

            // Clearing the source and then reassigning the same collection makes the ComboBox
            // rebuild its items. Assigning the same reference alone would be no change.
            ComboBoxPreviousQueries.ItemsSource = null;
            ComboBoxPreviousQueries.ItemsSource = Properties.Settings.Default.PreviousQueries;
            // Keeps the user's earlier selection if it survived the trimming; otherwise the
            // location just loaded is selected.
            if(ComboBoxPreviousQueries.Items.Contains(oldSelection))
            {
                ComboBoxPreviousQueries.SelectedValue = oldSelection;
            }
            else
            {
                ComboBoxPreviousQueries.SelectedValue = queryLocation;
            }

            // Reattached only after the selection is set, so these programmatic changes never
            // check the recent-query radio button.
            ComboBoxPreviousQueries.SelectionChanged += ComboBoxPreviousQueries_SelectionChanged;
        }

        public void ChangeSize(double width)
        {
            // A visible control keeps a minimum width of 500, so 420 becomes 500. A hidden control
            // takes the width as given.
            if(this.Visibility == System.Windows.Visibility.Visible)
            {
                double siblingWidth = width;

                const double minWidth = 500d;
                if(siblingWidth < minWidth)
                {
                    siblingWidth = minWidth;
                }
                this.Width = siblingWidth;
            }
            else
            {
                this.Width = width;
            }
        }

        private void ValidateChoice()
        {
            if(this.BorderQueryFeedback == null)
            {
                // We're still initializing
                return;
            }

            // The branches are tried in this order and the first checked option wins. IsChecked is
            // a nullable bool, hence the == true comparisons.
            if(RadioButtonNewQuery.IsChecked == true)
            {
                BorderQueryFeedback.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["Border_Feedback_Good"];
                TextBlockQueryFeedback.Text = "Ready to create a new query.";
                ButtonLoad.IsEnabled = false;
                ButtonNext.IsEnabled = true;
                myIsQueryOkay = true;
            }
            else if(RadioButtonCurrentQuery.IsChecked == true)
            {
                BorderQueryFeedback.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["Border_Feedback_Good"];
                TextBlockQueryFeedback.Text = "Ready to continue with current query.";
                ButtonLoad.IsEnabled = false;
                ButtonNext.IsEnabled = true;
                myIsQueryOkay = true;
            }
            else if(RadioButtonEnterSQL.IsChecked == true)
            {
                // Empty SQL blocks Next without calling ValidateSql.
                if(TextBoxSQL.Text.Length == 0)
                {
                    BorderQueryFeedback.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["Border_Feedback_Unknown"];
                    TextBlockQueryFeedback.Text = "Please enter some SQL.";
                    ButtonLoad.IsEnabled = false;
                    ButtonNext.IsEnabled = false;
                    myIsQueryOkay = false;
                }
                else if(!string.IsNullOrEmpty(Query.ValidateSql(TextBoxSQL.Text)))
                {
                    BorderQueryFeedback.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["Border_Feedback_Unknown"];
                    TextBlockQueryFeedback.Text = Query.ValidateSql(TextBoxSQL.Text);
                    ButtonLoad.IsEnabled = false;
                    ButtonNext.IsEnabled = false;
                    myIsQueryOkay = false;
                }
                else
                {
                    BorderQueryFeedback.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["Border_Feedback_Good"];
                    TextBlockQueryFeedback.Text = "Ready to execute SQL.";
                    ButtonLoad.IsEnabled = false;
                    ButtonNext.IsEnabled = true;
                    myIsQueryOkay = true;
                }
            }
            else if(RadioButtonPreviousQuery.IsChecked == true
                && ComboBoxPreviousQueries.SelectedValue != null)
            {
                BorderQueryFeedback.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["Border_Feedback_Unknown"];
                TextBlockQueryFeedback.Text = "Ready to load a recent query (the current query will be replaced).";
                ButtonLoad.IsEnabled = true;
                ButtonNext.IsEnabled = true;
                myIsQueryOkay = false;
            }
            else if(RadioButtonFindQuery.IsChecked == true
                && !string.IsNullOrEmpty(TextBoxQueryLocation.Text))
            {
                BorderQueryFeedback.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["Border_Feedback_Unknown"];
                TextBlockQueryFeedback.Text = "Ready to load an existing query (the current query will be replaced).";
                ButtonLoad.IsEnabled = true;
                ButtonNext.IsEnabled = true;
                myIsQueryOkay = false;
            }
            else
            {
                // Reached when no option is checked, or the checked file option has no location
                // yet.
                BorderQueryFeedback.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["Border_Feedback_Unknown"];
                TextBlockQueryFeedback.Text = "Please select a query.";
                ButtonLoad.IsEnabled = false;
                ButtonNext.IsEnabled = false;
                myIsQueryOkay = false;
            }
        }

        private void RadioButtonCurrentQuery_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ValidateChoice();
        }

        private void RadioButtonNewQuery_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ValidateChoice();
        }

        private void RadioButtonPreviousQuery_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ValidateChoice();
        }

        private void RadioButtonFindQuery_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ValidateChoice();
        }

        private void ComboBoxPreviousQueries_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Picking an entry implies the recent-query option, so it is checked for the user
            // before validating.
            RadioButtonPreviousQuery.IsChecked = true;
            ValidateChoice();
        }

        private void TextBoxQueryLocation_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Typing a location implies the browse option, so it is checked automatically.
            RadioButtonFindQuery.IsChecked = true;
            ValidateChoice();
        }

        private void RadioButtonEnterSQL_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ValidateChoice();
        }

        private void TextBoxSQL_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Any edit to the SQL selects the SQL option, including text set from code.
            RadioButtonEnterSQL.IsChecked = true;
            ValidateChoice();
        }

        private void ButtonBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The dialog result is not checked. After a cancel FileName is empty, so the location
            // box empties and validation asks the user to select a query.
            RadioButtonFindQuery.IsChecked = true;
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Title = "Open Query";
            dialog.DefaultExt = "qry";
            dialog.Filter = "AdHocQ queries (*.qry)|*qry|All files (*.*)|*.*";
            dialog.ShowDialog();
            TextBoxQueryLocation.Text = dialog.FileName;
            ValidateChoice();
        }

        private void ButtonLoad_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadQuery();
        }

        /// <summary>
        /// Reads the chosen location, deserializes it and makes it the window's query. On a caught
        /// read or parse failure it shows the error, clears both flags and leaves the current query
        /// as it was.
        /// </summary>
        private void LoadQuery()
        {
            // Stays empty if neither file option is checked. StreamReader rejects an empty path
            // with an ArgumentException, which is caught below.
            string location = string.Empty;
            if(RadioButtonFindQuery.IsChecked == true)
            {
                location = TextBoxQueryLocation.Text;
            }
            else if(RadioButtonPreviousQuery.IsChecked == true)
            {
                location = (string)ComboBoxPreviousQueries.SelectedValue;
            }

            string allText = string.Empty;
            try
            {
                using(StreamReader reader = new StreamReader(location))
                {
                    allText = reader.ReadToEnd();
                }
            }
            catch(System.IO.IOException ex)
            {
                // Every failure clears myAmTryingNext, so a pressed Next does not go on after a
                // failed load.
                BorderQueryFeedback.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["Border_Feedback_Bad"];
                TextBlockQueryFeedback.Text = ex.Message;
                myIsQueryOkay = false;
                myAmTryingNext = false;
                return;
            }
            catch(System.OutOfMemoryException ex)
            {
                BorderQueryFeedback.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["Border_Feedback_Bad"];
                TextBlockQueryFeedback.Text = ex.Message;
                myIsQueryOkay = false;
                myAmTryingNext = false;
                return;
            }
            catch(Exception ex) when(ex is ArgumentException || ex is NotSupportedException || ex is UnauthorizedAccessException)
            {
                // A location with characters a path can not hold, or a file the user may not read.
                BorderQueryFeedback.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["Border_Feedback_Bad"];
                TextBlockQueryFeedback.Text = ex.Message;
                myIsQueryOkay = false;
                myAmTryingNext = false;
                return;
            }

            IQueryDto queryDto;
            try
            {
                // Only XmlException is caught here; any other exception from Deserialize
                // propagates to the caller.
                queryDto = QueryDto.Deserialize(allText);
            }
            catch(XmlException ex)
            {
                BorderQueryFeedback.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["Border_Feedback_Bad"];
                TextBlockQueryFeedback.Text = ex.Message;
                myIsQueryOkay = false;
                myAmTryingNext = false;
                return;
            }

            // The window's query is replaced only after both reading and parsing have succeeded.
            TheQuery = new Query(queryDto);

            if(TheQuery.IsDirect)
            {
                // If the text changes, the TextChanged handler checks the SQL option. DoNext then
                // rebuilds the query from this SQL.
                TextBoxSQL.Text = TheQuery.DirectSql();
            }

            // The loaded query is now the current one, so the separate current-query option is
            // hidden.
            RadioButtonCurrentQuery.Visibility = System.Windows.Visibility.Collapsed;

            BorderQueryFeedback.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["Border_Feedback_Good"];
            TextBlockQueryFeedback.Text = "Query successfully loaded.";
            myIsQueryOkay = true;

            // Moves this location to the front of the saved recent list.
            UpdatePreviousQueries(location);

            // Set only when Next started the load, so pressing Load alone stays on this page.
            if(myAmTryingNext)
            {
                DoNext();
            }
        }

        private void ButtonPrevious_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Ignores the click while this page is hidden or the button is disabled, so only the
            // visible, enabled page navigates.
            if(this.Visibility != System.Windows.Visibility.Visible)
            {
                return;
            }

            if(!ButtonPrevious.IsEnabled)
            {
                return;
            }

            TheWindow.ReloadAndShowPage(Navigation.PreviousPage(ThisPage));
        }

        private void ButtonNext_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if(this.Visibility != System.Windows.Visibility.Visible)
            {
                return;
            }

            if(!ButtonNext.IsEnabled)
            {
                return;
            }

            TryNext();
        }

        private void TryNext()
        {
            // A choice that is already usable moves on at once. A file choice is loaded first, and
            // LoadQuery calls DoNext itself if it succeeds.
            if(myIsQueryOkay)
            {
                DoNext();
            }
            else //we must load then move on immediately upon success.
            {
                myAmTryingNext = true;
                LoadQuery();
            }
        }

        private void DoNext()
        {
            if(RadioButtonEnterSQL.IsChecked == true)
            {
                // We need to recreate the query, because we don't want an error creating a query
                // from SQL to occur on the Results page (that error would crash the program), so
                // we can't also defer making the query from SQL.
                TheQuery = new Query(TextBoxSQL.Text);
            }
            // A direct query skips the designer pages and goes straight to results, unless the
            // user chose to start a new query.
            if(TheQuery.IsDirect)
            {
                if(RadioButtonNewQuery.IsChecked != true)
                {
                    // No need to go any further - we just want results.
                    TheWindow.ReloadAndShowPage(NavigationPage.Results);
                    return;
                }
            }

            // Starting a new query resets the query held by the window before the next page is
            // shown.
            if(RadioButtonNewQuery.IsChecked == true)
            {
                TheQuery.Reset();
            }

            // Every path that does not end at results goes to the page after the query page.
            TheWindow.ReloadAndShowPage(Navigation.NextPage(ThisPage));
        }
    }
}
