namespace AdHocQ
{
    /// <summary>
    /// A saved query's data, whatever its format; Query reads only the current layout, QueryDtoV4.
    /// </summary>
    public interface IQueryDto
    {
    }
}
