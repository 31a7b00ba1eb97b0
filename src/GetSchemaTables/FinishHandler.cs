using System.Collections.ObjectModel;

namespace AdHocQ.GetSchemaTables
{
	/// <summary>
	/// The query the worker was performing has resulted in the schema now held by the worker.
	/// </summary>
	public delegate void FinishHandler(ReadOnlyCollection<SchemaTable> schemaTables, string exceptionMessage);
}
