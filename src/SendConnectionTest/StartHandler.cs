namespace AdHocQ.SendConnectionTest
{
	/// <summary>
	/// Delegate for the function body representing the connection test.
	/// </summary>
	public delegate void StartHandler();
}
