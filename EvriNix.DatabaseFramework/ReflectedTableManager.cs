using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// Loads schema definitions from the schema attributes applied to types and their properties.
    /// </summary>
    public class ReflectedTableManager : BaseTableManager, ITableManager, ISchemaManager
    {
        /// <summary>
        /// Provides an instance of <see cref="CollectionsFactory"/> for constructing named List collections.
        /// This allows the List collections to have constraints placed on them such as order, limits and filters
        /// and these constraints are forwarded to the database query generator.
        /// </summary>
        public CollectionsFactory CollectionFactory { get; }

        /// <summary>
        /// Initialises a new instance of the <see cref="ReflectedTableManager"/> class.
        /// </summary>
        /// <param name="database">The <see cref="IDatabase"/> instance to which this table manager will be attached.</param>
        public ReflectedTableManager(IDatabase database)
            : base(database)
        {
            CollectionFactory = new CollectionsFactory(this);
        }

        /// <summary>
        /// Loads the table definition for a type and registers it with the table manager. Any base classes
        /// are also loaded and registered if they are not already registered.
        /// </summary>
        /// <param name="type">The type of object for which to load the table definition.</param>
        /// <returns>The table definition for the type</returns>
        protected override TableDef LoadTableDef(DbTypeInfo type)
        {
            string tableName = null;
            string schemaName = string.Empty;
            string friendlyName = null;
            List<ColumnDef> columns = new List<ColumnDef>();
            List<UniqueKey> uniqueKeys = new List<UniqueKey>();
            List<ForeignKeyColumn> foreignKeyColumns = new List<ForeignKeyColumn>();
            List<OrderByClause> orderByClauses = new List<OrderByClause>();
            List<OrderByColumn> orderByColumns = new List<OrderByColumn>();
            Dictionary<ColumnDef, DbTypeInfo> columnDataTypes = new Dictionary<ColumnDef, DbTypeInfo>();

            //
            // Scan class attributes for table details
            //
            foreach (Attribute typeAttribute in Attribute.GetCustomAttributes(type.DataType))
            {
                if (typeAttribute is SchemaTableAttribute)
                {
                    tableName = (typeAttribute as SchemaTableAttribute).TableName;
                }
                else if (typeAttribute is SchemaUniqueKeyAttribute)
                {
                    SchemaUniqueKeyAttribute key = typeAttribute as SchemaUniqueKeyAttribute;
                    // The table name passed here is whatever the attribute scan has read so far.
                    // It is null when the SchemaTable attribute has not been reached yet or is
                    // absent, because the fallback to the type name happens only after this loop.
                    uniqueKeys.Add(new UniqueKey(string.Empty, tableName, key.ConstraintName, key.IsPrimaryKey, key.IsSystemNamed, key.Columns));
                }
                else if (typeAttribute is SchemaFriendlyNameAttribute)
                {
                    friendlyName = (typeAttribute as SchemaFriendlyNameAttribute).FriendlyName;
                }
            }

            // Columns of the first unique key flagged as primary among the class attributes, or
            // null when there is none. The implicit "Id" key further down is added only when this
            // is null or empty, and the link step at the end uses it as the parent columns of this
            // table.
            var uniquePrimaryKey = uniqueKeys.Count(k => k.IsPrimaryKey) > 0 ? uniqueKeys.First(k => k.IsPrimaryKey).Columns.ToArray() : null;

            if (string.IsNullOrEmpty(tableName))
            {
                // Falls back to the type's short name without its namespace. For example, a class
                // Orders.Customer gives the table "Customer".
                tableName = type.DataType.Name;
            }

            var extraDBTypes = new Dictionary<ColumnDef, Type[]>();

            var columnsToPropertyInfo = new Dictionary<TypeColumnIndex, PropertyInfo>();

            //
            // Scan all properties of the object for columns and column info
            //
            foreach (PropertyInfo property in type.DataType.GetProperties())
            {
                //
                // By convention there must be an "Id" column in all tables if no other primary key is defined
                //
                bool primary = property.Name == "Id";

                bool isColumn = false;
                string columnName = string.Empty;
                bool isParentRelation = false;

                SchemaDataType datatype = null;
                int maxLength = 0;
                int scale = 0;
                bool nullable = false;
                object defaultValue = null;

                // virtual columns
                string childTableName = string.Empty;
                string[] parentColumns = null;
                string linkName = string.Empty;
                string otherTableFKName = string.Empty;
                bool isCollectionProxy = false;
                bool isExtraType = false;
                Type[] extraDBType = null;
                DbTypeInfo dbType = null;

                //
                // Scan property for column attributes
                //
                foreach (Attribute propertyAttribute in Attribute.GetCustomAttributes(property))
                {
                    if (propertyAttribute is SchemaColumnAttribute)
                    {
                        // A link hint read earlier on the same property sets this name. A property
                        // can be either a column or a link, never both.
                        if (!string.IsNullOrEmpty(otherTableFKName))
                        {
                            throw new SchemaException(
                                string.Format("Error in table {0}: [SchemaLinkHint] cannot appear alongside a [SchemaColumn]",
                                tableName));
                        }

                        isColumn = true;


                        SchemaColumnAttribute columnAttr = propertyAttribute as SchemaColumnAttribute;
                        // A null or empty ColumnName on the attribute means the property name is
                        // used as the column name.
                        columnName = !string.IsNullOrEmpty(columnAttr.ColumnName) ? columnAttr.ColumnName : property.Name;


                        //
                        // Where data type and info is provided the schema column attribute is authoritative,
                        // otherwise this inferred from the property's type.
                        //
                        if (columnAttr.DataType != null)
                        {
                            // authoritative schema paramaters present in the schema column attribute
                            datatype = columnAttr.DataType;
                            maxLength = columnAttr.MaxLength;
                            scale = columnAttr.Scale;
                            nullable = columnAttr.Nullable;
                            childTableName = columnAttr.ParentTable;
                            // This array is built even when ParentColumn is null, so it then holds
                            // one null entry. A foreign key is still added only when a parent
                            // table name is also present.
                            parentColumns = new string[] { columnAttr.ParentColumn };
                            defaultValue = columnAttr.DefaultValue;
                        }
                        else
                        {
                            //
                            // Identify the propety's type as a schema data type and get the cooresponding defaults
                            //
                            SchemaDataType inferredDataType;
                            // These defaults come from the property's CLR type. The attribute
                            // values below override them only when they are set.
                            GetDefaultDatatypeFromProperty(property.PropertyType,
                                out inferredDataType, out maxLength, out scale, out nullable, out defaultValue);
                            datatype = inferredDataType;

                            // SchemaColumnAttribute may or may not include parent table and column, so
                            //  we only fill in here if null.

                            // Command optionally includes a MaxLength
                            if (columnAttr.MaxLength > 0)
                            {
                                maxLength = columnAttr.MaxLength;
                            }

                            // Command optionally includes a Scale
                            if (columnAttr.Scale > 0)
                            {
                                scale = columnAttr.Scale;
                            }

                            // Command optionally includes a Nullability specifier
                            if(columnAttr.Nullable == true)
                            {
                                nullable = columnAttr.Nullable;
                            }

                            if (!string.IsNullOrEmpty(columnAttr.ParentTable))
                            {
                                // Command specifies a different parent table
                                childTableName = columnAttr.ParentTable;
                            }

                            if (!string.IsNullOrEmpty(columnAttr.ParentColumn))
                            {
                                parentColumns = new string[] { columnAttr.ParentColumn };
                            }



                            //
                            // If the type of the property is an IDatabaseObject table definition for its
                            //  defined parent (get that)
                            //
                            if (ReflectionHelper.TypeImplements(property.PropertyType, typeof(IDatabaseObject))
                                && string.IsNullOrEmpty(columnAttr.ParentTable))
                            {
                                 DbTypeInfo refType = new DbTypeInfo(property.PropertyType);


                                 // Looks up the referenced type's table definition through the
                                 // database before this table is finished, so the referenced
                                 // type's table is resolved first.
                                 TableDef refTable = Database.GetTableDef(refType, true);


                                 // Reference columns default to 0, replacing the default inferred
                                 // from the property type.
                                 defaultValue = 0;




                                if (refTable != null)
                                {


                                    // Only a single-column primary key can be referenced, because
                                    // this property maps to one column holding one key value.
                                    if (refTable.PrimaryKey != null
                                        && refTable.PrimaryKey.Columns != null && refTable.PrimaryKey.Columns.Count() == 1)
                                    {
                                        // PrimaryKey of parent object is used as a foreign key and placed on this table

                                        childTableName = refTable.Name;
                                        parentColumns = refTable.PrimaryKey.Columns.ToArray();
                                    }
                                    else
                                    {
                                        throw new InvalidSchemaAttributeException(columnAttr, string.Format("Parent type {0} must have a registered table with single-column primary key", property.PropertyType));
                                    }
                                }
                                else
                                {
                                    // The referenced type has no table definition yet. Its type
                                    // info is kept so that it is stored alongside the column in
                                    // columnDataTypes.
                                    dbType = refType;
                                }
                            }
                        }
                    }
                    else if (propertyAttribute is SchemaContainingParentAttribute)
                    {
                        // This attribute must come after a SchemaColumn on the same property,
                        // since it relies on the column name that the SchemaColumn sets.
                        if (string.IsNullOrEmpty(columnName))
                        {
                            throw new SchemaException(
                                string.Format("Error in table {0}: [SchemaContainingParent] must appear after a [SchemaColumn]", tableName));
                        }

                        isParentRelation = true;
                    }
                    else if (propertyAttribute is SchemaLinkHintAttribute)
                    {

                        // The reverse of the check in the SchemaColumn branch: a SchemaColumn read
                        // earlier on this property rules out a link hint.
                        if (!string.IsNullOrEmpty( columnName))
                        {
                            throw new SchemaException(
                                string.Format("Error in table {0}: [SchemaLinkHint] cannot appear alongside a [SchemaColumn]",
                                tableName));
                        }

                        isCollectionProxy = true;
                        otherTableFKName = (propertyAttribute as SchemaLinkHintAttribute).ChildTable;
                        // Link properties are always nullable, whatever their type.
                        nullable = true;
                        linkName = property.Name;
                        // With no ChildTable given on the hint, the link target is worked out from
                        // the property's type below.
                        if (string.IsNullOrEmpty(otherTableFKName))
                        {
                            // Ignore base type and simple types
                            if (property.PropertyType.Name.Split('.')[0] == "System")
                            {
                                isExtraType = true;
                            }
                            else
                            {

                                // Link
                                if (ReflectionHelper.TypeImplements(property.PropertyType, typeof(IDatabaseObject)))
                                {
                                    otherTableFKName = property.PropertyType.Name;
                                }
                                else if (ReflectionHelper.IsCollectionType(property.PropertyType))
                                { // Collection
                                    Type[] genericTypes = property.PropertyType.GetGenericArguments();
                                    // Only collections with one or two generic arguments are
                                    // accepted, and two are allowed only for Dictionary<,>.
                                    if (genericTypes.Count() == 0 || genericTypes.Count() > 2)
                                        throw new UnsupportedDataTypeException(property, false);
                                    if (genericTypes.Count() == 2 && property.PropertyType.Name != "Dictionary`2")
                                        throw new UnsupportedDataTypeException(property, false);
                                    if (genericTypes.Count() == 1)
                                    {
                                        // A collection whose element type is in the System
                                        // namespace, such as List<int>, is recorded as an extra
                                        // type. It later gets its own virtual object provider.
                                        if (genericTypes[0].Namespace == "System")
                                            extraDBType = new Type[] { property.PropertyType };
                                    }
                                    else
                                    {
                                        // For a dictionary, only the value type, the second
                                        // argument, decides whether it is an extra type.
                                        if (genericTypes[1].Namespace == "System")
                                            extraDBType = new Type[] { property.PropertyType };
                                    }
                                    // collection of db objects or custom types
                                    if (ReflectionHelper.TypeImplements(genericTypes[genericTypes.Length - 1], typeof(IDatabaseObject)))
                                    {
                                        otherTableFKName = genericTypes[genericTypes.Length - 1].Name;
                                    }
                                    else
                                    {
                                        otherTableFKName = GetSuitableName(property.PropertyType.Name);
                                    }
                                }
                                // The link counts as an extra type only when a System element or
                                // value type was found above.
                                isExtraType = extraDBType != null && extraDBType.Length > 0;
                            }
                        }
                    }
                    else if (propertyAttribute is SchemaOrderByHintAttribute)
                    {
                        SchemaOrderByHintAttribute orderBy = propertyAttribute as SchemaOrderByHintAttribute;
                        if (string.IsNullOrEmpty(columnName))
                        {
                            throw new SchemaException(
                                string.Format("Error in table {0}: [SchemaOrderByHint] must appear after a [SchemaColumn]", tableName));

                        }

                        OrderByColumn column = new OrderByColumn(orderBy.Ascending, columnName, orderBy.OrderPosition);
                        // orderByColumns is declared outside the property loop, so duplicate order
                        // positions are checked across the whole class, not just within one
                        // property.
                        if (orderByColumns.Count() == 0)
                        {
                            orderByColumns.Add(column);
                        }
                        else
                        {
                            // The comparer treats two entries with the same OrderPosition as
                            // equal, so this catches duplicate positions whatever their column
                            // names.
                            if ((orderByColumns.Contains(column, new OrderByColumnComparer())))
                                throw new SchemaException(
                                    string.Format("Error in table {0}: two [SchemaOrderByHint] exist with the same Order Position", tableName));
                            orderByColumns.Add(column);
                        }
                    }
                }

                // Runs after every property: the one clause shares the order-by column list, which
                // is kept sorted as columns are collected.
                if (orderByColumns.Count() > 0)
                {
                    orderByColumns.Sort(new OrderByColumnComparer());
                    if (orderByClauses.Count() == 0)
                        orderByClauses.Add(new OrderByClause(true, orderByColumns));
                }

                //
                // Test that property is either a simple column or is a link and if so the property must
                // implement a database object type
                //

                if (primary)
                {
                    // An "Id" property that also carries a SchemaColumn is handled as a normal
                    // column from the attribute, not as the implicit numeric key.
                    primary = !isColumn;
                }

                // The second argument separates plain columns (true) from linked types (false)
                // when checking whether the type is supported.
                if (isColumn && !IsSupportedDatabaseType(property.PropertyType, true))
                {
                    throw new UnsupportedDataTypeException(property, true);
                }

                if (!string.IsNullOrEmpty(otherTableFKName) && !IsSupportedDatabaseType(property.PropertyType, false))
                {
                    throw new UnsupportedDataTypeException(property, false);

                }

                //
                // If a column with information, create the structure
                //
                ColumnDef columnDef = null;
                // Only properties with a column attribute, a link hint, or the name "Id" become
                // columns. All other properties are ignored.
                if (isColumn || primary || isCollectionProxy)
                {
                    if (string.IsNullOrEmpty(columnName))
                    {
                        columnName = property.Name;
                    }

                    // Builds a foreign key from this column to the parent table named by the
                    // attribute or by the referenced type's primary key.
                    if (!string.IsNullOrEmpty(childTableName) && parentColumns != null && parentColumns.Length > 0)
                    {
                        // add foreign key
                        foreignKeyColumns.Add(new ForeignKeyColumn(string.Empty, childTableName, parentColumns, string.Empty, schemaName, tableName, new string[] { columnName }));
                    }


                    if (primary)
                    {
                        //
                        // the property is a primary key
                        //
                        if (string.IsNullOrEmpty(columnName))
                        {
                            columnName = "Id";
                        }
                        // was a constraint defined for this column?
                        bool unique = uniqueKeys != null && uniqueKeys.FirstOrDefault(k => k.Columns.Count() == 1 && k.Columns[0] == columnName) != null;

                        // The implicit key is always Numeric with length 10, not nullable and with
                        // no default, whatever the property's own type is.
                        columnDef = new ColumnDef(columnName, SchemaDataType.Numeric, 10, false, null,
                            property.Name, property.PropertyType, false, false, unique);

                        // Adds a system-named primary key on this column only when the class
                        // attributes declared no primary key.
                        if (uniquePrimaryKey == null || uniquePrimaryKey.Count() == 0)
                        {       // add in a primary key constraint if there isn't one already!
                            uniqueKeys.Add(new UniqueKey(string.Empty, tableName, string.Empty, true, true, new List<string>() { columnName }));
                        }
                        // Get the updated version of the unique primary key
                        uniquePrimaryKey = uniqueKeys.Count(k => k.IsPrimaryKey) > 0 ? uniqueKeys.First(k => k.IsPrimaryKey).Columns.ToArray() : null;
                    }
                    else
                    {
                        //
                        // a normal column
                        //
                        bool unique = uniqueKeys != null && uniqueKeys.FirstOrDefault(k => k.Columns.Count() == 1 && k.Columns[0] == columnName) != null;
                        columnDef = new ColumnDef(columnName, datatype, maxLength, scale, nullable, defaultValue,
                            property.Name, property.PropertyType, isCollectionProxy, isParentRelation, unique);
                    }
                }

                if (columnDef != null)
                {
                    //
                    // the column is valid and ready to add
                    //
                    if (columnDef.Name == "Id")
                    {
                        // Always place the primary key at the front of the column order as some dbs (Snowflake) do not support column ordering and
                        // we want to make sure that the primary key appears first
                        columns.Insert(0, columnDef);
                    }
                    else
                    {
                        columns.Add(columnDef);
                    }

                    // link
                    if (!string.IsNullOrEmpty(otherTableFKName))
                    {

                        if (isExtraType)
                        {
                            // The target name for an extra type is built from the table name, the
                            // column name and the name found above, so each extra-type property
                            // gets its own name.
                            otherTableFKName = DbTypeInfo.CreateName(tableName, columnDef.Name, otherTableFKName);
                            extraDBTypes.Add(columnDef, extraDBType);
                        }

                        // Link entries use this table as the parent and leave the parent columns
                        // empty. They are filled in with the primary key once all properties have
                        // been read.
                        foreignKeyColumns.Add(new ForeignKeyColumn(
                                    string.Empty, tableName, new string[] { columnDef.Name }, linkName, string.Empty, otherTableFKName, new string[] { }));
                    }

                    // Only map columns for schema generation, embedded types will be skipped
                    columnsToPropertyInfo.Add(new TypeColumnIndex(type, columnDef), property);
                    if (dbType != null)
                        columnDataTypes.Add(columnDef, dbType);
                }

            }

            // Foreign Keys
            if (foreignKeyColumns.Count() > 0)
            {
                // Any link or foreign key needs a primary key on this table. This applies to the
                // implicit "Id" key as well.
                if (uniquePrimaryKey == null || uniquePrimaryKey.Length == 0)
                {
                    throw new InvalidSchemaObjectException(string.Format("Foreign key defined but no primary key columns defined for table: {0}", tableName));
                }
                foreach (ForeignKeyColumn fkc in foreignKeyColumns)
                {
                    // Only entries whose parent is this table receive its primary key columns.
                    // Foreign keys to other tables keep the columns they already have.
                    if (fkc.ParentTableName == tableName)
                    {
                        fkc.ParentColumns = uniquePrimaryKey;
                    }
                }
            }

            //
            // If the table name is not null or empty the table can be created
            //
            if (!string.IsNullOrEmpty(tableName))
            {
                var tableDef = new TableDef(schemaName, tableName, columns, uniqueKeys, foreignKeyColumns, orderByClauses, this, friendlyName, columnDataTypes);

                // Dictionary.Add throws if this type has already been cached, so each type can be
                // loaded only once.
                _CachedTableDefs.Add(type, tableDef);


                // add type for table if it doesn't already exist
                if (!TypesCache.ContainsKey(tableName))
                {
                    // The first type registered for a table name is kept, and later types with the
                    // same table name do not replace it.
                    TypesCache.Add(tableName, type);
                }

                //
                // Provide links for Extra objects
                //
                if (extraDBTypes.Count() > 0)
                {
                    foreach (ColumnDef extraColumn in extraDBTypes.Keys)
                    {
                        // Uses the first type in the stored array, which is always the single
                        // collection type recorded for the property.
                        DbTypeInfo extraDBType = new DbTypeInfo(type, tableDef, extraColumn, extraDBTypes[extraColumn][0]);
                        Database.AddVirtualObjectProvider(extraDBType);
                    }
                }


                // register property for each column
                if (columnsToPropertyInfo.Count() > 0)
                {
                    foreach (TypeColumnIndex columnIdx in columnsToPropertyInfo.Keys)
                    {
                        // Extra-type columns carry their own type info so that their values can be
                        // read through the virtual object.
                        if (extraDBTypes.ContainsKey(columnIdx.Column))
                        {
                            var info = new ReflectedPropertyInfo(columnIdx.Column, columnsToPropertyInfo[columnIdx],
                                new DbTypeInfo(type, tableDef, columnIdx.Column, extraDBTypes[columnIdx.Column][0]));
                        }
                        else
                        {
                            var info = new ReflectedPropertyInfo(columnIdx.Column, columnsToPropertyInfo[columnIdx]);
                        }
                    }
                }
                return tableDef;
            }

            return null;
        }

        /// <summary>
        /// Loads property info for a type's mapped column.
        /// </summary>
        /// <param name="objectType">Object type to which the column is mapped.</param>
        /// <param name="column">Definition of column</param>
        /// <returns>An instance of the IPropertyInfo implementation for the specific table manager.</returns>
        protected override IPropertyInfo LoadPropertyInfo(DbTypeInfo objectType, ColumnDef column)
        {
            // Matches the property on both name and type, so a property whose type differs from
            // the column's recorded type is not found.
            var prop = objectType.DataType.GetProperty(column.PropertyName, column.PropertyType);
            if (prop == null)
            {
                throw new Exception(string.Format("Cannot find property for column {0} in type {1}",
                    column.Name, objectType));
            }

            return new ReflectedPropertyInfo(column, prop);
        }

        /// <summary>
        /// Override to provide custom means of locating a type based on its table name.
        /// </summary>
        /// <param name="tableName">Name of table for which to load a registered type.</param>
        /// <param name="existingTypes">A collection of table names in which to limit the search.</param>
        /// <returns>
        /// A type which has an attribute set on it for the target tables, or null if not found.
        /// </returns>
        protected override DbTypeInfo LoadTypeFromTableName(string tableName, IEnumerable<DbTypeInfo> existingTypes)
        {
            // Searches only the assembly that defines the runtime type of the attached database.
            foreach (var type in Assembly.GetAssembly(this.Database.GetType()).GetTypes())
            {
                var typeInfo = new DbTypeInfo(type);


                // An empty existingTypes collection means the search is not limited to any types.
                if (existingTypes.Count() == 0 || existingTypes.Contains(typeInfo))
                {

                    var typeAttributes = Attribute.GetCustomAttributes(type);
                    if (typeAttributes != null)
                    {
                        foreach (var typeAttribute in typeAttributes)
                        {
                            if (typeAttribute is SchemaTableAttribute
                                && (typeAttribute as SchemaTableAttribute).TableName == tableName)
                            {
                                // Returns the first type in GetTypes order whose SchemaTable name
                                // matches exactly, using a case-sensitive comparison.
                                return typeInfo;
                            }



                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Loads friendly names for tables from a type if there is a <see cref="SchemaFriendlyNameAttribute"/>
        /// applied to that type.
        /// </summary>
        /// <param name="type">Type which may hold a friend name definition</param>
        /// <returns>Friendly name for the type if defined, otherwise an empty string should be returned.</returns>
        protected override string LoadFriendlyName(DbTypeInfo type)
        {
            // Returns an empty string rather than null when the type has no friendly name
            // attribute.
            string friendlyName = string.Empty;

            var attribute = Attribute.GetCustomAttribute(type.DataType, typeof(SchemaFriendlyNameAttribute)) as SchemaFriendlyNameAttribute;
            if (attribute != null)
            {
                friendlyName = attribute.FriendlyName;
            }

            return friendlyName;
        }

        /// <summary>
        /// Locates a type based on the friendlyname defined in the <see cref="SchemaFriendlyNameAttribute"/>.
        /// </summary>
        /// <param name="friendlyName">Name to lookup applied to the type.</param>
        /// <returns>The associated type definition or null if not found!</returns>
        protected override DbTypeInfo LoadTypeFromFriendlyName(string friendlyName)
        {
            // Searches the same single assembly as the table-name lookup and returns the first
            // exact, case-sensitive match.
            foreach (var type in Assembly.GetAssembly(this.Database.GetType()).GetTypes())
            {
                var attribute = Attribute.GetCustomAttribute(type, typeof(SchemaFriendlyNameAttribute)) as SchemaFriendlyNameAttribute;
                if (attribute != null && attribute.FriendlyName == friendlyName)
                {
                    return new DbTypeInfo(type);
                }
            }

            return null;
        }
    }
}
