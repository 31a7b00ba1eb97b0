/*
 * Pairs an expression DTO with an order-by DTO, which XmlSerializer writes as the expression and
 * orderBy elements.
 */
using System.Xml.Serialization;

namespace AdHocQ
{
    public class OrderedExpressionDtoV1
    {
        [XmlElement("expression")]
        public ExpressionDtoV1 MyExpressionDto;

        [XmlElement("orderBy")]
        public OrderByDtoV1 MyOrderByDto;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances before it fills
        /// the fields.
        /// </summary>
        public OrderedExpressionDtoV1()
        {
        }

        public OrderedExpressionDtoV1(ExpressionDtoV1 expressionDto, OrderByDtoV1 orderByDto)
        {
            MyExpressionDto = expressionDto;
            MyOrderByDto = orderByDto;
        }
    }
}
