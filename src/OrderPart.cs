/*
 * Holds one ORDER BY item, a select expression and its direction, rendered by Sql() as the
 * expression's SQL followed by ASC or DESC.
 */
namespace AdHocQ
{
    public class OrderPart
    {
        public OrderPart(SelectExpression expression, bool isAscending)
        {
            myExpression = expression;
            myIsAscending = isAscending;
        }

        #region === Properties ===

        public SelectExpression Expression
        {
            get { return (myExpression); }
        }

        public bool IsAscending
        {
            get { return (myIsAscending); }
        }

        #endregion Properties

        #region Fields

        SelectExpression myExpression;
        bool myIsAscending;

        #endregion Fields

        #region === Public Methods ===

        /// <summary>
        /// For example, an expression whose Sql() yields price gives "price DESC" when isAscending
        /// is false.
        /// </summary>
        public string Sql()
        {
            if (myIsAscending)
                return myExpression.Sql() + " ASC";
            return myExpression.Sql() + " DESC";
        }
        #endregion Public Methods
    }
}
