/*
 * Expression node holding a bare name; it reports itself as delimited and as allowed in
 * where-clause conditions.
 */
namespace EvriNix.DatabaseFramework
{
    public class SQLIdentifierExpression : ISQLExpression
    {
        public string Name { get; }

        public bool IsDelimited { get { return true; } }

        public bool CanAppearInWhereClauseCondition { get { return true; } }

        public SQLIdentifierExpression(string name)
        {
            Name = name;
        }
    }
}
