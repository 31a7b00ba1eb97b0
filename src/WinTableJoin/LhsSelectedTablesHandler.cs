using System.Collections.ObjectModel;

namespace AdHocQ.WinTableJoin
{
	/// <summary>
	/// Constructing add table join window, want the list of selected tables.
	/// </summary>
	public delegate ReadOnlyCollection<SelectedTable> LhsSelectedTablesHandler(int id);
}
