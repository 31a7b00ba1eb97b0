/*
 * Checks the table side of a query: the FROM text a SelectedTable writes, with its join and its
 * quoting per database type. It also covers case-insensitive SchemaTable equality, the alias rules
 * of the tables and aliases pages, the join columns suggested for two tables, and the splitting of
 * schema.table.column text.
 */
using System;
using System.Collections.Generic;
using Xunit;
using static AdHocQ.Tests.CustomerOrders;

namespace AdHocQ.Tests
{
    /// <summary>
    /// Pages 3 and 4: tables, joins and aliases.
    /// </summary>
    public class TablesTests
    {
        [Theory]
        [InlineData(true, true, "INNER JOIN")]
        [InlineData(false, true, "LEFT OUTER JOIN")]
        [InlineData(true, false, "RIGHT OUTER JOIN")]
        [InlineData(false, false, "FULL OUTER JOIN")]
        public void JoinedTableSqlFollowsWhichSidesKeepOnlyMatchedRows(bool customerSideIsMatched, bool orderSideIsMatched, string join)
        {
            // Index 1 is orders, the joined table; its flags say whether each side keeps only
            // matched rows.
            SelectedTable orders = Tables(customerSideIsMatched, orderSideIsMatched).TheSelectedTables[1];

            Assert.Equal("orders o", orders.Sql("MySQL", false));
            // With false, Sql gives only the table and alias; with true it adds the join keyword
            // before and the ON clause after. Both sides matched gives INNER, and only the order
            // side matched gives LEFT OUTER.
            Assert.Equal(join + " orders o ON c.id = o.customer_id", orders.Sql("MySQL", true));
        }

        [Theory]
        [InlineData("MySQL", "`Order Lines` `o l`")]
        [InlineData("SQL Server", "[Order Lines] [o l]")]
        [InlineData("Oracle", "\"Order Lines\" \"o l\"")]
        public void NamesWithASpaceAreQuotedPerDatabaseType(string databaseType, string expected)
        {
            // A name or alias with a space is quoted with backticks on MySQL, square brackets on
            // SQL Server and double quotes on Oracle.
            Assert.Equal(expected, new SelectedTable(new SchemaTable(string.Empty, "Order Lines"), "o l").Sql(databaseType, false));
            // Names without a space stay unquoted, with the schema joined to the table by a dot.
            Assert.Equal("dbo.Orders o", new SelectedTable(new SchemaTable("dbo", "Orders"), "o").Sql(databaseType, false));
        }

        [Fact]
        public void TablesThatDifferOnlyInCaseAreOneTable()
        {
            Assert.Equal(new SchemaTable("Sales", "Orders"), new SchemaTable("sales", "ORDERS"));
            // Equality ignores case, and the hash code must agree with it, or the HashSet lookup
            // would miss.
            Assert.Contains(new SchemaTable("sales", "ORDERS"), new HashSet<SchemaTable> { new SchemaTable("Sales", "Orders") });
        }

        [Fact]
        public void JoinsAreBracketedExceptOnSqlServerCompact()
        {
            Connection connection = MySql();
            Assert.Equal("(customers c)", connection.BracketedJoin("customers c"));
            connection.DatabaseType = "SQL Server Compact Edition";
            // The Compact type takes the join text without brackets.
            Assert.Equal("customers c", connection.BracketedJoin("customers c"));
        }

        [Theory]
        [InlineData("t1", UserControlAskTablesHelper.CheckTableAliasOkay)]
        [InlineData("", UserControlAskTablesHelper.CheckTableAliasEmpty)]
        [InlineData("t-1", UserControlAskTablesHelper.CheckTableAliasIllegal)]
        [InlineData("1t", UserControlAskTablesHelper.CheckTableAliasBadStart)]
        [InlineData("_t", UserControlAskTablesHelper.CheckTableAliasBadStart)]
        [InlineData("abcdefghijklmnopqrstuvwxyz12345", UserControlAskTablesHelper.CheckTableAliasTooLong)]
        public void TableAliasRules(string alias, string expected)
        {
            // The too-long case is 31 characters, 26 letters and 5 digits. An alias may not begin
            // with a digit or an underscore, and a hyphen is refused anywhere.
            Assert.Equal(expected, UserControlAskTablesHelper.CheckTableAlias(alias));
        }

