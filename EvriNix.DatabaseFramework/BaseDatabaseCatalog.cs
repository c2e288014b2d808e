/*
 * Reads table lists per owner through the abstract GetTables and answers existence checks by name,
 * owner and name, or TableDef. It also guesses foreign-key links between tables by comparing child
 * column names with parent table and column names. A per-owner table cache and a lock object are
 * held for derived classes to fill, and InvalidateCache empties that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    public abstract class BaseDatabaseCatalog
    {
        /// <summary>
        /// Derived classes supply the tables for an owner; TableExists and InferRelationships both
        /// call it, so any caching is up to the implementation.
        /// </summary>
        public abstract List<TableDef> GetTables(string owner);

        protected Dictionary<string, List<TableDef>> OwnerTableCache { get; }
        /// <summary>
        /// Lock object exposed to derived classes for guarding OwnerTableCache.
        /// </summary>
        protected object OwnerTableCacheLock = new object();

        protected IDatabaseConnection Connection { get; }

        public BaseDatabaseCatalog(IDatabaseConnection connection)
        {
            Connection = connection;
            OwnerTableCache = new Dictionary<string, List<TableDef>>();
        }

        public void InvalidateCache()
        {
            OwnerTableCache.Clear();
        }

        public bool TableExists(string owner, string name)
        {
            // The name comparison is exact and case-sensitive, and the table list is fetched again
            // on every call.
            return (GetTables(owner).FirstOrDefault(t => t.Name == name) != null);
        }
        public bool TableExists(string name)
        {
            // Uses the connection's current catalog as the owner.
            return TableExists(Connection.CurrentCatalog, name);
        }
        public bool TableExists(TableDef table)
        {
            return TableExists(table.Owner, table.Name);
        }

        /// <summary>
        /// Returns an empty list unless at least one name rule flag is set. Otherwise it checks
        /// every ordered pair of tables as parent and child, and every column pair within them. The
        /// caller's table list is used if given, and GetTables(owner) otherwise. Without
        /// CaseSensitive both names are upper-cased before they are compared.
        /// </summary>
        public IEnumerable<ForeignKeyColumn> InferRelationships(string owner, RelationshipInferenceRule inferenceRule, List<TableDef> tables = null)
        {
            List<ForeignKeyColumn> keyColumns = new List<ForeignKeyColumn>();
            bool recursive = inferenceRule.HasFlag(RelationshipInferenceRule.Recursive);
            bool caseSensitive = inferenceRule.HasFlag(RelationshipInferenceRule.CaseSensitive);
            bool parentPrefix = inferenceRule.HasFlag(RelationshipInferenceRule.ParentTableNameBeginsChildColumnName);
            bool columnSuffix = inferenceRule.HasFlag(RelationshipInferenceRule.ParentColumnNameEndsChildColumnName);

            // Syntactic idiom similarity rule
            if ((parentPrefix == true) || (columnSuffix == true))                
            {
                List<TableDef> allTables = (tables != null) ? tables : this.GetTables(owner);

                if ((allTables != null) && (allTables.Count() > 0))
                {
                    for (int i = 0; i < allTables.Count(); i++)
                    {
                        TableDef parentTable = allTables[i];
                        string parentTableName = caseSensitive ? parentTable.Name : parentTable.Name.ToUpper();

                        for (int j = 0; j < allTables.Count(); j++)
                        {
                            TableDef childTable = allTables[j];

                            // Without Recursive a table is never paired with itself; with it,
                            // self-pairs are checked, but a column is never matched with itself.
                            if (recursive || (i != j))
                            {
                                // Check each column in parent against each column in child
                                for (int k = 0; k < parentTable.Columns.Count(); k++)
                                {
                                    ColumnDef parentColumn = parentTable.Columns.ElementAt(k);

                                    for (int m = 0; m < childTable.Columns.Count(); m++)
                                    {
                                        if ((i == j) && (k == m))
                                            continue;
                                        ColumnDef childColumn = childTable.Columns.ElementAt(m);
                                        string parentColumnName = caseSensitive ? parentColumn.Name : parentColumn.Name.ToUpper();
                                        string childColumnName = (caseSensitive) ?
                                            childColumn.Name : childColumn.Name.ToUpper();

                                        // Example with parent table ORDER, parent column ID and
                                        // child column ORDER_ID: both tests pass, so it matches
                                        // under either flag or both. A child column CUSTOMERID
                                        // ends with ID but does not start with ORDER, so it
                                        // matches only when the suffix rule is set alone.
                                        bool hasParentPrefix = childColumnName.StartsWith(parentTableName);
                                        bool hasColumnSuffix = childColumnName.EndsWith(parentColumnName);
                                        bool match = true;
                                        if (columnSuffix) match &= hasColumnSuffix;
                                        if (parentPrefix) match &= hasParentPrefix;

                                        if (match)
                                        {
                                            // Stores names in their original case even when the
                                            // matching was done in upper case; the fourth argument
                                            // is always the empty string. The same parent and
                                            // child pair can be added more than once if several
                                            // parent columns match.
                                            keyColumns.Add(new ForeignKeyColumn(
                                                parentTable.Owner, parentTable.Name, parentColumn.Name, 
                                                string.Empty,
                                                childTable.Owner, childTable.Name, childColumn.Name)
                                            );
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }

            return keyColumns;
        }
    }

}
