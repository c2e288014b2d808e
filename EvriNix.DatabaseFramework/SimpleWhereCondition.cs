/*
 * One comparison of an expression against a value, forming a where condition with no logical
 * operator and no sub-clauses. The constructors differ in how they find the left side, either
 * given directly or looked up by property name in a table. They also differ in how they wrap the
 * value: as a literal typed from its runtime type, as a named parameter, as a ready-made
 * expression, or as a string literal uppercased for case-insensitive matching.
 */
using System;
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework
{
    public class SimpleWhereCondition : IWhereCondition
    {
        public ISQLExpression Expression { get; }

        public WhereComparisonOperator Operator { get; }

        public ISQLExpression Value { get; }

        public WhereLogicalOperator LogicalOperator { get { return WhereLogicalOperator.None; } }

        public bool IsDelimited { get { return false; } }

        public bool CanAppearInWhereClauseCondition { get { return false; } }

        public SimpleWhereCondition(ISQLExpression expression, WhereComparisonOperator op, object val, WhereValueType valueType = WhereValueType.Literal)
        {
            Expression = expression;
            Operator = op;
            // A literal takes its schema type from val's runtime type, so val must not be null
            // here; a parameter uses val's text as the parameter name.
            if (valueType == WhereValueType.Literal)
            {
                SchemaDataType dbType = ReflectionHelper.GetDbType(val.GetType());
                Value = new SQLLiteralExpression(val, dbType);
            }
            else if (valueType == WhereValueType.Parameter)
            {
                Value = new SQLParameterExpression(val.ToString());
            }
        }

        public SimpleWhereCondition(ISQLExpression expression, WhereComparisonOperator op, ISQLExpression val)
        {
            Expression = expression;
            Operator = op;
            Value = val;
        }

        public SimpleWhereCondition(TableDef table, string propertyName, WhereComparisonOperator op, object val, WhereValueType valueType = WhereValueType.Literal)
        {
            Expression = table.GetColumnByPropertyName(propertyName);
            // Null here means the table has no column mapped to this property.
            if (Expression == null)
            {
                throw new InvalidSchemaObjectException(String.Format("Invalid property ({0}) for table ({1})", propertyName, table.Name));
            }

            Operator = op;

            if (valueType == WhereValueType.Literal)
            {
                SchemaDataType dbType = ReflectionHelper.GetDbType(val.GetType());
                Value = new SQLLiteralExpression(val, dbType);
            }
            else if (valueType == WhereValueType.Parameter)
            {
                Value = new SQLParameterExpression(val.ToString());
            }
        }

        public SimpleWhereCondition(TableDef table, string propertyName, WhereComparisonOperator op, string val, bool isCaseSensitive)
        {
            Expression = table.GetColumnByPropertyName(propertyName);
            if (Expression == null)
            {
                throw new InvalidSchemaObjectException(String.Format("Invalid property ({0}) for table ({1})", propertyName, table.Name));
            }

            // A case-insensitive comparison uppercases both sides: the column through the Upper
            // SQL function and val in memory, so "abc" is compared as UPPER(column) against "ABC".
            // The value is always typed as String.
            if (!isCaseSensitive)
            {
                Expression = new SQLFunctionExpression(AnsiSQLFunctions.Upper, Expression);
                val = val.ToUpper();
            }

            Operator = op;
            Value = new SQLLiteralExpression(val, SchemaDataType.String);
        }

        public SimpleWhereCondition(ISQLExpression expression, WhereComparisonOperator op, string val, bool isCaseSensitive)
        {
            Expression = expression;
            // Same uppercasing as the table-based overload, applied to any expression.
            if (!isCaseSensitive)
            {
                Expression = new SQLFunctionExpression(AnsiSQLFunctions.Upper, Expression);
                val = val.ToUpper();
            }

            Operator = op;
            Value = new SQLLiteralExpression(val, SchemaDataType.String);
        }

        /// <summary>
        /// IsCompound is false and GetSubClauses returns an empty list, which marks this as a leaf
        /// condition.
        /// </summary>
        public bool IsCompound
        {
            get
            {
                return false;
            }
        }

        public IEnumerable<IWhereCondition> GetSubClauses()
        {
            return new List<IWhereCondition>();
        }
    }
}
