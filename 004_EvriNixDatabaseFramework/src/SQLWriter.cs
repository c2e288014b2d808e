using System;
using System.Collections;
using System.Collections.Generic;
namespace EvriNix.DatabaseFramework
{
	public enum SchemaGenericDataTypes : uint
	{
		/// <summary>
		/// The low byte of Real is 0x12, which is 0x10 | 0x02. A bitwise test for the Numeric bit
		/// (0x02) therefore also matches Real. All non-None values share the 0xFFFFFF00 high bits.
		/// </summary>
		None		= 0
		, String	= 0xFFFFFF01
		, Numeric	= 0xFFFFFF02
		, DateTime	= 0xFFFFFF04
		, Binary	= 0xFFFFFF08
		, Real		= 0xFFFFFF12
	}

	public interface ISQLWriter
	{
		String Alias(String expression, String alias);
		String SelectSql(TableDef tableDef, DatabaseObjectIndex index);
		String SelectAllSql(TableDef tableDef, WhereClause whereClause = null, IEnumerable<ColumnDef> coalesceColumns = null, IEnumerable<ColumnDef> ignoreColumns = null);
		/// <summary>
		/// This overload adds defaultsAsParameters. The shorter overload leaves that choice to the
		/// implementation.
		/// </summary>
		String SelectAllSql(TableDef tableDef, Boolean defaultsAsParameters, WhereClause whereClause = null, IEnumerable<ColumnDef> coalesceColumns = null, IEnumerable<ColumnDef> ignoreColumns = null);
		String SelectCountSql(TableDef tableDef);
		/// <summary>
		/// When asSelect is given, it is passed along for use as the insert source. columnOrder
		/// fixes the column sequence.
		/// </summary>
		String InsertSql(TableDef tableDef, IDatabaseObject obj, String asSelect = null, IEnumerable<ColumnDef> columnOrder = null);
		String DeleteSql(TableDef tableDef, IDatabaseObject obj);
		String DeleteAllSql(TableDef tableDef);
		String UpdateSql(TableDef tableDef, IDatabaseObject obj);
		String UpdateSql(TableDef tableDef, IDatabaseObject obj, WhereClause whereClause);
		String GetOrderByClause(OrderByClause clause);
		String GetOrderByColumn(OrderByColumn column);
		String GetSQLFunction(SQLFunction function);
		String GetExpressionSql(ISQLExpression expression);
		String GetFunctionCallSql(SQLFunctionExpression functionCall);
		/// <summary>
		/// coalesceValue is generic so its type follows the aggregated column.
		/// </summary>
		String GetAggregateSql<T>(SQLFunction aggFunction, String seq_name, String seq_table, T coalesceValue);
		String WhereSql(WhereClause whereClause);
	}
}
