namespace AdHocQ {

    /// <summary>
    /// Identifies the select statement for an individual column.
    /// </summary>
    public class SelectExpression {

        /// <summary>
        /// Alias for the column.
        /// </summary>
        private string myAlias;

        /// <summary>
        /// The column itself.
        /// </summary>
        private QualifiedColumn myColumn;

        /// <summary>
        /// Expresses the type of select statement for this column.
        /// E.g. if this is a grouped query there may only be some specific
        /// group-like aggregates that are permitted for non-grouped fields.
        /// </summary>
        private ExpressionType myExpressionType;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="alias">Alias for the column (name to be used as its label in the results).</param>
        /// <param name="column">The column itself.</param>
        /// <param name="expressionType">The type of the expression for this column.</param>
        public SelectExpression(string alias, QualifiedColumn column, ExpressionType expressionType) {
            this.myAlias = alias;
            this.myColumn = column;
            this.myExpressionType = expressionType;
        }

        /// <summary>
        /// Gets or sets the alias of the column.
        /// </summary>
        public string Alias {
            get {
                return this.myAlias;
            }

            set {
                this.myAlias = value;
            }
        }

        /// <summary>
        /// Gets the column itself.
        /// </summary>
        public QualifiedColumn Column {
            get {
                return this.myColumn;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a simple getter.
        /// </summary>
        public bool IsValue {
            get {
                return this.myExpressionType == ExpressionType.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is an aggregate function.
        /// </summary>
        public bool IsAggregate {
            get {
                // Every type other than Value counts as an aggregate, including any type this
                // class does not name.
                return !this.IsValue;
            }
        }

        /// <summary>
        /// Gets the type of expression.
        /// </summary>
        public ExpressionType TheExpressionType {
            get {
                return this.myExpressionType;
            }
        }

        /// <summary>
        /// Compares this select expression with another one by column and expression type.
        /// </summary>
        /// <param name="cf">The other select expression with which to compare.</param>
        /// <returns>True if they are identical, false otherwise.</returns>
        public bool Matches(SelectExpression cf) {
            if (cf == null) {
                return false;
            }

            // Compares references, unless QualifiedColumn overloads the operator; the alias is
            // ignored, so two expressions with different labels still match.
            if (this.Column != cf.Column) {
                return false;
            }

            if (this.TheExpressionType != cf.TheExpressionType) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Override the System.Object method to change the string based on the type of the expression
        /// including the underlying data expression.
        /// </summary>
        /// <returns>Text to output representing this object.</returns>
        public override string ToString() {
            if (this.myExpressionType == ExpressionType.Value ) {
                // Plain values are shown by alias alone; aggregates wrap the alias, for example
                // "Sum (Total)".
                return this.myAlias;
            }

            if (this.myExpressionType == ExpressionType.Average) {
                return "Average (" + this.myAlias + ")";
            }

            if (this.myExpressionType == ExpressionType.CountAll) {
                return "Count all (" + this.myAlias + ")";
            }

            if (this.myExpressionType == ExpressionType.CountUnique) {
                return "Count unique (" + this.myAlias + ")";
            }

            if (this.myExpressionType == ExpressionType.Maximum) {
                return "Maximum (" + this.myAlias + ")";
            }

            if (this.myExpressionType == ExpressionType.Minimum) {
                return "Minimum (" + this.myAlias + ")";
            }

            if (this.myExpressionType == ExpressionType.Sum) {
                return "Sum (" + this.myAlias + ")";
            }

            // Unrecognised types are displayed with a question mark rather than throwing.
            return "? (" + this.myAlias + ")";
        }

        /// <summary>
        /// Used to determine if this expression can be reasonably output
        /// since some back end engines do not support certain features like
        /// ordering with the current configuration of AdHocQ.
        /// </summary>
        /// <param name="databaseType">Underlying database type.</param>
        /// <returns>True if orderable, false otherwise.</returns>
        public bool Orderable(string databaseType) {
            // Plain columns are always orderable; only aggregates depend on the database type.
            if (this.IsValue) {
                return true;
            }

            // SQL Server compact does not support ordering on aggregate functions, so it is banned.
            if (databaseType == Connection.SqlServerCompact) {
                return false;
            }

            // MySQL does not support ordering on aggregate functions, so it is banned.
            if (databaseType == Connection.MySql) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Outputs the underlying SQL expression wrapping the fully qualified column
        /// identifier with the correct expression type.
        /// </summary>
        /// <returns>SQL expression.</returns>
        public string Sql() {
            if (this.IsValue) {
                // For example t1.Price as a value, or SUM(t1.Price) as Sum, assuming the column
                // prints in that form.
                return this.myColumn.ToString();
            }

            if (this.myExpressionType == ExpressionType.Average) {
                return "AVG(" + this.myColumn.ToString() + ")";
            }

            if (this.myExpressionType == ExpressionType.CountAll) {
                // COUNT of a column skips nulls, so "count all" counts non-null values, not rows.
                return "COUNT(" + this.myColumn.ToString() + ")";
            }

            if (this.myExpressionType == ExpressionType.CountUnique) {
                return "COUNT(DISTINCT " + this.myColumn.ToString() + ")";
            }

            if (this.myExpressionType == ExpressionType.Maximum) {
                return "MAX(" + this.myColumn.ToString() + ")";
            }

            if (this.myExpressionType == ExpressionType.Minimum) {
                return "MIN(" + this.myColumn.ToString() + ")";
            }

            if (this.myExpressionType == ExpressionType.Sum) {
                return "SUM(" + this.myColumn.ToString() + ")";
            }

            // Unrecognised types produce text that is not valid SQL, so adding a type needs a
            // branch here.
            return "? (" + this.myColumn.ToString() + ")";
        }
    }
}
