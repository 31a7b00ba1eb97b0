/*
 * Holds one column's name, alias and select position as public fields that XmlSerializer maps to
 * the name, alias and selectPosition elements.
 */
using System.Xml.Serialization;

namespace AdHocQ
{
    public class ColumnDtoV2
    {
        [XmlElement("name")]
        public string MyName;

        [XmlElement("alias")]
        public string MyAlias;

        [XmlElement("selectPosition")]
        public int MySelectPosition;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances when reading.
        /// </summary>
        public ColumnDtoV2()
        {
        }

        public ColumnDtoV2(string name, string alias, int selectPosition)
        {
            MyName = name;
            MyAlias = alias;
            MySelectPosition = selectPosition;
        }
    }
}
