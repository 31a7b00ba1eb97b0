namespace AdHocQ.UCOrderEdit
{
	/// <summary>
	/// User wants to delete an order entry
	/// </summary>
	public delegate void DeleteHandler(int id);
}
