/*
 * Matches database objects of one type against a search string in two forms: Filter tests loaded
 * instances in memory, and GetWhereClause builds the matching SQL condition. Both walk the
 * provider table's physical columns and keep only the string-typed ones, further limited to
 * FilterColumns when that list is non-empty. A column matches when its text contains the search
 * string, with both sides uppercased unless the search is case-sensitive. The constructors resolve
 * the provider once; the overload that takes names maps each name to a column, falling back to
 * property names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    public class SearchStringDataObjectFilter : IDataObjectFilter
    {
        /// <summary>
        /// The delegate is built on the first read of Filter and then cached, but it reads
        /// SearchString, IsCaseSensitive and FilterColumns on each call, so later changes still
        /// take effect.
        /// </summary>
        private Predicate<object> _filter;

        public Predicate<object> Filter
        {
            get
            {
                return _filter ?? (_filter = delegate (object o)
                {
                    // Objects that are not IDatabaseObject, or whose ExtendedTypeInfo does not
                    // equal the filter's type, are rejected at the final return false.
                    IDatabaseObject dbo = o as IDatabaseObject;
                    if (dbo != null)
                    {
                        if (dbo.ExtendedTypeInfo == DatabaseObjectType)
                        {
                            // A null or empty search string accepts every object of the right
                            // type.
                            if (!string.IsNullOrEmpty(SearchString))
                            {
                                foreach (ColumnDef propertyOrColumn in Provider.Table.PhysicalColumns)
                                {
                                    if (FilterColumns.Count() == 0 ||
                                        (FilterColumns.Count() > 0 && FilterColumns.Contains(propertyOrColumn)))
                                    {
                                        if (propertyOrColumn.DataType.IsString)
                                        {
                                            // This is a String column, let's find the property on the type
                                            // and get the value of that property from the instance o
                                            object val = Provider.TableManager.GetProperty(DatabaseObjectType, propertyOrColumn).GetValue(o, false);

                                            // Null or empty values are skipped; the first matching
                                            // column returns true, and if none match the object is
                                            // rejected.
                                            if (val != null && !string.IsNullOrEmpty(val.ToString()))
                                            {
                                                // For example, with the value "Smith", the search
                                                // "mit" and case-insensitive mode, "SMITH" contains
                                                // "MIT", so the object passes.
                                                if ((!IsCaseSensitive &&
                                                     val.ToString().ToUpper().Contains(SearchString.ToUpper())) ||
                                                    (IsCaseSensitive &&
                                                     val.ToString().Contains(SearchString)))
                                                {
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                                return false;
                            }
                            else
                            {
                                // Return all objects
                                return true;
                            }
                        }
                    }
                    return false;
                });
            }
        }

        public IDatabase Database { get; }

        public DbTypeInfo DatabaseObjectType { get; }

        public IDatabaseObjectProvider<IDatabaseObject> Provider { get; }

        public string SearchString { get; set; }

        public bool IsCaseSensitive { get; set; }

        public IEnumerable<ColumnDef> FilterColumns { get; }

        /// <summary>
        /// The search text becomes the condition's ToString result, so a null condition throws a
        /// NullReferenceException.
        /// </summary>
        public void SetFilterCondition(object condition)
        {
            SearchString = condition.ToString();
        }

        /// <summary>
        /// Returns null when there is no search text or no string column qualifies, so callers must
        /// handle a null clause.
        /// </summary>
        public WhereClause GetWhereClause()
        {
            if (!string.IsNullOrEmpty(SearchString))
            {
                List<IWhereCondition> searchExpressions = new List<IWhereCondition>();

                foreach (ColumnDef propertyOrColumn in Provider.Table.PhysicalColumns)
                {
                    if (FilterColumns.Count() == 0 ||
                        (FilterColumns.Count() > 0 && FilterColumns.Contains(propertyOrColumn)))
                    {
                        if (propertyOrColumn.DataType.IsString)
                        {
                            ISQLExpression expression = propertyOrColumn;
                            string searchText = SearchString;

                            if (!IsCaseSensitive)
                            {
                                // In case-insensitive mode the column is wrapped in
                                // AnsiSQLFunctions.Upper and the text is uppercased, which mirrors
                                // the in-memory Filter path.
                                expression = new SQLFunctionExpression(AnsiSQLFunctions.Upper, propertyOrColumn);
                                searchText = searchText.ToUpper();
                            }
                            // Builds a Like pattern with % on both sides; for example, the search
                            // "ab" becomes "%AB%" in case-insensitive mode. Characters such as %
                            // in the search text pass through unchanged.
                            searchExpressions.Add(new SimpleWhereCondition(expression, WhereComparisonOperator.Like, String.Format("%{0}%", searchText)));
                        }
                    }

                }
                if (searchExpressions.Count() > 0)
                {
                    // Conditions are joined with Or, so a match in any one column is enough.
                    return new WhereClause(searchExpressions, WhereLogicalOperator.Or);
                }
            }
            return null;
        }

        /// <summary>
        /// Provider is fetched only here, so Filter and GetWhereClause both use this provider's
        /// table; the empty FilterColumns list means that all string columns are searched.
        /// </summary>
        public SearchStringDataObjectFilter(IDatabase database, DbTypeInfo type, bool isCaseSensitive = false, string? searchString = null)
        {
            Database = database;
            DatabaseObjectType = type;
            Provider = Database.GetObjectProvider(DatabaseObjectType);
            SearchString = searchString;
            IsCaseSensitive = isCaseSensitive;
            FilterColumns = new List<ColumnDef>();
        }

        public SearchStringDataObjectFilter(IDatabase database, DbTypeInfo type, IEnumerable<string> columnNames,
            bool isCaseSensitive = false, string? searchString = null) : this(database, type, isCaseSensitive, searchString)
        {
            // A null or empty columnNames leaves the empty list set by the chained constructor in
            // place.
            if (columnNames != null && columnNames.Count() > 0)
            {
                TableDef tableReference = database.GetTableDef(type, false);

                List<ColumnDef> filterColumns = new List<ColumnDef>();
                foreach (string columnOrPropertyName in columnNames)
                {
                    // The name is tried as a column name first and then as a property name; an
                    // unknown name throws ArgumentException before FilterColumns is assigned, so
                    // it stays the empty list.
                    ColumnDef column = tableReference.GetColumn(columnOrPropertyName);

                    if (column == null)
                    {
                        column = tableReference.GetColumnByPropertyName(columnOrPropertyName);
                    }

                    if (column == null)
                    {
                        throw new ArgumentException(String.Format("Column or property {0} not found in table {1}", columnOrPropertyName, tableReference.Name));
                    }

                    filterColumns.Add(column);
                }

                FilterColumns = filterColumns;
            }
        }
    }
}
