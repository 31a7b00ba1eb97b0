/*
 * Checks how QueryCondition turns a tree of conditions into WHERE text and how it guards that
 * tree. Leaf conditions hold a column, its type, an operator and up to two values. Groups of kind
 * And or Or hold Children and write each child in brackets. ValidateValue and OperatorArray decide
 * which values and operators a column type accepts, and CheckFamilyValid walks the tree and marks
 * each node. A condition also survives a round trip through its Dto once its column types are put
 * back.
 */
using System;
using System.Collections.Generic;
using Xunit;
using static AdHocQ.Tests.CustomerOrders;

namespace AdHocQ.Tests
{
    /// <summary>
    /// Page 5: the WHERE clause built from conditions.
    /// </summary>
    public class ConditionTests
    {
        [Fact]
        public void ConditionSqlTakesZeroOneOrTwoValuesQuotedByColumnType()
        {
            // The second argument of Sql drops the table alias: with false the column is written
            // as c.city, with true as bare city.
            Assert.Equal("c.city IS NULL", new QueryCondition(City, "city", ColumnType.Character, QueryCondition.IsNull).Sql("MySQL", false));
            Assert.Equal("city IS NULL", new QueryCondition(City, "city", ColumnType.Character, QueryCondition.IsNull).Sql("MySQL", true));
            // Number values go in unquoted, while character and datetime values are wrapped in
            // single quotes.
            Assert.Equal("o.amount > 50", new QueryCondition(Amount, "amount", ColumnType.Number, QueryCondition.GreaterThan, "50").Sql("MySQL", false));
            Assert.Equal("c.name LIKE 'A%'", new QueryCondition(Name, "name", ColumnType.Character, QueryCondition.Like, "A%").Sql("MySQL", false));
            QueryCondition between = new QueryCondition(Joined, "joined", ColumnType.DateTime, QueryCondition.Between, "2020-01-01", "2021-01-01");
            Assert.Equal("c.joined BETWEEN '2020-01-01' AND '2021-01-01'", between.Sql("MySQL", false));
            // The same Between condition puts # around dates for the MS Access type and single
            // quotes for MySQL.
            Assert.Equal("c.joined BETWEEN #2020-01-01# AND #2021-01-01#", between.Sql("MS Access (2000-2003)", false));
        }

        [Fact]
        public void AndAndOrGroupsNestInBrackets()
        {
            QueryCondition or = new QueryCondition(ConditionKind.Or);
            or.Children.Add(new QueryCondition(City, "city", ColumnType.Character, QueryCondition.Equal, "Rome"));
            or.Children.Add(new QueryCondition(City, "city", ColumnType.Character, QueryCondition.IsNull));
            QueryCondition and = new QueryCondition(ConditionKind.And);
            and.Children.Add(or);
            and.Children.Add(new QueryCondition(Amount, "amount", ColumnType.Number, QueryCondition.LessThan, "60"));

            // Traced: the Or group writes its two bracketed children joined by OR, between
            // newlines. As a child of the And it is wrapped in brackets again, giving an opening
            // bracket, newline, the OR text, newline and a closing bracket. It is then joined by
            // AND to (o.amount < 60), and the whole is set between newlines.
            Assert.Equal("\n(\n(c.city = 'Rome') OR (c.city IS NULL)\n) AND (o.amount < 60)\n", and.Sql("MySQL", false));
        }

        [Theory]
        [InlineData(ColumnType.Character, "O'Brien", "this can not contain a quote mark (').")]
        [InlineData(ColumnType.Number, "", "enter a number.")]
        [InlineData(ColumnType.Number, "many", "this is not a number.")]
        [InlineData(ColumnType.Boolean, "", "enter a boolean (e.g. true).")]
        [InlineData(ColumnType.Boolean, "maybe", "this is not a boolean (e.g. true).")]
        [InlineData(ColumnType.DateTime, "", "enter a datetime.")]
        [InlineData(ColumnType.Character, "Ada", "")]
        [InlineData(ColumnType.Number, "12.5", "")]
        [InlineData(ColumnType.DateTime, "2020-01-15 09:30:00", "")]
        public void ValuesAreCheckedAgainstTheColumnType(ColumnType type, string value, string expected)
        {
            // ValidateValue returns an empty string for an acceptable value and otherwise the
            // message to show. A single quote is refused in character values, and empty text is
            // refused for number, boolean and datetime.
            Assert.Equal(expected, QueryCondition.ValidateValue(type, value));
        }

