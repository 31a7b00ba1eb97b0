/*
 * Fetches a connection's schema tables on a worker thread and hands the outcome back through a
 * dispatcher. Start turns an ExternalException into its message and queues the finish delegate
 * with the table list and the error text.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using AdHocQ.GetSchemaTables;

namespace AdHocQ.GetSchemaTables
{
    public class DelegatedSchemaTables
    {
        private Dispatcher myDispatcher;
        private FinishHandler myFinishDelegate;
        private Connection myConnection;

        public DelegatedSchemaTables(Dispatcher dispatcher, FinishHandler finishDelegate, Connection connection)
        {
            this.myDispatcher = dispatcher;
            this.myFinishDelegate = finishDelegate;
            this.myConnection = connection;
        }

        /// <summary>
        /// From another thread...
        /// Invoke delegate when results are ready.
        /// </summary>
        public void Start()
        {
            ReadOnlyCollection<SchemaTable> schemaTables = null;
            string errorMessage = string.Empty;
            try
            {
                // Only ExternalException is caught; any other exception leaves Start before the
                // finish delegate is queued.
                schemaTables = this.myConnection.SchemaTables();
            }
            catch(ExternalException ex)
            {
                errorMessage = ex.Message;
            }

            // BeginInvoke runs the handler on the dispatcher's thread. On failure the tables are
            // null and the message is non-empty; on success the message is empty.
            this.myDispatcher.BeginInvoke(this.myFinishDelegate, schemaTables, errorMessage);
        }
    }
}
