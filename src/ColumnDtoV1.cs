/*
 * Carries one query column's name, alias, position in the select list and ordering as XML elements
 * for XmlSerializer.
 */
namespace AdHocQ
{
    public class ColumnDtoV1
    {
        [System.Xml.Serialization.XmlElement("name")]
        public string Name;
        [System.Xml.Serialization.XmlElement("alias")]
        public string Alias;
        [System.Xml.Serialization.XmlElement("selectPosition")]
        public int SelectPosition;
        [System.Xml.Serialization.XmlElement("orderBy")]
        public OrderByDtoV1 OrderByDto;
        // Used only by XmlSerializer:
        public ColumnDtoV1()
        {
        }

        /// <summary>
        /// Stores the four values as given, with no checks.
        /// </summary>
        public ColumnDtoV1(string name, string alias, int selectPosition, OrderByDtoV1 orderByDto)
        {
            Name = name;
            Alias = alias;
            SelectPosition = selectPosition;
            OrderByDto = orderByDto;
        }
    }
}
