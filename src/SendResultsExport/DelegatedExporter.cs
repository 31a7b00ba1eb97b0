/*
 * Runs a SQL query over an OLE DB or ODBC connection and streams the rows to a TextWriter as CSV,
 * reporting progress through a WPF Dispatcher. Start picks the provider from the connection type
 * and writes a header from the reader's schema before the first row, then writes one line per row.
 * At the end it posts the finish delegate with the row count, the rows-per-second rate and any
 * error text. Progress and finish callbacks are queued with BeginInvoke, so they run on the
 * dispatcher's thread. The Cancel flag is checked between rows; it stops the loop and suppresses
 * the finish callback.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.IO;
using System.Windows.Threading;

namespace AdHocQ.SendResultsExport
{
    public class DelegatedExporter
    {
        private Dispatcher myDispatcher;
        private MiddleHandler myMiddleDelegate;
        private FinishHandler myFinishDelegate;

        private string myConnectionType;
        private string myConnectionString;
        private string mySql;
        private TextWriter myTextWriter;

        private DateTime myStart;
        private DateTime myLastUpdate;
        private int myRows;
        private int myRate;

        public DelegatedExporter(Dispatcher dispatcher, MiddleHandler middleDelegate, FinishHandler finishDelegate, string connectionType, string connectionString, string sql, TextWriter textWriter)
        {
            myDispatcher = dispatcher;
            myMiddleDelegate = middleDelegate;
            myFinishDelegate = finishDelegate;
            myConnectionType = connectionType;
            myConnectionString = connectionString;
            mySql = sql;
            myTextWriter = textWriter;
        }

        /// <summary>
        /// The row loops read this after each Read, so setting it stops the export at the next row,
        /// and the row already read is not written.
        /// </summary>
        public bool Cancel { get; set; }

        public void Start()
        {
            InitialiseStatistics();

            // Stays empty on success, so the finish callback then gets an empty error string. Only
            // the exception types caught below become messages; any other exception leaves Start
            // without calling the finish delegate.
            string error = string.Empty;
            try
            {
                if (myConnectionType == Connection.OleDB)
                {
                    ExportOleDb();
                }
                else if (myConnectionType == Connection.Odbc)
                {
                    ExportOdbc();
                }
                else
                {
                    error = "Unrecognised connection type: " + myConnectionType;
                }
            }
            catch (System.Runtime.InteropServices.ExternalException ex)
            {
                error = ex.Message;
            }
            catch (ArgumentException ex)
            {
                error = ex.Message;
            }
            catch (FormatException ex)
            {
                error = ex.Message;
            }
            catch (InvalidOperationException ex)
            {
                error = ex.Message;
            }
            catch (IOException ex)
            {
                error = ex.Message;
            }

            // A cancelled export posts no finish callback, so on cancel the caller has to handle
            // completion itself.
            if (!Cancel)
            {
                myDispatcher.BeginInvoke(myFinishDelegate, myRows, myRate, error);
            }
        }

        /// <summary>
        /// Writes one column name per schema row, separated by commas with a newline after the
        /// last. It returns the count so the caller can size each row's value array.
        /// </summary>
        private static int WriteHeader(TextWriter writer, DataTable schemaTable)
        {
            int fieldCount = schemaTable.Rows.Count;
            for (int i = 0; i < fieldCount; i++)
            {
                DataRow schemaRow = schemaTable.Rows[i];
                string columnName = (string)schemaRow["ColumnName"];

                if (i < fieldCount - 1)
                {
                    Csv.WriteItemAndComma(writer, columnName);
                }
                else
                {
                    Csv.WriteItemAndNewLine(writer, columnName);
                }
            }
            return fieldCount;
        }

        /// <summary>
        /// An empty values array writes nothing, not even a newline.
        /// </summary>
        private static void WriteRow(TextWriter writer, object[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                object value = values[i];

                if (i < values.Length - 1)
                {
                    Csv.WriteItemAndComma(writer, value);
                }
                else
                {
                    Csv.WriteItemAndNewLine(writer, value);
                }
            }
        }

        private void ExportOleDb()
        {
            using (OleDbConnection con = new OleDbConnection(myConnectionString))
            {
                con.Open();

                using (OleDbCommand cmd = new OleDbCommand(mySql, con))
                {
                    using (OleDbDataReader oleDbDataReader = cmd.ExecuteReader())
                    {
                        int fieldCount = 0;
                        while (oleDbDataReader.Read() && !Cancel)
                        {
                            // The header is written only when the first row arrives, so a query
                            // that returns no rows produces no output at all.
                            if (myRows == 0)
                            {
                                fieldCount = WriteHeader(myTextWriter, oleDbDataReader.GetSchemaTable());
                            }

                            object[] values = new object[fieldCount];
                            oleDbDataReader.GetValues(values);
                            WriteRow(myTextWriter, values);

                            UpdateStatistics();
                        }
                        // Flushes the writer but doesn't close or dispose it; the writer passed in
                        // stays open for the caller.
                        myTextWriter.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same flow as ExportOleDb, using the ODBC provider types.
        /// </summary>
        private void ExportOdbc()
        {
            using (OdbcConnection con = new OdbcConnection(myConnectionString))
            {
                con.Open();

                using (OdbcCommand cmd = new OdbcCommand(mySql, con))
                {
                    using (OdbcDataReader odbcDataReader = cmd.ExecuteReader())
                    {
                        int fieldCount = 0;
                        while (odbcDataReader.Read() && !Cancel)
                        {
                            if (myRows == 0)
                            {
                                fieldCount = WriteHeader(myTextWriter, odbcDataReader.GetSchemaTable());
                            }

                            object[] values = new object[fieldCount];
                            odbcDataReader.GetValues(values);
                            WriteRow(myTextWriter, values);

                            UpdateStatistics();
                        }
                        myTextWriter.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Resets the row count and the clock before each export; myRate keeps its old value until
        /// the first row is counted.
        /// </summary>
        private void InitialiseStatistics()
        {
            myRows = 0;
            myStart = DateTime.Now;
            myLastUpdate = myStart;
        }

        private void UpdateStatistics()
        {
            myRows++;

            DateTime now = DateTime.Now;

            double elapsed;
            double sinceLastUpdate;

            TimeSpan diff = now.Subtract(myStart);
            elapsed = diff.TotalSeconds;
            // Avoids dividing by zero when the first rows arrive within the clock's resolution;
            // for example, 1 row at 0 seconds gives a rate of 1000.
            if (elapsed == 0)
            {
                elapsed = 0.001;
            }
            // The rate is truncated, not rounded: 500 rows after 2.5 seconds gives 200, and 7 rows
            // after 2 seconds gives 3.
            myRate = (int)(myRows / elapsed);

            sinceLastUpdate = now.Subtract(myLastUpdate).TotalSeconds;
            // Sends at most one progress callback per tenth of a second, so a fast export doesn't
            // queue one callback per row on the dispatcher.
            if (sinceLastUpdate >= 0.1)
            {
                myLastUpdate = now;
                myDispatcher.BeginInvoke(myMiddleDelegate, myRows, myRate);
            }
        }
    }
}
