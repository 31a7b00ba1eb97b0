/*
 * Callback that takes the row count and rate, the same leading pair as FinishHandler.
 */
namespace AdHocQ.SendResultsExport
{
	public delegate void MiddleHandler(int rows, int rate);
}
