namespace AdHocQ
{
    /// <summary>
    /// Get the results from a version check
    /// </summary>
    public class ParseVersionMessageResults
    {
        /// <summary>
        /// Construct a results object
        /// </summary>
        /// <param name="theMessage">The message from the remote source</param>
        /// <param name="theCurrent">The most up-to-date version at the remote</param>
        public ParseVersionMessageResults(string theMessage, string theCurrent)
        {
            // A plain holder for a version check: the message text and the newest version
            // reported.
            this.Message = theMessage;
            this.Current = theCurrent;
        }

        /// <summary>
        /// Gets or sets the message -- the version comment
        /// </summary>
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the current version at the remote source
        /// </summary>
        public string Current
        {
            get;
            set;
        }
    }
}
