/*
 * Drives the wizard page where the user describes a database connection and tests it. Edits to any
 * field mark an earlier good test as expired and switch the saved-connection list back to its
 * (new) entry, while choosing a saved entry fills the fields from its stored string. A test copies
 * the fields into the window's shared Connection and runs on a background delegate;
 * FinishTestConnection receives the outcome, shows it, and on success saves the connection near
 * the top of the saved list. Next advances at once after a good test, and otherwise starts a test
 * that advances by itself when it succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace AdHocQ
{
    /// <summary>
    /// Interaction logic for UserControlAskConnection.xaml
    /// </summary>
    public partial class UserControlAskConnection : UserControl
    {
        const NavigationPage ThisPage = NavigationPage.AskConnection;

        /// <summary>
        /// Kept as the first entry of the saved-connection list; selecting it means the fields
        /// describe a connection not yet saved.
        /// </summary>
        const string NewConnectionMarker = "(new)";

        /// <summary>
        /// Kept together with myAsyncResult so FinishTestConnection can call EndInvoke on the call
        /// started by StartTestConnection.
        /// </summary>
        SendConnectionTest.StartHandler myStartDel;
        System.IAsyncResult myAsyncResult;

        /// <summary>
        /// Set while a saved entry is being copied into the fields, so the change handlers this
        /// triggers do not switch the list back to (new).
        /// </summary>
        bool myAmChangingPreviousConnection;
        /// <summary>
        /// True only between a successful test and the next edit, expiry or Reload.
        /// </summary>
        bool myConnectionIsOkay;
        /// <summary>
        /// Set when Next started the test, so a successful outcome moves to the next page without
        /// another click.
        /// </summary>
        bool myAmTryingNext;

        public UserControlAskConnection()
        {
            InitializeComponent();

            TextBlockTitle.Text = Navigation.PageTitle(NavigationPage.AskConnection);
            ButtonNext.Content = Navigation.NextButtonContent(NavigationPage.AskConnection);

            if (TheWindow != null)
                TheWindow.ReadyCursor();

            ExpireTestConnectionOK();

            // Removes every copy of the marker before inserting one at index 0, so the stored list
            // holds it once and first.
            while (Properties.Settings.Default.PreviousConnections.Contains(NewConnectionMarker))
                Properties.Settings.Default.PreviousConnections.Remove(NewConnectionMarker);
            Properties.Settings.Default.PreviousConnections.Insert(0, NewConnectionMarker);
            Properties.Settings.Default.Save();
            ComboBoxPreviousConnections.ItemsSource = Properties.Settings.Default.PreviousConnections;

            ComboBoxConnectionType.ItemsSource = Connection.ConnectionTypes;
            ComboBoxDatabaseType.ItemsSource = Connection.DatabaseTypes;
            ComboBoxDSN.ItemsSource = Connection.OdbcDataSourceNames();
            ComboBoxDSN.SelectedIndex = 0;

            // Index 1 is the most recently saved connection; selecting it runs
            // ComboBoxPreviousConnections_SelectionChanged, which fills the fields.
            if (ComboBoxPreviousConnections.Items.Count > 1)
            {
                ComboBoxPreviousConnections.SelectedIndex = 1;
            }
            else
            {
                ComboBoxPreviousConnections.SelectedIndex = 0;
                // Default to an EgDatabase1.sdf for convenience.
                // It's going to be in the user's Project directory.
                const string defaultConnectionType = Connection.OleDB;
                const string defaultDatabaseType = Connection.SqlServerCompact;
                const string defaultDataSource = @"C:\Users\JalleNex\Documents\Visual Studio 2010\Projects\AdHocQWPF\AdHocQWPF\EgDatabase1.sdf";
                // The sample file is preselected only when it exists on this machine; otherwise
                // the first connection and database types are used.
                if (System.IO.File.Exists(defaultDataSource))
                {
                    ComboBoxConnectionType.SelectedItem = defaultConnectionType;
                    ComboBoxDatabaseType.SelectedItem = defaultDatabaseType;
                    TextBoxDataSource.Text = defaultDataSource;
                }
                else
                {
                    ComboBoxConnectionType.SelectedIndex = 0;
                    ComboBoxDatabaseType.SelectedIndex = 0;
                }
            }
        }

        #region === Properties ===

        WindowAdHocQ TheWindow
        {
            get { return ((WindowAdHocQ)Window.GetWindow(this)); }
        }

        Connection TheConnection
        {
            get { return (TheWindow.TheConnection); }
        }

        #endregion Properties

        #region === Public Methods ===

        /// <summary>
        /// Clears the good-test and pending-Next flags, so the next Next click starts a fresh test.
        /// </summary>
        public void Reload()
        {
            myConnectionIsOkay = false;
            myAmTryingNext = false;
        }

        /// <summary>
        /// Receives the outcome text of the test started by StartTestConnection. EndInvoke
        /// completes the background call, and both buttons are re-enabled whatever the result.
        /// </summary>
        public void FinishTestConnection(string result)
        {
            myStartDel.EndInvoke(myAsyncResult);
            if (TheWindow != null)
                TheWindow.ReadyCursor();
            TextBlockTestConnection.Text += result;
            // Only the exact Connection.ConnectionOk text counts as success; any other text is
            // shown as a failure.
            if (result == Connection.ConnectionOk)
            {
                UpdatePreviousConnections(TheConnection.StorableConnectionString());
                BorderTestConnection.Style = (Style)Application.Current.Resources["Border_Feedback_Good"];
                ButtonTestConnection.IsEnabled = true;
                ButtonNext.IsEnabled = true;
                myConnectionIsOkay = true;
                TheWindow.Title = "AdHocQ [ " + TheConnection.StorableConnectionString() + " ]";
                if (myAmTryingNext)
                {
                    TheWindow.ReloadAndShowPage(Navigation.NextPage(NavigationPage.AskConnection));
                }
            }
            else
            {
                BorderTestConnection.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
                ButtonTestConnection.IsEnabled = true;
                ButtonNext.IsEnabled = true;
                // A failed test also cancels a pending Next, so a later manual test that succeeds
                // does not change page.
                myConnectionIsOkay = false;
                myAmTryingNext = false;
            }
        }

        /// <summary>
        /// While visible the width never drops below 700: 650 becomes 700 and 900 stays 900. A
        /// hidden page takes the width unchanged.
        /// </summary>
        public void ChangeSize(double width)
        {
            if (Visibility == System.Windows.Visibility.Visible)
            {
                double w = width;
                if (w < 700)
                    w = 700;
                this.Width = w;
            }
            else
            {
                this.Width = width;
            }
        }
        #endregion Public Methods

        #region === Event-Handling ===

        private void ComboBoxPreviousConnections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, as happens when
            // UpdatePreviousConnections resets ItemsSource.
            if (e.AddedItems.Count == 0)
                return;
            string s = (string)e.AddedItems[0];
            if (s == NewConnectionMarker)
                return;
            myAmChangingPreviousConnection = true;
            // Only parts present in the stored string are copied; null parts leave the current
            // field values, and the password box is not touched.
            ParseConnectionStringResults res = Connection.ParseStorableConnectionString(s);
            if (res.ConnectionType != null)
            {
                ComboBoxConnectionType.SelectedValue = res.ConnectionType;
            }
            if (res.DatabaseType != null)
            {
                ComboBoxDatabaseType.SelectedValue = res.DatabaseType;
            }
            if (res.DataSource != null)
            {
                TextBoxDataSource.Text = res.DataSource;
                // The data source goes to both the text box and the DSN list, since the connection
                // type decides which of them is shown and used.
                ComboBoxDSN.SelectedValue = res.DataSource;
            }
            if (res.Catalog != null)
            {
                TextBoxCatalog.Text = res.Catalog;
            }
            if (res.UserName != null)
            {
                TextBoxUsername.Text = res.UserName;
            }
            myAmChangingPreviousConnection = false;
        }

        private void ComboBoxConnectionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A manual change means the fields no longer match a saved entry.
            if (!myAmChangingPreviousConnection)
                ComboBoxPreviousConnections.SelectedValue = NewConnectionMarker;
            string connectionType = (string)e.AddedItems[0];
            string databaseType = (string)ComboBoxDatabaseType.SelectedValue;
            SetVisibilities(connectionType, databaseType);
            ExpireTestConnectionOK();
        }

        private void ComboBoxDatabaseType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!myAmChangingPreviousConnection)
                ComboBoxPreviousConnections.SelectedValue = NewConnectionMarker;
            string connectionType = (string)ComboBoxConnectionType.SelectedValue;
            string databaseType;
            // When the selection was cleared, falls back to the combo box's current value.
            if (e.AddedItems.Count == 0)
                databaseType = (string)ComboBoxDatabaseType.SelectedValue;
            else
                databaseType = (string)e.AddedItems[0];
            SetVisibilities(connectionType, databaseType);
            ExpireTestConnectionOK();
        }

        private void ComboBoxDSN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!myAmChangingPreviousConnection)
                ComboBoxPreviousConnections.SelectedValue = NewConnectionMarker;
            ExpireTestConnectionOK();
        }

        /// <summary>
        /// Shows the controls each combination needs. Connection type picks the DSN list for ODBC
        /// or the data source box for OLE DB; database type picks the credentials: Access and SQL
        /// Server Compact use a file and no login, MySQL and Oracle need user and password, and any
        /// other type also needs a catalog.
        /// </summary>
        private void SetVisibilities(string connectionType, string databaseType)
        {
            // Null becomes "unknown" so the Equals calls below work; an unknown connection type
            // leaves the DSN and data source controls as they were, and an unknown database type
            // falls into the last branch.
            if (connectionType == null)
                connectionType = "unknown";
            if (databaseType == null)
                databaseType = "unknown";
            if (connectionType.Equals(Connection.Odbc))
            {
                LabelDSN.Visibility = Visibility.Visible;
                ComboBoxDSN.Visibility = Visibility.Visible;
                LabelDataSource.Visibility = Visibility.Hidden;
                TextBoxDataSource.Visibility = Visibility.Hidden;
                ButtonDataSource.Visibility = Visibility.Hidden;
            }
            else if (connectionType.Equals(Connection.OleDB))
            {
                LabelDSN.Visibility = Visibility.Hidden;
                ComboBoxDSN.Visibility = Visibility.Hidden;
                LabelDataSource.Visibility = Visibility.Visible;
                TextBoxDataSource.Visibility = Visibility.Visible;
            }
            if (databaseType.Equals(Connection.MSAccess2000) ||
                databaseType.Equals(Connection.MSAccess2007) ||
                databaseType.Equals(Connection.SqlServerCompact))
            {
                // The label and browse button change only for OLE DB, where the data source is
                // typed; under ODBC the browse button stays hidden.
                if (connectionType.Equals(Connection.OleDB))
                {
                    LabelDataSource.Content = "Data _source (filename):";
                    ButtonDataSource.Visibility = Visibility.Visible;
                }
                TextBoxCatalog.Visibility = Visibility.Hidden;
                LabelCatalog.Visibility = Visibility.Hidden;
                LabelUsername.Visibility = Visibility.Hidden;
                TextBoxUsername.Visibility = Visibility.Hidden;
                LabelPassword.Visibility = Visibility.Hidden;
                PasswordBox.Visibility = Visibility.Hidden;
            }
            else if (databaseType.Equals(Connection.MySql) ||
                    databaseType.Equals(Connection.Oracle))
            {
                if (connectionType.Equals(Connection.OleDB))
                {
                    LabelDataSource.Content = "Data _source (database):";
                    ButtonDataSource.Visibility = Visibility.Hidden;
                }
                LabelCatalog.Visibility = Visibility.Hidden;
                TextBoxCatalog.Visibility = Visibility.Hidden;
                LabelUsername.Visibility = Visibility.Visible;
                TextBoxUsername.Visibility = Visibility.Visible;
                LabelPassword.Visibility = Visibility.Visible;
                PasswordBox.Visibility = Visibility.Visible;
            }
            else
            {
                if (connectionType.Equals(Connection.OleDB))
                {
                    LabelDataSource.Content = "Data _source (server name):";
                    ButtonDataSource.Visibility = Visibility.Hidden;
                }
                LabelCatalog.Visibility = Visibility.Visible;
                TextBoxCatalog.Visibility = Visibility.Visible;
                LabelUsername.Visibility = Visibility.Visible;
                TextBoxUsername.Visibility = Visibility.Visible;
                LabelPassword.Visibility = Visibility.Visible;
                PasswordBox.Visibility = Visibility.Visible;
            }
        }

        private void TextBoxDataSource_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Returns while the control is not yet in a window, for example when the constructor
            // sets the sample data source.
            if (TheWindow == null)
                return;
            if (!myAmChangingPreviousConnection)
                ComboBoxPreviousConnections.SelectedValue = NewConnectionMarker;
            ExpireTestConnectionOK();
        }

        private void ButtonDataSource_Click(object sender, RoutedEventArgs e)
        {
            // The filter follows the database type; any type other than Access 2007 or SQL Server
            // Compact gets the Access 2000-2003 filter.
            OpenFileDialog dlg = new OpenFileDialog();
            string databaseType = (string)ComboBoxDatabaseType.SelectedValue;
            if (databaseType == Connection.MSAccess2007)
            {
                dlg.Title = "MS Access 2007 Database";
                dlg.DefaultExt = "accdb";
                dlg.Filter = "Access Database (*.accdb)|*.accdb|Access Database (*.mdb)|*.mdb";
            }
            else if (databaseType == Connection.SqlServerCompact)
            {
                dlg.Title = "SQLServer Compact Edition Database";
                dlg.DefaultExt = "sdf";
                dlg.Filter = "CE Database (*.sdf)|*sdf";
            }
            else
            {
                dlg.Title = "MS Access 2000-2003 Database";
                dlg.DefaultExt = "mdb";
                dlg.Filter = "Access Database (*.mdb)|*mdb";
            }
            dlg.ShowDialog();
            // A cancelled dialog leaves FileName empty, so the text box keeps its value.
            if (String.IsNullOrEmpty(dlg.FileName))
                return;
            TextBoxDataSource.Text = dlg.FileName;
        }

        private void TextBoxCatalog_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TheWindow == null)
                return;
            if (!myAmChangingPreviousConnection)
                ComboBoxPreviousConnections.SelectedValue = NewConnectionMarker;
            ExpireTestConnectionOK();
        }

        private void TextBoxUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TheWindow == null)
                return;
            if (!myAmChangingPreviousConnection)
                ComboBoxPreviousConnections.SelectedValue = NewConnectionMarker;
            ExpireTestConnectionOK();
        }

        private void Password_Changed(object sender, RoutedEventArgs e)
        {
            // Unlike the other field handlers, this one only expires the test and leaves the
            // saved-connection selection as it is.
            if (TheWindow == null)
                return;
            ExpireTestConnectionOK();
        }

        private void ButtonTestConnection_Click(object sender, RoutedEventArgs e)
        {
            StartTestConnection();
        }
        #endregion Event-Handling

        #region === Private Methods ===

        private void StartTestConnection()
        {
            // Copies the fields into the window's shared Connection; OLE DB takes the data source
            // from the text box and ODBC from the DSN list, while catalog, user and password are
            // copied even when hidden.
            TheConnection.ConnectionType = (string)ComboBoxConnectionType.SelectedValue;
            TheConnection.DatabaseType = (string)ComboBoxDatabaseType.SelectedValue;
            if (TheConnection.ConnectionType.Equals(Connection.OleDB))
            {
                TheConnection.DataSource = TextBoxDataSource.Text;
            }
            else
            {
                TheConnection.DataSource = (string)ComboBoxDSN.SelectedValue;
            }
            TheConnection.Catalog = TextBoxCatalog.Text;
            TheConnection.UserName = TextBoxUsername.Text;
            TheConnection.Password = PasswordBox.Password;

            if (TheWindow != null)
                TheWindow.WaitingCursor();
            // Both buttons stay disabled until FinishTestConnection runs, so neither can start a
            // second test while this one is running.
            ButtonTestConnection.IsEnabled = false;
            ButtonNext.IsEnabled = false;
            myConnectionIsOkay = false;
            BorderTestConnection.Style = (Style)Application.Current.Resources["Border_Feedback_Unknown"];
            BorderTestConnection.Visibility = Visibility.Visible;
            // Shows the connection string with a placeholder password; FinishTestConnection
            // appends the outcome to this text.
            TextBlockTestConnection.Text = "Trying " + TheConnection.ConnectionStringDummyPassword() + "  ...\n";

            SendConnectionTest.FinishHandler finishDel = new SendConnectionTest.FinishHandler(FinishTestConnection);
            SendConnectionTest.DelegatedTestConnection testDelegate = new SendConnectionTest.DelegatedTestConnection(
                Dispatcher, finishDel, TheConnection);
            myStartDel = new SendConnectionTest.StartHandler(testDelegate.Start);
            // BeginInvoke runs testDelegate.Start on a thread-pool thread, which was handed the
            // dispatcher and FinishTestConnection to report back with.
            myAsyncResult = myStartDel.BeginInvoke(null, null);
        }

        /// <summary>
        /// Called on every edit, so an earlier good test must be repeated before Next advances
        /// directly.
        /// </summary>
        private void ExpireTestConnectionOK()
        {
            BorderTestConnection.Style = (Style)Application.Current.Resources["Border_Feedback_Expired"];
            myConnectionIsOkay = false;
            if (TheWindow != null)
                TheWindow.Title = "AdHocQ";
        }

        /// <summary>
        /// Moves the string to index 1, just after the (new) marker, dropping earlier copies, then
        /// trims the list to 9 entries: the marker and 8 connections. A full list of 9 plus a new
        /// string reaches 10 and loses its last, oldest entry.
        /// </summary>
        private void UpdatePreviousConnections(string storableConnectionString)
        {
            while (Properties.Settings.Default.PreviousConnections.Contains(storableConnectionString))
                Properties.Settings.Default.PreviousConnections.Remove(storableConnectionString);
            Properties.Settings.Default.PreviousConnections.Insert(1, storableConnectionString);
            while (Properties.Settings.Default.PreviousConnections.Count > 9)
                Properties.Settings.Default.PreviousConnections.RemoveAt(Properties.Settings.Default.PreviousConnections.Count - 1);
            Properties.Settings.Default.Save();
            // XAML doesn't update a property change, so blank out and reset.
            ComboBoxPreviousConnections.ItemsSource = null;
            ComboBoxPreviousConnections.ItemsSource = Properties.Settings.Default.PreviousConnections;
            // Selects the saved string so the list shows the connection just tested.
            ComboBoxPreviousConnections.SelectedValue = storableConnectionString;
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks while the page is hidden.
            if (Visibility != System.Windows.Visibility.Visible)
                return;
            TryNext();
        }

        private void TryNext()
        {
            // A good test goes straight to the next page; otherwise Next starts a test and
            // FinishTestConnection advances when it succeeds.
            if (myConnectionIsOkay)
            {
                TheWindow.ReloadAndShowPage(Navigation.NextPage(NavigationPage.AskConnection));
            }
            else
            {
                myAmTryingNext = true;
                StartTestConnection();
            }
        }

        #endregion Private Methods
    }
}
