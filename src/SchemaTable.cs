/*
 * Names a database table with an optional schema and gives it value semantics. Equality, ordering
 * and hashing all work on the dotted text from ToString, compared without regard to case. This
 * lets instances be sorted and used as keys, e.g. dbo.Orders and DBO.ORDERS count as the same
 * table.
 */
using System;

namespace AdHocQ
{
    public class SchemaTable : IComparable
    {
        /// <summary>
        /// Both parts empty gives a ToString of empty text.
        /// </summary>
        public SchemaTable() 
        {
            Schema = string.Empty;
            Table = string.Empty;
        }

        public SchemaTable(String schema, String table)
        {
            this.Schema = schema;
            this.Table = table;
        }

        public String Schema { get; set; }

        public String Table { get; set; }

        public static bool operator == (SchemaTable left, SchemaTable right) 
        {
            if (Object.ReferenceEquals(left, right)) 
            {
                return true;
            }
            // Casting to object keeps these null checks from calling this operator again.
            if ((object)left == null || (object)right == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator != (SchemaTable left, SchemaTable right) 
        {
            return !(left == right);
        }

        public static bool operator < (SchemaTable left, SchemaTable right)
        {
            // A null on either side makes both < and > return false.
            if ((object)left == null || (object)right == null) return false;
            return left.CompareTo(right) < 0;
        }

        public static bool operator > (SchemaTable left, SchemaTable right) 
        {
            if ((object)left == null || (object)right == null) return false;
            return left.CompareTo(right) > 0;
        }

        /// <summary>
        /// Orders by the full dotted name, so tables sort by schema first; a null or any other type
        /// throws ArgumentException.
        /// </summary>
        public Int32 CompareTo(Object obj) 
        {
            SchemaTable other = obj as SchemaTable;
            if (other != null) return String.Compare(this.ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);
            else throw new ArgumentException("object is not a SchemaTable");
        }

        public override bool Equals(Object obj) 
        {
            if (obj == null) return false;

            // The type test comes first, so Equals returns false instead of throwing for other
            // types.
            return obj is SchemaTable && this.CompareTo(obj) == 0;
        }

        public override Int32 GetHashCode() 
        {
            // Ignores case as Equals does, so equal tables share a hash.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.ToString());
        }

        public override String ToString() 
        {
            // A null or empty schema yields only the table name, so (null, "T") and ("", "T") are
            // equal.
            return String.IsNullOrEmpty(Schema) ? Table : Schema + "." + Table;
        }
    }
}
