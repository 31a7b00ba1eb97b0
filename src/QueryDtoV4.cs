/*
 * Holds a saved query in the shape that XmlSerializer writes and reads, under a "Query" root with
 * format and version attributes, and upgrades a QueryDtoV3 into this shape. A query is either
 * direct SQL text or a built query made of tables, options, columns, a condition, and select and
 * order-by expressions. The constructor fills one of the two forms and nulls the other. Convert
 * maps each old column into a new column plus a value expression, then passes everything to that
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace AdHocQ
{
    [XmlRoot("Query")]
    public class QueryDtoV4 : IQueryDto
    {
        [XmlAttribute("format")]
        public int OutputVersion = 4;

        [XmlAttribute("adhocq")]
        public String AdHocQVersion = Constants.Version;

        [XmlElement("comment")]
        public String COMMENT = "Produced by AdHocQ, see http://adhocq.zendebex.com";

        [XmlArray("tables"), XmlArrayItem("table")]
        public List<SelectedTableDtoV1> MySelectedTableDtos;

        [XmlElement("queryOptions")]
        public QueryOptionsDtoV1 MyQueryOptions;

        [XmlArray("columns"), XmlArrayItem("column")]
        public List<ColumnDtoV2> MyColumnDtos;

        [XmlElement("condition")]
        public ConditionDtoV1 MyConditionDto;

        [XmlElement("directSql")]
        public string MyDirectSql;

        [XmlArray("selectExpressions"), XmlArrayItem("selectExpression")]
        public List<ExpressionDtoV1> MySelectedExpressionDtos;

        [XmlArray("orderByExpressions"), XmlArrayItem("orderByExpression")]
        public List<OrderedExpressionDtoV1> MyOrderedExpressionDtos;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object before it fills
        /// the fields; the lists stay null unless the XML supplies them.
        /// </summary>
        public QueryDtoV4() { }

        /// <summary>
        /// When directSql is null or empty, the four collections must be non-null because AddRange
        /// throws on null. Their items go into new lists, so later changes to the source
        /// collections don't reach this DTO.
        /// </summary>
        public QueryDtoV4(ReadOnlyCollection<SelectedTableDtoV1> selectedTableDtos, bool selectDistinct, ReadOnlyCollection<ColumnDtoV2> columnDtos, ReadOnlyCollection<ExpressionDtoV1> selectedExpressionDtos, ReadOnlyCollection<OrderedExpressionDtoV1> orderedExpressionDtos, ConditionDtoV1 conditionDto, string directSql)
        {
            MyDirectSql = directSql;
            if (string.IsNullOrEmpty(MyDirectSql))
            {
                MySelectedTableDtos = new List<SelectedTableDtoV1>();
                MySelectedTableDtos.AddRange(selectedTableDtos);

                MyQueryOptions = new QueryOptionsDtoV1(selectDistinct);

                MyColumnDtos = new List<ColumnDtoV2>();
                MyColumnDtos.AddRange(columnDtos);

                MySelectedExpressionDtos = new List<ExpressionDtoV1>();
                MySelectedExpressionDtos.AddRange(selectedExpressionDtos);

                MyOrderedExpressionDtos = new List<OrderedExpressionDtoV1>();
                MyOrderedExpressionDtos.AddRange(orderedExpressionDtos);

                MyConditionDto = conditionDto;
                // Turns an empty string into null, so a built query writes no directSql element.
                MyDirectSql = null;
            }
            else
            {
                // With direct SQL, only MyDirectSql is set; MyQueryOptions is also left null.
                MySelectedTableDtos = null;
                MyColumnDtos = null;
                MySelectedExpressionDtos = null;
                MyOrderedExpressionDtos = null;
                MyConditionDto = null;
            }
        }

        public static QueryDtoV4 Convert(QueryDtoV3 dtoV3)
        {
            if (dtoV3.MyDirectSql != null)
            {
                // Direct-SQL queries carry only the SQL text across.
                return new QueryDtoV4(null, false, null, null, null, null, dtoV3.MyDirectSql);
            }

            // Distinct is always off for converted queries.
            bool selectDistinct = false;

            List<ColumnDtoV2> columnDtos = new List<ColumnDtoV2>();
            List<ExpressionDtoV1> selectedExpressionDtos = new List<ExpressionDtoV1>();
            List<OrderedExpressionDtoV1> orderedExpressionDtos = new List<OrderedExpressionDtoV1>();
            // Each old column yields one ColumnDtoV2 and one Value expression on its name. That
            // same expression joins the select list when SelectPosition is zero or more, and joins
            // the order-by list when the column has an OrderByDto. For example, a column with
            // SelectPosition -1 and an OrderByDto is kept and ordered but not selected. Both lists
            // follow the old column order.
            foreach (ColumnDtoV1 dtoV1 in dtoV3.MyColumnDtos)
            {
                ColumnDtoV2 dtoV2 = new ColumnDtoV2(dtoV1.Name, dtoV1.Alias, dtoV1.SelectPosition);
                ExpressionDtoV1 expressionDto = new ExpressionDtoV1(dtoV2.MyName, ExpressionType.Value);
                columnDtos.Add(dtoV2);
                if (dtoV1.SelectPosition >= 0)
                {
                    selectedExpressionDtos.Add(expressionDto);
                }
                if (dtoV1.OrderByDto != null)
                {
                    OrderedExpressionDtoV1 orderedExpressionDto = new OrderedExpressionDtoV1(expressionDto, dtoV1.OrderByDto);
                    orderedExpressionDtos.Add(orderedExpressionDto);
                }
            }
            // MyDirectSql is null here, so the constructor takes the built-query branch, and
            // dtoV3.MySelectedTableDtos must be non-null.
            return new QueryDtoV4(dtoV3.MySelectedTableDtos.AsReadOnly(), selectDistinct, columnDtos.AsReadOnly(), selectedExpressionDtos.AsReadOnly(), orderedExpressionDtos.AsReadOnly(), dtoV3.MyConditionDto, dtoV3.MyDirectSql);
        }
    }
}
