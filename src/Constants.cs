namespace AdHocQ {

    /// <summary>
    /// Holds constant values used across the application.
    /// </summary>
    public sealed class Constants {

        /// <summary>
        /// App version.
        /// </summary>
        public const string Version = "4.0.6";

        /// <summary>
        /// Format used for output of datetimes.
        /// </summary>
        public const string DateTimeFormat = "dd-MMM-yyyy HH:mm:ss";

        /// <summary>
        /// Private constructor so this can't be instantiated.
        /// </summary>
        private Constants() { }
    }
}
