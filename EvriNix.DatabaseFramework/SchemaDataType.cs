namespace EvriNix.DatabaseFramework
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// A registry-backed type descriptor; identity is the Id, and a type counts as another kind
    /// when that kind's Id appears on its Inherits chain.
    /// </summary>
    public class SchemaDataType
    {
        #region Properties

        public uint Id { get; set; }

        public string Name { get; set; }

        public string DatabaseType { get; set; }

        public SchemaDataType? Inherits { get; set; }

        [XmlIgnore]
        public bool IsNumeric
        {
            get
            {
                // Real inherits from Numeric, so a Real type also reports IsNumeric as true.
                return IsInheritedFrom(SchemaDataType.Numeric);
            }
        }

        [XmlIgnore]
        public bool IsReal
        {
            get
            {
                return IsInheritedFrom(SchemaDataType.Real);
            }
        }

        [XmlIgnore]
        public bool IsDateTime
        {
            get
            {
                return IsInheritedFrom(SchemaDataType.DateTime);
            }
        }

        [XmlIgnore]
        public bool IsString
        {
            get
            {
                return IsInheritedFrom(SchemaDataType.String);
            }
        }

        [XmlIgnore]
        public bool IsBinary
        {
            get
            {
                return IsInheritedFrom(SchemaDataType.Binary);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Base types are built only by the private registration path, with an empty database type
        /// and no parent.
        /// </summary>
        private SchemaDataType(uint id, string name)
        {
            Id = id;
            Name = name;
            DatabaseType = string.Empty;
            Inherits = null;
        }

        private SchemaDataType(uint id, string name, string databaseType, SchemaDataType inherits)
        {
            Id = id;
            Name = name;
            DatabaseType = databaseType;
            Inherits = inherits;
        }

        // Do NOT remove, required by XML serialization
        public SchemaDataType() { }

        #endregion Constructors

        #region Static Data Types

        // This are the standard registered data types for all databases that use this framework
        private static Dictionary<SchemaDataTypeKey, SchemaDataType> RegisteredTypes = new Dictionary<SchemaDataTypeKey, SchemaDataType>();
        /// <summary>
        /// RegisteredTypes is keyed by (Id, database type), so one Id may be registered once per
        /// database type.
        /// </summary>
        private static readonly Object RegisteredTypesLock = new Object();
        /// <summary>
        /// Cache of GetAll results per database type; it is filled on first request and never
        /// invalidated, so types registered later for that database do not appear.
        /// </summary>
        private static Dictionary<string, IEnumerable<SchemaDataType>> RegisteredTypesByDbCache = new Dictionary<string, IEnumerable<SchemaDataType>>();
        private static Object RegisteredTypesByDbCacheLock = new Object();

        /// <summary>
        /// A String type. This datatype is used by database specific implementations for this framework to mean String and are not to be exposed to components.
        /// </summary>
        [XmlIgnore]
        public static readonly SchemaDataType String = RegisterDataType((uint)SchemaGenericDataTypes.String, "String");

        /// <summary>
        /// A numeric type. This datatype will be mapped to integer datatypes in various databases. For example int32, int64 etc.
        /// This datatype is used by database specific implementations for this framework to mean Numeric.
        /// </summary>
        [XmlIgnore]
        public static readonly SchemaDataType Numeric = RegisterDataType((uint)SchemaGenericDataTypes.Numeric, "Numeric");

        /// <summary>
        /// A DateTime type. This datatype is used by database specific implementations for this framework to mean DateTime and are not to be exposed to components.
        /// </summary>
        [XmlIgnore]
        public static readonly SchemaDataType DateTime = RegisterDataType((uint)SchemaGenericDataTypes.DateTime, "DateTime");

        /// <summary>
        /// A Binary type. This datatype is used by database specific implementations for this framework to mean Binary data and are not to be exposed to components.
        /// </summary>
        [XmlIgnore]
        public static readonly SchemaDataType Binary = RegisterDataType((uint)SchemaGenericDataTypes.Binary, "Binary");

        /// <summary>
        /// A Real type
        /// </summary>
        [XmlIgnore]
        public static readonly SchemaDataType Real = RegisterDataType((uint)SchemaGenericDataTypes.Real, "Real", string.Empty, SchemaDataType.Numeric);

        #region Register

        /// <summary>
        /// Registers a base type under the empty database type; a second registration of the same
        /// Id throws.
        /// </summary>
        private static SchemaDataType RegisterDataType(uint id, string name)
        {
            lock (RegisteredTypesLock)
            {
                SchemaDataTypeKey key = new SchemaDataTypeKey(id, string.Empty);
                if (!RegisteredTypes.ContainsKey(key))
                {
                    SchemaDataType schemaDataType = new SchemaDataType(id, name);

                    RegisteredTypes.Add(key, schemaDataType);
                    return schemaDataType;
                }
                else
                {
                    throw new SchemaDataTypeRegistrationException(string.Format("Type with Id={0} already registered!", id));
                }
            }
        }

        /// <summary>
        /// Registers a database-specific type. It requires a supported database type (or an empty
        /// one) and a non-null parent, and it throws on a duplicate (Id, database type). Unlike the
        /// base overload, this path does not take RegisteredTypesLock.
        /// </summary>
        public static SchemaDataType RegisterDataType(uint id, string name, string databaseType, SchemaDataType inherits)
        {
            SchemaDataTypeKey key = new SchemaDataTypeKey(id, databaseType);
            if (!RegisteredTypes.ContainsKey(key))
            {
                // An empty database type is allowed so that derived generic types such as Real can
                // register next to the base types.
                if (string.IsNullOrEmpty(databaseType) || SupportedDatabaseTypes.SupportedTypes().Contains(databaseType))
                {
                    if (inherits != null)
                    {
                        SchemaDataType schemaDataType = new SchemaDataType(id, name, databaseType, inherits);

                        RegisteredTypes.Add(key, schemaDataType);
                        return schemaDataType;
                    }
                    else
                    {
                        throw new SchemaDataTypeRegistrationException(string.Format("Datatype with Id={0} must inherit from some type!", id));
                    }
                }
                else
                {
                    throw new SchemaDataTypeRegistrationException(string.Format("Database type {0} is not supported!", databaseType));
                }
            }
            else
            {
                throw new SchemaDataTypeRegistrationException(string.Format("Type with Id={0} already registered for database {1}!", id, databaseType));
            }
        }

        //
        // Now create accessor methods for all the built-in schema types
        // This allows us to get to the named data types in the Data layer on all database types - both built in and custom databases
        // You can think of this as a mini type system, where look up is done by string identifiers and TypeID
        //

        public static SchemaDataType Get(uint id, string databaseType)
        {
            // Id 0 means no type and yields null rather than an exception.
            if (id != 0)
            {
                SchemaDataTypeKey key = new SchemaDataTypeKey(id, databaseType);

                if (SchemaDataType.RegisteredTypes.ContainsKey(key))
                {
                    return SchemaDataType.RegisteredTypes[key];
                }
                else
                {
                    if (string.IsNullOrEmpty(databaseType))
                        throw new SchemaDataTypeRegistrationException(string.Format("Type with Id={0} not registered!", id));
                    else
                        throw new SchemaDataTypeRegistrationException(string.Format("Type with Id={0} not registered for database {1}!", id, databaseType));
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns only the types whose key matches databaseType exactly; an empty string gives the
        /// generic types.
        /// </summary>
        public static IEnumerable<SchemaDataType> GetAll(string databaseType)
        {
            IEnumerable<SchemaDataType> result;
            lock (RegisteredTypesByDbCacheLock)
            {
                // Iterate and return all registered types for this database, or the standard types
                if (!RegisteredTypesByDbCache.ContainsKey(databaseType))
                {
                    List<SchemaDataType> list = new List<SchemaDataType>();

                    foreach (SchemaDataTypeKey key in RegisteredTypes.Keys)
                    {
                        if (key.DatabaseType == databaseType)
                        {
                            list.Add(SchemaDataType.RegisteredTypes[key]);
                        }
                    }

                    RegisteredTypesByDbCache.Add(databaseType, list);
                    result = list;
                }
                else
                {
                    result = RegisteredTypesByDbCache[databaseType];
                }
            }
            return result;
        }

        #endregion Register

        #endregion Static Data Types
        #region Other stuff

        /// <summary>
        /// Walks from this type up the Inherits chain, so a type always counts as inherited from
        /// itself.
        /// </summary>
        public bool IsInheritedFrom(SchemaDataType parentType)
        {
            for (SchemaDataType? schemaDataType = this; schemaDataType != null; schemaDataType = schemaDataType.Inherits)
            {
                if (schemaDataType.Id == parentType.Id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Types are comparable when their Ids are equal, or when one of them is a root type (no
        /// parent) that the other descends from. For example, Real and Numeric are comparable, but
        /// two different children of Numeric are not.
        /// </summary>
        public bool IsComparable(SchemaDataType otherType)
        {
            if (otherType == null) return false;

            if (this.Id == otherType.Id || ((this.Inherits == null && otherType.IsInheritedFrom(this)) || (otherType.Inherits == null && this.IsInheritedFrom(otherType))))
            {
                return true;
            }
            return false;
        }

        #endregion  Other stuff
    }

    /// <summary>
    /// Composite dictionary key. Equals and GetHashCode both use Id and DatabaseType, so
    /// DatabaseType must not be null.
    /// </summary>
    internal class SchemaDataTypeKey
    {
        internal uint Id { get; set; }

        internal string DatabaseType { get; set; }

        internal SchemaDataTypeKey(uint id, string databaseType)
        {
            Id = id;
            DatabaseType = databaseType;
        }

        public override bool Equals(object obj)
        {
            if (obj is SchemaDataTypeKey)
            {
                SchemaDataTypeKey otherKey = obj as SchemaDataTypeKey;
                return ((otherKey.Id == Id) && (otherKey.DatabaseType.Equals(DatabaseType)));
            }
            return false;
        }

        public override int GetHashCode()
        {
            // XOR of the two hashes; equal keys always hash equal, which is what the dictionary
            // needs.
            return Id.GetHashCode() ^ DatabaseType.GetHashCode();
        }
    }
}
