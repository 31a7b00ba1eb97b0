/*
 * Callback that receives the table alias's old value first and its new value second.
 */
namespace AdHocQ
{
	public delegate void TableAliasModifiedHandler(string oldTableAlias, string newTableAlias);
}
