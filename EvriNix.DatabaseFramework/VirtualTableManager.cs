using System;
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// A mock table manager which allows virtual tables to be products from the underlying database
    /// </summary>
    public class VirtualTableManager : BaseTableManager, ITableManager
    {
        /// <summary>
        /// Get CollectionsFactory for creating List of objects base on the virtual class type.
        /// </summary>
        public CollectionsFactory CollectionFactory { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="database">Database instance that this instance will use for providing virtual tables</param>
        public VirtualTableManager(IDatabase database)
            : base(database)
        {
            // The factory gets this manager, so lists it builds resolve their virtual tables
            // through it.
            CollectionFactory = new CollectionsFactory(this);
        }

        /// <summary>
        /// Gets property info for a given type and column
        /// </summary>
        /// <param name="type">Type containing the column</param>
        /// <param name="column">Column to check</param>
        /// <returns>Instance of PropertyInfoWrapper corresponding to the column in the given type</returns>
        protected override IPropertyInfo LoadPropertyInfo(DbTypeInfo type, ColumnDef column)
        {
            // The owning table's definition must already be loadable; passing false is taken to
            // mean no fallback creation is attempted here.
            TableDef refTable = Database.GetTableDef(type, false);
            if (refTable == null)
            {
                throw new SchemaTableDefNotFoundException(type.DataType);
            }

            // The column type is worked out from the owning table's definition rather than from a
            // reflected property, since a virtual table has no backing class.
            return new VirtualPropertyInfo(column, column.PropertyName, VirtualDatabaseObject.GetColumnType(this, refTable, column));
        }

        /// <summary>
        /// Loads a TableDef for given type
        /// </summary>
        /// <param name="type">Instance of IDatabaseObject corresponding to a table in the database</param>
        /// <returns>TableDef if type was found, null if not</returns>
        protected override TableDef LoadTableDef(DbTypeInfo type)
        {
            string objName = string.Empty;
            string objOwner = string.Empty;
            // Only types hanging off a parent table and column get a virtual table; anything else
            // returns null, so the caller treats it as not found.
            if (type.ParentTable != null && type.ParentColumn != null)
            {
                objName = GetSuitableName(type.ToString());
            }
            else
            {
                return null;
            }

            // The back-reference column is named after the parent table, e.g. parent "Order" gives
            // "Order_Id".
            string refIdColName = string.Format("{0}_Id", type.ParentTable.Name);
            Type refType = null;
            // The reference type may stay null when the parent table maps to no known type; the
            // column is still created.
            DbTypeInfo refTypeInfo = Database.GetTypeFromTableName(type.ParentTable.Name);
            if (refTypeInfo != null)
            {
                refType = refTypeInfo.DataType;
            }

            // Every virtual table starts with these two columns in this order; the cache entries
            // below rely on cols[0] being Id and cols[1] being the back-reference.
            List<ColumnDef> cols = new List<ColumnDef>
                                       {
                                           new ColumnDef("Id", SchemaDataType.Numeric, 10, false, 0, "Id", null, false, false),
                                           new ColumnDef(refIdColName, SchemaDataType.Numeric, 10, false, 0, refIdColName, refType, false, true)
                                       };

            // Add to the property cache using the VirtualPropertyInfo class
            // this means the column is dynamically obtained via a DbTypeInfo
            // rather than a StringPropertyInfo etc.
            _TypeColumnPropertiesCache.Add(new TypeColumnIndex(type, cols[0]), 
                            new VirtualPropertyInfo(cols[0], "Id", new DbTypeInfo(typeof(int))));

            // Add the additional reference column
            _TypeColumnPropertiesCache.Add(new TypeColumnIndex(type, cols[1]),
                            new VirtualPropertyInfo(cols[1], refIdColName, type.ParentType));

            // The primary key is named after the table plus "_PK" and always covers only Id.
            List<UniqueKey> uniqueKeys = new List<UniqueKey> { new UniqueKey(objOwner, objName, objName + "_PK", true, false, new List<string> { "Id" }) };
            // The foreign key points at the first primary key column of the parent table, so a
            // parent with a composite key is only partly referenced.
            List<ForeignKeyColumn> referencesCols = new List<ForeignKeyColumn>
                                                        {
                                                            new ForeignKeyColumn
                                                                (type.ParentTable.Owner,
                                                                type.ParentTable.Name,
                                                                type.ParentTable.GetColumn(type.ParentTable.PrimaryKey.Columns[0]).Name,
                                                                null,
                                                                objOwner, objName, refIdColName)
                                                        };
            // Lists, arrays and other collections get one value column; dictionaries get a key and
            // a value column; any other type throws.
            Type propType = type.DataType;
            if (ReflectionHelper.IsCollectionType(propType) || propType.IsArray)
            {
                // A value type's column is named from the element type name, e.g. List<string>
                // gives a column named after "String".
                Type valueType = ReflectionHelper.GetCollectionGenericValueType(propType);
                SchemaDataType dataType;
                int size, precision;
                bool isNullable;
                object defaultVal;
                GetDefaultDatatypeFromProperty(valueType, out dataType, out size, out precision, out isNullable, out defaultVal);

                // The property name stored is the full type name, which is what the property cache
                // and unique key below look the column up by.
                ColumnDef newCol = new ColumnDef(GetSuitableName(valueType.Name), dataType, size, precision, isNullable, defaultVal, valueType.ToString(), null, false, false);

                // Add to the property cache using the VirtualPropertyInfo class
                // this means the column is dynamically obtained via a DbTypeInfo
                // rather than a StringPropertyInfo etc.
                _TypeColumnPropertiesCache.Add(new TypeColumnIndex(type, newCol), 
                                new VirtualPropertyInfo(newCol, newCol.PropertyName, new DbTypeInfo(valueType)));
                
                // The value column comes after Id and the back-reference, so it is always the
                // third column.
                cols.Add(newCol);
            }
            else if (propType.Name == "Dictionary`2")
            {
                Type keyType, valueType;
                if (ReflectionHelper.GetDictionaryGenericArgs(propType, out keyType, out valueType))
                {
                    SchemaDataType dataType;
                    int size, precision;
                    bool isNullable;
                    object defaultVal;
                    GetDefaultDatatypeFromProperty(keyType, out dataType, out size, out precision, out isNullable, out defaultVal);

                    ColumnDef keyCol = new ColumnDef(GetSuitableName(keyType.Name), dataType, size, precision, isNullable, defaultVal, keyType.ToString(), null, false, false);

                    // Add to the property cache using the VirtualPropertyInfo class
                    // this means the column is dynamically obtained via a DbTypeInfo
                    // rather than a StringPropertyInfo etc.
                    _TypeColumnPropertiesCache.Add(new TypeColumnIndex(type, keyCol), 
                                    new VirtualPropertyInfo(keyCol, keyCol.PropertyName, new DbTypeInfo(keyType)));

                    cols.Add(keyCol);

                    GetDefaultDatatypeFromProperty(valueType, out dataType, out size, out precision, out isNullable, out defaultVal);

                    ColumnDef valCol = new ColumnDef(GetSuitableName(valueType.Name), dataType, size, precision, isNullable, defaultVal, valueType.ToString(), null, false, false);

                    // Add to the property cache using the VirtualPropertyInfo class
                    // this means the column is dynamically obtained via a DbTypeInfo
                    // rather than a StringPropertyInfo etc.
                    _TypeColumnPropertiesCache.Add(new TypeColumnIndex(type, valCol), 
                                    new VirtualPropertyInfo(valCol, valCol.PropertyName, new DbTypeInfo(valueType)));

                    cols.Add(valCol);

                    // The unique key lists the key column by the full key type name, which makes
                    // each key occur only once per parent.
                    uniqueKeys.Add(new UniqueKey(objOwner, objName, objName + "_UK", false, false, new List<string> { keyType.ToString() }));
                }
                else
                {
                    throw new SchemaException(string.Format("Internal error: unable to interpret dictionary type {0}", propType));
                }
            }
            else
            {
                throw new SchemaException("Invalid usage of virtual tables: must be List<>, ObservableCollection<>, IEnumerable<>, array or Dictionary<,>");
            }

            // Owner is always empty for virtual tables.
            TableDef result = new TableDef(objOwner, objName, cols, uniqueKeys, referencesCols, null, this);

            // Both caches are keyed per name and type; loading the same type twice would make
            // these Add calls throw on the duplicate.
            TypesCache.Add(objName, type);
            _CachedFriendlyNames.Add(type, string.Empty);

            return result;
        }

        /// <summary>
        /// Loads the DbTypeInfo for the type corresponding to a particular table name
        /// </summary>
        /// <param name="tableName">Name of table to get type for</param>
        /// <param name="existingTypes">List of types already loaded to avoid ambiguous table names</param>
        /// <returns>Instance of DbTypeInfo corresponding to tableName or null</returns>
        protected override DbTypeInfo LoadTypeFromTableName(string tableName, IEnumerable<DbTypeInfo> existingTypes)
        {
            // Virtual tables cannot be found from a table name; they are reached only through
            // their parent type.
            return null;
        }

        /// <summary>
        /// Subclasses should implement this method to return a friendly name for a given type
        /// </summary>
        /// <param name="type">Instance of Type to fetch friendly name for</param>
        /// <returns>Friendly name as string</returns>
        protected override string LoadFriendlyName(DbTypeInfo type)
        {
            // Virtual tables carry no friendly name; an empty name is cached for them when the
            // table is loaded.
            return null;
        }

        /// <summary>
        /// Subclasses should implement this method to return a Type for a given friendly name
        /// </summary>
        /// <param name="friendlyName">Name to return a Type for</param>
        /// <returns>Instance of DbTypeInfo corresponding to friendlyName or null</returns>
        protected override DbTypeInfo LoadTypeFromFriendlyName(string friendlyName)
        {
            // No virtual type is ever resolved from a friendly name.
            return null;
        }
    }
}
