namespace AdHocQ
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Data transfer object for Query — output version 3 — can handle aliases
    /// </summary>
    [XmlRoot("Query")]
    public class QueryDtoV3
    {
        /// <summary>
        /// A serialized list of SchemaTables and Aliases
        /// </summary>
        [XmlArray("tables")]
        [XmlArrayItem("table")]
        public List<SelectedTableDtoV1> MySelectedTableDtos;
        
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
        /// The direct SQL
        /// </summary>
        [XmlElement("directSql")]
        public string MyDirectSql;

        /// <summary>
        /// Version of DTO
        /// </summary>
        [XmlAttribute("format")]
        public int OutputVersion = 3;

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

        public QueryDtoV3()
        {
        }

        /// <summary>
        /// Direct SQL and structured data exclude each other, so direct queries keep only the SQL
        /// and all other fields stay null.
        /// </summary>
        public QueryDtoV3(ReadOnlyCollection<SelectedTableDtoV1> selectedTableDtos, ReadOnlyCollection<ColumnDtoV1> columnDtos, ConditionDtoV1 conditionDto, string directSql)
        {
            this.MyDirectSql = directSql;
            if (string.IsNullOrEmpty(this.MyDirectSql))
            {
                // Null, not empty, so the directSql element is left out of the XML.
                this.MyDirectSql = null; // this indicates direct sql was false
                this.MySelectedTableDtos = new List<SelectedTableDtoV1>();
                this.MySelectedTableDtos.AddRange(selectedTableDtos);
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

        public static QueryDtoV3 Convert(QueryDtoV2 dtoV2)
        {
            // Direct SQL passes through unchanged, since it has no tables or columns to re-alias.
            if (dtoV2.MyDirectSql != null)
            {
                return new QueryDtoV3(null, null, null, dtoV2.MyDirectSql);
            }

            // Looks for the first column name with a space, or falls back to the last column; it
            // throws if the V2 column list is empty.
            string firstColumn = dtoV2.MyColumnDtos[0].Name;
            int columnWithASpace = 0;
            while (columnWithASpace < (dtoV2.MyColumnDtos.Count() - 1) && !firstColumn.Contains(' '))
            {
                columnWithASpace++;
                firstColumn = dtoV2.MyColumnDtos[columnWithASpace].Name;
            }

            // columns could have no schema...
            string dbType = Connection.Oracle; // oracle is the most liberal about spaces in names
            if (firstColumn.Contains(' '))
            {
                ParseSchemaTableColumnResults pstc = Connection.ParseSchemaTableColumn(dbType, firstColumn);
                if (pstc.Schema.Contains(' '))
                {
                    // have obvious spaces, deduce type from quote
                    if (pstc.Schema[0] == '[')
                    {
                        // SQL Server quoted with brackets []
                        dbType = Connection.SqlServer;
                    }
                    else if (pstc.Schema[0] == '`')
                    {
                        // MySQL quoted with backtick ``
                        dbType = Connection.MySql;
                    }
                }
                else if (pstc.TableName.Contains(' '))
                {
                    // have obvious spaces, deduce type from quote
                    if (pstc.TableName[0] == '[')
                    {
                        // SQL Server quoted with brackets []
                        dbType = Connection.SqlServer;
                    }
                    else if (pstc.TableName[0] == '`')
                    {
                        // MySQL quoted with backtick ``
                        dbType = Connection.MySql;
                    }
                }
                else if (pstc.ColumnName.Contains(' '))
                {
                    // have obvious spaces, deduce type from quote
                    if (pstc.ColumnName[0] == '[')
                    {
                        // SQL Server quoted with brackets []
                        dbType = Connection.SqlServer;
                    }
                    else if (pstc.ColumnName[0] == '`')
                    {
                        // MySQL quoted with backtick ``
                        dbType = Connection.MySql;
                    }
                }
            }

            // Every V2 column is taken to come from this one table, which becomes the single table
            // t1.
            ParseSchemaTableColumnResults pstc2 = Connection.ParseSchemaTableColumn(dbType, firstColumn);
            string newAlias = "t1";
            SelectedTableDtoV1 stdv1 = new SelectedTableDtoV1(
                pstc2.Schema, 
                pstc2.TableName, 
                newAlias,
                false, // old style has no table alias filter
                string.Empty, // filter would have to be baked into schema/table or giant query
                false, // old style has no table alias top clause
                string.Empty, // top clause would have to be baked into schema/table or giant query 
                false); // DB would have been queried -- ready for aliases
            List<SelectedTableDtoV1> newSelectedTableDtoV1s = new List<SelectedTableDtoV1>();
            newSelectedTableDtoV1s.Add(stdv1);

            SchemaTable st = new SchemaTable(pstc2.Schema, pstc2.TableName);
#pragma warning disable 618
            // The space-quoted table prefix is swapped for "t1." by plain text replacement in
            // every column and in the condition tree.
            string oldFullyQualifiedTable = Connection.SpaceQuotedSchemaTable(dbType, st);
#pragma warning restore 618

            List<ColumnDtoV1> newColumnDtoV1s = new List<ColumnDtoV1>();
            foreach (ColumnDtoV1 oldColumnDtoV1 in dtoV2.MyColumnDtos)
            {
                string oldFullyQualifiedColumn = oldColumnDtoV1.Name;
                string newFullyQualifiedColumn = oldFullyQualifiedColumn.Replace(oldFullyQualifiedTable + ".", newAlias + ".");
                ColumnDtoV1 newColumnDtoV1 = new ColumnDtoV1(newFullyQualifiedColumn, oldColumnDtoV1.Alias, oldColumnDtoV1.SelectPosition, oldColumnDtoV1.OrderByDto);
                newColumnDtoV1s.Add(newColumnDtoV1);
            }

            // Throws if the V2 condition is null, because ReplaceAlias reads its children straight
            // away.
            ConditionDtoV1 newConditionDto = ReplaceAlias(dtoV2.MyConditionDto, oldFullyQualifiedTable, newAlias);
            return new QueryDtoV3(newSelectedTableDtoV1s.AsReadOnly(), newColumnDtoV1s.AsReadOnly(), newConditionDto, dtoV2.MyDirectSql);
        }

        /// <summary>
        /// Rebuilds the condition tree depth-first and copies every field, replacing the alias only
        /// in column names.
        /// </summary>
        private static ConditionDtoV1 ReplaceAlias(ConditionDtoV1 oldDto, string oldAlias, string newAlias)
        {
            ConditionDtoV1 newDto = new ConditionDtoV1();
            foreach (ConditionDtoV1 oldChild in oldDto.MyChildDtos)
            {
                newDto.MyChildDtos.Add(ReplaceAlias(oldChild, oldAlias, newAlias));
            }

            // Conditions without a column keep a null column.
            if (oldDto.MyColumn != null)
            {
                newDto.MyColumn = oldDto.MyColumn.Replace(oldAlias + ".", newAlias + ".");
            }

            newDto.MyIsDirect = oldDto.MyIsDirect;
            newDto.MyKind = oldDto.MyKind;
            newDto.MyOperator = oldDto.MyOperator;
            newDto.MySql = oldDto.MySql;
            newDto.MyValue1 = oldDto.MyValue1;
            newDto.MyValue2 = oldDto.MyValue2;
            return newDto;
        }
    }
}
