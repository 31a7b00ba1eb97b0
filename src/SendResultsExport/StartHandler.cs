/*
 * Parameterless callback signature that carries no tables, settings or other input.
 */
namespace AdHocQ.SendResultsExport
{
	public delegate void StartHandler();
}
