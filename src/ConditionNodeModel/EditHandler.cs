/*
 * Callback signature that passes one ConditionNode, the node the edit concerns.
 */
namespace AdHocQ.ConditionNodeModel
{
	public delegate void EditHandler(ConditionNode node);
}
