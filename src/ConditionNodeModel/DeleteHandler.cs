/*
 * Callback signature that passes one ConditionNode, the node the deletion concerns.
 */
namespace AdHocQ.ConditionNodeModel
{
	public delegate void DeleteHandler(ConditionNode node);
}
