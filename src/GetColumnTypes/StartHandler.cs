using System.Collections.ObjectModel;

namespace AdHocQ.GetColumnTypes
{
	/// <summary>
	/// Delegate for the function body representing the schema query. When this schema query starts, this function runs on
	/// its own thread in the producer-consumer design.
	/// </summary>
	public delegate void StartHandler(ReadOnlyCollection<SelectedTable> selectedTables);
}
