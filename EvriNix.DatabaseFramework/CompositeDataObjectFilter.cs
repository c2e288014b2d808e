/*
 * Combines several sub-filters under one logical operator, both as an in-memory predicate and as a
 * where clause. The predicate is built lazily on the first read of Filter and then cached. It
 * reads SubFilters and Operator, which are fixed by the constructors, each time it runs.
 * GetWhereClause instead collects each sub-filter's clause into one WhereClause with the same
 * operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    public class CompositeDataObjectFilter : IDataObjectFilter
    {
        private Predicate<object> _filter = null;
        public Predicate<object> Filter
        {
            get {
                if (_filter == null)
                {
                    _filter = new Predicate<object>((o) =>
                    {
                        if (o is IDatabaseObject)
                        {
                            // With no sub-filters or a None operator, every database object
                            // passes; anything that is not a database object never passes.
                            if (SubFilters != null && SubFilters.Count() > 0 && Operator != WhereLogicalOperator.None)
                            {
                                bool boolValue = false;
                                // And starts from true and Or from false, so the fold gives the
                                // usual result: sub-results true and false yield false under And
                                // and true under Or. Every sub-filter is evaluated, with no early
                                // exit, and any operator other than And or Or leaves the result
                                // false.
                                if (Operator == WhereLogicalOperator.And)
                                    boolValue = true;
                                foreach (var filter in SubFilters)
                                {
                                    var val = filter.Filter(o);
                                    if (Operator == WhereLogicalOperator.And)
                                        boolValue = boolValue && val;
                                    else if (Operator == WhereLogicalOperator.Or)
                                        boolValue = boolValue || val;
                                }
                                return boolValue;
                            }
                            else
                                return true;
                        }
                        return false;
                    });
                }
                return _filter;
            }
        }
        public WhereLogicalOperator Operator { get; }
        public IDataObjectFilter[] SubFilters { get; }

        public void SetFilterCondition(object condition) 
        {
        }

        public WhereClause GetWhereClause()
        {
            WhereClause output = null;
            // With null or empty sub-filters no clause is built and the method returns null.
            if (SubFilters != null && SubFilters.Count() > 0)
            {
                List<IWhereCondition> clauses = new List<IWhereCondition>();
                foreach (var filter in SubFilters)
                {
                    clauses.Add(filter.GetWhereClause());
                }
                output = new WhereClause(clauses, Operator);
            }
            return output;
        }

        public CompositeDataObjectFilter(WhereLogicalOperator op, params IDataObjectFilter[] subFilters)
        {
            SubFilters = subFilters;
            Operator = op;
        }
        /// <summary>
        /// Without an explicit operator the sub-filters are joined with And.
        /// </summary>
        public CompositeDataObjectFilter(params IDataObjectFilter[] subFilters)
        {
            SubFilters = subFilters;
            Operator = WhereLogicalOperator.And;
        }
    }
}
