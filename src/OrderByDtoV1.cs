using System.Xml.Serialization;

namespace AdHocQ
{
    /// <summary>
    /// A very simple data transfer object for passing data about the ordering of columns in the result set.
    /// </summary>
    public class OrderByDtoV1
    {
        /// <summary>
        /// For sorting, this is the column being ordered (but there could be more than one "order by" columns).
        /// </summary>
        [XmlElement("orderPosition")]
        public int MyOrderPosition;

        /// <summary>
        /// For sorting, this is whether or not it is ascending.  The other option on the user interface is descending.
        /// </summary>
        [XmlElement("isAscending")]
        public bool MyIsAscending;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild this type when reading
        /// the XML. The fields then stay 0 and false until the elements fill them.
        /// </summary>
        public OrderByDtoV1()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderByDtoV1"/> class.
        /// </summary>
        /// <param name="orderPosition">
        /// For sorting, this is the column being ordered (but there could be more than one "order by" columns).
        /// </param>
        /// <param name="isAscending">
        /// For sorting, this is whether or not it is ascending.  The other option on the user interface is descending.
        /// </param> 
        public OrderByDtoV1(int orderPosition, bool isAscending)
        {
            // The position and direction are stored exactly as given. No range check is made, so a
            // caller can pass a position outside the selected columns.
            this.MyOrderPosition = orderPosition;
            this.MyIsAscending = isAscending;
        }
    }
}
