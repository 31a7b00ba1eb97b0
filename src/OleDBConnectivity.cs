/*
 * Builds, parses and uses OLE DB connection strings for the supported database types, each of
 * which maps to one provider name. CreateConnectionString decides per type which keys to include
 * and hands them to MakeConnectionString, which appends only the non-null ones.
 * StorableConnectionString is the same call with the password left out, and
 * ParseStorableConnectionString maps such a string back to type, data source, catalog and user.
 * TestConnection, SchemaTables and BareColumnTypes each open their own connection from a string
 * and dispose it before returning, either testing it, listing tables and views, or probing column
 * types with queries that return no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Data.OleDb;
using System.Threading;

namespace AdHocQ
{
    public static class OleDBConnectivity
    {
        #region Type Provider Constants

        private const string MSAccess2000Provider = "Microsoft.Jet.OLEDB.4.0";
        private const string MSAccess2007Provider = "Microsoft.ACE.OLEDB.12.0";
        private const string MySqlProvider = "MySQLProv";
        private const string OracleProvider = "OraOLEDB.Oracle";
        private const string SqlServerProvider = "SQLOLEDB";
        private const string SqlServerCompactProvider = "Microsoft.SQLSERVER.CE.OLEDB.3.5";
        /// <summary>
        /// Differs from SqlServerProvider only in letter case. Parsing compares case-sensitively,
        /// so the case alone tells SQL Server Express apart from full SQL Server, and
        /// MakeConnectionString uses it to add the instance name.
        /// </summary>
        private const string SqlServerExpressProvider = "sqloledb";

        /// <summary>
        /// Passed to Thread.Sleep before each Open; with 0 the thread only gives up the rest of its
        /// current time slice.
        /// </summary>
        private const int Sleep = 0;

        #endregion

        #region Public Methods

        /// <summary>
        /// A null password makes MakeConnectionString omit the Password key, so the result can be
        /// kept without the secret; the user name is still written for the types that use it.
        /// </summary>
        public static string StorableConnectionString (string databaseType, string dataSource, string catalog, string userName)
        {
            return CreateConnectionString(databaseType, dataSource, catalog, userName, null);
        }


        /// <summary>
        /// The type is compared against the Connection constants, and catalog is used only by the
        /// two SQL Server types. An unknown type returns the text "No connection string", not null
        /// and not an exception.
        /// </summary>
        public static string CreateConnectionString(string databaseType, 
                                                    string dataSource,
                                                    string catalog,
                                                    string userName, 
                                                    string password)
        {
            // Both Access types and SQL Server Compact use only the data source; catalog, user
            // name and password are ignored.
            if (databaseType == Connection.MSAccess2000)
            {
                return MakeConnectionString(MSAccess2000Provider,
                                            dataSource,
                                            null,
                                            null,
                                            null,
                                            null,
                                            null);
            }
            if (databaseType == Connection.MSAccess2007)
            {
                return MakeConnectionString(MSAccess2007Provider,
                                            dataSource,
                                            null,
                                            null,
                                            null,
                                            null,
                                            null);
            }
            // MySql takes the data source and credentials but no catalog.
            if (databaseType == Connection.MySql)
            {
                return MakeConnectionString(MySqlProvider,
                                            dataSource,
                                            null,
                                            null,
                                            null,
                                            userName,
                                            password);
            }
            // With no user name, Oracle gets OSAuthent=1 instead of credentials, e.g.
            // "Provider=OraOLEDB.Oracle;Data Source=X;OSAuthent=1;".
            if (databaseType == Connection.Oracle)
            {
                return String.IsNullOrEmpty(userName) ? 
                    MakeConnectionString(OracleProvider, dataSource, null, "1", null, null, null) :
                    MakeConnectionString(OracleProvider, dataSource, null, null, null, userName, password);
            }
            if (databaseType == Connection.SqlServer)
            {
                // An empty user name selects Integrated Security=SSPI with no credentials;
                // otherwise User Id and Password are written.
                if (String.IsNullOrEmpty(userName))
                {
                    return MakeConnectionString(SqlServerProvider, 
                                                dataSource,
                                                catalog,
                                                null,
                                                "SSPI",
                                                null,
                                                null);
                }
                else
                {
                    return MakeConnectionString(SqlServerProvider,
                                                dataSource,
                                                catalog,
                                                null,
                                                null,
                                                userName,
                                                password);
                }
            }
            if (databaseType == Connection.SqlServerCompact)
            {
                return MakeConnectionString(SqlServerCompactProvider,
                                            dataSource,
                                            null,
                                            null,
                                            null,
                                            null,
                                            null);
            }
            // Same choice as SqlServer, but the lower-case provider makes MakeConnectionString
            // append the SQLEXPRESS instance to the data source.
            if (databaseType == Connection.SqlServerExpress)
            {
                if (String.IsNullOrEmpty(userName))
                {
                    return MakeConnectionString(SqlServerExpressProvider, 
                                                dataSource,
                                                catalog,
                                                null,
                                                "SSPI",
                                                null,
                                                null);
                }
                else
                {
                    return MakeConnectionString(SqlServerExpressProvider,
                                                dataSource,
                                                catalog,
                                                null,
                                                null,
                                                userName,
                                                password);
                }
            }
            return "No connection string";
        }


        /// <summary>
        /// Attempt to work out the database type from a connection string.
        /// </summary>
        /// <param name="storableConnectionString">The storable part of a connection string (without the user
        /// name and the password).</param>
        /// <returns>The parsed details; the database type is null if it cannot be worked out.</returns>
        public static ParseConnectionStringResults ParseStorableConnectionString (string storableConnectionString)
        {
            // databaseType stays null when no Provider token matches, while the other fields
            // default to empty strings.
            string databaseType = null;
            string dataSource = string.Empty;
            string catalog = string.Empty;
            string userName = string.Empty;

            // e.g. "Provider=MySQLProv;Data Source=127.0.0.1;"

            string[] connectionTokens = storableConnectionString.Split(new char[] { ';' });
            // Every ';'-separated token is tested against each key prefix, ignoring case. The
            // empty token after a trailing ';' matches nothing.
            for (int i = 0; i < connectionTokens.Length; i++)
            {
                if (connectionTokens[i].StartsWith("Provider=", StringComparison.OrdinalIgnoreCase))
                {
                    // Only a token that splits into exactly two parts is used, so a value
                    // containing '=' is skipped and the field keeps its default.
                    string[] tokens = connectionTokens[i].Split(new char[] { '=' });
                    if (tokens.Length == 2)
                    {
                        string provider = tokens[1];
                        // Provider names are matched case-sensitively: "SQLOLEDB" gives SqlServer
                        // and "sqloledb" gives SqlServerExpress. An unknown provider leaves the
                        // type null.
                        if (provider == MSAccess2000Provider)
                        {
                            databaseType = Connection.MSAccess2000;
                        }
                        else if (provider == MSAccess2007Provider)
                        {
                            databaseType = Connection.MSAccess2007;
                        }
                        else if (provider == MySqlProvider)
                        {
                            databaseType = Connection.MySql;
                        }
                        else if (provider == OracleProvider)
                        {
                            databaseType = Connection.Oracle;
                        }
                        else if (provider == SqlServerProvider)
                        {
                            databaseType = Connection.SqlServer;
                        }
                        else if (provider == SqlServerCompactProvider)
                        {
                            databaseType = Connection.SqlServerCompact;
                        }
                        else if (provider == SqlServerExpressProvider)
                        {
                            databaseType = Connection.SqlServerExpress;
                        }
                    }
                }

                if (connectionTokens[i].StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase))
                {
                    string[] tokens = connectionTokens[i].Split(new char[] { '=' });
                    if (tokens.Length == 2)
                    {
                        dataSource = tokens[1];
                        // The instance suffix is stripped only if the Provider token was read
                        // earlier in the string, as MakeConnectionString writes it, and only when
                        // there is exactly one backslash. For example, "Provider=sqloledb;Data
                        // Source=HOST\SQLEXPRESS;" gives the data source "HOST".
                        if (databaseType == Connection.SqlServerExpress)
                        {
                            string[] dataSourceParts = dataSource.Split(new string[] { "\\" },
                                                               StringSplitOptions.None);
                            if (dataSourceParts.Length == 2)
                            {
                                dataSource = dataSourceParts[0];
                            }
                        }
                    }
                }

                if (connectionTokens[i].StartsWith("Initial Catalog=", StringComparison.OrdinalIgnoreCase))
                {
                    string[] tokens = connectionTokens[i].Split(new char[] { '=' });
                    if (tokens.Length == 2)
                    {
                        catalog = tokens[1];
                    }
                }

                // Only the user name is read back; any Password token is ignored.
                if (connectionTokens[i].StartsWith("User Id=", StringComparison.OrdinalIgnoreCase))
                {
                    string[] tokens = connectionTokens[i].Split(new char[] { '=' });
                    if (tokens.Length == 2)
                    {
                        userName = tokens[1];
                    }
                }
            }
            return new ParseConnectionStringResults(Connection.OleDB, 
                                                    storableConnectionString,
                                                    databaseType,
                                                    dataSource,
                                                    catalog,
                                                    userName);
        }


        /// <summary>
        /// Returns Connection.ConnectionOk if Open succeeds and "Error: " plus the message
        /// otherwise. The inner catch handles provider errors from Open, and the outer catch
        /// handles anything else, such as the constructor rejecting a malformed string. The
        /// connection is disposed on both paths.
        /// </summary>
        public static string TestConnection (string connectionString)
        {
            try
            {
                using (OleDbConnection conn = new OleDbConnection(connectionString))
                {
                    try
                    {
                        Thread.Sleep(Sleep);
                        conn.Open();
                    }
                    catch (ExternalException ex)
                    {
                        return "Error: " + ex.Message;
                    }
                }
                return Connection.ConnectionOk;
            }
            catch (Exception ex)
            {
                return "Error: " + ex.Message;
            }
        }


        /// <summary>
        /// There is no catch, so connection or schema errors reach the caller. Tables are added
        /// first and views after them, in the order the provider returns the rows.
        /// </summary>
        public static ReadOnlyCollection<SchemaTable> SchemaTables (string connectionString)
        {
            List<SchemaTable> schemaTables = new List<SchemaTable>();
            using (OleDbConnection conn = new OleDbConnection(connectionString))
            {
                Thread.Sleep(Sleep);
                conn.Open();
                DataTable schemaTable;
                // The restriction array is catalog, schema, table and type, so only the type is
                // filtered. Row items 1 and 2 are the schema and table name columns of the OLE DB
                // tables rowset.
                schemaTable = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                for (int i = 0; i < schemaTable.Rows.Count; i++)
                {
                    string schema = schemaTable.Rows[i].ItemArray[1].ToString();
                    string table = schemaTable.Rows[i].ItemArray[2].ToString();
                    schemaTables.Add(new SchemaTable(schema, table));
                }
                schemaTable = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "VIEW" });
                for (int i = 0; i < schemaTable.Rows.Count; i++)
                {
                    string schema = schemaTable.Rows[i].ItemArray[1].ToString();
                    string table = schemaTable.Rows[i].ItemArray[2].ToString();
                    schemaTables.Add(new SchemaTable(schema, table));
                }
            }
            return schemaTables.AsReadOnly();
        }


        /// <summary>
        /// Returns a map from each space-quoted column name to a coarse type. The keys use the
        /// quoted form, so callers must look them up the same way.
        /// </summary>
        public static Dictionary<string, ColumnType> BareColumnTypes (string databaseType,
                                                                      SchemaTable schemaTable, 
                                                                      string connectionString)
        {
            Dictionary<string, ColumnType> columnTypes = new Dictionary<string, ColumnType>();
            using (OleDbConnection conn = new OleDbConnection(connectionString))
            {
                List<string> spaceQuotedColumnNames = new List<string>();
                Thread.Sleep(Sleep);
                conn.Open();
                string schema = schemaTable.Schema;
                // An empty schema becomes null, which means no schema restriction instead of
                // matching an empty schema name.
                if (String.IsNullOrEmpty(schema))
                {
                    schema = null;
                }
                DataTable dataTable;
                dataTable = conn.GetOleDbSchemaTable(
                    OleDbSchemaGuid.Columns,
                    new object[] { null, 
                                   schema, 
                                   schemaTable.Table, 
                                   null });
                foreach (DataRow row in dataTable.Rows)
                {
                    // Names are quoted with the same SpaceQuote rule used in the probe query, so
                    // the dictionary key and the query text agree.
                    string columnName = row["COLUMN_NAME"].ToString();
                    columnName = Connection.SpaceQuote(databaseType, columnName);
                    spaceQuotedColumnNames.Add(columnName);
                }
                // Names are collected first, then probed, so the schema DataTable is no longer
                // read when dataTable is reused below.
                foreach (string spaceQuotedColumnName in spaceQuotedColumnNames)
                {
                    // The command and reader are disposed before the next column is probed.
                    using (OleDbCommand command = new OleDbCommand(
                        "SELECT " + spaceQuotedColumnName +
                        " FROM " + Connection.SpaceQuotedSchemaTable(databaseType,schemaTable) + 
                        " WHERE 1=0", conn))
                    try
                    {
                        // The WHERE 1=0 query returns no rows, so only the reader's schema table
                        // is read, giving column metadata without fetching data.
                        using (OleDbDataReader reader = command.ExecuteReader(CommandBehavior.KeyInfo))
                        {
                            dataTable = reader.GetSchemaTable();
                        }
                        foreach (DataRow row in dataTable.Rows)
                        {
                            string columnSize = row[3].ToString();
                            string dataType = row[5].ToString();
                            // Rule: start as Character, become Number if item 3 is not "0", then
                            // let the .NET type name override. For example, System.Int32 with item
                            // 3 "10" gives Number, and System.Guid with "0" stays Character. A
                            // DBNull in item 3 gives "", which is not "0", so it counts as Number.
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
                            // If the schema table has several rows, only the first type found for
                            // the name is kept.
                            if (!columnTypes.ContainsKey(spaceQuotedColumnName))
                            {
                                columnTypes.Add(spaceQuotedColumnName, columnType);
                            }
                        }
                    }
                    // Uses the MS SQL Server Compact OLE DB, 
                    // which doesn't like the ExecuteReader(CommandBehavior.KeyInfo)
                    // statement.
                    catch (OleDbException)
                    {
                        // When the probe fails with a provider error, the column still appears,
                        // typed as Character.
                        if (!columnTypes.ContainsKey(spaceQuotedColumnName))
                        {
                            columnTypes.Add(spaceQuotedColumnName, ColumnType.Character);
                        }
                    }
                    catch (InvalidOperationException)
                    { 
                        // Ignore this error.
                    }
                }
            }
            // Columns whose probe threw InvalidOperationException are missing from the map.
            return columnTypes;

        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Keys are appended in a fixed order, each ending with ';', and only null arguments are
        /// skipped; an empty string still yields, for example, "User Id=;".
        /// </summary>
        private static string MakeConnectionString (string provider,
                                                    string dataSource,
                                                    string initialCatalog,
                                                    string operatingSystemAuthent,
                                                    string integratedSecurity,
                                                    string userName,
                                                    string password)
        {
            string connectionString = String.Empty;
            if (provider != null)
            {
                connectionString += "Provider=" + provider + ";";
            }
            if (dataSource != null)
            {
                // For example, "HOST" becomes "Data Source=HOST\SQLEXPRESS;". The comparison is
                // case-sensitive, so the upper-case SQL Server provider gets no suffix.
                if (provider == SqlServerExpressProvider)
                {
                    dataSource = dataSource + "\\SQLEXPRESS";
                }
                connectionString += "Data Source=" + dataSource + ";";
            }
            if (initialCatalog != null)
            {
                connectionString += "Initial Catalog=" + initialCatalog + ";";
            }
            if (operatingSystemAuthent != null)
            {
                connectionString += "OSAuthent=" + operatingSystemAuthent + ";";
            }
            if (integratedSecurity != null)
            {
                connectionString += "Integrated Security=" + integratedSecurity + ";";
            }
            if (userName != null)
            {
                connectionString += "User Id=" + userName + ";";
            }
            if (password != null)
            {
                connectionString += "Password=" + password + ";";
            }

            return connectionString;
        }
        #endregion
    }
}
