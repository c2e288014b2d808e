using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// Implements a generic SQL syntax writer compliant with the ANSI standard.
    /// </summary>
    public class AnsiSQLWriter : ISQLWriter
    {
        /// <summary>
        /// The database connection the writer is linked to for verification reasons.
        /// Use this to verify if your inheriting writer linked to the right database connection type.
        /// </summary>
        protected IDatabaseConnection Connection { get; private set; }

        /// <summary>
        /// The symbol to use for separating function arguments.
        /// </summary>
        protected virtual String ArgumentDelimiter => ",";

        /// <summary>
        /// Constructs a default ANSI SQL Writer instance with the IDatabaseConnection object
        /// that the writer will be linked to.
        /// </summary>
        /// <param name="connection"></param>
        public AnsiSQLWriter(IDatabaseConnection connection)
        {
            Connection = connection;
        }

        /// <summary>
        /// Writes an SQL alias expression.
        /// </summary>
        /// <param name="expression">The expression to alias.</param>
        /// <param name="alias">The alias name.</param>
        /// <returns>An alias expression.</returns>
        public virtual String Alias(String expression, String alias)
            => String.Format("{0} {1}", expression, alias);

        /// <summary>
        /// Formats an SQL expression implementaing the COALESCE replacment function.
        /// </summary>
        /// <param name="expression">The expression evaluating to a potentially nullable column.</param>
        /// <param name="defaultValue">The default (replacement) literal value.</param>
        /// <returns>The coalesce sql expression.</returns>
        public virtual String CoalesceSql(String expression, Object defaultValue)
            => String.Format("COALESCE({0}, {1})", expression, defaultValue);

        /// <summary>
        /// Generates a parametrized select by-index ANSI SQL scirpt.
        /// </summary>
        /// <param name="tableDef">The schema definition of the corresponding table.</param>
        /// <param name="index">The index to generate the select script for.</param>
        /// <returns>
        /// An ANSI SQL select statement for the given index with an eventual WHERE
        /// that maintain index' columns accessible via parameters (must be supplied when executing the query).
        /// </returns>
        public virtual String SelectSql(TableDef tableDef, DatabaseObjectIndex index)
        {
            if (index == null)
            {
                String querySql = SelectAllSql(tableDef);
                WhereClause whereClause = null;

                // A table without a primary key has no way to address a single row, so it is
                // treated as not updatable.
                if (tableDef.PrimaryKey.Columns.Count > 0)
                    whereClause = GetPrimaryKeyWhereClause(tableDef, null);
                else throw new SchemaTableNotUpdatableException(tableDef);

                // With no index the query selects every physical column filtered by a
                // parameterized primary key match and ordered by the table's default ordering; the
                // ORDER BY part is empty when no default order exists.
                return querySql + WhereSql(whereClause) + "\n" + GetOrderByClause(tableDef.GetDefaultOrderByClause());
            }
            else
            {
                // This branch runs only when index is non-null, so the null test here never fires;
                // an index with no keys is rejected before any SQL is written.
                if (index == null || index.Index.Keys.Count() == 0)
                    throw new System.InvalidOperationException("Invalid operation: no index specified!");

                // The SELECT list holds exactly the first primary key column, so composite or
                // missing keys are rejected instead of returning a partial key.
                if (tableDef.PrimaryKey.Columns.Count() != 1)
                    throw new InvalidProviderOperationException("Operation is not valid for tables with no single-column primary key!");

                String querySql = String.Format("SELECT {0}\nFROM {1}\n", Connection.DelimitName(tableDef.PrimaryKey.Columns[0]),
                    Connection.DelimitName(tableDef.Owner, tableDef.Name));

                // Where clause:

                WhereClause whereClause = new WhereClause();
                // A single key leaves the operator as None; the operator string is only emitted
                // between subclauses, so it never appears with one condition.
                whereClause.LogicalOperator = index.Index.Keys.Count() > 1 ? WhereLogicalOperator.And : WhereLogicalOperator.None;

                foreach (String key in index.Index.Keys.ToList())
                {
                    ColumnDef columnDef = tableDef.GetColumn(key);

                    if (columnDef == null)
                        throw new InvalidSchemaObjectException(String.Format("Index mismatch: column {0} found in index but not in table definition for {1}", key, tableDef.Name));

                    // Each index column becomes an equality test against a parameter named after
                    // the lowercased key, e.g. key "CustomerId" expects a parameter "customerid"
                    // at execution time.
                    whereClause.SubClauses.Add(new SimpleWhereCondition(columnDef, WhereComparisonOperator.Equals, key.ToLower(), WhereValueType.Parameter));
                }

                return querySql + WhereSql(whereClause);
            }
        }

        /// <summary>
        /// Generates a select statement with optional sets of virtual and ignore columns.
        /// </summary>
        /// <param name="tableDef">The table schema to select from.</param>
        /// <param name="whereClause">An optional where clause to filter the result.</param>
        /// <param name="coalesceColumns">A collection of select virtual columns meant to be replacded with their respective default values.</param>
        /// <param name="ignoreColumns">A collection of columns that the database engine is supposed to ignore while building the record dataset.</param>
        /// <returns>An ANSI SQL SELECT statement.</returns>
        public virtual String SelectAllSql(TableDef tableDef, WhereClause whereClause = null,
            IEnumerable<ColumnDef> coalesceColumns = null, IEnumerable<ColumnDef> ignoreColumns = null)
        {
            // This overload always writes default values as parameters, so callers must supply a
            // "<column>_default" parameter for every nullable column with a default.
            return SelectAllSql(tableDef, true, whereClause, coalesceColumns, ignoreColumns);
        }

        /// <summary>
        /// Generates a select statement with optional sets of virtual and ignore columns.
        /// </summary>
        /// <param name="tableDef">The table schema to select from.</param>
        /// <param name="defaultsAsParameters">whether to print default value refs as parameters or as literals.</param>
        /// <param name="whereClause">An optional where clause to filter the result.</param>
        /// <param name="coalesceColumns">A collection of select virtual columns meant to be replacded with their respective default values.</param>
        /// <param name="ignoreColumns">A collection of columns that the database engine is supposed to ignore while building the record dataset.</param>
        /// <returns>An ANSI SQL SELECT statement.</returns>
        public virtual String SelectAllSql(TableDef tableDef, bool defaultsAsParameters, WhereClause whereClause = null,
            IEnumerable<ColumnDef> coalesceColumns = null, IEnumerable<ColumnDef> ignoreColumns = null)
        {
            String result = "SELECT ";
            Int32 itemWritten = 0;

            foreach (ColumnDef columnDef in tableDef.PhysicalColumns)
            {
                if (ignoreColumns == null || !ignoreColumns.Contains(columnDef))
                {
                    if (itemWritten > 0)
                        result += ",\n";

                    // A default that is null or prints as an empty string is treated as no
                    // default, so the plain column is selected.
                    if (columnDef.Nullable && columnDef.DefaultValue != null && !String.IsNullOrEmpty(columnDef.DefaultValue.ToString()))
                    {
                        // Column is nullable and has a default value, so we'll use coalesce to pick the column value or the default:
                        ISQLExpression defaultValue = null;

                        if (defaultsAsParameters)
                        {
                            // The parameter name is the lowercased column name plus "_default",
                            // e.g. column "Status" needs parameter "status_default" supplied by
                            // the caller.
                            defaultValue = new SQLParameterExpression(String.Format("{0}_default", columnDef.Name.ToLower()));
                        }
                        else
                        {
                            defaultValue = new SQLLiteralExpression(columnDef.DefaultValue, columnDef.DataType);
                        }
                        
                        SQLFunctionExpression functionCall = new SQLFunctionExpression(AnsiSQLFunctions.Coalesce, columnDef, defaultValue);
                        // The COALESCE call is aliased back to the column name so the result set
                        // keeps the same column names as an uncoalesced select.
                        result += Alias(GetFunctionCallSql(functionCall), Connection.DelimitName(columnDef.Name));
                    }
                    else
                    {
                        result += Connection.DelimitName(columnDef.Name);
                    }

                    itemWritten++;
                }
            }

            // Coalesce columns are appended after the physical columns as bare literals of their
            // default values, with no alias.
            if (coalesceColumns != null && coalesceColumns.Count() > 0)
            {
                foreach (ColumnDef coalesceColumn in coalesceColumns)
                {
                    // The separator check relies on itemWritten, which is not incremented here, so
                    // with no physical columns written every coalesce column after the first is
                    // written without a separator.
                    if (itemWritten > 0)
                        result += ",\n";

                    result += Connection.Literal(coalesceColumn.DefaultValue, coalesceColumn.DataType);
                }
            }

            result += String.Format("\nFROM {0}", Connection.DelimitName(tableDef.Owner, tableDef.Name));
            
            // The WHERE part is separated by a newline; an empty clause yields an empty string,
            // leaving only the trailing newline.
            if (whereClause != null)
                result += "\n" + WhereSql(whereClause);

            return result;
        }

        /// <summary>
        /// Writes an ANSI SQL row count select statement.
        /// </summary>
        /// <param name="tableDef">The table schema to count rows of.</param>
        /// <returns>A row count select statement.</returns>
        public virtual String SelectCountSql(TableDef tableDef)
        {
            return String.Format("SELECT COUNT(*) FROM {0}", Connection.DelimitName(tableDef.Owner, tableDef.Name));
        }

        /// <summary>
        /// Composes an INSERT statement out of a given entity.
        /// </summary>
        /// <param name="tableDef">The table schema.</param>
        /// <param name="obj">The entity to persist in the database.</param>
        /// <param name="asSelect">A preexistent select clause in case that a database-insert-from-select query is to be constructed.</param>
        /// <param name="columnOrder">A column order declaration for the query.</param>
        /// <returns>An insert sql statement.</returns>
        public virtual String InsertSql(TableDef tableDef, IDatabaseObject obj, String asSelect = null, IEnumerable<ColumnDef> columnOrder = null)
        {
            // Header:
            String result = String.Format("INSERT INTO {0} (", Connection.DelimitName(tableDef.Owner, tableDef.Name));
            // For INSERT ... SELECT no VALUES section is built; the column list is followed
            // directly by the given SELECT, whose columns must match the order chosen below.
            String valueSection = String.IsNullOrEmpty(asSelect) ? "\n) VALUES (" : String.Empty;

            Int32 columnsWritten = 0;

            List<ColumnDef> columns = null;
            
            if (columnOrder != null)
            {
                // Columns named in columnOrder come first in that order; remaining physical
                // columns follow in table order, so an explicit order never drops a column.
                // Entries not in the table are still written.
                columns = columnOrder.ToList();

                foreach (ColumnDef columnDef in tableDef.PhysicalColumns)
                {
                    if (!columnOrder.Contains(columnDef))
                        columns.Add(columnDef);
                }
            }
            else
            {
                columns = tableDef.PhysicalColumns.ToList();
            }
            
            foreach (ColumnDef columnDef in columns)
            {
                if (columnsWritten > 0)
                {
                    result += ",\n";
                    // valueSection gets separators even in the INSERT ... SELECT case, but it is
                    // discarded there.
                    valueSection += ",\n";
                }

                result += Connection.DelimitName(columnDef.Name);

                // With an object, values are written as literals; without one, each value becomes
                // a parameter named after the lowercased column name.
                if (obj != null && String.IsNullOrEmpty(asSelect))
                {
                    Object value = tableDef.TableManager.GetProperty(obj, columnDef).GetValue(obj, true);
                    String valueStr = Connection.Literal(value, columnDef.DataType);

                    // An empty literal for a non-nullable column falls back to the column's
                    // default, so the statement does not carry an empty value slot where the
                    // default exists.
                    if (String.IsNullOrEmpty(valueStr) && !columnDef.Nullable
                        && columnDef.DefaultValue != null && !String.IsNullOrEmpty(columnDef.DefaultValue.ToString()))
                    {
                        valueStr = Connection.Literal(columnDef.DefaultValue, columnDef.DataType);
                    }
                    
                    valueSection += valueStr;
                }
                else if (String.IsNullOrEmpty(asSelect))
                {
                    valueSection += Connection.ParameterRef(columnDef.Name.ToLower());
                }

                columnsWritten++;
            }

            if (String.IsNullOrEmpty(asSelect))
            {
                result += valueSection + ")";
            }
            else
            {
                result += "\n) " + asSelect;
            }

            return result;
        }

        /// <summary>
        /// Produces ANSI SQL code reqired for deleting a situated database entity.
        /// </summary>
        /// <param name="tableDef">The schema representing the related physical DB table.</param>
        /// <param name="obj">The entity to delete from the database.</param>
        /// <returns>An SQL DELETE statement.</returns>
        public virtual String DeleteSql(TableDef tableDef, IDatabaseObject obj)
        {
            // Header:
            String result = String.Format("DELETE FROM {0} \n", Connection.DelimitName(tableDef.Owner, tableDef.Name));

            if (tableDef.PrimaryKey.Columns.Count > 0)
            {
                // Without an object the primary key conditions use parameters named after the
                // lowercased key columns.
                result += this.WhereSql(GetPrimaryKeyWhereClause(tableDef, obj));
            }
            else
                throw new SchemaTableNotUpdatableException(tableDef);

            return result;
        }

        /// <summary>
        /// Generates an "empty table" SQL script.
        /// </summary>
        /// <param name="tableDef">The schema definition of the table to delete the content of.</param>
        /// <returns>An SQL script.</returns>
        public virtual String DeleteAllSql(TableDef tableDef)
        {
            return String.Format("DELETE FROM {0}", Connection.DelimitName(tableDef.Owner, tableDef.Name));
        }

        /// <summary>
        /// Produces ANSI SQL code reqired for updating a situated database entity.
        /// </summary>
        /// <param name="tableDef">The schema representing the related physical DB table.</param>
        /// <param name="obj">The entity to update at the database.</param>
        /// <returns>An SQL UPDATE statement.</returns>
        public virtual String UpdateSql(TableDef tableDef, IDatabaseObject obj)
        {
            // The default scope is the row matching the object's primary key values; a null object
            // yields parameterized key conditions instead.
            return UpdateSql(tableDef, obj, GetPrimaryKeyWhereClause(tableDef, obj));
        }

        /// <summary>
        /// Produces ANSI SQL code reqired for updating a situated database entity with a given WHERE clause.
        /// </summary>
        /// <param name="tableDef">The schema representing the related physical DB table.</param>
        /// <param name="obj">The entity to update at the database.</param>
        /// <param name="whereClause">The clause defining the operation's applicational scope.</param>
        /// <returns>An SQL UPDATE statement.</returns>
        public virtual String UpdateSql(TableDef tableDef, IDatabaseObject obj, WhereClause whereClause)
        {
            // When every physical column belongs to the primary key there is nothing to SET, and
            // the method returns an empty string instead of a statement.
            if (tableDef.PhysicalColumns.Count() > tableDef.PrimaryKey.Columns.Count())
            {
                // Header:
                String result = String.Format("UPDATE {0}\nSET ", Connection.DelimitName(tableDef.Owner, tableDef.Name));
                Int32 columnsWritten = 0;

                foreach (ColumnDef columnDef in tableDef.PhysicalColumns)
                {
                    // Primary key columns are never assigned, since they identify the row being
                    // updated.
                    if (!tableDef.PrimaryKey.Columns.Contains(columnDef.Name))
                    {
                        if (columnsWritten > 0)
                            result += "\n,";

                        if (obj != null)
                        {
                            Object value = tableDef.TableManager.GetProperty(obj, columnDef).GetValue(obj, true);
                            result += String.Format("{0} = {1}", Connection.DelimitName(columnDef.Name), Connection.Literal(value, columnDef.DataType));
                        }
                        else
                        {
                            result += String.Format("{0} = {1}", Connection.DelimitName(columnDef.Name), Connection.ParameterRef(columnDef.Name.ToLower()));
                        }

                        columnsWritten++;
                    }
                }

                // A null clause produces an UPDATE with no WHERE, which affects every row.
                if (whereClause != null)
                    result += "\n" + WhereSql(whereClause);

                return result;
            }

            return String.Empty;
        }

        #region Order by

        /// <summary>
        /// Retrieves the ORDER BY part of an SQL expression for a given ORDER BY clause.
        /// </summary>
        /// <param name="clause"></param>
        /// <returns></returns>
        public virtual String GetOrderByClause(OrderByClause clause)
        {
            String result = String.Empty;

            // A null clause, null column list or empty list yields an empty string, so callers can
            // append the result unconditionally.
            if (clause != null && clause.Columns != null && clause.Columns.Count() > 0)
            {
                result = "ORDER BY ";

                Int32 columnsWritten = 0;
                foreach (OrderByColumn orderColumn in clause.Columns)
                {
                    if (columnsWritten > 0)
                        result += ",";

                    result += GetOrderByColumn(orderColumn);
                    columnsWritten++;
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieves the ORDER BY SQL expression for a given single ORDER BY column.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public virtual String GetOrderByColumn(OrderByColumn column)
        {
            return Connection.DelimitName(column.ColumnName) + (column.IsAscending ? " ASC" : " DESC");
        }

        #endregion

        /// <summary>
        /// Retrieves the SQL representation of a given SQLFunction.
        /// The default implementation returns the function's name in uppercase.
        /// </summary>
        /// <param name="function"></param>
        /// <returns></returns>
        public virtual String GetSQLFunction(SQLFunction function)
        {
            return function.Name.ToUpper();
        }

        /// <summary>
        /// Retrieves the SQL representation of a function call.
        /// </summary>
        /// <param name="functionCall">Any function call expression descrining the invocation.</param>
        /// <returns></returns>
        public virtual String GetFunctionCallSql(SQLFunctionExpression functionCall)
        {
            String arguments = String.Empty;
            // Arguments are written in their declared order, joined with ArgumentDelimiter; a call
            // with no arguments writes empty parentheses, e.g. "NOW()".
            if (functionCall.Arguments.Count() > 0)
            {
                String[] argumentStrings = new String[functionCall.Arguments.Count()];

                for (Int32 i = 0; i < functionCall.Arguments.Count(); i++)
                {
                    argumentStrings[i] = GetExpressionSql(functionCall.Arguments[i]);
                }

                arguments = String.Join(ArgumentDelimiter, argumentStrings);
            }

            return String.Format("{0}({1})", GetSQLFunction(functionCall.Function), arguments);
        }

        /// <summary>
        /// Generates a parametrized select aggregate ANSI SQL scirpt.
        /// </summary>
        /// <param name="aggFunction">The applied aggregate function.</param>
        /// <param name="seq_name">The name of the sequenced column.</param>
        /// <param name="seq_table">The name of the sequence table.</param>
        /// <param name="coalesceValue">The coalesce value.</param>
        /// <returns>
        /// An ANSI SQL select statement with the given set up.
        /// </returns>
        public virtual String GetAggregateSql<T>(SQLFunction aggFunction, String seq_name, String seq_table, T coalesceValue)
        {
            SchemaDataType dataType = ReflectionHelper.GetDbType(typeof(T));
            
            // Binary values cannot be written as a literal coalesce fallback, so such a type is
            // rejected before any SQL is composed.
            if (dataType == SchemaDataType.Binary)
                throw new InvalidDatabaseTypeException(typeof(T).ToString());

            ISQLExpression coalesceExpression = new SQLLiteralExpression(coalesceValue, dataType);
            SQLIdentifierExpression columnIdentifierExpression = new SQLIdentifierExpression(seq_name);
            SQLFunctionExpression aggregateFunctionCall = new SQLFunctionExpression(aggFunction, columnIdentifierExpression);
            // The aggregate is wrapped in COALESCE so an empty sequence table yields the given
            // value instead of NULL, e.g. "SELECT COALESCE(MAX(id), 0) from ..." for MAX and 0.
            SQLFunctionExpression coalesceFunctionCall = new SQLFunctionExpression(AnsiSQLFunctions.Coalesce, aggregateFunctionCall, coalesceExpression);

            return String.Format("SELECT {0} from {1}", GetExpressionSql(coalesceFunctionCall),
                Connection.DelimitName(Connection.CurrentCatalog, seq_table));
        }

        /// <summary>
        /// Retrieves the SQL representation of an SQLExpression.
        /// Covers common conversion cases (constant literals, function calls, column references, conditional statements).
        /// </summary>
        /// <param name="expression">The expression to convert to an SQL expression.</param>
        /// <returns></returns>
        public virtual String GetExpressionSql(ISQLExpression expression)
        {
            String result = String.Empty;

            // ColumnDef is checked first because it is itself an ISQLExpression; name-based
            // results are delimited below only if the expression asks for it.
            if (expression is ColumnDef)
            {
                result = (expression as ColumnDef).Name;
            }
            else if (expression is SQLIdentifierExpression)
            {
                result = (expression as SQLIdentifierExpression).Name;
            }
            else if (expression is SQLLiteralExpression)
            {
                SQLLiteralExpression literalExpression = expression as SQLLiteralExpression;
                // Literals and parameters return immediately so they are never passed through name
                // delimiting.
                return Connection.Literal(literalExpression.Value, literalExpression.DataType);
            }
            else if (expression is SQLParameterExpression)
            {
                return Connection.ParameterRef((expression as SQLParameterExpression).Name);
            }
            else if (expression is SQLFunctionExpression)
            {
                result = GetFunctionCallSql(expression as SQLFunctionExpression);
            }
            else if (expression is IWhereCondition)
            {
                result = WhereCondition(expression as IWhereCondition, false);
            }

            // An unrecognized expression type yields an empty string and is not delimited.
            if (!String.IsNullOrEmpty(result) && expression.IsDelimited)
                result = Connection.DelimitName(result);

            return result;
        }

        #region WHERE

        /// <summary>
        /// Composes an SQL expression out of a given where clause (and its nested subclauses)
        /// and appends a "WHERE" prepending word.
        /// </summary>
        /// <param name="whereClause">The where clause to create the SQL representation of.</param>
        /// <returns>An SQL Where clause.</returns>
        public String WhereSql(WhereClause whereClause)
        {
            return WhereCondition(whereClause, true);
        }

        /// <summary>
        /// Composes an SQL expression out of a given where condition.
        /// </summary>
        /// <param name="whereCondition">The where condition to convert.</param>
        /// <param name="prependWhere">Wherever to prepend the "where" keyword in the beginning of the expression.</param>
        /// <returns></returns>
        protected String WhereCondition(IWhereCondition whereCondition, Boolean prependWhere)
        {
            // A null condition or a clause with no subclauses yields an empty string, so no bare
            // "WHERE" keyword is written.
            if (whereCondition == null || (whereCondition is WhereClause && whereCondition.GetSubClauses().Count() == 0))
                return String.Empty;

            String result = prependWhere ? "WHERE " : String.Empty;

            if (whereCondition.IsCompound)
            {
                Int32 clausesWritten = 0;
                // Compound conditions are wrapped in parentheses so nested AND/OR groups keep
                // their grouping when embedded in an outer clause.
                result += "(";
                foreach (IWhereCondition subCondition in whereCondition.GetSubClauses())
                {
                    if (clausesWritten > 0)
                        result += "\n" + GetLogicalOperatorString(whereCondition.LogicalOperator);

                    result += WhereCondition(subCondition, false);
                    clausesWritten++;
                }
                result += ")\n";
            }
            else if (whereCondition is SimpleWhereCondition)
            {
                SimpleWhereCondition simpleWhereCondition = whereCondition as SimpleWhereCondition;
                
                // Conditions are written as "(expression operator value)" with both sides
                // converted through GetExpressionSql.
                if (simpleWhereCondition.Expression.CanAppearInWhereClauseCondition)
                {
                    result += String.Format("({0} {1} {2})", GetExpressionSql(simpleWhereCondition.Expression),
                        GetComparisonOperatorString(simpleWhereCondition.Operator), GetExpressionSql(simpleWhereCondition.Value));
                }
                else 
                {
                    throw new SQLWriterException(String.Format("Expression of type {0} cannot appear inside a WHERE clause condition!",
                        simpleWhereCondition.Expression.GetType()));
                }
            }
            else
            {
                // Only compound conditions and SimpleWhereCondition can be written; any other
                // condition type throws.
                throw new NotImplementedException(String.Format("Invalid WHERE condition type: {0}", whereCondition.GetType()));
            }

            return result;
        }

        /// <summary>
        /// Retrieves an SQL string representing a comparison operator.
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        protected virtual String GetComparisonOperatorString(WhereComparisonOperator op)
        {
            switch (op)
            {
                case WhereComparisonOperator.Equals:
                    return "=";
                case WhereComparisonOperator.GreaterThan:
                    return ">";
                case WhereComparisonOperator.GreaterThanOrEqual:
                    return ">=";
                case WhereComparisonOperator.LessThan:
                    return "<";
                case WhereComparisonOperator.LessThanOrEqual:
                    return "<=";
                case WhereComparisonOperator.Like:
                    return "LIKE";
                case WhereComparisonOperator.NotEquals:
                    return "<>";
                default:
                    // Unmapped operators produce an empty string, leaving no operator between the
                    // two sides.
                    return String.Empty;
            }
        }

        /// <summary>
        /// Retrieves an SQL string representing a logical operator.
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        protected virtual String GetLogicalOperatorString(WhereLogicalOperator op)
        {
            switch (op)
            {
                case WhereLogicalOperator.And:
                    return "AND";
                case WhereLogicalOperator.Or:
                    return "OR";
                default:
                    return String.Empty;
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Produces an WHERE clause containing subclauses for all primary keys from a given object.
        /// </summary>
        /// <param name="tableDef">The table schema.</param>
        /// <param name="obj">The object to compose clauses from.</param>
        /// <returns>A WHERE clause.</returns>
        protected WhereClause GetPrimaryKeyWhereClause(TableDef tableDef, IDatabaseObject obj)
        {
            WhereClause whereClause = new WhereClause();
            // The And operator is set only for composite keys, since a single condition needs no
            // joining operator.
            whereClause.LogicalOperator = tableDef.PrimaryKey.Columns.Count() > 1 ? WhereLogicalOperator.And : WhereLogicalOperator.None;

            foreach (String key in tableDef.PrimaryKey.Columns)
            {
                IWhereCondition condition = null;
                ColumnDef columnDef = tableDef.GetColumn(key);

                if (obj != null)
                {
                    Object value = tableDef.TableManager.GetProperty(obj, columnDef).GetValue(obj, true);
                    condition = new SimpleWhereCondition(columnDef, WhereComparisonOperator.Equals, value, WhereValueType.Literal);
                }
                else
                {
                    // Without an object, each key is matched against a parameter named after the
                    // lowercased key column.
                    condition = new SimpleWhereCondition(columnDef, WhereComparisonOperator.Equals, key.ToLower(), WhereValueType.Parameter);
                }

                whereClause.SubClauses.Add(condition);
            }

            return whereClause;
        }

        #endregion
    }
}
