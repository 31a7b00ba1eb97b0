using System;
using System.Collections.Generic;

namespace AdHocQ
{
    /// <summary>
    /// A string collection is a list of strings.
    /// </summary>
    public class StringCollection : List<String>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public StringCollection() { }
    }
}
