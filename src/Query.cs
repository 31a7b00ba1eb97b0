/*
 * Models an ad-hoc SELECT query in one of two forms: raw SQL text, or a builder model of joined
 * tables, column aliases, selected value or aggregate expressions, a condition and a sort order.
 * The builder model is turned into SQL text for a given Connection. The DTO constructor and Dto()
 * convert between this model and QueryDtoV4, using select and order positions as list indexes.
 * Sql() uses one of two shapes. If some selected tables carry aggregates and others do not, it
 * builds a grouped subquery named na over the plain values and left-joins it to one aggregate
 * subquery per table (ag0, ag1, …). Each of those takes DISTINCT rows of the plain values plus
 * that table's columns before aggregating. Otherwise it builds a single SELECT with GROUP BY.
 * Expressions, selected aliases and the generated SQL all reach columns through the alias
 * dictionary, so it must hold every column they name.
 */
using System ;
using System.Collections.Generic ;
using System.Collections.ObjectModel ;
using System.Linq ;

namespace AdHocQ
{
    public class Query
    {
        /// <summary>
        /// The first table is the FROM table; each later one is joined onto everything before it,
        /// both in FromWhereSql and in the useJoin flag that Dto() writes.
        /// </summary>
        private List<SelectedTable> mySelectedTables ;
        /// <summary>
        /// Read by ColumnsCollection, which gives the full column list of a table for the DISTINCT
        /// step of an aggregate subquery.
        /// </summary>
        private Dictionary<QualifiedColumn,ColumnType> myColumnsToTypes;
        /// <summary>
        /// One alias per column; AliasesToColumns inverts this map and throws if two columns share
        /// an alias.
        /// </summary>
        private Dictionary<QualifiedColumn,string> myColumnsToAliases;
        /// <summary>
        /// Aliases in select-list order; the DTO constructor pads gaps with String.Empty so an
        /// alias can be placed at any position.
        /// </summary>
        private List<string> mySelectedAliases;
        private List<OrderPart> myOrderParts ;
        /// <summary>
        /// The list every SQL-building path reads; each entry pairs a column with a value or
        /// aggregate expression type.
        /// </summary>
        private List<SelectExpression> mySelectedExpressions ;
        
        /// <summary>
        /// When true, Sql() returns myDirectSql and all the builder fields are ignored.
        /// </summary>
        private bool myIsDirect ;
        private string myDirectSql ;
        
		public Query() { Reset(); } 
		
		public Query(string sql)
		{
		    // ValidateSql returns an empty string on success, so any non-empty text is the failure
		    // reason.
		    if(!String.IsNullOrEmpty(ValidateSql(sql)))
		        throw new ArgumentException(ValidateSql(sql) + ": " + sql) ;
			// Reset clears myIsDirect, so it has to run before the direct flag and text are set.
			Reset();
			
			myIsDirect = true ;
			myDirectSql = sql;
		}

