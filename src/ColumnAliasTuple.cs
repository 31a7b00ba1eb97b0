namespace AdHocQ {

    /// <summary>
    /// Simple tuple linking a qualified column to an alias
    /// Columns without aliases do have aliases which are usually the qualified column names
    /// so this is stored like as though an SQL statement like SELECT t1.column AS a, is being used.
    /// </summary>
    public class ColumnAliasTuple {

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="col">Column.</param>
        /// <param name="alias">Alias.</param>
        public ColumnAliasTuple(QualifiedColumn col, string alias) {
            this.Column = col;
            this.Alias = alias;
        }

        /// <summary>
        /// Gets or sets the column.
        /// </summary>
        public QualifiedColumn Column { get; set; }

        /// <summary>
        /// Gets or sets the alias for the column.
        /// </summary>
        public string Alias { get; set; }       
    }
}
