using System.Collections.Generic;

namespace AdHocQ.GetColumnTypes
{
	/// <summary>
	/// The query the worker was performing has resulted in the schema now held by the worker.
	/// </summary>
	public delegate void FinishHandler(Dictionary<QualifiedColumn, ColumnType> columnTypes, string exceptionMessage);
}
