namespace AdHocQ
{
	/// <summary>
	/// An entry is to be moved up a row, integer identifies.
	/// </summary>
	public delegate void MoveUpHandler(int id);
}
