/*
 * Expression node that refers to a query parameter by name; it is not delimited and may appear in
 * where-clause conditions.
 */
namespace EvriNix.DatabaseFramework
{
    public class SQLParameterExpression : ISQLExpression
    {
        public string Name { get; }

        public bool IsDelimited { get { return false; } }

        public bool CanAppearInWhereClauseCondition { get { return true; } }

        public SQLParameterExpression(string name)
        {
            Name = name;
        }
    }
}
