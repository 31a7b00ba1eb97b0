namespace AdHocQ
{
	/// <summary>
	/// An entry is to be moved down a row, integer identifies.
	/// </summary>
	public delegate void MoveDownHandler(int id);
}
