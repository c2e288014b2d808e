/*
 * Caches schema mappings, each behind its own lock: the property for a type and column, the table
 * definition for a type, the type for a table name, and friendly names in both directions. Each
 * Get method checks its dictionary and, on a miss, calls an abstract Load method that a derived
 * class implements with the real database work, then stores the result, null included. It also
 * decides which .NET property types can be stored as a column or as a related collection, gives
 * them default schema types, and finds the property used to key dictionaries of database objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// Base implementation of the table manager class, which performs all the
    /// work of the TableManager but without making any database calls. 
    /// To complete the implementation by deriving a concrete class that implements
    /// the abstract *LoadXXX() methods which perform the actual database work.
    /// </summary>
    public abstract class BaseTableManager
    {
        protected object _TypeColumnPropertiesLock = new object();
        protected Dictionary<TypeColumnIndex, IPropertyInfo> _TypeColumnPropertiesCache = new Dictionary<TypeColumnIndex, IPropertyInfo>();
        /// <summary>
        /// Called only on a cache miss while the property lock is held; a null result is cached
        /// like any other.
        /// </summary>
        protected abstract IPropertyInfo LoadPropertyInfo(DbTypeInfo objectType, ColumnDef column);
        public IPropertyInfo GetProperty(IDatabaseObject obj, ColumnDef column)
        {
            return GetProperty(obj.ExtendedTypeInfo, column);
        }
        public virtual IPropertyInfo GetProperty(DbTypeInfo objectType, ColumnDef column)
        {
            lock(_TypeColumnPropertiesLock)
            {
                // The key combines the type and the column; whether two keys match depends on
                // TypeColumnIndex's equality.
                TypeColumnIndex key = new TypeColumnIndex(objectType, column);
                if (_TypeColumnPropertiesCache.ContainsKey(key))
                    return _TypeColumnPropertiesCache[key];
                // Loading runs inside the lock, so concurrent lookups wait for it even when they
                // ask for other keys.
                IPropertyInfo prop = LoadPropertyInfo(objectType, column);
                _TypeColumnPropertiesCache.Add(key, prop);
                return prop;
            }
        }

        protected abstract TableDef LoadTableDef(DbTypeInfo type);

        protected Dictionary<DbTypeInfo, TableDef> _CachedTableDefs = new Dictionary<DbTypeInfo, TableDef>();
        object _CachedTableDefsLock = new object();
        public TableDef GetTableDef(IDatabaseObject obj, bool cacheOnly = false)
        {
            return GetTableDef(obj.ExtendedTypeInfo, cacheOnly);
        }
        /// <summary>
        /// With cacheOnly true, returns the cached definition or null and never calls LoadTableDef.
        /// On a miss, the loaded definition, even a null one, is cached.
        /// </summary>
        public TableDef GetTableDef(DbTypeInfo type, bool cacheOnly = false)
        {
            lock(_CachedTableDefsLock)
            {
                if (_CachedTableDefs.ContainsKey(type))
                {
                    return _CachedTableDefs[type];
                }

                if (!cacheOnly)
                {
                    TableDef tblDef = LoadTableDef(type);

                    // Checked again before Add so that an entry placed for this type during
                    // LoadTableDef is neither overwritten nor makes Add throw; this is possible
                    // because lock is reentrant on the same thread. The freshly loaded definition
                    // is returned either way.
                    if (!_CachedTableDefs.ContainsKey(type))
                    {
                        _CachedTableDefs.Add(type, tblDef);
                    }

                    return tblDef;
                }

                return null;
            }
        }

        protected string GetSuitableName(string inputColumnName)
        {
            // Strips square brackets; for example, "[Order Date]" becomes "Order Date".
            return inputColumnName.Replace("[", "").Replace("]", "");
        }



        /// <summary>
        /// With asColumn true, accepts types that fit in one column: numeric, bool, enum, real,
        /// DateTime or nullable DateTime, string, and references to IDatabaseObject or
        /// IInterpretedDataValue. With asColumn false, accepts relation shapes: a database object,
        /// an array of them, a one-argument List, IList, IEnumerable or ObservableCollection, or a
        /// Dictionary that IsValidDictionaryType accepts.
        /// </summary>
        public bool IsSupportedDatabaseType(Type propertyType, bool asColumn)
        {
            if (asColumn)
            {
                if (ReflectionHelper.IsNumericType(propertyType))
                    return true;
                if (propertyType == typeof(bool))
                    return true;
                if (propertyType.IsEnum)
                    return true;
                if (ReflectionHelper.IsRealType(propertyType))
                    return true;
                if (propertyType == typeof(DateTime) || propertyType == typeof(DateTime?))
                    return true;
                if (propertyType == typeof(string))
                    return true;
                // A referenced object fits in a single column; GetDefaultDatatypeFromProperty maps
                // it to Numeric with length 10.
                if (ReflectionHelper.TypeImplements(propertyType, typeof(IDatabaseObject)))
                    return true;
                if (ReflectionHelper.TypeImplements(propertyType, typeof(IInterpretedDataValue)))
                    return true;
            }
            else
            {
                if (ReflectionHelper.TypeImplements(propertyType, typeof(IDatabaseObject)))
                    return true;
                if (propertyType.IsArray)
                {
                    try
                    {
                        Type arrayedType = ReflectionHelper.GetArrayedType(propertyType);
                        if (arrayedType != null)
                        {
                            if (ReflectionHelper.TypeImplements(arrayedType, typeof(IDatabaseObject)))
                                return true;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        //Don't make it support if it is an array of something not directly supported
                    }
                }
                else
                {
                    // Matched by generic type name. For example, List<int> passes because int is
                    // in the System namespace, and List<Customer> passes if Customer implements
                    // IDatabaseObject, while HashSet<int> does not.
                    if (propertyType.Name == "List`1" ||
                        propertyType.Name == "IList`1" ||
                        propertyType.Name == "IEnumerable`1" ||
                        propertyType.Name == "ObservableCollection`1")
                    {
                        Type[] genericArgs = propertyType.GetGenericArguments();
                        if (genericArgs.Count() == 1)
                        {
                            if (ReflectionHelper.TypeImplements(genericArgs[0], typeof(IDatabaseObject)) ||
                                genericArgs[0].Namespace == "System")
                                return true;
                        }
                    }
                    else if (propertyType.Name == "Dictionary`2")
                    {
                        return IsValidDictionaryType(propertyType);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The checks run in order: database-object reference, string, real, numeric, DateTime, and
        /// finally a Binary fallback that is nullable with no default. For real, numeric and
        /// DateTime, nullability comes from the ReflectionHelper call that matched; for real and
        /// numeric, so does the default value.
        /// </summary>
        public void GetDefaultDatatypeFromProperty(Type propertyType, out SchemaDataType dataType, out int length, out int scale, out bool nullable, out object defaultValue)
        {
            if (ReflectionHelper.TypeImplements(propertyType, typeof(IDatabaseObject)))
            {
                // A reference is stored as a Numeric(10, 0) id column that defaults to 0.
                dataType = SchemaDataType.Numeric;
                length = 10;
                scale = 0;
                nullable = true;
                defaultValue = 0;
                return;
            }
            if (ReflectionHelper.IsStringType(propertyType))
            {
                dataType = SchemaDataType.String;
                length = 65536;
                scale = 0;
                nullable = true;
                defaultValue = null;
                return;
            }
            if (ReflectionHelper.IsRealType(propertyType, out nullable, out defaultValue))
            {
                dataType = SchemaDataType.Real;
                length = 0;
                scale = 0;
                return;
            }
            if (ReflectionHelper.IsNumericType(propertyType, out nullable, out defaultValue))
            {
                dataType = SchemaDataType.Numeric;
                // decimal gets length 38 and scale 20; every other numeric type gets 10 and 0.
                if (propertyType == typeof(decimal))
                {
                    length = 38;
                    scale = 20;
                    return;
                }
                else
                {
                    length = 10;
                    scale = 0;
                    return;
                }
            }
            if (ReflectionHelper.IsDateTimeType(propertyType, out nullable))
            {
                dataType = SchemaDataType.DateTime;
                length = 0;
                scale = 0;
                // DateTime columns default to DateTime.MinValue.
                defaultValue = DateTime.MinValue;
                return;
            }


            dataType = SchemaDataType.Binary;
            length = 0;
            scale = 0;
            nullable = true;
            defaultValue = null;
        }

        protected Dictionary<string, DbTypeInfo> TypesCache = new Dictionary<string, DbTypeInfo>();
        object TypesCacheLock = new object();
        protected abstract DbTypeInfo LoadTypeFromTableName(string tableName, IEnumerable<DbTypeInfo> existingTypes);
        /// <summary>
        /// A cached type is reused only when existingTypes is empty or contains it. Otherwise the
        /// type is loaded again and returned, and the type cached first for the name stays cached.
        /// </summary>
        public DbTypeInfo GetTypeFromTableName(string tableName, IEnumerable<DbTypeInfo> existingTypes = null)
        {
            lock (TypesCacheLock)
            {
                // A null existingTypes is treated as empty, and an empty list lets any cached
                // entry be reused.
                if (existingTypes == null)
                    existingTypes = new List<DbTypeInfo>();

                if (TypesCache.ContainsKey(tableName))
                {
                    // For example, if the cache maps ORDERS to type A and existingTypes is {B, C},
                    // the lookup falls through and LoadTypeFromTableName picks the result.
                    if ((existingTypes.Count() == 0) || 
                        (existingTypes.Contains(TypesCache[tableName])))
                        return TypesCache[tableName];
                }
                DbTypeInfo objType = LoadTypeFromTableName(tableName, existingTypes);
                TypesCache.TryAdd(tableName, objType);
                return objType;
            }
        }
        

        public IDatabase Database { get; private set; }

        public BaseTableManager(IDatabase database)
        {
            this.Database = database;
        }

        /// <summary>
        /// Valid when DecodeDictionaryType finds a key property; the decoded key and value types
        /// are thrown away.
        /// </summary>
        public bool IsValidDictionaryType(Type type)
        {
            Type keyType, valueType;
            IPropertyInfo keyProperty;
            return DecodeDictionaryType(type, out keyType, out valueType, out keyProperty);
        }

        /// <summary>
        /// keyProperty stays null on any failure, while keyType and valueType keep whatever
        /// GetDictionaryGenericArgs set. The result is true only when a key property is found for
        /// that key type on the value type.
        /// </summary>
        public bool DecodeDictionaryType(Type dictionaryType, out Type keyType, out Type valueType, out IPropertyInfo keyProperty)
        {
            keyProperty = null;
            if (ReflectionHelper.GetDictionaryGenericArgs(dictionaryType, out keyType, out valueType))
            {
                keyProperty = GetDictionaryKeyProperty(keyType, valueType);
                return (keyProperty != null);
            }
            return false;
        }

        protected Dictionary<DbTypeInfo, string> _CachedFriendlyNames = new Dictionary<DbTypeInfo, string>();
        object _CachedFriendlyNamesLock = new object();
        protected abstract string LoadFriendlyName(DbTypeInfo type);

        public string GetFriendlyName(DbTypeInfo type)
        {
            lock (_CachedFriendlyNamesLock)
            {
                if (_CachedFriendlyNames.ContainsKey(type))
                {
                    return _CachedFriendlyNames[type];
                }

                // Loading runs under the lock, and its result, even null, is cached, so later
                // calls never reload it.
                string friendlyName = LoadFriendlyName(type);

                _CachedFriendlyNames.Add(type, friendlyName);

                return friendlyName;
            }
        }

        public string GetFriendlyName(IDatabaseObject obj)
        {
            // A null object gives the empty string instead of an exception.
            if (obj == null)
                return String.Empty;

            return GetFriendlyName(obj.ExtendedTypeInfo);
        }


        protected Dictionary<string, DbTypeInfo> _CachedFriendlyNameTypes = new Dictionary<string, DbTypeInfo>();
        object _CachedFriendlyNameTypesLock = new object();
        protected abstract DbTypeInfo LoadTypeFromFriendlyName(string friendlyName);
        public DbTypeInfo GetTypeFromFriendlyName(string friendlyName)
        {
            lock (_CachedFriendlyNameTypesLock)
            {
                if (_CachedFriendlyNameTypes.ContainsKey(friendlyName))
                {
                    return _CachedFriendlyNameTypes[friendlyName];
                }

                // As with the other caches, a null result is stored and returned on every later
                // call; a null friendlyName makes the dictionary lookup throw
                // ArgumentNullException.
                DbTypeInfo type = LoadTypeFromFriendlyName(friendlyName);

                _CachedFriendlyNameTypes.Add(friendlyName, type);

                return type;
            }
        }


        /// <summary>
        /// Finds the property that can key a dictionary whose values are database objects. Using
        /// the value type's table definition, it takes the primary key, if there is one, and the
        /// first non-primary unique key that has either one column or the primary key's column
        /// count plus one. It returns null for value types that are not database objects, tables
        /// with no keys, or no suitable key.
        /// </summary>
        public IPropertyInfo GetDictionaryKeyProperty(Type keyType, Type valueType)
        {
            if (ReflectionHelper.TypeImplements(valueType, typeof(IDatabaseObject)))
            {
                DbTypeInfo dbTypeInfo = new DbTypeInfo(valueType);
                TableDef tableDef = Database.GetTableDef(dbTypeInfo);
                if ((tableDef != null) && (tableDef.Keys != null) && (tableDef.Keys.Count() > 0))
                {
                    UniqueKey primaryKey = tableDef.Keys.FirstOrDefault(
                            delegate(UniqueKey k)
                            {
                                return k.IsPrimaryKey;
                            }
                        );

                    // Only the first qualifying unique key is tried. If it fails the
                    // ordered-prefix check below, the result is null even when a later key would
                    // have qualified.
                    UniqueKey uniqueKey = tableDef.Keys.FirstOrDefault(
                            delegate(UniqueKey k)
                            {
                                if (!k.IsPrimaryKey &&
                                    ((primaryKey != null && k.Columns.Count() == 1) ||
                                     (primaryKey != null && k.Columns.Count() == primaryKey.Columns.Count() + 1) ||
                                     (primaryKey == null && k.Columns.Count() == 1))
                                   )
                                    return true;
                                return false;
                            }
                        );

                    if (uniqueKey != null)
                    {
                        int keyColIdx = 0;
                        // For example, with primary key (OrderId) and unique key (OrderId,
                        // LineNo), the columns match in order, keyColIdx becomes 1, and LineNo's
                        // property is the key. A unique key of (LineNo, OrderId) gives -1 and no
                        // key.
                        if ((primaryKey != null) && (uniqueKey.Columns.Count() == primaryKey.Columns.Count() + 1))
                        {
                            // Check that the unique key is the primary key appended with a single column
                            bool match = true;
                            for (int i = 0; i < primaryKey.Columns.Count(); i++)
                            {
                                if (uniqueKey.Columns[i] != primaryKey.Columns[i])
                                {
                                    match = false;
                                    break;
                                }
                            }
                            if (match)
                                keyColIdx = primaryKey.Columns.Count();
                            else
                                keyColIdx = -1;
                        }
                        if ((keyColIdx >= 0) && (keyColIdx < uniqueKey.Columns.Count()))
                        {
                            ColumnDef keyCol = tableDef.GetColumn(uniqueKey.Columns[keyColIdx]);
                            IPropertyInfo keyProp = GetProperty(dbTypeInfo, keyCol);
                            if (keyProp != null)
                            {
                                // A null keyType, as DecodeListTypeAsDictionary passes, accepts a
                                // key property of any type.
                                if ((keyType == null) || (keyProp.PropertyType == keyType))
                                    return keyProp;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Treats a one-argument collection of database objects as a dictionary keyed by the value
        /// type's key property, with keyType set to that property's type. Otherwise the result is
        /// false, keyType and keyProperty are null, and valueType is null unless the collection
        /// check passed.
        /// </summary>
        public bool DecodeListTypeAsDictionary(Type listType, out Type keyType, out Type valueType, out IPropertyInfo keyProperty)
        {
            keyType = null;
            valueType = null;
            keyProperty = null;
            Type[] genericArgs = listType.GetGenericArguments();
            if (ReflectionHelper.IsCollectionType(listType) && (genericArgs.Count() == 1))
            {
                valueType = genericArgs[0];
                keyProperty = GetDictionaryKeyProperty(null, valueType);
                if (keyProperty != null)
                {
                    keyType = keyProperty.PropertyType;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the table-definition lock and replaces a definition already cached for the type.
        /// </summary>
        public void AddToCache(DbTypeInfo dbTypeInfo, TableDef tableDef)
        {
            lock (_CachedTableDefsLock)
            {
                _CachedTableDefs[dbTypeInfo] = tableDef;
            }
        }
    }
}
