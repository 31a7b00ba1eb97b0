/*
 * Checks the SQL that Query.Sql writes. Typed SQL is passed through after a check. Built SQL comes
 * from the CustomerOrders tables, with its selected expressions and its DISTINCT, GROUP BY, WHERE
 * and ORDER BY parts. The tests also cover what the setters refuse and which expressions may be
 * ordered on for a given database type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xunit;
using static AdHocQ.Tests.CustomerOrders;

namespace AdHocQ.Tests
{
    /// <summary>
    /// Page 2 (typed SQL) and pages 6 to 8 (columns, aggregates, order) as Query.Sql joins them.
    /// </summary>
    public class QueryTests
    {
        /// <summary>
        /// The FROM clause that every built query here shares on MySQL: the first table is
        /// bracketed before the INNER JOIN, with a newline on each side.
        /// </summary>
        private const string From = "\nFROM (customers c) INNER JOIN orders o ON c.id = o.customer_id\n";

        private static ReadOnlyCollection<SelectExpression> Expressions(params SelectExpression[] expressions)
        {
            return new ReadOnlyCollection<SelectExpression>(expressions);
        }

        [Fact]
        public void TypedSqlMustBeASelectAndLosesItsTrailingSemicolons()
        {
            // ValidateSql returns an empty string when the text, after leading spaces, starts with
            // select in either case, and a message otherwise. The constructor throws
            // ArgumentException on the same text.
            Assert.Equal("", Query.ValidateSql("  SELECT * FROM customers"));
            Assert.Equal("Sql must start with 'select '", Query.ValidateSql("update customers set city = 'Rome'"));
            Assert.Throws<ArgumentException>(() => new Query("update customers set city = 'Rome'"));

            Query direct = new Query(" select * from customers;; \n");
            // Sql trims trailing semicolons and whitespace, while DirectSql gives back the text
            // exactly as typed.
            Assert.Equal("select * from customers", direct.Sql(MySql()));
            Assert.Equal(" select * from customers;; \n", direct.DirectSql());
        }

        [Fact]
        public void PlainValuesAreSelectedInTheirOrder()
        {
            Query query = Tables();
            Select(query, Expression(Name), Expression(Amount));
            Order(query, new OrderPart(Expression(Amount), false), new OrderPart(Expression(Name), true));

            // Columns appear in the order of the selected expressions, and ORDER BY follows the
            // order parts rather than the SELECT list.
            Assert.Equal("SELECT c.name, o.amount" + From + "ORDER BY o.amount DESC, c.name ASC\n", query.Sql(MySql()));
        }

        [Fact]
        public void DistinctAppliesOnlyWithoutAggregates()
        {
            Query query = Tables();
            query.SelectDistinct = true;
            Select(query, Expression(City));
            // With only plain values selected, SelectDistinct adds DISTINCT.
            Assert.Equal("SELECT DISTINCT c.city" + From, query.Sql(MySql()));

            Select(query, Expression(OrderCustomer), Expression(Amount, ExpressionType.Sum), Expression(Amount, ExpressionType.CountUnique));
            // Once an aggregate is selected, DISTINCT is dropped even though SelectDistinct is
            // still true. The plain column customer_id goes into GROUP BY, and CountUnique becomes
            // COUNT(DISTINCT ...).
            Assert.Equal("SELECT o.customer_id, SUM(o.amount), COUNT(DISTINCT o.amount)" + From + "GROUP BY o.customer_id\n", query.Sql(MySql()));
        }

        [Fact]
        public void ConditionBecomesTheWhereClause()
        {
            Query query = Tables();
            Select(query, Expression(Name));
            query.Condition = new QueryCondition(ConditionKind.And);
            // An And group with no children writes no WHERE clause.
            Assert.Equal("SELECT c.name" + From, query.Sql(MySql()));

            query.Condition.Children.Add(new QueryCondition(City, "city", ColumnType.Character, QueryCondition.Equal, "Rome"));
            // One child gives WHERE followed by the condition's own text, which starts with a
            // newline.
            Assert.Equal("SELECT c.name" + From.TrimEnd('\n') + "\nWHERE \n(c.city = 'Rome')\n", query.Sql(MySql()));
        }

        [Fact]
        public void SelectionsNeedKnownAliasesAndAtLeastOneExpression()
        {
            Query query = Tables();
            // With nothing selected, Sql throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => query.Sql(MySql()));
            Assert.Throws<KeyNotFoundException>(() => query.SetSelectedAliases(new List<string> { "name", "surname" }.AsReadOnly()));
            Assert.Throws<KeyNotFoundException>(() => query.SetSelectedExpressions(Expressions(new SelectExpression("surname", Name, ExpressionType.Value))));
            // An expression must use the alias its column has: naming city for the name column
            // throws ArgumentOutOfRangeException rather than KeyNotFoundException.
            Assert.Throws<ArgumentOutOfRangeException>(() => query.SetSelectedExpressions(Expressions(new SelectExpression("city", Name, ExpressionType.Value))));
            // The failed setters leave both selections empty.
            Assert.Empty(query.SelectedAliases);
            Assert.Empty(query.SelectedExpressions);
        }

        [Fact]
        public void OrderableExpressionsFollowWhatIsAggregated()
        {
            Query query = Tables();
            Select(query, Expression(Amount, ExpressionType.Sum));
            // With only aggregates selected, there is nothing to order on.
            Assert.Empty(query.OrderableExpressions);

            Select(query, Expression(Name), Expression(Amount, ExpressionType.Sum));
            // With a mix of values and aggregates, only the selected expressions can be ordered
            // on.
            Assert.Equal(query.SelectedExpressions, query.OrderableExpressions);

            Select(query, Expression(Name));
            // With only plain values, every column of both tables can be ordered on: four from
            // customers and four from orders, making 8.
            Assert.Equal(8, query.OrderableExpressions.Count);
        }

        [Theory]
        [InlineData("MySQL", false)]
        [InlineData("SQL Server Compact Edition", false)]
        [InlineData("SQL Server", true)]
        public void AggregatesAreOrderableExceptOnMySqlAndSqlServerCompact(string databaseType, bool orderable)
        {
            // A sum can be ordered on except for the MySQL and Compact types, while a plain value
            // can be for all three types.
            Assert.Equal(orderable, Expression(Amount, ExpressionType.Sum).Orderable(databaseType));
            Assert.True(Expression(Amount).Orderable(databaseType));
        }
    }
}