        [Fact]
        public void AnUnreadableDateNamesTheExpectedForm()
        {
            // Only the opening of the message is compared; the sample datetime it ends with is not
            // asserted.
            Assert.StartsWith("this is not a datetime (e.g. ", QueryCondition.ValidateValue(ColumnType.DateTime, "soon"));
        }

        [Fact]
        public void OperatorsOfferedFollowTheColumnType()
        {
            // Boolean columns get exactly these four operators, and LIKE is offered only for
            // character columns. Number and datetime share one list, and the constructor throws
            // when given an operator outside the column type's list.
            Assert.Equal(new[] { "IS NULL", "IS NOT NULL", "=", "<>" }, QueryCondition.OperatorArray(ColumnType.Boolean));
            Assert.Contains("LIKE", QueryCondition.OperatorArray(ColumnType.Character));
            Assert.DoesNotContain("LIKE", QueryCondition.OperatorArray(ColumnType.Number));
            Assert.Equal(QueryCondition.OperatorArray(ColumnType.Number), QueryCondition.OperatorArray(ColumnType.DateTime));
            Assert.Throws<ArgumentOutOfRangeException>(() => new QueryCondition(Amount, "amount", ColumnType.Number, QueryCondition.Like, "5%"));
        }

        [Fact]
        public void FamilyIsInvalidForAnUnknownColumnABadValueOrAnEmptyGroupBelowTheRoot()
        {
            var validColumns = new List<QualifiedColumn> { Name, Amount }.AsReadOnly();
            QueryCondition root = new QueryCondition(ConditionKind.And);
            // An empty And group is valid as the root, so a query may have no WHERE clause at all.
            Assert.True(root.CheckFamilyValid(validColumns));

            QueryCondition unknownColumn = new QueryCondition(City, "city", ColumnType.Character, QueryCondition.IsNull);
            QueryCondition badValue = new QueryCondition(Amount, "amount", ColumnType.Number, QueryCondition.Equal, "lots");
            QueryCondition emptyGroup = new QueryCondition(ConditionKind.Or);
            QueryCondition good = new QueryCondition(Name, "name", ColumnType.Character, QueryCondition.Equal, "Ada");
            foreach (QueryCondition child in new[] { unknownColumn, badValue, emptyGroup, good })
            {
                root.Children.Add(child);
            }

            // One bad child makes the whole family invalid, yet IsThisValid is still set on every
            // child, including the valid one listed after the failures.
            Assert.False(root.CheckFamilyValid(validColumns));
            Assert.Equal(new[] { false, false, false, true },
                         new[] { unknownColumn.IsThisValid, badValue.IsThisValid, emptyGroup.IsThisValid, good.IsThisValid });
        }

        [Fact]
        public void ConditionReadBackFromItsDtoGivesTheSameSql()
        {
            QueryCondition root = new QueryCondition(ConditionKind.And);
            root.Children.Add(new QueryCondition(Amount, "amount", ColumnType.Number, QueryCondition.NotBetween, "10", "20"));
            // A condition built from a single string is kept as direct SQL text and written out as
            // given.
            root.Children.Add(new QueryCondition("c.name <> 'Bob'"));

            // Dto holds the tree without column types; ResetColumnTypes takes them from a
            // column-to-type map, here the one Tables builds.
            QueryCondition readBack = new QueryCondition(root.Dto());
            // As page 5 does on reload: the saved condition carries no column types.
            readBack.ResetColumnTypes(Tables().ColumnsToTypes);

            // Equal SQL shows that the operator, both values and the direct text all survive the
            // round trip.
            Assert.Equal(root.Sql("MySQL", false), readBack.Sql("MySQL", false));
        }
    }
}
