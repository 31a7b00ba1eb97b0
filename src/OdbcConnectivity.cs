using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Odbc;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace AdHocQ
{
    /// <summary>
    /// Connectivity to ODBC data sources (Access, SQL Server, etc.).
    /// </summary>
    static public class OdbcConnectivity
    {
        /// <summary>
        /// Delay in milliseconds before each Open call; zero means no pause, since Thread.Sleep(0)
        /// only yields the rest of the time slice.
        /// </summary>
        private const int Sleep = 0;

        /// <summary>
        /// Create a connection string that contains database information from which we can re-create the connection string.
        /// </summary>
        /// <param name="databaseType">Database type, such as "SQL Server".</param>
        /// <param name="dataSourceName">The data source name.</param>
        /// <param name="userName">The user name.</param>
        /// <returns>A connection string that contains database information from which we can re-create the connection string.</returns>
        static public string StorableConnectionString(string databaseType, string dataSourceName, string userName)
        {
            // The DbType token is put first so ParseStorableConnectionString can recover the type.
            // The password is passed as null, so no Pwd token is ever stored.
            return @"DbType=" + databaseType + ";" + CreateConnectionString(databaseType, dataSourceName, userName, null);
        }

        /// <summary>
        /// Create a connection string for a database to which we can connect.
        /// </summary>
        /// <param name="databaseType">The kind of database.</param>
        /// <param name="dataSourceName">Data source name (e.g. server name).</param>
        /// <param name="userName">User name (not needed for Access).</param>
        /// <param name="password">Password (not needed for Access).</param>
        /// <returns>A database connection string, if the database type is known, or "No connection string".</returns>
        /// <remarks>Must not include Sleep code because called before user has had chance to cancel by closing dialog.</remarks>
        static public string CreateConnectionString(string databaseType, string dataSourceName, string userName, string password)
        {
            // Every comparison is exact and case-sensitive, so a type name that differs only in
            // case or spacing falls through to "No connection string".
            if (databaseType == Connection.MSAccess2000)
            {
                // File-based types such as Access and Compact Edition get only a Dsn token, and
                // the user name and password are dropped.
                return MakeConnectionString(dataSourceName, null, null);
            }
            else if (databaseType == Connection.MSAccess2007)
            {
                return MakeConnectionString(dataSourceName, null, null);
            }
            else if (databaseType == Connection.MySql)
            {
                return MakeConnectionString(dataSourceName, userName, password);
            }
            else if (databaseType == Connection.Oracle)
            {
                return MakeConnectionString(dataSourceName, userName, password);
            }
            else if (databaseType == Connection.SqlServer)
            {
                return MakeConnectionString(dataSourceName, userName, password);
            }
            else if (databaseType == Connection.SqlServerCompact)
            {
                return MakeConnectionString(dataSourceName, null, null);
            }
            else if (databaseType == Connection.SqlServerExpress)
            {
                return MakeConnectionString(dataSourceName, userName, password);
            }
            else
            {
                // This is a marker, not a usable connection string. Passing it to OdbcConnection
                // fails, and TestConnection reports that failure as an error.
                return "No connection string";
            }
        }

        /// <summary>
        /// Parse a storable data source string (the response to the StorableConnectionString method) into its
        /// database type, data source name and user name.
        /// </summary>
        /// <param name="storableConnectionString">A storable connection string (the response to the StorableConnectionString method).</param>
        static public ParseConnectionStringResults ParseStorableConnectionString(string storableConnectionString)
        {
            string databaseType = string.Empty;
            string dataSourceName = string.Empty;
            string userName = string.Empty;
            // Values are not quoted or escaped, so a value containing ';' is cut short here.
            string[] connectionTokens = storableConnectionString.Split(';');
            for (int i = 0; i < connectionTokens.Length; i++)
            {
                if (connectionTokens[i].StartsWith("DbType=", StringComparison.OrdinalIgnoreCase))
                {
                    // A value that contains '=' splits into more than two tokens and is ignored,
                    // leaving that field empty.
                    string[] tokens = connectionTokens[i].Split('=');
                    if (tokens.Length == 2)
                    {
                        databaseType = tokens[1];
                    }
                }
                else if (connectionTokens[i].StartsWith("Dsn=", StringComparison.OrdinalIgnoreCase))
                {
                    string[] tokens = connectionTokens[i].Split('=');
                    if (tokens.Length == 2)
                    {
                        dataSourceName = tokens[1];
                    }
                }
                else if (connectionTokens[i].StartsWith("Uid=", StringComparison.OrdinalIgnoreCase))
                {
                    string[] tokens = connectionTokens[i].Split('=');
                    if (tokens.Length == 2)
                    {
                        userName = tokens[1];
                    }
                }
            }

            // An ODBC connection names no catalog, so it always comes back empty.
            string catalog = string.Empty;
            return new ParseConnectionStringResults(Connection.Odbc, storableConnectionString, databaseType, dataSourceName, catalog, userName);
        }

        /// <summary>
        /// Return a string reporting the result (or possible error) from testing the parameters.
        /// </summary>
        /// <param name="connectionString">A possibly valid ODBC connection string.</param>
        /// <returns>The string that we should report as the result of the attempted connect.</returns>
        static public string TestConnection(string connectionString)
        {
            // The outer try also catches failures from the OdbcConnection constructor, such as a
            // badly formed string, which the inner catch around Open would not reach.
            try
            {
                using (OdbcConnection connection = new OdbcConnection(connectionString))
                {
                    try
                    {
                        Thread.Sleep(Sleep);
                        connection.Open();
                    }
                    catch (ExternalException exception)
                    {
                        return "Error: " + exception.Message;
                    }
                }

                return Connection.ConnectionOk;
            }
            catch (Exception exception)
            {
                return "Error: " + exception.Message;
            }
        }

        /// <summary>
        /// Names of the ODBC data sources.
        /// </summary>
        static public ReadOnlyCollection<string> DataSourceNames()
        {
            IntPtr environmentHandle = IntPtr.Zero;
            short callResult = 0;
            try
            {
                OdbcSqlAllocateHandleAnswer returnHandle = OdbcNativeMethods.OdbcSqlAllocateHandle(OdbcNativeMethods.SqlHandleEnvironment, IntPtr.Zero);
                callResult = returnHandle.CallResult;
                environmentHandle = returnHandle.OutputHandle;
                // On failure an empty list is returned; the finally block still frees any handle
                // that was set.
                if (callResult != OdbcNativeMethods.SqlSuccess && callResult != OdbcNativeMethods.SqlSuccessWithInfo)
                {
                    List<string> empty = new List<string>();
                    return empty.AsReadOnly();
                }

                callResult = OdbcNativeMethods.OdbcSqlSetEnvironmentAttribute(environmentHandle, OdbcNativeMethods.SqlAttributeOdbcVersion, (IntPtr)OdbcNativeMethods.SqlOVOdbc3, 0);
                if (callResult != OdbcNativeMethods.SqlSuccess && callResult != OdbcNativeMethods.SqlSuccessWithInfo)
                {
                    List<string> empty = new List<string>();
                    return empty.AsReadOnly();
                }

                short[] sqlDataSourceResult;
                // A name or description longer than these buffers comes back truncated. The call
                // still reports SqlSuccessWithInfo, so the shortened name is added to the list.
                System.Text.StringBuilder dataSourceName = new System.Text.StringBuilder(OdbcNativeMethods.MaxServerNameLength);
                System.Text.StringBuilder description = new System.Text.StringBuilder(128);
                List<string> dataSourceNames = new List<string>();

                // Fetch first, then fetch next.
                sqlDataSourceResult = OdbcNativeMethods.OdbcSqlDataSources(environmentHandle, OdbcNativeMethods.SqlFetchFirst, dataSourceName, (short)dataSourceName.Capacity, description, (short)description.Capacity);
                callResult = sqlDataSourceResult[0];
                // SqlNoData means there are no data sources, which leaves the list empty.
                // Any other error returns the names collected so far.
                if (callResult != OdbcNativeMethods.SqlSuccess && callResult != OdbcNativeMethods.SqlSuccessWithInfo && callResult != OdbcNativeMethods.SqlNoData)
                {
                    return dataSourceNames.AsReadOnly();
                }

                while (callResult == OdbcNativeMethods.SqlSuccess || callResult == OdbcNativeMethods.SqlSuccessWithInfo)
                {
                    dataSourceNames.Add(dataSourceName.ToString());
                    sqlDataSourceResult = OdbcNativeMethods.OdbcSqlDataSources(environmentHandle, OdbcNativeMethods.SqlFetchNext, dataSourceName, (short)dataSourceName.Capacity, description, (short)description.Capacity);
                    callResult = sqlDataSourceResult[0];
                    if (callResult != OdbcNativeMethods.SqlSuccess && callResult != OdbcNativeMethods.SqlSuccessWithInfo && callResult != OdbcNativeMethods.SqlNoData)
                    {
                        return dataSourceNames.AsReadOnly();
                    }
                }

                return dataSourceNames.AsReadOnly();
            }
            finally
            {
                // Freed only if the allocation produced a handle. The result of the free is not
                // checked.
                if (environmentHandle != IntPtr.Zero)
                {
                    callResult = OdbcNativeMethods.OdbcSqlFreeHandle(OdbcNativeMethods.SqlHandleEnvironment, environmentHandle);
                }
            }
        }

        /// <summary>
        /// Schema and names of the tables and views.
        /// </summary>
        static public ReadOnlyCollection<SchemaTable> SchemaTables(string connectionString)
        {
            List<SchemaTable> schemaTables = new List<SchemaTable>();

            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                Thread.Sleep(Sleep);
                connection.Open();

                DataTable dataTable = connection.GetSchema("Tables");
                for (int row = 0; row < dataTable.Rows.Count; ++row)
                {
                    // Columns 1 and 2 of the Tables and Views schema collections are the schema
                    // and the table name. A null schema becomes an empty string.
                    string schema = dataTable.Rows[row].ItemArray[1].ToString();
                    string table = dataTable.Rows[row].ItemArray[2].ToString();
                    schemaTables.Add(new SchemaTable(schema, table));
                }

                // Views are appended after tables, so a name can appear twice if a provider lists
                // it in both collections.
                dataTable = connection.GetSchema("Views");
                for (int row = 0; row < dataTable.Rows.Count; ++row)
                {
                    string schema = dataTable.Rows[row].ItemArray[1].ToString();
                    string table = dataTable.Rows[row].ItemArray[2].ToString();
                    schemaTables.Add(new SchemaTable(schema, table));
                }
            }

            return schemaTables.AsReadOnly();
        }

        /// <summary>
        /// Get a dictionary of column types.  There is a column for every column name in the database, in the dictionary is the column type.
        /// </summary>
        /// <param name="databaseType">type of database, e.g. "MS Access (2000-2003)"</param>
        /// <param name="schemaTable">schema and table identification</param>
        /// <param name="connectionString">the connection string</param>
        /// <returns>ODBC column names and types</returns>
        static public Dictionary<string, ColumnType> BareColumnTypes(string databaseType, SchemaTable schemaTable, string connectionString)
        {
            Dictionary<string, ColumnType> bareColumnTypes = new Dictionary<string, ColumnType>();

            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                List<string> columnNames = new List<string>();
                Thread.Sleep(Sleep);
                connection.Open();

                // GetSchema("Columns", ["{database}", "{owner}", "{table}"] )
                //     null database is any database
                //     null owner is any owner
                string owner = schemaTable.Schema;
                // An empty schema is turned into a null restriction, so the lookup matches any
                // owner instead of only an owner named "".
                if (string.IsNullOrEmpty(owner))
                {
                    owner = null;
                }

                DataTable dataTable = connection.GetSchema("Columns", new string[] { null, owner, schemaTable.Table });
                foreach (DataRow row in dataTable.Rows)
                {
                    string columnName = row["COLUMN_NAME"].ToString();
                    // The name is quoted here, so the keys of the returned dictionary are the
                    // quoted forms, not the raw column names.
                    columnName = Connection.SpaceQuote(databaseType, columnName);
                    columnNames.Add(columnName);
                }

                foreach (string columnName in columnNames)
                {
                    // WHERE 1=0 returns no rows, so the reader only supplies column metadata. The
                    // command and reader are disposed before the next column is probed.
                    using (OdbcCommand command = new OdbcCommand("SELECT " + columnName + " FROM " + Connection.SpaceQuotedSchemaTable(databaseType, schemaTable) + " WHERE 1=0", connection))
                    try
                    {
                        using (OdbcDataReader odbcDataReader = command.ExecuteReader(CommandBehavior.KeyInfo))
                        {
                            dataTable = odbcDataReader.GetSchemaTable();
                        }
                        foreach (DataRow row in dataTable.Rows)
                        {
                            // Index 3 is ColumnSize and index 5 is DataType in the reader's schema
                            // table. Any non-zero size gives Number by default, and the known .NET
                            // types below override it.
                            string columnSize = row[3].ToString();
                            string dataType = row[5].ToString();
                            ColumnType columnType = ColumnType.Character;
                            if (columnSize != "0")
                            {
                                columnType = ColumnType.Number;
                            }

                            if (dataType == "System.String")
                            {
                                columnType = ColumnType.Character;
                            }
                            else if (dataType == "System.Boolean")
                            {
                                columnType = ColumnType.Boolean;
                            }
                            else if (dataType == "System.DateTime")
                            {
                                columnType = ColumnType.DateTime;
                            }

                            // The first entry for a name wins, which matters if the schema table
                            // returns more than one row for a column.
                            if (!bareColumnTypes.ContainsKey(columnName))
                            {
                                bareColumnTypes.Add(columnName, columnType);
                            }
                        }
                    }
                    catch (OdbcException)
                    {
                        // A column whose query fails on the server is still listed and treated as
                        // Character.
                        if (!bareColumnTypes.ContainsKey(columnName))
                        {
                            bareColumnTypes.Add(columnName, ColumnType.Character);
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // Columns that the provider cannot describe are skipped.
                    }
                }
            }

            return bareColumnTypes;
        }

        static private string MakeConnectionString(string dsn, string userName, string password)
        {
            string connectionString = string.Empty;
            // A null argument leaves its token out entirely; an empty string still produces, for
            // example, "Uid=;".
            if (dsn != null)
            {
                connectionString = connectionString + @"Dsn=" + dsn + ";";
            }
            if (userName != null)
            {
                connectionString = connectionString + @"Uid=" + userName + ";";
            }
            if (password != null)
            {
                connectionString = connectionString + @"Pwd=" + password + ";";
            }
            return connectionString;
        }
    }
}
