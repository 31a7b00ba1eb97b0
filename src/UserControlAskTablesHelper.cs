using System.Text.RegularExpressions;

namespace AdHocQ {

    /// <summary>
    /// Contains static functions to allow easier unit testing of the
    /// user interface class.
    /// </summary>
    public sealed class UserControlAskTablesHelper {

        /// <summary>
        /// Returned string when checks succeed.
        /// </summary>
        public const string CheckTableAliasOkay = "";

        /// <summary>
        /// Error when empty alias identified.
        /// </summary>
        public const string CheckTableAliasEmpty = "Aliases can not be empty";

        /// <summary>
        /// Error when alias contains illegal character.
        /// </summary>
        public const string CheckTableAliasIllegal = "Aliases must only contain letters, numbers and underscores (_)";

        /// <summary>
        /// Error when alias does not start with a letter.
        /// </summary>
        public const string CheckTableAliasBadStart = "Aliases must start with a letter";

        /// <summary>
        /// Error when alias is too long (since it costs display space).
        /// </summary>
        public const string CheckTableAliasTooLong = "Aliases can not be greater than thirty characters in length";

        /// <summary>
        /// Private constructor as static functions only.
        /// </summary>
        private UserControlAskTablesHelper() { }

        /// <summary>
        /// Checks a table alias is legal.
        /// Allows static unit testing.
        /// </summary>
        /// <param name="tableAlias">The alias name.</param>
        /// <returns>Empty string if okay, otherwise a plain English explanation of why the alias failed the check.</returns>
        public static string CheckTableAlias(string tableAlias) {
            // Null and empty get the same message; all other checks rely on at least one
            // character.
            if (string.IsNullOrEmpty(tableAlias)) {
                return UserControlAskTablesHelper.CheckTableAliasEmpty;
            }

            // Not allowed to have none-alpha-numeric characters.
            Regex alphaDigitRegex = new Regex("[^a-zA-Z0-9_]");
            if (alphaDigitRegex.IsMatch(tableAlias)) {
                return UserControlAskTablesHelper.CheckTableAliasIllegal;
            }

            // Must start with a letter.
            Regex alphaRegex = new Regex("[^a-zA-Z]");
            // Checked after the character test, so here the first character can only be a digit or
            // underscore; for example "1a" and "_a" fail.
            if (alphaRegex.IsMatch(tableAlias.Substring(0, 1))) {
                return UserControlAskTablesHelper.CheckTableAliasBadStart;
            }

            // Must not be more than thirty characters - one reason is impact on
            // the column headings in the grid view.
            if (tableAlias.Length > 30) {
                return UserControlAskTablesHelper.CheckTableAliasTooLong;
            }

            return UserControlAskTablesHelper.CheckTableAliasOkay;
        }
    }
}
