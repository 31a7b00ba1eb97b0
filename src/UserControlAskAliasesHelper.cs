namespace AdHocQ
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Given aliases from user - make sure they are unique = alias and column -- convenience method for UserControlAskAliases
    /// </summary>
    public sealed class UserControlAskAliasesHelper
    {
        private UserControlAskAliasesHelper()
        {
        }

        /// <summary>
        /// Ensure given aliases are unique = alias and column
        /// </summary>
        /// <param name="columnAliases">aliases and columns to check</param>
        /// <returns>an error message or an empty string if alias validation has passed</returns>
        public static string ValidateAliases(Dictionary<QualifiedColumn, string> columnAliases)
        {
            // repeatedNames collects each clashing alias once; emptyNames lists the columns that
            // still need an alias.
            List<string> repeatedNames = new List<string>();
            List<QualifiedColumn> emptyNames = new List<QualifiedColumn>();
            foreach (KeyValuePair<QualifiedColumn, string> columnAlias in columnAliases)
            {
                string alias = columnAlias.Value;
                QualifiedColumn column = columnAlias.Key;
                // Empty aliases and aliases already reported are not compared again.
                if (!string.IsNullOrEmpty(alias) && !repeatedNames.Contains(alias))
                {
                    // OK -- plan to find field matches
                    foreach (KeyValuePair<QualifiedColumn, string> theOtherColumnAlias in columnAliases)
                    {
                        string theOtherAlias = theOtherColumnAlias.Value;
                        QualifiedColumn theOtherColumn = theOtherColumnAlias.Key;
                        // Reference comparison, so each entry is compared only with the other
                        // columns.
                        if (column != theOtherColumn)
                        {
                            // Case-insensitive in the current culture; an alias clashes when it
                            // equals another alias or another column's full name.
                            if (string.Compare(alias, theOtherAlias, true, CultureInfo.CurrentCulture) == 0 ||
                                string.Compare(alias, theOtherColumn.ToString(), true, CultureInfo.CurrentCulture) == 0)
                            {
                                // we have a match
                                if (!repeatedNames.Contains(alias))
                                {
                                    repeatedNames.Add(alias);
                                }
                            }
                        }
                    }
                }

                // Throws on a null alias; only empty strings are expected here.
                if (alias.Length == 0)
                {
                    emptyNames.Add(column);
                }
            }

            // end idiom test to check for no aliases repeated

            string message = string.Empty;
            // Both sections can appear, one after the other, joined by a newline.
            if (repeatedNames.Count > 0)
            {
                message += "Can not have repeated names:";
                foreach (string repeatedName in repeatedNames)
                {
                    message += "\n   " + repeatedName;
                }
            }

            if (emptyNames.Count > 0)
            {
                if (!string.IsNullOrEmpty(message))
                {
                    message += "\n";
                }

                message += "Aliases must be specified for these columns:";
                foreach (QualifiedColumn emptyName in emptyNames)
                {
                    message += "\n   " + emptyName;
                }
            }

            // An empty string means the aliases passed.
            return message;
        }
    }
}
