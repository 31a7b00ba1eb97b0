/*
 * Callback signature that passes one ConditionNode, the node the creation concerns.
 */
namespace AdHocQ.ConditionNodeModel
{
	public delegate void CreateHandler(ConditionNode node);
}
