namespace AdHocQ
{
	/// <summary>
	/// A condition, ordering or grouping entry has been identified for deletion, integer identifies.
	/// </summary>
	public delegate void DeleteHandler(int id);
}
