/*
 * Filter usable in memory as a Predicate and in SQL through GetWhereClause.
 */
using System;

namespace EvriNix.DatabaseFramework {
    public interface IDataObjectFilter {
        Predicate<object> Filter { get; }

        void SetFilterCondition(object condition);
        WhereClause GetWhereClause();
    } // IDataObjectFilter
} // namespace EvriNix.DatabaseFramework
