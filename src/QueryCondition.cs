using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AdHocQ
{
	/// <summary>
	/// A condition is WHERE clause condition.
	/// It can either be "AND" or "OR amongst its children, or a single relational condition like
	/// "Salary BETWEEN 1000 AND 2000".
	/// </summary>
	public class QueryCondition
	{
		/// <summary>
		/// An operator like "IS NULL" that takes zero arguments
		/// </summary>
		public static readonly string IsNull = "IS NULL";
		/// <summary>
		/// An operator like "IS NOT NULL" that takes zero arguments
		/// </summary>
		public static readonly string IsNotNull = "IS NOT NULL";
		/// <summary>
		/// An operator like "&lt;" that takes one argument
		/// </summary>
		public static readonly string LessThan = "<";
		/// <summary>
		/// An operator like "&lt;=" that takes one argument
		/// </summary>
		public static readonly string LessThanOrEqual = "<=";
		/// <summary>
		/// An operator like "=" that takes one argument
		/// </summary>
		public static readonly string Equal = "=";
		/// <summary>
		/// An operator like "&lt;&gt;" that takes one argument
		/// </summary>
		public static readonly string NotEqual = "<>";
		/// <summary>
		/// An operator like "&gt;=" that takes one argument
		/// </summary>
		public static readonly string GreaterThanOrEqual = ">=";
		/// <summary>
		/// An operator like "&gt;" that takes one argument
		/// </summary>
		public static readonly string GreaterThan = ">";
		/// <summary>
		/// An operator like "BETWEEN" that takes two arguments
		/// </summary>
		public static readonly string Between = "BETWEEN";
		/// <summary>
		/// An operator like "NOT BETWEEN" that takes two arguments
		/// </summary>
		public static readonly string NotBetween = "NOT BETWEEN";
		/// <summary>
		/// An operator like "LIKE" that takes one argument
		/// </summary>
		public static readonly string Like = "LIKE";
		/// <summary>
		/// An operator like "NOT LIKE" that takes one argument
		/// </summary>
		public static readonly string NotLike = "NOT LIKE";

		#region Member variables

		/// <summary>
		/// Kind (And, Or, Single)
		/// </summary>
		private readonly ConditionKind myKind;

		/// <summary>
		/// Children conditions (for AND, OR)
		/// </summary>
		private List<QueryCondition> myChildren;

		/// <summary>
		/// Operator <see cref="IsNull"/>, <see cref="LessThan"/>, <see cref="Equal"/>, <see cref="NotEqual"/>, <see cref="LessThanOrEqual"/>, <see cref="GreaterThanOrEqual"/>, <see cref="GreaterThan"/>, <see cref="Like"/>, <see cref="Between"/>, <see cref="NotBetween"/>
		/// </summary>
		private string myOperator;

		/// <summary>
		/// Column
		/// </summary>
		private QualifiedColumn myColumn;

		/// <summary>
		/// Alias for the column
		/// </summary>
		private string myAlias;

		/// <summary>
		/// Column's type (may be unknown)
		/// </summary>
		private ColumnType myColumnType;

		/// <summary>
		/// First value (for LIKE or BETWEEN)
		/// </summary>
		private string myValue1;

		/// <summary>
		/// Second value (for BETWEEN)
		/// </summary>
		private string myValue2;

		/// <summary>
		/// True if this condition was added directly.
		/// </summary>
		private bool myIsDirect;

		/// <summary>
		/// Is this valid on its own?  This flag is set when
		/// checking the whole family (not just this conditon) is valid.
		/// </summary>
		private bool myIsThisValid;

		/// <summary>
		/// The exact SQL to add (maybe null if <see cref="QueryCondition"/> created from object model).
		/// Only set if this was added Directly.
		/// </summary>
		private string mySql = string.Empty;

		#endregion

		#region Constructors

		/// <summary>
		/// This constructor only builds AND or OR nodes, and they start with no children. An empty
		/// node passes CheckFamilyValid only at the root; below the root it is marked invalid.
		/// </summary>
		public QueryCondition(ConditionKind kind)
		{
			if (kind != ConditionKind.And && kind != ConditionKind.Or)
			{
				throw new ArgumentOutOfRangeException("Unexpected kind " + kind + " for single argument constructor");
			}
			this.myKind = kind;
			this.myChildren = new List<QueryCondition>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryCondition"/> class, a Simple condition without arguments.
		/// like "Salary is null"
		/// </summary>
		/// <param name="column">Column being tested</param>
		/// <param name="alias">Name for this column</param>
		/// <param name="columnType">Column's type</param>
		/// <param name="op">Operator <see cref="IsNull"/></param>
		public QueryCondition(QualifiedColumn column, string alias, ColumnType columnType, string op)
		{
			// The operator is checked against the column type first, then against how many
			// arguments this constructor takes. An operator the type does not allow therefore
			// reports the type error, not the arity error.
			if (!OperatorArray(columnType).Contains(op))
			{
                throw new ArgumentOutOfRangeException("Unexpected operator " + op + " for column type: " + columnType);
            }
            if (!ZeroArgOps.Contains(op))
			{
				throw new ArgumentOutOfRangeException("Zero arguments supplied for operator " + op);
			}
			this.myKind = ConditionKind.Single;
			this.myColumn = column;
			this.myAlias = alias;
			this.myColumnType = columnType;
			this.myOperator = op;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryCondition"/> class, a Simple condition with one arguments.
		/// like "age &lt; 45"
		/// </summary>
		/// <param name="column">Column being tested</param>
		/// <param name="alias">Name for this column</param>
		/// <param name="columnType">Column's type</param>
		/// <param name="op">Operator <see cref="Equal"/>, <see cref="NotEqual"/>, <see cref="LessThan"/>, <see cref="LessThanOrEqual"/>, <see cref="GreaterThanOrEqual"/>, <see cref="GreaterThan"/>, <see cref="Like"/> </param>
		/// <param name="value">Value for the test</param>
		public QueryCondition(QualifiedColumn column, string alias, ColumnType columnType, string op, string value)
		{
			if (!OperatorArray(columnType).Contains(op))
			{
				throw new ArgumentOutOfRangeException("Unexpected operator " + op + " for column type: " + columnType);
			}
			if (!OneArgOps.Contains(op))
			{
				throw new ArgumentOutOfRangeException("One argument supplied for operator " + op);
			}
			this.myKind = ConditionKind.Single;
			this.myColumn = column;
			this.myAlias = alias;
			this.myColumnType = columnType;
			this.myOperator = op;
			this.myValue1 = value;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryCondition"/> class, a Simple condition with two arguments
		/// like "Salary between 2000 and 3000"
		/// </summary>
		/// <param name="column">Column being tested</param>
		/// <param name="alias">Name for this column</param>
		/// <param name="columnType">Column's type</param>
		/// <param name="op">Operator <see cref="Between"/>, <see cref="NotBetween"/></param>
		/// <param name="value1">First value</param>
		/// <param name="value2">Second value</param>
		public QueryCondition(QualifiedColumn column, string alias, ColumnType columnType, string op, string value1, string value2)
		{
			if (!OperatorArray(columnType).Contains(op))
			{
				throw new ArgumentOutOfRangeException("Unexpected operator " + op + " for column type: " + columnType);
			}
			if (!TwoArgOps.Contains(op))
			{
				throw new ArgumentOutOfRangeException("Two arguments supplied for operator " + op);
			}

			this.myKind = ConditionKind.Single;
			this.myColumn = column;
			this.myAlias = alias;
			this.myColumnType = columnType;
			this.myOperator = op;
			this.myValue1 = value1;
			this.myValue2 = value2;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryCondition"/> class, direct SQL
		/// With this constructor, we can't check SQL until right before it is used.
		/// Check it through <see cref="QueryCondition.CheckFamilyValid"/>
		/// </summary>
		/// <param name="sql">Direct SQL</param>
		public QueryCondition(string sql)
		{
			// Direct SQL has no column or type, so it is marked valid at once. CheckFamilyValid
			// and the Reset methods skip it, and Sql returns it word for word.
			if (String.IsNullOrEmpty(sql))
			{
				throw new InvalidOperationException("Can not have zero-length SQL condition");
			}
			this.myKind = ConditionKind.Single;
			this.mySql = sql;
			this.myIsDirect = true;
			this.myIsThisValid = true;			
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryCondition"/> class
		/// from its DTO, as read from XML.
		/// </summary>
		/// <param name="dto">DTO</param>
		public QueryCondition(ConditionDtoV1 dto)
		{
			// The DTO does not carry the alias or the column type. They stay unset until
			// ResetAliases and ResetColumnTypes run, and IsThisValid stays false until
			// CheckFamilyValid runs.
			this.myKind = StringToKind(dto.MyKind);
			this.myColumn = QualifiedColumn.Convert(dto.MyColumn);
			this.myOperator = dto.MyOperator;
			this.myValue1 = dto.MyValue1;
			this.myValue2 = dto.MyValue2;
			this.myIsDirect = dto.MyIsDirect;
			this.mySql = dto.MySql;
			this.myChildren = new List<QueryCondition>();
			// A children list is built for every kind, including Single. MyChildDtos must
			// therefore not be null.
			for (int ii = 0; ii < dto.MyChildDtos.Count; ii++)
			{
				this.myChildren.Add(new QueryCondition(dto.MyChildDtos[ii]));
			}
		}

		#endregion

		#region Properties

		public ConditionKind TheKind { get { return this.myKind; } }
		public IList<QueryCondition> Children { get { return this.myChildren; } }
		public string Operator { get { return this.myOperator; } }
		public QualifiedColumn Column { get { return this.myColumn; } }
		public bool IsThisValid { get { return this.myIsThisValid; } }

		/// <summary>
		/// True if this condition was added directly.
		/// </summary>
		public bool IsDirect { get { return this.myIsDirect; } }
		public string Value1 { get { return this.myValue1; } }
		public string Value2 { get { return this.myValue2; } }

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// Confirms that a value is correctly formated for its type, which is a string.
		/// For String type columns, this makes sure the value doesn't have a (') in it.
		/// For numbers or dates, it parses the string and sees if it gets the right type of object.
		/// </summary>
		/// <param name="colType">Column type</param>
		/// <param name="value">Value</param>
		/// <returns>An empty string if the value is okay; otherwise, an error message.</returns>
		public static string ValidateValue(ColumnType colType, string value)
		{
			if (colType == ColumnType.Character)
			{
				// Character values go into the SQL inside single quotes (see QuoteValue) with no
				// escaping, so a quote mark is refused. An empty string is accepted. The value
				// must not be null.
				if (value.Contains("\'"))
				{
					return "this can not contain a quote mark (\').";
				}
			}
			else if (colType == ColumnType.Number)
			{
				Double d;
				if (String.IsNullOrEmpty(value))
				{
					return "enter a number.";
				}
				// The text goes into the SQL as it is, so only the invariant form, such as 1234.5, is taken.
				else if (!Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				{
					return "this is not a number.";
				}
			}
			else if (colType == ColumnType.Boolean)
			{
				bool b;
				if (String.IsNullOrEmpty(value))
				{
					return "enter a boolean (e.g. true).";
				}
				else if (!Boolean.TryParse(value, out b))
				{
					return "this is not a boolean (e.g. true).";
				}
			}
			else if (colType == ColumnType.DateTime)
			{
				DateTime dt;
				if (String.IsNullOrEmpty(value))
				{
					return "enter a datetime.";
				}
				else if (!DateTime.TryParse(value, out dt))
				{
					return "this is not a datetime (e.g. " +
						DateTime.Now.ToString(Constants.DateTimeFormat, CultureInfo.CurrentCulture) + ").";
				}
			}

			// An empty string means the value is fine. CheckFamilyValid relies on this.
			return String.Empty;
		}

		/// <summary>
		/// These strings are written into the DTO, and StringToKind reads them back. Changing them
		/// breaks conditions that were saved before.
		/// </summary>
		public static string KindToString(ConditionKind kind)
		{
			if (kind == ConditionKind.And)
			{
				return "AND";
			}
			else if (kind == ConditionKind.Or)
			{
				return "OR";
			}
			else if (kind == ConditionKind.Single)
			{
				return "SINGLE";
			}
			else
			{
				throw new InvalidOperationException("Unrecognized kind " + kind);
			}
		}

		public static string ColumnTypeToString(ColumnType columnType)
		{
			if (columnType == ColumnType.Character)
			{
				return "character type";
			}
			if (columnType == ColumnType.DateTime)
			{
				return "datetime";
			}
			if (columnType == ColumnType.Number)
			{
				return "number";
			}
			if (columnType == ColumnType.Boolean)
			{
				return "boolean";
			}
			throw new ArgumentOutOfRangeException("Unexpected column type: " + columnType);
		}

		public static bool IsZeroArgOp(string op)
		{
			return ZeroArgOps.Contains(op);
		}

		public static bool IsOneArgOp(string op)
		{
			return OneArgOps.Contains(op);
		}

		public static bool IsTwoArgOp(string op)
		{
			return TwoArgOps.Contains(op);
		}

		/// <summary>
		/// Every operator belongs to exactly one of these three sets. Sql and CheckFamilyValid
		/// choose the form and how many values to check from that set.
		/// </summary>
		private static readonly string[] ZeroArgOps = new string[] { IsNull, IsNotNull };
		private static readonly string[] OneArgOps = new string[] { LessThan, LessThanOrEqual, Equal, NotEqual, GreaterThanOrEqual, GreaterThan, Like, NotLike };
		private static readonly string[] TwoArgOps = new string[] { Between, NotBetween };

		/// <summary>
		/// A new array is returned on each call. LIKE and NOT LIKE appear only for Character, and
		/// Boolean allows only null tests and equality.
		/// </summary>
		public static string[] OperatorArray(ColumnType colType)
		{
			if (colType == ColumnType.DateTime || colType == ColumnType.Number)
			{
				return new string[] { IsNull, IsNotNull, LessThan, LessThanOrEqual, Equal, NotEqual, GreaterThanOrEqual, GreaterThan, Between, NotBetween };
			}
			if (colType == ColumnType.Boolean)
			{
				return new string[] { IsNull, IsNotNull, Equal, NotEqual };
			}
			if (colType == ColumnType.Character)
			{
				return new string[] { IsNull, IsNotNull, LessThan, LessThanOrEqual,	Equal, NotEqual, GreaterThanOrEqual, GreaterThan, Between, NotBetween, Like, NotLike };
			}
			throw new ArgumentOutOfRangeException("Unexpected column type: " + colType);
		}

		/// <summary>
		/// The match is exact and case-sensitive against KindToString, so "and" is rejected.
		/// </summary>
		public static ConditionKind StringToKind(string valueKind)
		{
			if (valueKind == KindToString(ConditionKind.And))
			{
				return ConditionKind.And;
			}
			if (valueKind == KindToString(ConditionKind.Or))
			{
				return ConditionKind.Or;
			}
			if (valueKind == KindToString(ConditionKind.Single))
			{
				return ConditionKind.Single;
			}
			throw new InvalidOperationException("Unrecognized kind string" + valueKind);
		}

		/// <summary>
		/// Direct SQL has no column and is skipped. A Single condition whose column is not in the
		/// map falls back to the column's own text.
		/// </summary>
		public void ResetAliases(Dictionary<QualifiedColumn, string> columnsToAliases)
		{
			if (myIsDirect)
			{
				return;
			}
			if (myKind == ConditionKind.Single)
			{
				if (myColumn != null && columnsToAliases.ContainsKey(myColumn))
				{
					myAlias = columnsToAliases[myColumn];
				}
				else
				{
					myAlias = myColumn.ToString();
				}
			}
			else
			{
				for (int ii = 0; ii < myChildren.Count; ii++)
				{
					myChildren[ii].ResetAliases(columnsToAliases);
				}
			}
		}

		/// <summary>
		/// A column that is not in the map keeps its previous type.
		/// </summary>
		public void ResetColumnTypes(Dictionary<QualifiedColumn, ColumnType> columnsToTypes)
		{
			if (myIsDirect)
			{
				return;
			}
			if (myKind == ConditionKind.Single)
			{
				if (columnsToTypes.ContainsKey(myColumn))
				{
					myColumnType = columnsToTypes[myColumn];
				}
			}
			else
			{
				for (int ii = 0; ii < myChildren.Count; ii++)
				{
					myChildren[ii].ResetColumnTypes(columnsToTypes);
				}
			}
		}

		/// <summary>
		/// Determines whether, recursively, every condition is valid.
		/// Call this before asking for an SQL string, to make sure it is valid.
		/// If not valid, the properties <see cref="IsThisValid"/>-indicates
		/// which condition is problematic.
		/// </summary>
		/// <param name="validColumns">Columns that are in the database.</param>
		/// <returns>True if valid, otherwise false.</returns>
		public bool CheckFamilyValid(ReadOnlyCollection<QualifiedColumn> validColumns)
		{
			// The public call treats this node as the root, so an empty top-level AND or OR counts
			// as valid.
			return CheckFamilyValid(validColumns, true);
		}

		/// <summary>
		/// Converts to SQL.
		/// </summary>
		/// <param name="databaseType">The type of database (as it appears in the vendor registry).</param>
		/// <param name="useAlias">Use the column alias?</param> 
		/// <returns>The SQL string (including parenthesis)for this condition.</returns>
		public string Sql(string databaseType, bool useAlias)
		{
			if (myKind == ConditionKind.And)
			{
				// For example, two children give "\n(a) AND (b)\n". With no children the result is
				// just "\n\n".
				string result = "\n";
				for (int ii = 0; ii < myChildren.Count; ii++)
				{
					if (ii != 0)
					{
						result += " AND ";
					}
					result += "(" + myChildren[ii].Sql(databaseType, useAlias) + ")";
				}
				return result + "\n";
			}
			if (myKind == ConditionKind.Or)
			{
				string result = "\n";
				for (int ii = 0; ii < myChildren.Count; ii++)
				{
					if (ii != 0)
					{
						result += " OR ";
					}
					result += "(" + myChildren[ii].Sql(databaseType, useAlias) + ")";
				}
				return result + "\n";
			}
			// Direct SQL takes precedence over any column or operator data.
			if (!String.IsNullOrEmpty(mySql))
			{
				return mySql;
			}
			if (ZeroArgOps.Contains(myOperator))
			{
				return ColumnOrAlias(useAlias) + " " + myOperator;
			}
			if (OneArgOps.Contains(myOperator))
			{
				return ColumnOrAlias(useAlias) + " " + myOperator + " " + QuoteValue(databaseType, myValue1);
			}
			if (TwoArgOps.Contains(myOperator))
			{
				// For example, a Number column gives "Salary BETWEEN 1000 AND 2000". A Character
				// column with values a and b gives "Name BETWEEN 'a' AND 'b'".
				return ColumnOrAlias(useAlias) + " " + myOperator + " " + QuoteValue(databaseType, myValue1) + " AND " + QuoteValue(databaseType, myValue2);
			}
			throw new InvalidProgramException("Can not create SQL");
		}

		public ConditionDtoV1 Dto()
		{
			List<ConditionDtoV1> dtos = new List<ConditionDtoV1>();
			if (this.myChildren != null)
			{
				for (int ii = 0; ii < this.myChildren.Count; ii++)
				{
					dtos.Add(this.myChildren[ii].Dto());
				}
			}
			// The alias and column type are left out of the DTO. The DTO constructor leaves them
			// for the Reset methods to restore.
			string kindAsString = KindToString(this.myKind);
			string column = null;
			if (this.myColumn != null)
			{
				column = this.myColumn.ToString();
			}
			return new ConditionDtoV1(kindAsString, column, this.myOperator, this.myValue1, this.myValue2, this.myIsDirect,
				this.mySql, dtos.AsReadOnly());
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Determines whether, recursively, every condition is valid.
		/// </summary>
		/// <param name="validColumns">Columns that are in the database.</param>
		/// <param name="isRoot">Is this the root of the condition.</param>
		/// <returns>True if valid, otherwise false.</returns>
		private bool CheckFamilyValid(ReadOnlyCollection<QualifiedColumn> validColumns, bool isRoot)
		{
			// The flag is set back to true first, so a false left over from an earlier check is
			// cleared.
			this.myIsThisValid = true;
			if (myIsDirect)
			{
				myIsThisValid = true;
				return true;
			}
			else if (myKind == ConditionKind.Single)
			{
				if (!validColumns.Contains(myColumn))
				{
					myIsThisValid = false;
					return false;
				}
				if (!OperatorArray(myColumnType).Contains(myOperator))
				{
					myIsThisValid = false;
					return false;
				}
                // ValidateValue returns an empty string on success, so any text at all means
                // failure.
                if (OneArgOps.Contains(myOperator) && !String.IsNullOrEmpty(ValidateValue(myColumnType, myValue1)))
                {
                    myIsThisValid = false;
                    return false;
                }
                if (TwoArgOps.Contains(myOperator) &&
                    (!String.IsNullOrEmpty(ValidateValue(myColumnType, myValue1)) || !String.IsNullOrEmpty(ValidateValue(myColumnType, myValue2))))
                {
                    myIsThisValid = false;
                    return false;
                }
                myIsThisValid = true;
				return true;
			}
			else
			{
				// Make sure And, Or have children
				if (myChildren.Count == 0 && !isRoot)
				{
					myIsThisValid = false;
					return false;
				}

				// Make sure every branch is complete.
				myIsThisValid = true;

				// The loop does not stop at the first invalid child. Every descendant's
				// IsThisValid must be refreshed so the caller can show which conditions are wrong.
				bool familyValid = true;
				for (int ii = 0; ii < this.myChildren.Count; ii++)
				{
					bool valid = myChildren[ii].CheckFamilyValid(validColumns, false);
					if (familyValid)
					{
						familyValid = valid;
					}
				}
				return familyValid;
			}
		}

		private string ColumnOrAlias(bool useAlias)
		{
			if (useAlias)
			{
				return this.myAlias;
			}
			else
			{
				return this.myColumn.ToString();
			}
		}

		private string QuoteValue(string databaseType, string value)
		{
			// Numbers and booleans go in unquoted. This relies on ValidateValue having accepted
			// them.
			if (myColumnType == ColumnType.Number)
			{
				return value;
			}
			if (myColumnType == ColumnType.Boolean)
			{
				return value;
			}
			if (myColumnType == ColumnType.DateTime)
			{
				// MS Access 2000 takes dates as #value#. Other databases get a single-quoted
				// string.
				if (databaseType == Connection.MSAccess2000)
				{
					return "#" + value + "#";
				}
			}
			return "'" + value + "'";
		}

		#endregion
	}
}
