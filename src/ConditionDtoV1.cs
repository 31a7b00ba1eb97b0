namespace AdHocQ
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    /// <summary>
    /// This is a DTO to get information about a specific condition in ConditionDto
    /// </summary>
    public class ConditionDtoV1
    {
        /// <summary>
        /// One of: Always, Data or Custom
        /// </summary>
        [XmlElement("kind")] // don't remove this tag, or you will have no readers!
        public string MyKind;

        /// <summary>
        /// Column - e.g., dbo.Employees.MyColumn - used for data only
        /// </summary>
        [XmlElement("column")] // don't remove this tag, or you will have no readers!
        public string MyColumn;

        /// <summary>
        /// Operator - e.g. =, LIKE, etc - used for data only
        /// </summary>
        [XmlElement("operator")] // don't remove this tag, or you will have no readers!
        public string MyOperator;

        /// <summary>
        /// Value1 - for e.g. an equals - used for data only
        /// </summary>
        [XmlElement("value1")] // don't remove this tag, or you will have no readers!
        public string MyValue1;

        /// <summary>
        /// Value2 - for e.g. the second half a Between - used for data only
        /// </summary>
        [XmlElement("value2")] // don't remove this tag, or you will have no readers!
        public string MyValue2;

        /// <summary>
        /// Is this Direct SQL? - used for data only
        /// </summary>
        [XmlElement("isDirect")] // don't remove this tag, or you will have no readers!
        public bool MyIsDirect;

        /// <summary>
        /// Perhaps this is Direct SQL? - used for data only
        /// </summary>
        [XmlElement("sql")] // don't remove this tag, or you will have no readers!
        public string MySql;

        /// <summary>
        /// Collection of child conditions - have to have these tags or you will have no writers/readers
        /// </summary>
        [XmlArray("children")]
        [XmlArrayItem("condition")]
        public List<ConditionDtoV1> MyChildDtos;

        /// <summary>
        /// The XML serializer needs a parameterless constructor, and the child list must exist even
        /// when a condition has no children.
        /// </summary>
        public ConditionDtoV1()
        {
            // for deserialization
            this.MyChildDtos = new List<ConditionDtoV1>();
        }

        public ConditionDtoV1(string kind, string column, string op, string value1, string value2, bool isDirect, string sql, ReadOnlyCollection<ConditionDtoV1> childDtos)
        {
            this.MyKind = kind;
            this.MyColumn = column;
            this.MyOperator = op;
            this.MyValue1 = value1;
            this.MyValue2 = value2;
            this.MyIsDirect = isDirect;
            this.MySql = sql;
            this.MyChildDtos = new List<ConditionDtoV1>();
            // Throws if childDtos is null; pass an empty collection for a leaf.
            this.MyChildDtos.AddRange(childDtos);
        }
    }
}
