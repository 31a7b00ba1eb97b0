/*
 * Runs a query on a worker thread and pages its results into a DataSet. Start is the thread body:
 * it opens an OLE DB or ODBC connection and executes the SQL once, then sleeps until the thread is
 * interrupted. Each interrupt reads enough rows to cover the page set by RowStart and PageSize and
 * posts the finish handler to the dispatcher. The UI side then takes the page through CurrentPage
 * and any failure through ErrorMessage. The reader stays open between interrupts, so later pages
 * continue from where the last read stopped.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace AdHocQ.GetResults
{
    public sealed class ThreadedReader : IDisposable
    {
        #region === Constructor ===

        /// <summary>
        /// Only stores its arguments; nothing connects until Start runs. An empty
        /// selectionItemsCollection keeps the driver's column names.
        /// </summary>
        public ThreadedReader(Dispatcher dispatcher, FinishHandler finishDelegate, string connectionType,
                              string connectionString, string sql,
                              ReadOnlyCollection<SelectExpression> selectionItemsCollection,
                              int rowStart, int pageSize)
        {
            myDispatcher = dispatcher;
            myFinishDelegate = finishDelegate;
            myConnectionType = connectionType;
            myConnectionString = connectionString;
            mySql = sql;
            mySelectionItemsCollection = selectionItemsCollection;
            RowStart = rowStart;
            PageSize = pageSize;
            myErrorMessage = String.Empty;
        }
        #endregion Constructor

        #region === Properties ===

        public int RowStart { get; set; }

        public int PageSize { get; set; }

        public DataSet Cache
        {
            get { return (myCache); }
        }

        public string ErrorMessage
        {
            get { return (myErrorMessage); }
        }

        /// <summary>
        /// True once Connect has created a connection object, which happens before Open, so it
        /// stays true even when opening failed.
        /// </summary>
        private bool IsConnected
        {
            get { return ((myOleDbConnection != null) || (myOdbcConnection != null)); }
        }

        private int FieldCount
        {
            get
            {
                // Any connection type other than OLE DB is treated as ODBC, here and in the other
                // reader helpers.
                if (myConnectionType == Connection.OleDB)
                    return myOleDbReader.FieldCount;
                return myOdbcReader.FieldCount;
            }
        }
        #endregion Properties

        #region Fields

        Dispatcher myDispatcher;

        FinishHandler myFinishDelegate;

        string myConnectionType;
        string myConnectionString;

        string mySql;

        OleDbConnection myOleDbConnection;
        OleDbCommand myOleDbCommand;
        OleDbDataReader myOleDbReader;

        OdbcConnection myOdbcConnection;
        OdbcCommand myOdbcCommand;
        OdbcDataReader myOdbcReader;

        ReadOnlyCollection<SelectExpression> mySelectionItemsCollection;

        DataSet myCache;
        string myErrorMessage;

        #endregion Fields

        #region === Public Methods ===

        /// <summary>
        /// Thread body with no exit: after the single connect attempt it waits forever, and each
        /// Thread.Interrupt from another thread wakes it for one read and one finish notification.
        /// </summary>
        public void Start()
        {
            try
            {
                if (!IsConnected)
                    Connect();
            }
            catch (ExternalException ex)
            {
                // Failures are kept as text rather than rethrown, so the thread keeps running and
                // reports them on the next interrupt.
                myErrorMessage = ex.Message;
            }
            catch (InvalidOperationException ex)
            {
                myErrorMessage = ex.Message;
            }
            catch (ArgumentException ex)
            {
                // A connection string that does not parse is refused by the connection's
                // constructor.
                myErrorMessage = ex.Message;
            }

            while (true)
            {
                try
                {
                    // Thread.Interrupt raises ThreadInterruptedException here, and that exception
                    // is the signal to load data.
                    Thread.Sleep(Timeout.Infinite);
                }
                catch (ThreadInterruptedException)
                {
                    // After a failure no more reads are tried, but the finish handler is still
                    // posted so the caller sees ErrorMessage.
                    if (String.IsNullOrEmpty(myErrorMessage))
                    {
                        try
                        {
                            ReadToCache();
                        }
                        catch (ExternalException ex)
                        {
                            myErrorMessage = ex.Message;
                        }
                        catch (InvalidOperationException ex)
                        {
                            myErrorMessage = ex.Message;
                        }
                    }
                    try
                    {
                        // BeginInvoke queues the handler on the dispatcher's thread without
                        // waiting, so the worker goes back to sleep at once.
                        if (myFinishDelegate != null)
                            myDispatcher.BeginInvoke(myFinishDelegate);
                    }
                    catch (ExternalException ex)
                    {
                        myErrorMessage += "\n" + ex.Message;
                    }
                }
                catch (ExternalException ex)
                {
                    myErrorMessage += "\n" + ex.Message;
                }
            }
        }

        /// <summary>
        /// Formats cached rows from RowStart up to RowStart + PageSize - 1 as strings, stopping
        /// early at the end of the cache. For example RowStart 20, PageSize 10 and 25 cached rows
        /// give rows 20 to 24. Column 0 is the row number added by ReadToCache.
        /// </summary>
        public ObservableCollection<StringCollection> CurrentPage()
        {
            ObservableCollection<StringCollection> oc = new ObservableCollection<StringCollection>();
            // Before the first read, or when connecting failed, there is no table and an empty
            // page is returned.
            if (myCache == null || myCache.Tables.Count == 0)
                return (oc);
            for (int row = RowStart; (row < myCache.Tables[0].DefaultView.Count) && (row < RowStart + PageSize); row++)
            {
                StringCollection sc = new StringCollection();
                for (int c = 0; c < myCache.Tables[0].Columns.Count; c++)
                {
                    // Field<object> turns DBNull into null, so database nulls show as <null>.
                    if (myCache.Tables[0].Rows[row].Field<object>(c) == null)
                    {
                        sc.Add("<null>");
                    }
                    else
                    {
                        object val = myCache.Tables[0].Rows[row].Field<object>(c);
                        string typename = val.GetType().Name;
                        try
                        {
                            // Dates use Constants.DateTimeFormat with the invariant culture, so
                            // the text does not depend on the user's locale.
                            if (typename == "DateTime")
                            {
                                DateTime datetime = (DateTime)val;
                                sc.Add(datetime.ToString(Constants.DateTimeFormat, CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                sc.Add(val.ToString());
                            }
                        }
                        catch (ExternalException)
                        {
                            sc.Add("<" + typename + ">");
                        }
                    }
                }
                oc.Add(sc);
            }
            return (oc);
        }

        /// <summary>
        /// Disposes each reader-side object that was created, and the cache; fields that Connect
        /// never set are skipped.
        /// </summary>
        public void Dispose()
        {
            if (myOleDbConnection != null)
                myOleDbConnection.Dispose();
            if (myOleDbCommand != null)
                myOleDbCommand.Dispose();
            if (myOleDbReader != null)
                myOleDbReader.Dispose();
            if (myOdbcConnection != null)
                myOdbcConnection.Dispose();
            if (myOdbcCommand != null)
                myOdbcCommand.Dispose();
            if (myOdbcReader != null)
                myOdbcReader.Dispose();
            if (myCache != null)
                myCache.Dispose();
            GC.SuppressFinalize(this);
        }

        #endregion Public Methods

        #region === Private Methods ===

        /// <summary>
        /// Opens the connection and runs the command immediately, leaving the reader open for
        /// ReadToCache. Line breaks in the SQL are replaced by spaces before it is sent.
        /// </summary>
        void Connect()
        {
            if (myConnectionType == Connection.OleDB)
            {
                myOleDbConnection = new OleDbConnection(myConnectionString);
                myOleDbConnection.Open();
                myOleDbCommand = new OleDbCommand(mySql.Replace("\n", " "), myOleDbConnection);
                myOleDbReader = myOleDbCommand.ExecuteReader();
            }
            else
            {
                myOdbcConnection = new OdbcConnection(myConnectionString);
                myOdbcConnection.Open();
                myOdbcCommand = new OdbcCommand(mySql.Replace("\n", " "), myOdbcConnection);
                myOdbcReader = myOdbcCommand.ExecuteReader();
            }
            // The cache is created only after the reader exists, so a failed connect leaves Cache
            // null.
            myCache = new DataSet();
            myCache.Locale = System.Globalization.CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// On the first call builds the result table from the reader's schema: a leading
        /// &lt;row&gt; column, then one column per field typed from the schema's DataType. Every
        /// call then reads rows until the cache holds more than RowStart + PageSize rows or the
        /// reader is exhausted.
        /// </summary>
        void ReadToCache()
        {
            if (myCache.Tables.Count == 0)
            {
                DataTable schemaTable = GetSchemaTable();
                DataTable resultsTable = new DataTable();
                resultsTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
                if (schemaTable == null)
                    throw (new InvalidOperationException("No results returned."));
                resultsTable.Columns.Add(new DataColumn("<row>"));
                for (int r = 0; r < schemaTable.Rows.Count; r++)
                {
                    DataRow row = schemaTable.Rows[r];
                    string columnName = (string)row["ColumnName"];
                    // When selection items are given, schema row r takes the name of item r
                    // instead of the driver's column name.
                    if (mySelectionItemsCollection.Count > 0)
                        columnName = mySelectionItemsCollection[r].ToString();
                    // A repeated name, for example "id" from two joined tables, becomes "id_2".
                    string uniqueName = columnName;
                    for (int n = 2; resultsTable.Columns.Contains(uniqueName); n++)
                        uniqueName = columnName + "_" + n;
                    columnName = uniqueName;
                    DataColumn dataColumn = new DataColumn(columnName, (Type)row["DataType"]);
                    resultsTable.Columns.Add(dataColumn);
                }
                myCache.Tables.Add(resultsTable);
            }
            // Reads one row past the page end: with RowStart 0 and PageSize 10 the loop continues
            // while the count is at most 10, so it stops with 11 rows cached.
            while (RowStart + PageSize >= myCache.Tables[0].DefaultView.Count && Read())
            {
                DataRow dr = myCache.Tables[0].NewRow();
                // Numbers are 1-based, so the first row added gets 1. The <row> column was created
                // without a type, so it holds the number as a string.
                dr[0] = myCache.Tables[0].DefaultView.Count + 1;
                for (int i = 0; i < FieldCount; i++)
                {
                    // Reader field i goes to table column i + 1 because column 0 holds the row
                    // number.
                    dr[i + 1] = GetValue(i);
                }
                myCache.Tables[0].Rows.Add(dr);
            }
        }

        DataTable GetSchemaTable()
        {
            if (myConnectionType == Connection.OleDB)
                return myOleDbReader.GetSchemaTable();
            return myOdbcReader.GetSchemaTable();
        }

        bool Read()
        {
            if (myConnectionType == Connection.OleDB)
                return myOleDbReader.Read();
            return myOdbcReader.Read();
        }

        object GetValue(int i)
        {
            if (myConnectionType == Connection.OleDB)
                return myOleDbReader.GetValue(i);
            return myOdbcReader.GetValue(i);
        }
        #endregion Private Methods
    }
}