        [Fact]
        public void SuggestedJoinPrefersASharedBareNameThenTheOldSuggestionThenTheFirstColumn()
        {
            var customers = new List<QualifiedColumn> { Name, City, CustomerId }.AsReadOnly();
            var orders = new List<QualifiedColumn> { Amount, Note, OrderId }.AsReadOnly();
            var noSharedName = new List<QualifiedColumn> { Amount, Note }.AsReadOnly();

            // Customers and orders share the bare name id, so CustomerId and OrderId are chosen
            // over the old suggestion City and Note.
            SuggestedJoinColumns shared = WindowTableJoinHelper.ChooseSuggestedColumns(customers, orders, City, Note);
            // Without a shared name the old suggestion is kept, as City and Note are both in their
            // lists.
            SuggestedJoinColumns old = WindowTableJoinHelper.ChooseSuggestedColumns(customers, noSharedName, City, Note);
            // Joined and OrderId are missing from their lists, so the first column of each list is
            // taken instead.
            SuggestedJoinColumns first = WindowTableJoinHelper.ChooseSuggestedColumns(customers, noSharedName, Joined, OrderId);

            Assert.Equal(new[] { CustomerId, OrderId }, new[] { shared.Column1, shared.Column2 });
            Assert.Equal(new[] { City, Note }, new[] { old.Column1, old.Column2 });
            Assert.Equal(new[] { Name, Amount }, new[] { first.Column1, first.Column2 });
        }

        [Fact]
        public void SchemaTableColumnTextSplitsIntoTwoOrThreeParts()
        {
            ParseSchemaTableColumnResults two = Connection.ParseSchemaTableColumn("SQL Server", "Customers.Name");
            ParseSchemaTableColumnResults three = Connection.ParseSchemaTableColumn("SQL Server", "[my.schema].Customers.[First Name]");

            // A two-part text has no schema, which comes back as an empty string.
            Assert.Equal(new[] { "", "Customers", "Name" }, new[] { two.Schema, two.TableName, two.ColumnName });
            // Square brackets keep the dot in my.schema and the space in First Name, and they are
            // removed from the parts.
            Assert.Equal(new[] { "my.schema", "Customers", "First Name" }, new[] { three.Schema, three.TableName, three.ColumnName });
            // Four parts are too many and throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => Connection.ParseSchemaTableColumn("SQL Server", "a.b.c.d"));
        }

        [Fact]
        public void AliasesMustBeGivenAndDifferFromEachOtherAndFromOtherColumns()
        {
            Assert.Equal("", UserControlAskAliasesHelper.ValidateAliases(Tables().ColumnsToAliases));
            // ValidateAliases returns an empty string when every alias is fine; otherwise it
            // returns a heading followed by each offending name on its own indented line.
            Assert.Equal("Can not have repeated names:\n   x",
                         UserControlAskAliasesHelper.ValidateAliases(new Dictionary<QualifiedColumn, string> { { Name, "x" }, { Note, "x" } }));
            // An alias may not equal another column's qualified name, and o.note is the note
            // column's own name.
            Assert.Equal("Can not have repeated names:\n   o.note",
                         UserControlAskAliasesHelper.ValidateAliases(new Dictionary<QualifiedColumn, string> { { Name, "o.note" }, { Note, "note" } }));
            // A column with an empty alias is listed by its qualified name.
            Assert.Equal("Aliases must be specified for these columns:\n   c.name",
                         UserControlAskAliasesHelper.ValidateAliases(new Dictionary<QualifiedColumn, string> { { Name, "" }, { Note, "note" } }));
        }
    }
}