		/// <summary>
		/// Throws InvalidCastException for any IQueryDto that is not a QueryDtoV4. A non-empty
		/// MyDirectSql wins outright and the builder parts of the DTO are not read. The direct text
		/// is not passed through ValidateSql here.
		/// </summary>
		public Query(IQueryDto queryDto)
		{
		    QueryDtoV4 queryDtoV4 = (QueryDtoV4)queryDto;
		    Reset();
		    if(!String.IsNullOrEmpty(queryDtoV4.MyDirectSql))
		    {
		        myDirectSql = queryDtoV4.MyDirectSql ;
		        myIsDirect = true;
		        return;
		    }

		    // Only tables flagged MyUseJoin get their join columns and matched-side flags; the
		    // first table is written by Dto() with useJoin false.
		    foreach(SelectedTableDtoV1 selectedTableDto in queryDtoV4.MySelectedTableDtos)
		    {
		        SchemaTable schemaTable =
		            new SchemaTable(selectedTableDto.MySchema,selectedTableDto.MyTableName) ;
		        SelectedTable selectedTable = new SelectedTable(schemaTable, selectedTableDto.MyAlias);
		        if(selectedTableDto.MyUseJoin)
		        {
		            selectedTable.Column1 = QualifiedColumn.Convert(selectedTableDto.MyColumn1) ;
		            selectedTable.Column1SideIsMatched = selectedTableDto.MyColumn1SideIsMatched ;
		            selectedTable.Column2 = QualifiedColumn.Convert(selectedTableDto.MyColumn2) ;
		            selectedTable.Column2SideIsMatched = selectedTableDto.MyColumn2SideIsMatched ;
		        }
		        mySelectedTables.Add(selectedTable) ;
		    }

		    SelectDistinct = queryDtoV4.MyQueryOptions.MySelectDistinct ;

		    // Columns must be loaded before expressions and order parts, because both of those
		    // look their alias up in ColumnsToAliases and the indexer throws for an unknown
		    // column. ColumnsToTypes is not restored here and stays empty after Reset.
		    foreach(ColumnDtoV2 columnDto in queryDtoV4.MyColumnDtos)
		    {
		        QualifiedColumn qc = QualifiedColumn.Convert(columnDto.MyName) ;
		        string alias = columnDto.MyAlias ;
		        ColumnsToAliases.Add(qc, alias) ;
		        var indexInSelectList = columnDto.MySelectPosition ;
		        // A position of -1 is what Dto() writes for a column whose alias is not in the
		        // select list. Example: position 2 on an empty list adds three empty strings, then
		        // sets index 2 to the alias.
		        if(indexInSelectList != -1)
		        {
                    while(indexInSelectList >= mySelectedAliases.Count())
                        mySelectedAliases.Add(String.Empty) ;
                    mySelectedAliases[indexInSelectList] = alias ;		            
		        }
		    }
		    foreach(var expressionDto in queryDtoV4.MySelectedExpressionDtos)
		    {
		        QualifiedColumn qc = QualifiedColumn.Convert(expressionDto.MyColumnName) ;
		        var alias = ColumnsToAliases[qc];
		        ExpressionType expressionType = expressionDto.TheExpressionType() ;
		        var selectExpression = new SelectExpression(alias, qc, expressionType);
		        mySelectedExpressions.Add(selectExpression) ;
		    }
		    // Order parts come back at their saved positions. Missing positions are filled with an
		    // OrderPart that has a null expression, and a slot keeps that placeholder unless a
		    // later DTO entry fills it.
		    foreach(OrderedExpressionDtoV1 orderedExpressionDto in queryDtoV4.MyOrderedExpressionDtos)
		    {
		        ExpressionDtoV1 expressionDto = orderedExpressionDto.MyExpressionDto ;
                QualifiedColumn qc = QualifiedColumn.Convert(expressionDto.MyColumnName) ;
                var alias = ColumnsToAliases[qc];
                var expressionType = expressionDto.TheExpressionType() ;
                var selectExpression = new SelectExpression(alias, qc, expressionType) ;
		        bool isAscending = orderedExpressionDto.MyOrderByDto.MyIsAscending ;
		        int orderPosition = orderedExpressionDto.MyOrderByDto.MyOrderPosition ;
		        OrderPart orderPart = new OrderPart(selectExpression, isAscending) ;
		        while(orderPosition >= myOrderParts.Count())
		            myOrderParts.Add(new OrderPart(null, false)) ;
		        myOrderParts[orderPosition] = orderPart ;
		    }
		    // The condition is always built from the DTO's condition object, including when Dto()
		    // saved a null one.
		    Condition = new QueryCondition(queryDtoV4.MyConditionDto) ;
		}
		
		public Dictionary<QualifiedColumn,ColumnType> ColumnsToTypes 
		{
			get { return myColumnsToTypes ; }
		}
		
		public Dictionary<QualifiedColumn,string> ColumnsToAliases
		{
			get { return myColumnsToAliases; }
		}

		public ReadOnlyCollection<SelectedTable> TheSelectedTables
		{
			get {return mySelectedTables.AsReadOnly() ; }
		}
		
		public ReadOnlyCollection<string> SelectedAliases
		{
			get { return mySelectedAliases.AsReadOnly() ; }
		}
		
		public ReadOnlyCollection<OrderPart> OrderParts
		{
			get {return myOrderParts.AsReadOnly() ;}
		}
		
		public ReadOnlyCollection<SelectExpression> SelectedExpressions
		{
		    get {return mySelectedExpressions.AsReadOnly() ;}
		}
		
		public bool IsDirect 
		{
		    get {return myIsDirect ; }
		}
		
		public QueryCondition Condition {get; set; }
        public bool SelectDistinct { get; set; }
		
		/// <summary>
		/// Builds the column list from the ColumnsToTypes keys, sorted with QualifiedColumn's
		/// default ordering. TableSelectExpressions filters it per table.
		/// </summary>
		public ReadOnlyCollection<QualifiedColumn> ColumnsCollection
		{
		    get
		    {
		        List<QualifiedColumn> returnList = new List<QualifiedColumn>() ;
		        foreach(QualifiedColumn qc in ColumnsToTypes.Keys)
		        {
		            if(returnList.Contains(qc)) 
		                throw new InvalidOperationException("Repeated column " + qc) ;
		            returnList.Add(qc) ;
		        }
		        returnList.Sort() ;
		        
		        return returnList.AsReadOnly() ;
		    }
		}

		/// <summary>
		/// Rebuilt on every access, so callers in loops pay a full pass each time. Throws
		/// InvalidOperationException when two columns share an alias.
		/// </summary>
		public Dictionary<string,QualifiedColumn> AliasesToColumns
		{
		    get
		    {
		        Dictionary<string,QualifiedColumn> returnDictionary =
		            new Dictionary<string, QualifiedColumn>() ;
		        foreach(QualifiedColumn columnName in ColumnsToAliases.Keys)
		        {
		            string alias = ColumnsToAliases[columnName] ;
		            if(returnDictionary.ContainsKey(alias))
		                throw new InvalidOperationException("Repeated alias " + alias) ;
		            returnDictionary.Add(alias, columnName) ;
		        }
		        return returnDictionary ;
		    }
		}
		
