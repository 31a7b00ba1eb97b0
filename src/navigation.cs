using System;
using System.Windows.Controls;

namespace AdHocQ
{
  /// <summary>
  /// Pages of the query tool. PreviousPage and PreviousNavigationDisplay both switch on these
  /// values and must map each one to the same target.
  /// </summary>
  public enum NavigationPage
  {
    AskQuery,
    AskQueryWizard,
    AskQueryDirect,
    NewConnection,
    OpenConnection,
    OpenQuery,
    Results,
    Run
  }

  public sealed class Navigation
  {
    /// <summary>
    /// Maps a page to the page its Back action returns to. AskQuery and Run are starting points
    /// with no previous page, so they throw, as does any value not listed.
    /// </summary>
    public static NavigationPage PreviousPage(NavigationPage currentPage)
    {
      switch (currentPage)
      {
        case NavigationPage.AskQueryDirect:
        case NavigationPage.AskQueryWizard:
          return NavigationPage.AskQuery;
        case NavigationPage.NewConnection:
        case NavigationPage.OpenConnection:
        case NavigationPage.OpenQuery:
          // The connection and open-query pages are entered from Run, so Back returns there.
          return NavigationPage.Run;
        case NavigationPage.Results:
          return NavigationPage.AskQuery;
        case NavigationPage.AskQuery:
        case NavigationPage.Run:
          throw new Exception("Oh dear.");
        default:
          throw new Exception("Oh dear.");
      }
    }
    /// <summary>
    /// Same mapping as PreviousPage, wrapped for display in a menu. A change to one switch must be
    /// copied to the other.
    /// </summary>
    public static NavigationDisplay PreviousNavigationDisplay(NavigationPage currentPage)
    {
      switch (currentPage)
      {
        case NavigationPage.AskQueryDirect:
        case NavigationPage.AskQueryWizard:
          return new NavigationDisplay(NavigationPage.AskQuery);
        case NavigationPage.NewConnection:
        case NavigationPage.OpenConnection:
        case NavigationPage.OpenQuery:
          return new NavigationDisplay(NavigationPage.Run);
        case NavigationPage.Results:
          return new NavigationDisplay(NavigationPage.AskQuery);
        case NavigationPage.AskQuery:
        case NavigationPage.Run:
          throw new Exception("Oh dear.");
        default:
          throw new Exception("Oh dear.");
      }
    }
    /// <summary>
    /// The direct flag selects captions for a query typed as SQL rather than built step by step.
    /// </summary>
    public static string ResultsBackButtonContent(bool direct)
    {
      return direct ? "Back to ad-hoc query" : "Back to query";
    }
    public static string ResultsPageTitle(bool direct)
    {
      // The non-direct title counts this page as the last of three steps.
      return direct ? "Query results" : "Query results: Step 3 of 3";
    }
    public static string ResultsPreviousMenuContent(bool direct)
    {
      return direct ? "Go back to:" : "Recently visited:";
    }
    /// <summary>
    /// Entries for the Results page's previous-page menu. The direct list omits AskQueryDirect; the
    /// other list includes it.
    /// </summary>
    public static NavigationDisplay[] ResultsPreviousMenuItemHeaders(bool direct)
    {
      if (direct) { return new NavigationDisplay[]{ new NavigationDisplay(NavigationPage.AskQuery) ,
                                                   new NavigationDisplay(NavigationPage.Run) ,
                                                   new NavigationDisplay(NavigationPage.NewConnection) ,
                                                   new NavigationDisplay(NavigationPage.OpenConnection) ,
                                                   new NavigationDisplay(NavigationPage.OpenQuery) }; }
      return new NavigationDisplay[]{ new NavigationDisplay(NavigationPage.AskQuery) ,
                                      new NavigationDisplay(NavigationPage.Run) ,
                                      new NavigationDisplay(NavigationPage.AskQueryDirect) ,
                                      new NavigationDisplay(NavigationPage.NewConnection) ,
                                      new NavigationDisplay(NavigationPage.OpenConnection) ,
                                      new NavigationDisplay(NavigationPage.OpenQuery) };
    }
  }
}
