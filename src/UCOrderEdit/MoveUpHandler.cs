namespace AdHocQ.UCOrderEdit
{
	/// <summary>
	/// User wants to move the order entry up a row
	/// </summary>
	public delegate void MoveUpHandler(int id);
}
