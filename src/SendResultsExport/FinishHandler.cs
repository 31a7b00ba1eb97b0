/*
 * Callback that takes the row count, then the rate, then an exception message string.
 */
namespace AdHocQ.SendResultsExport
{
	public delegate void FinishHandler(int rows, int rate, string exceptionMessage);
}
