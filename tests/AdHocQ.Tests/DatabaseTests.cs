/*
 * Runs real connections and queries against a MySQL-type database reached through an ODBC DSN that
 * TestDatabase names. TestDatabase.Connection builds a Connection with a given password.
 * TestDatabase.Read runs SQL and returns the column names, pages of rows and an error message. The
 * SQL comes either from a Query built with the CustomerOrders helpers or from typed SQL, so these
 * tests tie Query.Sql to what the server accepts and returns.
 */
using System.Linq;
using Xunit;
using static AdHocQ.Tests.CustomerOrders;

namespace AdHocQ.Tests
{
    /// <summary>
    /// Pages 1 and 9 against the MariaDB server that run-tests.sh starts, through unixODBC.
    /// </summary>
    public class DatabaseTests
    {
        [Fact]
        public void ConnectTestsTheDsnAndStoresItWithoutThePassword()
        {
            // TestConnection reports success as the text 'Connection okay.' and failure as a
            // message starting 'Error: ', rather than throwing.
            Assert.Equal("Connection okay.", TestDatabase.Connection(TestDatabase.Password).TestConnection());
            Assert.StartsWith("Error: ", TestDatabase.Connection("wrong" + TestDatabase.Password).TestConnection());
            // OdbcDataSourceNames lists the DSNs the driver manager knows, and that list must
            // include the test DSN.
            Assert.Contains(TestDatabase.Dsn, Connection.OdbcDataSourceNames());

            string storable = TestDatabase.Connection(TestDatabase.Password).StorableConnectionString();
            ParseConnectionStringResults parsed = Connection.ParseStorableConnectionString(storable);
            Assert.Equal("ODBC", parsed.ConnectionType);
            Assert.Equal("MySQL", parsed.DatabaseType);
            Assert.Equal(TestDatabase.Dsn, parsed.DataSource);
            Assert.Equal(TestDatabase.UserName, parsed.UserName);
            // The storable string keeps the ODBC type, database type, DSN and user, but not the
            // password.
            Assert.DoesNotContain(TestDatabase.Password, storable);
        }

        [Fact]
        public void ResultsShowAJoinedQueryPageByPage()
        {
            Query query = Tables();
            Select(query, Expression(Name), Expression(City), Expression(Joined), Expression(Amount));
            Order(query, new OrderPart(Expression(OrderId), true));

            TestDatabase.Results results = TestDatabase.Read(query.Sql(TestDatabase.Connection(TestDatabase.Password)),
                                                             query.SelectedExpressions, 2, 2, 2);

            Assert.Equal("", results.ErrorMessage);
            // Each row starts with a 1-based row number under '<row>', then one value per selected
            // expression; here the rows come back two to a page.
            Assert.Equal(new[] { "<row>", "name", "city", "joined", "amount" }, results.ColumnNames);
            Assert.Equal(new[] { "1", "Ada", "London", "15-Jan-2020 09:30:00", "100" }, results.Pages[0][0]);
            Assert.Equal(new[] { "2", "Ada", "London", "15-Jan-2020 09:30:00", "50" }, results.Pages[0][1]);
            // A null value shows as <null>, and datetimes show as day, month name and year with a
            // 24-hour time.
            Assert.Equal(new[] { "3", "Bob", "<null>", "01-Jun-2021 14:05:09", "70" }, results.Pages[1][0]);
            // Text keeps its comma and double quotes as stored.
            Assert.Equal(new[] { "4", "Carla", "Paris, \"Left Bank\"", "30-Nov-2022 23:59:59", "30" }, results.Pages[1][1]);
            Assert.Equal(2, results.Pages[1].Count);
        }

