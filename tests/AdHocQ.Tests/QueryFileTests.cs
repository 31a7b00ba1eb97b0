/*
 * Checks that queries written to .qry XML read back to the same SQL. Saving goes through Query.Dto
 * and then QueryDto.Serialize to text. Loading goes through QueryDto.Deserialize and then the
 * Query constructor that takes a dto. Older formats 1 to 3 are read as well, and text that is not
 * a query file is refused with an XmlException whose message gives the reason.
 */
using System.Xml;
using Xunit;
using static AdHocQ.Tests.CustomerOrders;

namespace AdHocQ.Tests
{
    /// <summary>
    /// Results "Save query..." and page 2 "Recent"/"Find": queries saved and loaded as .qry XML.
    /// </summary>
    public class QueryFileTests
    {
        private static Query SaveAndLoad(Query query)
        {
            // Runs a query through the whole save and load path, so any field the dto or the XML
            // loses shows up as a change in Sql.
            return new Query(QueryDto.Deserialize(QueryDto.Serialize(query.Dto())));
        }

        [Fact]
        public void SavedQueryLoadsBackToTheSameSql()
        {
            // With the customer side unmatched the join is a LEFT OUTER JOIN, so the saved join
            // flags are exercised along with a sum, a condition and a descending order.
            Query query = Tables(false, true);
            Select(query, Expression(Name), Expression(City), Expression(Amount, ExpressionType.Sum));
            query.Condition = new QueryCondition(ConditionKind.And);
            query.Condition.Children.Add(new QueryCondition(City, "city", ColumnType.Character, QueryCondition.IsNotNull));
            Order(query, new OrderPart(Expression(City), false));

            Query loaded = SaveAndLoad(query);
            // As page 4 does before the SQL is built: loaded files carry no column types.
            loaded.SetColumnsToTypes(query.ColumnsToTypes);

            Assert.Equal(query.Sql(MySql()), loaded.Sql(MySql()));
            // The typed SQL is saved with its semicolon, and Sql on the loaded query trims it as
            // it does for any typed SQL.
            Assert.Equal("select * from orders", SaveAndLoad(new Query("select * from orders;")).Sql(MySql()));
        }

        [Theory]
        [InlineData("1")]
        [InlineData("2")]
        public void FormatsWithoutTablesLoadWithTheirTableAsT1(string format)
        {
            // Formats 1 and 2 have no tables element, and their columns are named
            // schema.table.column. The loader makes dbo.Customers a table with alias t1 and
            // rewrites the columns as t1.Name and t1.City.
            string text = "<Query format=\"" + format + "\"><columns>"
                + "<column><name>dbo.Customers.Name</name><alias>Name</alias><selectPosition>0</selectPosition></column>"
                + "<column><name>dbo.Customers.City</name><alias>City</alias><selectPosition>1</selectPosition>"
                + "<orderBy><orderPosition>0</orderPosition><isAscending>true</isAscending></orderBy></column>"
                + "</columns><condition><kind>AND</kind><isDirect>false</isDirect><children><condition><kind>SINGLE</kind>"
                + "<column>dbo.Customers.City</column><operator>=</operator><value1>Rome</value1><isDirect>false</isDirect>"
                + "</condition></children></condition></Query>";

            // City is both selected and ordered, since its column element also carries an orderBy.
            Assert.Equal("SELECT t1.Name, t1.City\nFROM dbo.Customers t1\nWHERE \n(t1.City = 'Rome')\nORDER BY t1.City ASC\n",
                         new Query(QueryDto.Deserialize(text)).Sql(MySql()));
        }

        [Fact]
        public void FormatThreeLoadsItsTablesAndSelectedColumns()
        {
            string text = "<Query format=\"3\"><tables><table><schema>sales</schema><tableName>Customers</tableName><alias>cu</alias>"
                + "<useJoin>false</useJoin></table></tables><columns>"
                + "<column><name>cu.Name</name><alias>Name</alias><selectPosition>0</selectPosition>"
                + "<orderBy><orderPosition>0</orderPosition><isAscending>false</isAscending></orderBy></column>"
                + "<column><name>cu.City</name><alias>City</alias><selectPosition>-1</selectPosition></column>"
                + "</columns><condition><kind>AND</kind><isDirect>false</isDirect></condition></Query>";

            Query query = new Query(QueryDto.Deserialize(text));

            // A selectPosition of -1 keeps City out of the SELECT list, yet City still gets an
            // alias, so two aliases are loaded. isAscending false gives DESC.
            Assert.Equal("SELECT cu.Name\nFROM sales.Customers cu\nORDER BY cu.Name DESC\n", query.Sql(MySql()));
            Assert.Equal(2, query.ColumnsToAliases.Count);
        }

        [Theory]
        [InlineData("not a query", "It is not valid XML")]
        [InlineData("<Report format=\"4\"/>", "The root element is not 'Query'")]
        [InlineData("<Query/>", "did not contain a 'format' attribute")]
        [InlineData("<Query format=\"9\"/>", "can not interpret query version 9")]
        [InlineData("<Query format=\"4\"><columns><column><selectPosition>first</selectPosition></column></columns></Query>",
                    "Has it been modified in some way?")]
        public void TextThatIsNoQueryFileIsRefusedWithItsReason(string text, string reason)
        {
            // Each failure, from bad XML to an unknown format number or an unreadable number
            // inside the file, comes out as an XmlException, so a caller can handle them all in
            // one place.
            XmlException refused = Assert.Throws<XmlException>(() => QueryDto.Deserialize(text));
            Assert.Contains(reason, refused.Message);
        }
    }
}
