namespace AdHocQ.UCOrderEdit
{
	/// <summary>
	/// User wants to move the order entry down a row
	/// </summary>
	public delegate void MoveDownHandler(int id);
}