        [Fact]
        public void ResultsSumOneTableAgainstAValueOfTheOtherThroughSubqueries()
        {
            Query query = Tables();
            Select(query, Expression(Name), Expression(City), Expression(Amount, ExpressionType.Sum));
            Order(query, new OrderPart(Expression(Name), true));
            string sql = query.Sql(TestDatabase.Connection(TestDatabase.Password));
            // With a sum over orders the SQL builds a subquery, and the join that follows the text
            // ') na' must be a LEFT OUTER JOIN.
            Assert.Contains("LEFT OUTER JOIN", sql.Substring(sql.IndexOf(") na", System.StringComparison.Ordinal)));

            TestDatabase.Results results = TestDatabase.Read(sql, query.SelectedExpressions, 10, 4);

            Assert.Equal("", results.ErrorMessage);
            // An aggregate column is headed by its function and alias, as Sum (amount).
            Assert.Equal(new[] { "<row>", "name", "city", "Sum (amount)" }, results.ColumnNames);
            // Sums per customer: Ada's orders of 100 and 50 give 150, and Dan's two orders give
            // 25.
            Assert.Equal(new[] { "Ada 150", "Bob 70", "Carla 30", "Dan 25" },
                         results.Pages[0].Select(row => row[1] + " " + row[3]));

            // A plain value of the summed table splits the sums by that value.
            Select(query, Expression(Name), Expression(Note), Expression(Amount, ExpressionType.Sum));
            TestDatabase.Results byNote = TestDatabase.Read(query.Sql(TestDatabase.Connection(TestDatabase.Password)),
                                                            query.SelectedExpressions, 10, 6);

            Assert.Equal("", byNote.ErrorMessage);
            // Adding note splits Dan's 25 into 5 with a null note and 20 with gift. The query
            // orders only by name, so rows sharing a name may come in any order, and they are
            // sorted ordinally before comparing.
            Assert.Equal(new[] { "Ada <null> 50", "Ada first 100", "Bob rush 70", "Carla <null> 30", "Dan <null> 5", "Dan gift 20" },
                         byNote.Pages[0].Select(row => row[1] + " " + row[2] + " " + row[3]).OrderBy(row => row, System.StringComparer.Ordinal));
        }

        [Fact]
        public void ResultsOfTypedSqlTellRepeatedColumnNamesApart()
        {
            // Typed SQL builds its text without a connection, so Sql(null) is used, and an empty
            // Query supplies no selected expressions.
            TestDatabase.Results results = TestDatabase.Read(
                new Query("select c.id, c.name, o.id from customers c join orders o on c.id = o.customer_id order by o.id").Sql(null),
                new Query().SelectedExpressions, 10, 6);

            Assert.Equal("", results.ErrorMessage);
            // The second id column is renamed id_2 so every column name stays unique.
            Assert.Equal(new[] { "<row>", "id", "name", "id_2" }, results.ColumnNames);
            Assert.Equal(new[] { "1 Ada 1", "1 Ada 2", "2 Bob 3", "3 Carla 4", "4 Dan 5", "4 Dan 6" },
                         results.Pages[0].Select(row => row[1] + " " + row[2] + " " + row[3]));
        }

        [Fact]
        public void ResultsReportAMissingTableOrAnUnreadableConnectionStringWithNoRows()
        {
            TestDatabase.Results results = TestDatabase.Read(new Query("select * from no_such_table").Sql(null),
                                                             new Query().SelectedExpressions, 10, 1);

            Assert.NotEqual("", results.ErrorMessage);
            // On a server error Read still returns one page, left empty, with the message set.
            Assert.Empty(results.Pages[0]);

            // A ';' in the password breaks the connection string apart.
            TestDatabase.Results unreadable = TestDatabase.Read(TestDatabase.Connection("pass;word"), "select * from customers",
                                                                new Query().SelectedExpressions, 10, 1);

            // This message comes from parsing the connection string itself, so no query runs and
            // again no rows come back.
            Assert.StartsWith("Format of the initialization string", unreadable.ErrorMessage);
            Assert.Empty(unreadable.Pages[0]);
        }
    }
}
