using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace AdHocQ.GetColumnTypes {

    /// <summary>
    /// Loads the column-types of the selected tables and hands the result
    /// back to a finish delegate via a dispatcher.
    /// </summary>
    public class DelegatedColumnTypes {

        /// <summary>
        /// Dispatcher to manage threading.
        /// </summary>
        private Dispatcher myDispatcher;

        /// <summary>
        /// Class's own finish delegate.
        /// </summary>
        private FinishHandler myFinishDelegate;

        /// <summary>
        /// Connection being used.
        /// </summary>
        private Connection myConnection;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dispatcher">Dispatcher for threading.</param>
        /// <param name="finishDelegate">Finish method to call once complete.</param>
        /// <param name="connection">Database connection.</param>
        public DelegatedColumnTypes(Dispatcher dispatcher, FinishHandler finishDelegate, Connection connection) {
            this.myDispatcher = dispatcher;
            this.myFinishDelegate = finishDelegate;
            this.myConnection = connection;
        }

        /// <summary>
        /// Begins to load the column-types.
        /// An empty set of column-types is sent back along with the error message
        /// if loading fails.
        /// </summary>
        /// <param name="selectedTables">Tables to be selected.</param>
        public void Start(ReadOnlyCollection<SelectedTable> selectedTables) {
            // Starts empty so the finish delegate gets an empty map, never null, when loading
            // fails.
            System.Collections.Generic.Dictionary<QualifiedColumn, ColumnType> qcToColumnType =
                new System.Collections.Generic.Dictionary<QualifiedColumn, ColumnType>();
            string exceptionMessage = string.Empty;
            try {
                qcToColumnType = this.myConnection.ColumnTypes(selectedTables);
            }
            catch (ExternalException ex) {
                exceptionMessage = ex.Message;
            }
            // Posts the result back to the dispatcher's thread, so the finish handler may touch UI
            // elements.
            this.myDispatcher.BeginInvoke(this.myFinishDelegate, qcToColumnType, exceptionMessage);
        }
    }
}
