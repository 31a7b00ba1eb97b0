namespace AdHocQ.SendConnectionTest
{
    using System;
    using System.Windows.Threading;

    /// <summary>
    /// Test a DB connection, present results
    /// </summary>
    public class DelegatedTestConnection
    {
        /// <summary>
        /// The dispatcher -- once connection is tested, call back to main thread using this dispatcher
        /// </summary>
        private Dispatcher myDispatcher;

        /// <summary>
        /// The code to run in main thread to perform UI update
        /// </summary>
        private FinishHandler myFinishDelegate;

        /// <summary>
        /// The connection string to test and DB type
        /// </summary>
        private Connection myConnection;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegatedTestConnection" /> class
        /// The stage is ready to test the connection in the background
        /// </summary>
        /// <param name="dispatcher">-dispatcher to reach back to main thread</param>
        /// <param name="finishDelegate">The delegate to run in main thread</param>
        /// <param name="connection">The connection string and DB Type to test</param>
        public DelegatedTestConnection(Dispatcher dispatcher, FinishHandler finishDelegate, Connection connection)
        {
            this.myDispatcher = dispatcher;
            this.myFinishDelegate = finishDelegate;
            this.myConnection = connection;
        }

        /// <summary>
        /// Test the connection to see if it is valid
        /// </summary>
        public void Start()
        {
            // Runs on the calling thread, so call Start from a background thread to keep the UI
            // free.
            string message = this.myConnection.TestConnection();
            // BeginInvoke queues the finish delegate on the dispatcher's thread with the test
            // message and does not wait for it.
            this.myDispatcher.BeginInvoke(this.myFinishDelegate, message);
        }
    }
}
