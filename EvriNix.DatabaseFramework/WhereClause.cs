using System.Collections;
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// WHERE clause is a class used to build a clause along the lines of 'WHERE conditions' used both in a statement and as a 
    /// subclause within another clause (such as AND conditions)
    /// </summary>
    public class WhereClause : IWhereCondition
    {
        /// <summary>
        /// A clause is always compound: it holds subconditions instead of being one comparison
        /// itself.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsCompound
        {
            get { return true; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsDelimited
        {
            get { return false; }
        }

        /// <summary>
        /// A whole clause cannot be used as the operand of another condition.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool CanAppearInWhereClauseCondition
        {
            get { return false; }
        }

        /// <summary>
        /// Get all subclauses within this clause. This is read only! To modify the subclauses this collection represents, use 
        /// the Add methods of the list property
        /// </summary>
        public IList<IWhereCondition> SubClauses { get; }

        /// <summary>
        /// The logical operator to be used on this clause. Note: when using where clauses as subclauses, the logical operator
        /// will always be ignored on the first level. This is becuase the operator is actually placed BETWEEN conditions -
        /// as such, specifying an AND on the first subcondition is superfluous
        /// </summary>
        public WhereLogicalOperator LogicalOperator { get; set; }

        public WhereClause()
        {
            SubClauses = new List<IWhereCondition>();
            // None is used for the top level, where no operator comes before the first condition.
            LogicalOperator = WhereLogicalOperator.None;
        }

        /// <summary>
        /// Constructor - sets up a clause along the lines of 'WHERE %expresion% = %val%
        /// </summary>
        /// <param name="expression">Expression to base the comparison off - typically a column</param>
        /// <param name="op">Operator that sits between expression and val</param>
        /// <param name="val">Value to compare to</param>
        /// <param name="valueType">Should the value be treated as a literal or column reference?</param>
        public WhereClause(ISQLExpression expression, WhereComparisonOperator op, object val, WhereValueType valueType = WhereValueType.Literal)
            : this()
        {
            // The single-comparison constructors wrap one condition, so the clause still behaves
            // as a compound of one.
            SubClauses.Add(new SimpleWhereCondition(expression, op, val, valueType));
        }

        public WhereClause(ISQLExpression expression, WhereComparisonOperator op, ISQLExpression val)
            : this()
        {
            SubClauses.Add(new SimpleWhereCondition(expression, op, val));
        }

        public WhereClause(ISQLExpression expression, WhereComparisonOperator op, string val, bool isCaseSensitive)
            : this()
        {
            SubClauses.Add(new SimpleWhereCondition(expression, op, val, isCaseSensitive));
        }

        /// <summary>
        /// The given list is kept, not copied, so later changes to it change this clause. This
        /// constructor does not go through this(), so null gives a null SubClauses.
        /// </summary>
        public WhereClause(List<IWhereCondition> subClauses, WhereLogicalOperator logicalOperator)
        {
            SubClauses = subClauses;
            LogicalOperator = logicalOperator;
        }

        /// <summary>
        /// Provides an enumeration of subclauses in this where clause that can be used to represent an 
        /// expression containing 1..n elements. Implementations should ensure that this collection yields
        /// subclauses in a hierarchical order (ie depth first iteration of all subclauses)
        /// </summary>
        /// <returns>IEnumerable&lt;IWhereCondition&gt; representing subclauses</returns>
        public IEnumerable<IWhereCondition> GetSubClauses()
        {
            // Only direct subclauses are returned here; nested clauses are walked by whoever
            // consumes them.
            return SubClauses;
        }
    }
}
