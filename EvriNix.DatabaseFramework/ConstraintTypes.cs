/*
 * Defines the parts of a WHERE clause: comparison operators, the logical operators that join
 * conditions, literal or parameter values, and the expression interfaces that conditions
 * implement.
 */
using System;
using System.Collections.Generic;
namespace EvriNix.DatabaseFramework
{

	public enum WhereComparisonOperator
	{
		Equals,
		NotEquals,
		LessThan,
		LessThanOrEqual,
		GreaterThan,
		GreaterThanOrEqual,
		Like
	}

	public enum WhereLogicalOperator
	{
		None,
		And,
		Or
	}

	public enum WhereValueType
	{
		Literal,
		Parameter
	}

	public interface ISQLExpression
	{
		Boolean IsDelimited { get; }
		Boolean CanAppearInWhereClauseCondition { get; }
	}

	public interface IWhereCondition : ISQLExpression
	{
		/// <summary>
		/// When IsCompound is true, GetSubClauses yields the nested conditions.
		/// </summary>
		Boolean IsCompound { get; }
		WhereLogicalOperator LogicalOperator { get; }
		IEnumerable<IWhereCondition> GetSubClauses();
	}

}