		/// <summary>
		/// Gives the expressions available for sorting. Example outcomes: with no Value expression
		/// at all, the result is empty. With at least one aggregate and one Value expression, it is
		/// the selected expressions themselves. With only Value expressions, it is one Value
		/// expression for every aliased column, selected or not.
		/// </summary>
		public ReadOnlyCollection<SelectExpression> OrderableExpressions
		{
		    get
		    {
		        if(ValueSelectedColumns.Count == 0)
		        {
		            var emptyList = new List<SelectExpression>() ;
		            return emptyList.AsReadOnly() ;
		        }
		        if(AggregatedSelectedColumns.Count > 0) return SelectedExpressions ;
		        
		        var returnList = new List<SelectExpression>() ;
		        foreach(var qc in ColumnsToAliases.Keys)
		            returnList.Add(
		                new SelectExpression(
		                    ColumnsToAliases[qc], 
		                    qc, 
		                    ExpressionType.Value)) ;
		        return returnList.AsReadOnly() ;
		    }
		}
		
		/// <summary>
		/// Distinct columns that carry at least one aggregate expression, in first-seen order.
		/// </summary>
		private List<QualifiedColumn> AggregatedSelectedColumns
		{
		    get
		    {
		        var returnList = new List<QualifiedColumn>() ;
		        foreach(SelectExpression se in mySelectedExpressions)
		            if(se.IsAggregate && !returnList.Contains(se.Column))
		                returnList.Add(se.Column);
		        return returnList ;
		    }
		}

		/// <summary>
		/// Distinct columns that have at least one plain Value expression, in first-seen order.
		/// </summary>
		private List<QualifiedColumn> ValueSelectedColumns
		{
		    get
		    {
		        var returnList = new List<QualifiedColumn>() ;
		        foreach(SelectExpression se in mySelectedExpressions)
		            if(se.IsValue && !returnList.Contains(se.Column))
		                returnList.Add(se.Column);
		        return returnList ;
		    }
		}

		/// <summary>
		/// With no aggregate, the result is empty, so no GROUP BY is written. Otherwise it holds
		/// every selected column that is aggregated nowhere in the list. A column selected both as
		/// a value and an aggregate is therefore not grouped.
		/// </summary>
		private List<QualifiedColumn> GroupByColumns
		{
		    get
		    {
		        var aggregatedColumns = AggregatedSelectedColumns ;
		        var returnList = new List<QualifiedColumn>() ;
		        if(aggregatedColumns.Count == 0) return returnList ;
		        foreach(SelectExpression se in mySelectedExpressions)
		            if(!aggregatedColumns.Contains(se.Column) && !returnList.Contains(se.Column))
		                returnList.Add(se.Column) ;
		        return returnList ;
		    } 
		}
		
        /// <summary>
        /// Trims, then checks for a case-insensitive "select " prefix. Example: "  SELECT * FROM t"
        /// passes, while "select\n*" fails because a space must follow the keyword.
        /// </summary>
        public static string ValidateSql(string sql)
        {
            if (!(sql.Trim().StartsWith("select ", StringComparison.OrdinalIgnoreCase)))
                return "Sql must start with 'select '" ;

            return string.Empty ;
        }
		
		/// <summary>
		/// Copies the items into the existing list, so ReadOnlyCollections handed out earlier see
		/// the new tables.
		/// </summary>
		public void SetSelectedTables(ReadOnlyCollection<SelectedTable> selectedTables)
		{
		    mySelectedTables.Clear() ;
		    foreach(SelectedTable selectedTable in selectedTables)
		        mySelectedTables.Add(selectedTable) ;
		}
		
		/// <summary>
		/// Stores the caller's dictionary itself, so later changes the caller makes to it show up
		/// in this query.
		/// </summary>
		public void SetColumnsToTypes(Dictionary<QualifiedColumn,ColumnType> columnsToTypes)
 		{
			myColumnsToTypes = columnsToTypes ;
 		}
		
		public void SetColumnsToAliases(Dictionary<QualifiedColumn,string> columnsToAliases)
 		{
			myColumnsToAliases = columnsToAliases ;
 		}
 		
 		/// <summary>
 		/// Each alias is checked against AliasesToColumns, which is rebuilt per lookup. The stored
 		/// list is replaced only after every alias has passed.
 		/// </summary>
 		public void SetSelectedAliases(ReadOnlyCollection<string> value)
 		{
 		    var newAliases = new List<string>() ;
 		    foreach(var alias in value)
 		    {
 		        var qc = AliasesToColumns[alias];
 		        if(qc == null) throw new ArgumentOutOfRangeException("No column has an alias of " + alias) ;
 		        newAliases.Add(alias) ;
 		    }
 		    mySelectedAliases = newAliases ;
 		}
		
		public void SetOrderParts(ReadOnlyCollection<OrderPart> orderParts)
		{
		    myOrderParts.Clear() ;
		    foreach(OrderPart orderPart in orderParts) myOrderParts.Add(orderPart) ;
		}

