using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// Describes one table: its columns in order, unique keys, foreign key links and default
    /// orderings. ReconcileTable compares two descriptions and reports the differences.
    /// </summary>
    public class TableDef : ICopyableObject
    {
        #region Fields

        [XmlIgnore] private string _Owner;
        /// <summary>
        /// Filled lazily by PrimaryKeyColumnIndexes and cleared when a column is removed. Other
        /// column or key edits do not rebuild it.
        /// </summary>
        [XmlIgnore] private int[] _PrimaryKeyColumnIndexes;

        #endregion

        #region Properties
        public string Name { get; set; }

        public string Owner
        {
            get
            {
                return _Owner;
            }
            set
            {
                _Owner = value;

                // SetOwner() doesn't get called when values are loaded from the schema during construction, so
                // set the owner on any associated UniqueKeys
                if (Keys != null && Keys.Count() > 0)
                {
                    foreach (UniqueKey key in Keys)
                    {
                        key.TableOwner = _Owner;
                    }
                }
            }
        }

        /// <summary>
        /// The constructors always assign a List&lt;ColumnDef&gt;. AddColumn, RemoveColumn and
        /// ColumnIndex cast back to IList and depend on that.
        /// </summary>
        [XmlIgnore] public IEnumerable<ColumnDef> Columns { get; private set; }
        [XmlIgnore] private object _ColumnsLock = new object();
        [XmlIgnore] private object _PrimaryKeyColumnIndexesLock = new object();

        // The following can be used with de/serializing using an xml format
        public List<ColumnDef> ColumnList             { get => (List<ColumnDef>)Columns; set => Columns = value; }
        public List<ForeignKeyColumn> ForeignKeyColumns { get; set; }
        public List<UniqueKey> Keys               { get; set; }

        /// <summary> List of default order-by clauses for use with queries that support automatic ordering where no other order-by is supplied.
        /// </summary>
        [XmlIgnore] public List<OrderByClause> OrderByClauses { get; }

        /// <summary>
        /// Returns the first key flagged IsPrimaryKey, or null if there is none. It scans Keys on
        /// every call.
        /// </summary>
        [XmlIgnore] public UniqueKey PrimaryKey
        {
            get
            {
                foreach (var key in Keys)
                {
                    if (key.IsPrimaryKey)
                    {
                        return key;
                    }
                }

                return null;
            }
        }

        [XmlIgnore] public ITableManager TableManager { get; }

        /// <summary>
        /// The caches below fill on first lookup. Removing a column clears the column lookups;
        /// adding columns leaves entries that point at the old layout.
        /// </summary>
        [XmlIgnore] private Dictionary<ColumnDef, ForeignKeyColumn> _CachedForeignKeyColumns = new Dictionary<ColumnDef, ForeignKeyColumn>();
        [XmlIgnore] private object _CachedForeignKeyColumnsLock = new object();
        [XmlIgnore] private Dictionary<string, ColumnDef> _CachedColumns = new Dictionary<string, ColumnDef>();
        [XmlIgnore] private object _CachedColumnsLock = new object();
        [XmlIgnore] private Dictionary<string, ColumnDef> _CachedColumnsByProperty = new Dictionary<string, ColumnDef>();
        [XmlIgnore] private object _CachedColumnsByPropertyLock = new object();
        [XmlIgnore] public string FriendlyName { get; }

        #endregion

        #region Constructors
        public TableDef()
        {
            Columns = new List<ColumnDef>();
            Keys = new List<UniqueKey>();
            ForeignKeyColumns = new List<ForeignKeyColumn>();

            // Initialize to empty list (don't keep null references)
            OrderByClauses = new List<OrderByClause>();
        }

        /// <summary>
        /// Null lists become empty lists, so the collections are never null after construction.
        /// </summary>
        public TableDef(string owner, string name, List<ColumnDef> columns, List<UniqueKey> keys, List<ForeignKeyColumn> fkeyColumns, List<OrderByClause> orderByClauses, ITableManager tableManager, string friendlyName = null, Dictionary<ColumnDef, DbTypeInfo> unresolvedParentReferences = null)
        {
            Name = name;

            if (columns != null)
            {
                Columns = columns;
            }
            else
            {
                Columns = new List<ColumnDef>();
            }

            if (fkeyColumns != null)
            {
                ForeignKeyColumns = fkeyColumns;
            }
            else
            {
                ForeignKeyColumns = new List<ForeignKeyColumn>();
            }

            if (keys != null)
            {
                Keys = keys;
            }
            else
            {
                Keys = new List<UniqueKey>();
            }

            Owner = owner;

            if (orderByClauses != null)
            {
                OrderByClauses = orderByClauses;
            }
            else
            {
                OrderByClauses = new List<OrderByClause>();
            }

            TableManager = tableManager;

            if (!string.IsNullOrEmpty(friendlyName))
            {
                FriendlyName = friendlyName;
            }
            else
            {
                // An empty or null friendlyName falls back to Name.
                FriendlyName = Name;
            }

            UnresolvedParentReferences = new Dictionary<ColumnDef, DbTypeInfo>();
            if (unresolvedParentReferences != null)
            {
                // Entries whose column name has no match in Columns are dropped without notice.
                foreach (var col in unresolvedParentReferences.Keys)
                {
                    // Existing columns are re-created by the database framework.
                    // Ensure the dictionary contains the new column object
                    // rather than the original column object since that is what
                    // we will find later
                    var refCol = Columns.FirstOrDefault(c => c.Name == col.Name);
                    if (refCol != null)
                    {
                        UnresolvedParentReferences.Add(refCol, unresolvedParentReferences[col]);
                    }
                }
            }
        }

        /// <summary>
        /// Columns, keys, foreign keys and orderings are copied through Copy(). TableManager and
        /// the UnresolvedParentReferences source are passed on as they are.
        /// </summary>
        public TableDef(TableDef other)
            :this(other.Owner, other.Name, other.Columns.Copy(),other.Keys.Copy(), other.ForeignKeyColumns.Copy(), other.OrderByClauses.Copy(), other.TableManager, other.FriendlyName, other.UnresolvedParentReferences )
        {}

        public TableDef(TableDef other, string newTableName)
            :this(other)
        {
            // Only Name changes. The copied keys keep their own TableName.
            Name = newTableName;
        }

        public TableDef(TableDef other, ITableManager tableManager)
            :this(other)
        {
            TableManager = tableManager;
        }
        #endregion

        /// <summary>
        /// This allows for access to raw column definitions based on position which is important when the order of
        /// columns is important.
        /// </summary>
        /// <param name="index">0th is first column, etc..</param>
        /// <returns>Columndef if exists or null.</returns>
        public ColumnDef ColumnAt(int index)
        {

            // An out-of-range index returns null instead of throwing.
            if (index >= 0 && index < Columns.Count())
            {
                return Columns.ElementAt(index);
            }
            else
            {
                return null;
            }
        }

        public void AddColumn(ColumnDef column)
        {
            lock (_ColumnsLock)
            {
                ((IList<ColumnDef>)Columns).Add(column);
            }
        }

        /// <summary>
        /// Keys that reference the column by name are removed as well. For example, removing column
        /// "A" drops a key over ("A","B").
        /// </summary>
        public void RemoveColumn(ColumnDef column)
        {
            lock (_ColumnsLock)
            {
                ((IList<ColumnDef>)Columns).Remove(column);

                // Lookups cached for the old column layout no longer hold
                lock (_PrimaryKeyColumnIndexesLock) _PrimaryKeyColumnIndexes = null;
                lock (_CachedColumnsLock) _CachedColumns.Clear();
                lock (_CachedColumnsByPropertyLock) _CachedColumnsByProperty.Clear();

                // Remove any keys that reference the removed column
                var keys = KeysWithColumn(column.Name).ToList();
                if (keys != null && keys.Count() > 0)
                {
                    for (int i = 0; i < keys.Count(); i++)
                    {
                        Keys.Remove(keys.ElementAt(i));
                    }
                }
            }
        }

        public void RemoveColumnAt(int index)
        {
            // An out-of-range index is ignored without any error.
            if (index >= 0 && index < Columns.Count())
            {
                RemoveColumn(Columns.ElementAt(index));
            }
        }

        public int ColumnIndex(ColumnDef column)
        {
            lock (_ColumnsLock)
            {
                return ((IList<ColumnDef>)Columns).IndexOf(column);
            }
        }

        /// <summary>
        /// This returns a lazy query, so it is evaluated after the lock has been released.
        /// </summary>
        [XmlIgnore] public IEnumerable<ColumnDef> PhysicalColumns
        {
            get
            {
                lock (_ColumnsLock)
                {
                    if (Columns != null)
                    {
                        return Columns.Where(c => c.IsVirtual == false);
                    }
                    else
                    {
                        return new List<ColumnDef>();
                    }
                }
            }
        }

        /// <summary>
        /// Example: a primary key over ("B","A") on columns A,B,C gives {1,0}. A key column that is
        /// not found gives -1. The result is null when there is no primary key.
        /// </summary>
        [XmlIgnore] public int[] PrimaryKeyColumnIndexes
        {
            get
            {
                lock (_PrimaryKeyColumnIndexesLock)
                {
                    if (_PrimaryKeyColumnIndexes == null && PrimaryKey != null && PrimaryKey.Columns.Count() > 0)
                    {
                        _PrimaryKeyColumnIndexes = new int[PrimaryKey.Columns.Count()];
                        for (int keyIndex = 0; keyIndex < PrimaryKey.Columns.Count(); keyIndex++)
                        {
                            _PrimaryKeyColumnIndexes[keyIndex] = GetColumnIndex(PrimaryKey.Columns[keyIndex]);
                        }
                    }

                    return _PrimaryKeyColumnIndexes;
                }
            }
        }


        /// <summary>
        /// This method finds/creates an association between a Foreign Key column and the Child
        /// table for that column.  We need this in case there are multiple FK columns which
        /// reference a single type (partial circular references)
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public ForeignKeyColumn GetForeignKeyForParent(TableDef parent)
        {
            // ForeignKeys as a list contains the relationship between child columns and the parent table.
            foreach (var key in ForeignKeyColumns)
            {
                // The match requires the exact owner and name. Unlike the child lookup, this does
                // not use OwnersMatch.
                if ((key.ParentOwner == parent.Owner) && ( key.ParentTableName == parent.Name ) )
                {
                    return key;
                }
            }

            // Return no match
            return null;
        }

        /// <summary>
        /// Determine if two owners are the same.  This must be a case sensitive match and acount for null owners
        /// which are considered a match if the owner of the other table is non-null or empty.
        /// </summary>
        /// <param name="owner1">Owner for one table.</param>
        /// <param name="owner2">Owner for second table.</param>
        /// <returns></returns>
        private bool OwnersMatch(string owner1, string owner2)
        {
            if (string.IsNullOrEmpty(owner1) || string.IsNullOrEmpty(owner2))
            {
                // If either owner is not specified, then we will consider it equal to the other.
                // Legacy data dictionaries may not have specified owners in sub-tables, so this
                // method accounts for that.  With schemas without owners, care should be taken to 
                // avoid table naming collisions.
                return true;
            }
            else
            {
                // Case sensitive match
                return (owner1 == owner2);
            }
        }

        /// <summary>
        /// This method finds/creates an association between a Foreign Key column and the Parent
        /// table for that column.  We need this in case there are multiple FK columns which
        /// reference a single type (partial circular references)
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public ForeignKeyColumn GetForeignKeyForChildColumn(ColumnDef column)
        {
            // A null result is cached too, so a column with no foreign key is searched for only
            // once.
            lock (_CachedForeignKeyColumnsLock)
            {
                // If it's in the cache, return it
                if (_CachedForeignKeyColumns.ContainsKey(column))
                {
                    return _CachedForeignKeyColumns[column];
                }

                // ForeignKeys as a list contains the relationship between parent columns and this
                // child table and should be connected back to the parent-child relationship.
                ForeignKeyColumn result = null;
                foreach (var key in ForeignKeyColumns)
                {
                    if ( OwnersMatch(key.ChildOwner, Owner) && 
                         (key.ChildTableName == Name) && 
                         key.ChildColumns.Contains(column.Name))
                    {
                        result = key;
                        break;
                    }
                }

                // Cache the result
                _CachedForeignKeyColumns.Add(column, result);
                return result;
            }
        }

        /// <summary>
        /// Only hits are cached, so an unknown name is searched again on every call and returns
        /// null.
        /// </summary>
        public ColumnDef GetColumn(string columnName)
        {
            lock (_CachedColumnsLock)
            {
                if (_CachedColumns.ContainsKey(columnName))
                {
                    return _CachedColumns[columnName];
                }
                else
                {
                    ColumnDef column = null;

                    int index = GetColumnIndex(columnName);
                    if (index >= 0)
                    {
                        column = Columns.ElementAt(index);
                        _CachedColumns.Add(columnName, column);
                    }

                    return column;
                }
            }
        }

        /// <summary>
        /// The match is case-sensitive. It returns the first match, or -1 when Columns is empty or
        /// null.
        /// </summary>
        public int GetColumnIndex(string columnName)
        {
            if ((Columns != null) &&
                (Columns.Count() > 0))
            {
                for (int columnIndex = 0; columnIndex < Columns.Count(); columnIndex++)
                {
                    if (Columns.ElementAt(columnIndex).Name == columnName)
                    {
                        return columnIndex;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Misses are cached as null, unlike GetColumn.
        /// </summary>
        public ColumnDef GetColumnByPropertyName(string propertyName)
        {
            lock (_CachedColumnsByPropertyLock)
            {
                if (_CachedColumnsByProperty.ContainsKey(propertyName))
                {
                    return _CachedColumnsByProperty[propertyName];
                }
                else
                {
                    ColumnDef column = null;

                    if ((Columns != null) && (Columns.Count() > 0))
                    {
                        foreach (ColumnDef col in Columns)
                        {
                            if (col.PropertyName == propertyName)
                            {
                                column = col;
                                break;
                            }
                        }
                    }

                    _CachedColumnsByProperty.Add(propertyName, column);
                    return column;
                }
            }
        }

        public IEnumerable<UniqueKey> KeysWithColumn(string columnName)
        {
            // The match is case-sensitive, by column name.
            return Keys.Where(item => item.Columns.Contains(columnName));
        }

        public UniqueKey GetKeyByName(string keyName)
        {
            return Keys.Where(item => item.KeyName == keyName).FirstOrDefault();
        }

        public bool ReconcileTable(TableDef tableDefOther, out string error)
        {
            var columnsMissingInThis = new List<ColumnDef>();
            var columnsMissingInOther = new List<ColumnDef>();
            var differentColumnDefs = new List<ColumnDef>();

            return ReconcileTable(tableDefOther, ref columnsMissingInThis, ref columnsMissingInOther, ref differentColumnDefs, out error);
        }

        public bool ReconcileTable(TableDef tableDefOther, ref List<ColumnDef> columnsMissingInThis, ref List<ColumnDef> columnsMissingInOther, ref List<ColumnDef> differentColumnDefs, out string error)
        {
            var keysMissingInThis = new List<UniqueKey>();
            var keysMissingInOther = new List<UniqueKey>();
            var differentKeys = new List<UniqueKey>();

            return ReconcileTable(tableDefOther, ref columnsMissingInThis, ref columnsMissingInOther, ref differentColumnDefs, ref keysMissingInThis, ref keysMissingInOther, ref differentKeys, out error);
        }

        /// <summary>
        /// Returns false when any column or key differs or is missing. The error text collects
        /// every difference, separated by ';'. The output lists are appended to and are not
        /// cleared.
        /// </summary>
        public bool ReconcileTable(TableDef tableDefOther, ref List<ColumnDef> columnsMissingInThis, ref List<ColumnDef> columnsMissingInOther, ref List<ColumnDef> differentColumnDefs, ref List<UniqueKey> keysMissingInThis, ref List<UniqueKey> keysMissingInOther, ref List<UniqueKey> differentKeys, out string error)
        {
            if (tableDefOther.Owner != Owner)
            {
                error = "Mismatched table owners!";
                return false;
            }

            if (tableDefOther.Name != Name)
            {
                error = "Mismatched table names!";
                return false;
            }

            bool result = true;
            string resultError = string.Empty;

            // Build a list of matching columns in both tables.  If it's not in
            // both tables, add it to one of the missing column lists.
            var matchingColumns = new List<ColumnDef>();
            foreach (var column in PhysicalColumns)
            {
                // Contains relies on ColumnDef equality. The matched column is then fetched by
                // name from the other table.
                if (tableDefOther.PhysicalColumns.Contains(column))
                {
                    var otherColumn = tableDefOther.GetColumn(column.Name);

                    // If I'm supplying a default value, overwrite whatever's there.
                    // This is the one case where I'm overwriting the incoming table def, not just validating
                    if (column.DefaultValue != null)
                    {
                        otherColumn.DefaultValue = column.DefaultValue;
                    }

                    if ( (otherColumn.DataType.IsComparable(column.DataType) == false) || 
                         (otherColumn.Length != column.Length)     ||
                         (otherColumn.Scale != column.Scale)       ||
                         (otherColumn.Nullable != column.Nullable) )
                    {
                        differentColumnDefs.Add(otherColumn);
                        resultError += string.Format("Column {0} mis-matched in both tables;", column.Name);
                    }
                    else
                    {
                        matchingColumns.Add(column);
                    }
                }
                else
                {
                    resultError += string.Format("Column {0} missing in right table;", column.Name);
                    columnsMissingInOther.Add(column);
                }
            }
            // This is true only if every physical column on this side matched. Differences found
            // later can only turn it false.
            result = (matchingColumns.Count() == PhysicalColumns.Count());

            foreach (var column in tableDefOther.PhysicalColumns)
            {
                if (Columns.Contains(column) == false)
                {
                    columnsMissingInThis.Add(column);
                    resultError += string.Format("Column {0} missing in left table;", column.Name);
                    result = false;
                }
            }

            // Build a list of matching keys in both tables.  If it's not in
            // both tables, add it to one of the missing key lists.
            bool keyResult = true;
            foreach (var key in this.Keys)
            {
                if (tableDefOther.Keys.Contains(key))
                {
                    // Looked up again through IndexOf, because UniqueKey equality may match on
                    // columns rather than on name.
                    var otherKey = tableDefOther.Keys[tableDefOther.Keys.IndexOf(key)];

                    if ((key.IsPrimaryKey != otherKey.IsPrimaryKey) ||
                        (DatabaseObjectCompare.ValueListsEqual(key.Columns, otherKey.Columns) == false))
                    {
                        resultError += string.Format("Key {0} mis-matched in both tables;", key.KeyName);
                        differentKeys.Add(otherKey);
                        keyResult = false;
                    }
                }
                else
                {
                    resultError += string.Format("Key {0} missing in right table;", key.KeyName);
                    keysMissingInOther.Add(key);
                    keyResult = false;
                }
            }

            foreach (var key in tableDefOther.Keys)
            {
                if (Keys.Contains(key) == false)
                {
                    resultError += string.Format("Key {0} missing in left table;", key.KeyName);
                    keysMissingInThis.Add(key);
                    keyResult = false;
                }
            }
            result &= keyResult;

            error = resultError;

            return result;
        }

        public OrderByClause GetDefaultOrderByClause()
        {
            // Returns the first clause marked IsDefault, or null if none is marked.
            return (from c in OrderByClauses where c.IsDefault select c).FirstOrDefault();
        }

        public IEnumerable<ColumnDef> GetForeignKeyParentColumns()
        {
            List<ColumnDef> parentColumns = new List<ColumnDef>();

            if ((ForeignKeyColumns != null) && (ForeignKeyColumns.Count() > 0))
            {
                foreach (var foreignKey in ForeignKeyColumns)
                {
                    if ((foreignKey.ParentOwner == Owner) && (foreignKey.ParentTableName == Name))
                    {
                        // A parent container column stands in for the key's ParentColumns.
                        if (!string.IsNullOrEmpty(foreignKey.ParentContainerColumn))
                        {
                            // Look to see if the foreign key is used for a column 
                            // storing a reference to multiple parent tables
                            var parentRefColumn = GetColumn(foreignKey.ParentContainerColumn);
                            if (!parentColumns.Contains(parentRefColumn))
                            {
                                parentColumns.Add(parentRefColumn);
                            }
                        }
                        else
                        {
                            // Otherwise look for columns which link the parent and current table
                            foreach (var column in foreignKey.ParentColumns)
                            {
                                var parentColumn = GetColumn(column);
                                if (!parentColumns.Contains(parentColumn))
                                {
                                    parentColumns.Add(parentColumn);
                                }
                            }
                        }
                    }
                }
            }
            return parentColumns;
        }

        public IEnumerable<ColumnDef> GetForeignKeyChildColumns()
        {
            List<ColumnDef> childColumns = new List<ColumnDef>();

            if ((ForeignKeyColumns != null) && (ForeignKeyColumns.Count() > 0))
            {
                foreach (var foreignKey in ForeignKeyColumns)
                {
                    if ((foreignKey.ChildOwner == Owner) && (foreignKey.ChildTableName == Name))
                    {
                        // Find columns which link the parent and current table
                        foreach (var column in foreignKey.ChildColumns)
                        {
                            var childColumn = GetColumn(column);
                            if (!childColumns.Contains(childColumn))
                            {
                                childColumns.Add(childColumn);
                            }
                        }
                    }
                }
            }
            return childColumns;
        }

        public ICopyableObject Copy()
        {
            return new TableDef(this);
        }

        [XmlIgnore] public Dictionary<ColumnDef, DbTypeInfo> UnresolvedParentReferences { get; }
    }
}
