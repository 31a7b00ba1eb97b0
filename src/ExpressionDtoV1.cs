namespace AdHocQ
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Convert an expression to a simple DTO and serialize enums as strings
    /// </summary>
    public class ExpressionDtoV1
    {
        /// <summary>
        /// The column e.g. People.MyColumn
        /// </summary>
        [XmlElement("columnName")]
        public string MyColumnName;

        /// <summary>
        /// The type of aggregation e.g. Count*
        /// </summary>
        [XmlElement("expressionType")]
        public string MyExpressionTypeString;

        /// <summary>
        /// Serialization constructor creates an empty object
        /// </summary>
        public ExpressionDtoV1()
        {
        }

        /// <summary>
        /// Construct a new expressiondto from an expression
        /// </summary>
        /// <param name="columnName">the name of the db column</param>
        /// <param name="theExpressionType">the aggregation</param>
        public ExpressionDtoV1(string columnName, ExpressionType theExpressionType)
        {
            this.MyColumnName = columnName;
            // Stored as a fixed string rather than the enum name, so renaming enum members does
            // not break saved files.
            this.MyExpressionTypeString = ExpressionTypeDTOstring(theExpressionType);
        }

        /// <summary>
        /// Get the expression type enum
        /// </summary>
        /// <returns>the expression type from conversion of string to enum</returns>
        public ExpressionType TheExpressionType()
        {
            // Checked against the same mapping used for writing, so reading always matches
            // writing; unknown strings throw below.
            if (this.MyExpressionTypeString == ExpressionTypeDTOstring(ExpressionType.Value))
            {
                return ExpressionType.Value;
            }

            if (this.MyExpressionTypeString == ExpressionTypeDTOstring(ExpressionType.Average))
            {
                return ExpressionType.Average;
            }

            if (this.MyExpressionTypeString == ExpressionTypeDTOstring(ExpressionType.CountAll))
            {
                return ExpressionType.CountAll;
            }

            if (this.MyExpressionTypeString == ExpressionTypeDTOstring(ExpressionType.CountUnique))
            {
                return ExpressionType.CountUnique;
            }

            if (this.MyExpressionTypeString == ExpressionTypeDTOstring(ExpressionType.Maximum))
            {
                return ExpressionType.Maximum;
            }

            if (this.MyExpressionTypeString == ExpressionTypeDTOstring(ExpressionType.Minimum))
            {
                return ExpressionType.Minimum;
            }

            if (this.MyExpressionTypeString == ExpressionTypeDTOstring(ExpressionType.Sum))
            {
                return ExpressionType.Sum;
            }

            throw new InvalidOperationException("No aggregation matches " + this.MyExpressionTypeString);
        }

        /// <summary>
        /// Serialize the value type as a string for DTO
        /// </summary>
        /// <param name="theExpressionType">An expression type to convert</param>
        /// <returns>The expression type as a string</returns>
        private static string ExpressionTypeDTOstring(ExpressionType theExpressionType)
        {
            // Each string here is written into saved files, so changing one stops older files from
            // loading.
            switch (theExpressionType)
            {
                case ExpressionType.Value:
                    return "VALUE";
                case ExpressionType.Average:
                    return "AVERAGE";
                case ExpressionType.CountAll:
                    return "COUNT_ALL";
                case ExpressionType.CountUnique:
                    return "COUNT_DISTINCT";
                case ExpressionType.Maximum:
                    return "MAX";
                case ExpressionType.Minimum:
                    return "MIN";
                case ExpressionType.Sum:
                    return "SUM";
            }

            // Reached only by an enum value that has no string in this list.
            throw new InvalidOperationException("Unrecognized expression type");
        }
    }
}