		/// <summary>
		/// Each expression's alias must map back, through AliasesToColumns, to the expression's own
		/// column. The list is swapped in only after all of them pass.
		/// </summary>
		public void SetSelectedExpressions(ReadOnlyCollection<SelectExpression> selectedExpressions)
		{
		    var newSelectedExpressions = new List<SelectExpression>() ;
		    foreach(var selectedExpression in selectedExpressions)
		    {
		        var alias = selectedExpression.Alias ;
		        QualifiedColumn column = selectedExpression.Column ;
		        var matchingColumn = AliasesToColumns[alias] ;
		        if(matchingColumn == null) throw new ArgumentOutOfRangeException("No column has an alias of " + alias) ;
		        if(matchingColumn != column) throw new ArgumentOutOfRangeException("Alias " + alias + " has inconsistent columns");
		        newSelectedExpressions.Add(selectedExpression) ;
		    }
		    mySelectedExpressions = newSelectedExpressions ;
		}
 		
		/// <summary>
		/// Puts the query into an empty, non-direct state with new collections; collections
		/// returned earlier keep wrapping the old lists.
		/// </summary>
		public void Reset()
		{
		    mySelectedTables = new List<SelectedTable>() ;
		    myColumnsToTypes = new Dictionary<QualifiedColumn, ColumnType>() ;
		    myColumnsToAliases = new Dictionary<QualifiedColumn, string>() ;
		    mySelectedAliases = new List<string>() ;
		    Condition = null ;
		    myOrderParts = new List<OrderPart>() ;
		    myIsDirect = false ;
		    myDirectSql = String.Empty ;
		    mySelectedExpressions = new List<SelectExpression>() ;
		}
		
		/// <summary>
		/// Gives the distinct aggregate types selected on one column, in first-seen order; Value
		/// expressions are skipped.
		/// </summary>
		public ReadOnlyCollection<ExpressionType> SelectedColumnAggregates(QualifiedColumn column)
		{
            var returnList = new List<ExpressionType>() ;
		    foreach(var selectedExpression in mySelectedExpressions)
		        if(selectedExpression.Column == column 
                    && selectedExpression.IsAggregate && !returnList.Contains(selectedExpression.TheExpressionType))
		            returnList.Add(selectedExpression.TheExpressionType);
		    return returnList.AsReadOnly() ;
		}
 		
		/// <summary>
		/// Inverse of the DTO constructor. Table order, select positions and order positions are
		/// written so that constructor can rebuild the same lists. myDirectSql is always passed,
		/// and an empty value tells the constructor to use the builder parts.
		/// </summary>
		public IQueryDto Dto()
		{
		    var selectedTableDtos = new List<SelectedTableDtoV1>() ;
		    for(int i=0;i<TheSelectedTables.Count;i++)
		    {
		        SelectedTable selectedTable = TheSelectedTables[i] ;
		        // Every table after the first is marked as a join, matching how FromWhereSql
		        // chains them.
		        var useJoin = i>0 ;
		        selectedTableDtos.Add(
		            new SelectedTableDtoV1(
		                                   selectedTable.SchemaTable.Schema,
		                                   selectedTable.SchemaTable.Table,
		                                   selectedTable.TableAlias,
		                                   useJoin,
		                                   QualifiedColumn.ToString(selectedTable.Column1),
		                                   selectedTable.Column1SideIsMatched,
		                                   QualifiedColumn.ToString(selectedTable.Column2),
		                                   selectedTable.Column2SideIsMatched
		                                   )) ;
		    }

		    var columnDtos = new List<ColumnDtoV2>() ;
		    foreach(QualifiedColumn column in ColumnsToAliases.Keys)
		    {
		        string alias = ColumnsToAliases[column] ;
		        // IndexOf gives -1 for an alias not in the select list, which the constructor
		        // reads as "not selected".
		        var indexInSelectList = mySelectedAliases.IndexOf(alias) ;
		        columnDtos.Add(new ColumnDtoV2(column.ToString(), alias, indexInSelectList)) ;
		    }
		    
		    var expressionDtos = new List<ExpressionDtoV1>() ;
		    foreach(var selectedExpression in mySelectedExpressions)
		    {
		        ExpressionDtoV1 expressionDto = 
		            new ExpressionDtoV1(selectedExpression.Column.ToString(),
		                                selectedExpression.TheExpressionType) ;
		        expressionDtos.Add(expressionDto) ;
		    }
		    
		    var orderedExpressionDtos = new List<OrderedExpressionDtoV1>() ;
		    for(int i=0;i<OrderParts.Count;i++)
		    {
		        OrderPart orderPart = OrderParts[i] ;
		        var orderedExpression = orderPart.Expression ;
		        var expressionDto = new ExpressionDtoV1(orderedExpression.Column.ToString(), 
		                                                orderedExpression.TheExpressionType) ;
		        // The loop index is saved as the order position, so the rebuilt order list has no
		        // gaps.
		        var orderByDto = new OrderByDtoV1(i, orderPart.IsAscending) ;
		        var orderedExpressionDto = new OrderedExpressionDtoV1(expressionDto, orderByDto) ;
		        orderedExpressionDtos.Add(orderedExpressionDto) ;
		    }
		    // A null Condition is saved as a null condition DTO.
		    ConditionDtoV1 conditionDto = null ;
		    if(Condition != null) conditionDto = Condition.Dto();
		    return new QueryDtoV4(selectedTableDtos.AsReadOnly(), 
		                          SelectDistinct, 
		                          columnDtos.AsReadOnly(), 
		                          expressionDtos.AsReadOnly(), 
		                          orderedExpressionDtos.AsReadOnly(), 
		                          conditionDto,
		                          myDirectSql);
		}
        
