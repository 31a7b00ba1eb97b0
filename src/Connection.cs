/*
 * Holds the settings for one database connection and sends its database work to either the OLE DB
 * or the ODBC helper, depending on ConnectionType. The type strings double as display values and
 * as the lists the setters check against. Connection strings are built from the properties on
 * demand in three forms: one with the real password for connecting, one with a fixed mask in its
 * place, and a prefixed storable form built without a password. ParseStorableConnectionString
 * splits the storable form back by its prefix. Static helpers quote identifiers per database type
 * and split dotted schema.table.column names, and column types are fetched once per schema-table
 * and cached on the instance.
 */
namespace AdHocQ
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class Connection
    {
        public const string ConnectionOk = "Connection okay.";

        // Supported connection types
        public const string Odbc = "ODBC";
        public const string OleDB = "OLE DB";

        // Supported database types
        public const string MSAccess2000 = "MS Access (2000-2003)";
        public const string MSAccess2007 = "MS Access (2007)";
        public const string MySql = "MySQL";
        public const string Oracle = "Oracle";
        public const string SqlServer = "SQL Server";
        public const string SqlServerCompact = "SQL Server Compact Edition";
        public const string SqlServerExpress = "SQL Server Express";

        /// <summary>
        /// Backing lists for the read-only ConnectionTypes and DatabaseTypes properties. Their
        /// contents decide what the setters accept, and the first database entry is the
        /// constructor's default, so reordering this list changes that default.
        /// </summary>
        private static readonly List<string> MyConnectionTypes = new List<string>() { Odbc, OleDB };

        private static readonly List<string> MyDatabaseTypes = new List<string>() { MSAccess2000, MSAccess2007, MySql, Oracle, SqlServer, SqlServerCompact, SqlServerExpress };

        private string myConnectionType;
        private string myDatabaseType;

        /// <summary>
        /// ConnectionStringDummyPassword passes this in place of Password, so the string it builds
        /// carries this mask instead of the real password.
        /// </summary>
        private const string DummyPassword = "******";
        /// <summary>
        /// StorableConnectionString writes these prefixes before a colon, and
        /// ParseStorableConnectionString matches them case-sensitively to pick the parser.
        /// </summary>
        private const string StorablePrefixOdbc = "odbc";
        private const string StorablePrefixOleDb = "oledb";

        /// <summary>
        /// Column types per schema-table, filled lazily by ColumnTypes(SelectedTable) under a lock
        /// on this dictionary. Nothing in this class removes entries, and the key holds only the
        /// schema-table, so changing DataSource, Catalog or the types afterwards still returns the
        /// columns cached earlier.
        /// </summary>
        private Dictionary<SchemaTable, Dictionary<string, ColumnType>> myCacheSchemaTableColumnTypes;

        /// <summary>
        /// ConnectionType is left unset (null). Until it is assigned, the connection-string, schema
        /// and column methods take the ODBC branch, while TestConnection() returns the
        /// unrecognized-type message. DatabaseType is assigned through its setter and so starts as
        /// the first DatabaseTypes entry.
        /// </summary>
        public Connection()
        {
            this.DatabaseType = DatabaseTypes[0];
            this.DataSource = string.Empty;
            this.Catalog = string.Empty;
            this.UserName = string.Empty;
            this.Password = string.Empty;

            this.myCacheSchemaTableColumnTypes = new Dictionary<SchemaTable, Dictionary<string, ColumnType>>();
        }

        /// <summary>
        /// Each call returns a new read-only wrapper over the static list, so callers cannot add or
        /// remove types.
        /// </summary>
        public static ReadOnlyCollection<string> ConnectionTypes
        {
            get
            {
                return MyConnectionTypes.AsReadOnly();
            }
        }

        public static ReadOnlyCollection<string> DatabaseTypes
        {
            get
            {
                return MyDatabaseTypes.AsReadOnly();
            }
        }

        public string ConnectionType
        {
            get
            {
                return this.myConnectionType;
            }

            // The value must match an entry of ConnectionTypes exactly and case-sensitively. Any
            // other value, including null, throws and leaves the previous value in place.
            set
            {
                if (!new List<string>(ConnectionTypes).Contains(value))
                {
                    throw new ArgumentOutOfRangeException("Unexpected connection type: " + value);
                }

                this.myConnectionType = value;
            }
        }

        public string DatabaseType
        {
            get
            {
                return this.myDatabaseType;
            }

            // Same validation as ConnectionType, against DatabaseTypes: "SQL Server" is accepted,
            // but "sql server" throws.
            set
            {
                if (!new List<string>(DatabaseTypes).Contains(value))
                {
                    throw new ArgumentOutOfRangeException("Unexpected database type: " + value);
                }

                this.myDatabaseType = value;
            }
        }

        public string Catalog { get; set; }

        public string DataSource { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        // return connection type, connection string [true password]
        public static ParseConnectionStringResults ParseStorableConnectionString(string storableConnectionString)
        {
            // Split always yields at least one element, so split[0] is the text before the first
            // colon, or the whole string when there is no colon. For "odbc:DSN=x" the prefix
            // matches and Substring(5) passes "DSN=x" to the ODBC parser. Text without a
            // recognized prefix, including an upper-case "ODBC:...", goes unchanged to the OLE DB
            // parser.
            string[] split = storableConnectionString.Split(':');
            if (split.Length > 0 && split[0].Equals(StorablePrefixOdbc))
            {
                return OdbcConnectivity.ParseStorableConnectionString(storableConnectionString.Substring(StorablePrefixOdbc.Length + 1));
            }
            else if (split.Length > 0 && split[0].Equals(StorablePrefixOleDb))
            {
                return OleDBConnectivity.ParseStorableConnectionString(storableConnectionString.Substring(StorablePrefixOleDb.Length + 1));
            }
            else
            {
                return OleDBConnectivity.ParseStorableConnectionString(storableConnectionString);
            }
        }

        // quote if it contains any spaces
        public static string SpaceQuote(string databaseType, string item)
        {
            // Only a space triggers quoting, and other characters pass through as they are. For
            // example, "my table" becomes `my table` for MySQL and [my table] for SQL Server.
            // Quote characters already inside item are not escaped.
            if (!item.Contains(" "))
            {
                return item;
            }

            return Connection.StartQuote(databaseType) + item + Connection.EndQuote(databaseType);
        }

        // quote if it contains any spaces
        public static string SpaceQuotedSchemaTable(string databaseType, SchemaTable schemaTable)
        {
            // A null or empty schema yields only the table, so ("", "Order Details") on SQL Server
            // gives [Order Details]. Otherwise each part is quoted on its own and the two are
            // joined with a dot, giving dbo.[Order Details].
            if (string.IsNullOrEmpty(schemaTable.Schema))
            {
                return SpaceQuote(databaseType, schemaTable.Table);
            }

            return AdHocQ.Connection.SpaceQuote(databaseType, schemaTable.Schema) + "." + SpaceQuote(databaseType, schemaTable.Table);
        }

        // return schema, table, column
        public static ParseSchemaTableColumnResults ParseSchemaTableColumn(string databaseType, string schemaTableColumn)
        {
            string schema = string.Empty;
            string table = string.Empty;
            string column = string.Empty;

            // Null input returns three empty strings rather than throwing. Every other input must
            // split into exactly two or three parts.
            if (schemaTableColumn == null)
            {
                return new ParseSchemaTableColumnResults(schema, table, column);
            }

            List<string> parts = new List<string>();
            string remainingSchemaTable = schemaTableColumn;
            // Each pass takes one part off the front. A part that starts with the opening quote
            // runs to the first closing quote, so dots inside quotes stay in the name; any other
            // part runs to the next dot. For SQL Server, "[my.schema].t.c" yields my.schema, t and
            // c.
            while (remainingSchemaTable.Length > 0)
            {
                // An opening quote with no closing quote after it is not treated as quoting. Such
                // a segment falls through to the dot split and keeps its quote character.
                if (remainingSchemaTable[0] == StartQuote(databaseType) && remainingSchemaTable.Substring(1).Contains(string.Empty + EndQuote(databaseType)))
                {
                    int index = remainingSchemaTable.IndexOf(EndQuote(databaseType), 1);
                    parts.Add(remainingSchemaTable.Substring(1, index - 1));
                    // Removes everything up to and including the closing quote: for
                    // "[my.schema].t.c" the closing bracket is at index 10, so 11 characters go
                    // and ".t.c" remains.
                    remainingSchemaTable = remainingSchemaTable.Remove(0, index + 1);
                    if (remainingSchemaTable.StartsWith(".", StringComparison.Ordinal))
                    {
                        // skip the dot that follows the quoted part.
                        remainingSchemaTable = remainingSchemaTable.Remove(0, 1);
                    }
                }
                else if (remainingSchemaTable.Contains("."))
                {
                    int index = remainingSchemaTable.IndexOf('.');
                    parts.Add(remainingSchemaTable.Substring(0, index));
                    remainingSchemaTable = remainingSchemaTable.Remove(0, index + 1);
                }
                else
                {
                    parts.Add(remainingSchemaTable);
                    remainingSchemaTable = string.Empty;
                }

                // The check runs inside the loop, so input with four or more parts stops as soon
                // as the fourth part is read.
                if (parts.Count > 3)
                {
                    throw new ArgumentOutOfRangeException("Can not interpret: " + schemaTableColumn);
                }
            }

            // Three parts map to schema, table and column, and two parts to table and column with
            // an empty schema. One part (a bare column name) or zero parts (an empty string, which
            // never enters the loop) throw.
            if (parts.Count == 3)
            {
                schema = parts[0];
                table = parts[1];
                column = parts[2];
                return new ParseSchemaTableColumnResults(schema, table, column);
            }
            else if (parts.Count == 2)
            {
                schema = string.Empty;
                table = parts[0];
                column = parts[1];
                return new ParseSchemaTableColumnResults(schema, table, column);
            }
            else
            {
                throw new ArgumentOutOfRangeException("Can not interpret: " + schemaTableColumn);
            }
        }

        /// <summary>
        /// Splits the storable form into connection type and connection string, then dispatches
        /// through the overload below.
        /// </summary>
        public static string TestConnection(string storableConnectionString)
        {
            ParseConnectionStringResults parts = ParseStorableConnectionString(storableConnectionString);
            return TestConnection(parts.ConnectionType, parts.ConnectionString);
        }

        /// <summary>
        /// Dispatch is on the exact type string. An unknown or null type returns a message string
        /// instead of throwing.
        /// </summary>
        public static string TestConnection(string connectionType, string connectionString)
        {
            if (connectionType == OleDB)
            {
                return OleDBConnectivity.TestConnection(connectionString);
            }
            else if (connectionType == Odbc)
            {
                return OdbcConnectivity.TestConnection(connectionString);
            }
            else
            {
                return "Unrecognized connection type";
            }
        }

        // this only works for connection type 'ODBC' but any database type.
        public static ReadOnlyCollection<string> OdbcDataSourceNames()
        {
            return OdbcConnectivity.DataSourceNames();
        }

        public string BracketedJoin(string item)
        {
            return StartJoinBracket() + item + EndJoinBracket();
        }

        /// <summary>
        /// Any ConnectionType other than OleDB, including an unset one, builds an ODBC string, and
        /// the ODBC builder takes no Catalog.
        /// </summary>
        public string ConnectionStringTruePassword()
        {
            if (this.ConnectionType == OleDB)
            {
                return OleDBConnectivity.CreateConnectionString(this.DatabaseType, this.DataSource, this.Catalog, this.UserName, this.Password);
            }
            else
            {
                return OdbcConnectivity.CreateConnectionString(this.DatabaseType, this.DataSource, this.UserName, this.Password);
            }
        }

        /// <summary>
        /// Built from the same arguments as ConnectionStringTruePassword except that the mask
        /// replaces Password.
        /// </summary>
        public string ConnectionStringDummyPassword()
        {
            if (this.ConnectionType == OleDB)
            {
                return OleDBConnectivity.CreateConnectionString(this.DatabaseType, this.DataSource, this.Catalog, this.UserName, DummyPassword);
            }
            else
            {
                return OdbcConnectivity.CreateConnectionString(this.DatabaseType, this.DataSource, this.UserName, DummyPassword);
            }
        }

        /// <summary>
        /// The prefix and a colon are followed by the helper's text, and neither helper receives
        /// the password. ParseStorableConnectionString relies on this prefix to choose the parser
        /// when the string is read back.
        /// </summary>
        public string StorableConnectionString()
        {
            if (this.ConnectionType == OleDB)
            {
                return StorablePrefixOleDb + ":" + OleDBConnectivity.StorableConnectionString(this.DatabaseType, this.DataSource, this.Catalog, this.UserName);
            }
            else
            {
                return StorablePrefixOdbc + ":" + OdbcConnectivity.StorableConnectionString(this.DatabaseType, this.DataSource, this.UserName);
            }
        }

        /// <summary>
        /// Uses the real-password string. While ConnectionType is unset, this returns the
        /// unrecognized-type message.
        /// </summary>
        public string TestConnection()
        {
            return TestConnection(this.ConnectionType, this.ConnectionStringTruePassword());
        }

        /// <summary>
        /// Queries the database on every call, because table lists are not cached the way column
        /// types are.
        /// </summary>
        public ReadOnlyCollection<SchemaTable> SchemaTables()
        {
            if (this.ConnectionType == OleDB)
            {
                return OleDBConnectivity.SchemaTables(this.ConnectionStringTruePassword());
            }
            else
            {
                return OdbcConnectivity.SchemaTables(this.ConnectionStringTruePassword());
            }
        }

        /// <summary>
        /// Merges the per-table results into one dictionary. Add throws if a key from one table
        /// equals a key already added from an earlier table.
        /// </summary>
        public Dictionary<QualifiedColumn, ColumnType> ColumnTypes(ReadOnlyCollection<SelectedTable> selectedTables)
        {
            Dictionary<QualifiedColumn, ColumnType> result = new Dictionary<QualifiedColumn, ColumnType>();

            foreach (SelectedTable selectedTable in selectedTables)
            {
                Dictionary<QualifiedColumn, ColumnType> columnTypesForTable = this.ColumnTypes(selectedTable);
                foreach (QualifiedColumn column in columnTypesForTable.Keys)
                {
                    result.Add(column, columnTypesForTable[column]);
                }
            }

            return result;
        }

        public Dictionary<QualifiedColumn, ColumnType> ColumnTypes(SelectedTable selectedTable)
        {
            Dictionary<string, ColumnType> bareColumns;

            Dictionary<QualifiedColumn, ColumnType> result = new Dictionary<QualifiedColumn, ColumnType>();

            // The lock covers both the lookup and the database fetch, so concurrent callers on one
            // instance wait instead of fetching the same table twice. A fetch that throws adds
            // nothing, and the next call tries the fetch again.
            lock (this.myCacheSchemaTableColumnTypes)
            {
                if (!this.myCacheSchemaTableColumnTypes.ContainsKey(selectedTable.SchemaTable))
                {
                    if (this.ConnectionType == OleDB)
                    {
                        bareColumns = OleDBConnectivity.BareColumnTypes(this.DatabaseType, selectedTable.SchemaTable, this.ConnectionStringTruePassword());
                    }
                    else
                    {
                        bareColumns = OdbcConnectivity.BareColumnTypes(this.DatabaseType, selectedTable.SchemaTable, this.ConnectionStringTruePassword());
                    }

                    this.myCacheSchemaTableColumnTypes.Add(selectedTable.SchemaTable, bareColumns);
                }

                bareColumns = this.myCacheSchemaTableColumnTypes[selectedTable.SchemaTable];
            }

            // Keys use the space-quoted table alias rather than the schema-table. The same table
            // selected under aliases a and b therefore shares one cache entry but yields keys for
            // both a and b. Column names are not quoted here.
            foreach (string column in bareColumns.Keys)
            {
                QualifiedColumn qualifiedColumn = new QualifiedColumn(SpaceQuote(this.DatabaseType, selectedTable.TableAlias), column);
                ColumnType columnType = bareColumns[column];
                result.Add(qualifiedColumn, columnType);
            }

            return result;
        }

        //                     reference: http://en.wikipedia.org/wiki/Quotation_mark
        private static char StartQuote(string databaseType)
        {
            // MS Access and all SQL Server variants use square brackets, MySQL uses backticks, and
            // Oracle and any unrecognized type use double quotes.
            if (databaseType == MSAccess2000 ||
                databaseType == MSAccess2007 ||
                databaseType == SqlServer ||
                databaseType == SqlServerCompact ||
                databaseType == SqlServerExpress)
            {
                return '[';
            }
            else if (databaseType == MySql)
            {
                return '`';
            }
            else if (databaseType == Oracle)
            {
                return '"';
            }
            else
            {
                return '"';
            }
        }

        private static char EndQuote(string databaseType)
        {
            // Only brackets have a separate closing character. A backtick or a double quote also
            // closes with the same character.
            if (StartQuote(databaseType) == '[')
            {
                return ']';
            }

            return StartQuote(databaseType);
        }

        /// <summary>
        /// Only SQL Server Compact gets no parentheses, so "a JOIN b" stays bare there and becomes
        /// "(a JOIN b)" for every other type.
        /// </summary>
        private string StartJoinBracket()
        {
            if (this.DatabaseType == SqlServerCompact)
            {
                return string.Empty;
            }

            return "(";
        }

        private string EndJoinBracket()
        {
            // Derived from StartJoinBracket so that the pair stays matched if the Compact rule
            // changes.
            if (this.StartJoinBracket().Equals("("))
            {
                return ")";
            }

            return string.Empty;
        }
    }
}
