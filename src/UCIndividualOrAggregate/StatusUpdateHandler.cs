/*
 * Parameterless callback signature that passes no status values to its handlers.
 */
namespace AdHocQ.UCIndividualOrAggregate
{
	public delegate void StatusUpdateHandler();
}