		public string DirectSql()
		{
		    if(!myIsDirect) throw new InvalidOperationException("Query is not direct SQL") ;
		    return myDirectSql ;
		}

		/// <summary>
		/// Direct SQL is returned trimmed of whitespace and trailing semicolons. Example: "select 1
		/// ;;\n" becomes "select 1 ;;", then "select 1 ", then "select 1". The builder path throws
		/// when no expressions are selected.
		/// </summary>
		public string Sql(Connection connection)
		{
            if(myIsDirect) 
            {
			    string trimmedDirectSql = myDirectSql.Trim().TrimEnd(';').Trim() ;
                return trimmedDirectSql ;
            }
			
			if(mySelectedExpressions.Count == 0) 
			    throw new InvalidOperationException("No items columns specified") ;
			
			ReadOnlyCollection<string> aggregatedTables = AggregatedTables() ;
			ReadOnlyCollection<string> nonAggregatedTables = NonAggregatedTables() ;
			// Example: c.Name selected as a value alongside an aggregate on o.Amount gives
			// aggregated tables {o} and non-aggregated tables {c}, so the nested form is used. If
			// every selected table carries an aggregate, or none does, a single SELECT is enough.
			if(aggregatedTables.Count==0 || nonAggregatedTables.Count==0)
			    return SqlForNoSqlTraps(connection) ;
			else
			    return SqlForSqlTraps(connection) ;
		}

		/// <summary>
		/// Writes each expression's Sql() with no alias, separated by ", "; an empty input gives an
		/// empty string.
		/// </summary>
		private static string CommaSeparatedList(ReadOnlyCollection<SelectExpression> selectExpressions)
		{
            string text = String.Empty ;
            for(int i = 0 ; i<selectExpressions.Count ; i++)
            {
                text += selectExpressions[i].Sql() ;
                if(i != selectExpressions.Count - 1)
                    text += ", " ;
            }
            return text;
		}
		
		/// <summary>
		/// Like CommaSeparatedList, but appends " AS " and the alias to each item.
		/// </summary>
		private static string CommaSeparatedListWithAliases(IEnumerable<SelectExpression> selectExpressions)
		{
            string text = String.Empty ;
            foreach(SelectExpression selectExpression in selectExpressions)
            {
                if(text.Length > 0) text += ", " ;
                text = text + selectExpression.Sql() + " AS " + selectExpression.Alias ;
            }
            return text;
		}
		
		/// <summary>
		/// Gives "ORDER BY a, b" ending in a newline, or an empty string when there are no parts.
		/// </summary>
		private static string OrderSql(ReadOnlyCollection<OrderPart> orderParts)
		{
		    string text = String.Empty ;
		    if(orderParts.Count != 0)
		    {
		        text = "ORDER BY " ;
		        for(int i=0; i< orderParts.Count; i++)
		        {
		            text += orderParts[i].Sql() ;
		            if(i == orderParts.Count - 1)
		                text += "\n" ;
		            else text += ", " ;
		        }
		    }
		    return text ;
		}

		/// <summary>
		/// Maps each plain expression to the column the outer query reads from the na subquery.
		/// Example: c.Name maps to na.Name, since na selects it under its bare column name.
		/// </summary>
		private static Dictionary<SelectExpression,SelectExpression> OuterNonAggregatedExpressions(
		                                                     ReadOnlyCollection<SelectExpression> nonAggregatedColumns)
		{                                                   
		    var returnDictionary = new Dictionary<SelectExpression,SelectExpression>() ;
		    foreach(SelectExpression selectedExpression in nonAggregatedColumns)
		    {
		        var newColumn = new QualifiedColumn("na", selectedExpression.Column.BareColumn) ;
		        var alias = "na." + selectedExpression.Column.BareColumn ;
		        returnDictionary.Add(selectedExpression,
		                             new SelectExpression(alias, newColumn, ExpressionType.Value)) ;
		    }
		    return returnDictionary ;
		}
		
		/// <summary>
		/// Maps each expression of an aggregated table to the column its subquery exposes, named
		/// type_qualification_column. Example: type T on o.Amount in subquery ag0 becomes
		/// ag0.T_o_Amount. This is the same text InnerAggregatingSql builds from type plus
		/// DistinctExpressions' o_Amount, and the two must stay in step.
		/// </summary>
		private static Dictionary<SelectExpression,SelectExpression> OuterAggregatedExpressions(
		                                                                    string innerTableAlias,
		                                                     ReadOnlyCollection<SelectExpression> aggregatedColumns)
		{
		    var returnDictionary = new Dictionary<SelectExpression,SelectExpression>() ;
		    foreach(SelectExpression selectedExpression in aggregatedColumns)
		    {
		        var bareColumn = selectedExpression.TheExpressionType + "_" 
		            + selectedExpression.Column.Qualification + "_"
		            + selectedExpression.Column.BareColumn ;
		        QualifiedColumn newColumn = new QualifiedColumn(innerTableAlias, bareColumn) ;
		        var alias = newColumn.Qualification + "." + bareColumn;
		        returnDictionary.Add(selectedExpression,
		                             new SelectExpression(alias, newColumn, ExpressionType.Value)) ;
		    }
		    return returnDictionary ;
		}
		
