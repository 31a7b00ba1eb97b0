namespace AdHocQ
{
    /// <summary>
    /// Provide string for navigation combo box.
    /// </summary>
    public class NavigationDisplay
    {
        /// <summary>
        /// Holds the page this entry navigates to.
        /// </summary>
        private NavigationPage myPage;
        private string myDisplayText;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="page">page identification</param>
        /// <param name="displayText">navigation display text</param>
        public NavigationDisplay(NavigationPage page, string displayText)
        {
            myPage = page;
            myDisplayText = displayText;
        }

        /// <summary>
        /// Page.
        /// </summary>
        public NavigationPage Page
        {
            get { return myPage; }
        }

        /// <summary>
        /// Report text.
        /// </summary>
        /// <returns>text</returns>
        public override string ToString()
        {
            return myDisplayText;
        }
    }
}
