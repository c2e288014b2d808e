/*
 * Forms the shared base of database-backed objects: an Id, the owning IDatabase, a DbTypeInfo
 * built lazily, and an index obtained from the database's object provider for that type.
 * LoadChildren fetches the stored copy by Id and copies its writable public properties onto this
 * instance. MemberwiseEquals compares property values found by reflection, while Equals and
 * GetHashCode use only the runtime type and Id.
 */
using EvriNix.Graphs;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// An abstract implementation of IDatabaseObject to provide basic functionality. 
    /// Concrete objects should extend this class and, minimally, implement IExtendedTypeInfo
    /// </summary>
    public abstract class BaseDatabaseObject : IDatabaseObject
    {
        #region Index

        /// <summary>
        /// Holds the Id the cached index was built for; when it differs from Id, the index is
        /// rebuilt.
        /// </summary>
        private int _IndexedId;
        private DatabaseObjectIndex _Index;
        [System.Xml.Serialization.XmlIgnore]
        public virtual int Id { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public virtual DatabaseObjectIndex Index
        {
            get
            {
                // Rebuilds when no index is cached or Id has changed. For example, if Id goes from
                // 0 to 17, the next read asks the provider for a new index. Database must be set
                // before this getter runs.
                if ((_Index == null) || (_IndexedId != Id))
                {
                    _Index = Database.GetObjectProvider(ExtendedTypeInfo).CreateIndex(this);
                    _IndexedId = Id;
                }
                return _Index;
            }
            set
            {
                _Index = value;
                // Records the current Id, so an index assigned here is kept until Id changes.
                _IndexedId = Id;
            }
        }
        #endregion


        #region IExtendedTypeInfo Members
        

        [System.Xml.Serialization.XmlIgnore]
        public IDatabase Database { get; set; }

        private DbTypeInfo _ExtendedTypeInfo;
        [System.Xml.Serialization.XmlIgnore]
        public virtual DbTypeInfo ExtendedTypeInfo 
        { 
            get
            {
                if (_ExtendedTypeInfo == null)
                {
                    // Built once from the runtime type unless a provider has already assigned one.
                    _ExtendedTypeInfo = new DbTypeInfo(GetType());
                }
                return _ExtendedTypeInfo;
            }
            set
            {
                _ExtendedTypeInfo = value;
            }
        }

        #endregion


        #region Basic functionality

        public bool IsInvalidated { get; set; }

        public void LoadChildren()
        {
            // Only a positive Id counts as a stored row; zero or a negative Id leaves the object
            // untouched.
            if (Id > 0) //if this object refers to something in the DB
            {
                // Every writable public property of the fetched object overwrites this one's,
                // including Database, Index, ExtendedTypeInfo and IsInvalidated.
                IDatabaseObject backup = this.Database.GetObjectProvider(this.ExtendedTypeInfo).Get(Id, true) as IDatabaseObject;
                CopyObjects(backup, this);
            }
        }

        /// <summary>
        /// Returns false on null or a different runtime type. Otherwise it walks the public
        /// properties and returns false at the first value that differs. Properties that carry no
        /// attribute other than XmlIgnore are not compared.
        /// </summary>
        public virtual bool MemberwiseEquals(IDatabaseObject other, bool deepCheck = true)
        {
            // Type sanity
            if ((other == null) || other.GetType() != this.GetType())
                return false;

            // Check properties
            foreach (System.Reflection.PropertyInfo p in GetType().GetProperties())
            {
                // Should ignore these public properties
                if ((p.Name == "Index") && (p.PropertyType == typeof(DatabaseObjectIndex)) &&
                    (p.Name == "Database") && (p.PropertyType == typeof(IDatabase)) &&
                    (p.Name == "IsInvalidated") && (p.PropertyType == typeof(bool)))
                    continue;

                // Skip properties that carry no attribute other than XmlIgnore.
                if (p.CustomAttributes.Where(a => a.AttributeType != typeof(XmlIgnoreAttribute)).Count() == 0)
                    continue;

                // OK compare
                object value1 = p.GetValue(this);
                object value2 = p.GetValue(other);

                // With deepCheck false, properties that hold lists on either side are not compared
                // at all.
                if (deepCheck || (!DatabaseObjectCompare.IsList(value1) && !DatabaseObjectCompare.IsList(value2)))
                {
                    if (!deepCheck && ReflectionHelper.TypeImplements(p.PropertyType, typeof(IDatabaseObject)))
                    {
                        // We need to do a shallow check on DatabaseObject class types, because a deep check might
                        // lead to infinite recursion, in the case of bilateral links
                        IDatabaseObject obj1 = p.GetValue(this) as IDatabaseObject;
                        IDatabaseObject obj2 = p.GetValue(other) as IDatabaseObject;
                        if (!DatabaseObjectCompare.DbObjectsEqual(obj1, obj2, false))
                            return false;
                    }
                    else
                    {
                        // Other property values go through ObjectsEqual.
                        if (!DatabaseObjectCompare.ObjectsEqual(value1, value2))
                            return false;
                    }
                }
            }

            return true;
        }

        #endregion


        /// <summary>
        /// Copies every public property that has a setter.
        /// </summary>
        private void CopyObjects(IDatabaseObject source, IDatabaseObject target)
        {
            // Source and target must share the same runtime type, or
            // InvalidDatabaseObjectTypeException is thrown.
            if (source.GetType() != target.GetType())
            {
                throw new InvalidDatabaseObjectTypeException(source.GetType(), target.GetType());
            }
            foreach (System.Reflection.PropertyInfo p in source.GetType().GetProperties())
            {
                object srcObj = p.GetValue(source);

                if (p.CanWrite)
                    p.SetValue(target, srcObj);
            }
        }


        #region Equality & hashing
        public override bool Equals(object obj)
        {
            // Property values play no part here, so two instances of the same runtime type that
            // both have Id 0 are equal.
            return ((obj is BaseDatabaseObject) &&
                    (obj.GetType() == GetType()) &&
                    (((obj as BaseDatabaseObject).Id == Id)));
        }

        public override int GetHashCode()
        {
            // Uses the same two inputs as Equals, so equal objects hash alike. If Id changes, the
            // hash changes too, and an object already stored in a hash set can then no longer be
            // found.
            return GetType().GetHashCode() ^ Id.GetHashCode();
        }

        #endregion
    }
}