		/// <summary>
		/// Gives each expression an alias of qualification_column (o.Amount becomes o_Amount) while
		/// keeping its column and type. This alias names the column in the DISTINCT subquery.
		/// </summary>
		private static Dictionary<SelectExpression, SelectExpression> 
		    DistinctExpressions(ReadOnlyCollection<SelectExpression> selectExpressions)
		{
		    var returnDictionary = new Dictionary<SelectExpression, SelectExpression>() ;
		    foreach(var expression in selectExpressions)
		    {
		        var alias = expression.Column.Qualification + "_" + expression.Column.BareColumn ;
		        var newSelectExpression = new SelectExpression(alias, expression.Column, expression.TheExpressionType) ;
		        returnDictionary.Add(expression, newSelectExpression) ;
		    }
		    return returnDictionary;
		}

		/// <summary>
		/// Builds the outer query in three parts. First, FROM the na subquery. Then one LEFT OUTER
		/// JOIN per aggregated table, aliased ag0, ag1 and so on in AggregatedTables order. Finally
		/// a SELECT and ORDER BY rewritten to those outer columns. The LEFT join keeps na rows that
		/// have no matching rows in an aggregate subquery. SelectDistinct is not used on this path.
		/// </summary>
		private string SqlForSqlTraps(Connection connection)
		{
		    var nonAggregatedColumns = NonAggregatedColumns() ;
		    var innerNonAggregatedSql = InnerNonAggregatedSql(connection, nonAggregatedColumns) ;
		    var origToOuterExpressions = OuterNonAggregatedExpressions(nonAggregatedColumns) ;
		    
		    string fromAndLeftJoins = "FROM " + innerNonAggregatedSql ;
		    var aggregatedTables = AggregatedTables() ;
		    for(int i=0;i<aggregatedTables.Count;i++)
		    {
		        var innerTableAlias = "ag" + i ;
		        var aggregatedSelectExpressions = AggregatedColumns(aggregatedTables[i]) ;
		        var innerSql = InnerAggregatingSql(innerTableAlias, connection, nonAggregatedColumns, aggregatedSelectExpressions) ;
		        // Every expression is either non-aggregated or belongs to one aggregated table, so
		        // after this loop the map has an outer column for each selected expression, as
		        // OuterSelectSql requires.
		        var aggregatedOuterExpressions = OuterAggregatedExpressions(innerTableAlias, aggregatedSelectExpressions) ;
		        foreach(var origExpression in aggregatedOuterExpressions.Keys)
		            origToOuterExpressions.Add(origExpression, aggregatedOuterExpressions[origExpression]) ;
		        
		        fromAndLeftJoins += "\nLEFT OUTER JOIN " + innerSql;
		    }
		    var text = 
		        OuterSelectSql(origToOuterExpressions) + "\n" + fromAndLeftJoins + "\n" + OuterOrderSql(origToOuterExpressions) ;
		    return text;
		}

		private ReadOnlyCollection<SelectExpression> GroupBySelectExpressions()
		{
		    var returnList = new List<SelectExpression>() ;
		    foreach(QualifiedColumn qc in GroupByColumns)
		        returnList.Add(new SelectExpression(string.Empty, qc, ExpressionType.Value)) ;
		    return returnList.AsReadOnly() ;
		}
		
		/// <summary>
		/// Qualifications (table aliases) of columns that carry at least one aggregate, in
		/// first-seen order.
		/// </summary>
		private ReadOnlyCollection<string> AggregatedTables()
		{
		    var returnList = new List<string>() ;
		    foreach(var selectedExpression in mySelectedExpressions)
		    {
		        var tableName = selectedExpression.Column.Qualification ;
		        if(selectedExpression.IsAggregate && !returnList.Contains(tableName)) 
		            returnList.Add(tableName) ;
		    }
		    return returnList.AsReadOnly() ;
		}
		
		/// <summary>
		/// Qualifications of selected columns whose table has no aggregate at all, in first-seen
		/// order.
		/// </summary>
		private ReadOnlyCollection<string> NonAggregatedTables()
		{
		    var returnList = new List<string>() ;
		    var aggregatedTables = AggregatedTables() ;
		    foreach(var selectedExpression in mySelectedExpressions)
		    {
		        var tableName = selectedExpression.Column.Qualification ;
		        if(!aggregatedTables.Contains(tableName) && !returnList.Contains(tableName))
		            returnList.Add(tableName) ;
		    }
		    return returnList.AsReadOnly() ;
		}
		
		/// <summary>
		/// Every expression whose table has no aggregate, duplicates kept; these form the na
		/// subquery and the join keys.
		/// </summary>
		private ReadOnlyCollection<SelectExpression> NonAggregatedColumns()
		{
		    var aggregatedTables = AggregatedTables() ;
		    var returnList = new List<SelectExpression>() ;
		    foreach(var selectedExpression in mySelectedExpressions)
		    {
		        var tableName = selectedExpression.Column.Qualification ;
		        if(!aggregatedTables.Contains(tableName))
		            returnList.Add(selectedExpression) ;
		    }
		    return returnList.AsReadOnly() ;
		}
		
