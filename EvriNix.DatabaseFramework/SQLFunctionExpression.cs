/*
 * Expression node that pairs a registered SQL function with its argument expressions; it reports
 * itself as not delimited and as allowed in a where-clause condition.
 */
namespace EvriNix.DatabaseFramework
{
    public class SQLFunctionExpression : ISQLExpression
    {
        public SQLFunction Function { get; }

        public ISQLExpression[] Arguments { get; }

        public bool IsDelimited { get { return false; } }

        public bool CanAppearInWhereClauseCondition { get { return true; } }

        public SQLFunctionExpression(SQLFunction function, params ISQLExpression[] arguments)
        {
            Function = function;
            Arguments = arguments;
        }
    }
}
