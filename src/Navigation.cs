/*
 * Turns wizard pages into page numbers, titles, and button and menu captions. A page's number is
 * its enum value plus one, and numbers map back to pages the same way, so the page order follows
 * the enum. A direct query goes straight from the query page to results, so the results page gets
 * its own number. It therefore has its own Results methods, and the page-based methods throw when
 * given it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AdHocQ
{
    /// <summary>
    /// Encapsulates controller logic for navigating between pages.
    /// </summary>
    public sealed class Navigation
    {
        private Navigation()
        {}

        public static NavigationPage PreviousPage(NavigationPage page)
        {
            // Page number 1 has nothing before it, so it throws here.
            int pageNum = Navigation.PageToNum(page);
            if(pageNum < 2)
            {
                throw new ArgumentOutOfRangeException("No previous page for this page: " + page);
            }

            return Navigation.NumToPage(pageNum - 1);
        }

        public static NavigationPage NextPage(NavigationPage page)
        {
            // Results is the last page; every other page maps to the enum value one higher.
            if(page == NavigationPage.Results)
            {
                throw new ArgumentOutOfRangeException("No page after the last page: " + page);
            }

            int pageNum = Navigation.PageToNum(page);
            return Navigation.NumToPage(pageNum + 1);
        }

        public static string PageTitle(NavigationPage page)
        {
            if(page == NavigationPage.Results)
            {
                throw new ArgumentOutOfRangeException("Results page should be handled separately: " + page);
            }

            // For example, a page numbered 3 whose text is Tables gets the title 3 Tables.
            int pageNum = Navigation.PageToNum(page);
            string pageText = Navigation.PageToText(page);
            return Navigation.PageTitle(pageNum, pageText);
        }

        public static string ResultsPageTitle(bool isDirect)
        {
            // Results uses the number that depends on directness rather than its enum position.
            int pageNum = Navigation.ResultsPageToNum(isDirect);
            string pageText = Navigation.PageToText(NavigationPage.Results);
            return Navigation.PageTitle(pageNum, pageText);
        }

        /// <summary>
        /// Content of the back button, with an accelerator for the previous page number.
        /// </summary>
        public static string BackButtonContent(NavigationPage page)
        {
            if(page == NavigationPage.Results)
            {
                throw new ArgumentOutOfRangeException("Results page should be handled separately: " + page);
            }

            // The first page has no back button, so any number below 2 throws.
            int pageNum = Navigation.PageToNum(page);
            if(pageNum < 2)
            {
                throw new ArgumentOutOfRangeException("No back button for this page: " + page);
            }
            return Navigation.BackButtonContent(pageNum);
        }

        public static string ResultsBackButtonContent(bool isDirect)
        {
            int pageNum = Navigation.ResultsPageToNum(isDirect);
            return Navigation.BackButtonContent(pageNum);
        }

        /// <summary>
        /// Content of the next button, with an accelerator for the next page number.
        /// </summary>
        public static string NextButtonContent(NavigationPage page)
        {
            if(page == NavigationPage.Results)
            {
                throw new ArgumentOutOfRangeException("No page after the last page: " + page);
            }
            int pageNum = Navigation.PageToNum(page);
            // The leading underscore marks the WPF access key. For page 3 the caption is _4 Next
            // >, and Alt+4 presses the button.
            return "_" + (pageNum + 1) + " Next >";
        }

        public static string PreviousMenuContent(NavigationPage page)
        {
            if(page == NavigationPage.Results)
            {
                throw new ArgumentOutOfRangeException("Results page should be handled separately: " + page);
            }
            int pageNum = Navigation.PageToNum(page);
            return Navigation.PreviousMenuContent(pageNum);
        }

        public static string ResultsPreviousMenuContent(bool isDirect)
        {
            int pageNum = Navigation.ResultsPageToNum(isDirect);
            return Navigation.PreviousMenuContent(pageNum);
        }

        /// <summary>
        /// Builds the entries for the menu of earlier pages, each pairing a page with its title.
        /// </summary>
        public static ReadOnlyCollection<NavigationDisplay> PreviousMenuItemHeaders(NavigationPage page)
        {
            if(page == NavigationPage.Results)
            {
                throw new ArgumentOutOfRangeException("Results page should be handled separately: " + page);
            }

            List<NavigationDisplay> headers = new List<NavigationDisplay>();
            int pageNum = Navigation.PageToNum(page);
            // Counts down from the current page, so the current page comes first. For page 3 the
            // titles are for pages 3, 2 and 1.
            for(int number = pageNum; number > 0; number--)
            {
                NavigationPage onePage = Navigation.NumToPage(number);
                string numHeader = Navigation.PageTitle(onePage);
                headers.Add(new NavigationDisplay(onePage, numHeader));
            }

            return headers.AsReadOnly();
        }

        public static ReadOnlyCollection<NavigationDisplay> ResultsPreviousMenuItemHeaders(bool isDirect)
        {
            List<NavigationDisplay> headers = new List<NavigationDisplay>();

            // Results goes first with its own title, because PageTitle throws for the Results
            // page.
            headers.Add(new NavigationDisplay(NavigationPage.Results, Navigation.ResultsPageTitle(isDirect)));

            int pageNum = Navigation.ResultsPageToNum(isDirect);
            // Starts one below the results number. For a direct query the list goes on with the
            // query page and the pages before it, leaving out the pages a direct query never
            // visits.
            for(int number = pageNum - 1; number > 0; number--)
            {
                NavigationPage onePage = Navigation.NumToPage(number);
                string numHeader = Navigation.PageTitle(onePage);
                headers.Add(new NavigationDisplay(onePage, numHeader));
            }
            return headers.AsReadOnly();
        }

        private static NavigationPage NumToPage(int pageNum)
        {
            // This is the inverse of PageToNum with no range check, so callers must pass numbers
            // that belong to real pages.
            return (NavigationPage)(pageNum - 1);
        }

        private static int PageToNum(NavigationPage page)
        {
            return (int)page + 1;
        }

        // A direct query goes straight from the query page to the results.
        private static int ResultsPageToNum(bool isDirect)
        {
            if(isDirect)
            {
                // If AskQuery is page 2, a direct query's results page is 3, whatever Results'
                // enum position is.
                return PageToNum(NavigationPage.AskQuery) + 1;
            }
            else
            {
                // A query that is not direct keeps Results' own position in the enum order.
                return PageToNum(NavigationPage.Results);
            }
        }

        private static string PageToText(NavigationPage page)
        {
            switch(page)
            {
                case NavigationPage.AskConnection:
                    return "Database Connection";
                case NavigationPage.AskQuery:
                    return "Query";
                case NavigationPage.AskTables:
                    return "Tables";
                case NavigationPage.AskAliases:
                    return "Aliases";
                case NavigationPage.AskConditions:
                    return "_Conditions";
                case NavigationPage.AskSelect:
                    return "Select Columns";
                case NavigationPage.AskAggregate:
                    return "Individual or Aggregate Values";
                case NavigationPage.AskOrder:
                    return "Order";
                case NavigationPage.Results:
                    return "Results";
                default:
                    // Any value outside the named pages, such as a cast from an out-of-range
                    // number, throws.
                    throw new ArgumentOutOfRangeException("Unknown page " + page);
            }
        }

        private static string PageTitle(int pageNum, string text)
        {
            return pageNum + " " + text;
        }

        private static string BackButtonContent(int pageNum)
        {
            // The number shown is the page being returned to: page 4 gives < _3 Back.
            return "< _" + (pageNum - 1) + " Back";
        }

        private static string PreviousMenuContent(int pageNum)
        {
            // Page 4 gives _4..., the caption of a menu that lists pages up to 4.
            return "_" + pageNum + "...";
        }
    }
}