		/// <summary>
		/// All expressions on the given table, both Value and aggregate ones; InnerAggregatingSql
		/// groups by the Value ones.
		/// </summary>
		private ReadOnlyCollection<SelectExpression> AggregatedColumns(string tableName)
		{
		    var returnList = new List<SelectExpression>() ;
		    foreach(var selectedExpression in mySelectedExpressions)
		    {
		        var selectedTable = selectedExpression.Column.Qualification ;
		        if(tableName.Equals(selectedTable))
		            returnList.Add(selectedExpression) ;
		    }
		    return returnList.AsReadOnly() ;
		}
		
		/// <summary>
		/// Grouping by every selected column gives one row per distinct combination of the plain
		/// values, under the alias na.
		/// </summary>
		private string InnerNonAggregatedSql(Connection connection, 
		                                     ReadOnlyCollection<SelectExpression> nonAggregatedColumns)
		{
            string text = "SELECT " + CommaSeparatedList(nonAggregatedColumns) ;
            text += FromWhereSql(connection, "\n  ") ;
            
            text += "  GROUP BY " + CommaSeparatedList(nonAggregatedColumns) ;
            
            var returnSql = "\n  (" + text + ") na" ;
            return returnSql ;
		}
		
		/// <summary>
		/// Throws when the first table has no name; indexing [0] also throws when no table is
		/// selected. Each later table is appended after passing the accumulated FROM text through
		/// connection.BracketedJoin.
		/// </summary>
		private string FromWhereSql(Connection connection, string indent)
		{
            if(string.IsNullOrEmpty(TheSelectedTables[0].SchemaTable.Table))
              throw new InvalidOperationException("No table specified");
            
		    string text = indent + "FROM " ;
		    string fromSql = TheSelectedTables[0].Sql(connection.DatabaseType, false) ;
            for(int i = 1 ; i < TheSelectedTables.Count ; i++)
            {
                fromSql = connection.BracketedJoin(fromSql) + " " + TheSelectedTables[i].Sql(connection.DatabaseType, true) ;
            }
            text += fromSql ;
            
           // WHERE is written only when the condition's SQL has text beyond newlines; otherwise
           // the FROM text just ends with a newline.
           if(Condition != null && !string.IsNullOrEmpty(Condition.Sql(connection.DatabaseType, false).Replace("\n", string.Empty)))
            {
                text += indent + "WHERE " + Condition.Sql(connection.DatabaseType, false) ;
            }
            else text += "\n" ;
            
            return text ;
		}

