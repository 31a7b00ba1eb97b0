namespace AdHocQ.SendConnectionTest
{
	/// <summary>
	/// The connection test has finished, passing its result.
	/// </summary>
	public delegate void FinishHandler(string result);
}
