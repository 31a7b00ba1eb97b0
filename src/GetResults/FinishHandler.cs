/*
 * Parameterless callback signature, so subscribers get no result data or error text.
 */
namespace AdHocQ.GetResults
{
	public delegate void FinishHandler();
}