		/// <summary>
		/// Builds one aggregate subquery in two levels. The inner level takes SELECT DISTINCT of
		/// the plain values together with every known column of the aggregated table, aliased as
		/// qualification_column, and uses the same FROM and WHERE as the whole query. The outer
		/// level groups those rows by the plain values, applies the aggregates and is joined back
		/// to na on each plain value.
		/// </summary>
		private string InnerAggregatingSql(
		        string innerTableAlias, 
		        Connection connection, 
		        ReadOnlyCollection<SelectExpression> nonAggregatedColumns,
		        ReadOnlyCollection<SelectExpression> aggregatedSelectExpressions )
		{
		    var innerDistinctTableName = innerTableAlias + "d" ;
		    
		    var joinString = "    (SELECT DISTINCT " ;
		    var distinctExpressions = DistinctExpressions(nonAggregatedColumns) ;
		    joinString += CommaSeparatedListWithAliases(distinctExpressions.Values.AsEnumerable<SelectExpression>()) ;
		        
		    // Every expression passed in comes from AggregatedColumns for a single table, so the
		    // first one names that table.
		    var outerTableName = aggregatedSelectExpressions[0].Column.Qualification ;
		    var distinctColumnExpressions = DistinctExpressions(TableSelectExpressions(outerTableName)) ;
		    joinString += ", " + CommaSeparatedListWithAliases(distinctColumnExpressions.Values.AsEnumerable<SelectExpression>()) ;
		        
		    joinString += FromWhereSql(connection, "\n    ") ;
		    joinString += "    ) " + innerDistinctTableName ;
		    
		    // The grouping keys are read back from the DISTINCT subquery as ag0d.c_Name and the
		    // like, selected without an alias, so the outer ON clause can reach them as
		    // ag0.c_Name.
		    var innerSelect= "SELECT " ;
		    var outerPKs = new List<SelectExpression>() ;
		    foreach(var innerDistinctPK in distinctExpressions.Values)
		    {
		        var column = new QualifiedColumn(innerDistinctTableName, innerDistinctPK.Alias) ;
		        outerPKs.Add(new SelectExpression(string.Empty, column, ExpressionType.Value)) ;
		    }
		    
		    // For each column of the table, a matching selected expression gets an output column
		    // aliased type_alias, e.g. T_o_Amount. This is the name OuterAggregatedExpressions
		    // looks for.
		    var aggregatedExpressions = new List<SelectExpression>() ;
		    foreach(var selectedExpression in distinctColumnExpressions.Values)
		    {
		        foreach(SelectExpression ase in aggregatedSelectExpressions)
		        {
		            if(selectedExpression.Column.Equals(ase.Column))
		            {
		                var column = new QualifiedColumn(innerDistinctTableName, selectedExpression.Alias) ;
		                var alias = ase.TheExpressionType + "_" + selectedExpression.Alias ;
		                aggregatedExpressions.Add(new SelectExpression(alias, column, ase.TheExpressionType)) ;
		            }
		        }
		    }
		    innerSelect += CommaSeparatedList(outerPKs.AsReadOnly()) + ", " ;  
		    innerSelect += CommaSeparatedListWithAliases(aggregatedExpressions.AsReadOnly()) ;
            innerSelect += "\n  FROM\n" + joinString ;
            // A plain value of the aggregated table is grouped on as well, so the aggregates come
            // per value, as a single grouped SELECT would give them.
            var groupByExpressions = new List<SelectExpression>(outerPKs) ;
            groupByExpressions.AddRange(aggregatedExpressions.Where(expression => expression.IsValue)) ;
            innerSelect += "\n  GROUP BY " + CommaSeparatedList(groupByExpressions.AsReadOnly()) ;
            
            string onSql = string.Empty ;
            var outerExpressions = OuterNonAggregatedExpressions(nonAggregatedColumns) ;
            foreach(SelectExpression se in nonAggregatedColumns)
            {
                if(onSql.Length > 0) onSql += " AND " ;
                // Joins each aggregate subquery back on every non-aggregated value, e.g.
                // (na.Name=ag0.c_Name OR (na.Name IS NULL AND ag0.c_Name IS NULL)), so that a
                // NULL value matches too. The right side uses the alias DistinctExpressions built
                // for the same expression.
                var outerSql = outerExpressions[se].Sql() ;
                var innerSql = innerTableAlias + "." + distinctExpressions[se].Alias ;
                onSql += "(" + outerSql + "=" + innerSql
                    + " OR (" + outerSql + " IS NULL AND " + innerSql + " IS NULL))" ;
            }
            
            // Returns "(SELECT … GROUP BY …) ag0 ON …", ready to follow LEFT OUTER JOIN.
            var returnValue = "\n  (" + innerSelect + ") " + innerTableAlias + " ON " + onSql ;
            return returnValue;
		}
		/// <summary>
		/// Value expressions for every column in ColumnsToTypes with the given qualification, in
		/// ColumnsCollection's sorted order.
		/// </summary>
		private ReadOnlyCollection<SelectExpression> TableSelectExpressions(string tableName)
		{
		    var returnList = new List<SelectExpression>() ;
		    foreach(var column in ColumnsCollection)
		    {
		        if(tableName.Equals(column.Qualification))
		            returnList.Add(new SelectExpression(string.Empty, column, ExpressionType.Value)) ;
		    }
		    return returnList.AsReadOnly() ;
		}
		
		/// <summary>
		/// Matches each order part to a selected expression by comparing SQL text, then sorts on
		/// the outer column mapped to it. An order part with no match is dropped.
		/// </summary>
		private string OuterOrderSql(Dictionary<SelectExpression,SelectExpression> origToOuterExpressions)
		{
		    var outerOrderParts = new List<OrderPart>() ;
		    foreach(var selectedOrderPart in myOrderParts)
		        foreach(var origExpressionKey in origToOuterExpressions.Keys)
		            if(selectedOrderPart.Expression.Sql().Equals(origExpressionKey.Sql()))
		                outerOrderParts.Add(new OrderPart(origToOuterExpressions[origExpressionKey],
		                                                  selectedOrderPart.IsAscending)) ;
		    return OrderSql(outerOrderParts.AsReadOnly()) ;
		}
		
		/// <summary>
		/// Keeps the user's select order, swapping each expression for its outer column; every
		/// expression must have an entry in the map.
		/// </summary>
		private string OuterSelectSql(Dictionary<SelectExpression,SelectExpression> origToOuterExpressions)
		{
		    var outerSelectExpressions = new List<SelectExpression>() ;
		    foreach(var innerSelectExpression in mySelectedExpressions)
		        outerSelectExpressions.Add(origToOuterExpressions[innerSelectExpression]) ;
		    return "SELECT " + CommaSeparatedList(outerSelectExpressions.AsReadOnly()) ;
		}

		/// <summary>
		/// Writes a single SELECT, adding DISTINCT only when DistinctSelect is set and no aggregate
		/// is selected. A GROUP BY follows only when aggregates exist, listing the columns that are
		/// aggregated nowhere.
		/// </summary>
		private string SqlForNoSqlTraps(Connection connection)
		{
            string text = "SELECT " ;
            if((AggregatedSelectedColumns.Count == 0) && SelectDistinct) text += "DISTINCT " ;
            text += CommaSeparatedList(mySelectedExpressions.AsReadOnly()) ;
            text += FromWhereSql(connection, "\n") ;
            
            var groupByExpressions = GroupBySelectExpressions() ;
            if(groupByExpressions.Count != 0) 
                text += "GROUP BY " + CommaSeparatedList(groupByExpressions) + "\n" ;

            text += OrderSql(myOrderParts.AsReadOnly()) ;
            
            return text ;
		}
	}

}
