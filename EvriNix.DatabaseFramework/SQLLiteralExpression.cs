/*
 * Expression node pairing a constant value, which may be null, with its schema data type; it is
 * not delimited and is allowed in where conditions.
 */
namespace EvriNix.DatabaseFramework
{
    public class SQLLiteralExpression : ISQLExpression
    {
        public object? Value { get; }

        public SchemaDataType DataType { get; }

        public bool IsDelimited { get { return false; } }

        public bool CanAppearInWhereClauseCondition { get { return true; } }

        public SQLLiteralExpression(object? value, SchemaDataType dataType)
        {
            Value = value;
            DataType = dataType;
        }
    }
}
