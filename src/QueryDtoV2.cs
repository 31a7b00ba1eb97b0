namespace AdHocQ
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Data transfer object for Query — output version 2 -- can handle SQL SERVER temp tables
    /// </summary>
    [XmlRoot("Query")]
    public class QueryDtoV2
    {
        /// <summary>
        /// A serialized list of QualifiedColumn objects
        /// </summary>
        [XmlArray("columns")]
        [XmlArrayItem("column")]
        public List<ColumnDtoV1> MyColumnDtos;

        /// <summary>
        /// The condition object
        /// </summary>
        [XmlElement("condition")]
        public ConditionDtoV1 MyConditionDto;

        /// <summary>
        /// The direct sql
        /// </summary>
        [XmlElement("directSql")]
        public string MyDirectSql;

        /// <summary>
        /// Version of DTO
        /// </summary>
        [XmlAttribute("format")]
        public int OutputVersion = 2;

        /// <summary>
        /// Version of AdHocQ
        /// </summary>
        [XmlAttribute("adhocq")]
        public string AdHocQVersion = Constants.Version;

        /// <summary>
        /// Comment identifying source
        /// </summary>
        [XmlElement("comment")]
        public string COMMENT = "Produced by AdHocQ, see http://querytool.example";

        public QueryDtoV2()
        {
        }

        /// <summary>
        /// Direct SQL and structured data exclude each other, as in QueryDtoV3.
        /// </summary>
        public QueryDtoV2(ReadOnlyCollection<ColumnDtoV1> columnDtos, ConditionDtoV1 conditionDto, string directSql)
        {
            this.MyDirectSql = directSql;
            if (string.IsNullOrEmpty(this.MyDirectSql))
            {
                this.MyDirectSql = null; // this indicates direct sql was false
                this.MyColumnDtos = new List<ColumnDtoV1>();
                this.MyColumnDtos.AddRange(columnDtos);
                this.MyConditionDto = conditionDto;
            }
            else
            {
                // we are direct
                this.MyColumnDtos = null;
                this.MyConditionDto = null;
            }
        }

        public static QueryDtoV2 Convert(QueryDtoV1 dtoV1)
        {
            // An empty string makes the V2 constructor treat the query as not direct, so the V1
            // columns and condition carry over.
            return new QueryDtoV2(dtoV1.MyColumnDtos.AsReadOnly(), dtoV1.MyConditionDto, string.Empty);
        }
    }
}
