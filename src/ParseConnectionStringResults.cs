namespace AdHocQ
{
    /// <summary>
    /// Holds the results of breaking a connection string into its parts
    /// </summary>
    public class ParseConnectionStringResults
    {
        /// <summary>
        /// Construct a results object
        /// </summary>
        /// <param name="theConnectionType">-e.g. SQL or OLEDB</param>
        /// <param name="theConnectionString">-e.g. Data Source= etc</param>
        /// <param name="theDatabaseType">-SQL Server, MySQL, Oracle, unknown</param>
        /// <param name="theDataSource">-datasource or server</param>
        /// <param name="theCatalog">-database name</param>
        /// <param name="theUserName">-user name</param>
        public ParseConnectionStringResults(string theConnectionType, string theConnectionString, string theDatabaseType, string theDataSource, string theCatalog, string theUserName)
        {
            // A plain holder for the parts of a connection string; it does no parsing or checking
            // itself.
            this.ConnectionType = theConnectionType;
            this.ConnectionString = theConnectionString;
            this.DatabaseType = theDatabaseType;
            this.DataSource = theDataSource;
            this.Catalog = theCatalog;
            this.UserName = theUserName;
        }

        /// <summary>
        /// Gets or sets ConnectionType -e.g. SQL or OLEDB
        /// </summary>
        public string ConnectionType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets ConnectionString -e.g. Data Source= etc
        /// </summary>
        public string ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets DatabaseType -e.g. SQL Server, MySQL, Oracle, unknown
        /// </summary>
        public string DatabaseType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets DataSource -usually server or -usually DataSource
        /// </summary>
        public string DataSource
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Catalog -usually database name or -usually Initial Catalog
        /// </summary>
        public string Catalog
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets User Name ---usually User Name or User ID
        /// </summary>
        public string UserName
        {
            get;
            set;
        }
    }
}
