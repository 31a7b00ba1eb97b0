namespace AdHocQ
{
	/// <summary>
	/// Once GetStrippedColumnSchemaTable has processed a query a query string to remove a schema, table, and column,
	/// this class is the strippedResults
	/// </summary>
	public class ParseSchemaTableColumnResults
	{
		#region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParseSchemaTableColumnResults"/> class.
        /// </summary>
        /// <param name="theSchema">Optional schema name</param>
        /// <param name="theTableName">The table name</param>
        /// <param name="theColumnName">The colume name</param>
		public ParseSchemaTableColumnResults(string theSchema, string theTableName, string theColumnName)
		{
			// All three values are stored exactly as given. Schema is the optional part, so
			// readers of this result should expect it to be null or empty when no schema was
			// found.
			this.Schema = theSchema;
			this.TableName = theTableName;
			this.ColumnName = theColumnName;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets Schema.		
		/// </summary>
		public string Schema { get; set; }

		/// <summary>
		/// Gets or sets the Table Name
		/// </summary>
		public string TableName { get; set; }

		/// <summary>
		/// Gets or sets the Column Name
		/// </summary>
		public string ColumnName { get; set; }
		#endregion
	}
}
