namespace AdHocQ.WinTableJoin
{
	/// <summary>
	/// When the user has hit save, check if the join is okay and assuming it is that the alias name is acceptable.
	/// </summary>
	public delegate string CheckHandler(int id, SchemaTable schemaTable, string tableAlias, string column1Alias, bool isTop);
}
