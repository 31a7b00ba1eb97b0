using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AdHocQ.GetResults;

namespace AdHocQ.Tests
{
    /// <summary>
    /// The test database that run-tests.sh starts, as named in test-database.conf, and a reader of
    /// its results driven the way the Results page drives it.
    /// </summary>
    public static class TestDatabase
    {
        private static readonly Dictionary<string, string> Settings = ReadSettings();

        public static string Dsn { get { return Settings["DSN"]; } }

        public static string UserName { get { return Settings["DB_USER"]; } }

        public static string Password { get { return Settings["DB_PASSWORD"]; } }

        /// <summary>
        /// Set up as UserControlAskConnection.StartTestConnection sets it for an ODBC DSN.
        /// </summary>
        public static Connection Connection(string password)
        {
            Connection connection = new Connection();
            connection.ConnectionType = "ODBC";
            connection.DatabaseType = "MySQL";
            connection.DataSource = Dsn;
            connection.UserName = UserName;
            connection.Password = password;
            return connection;
        }

        /// <summary>
        /// Starts the reader on its own thread, then asks for each page in turn as the Results page
        /// does (RowStart and PageSize, then Interrupt), waiting a bounded time for each page's rows
        /// or an error.
        /// </summary>
        public static Results Read(string sql, ReadOnlyCollection<SelectExpression> selectExpressions,
                                   int pageSize, params int[] expectedRowsPerPage)
        {
            return Read(Connection(Password), sql, selectExpressions, pageSize, expectedRowsPerPage);
        }

        public static Results Read(Connection connection, string sql, ReadOnlyCollection<SelectExpression> selectExpressions,
                                   int pageSize, params int[] expectedRowsPerPage)
        {
            Results results = new Results();
            using (ThreadedReader reader = new ThreadedReader(null, null, connection.ConnectionType, connection.ConnectionStringTruePassword(),
                                                              sql, selectExpressions, 0, pageSize))
            {
                Thread thread = new Thread(new ThreadStart(reader.Start));
                thread.Start();
                try
                {
                    for (int page = 0; page < expectedRowsPerPage.Length; page++)
                    {
                        reader.RowStart = page * pageSize;
                        reader.PageSize = pageSize;
                        thread.Interrupt();
                        Stopwatch watch = Stopwatch.StartNew();
                        while (reader.CurrentPage().Count < expectedRowsPerPage[page] && string.IsNullOrEmpty(reader.ErrorMessage)
                               && watch.Elapsed < TimeSpan.FromSeconds(30))
                        {
                            Thread.Sleep(50);
                        }
                        results.Pages.Add(reader.CurrentPage());
                    }
                    results.ErrorMessage = reader.ErrorMessage;
                    if (reader.Cache != null && reader.Cache.Tables.Count > 0)
                    {
                        foreach (DataColumn column in reader.Cache.Tables[0].Columns)
                        {
                            results.ColumnNames.Add(column.ColumnName);
                        }
                    }
                }
                finally
                {
                    thread.Abort();
                }
            }
            return results;
        }

        /// <summary>
        /// What one read gave: each page's rows, the column names (the row number column first) and
        /// the reader's error message.
        /// </summary>
        public sealed class Results
        {
            public readonly List<ObservableCollection<StringCollection>> Pages = new List<ObservableCollection<StringCollection>>();
            public readonly List<string> ColumnNames = new List<string>();
            public string ErrorMessage;
        }

        private static Dictionary<string, string> ReadSettings()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-database.conf")))
            {
                int equals = line.IndexOf('=');
                if (!line.StartsWith("#", StringComparison.Ordinal) && equals > 0)
                {
                    settings[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            }
            return settings;
        }
    }
}
