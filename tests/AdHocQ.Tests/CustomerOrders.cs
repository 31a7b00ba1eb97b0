using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AdHocQ.Tests
{
    /// <summary>
    /// The customers and orders tables of test-data.sql, built into a Query the way pages 3 to 8
    /// leave it.
    /// </summary>
    public static class CustomerOrders
    {
        public static readonly QualifiedColumn CustomerId = new QualifiedColumn("c", "id");
        public static readonly QualifiedColumn Name = new QualifiedColumn("c", "name");
        public static readonly QualifiedColumn City = new QualifiedColumn("c", "city");
        public static readonly QualifiedColumn Joined = new QualifiedColumn("c", "joined");
        public static readonly QualifiedColumn OrderId = new QualifiedColumn("o", "id");
        public static readonly QualifiedColumn OrderCustomer = new QualifiedColumn("o", "customer_id");
        public static readonly QualifiedColumn Amount = new QualifiedColumn("o", "amount");
        public static readonly QualifiedColumn Note = new QualifiedColumn("o", "note");

        /// <summary>
        /// A connection to a MySQL database, which is all that Query.Sql reads of it.
        /// </summary>
        public static Connection MySql()
        {
            Connection connection = new Connection();
            connection.DatabaseType = "MySQL";
            return connection;
        }

        /// <summary>
        /// Pages 3 and 4: customers c joined to orders o on the customer id, every column typed and
        /// aliased by its bare name (the ids as cust_id and order_id).
        /// </summary>
        public static Query Tables(bool customerSideIsMatched = true, bool orderSideIsMatched = true)
        {
            Query query = new Query();
            SelectedTable customers = new SelectedTable(new SchemaTable(string.Empty, "customers"), "c");
            SelectedTable orders = new SelectedTable(new SchemaTable(string.Empty, "orders"), "o",
                                                     CustomerId, customerSideIsMatched, OrderCustomer, orderSideIsMatched);
            query.SetSelectedTables(new List<SelectedTable> { customers, orders }.AsReadOnly());
            query.SetColumnsToTypes(new Dictionary<QualifiedColumn, ColumnType>
            {
                { CustomerId, ColumnType.Number }, { Name, ColumnType.Character }, { City, ColumnType.Character },
                { Joined, ColumnType.DateTime }, { OrderId, ColumnType.Number }, { OrderCustomer, ColumnType.Number },
                { Amount, ColumnType.Number }, { Note, ColumnType.Character },
            });
            query.SetColumnsToAliases(new Dictionary<QualifiedColumn, string>
            {
                { CustomerId, "cust_id" }, { Name, "name" }, { City, "city" }, { Joined, "joined" },
                { OrderId, "order_id" }, { OrderCustomer, "customer_id" }, { Amount, "amount" }, { Note, "note" },
            });
            return query;
        }

        /// <summary>
        /// Pages 6 and 7: selects the columns of the expressions, then the expressions themselves.
        /// </summary>
        public static void Select(Query query, params SelectExpression[] expressions)
        {
            query.SetSelectedAliases(expressions.Select(e => e.Alias).Distinct().ToList().AsReadOnly());
            query.SetSelectedExpressions(new ReadOnlyCollection<SelectExpression>(expressions));
        }

        public static SelectExpression Expression(QualifiedColumn column, ExpressionType type = ExpressionType.Value)
        {
            return new SelectExpression(Tables().ColumnsToAliases[column], column, type);
        }

        /// <summary>
        /// Page 8: the order parts.
        /// </summary>
        public static void Order(Query query, params OrderPart[] parts)
        {
            query.SetOrderParts(new ReadOnlyCollection<OrderPart>(parts));
        }
    }
}
