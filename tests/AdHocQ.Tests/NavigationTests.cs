/*
 * Checks the wizard navigation: the order of the NavigationPage values, and the titles, button
 * captions and menu headers each page shows. Pages are numbered from 1, and the underscore in a
 * caption marks the digit after it as the access key.
 */
using Xunit;

namespace AdHocQ.Tests
{
    public class NavigationTests
    {
        [Fact]
        public void NextFromAskConnectionReachesEveryPageInOrderAndBackReturns()
        {
            NavigationPage[] expected = { NavigationPage.AskConnection, NavigationPage.AskQuery, NavigationPage.AskTables,
                                          NavigationPage.AskAliases, NavigationPage.AskConditions, NavigationPage.AskSelect,
                                          NavigationPage.AskAggregate, NavigationPage.AskOrder, NavigationPage.Results };
            NavigationPage page = NavigationPage.AskConnection;
            Assert.Equal("1 Database Connection", Navigation.PageTitle(page));
            Assert.Equal("_2 Next >", Navigation.NextButtonContent(page));
            // number is the 1-based position of the page that Next reaches, from 2 up to 9 for
            // Results, so expected[number - 1] is that page.
            for (int number = 2; number <= expected.Length; number++)
            {
                NavigationPage next = Navigation.NextPage(page);
                Assert.Equal(expected[number - 1], next);
                Assert.Equal(page, Navigation.PreviousPage(next));
                // The Results title and Back caption depend on whether the query was typed
                // directly, so they are checked through the Results methods instead.
                if (next != NavigationPage.Results)
                {
                    Assert.StartsWith(number + " ", Navigation.PageTitle(next));
                    Assert.Equal("< _" + (number - 1) + " Back", Navigation.BackButtonContent(next));
                    Assert.Equal("_" + (number + 1) + " Next >", Navigation.NextButtonContent(next));
                    // The menu of earlier pages has one header for each page from 1 up to the
                    // current one.
                    Assert.Equal(number, Navigation.PreviousMenuItemHeaders(next).Count);
                }
                page = next;
            }
            Assert.Equal("9 Results", Navigation.ResultsPageTitle(false));
            Assert.Equal("< _8 Back", Navigation.ResultsBackButtonContent(false));
        }

        [Fact]
        public void DirectQueryResultsArePageThreeAndFirstAndLastPagesHaveNoFurtherStep()
        {
            // After typed SQL the wizard goes from page 2 straight to Results, which is then
            // numbered 3 and whose Back leads to page 2.
            Assert.Equal("3 Results", Navigation.ResultsPageTitle(true));
            Assert.Equal("< _2 Back", Navigation.ResultsBackButtonContent(true));
            Assert.Equal("_3...", Navigation.ResultsPreviousMenuContent(true));
            Assert.Equal(new[] { "3 Results", "2 Query", "1 Database Connection" },
                         System.Linq.Enumerable.Select(Navigation.ResultsPreviousMenuItemHeaders(true), d => d.ToString()));
            // There is no page before the first or after Results, and asking for one throws.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => Navigation.PreviousPage(NavigationPage.AskConnection));
            Assert.Throws<System.ArgumentOutOfRangeException>(() => Navigation.NextPage(NavigationPage.Results));
        }
    }
}
