using System.Collections.Generic;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// Generic interface for classes that can write SQL Strings
    /// to perform common database operations such as Insert, Update, Delete, Select.
    /// </summary>
    public interface ISQLWriter
    { 
        string Alias(string expression, string alias);

        /// <summary>
        /// Composes an SQL SELECT statement that is supposed to retrieve a dataset
        /// of all the physical columns in a given table, with or without a predicate.
        /// </summary>
        /// <param name="tableDef">The schema definition of the table to select from.</param>
        /// <param name="whereClause">An optional predicate to filter the select statement by.</param>
        /// <param name="coalesceColumns">An optional set of virtual columns to select with COALESCE (performs a LITERAL write).</param>
        /// <param name="ignoreColumns">An optional column select blacklist.</param>
        /// <returns>An SQL SELECT statement.</returns>
        string SelectAllSql(TableDef tableDef, WhereClause whereClause = null, IEnumerable<ColumnDef> coalesceColumns = null, IEnumerable<ColumnDef> ignoreColumns = null);

        /// <summary>
        /// Composes an SQL SELECT statement that is supposed to retrieve a dataset
        /// of all the physical columns of a given table, with or without a predicate.
        /// </summary>
        /// <param name="tableDef">The schema definition of the table to select from.</param>
        /// <param name="defaultsAsParameters">Whether to write default column values as parameters or as literals.</param>
        /// <param name="whereClause">An optional predicate to filter the select statement by.</param>
        /// <param name="coalesceColumns">An optional set of virtual columns to select with COALESCE (performs a LITERAL write).</param>
        /// <param name="ignoreColumns">An optional column select blacklist.</param>
        /// <returns>An SQL SELECT statement.</returns>
        string SelectAllSql(TableDef tableDef, bool defaultsAsParameters, WhereClause whereClause = null, IEnumerable<ColumnDef> coalesceColumns = null, IEnumerable<ColumnDef> ignoreColumns = null);

        /// <summary>
        /// Composes an SQL SELECT single-column statement that is supposed to retrieve a row count of a given datbase table.
        /// </summary>
        /// <param name="tableDef">The schema definition of the table to select from.</param>
        /// <returns>An SQL SELECT statement.</returns>
        string SelectCountSql(TableDef tableDef);

        /// <summary>
        /// Composes an SQL INSERT  statement that is supposed to persist a given database object
        /// at a given database table.
        /// </summary>
        /// <param name="tableDef">The schema definition of the table to insert the data into.</param>
        /// <param name="obj">The database object containing the data to insert.</param>
        /// <param name="asSelect">An optional SELECT statement to insert the result of - see "INSERT INTO ... SELECT ..." notation.</param>
        /// <param name="columnOrder">An optional left-to-right order of the physical columns inserted.</param>
        /// <returns>An SQL INSERT statement.</returns>
        string InsertSql(TableDef tableDef, IDatabaseObject obj, string asSelect = null, IEnumerable<ColumnDef> columnOrder = null);

        /// <summary>
        /// Composes an SQL DELETE statement for a given database object.
        /// </summary>
        /// <param name="tableDef">The schema definition of the corresponding table to perform the deletion at.</param>
        /// <param name="obj">The object specifying the primary key according to the table schema.</param>
        /// <returns>And SQL DELETE statement.</returns>
        string DeleteSql(TableDef tableDef, IDatabaseObject obj);

        /// <summary>
        /// Composes an SQL DELETE statement that should delete all records from an existing physical database table.
        /// </summary>
        /// <param name="tableDef">The schema definition of the table to delete all records from.</param>
        /// <returns>An SQL DELETE statement.</returns>
        string DeleteAllSql(TableDef tableDef);

        /// <summary>
        /// Composes an SQL UPDATE statement for a given database object.
        /// </summary>
        /// <param name="tableDef">The schema definition of the corresponding table to perform the update at.</param>
        /// <param name="obj">The database object containing both primary key and data to update.</param>
        /// <returns>An SQL UPDATE statement.</returns>
        string UpdateSql(TableDef tableDef, IDatabaseObject obj);

        /// <summary>
        /// Composes an SQL UPDATE statement for a given database object with a given clause.
        /// </summary>
        /// <param name="tableDef">The schema definition of the corresponding table to perform the update at.</param>
        /// <param name="obj">The database object containing both primary key and data to update.</param>
        /// <param name="whereClause">A custom clause to use for performing the operation.</param>
        /// <returns>An SQL UPDATE statement.</returns>
        string UpdateSql(TableDef tableDef, IDatabaseObject obj, WhereClause whereClause);

        /// <summary>
        /// Composes an SQL SELECT by-index statement that is intended to retrieve
        /// a dataset from a given table keyed by a specific index.
        /// </summary>
        /// <param name="tableDef">The table schema to select from.</param>
        /// <param name="index">The index to mediate the select statement.</param>
        /// <returns>An SQL SELECT by-index statement.</returns>
        string SelectSql(TableDef tableDef, DatabaseObjectIndex index);

        /// <summary>
        /// Composes an SQL ORDER BY clause out of a given possibly null OrderByClause object.
        /// </summary>
        /// <param name="clause">The possibly null OrderByClause object.</param>
        /// <returns>The ORDER BY clause.</returns>
        string GetOrderByClause(OrderByClause clause);

        /// <summary>
        /// Composes an ORDER BY clause for a specified column.
        /// </summary>
        /// <param name="column">The column to compose the ORDER BY clause for.</param>
        /// <returns>The ORDERY BY clause.</returns>
        string GetOrderByColumn(OrderByColumn column);

        /// <summary>
        /// Writes a sequence aggregate function...
        /// </summary>
        /// <typeparam name="T">The coalesce CLR type.</typeparam>
        /// <param name="seqName">The column name (see QLAutoIncrementColumn)</param>
        /// <param name="seqTable">The sequence table name (see QLAutoIncrementColumn)</param>
        /// <param name="coalesceValue">The value to coalesce to in case a NULL value is returned (more detailed description in QLAutoIncrementColumn)</param>
        /// <returns>An SQL statement</returns>
        string GetAggregateSql<T>(SQLFunction aggFunction, string seqName, string seqTable, T coalesceValue = default);

        /// <summary>
        /// Writes an SQL expression out of a give ISQLExpression.
        /// </summary>
        /// <param name="expression">The ISQLExpression to write as an SQL script.</param>
        /// <returns>The sql script corresponding to the expression.</returns>
        string GetExpressionSql(ISQLExpression expression);

        /// <summary>
        /// Writes an SQL script corresponding to a given function call expression.
        /// </summary>
        /// <param name="functionCall">The SQLFunctionExpression object representing the particular function call.</param>
        /// <returns>An SQL script.</returns>
        string GetFunctionCallSql(SQLFunctionExpression functionCall);

        /// <summary>
        /// Writes an SQL script corresponding to a given SQL function object.
        /// This method may be used to map the particular function to a different SQL-script,
        /// such as in the case of an INVOKE function for example.
        /// </summary>
        /// <param name="function">The SQLFunction object representing the function instance.</param>
        /// <returns>An SQL script.</returns>
        string GetSQLFunction(SQLFunction function);

        string WhereSql(WhereClause whereClause);
    }
}
