/*
 * Holds a column name with an optional dot-joined prefix and treats it as a value compared without
 * regard to case. Convert splits text at its last dot into the two parts, and ToString joins them
 * again. Equality, ordering and hashing all work on that joined text under ordinal ignore-case
 * rules, so columns that differ only in letter case count as equal, hash the same and serve as one
 * dictionary key.
 */
using System;
using System.Linq;

namespace AdHocQ
{
    /// <summary>
    /// Compared through its joined text; a column with an empty bare part yields null text, which
    /// sorts before any other.
    /// </summary>
    public class QualifiedColumn : IComparable
    {
        private string myBareColumn;


        public QualifiedColumn()
        {
            this.Qualification = string.Empty;
            this.myBareColumn = string.Empty;
        }

        /// <summary>
        /// Both parts are stored as given; null or empty qualification means no prefix.
        /// </summary>
        public QualifiedColumn(string qualification, string bareColumn)
        {
            this.Qualification = qualification;
            this.myBareColumn = bareColumn;
        }


        public bool HasQualification
        {
            get { return !string.IsNullOrEmpty(this.Qualification); }
        }

        public string Qualification { get; set; }

        public string BareColumn
        {
            get { return this.myBareColumn; }
        }


        public static string ToString(QualifiedColumn qualifiedColumn)
        {
            if (qualifiedColumn == null) {
                return string.Empty;
            }
            else {
                return qualifiedColumn.ToString();
            }
        }


        /// <summary>
        /// Empty or null text gives null. Only the last dot splits: for "dbo.Orders.Id" the words
        /// are dbo, Orders and Id, so bare is "Id" and the prefix is the first 13 - 2 - 1 = 10
        /// characters, "dbo.Orders". Text without a dot becomes a bare column with an empty prefix.
        /// </summary>
        public static QualifiedColumn Convert(string qualifiedColumnText)
        {
            if (string.IsNullOrEmpty(qualifiedColumnText))
                return null;

            string qual = string.Empty;
            string bare = qualifiedColumnText;

            if (qualifiedColumnText.IndexOf('.') >= 0) {
                string[] words = qualifiedColumnText.Split('.');
                bare = words.Last();
                qual = qualifiedColumnText.Substring(0, qualifiedColumnText.Length - bare.Length - 1);
            }

            return new QualifiedColumn(qual, bare);
        }


        public static bool operator ==(QualifiedColumn left, QualifiedColumn right)
        {
            // Same instance, including both null, is equal before any null test.
            if (object.ReferenceEquals(left, right)) {
                return true;
            }

            // null checking
            if ((object)left == null || (object)right == null) {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(QualifiedColumn left, QualifiedColumn right)
        {
            return !(left == right);
        }

        /// <summary>
        /// A null on either side makes both &lt; and &gt; false rather than throwing.
        /// </summary>
        public static bool operator <(QualifiedColumn left, QualifiedColumn right)
        {
            // null checking
            if ((object)left == null || (object)right == null) {
                return false;
            }

            return left.CompareTo(right) < 0;
        }

        public static bool operator >(QualifiedColumn left, QualifiedColumn right)
        {
            // null checking
            if ((object)left == null || (object)right == null) {
                return false;
            }

            return left.CompareTo(right) > 0;
        }

        /// <summary>
        /// Ordinal ignore-case comparison of joined text, so "T.Col" and "t.COL" give 0; a
        /// non-column argument throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            QualifiedColumn other = obj as QualifiedColumn;
            if (other != null) {
                return string.Compare(this.ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);
            }
            else {
                throw new ArgumentException("object is not a QualifiedColumn");
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Kept in step with GetHashCode, which uses the same case-blind rule, so equal columns
            // hash alike.
            return obj is QualifiedColumn && this.CompareTo(obj) == 0;
        }

        public override int GetHashCode()
        {
            // ToString may be null when the bare column is empty, so an empty string stands in to
            // hash.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.ToString() ?? string.Empty);
        }

        /// <summary>
        /// A missing bare column yields null even if a prefix is set; otherwise the prefix, when
        /// present, is joined with a single dot.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(this.myBareColumn)) {
                return null;
            }
            else if (string.IsNullOrEmpty(this.Qualification)) {
                return this.myBareColumn;
            }
            else {
                return this.Qualification + "." + this.myBareColumn;
            }
        }
    }
}
