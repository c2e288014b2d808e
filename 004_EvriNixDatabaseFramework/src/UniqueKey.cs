using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// A unique or primary key, holding the column names it covers.
    /// </summary>
    public class UniqueKey : ICopyableObject
    {
        [XmlIgnore]
        private string _KeyName;

        public string TableOwner { get; set; }
        public string TableName { get; set; }
        public List<string> Columns { get; set; }
        public bool IsPrimaryKey { get; set; }

        public string KeyName
        {
            get
            {
                // A system-named key with no stored name gets a derived one. For example, a
                // primary key on table "T" is named "T_PK", and any other key is named "T_UK".
                if ( IsSystemNamed && string.IsNullOrEmpty(_KeyName) )
                {
                    if ( IsPrimaryKey )
                        return TableName + "_PK";
                    else
                        return TableName + "_UK";
                }
                else
                {
                    return _KeyName;
                }
            }
            set
            {
                _KeyName = value;
            }
        }

        public bool IsSystemNamed { get; set; }

        public UniqueKey()
        {}

        public UniqueKey(string tableOwner, string tableName, string keyName, bool isPrimaryKey, bool isSystemNamed, List<string> columns)
        {
            TableOwner = tableOwner;
            TableName = tableName;
            Columns = columns;
            IsPrimaryKey = isPrimaryKey;
            IsSystemNamed = isSystemNamed;

            // Don't set the KeyName property directly, because it can decide
            // to use a SystemNamed value
            _KeyName = keyName;
        }

        /// <summary>
        /// Passes the raw _KeyName so the derived system name is not frozen into the copy. The
        /// column list is copied as a new list.
        /// </summary>
        public UniqueKey(UniqueKey other)
            :this(other.TableOwner, other.TableName, other._KeyName, other.IsPrimaryKey, other.IsSystemNamed, new List<string>(other.Columns))
        {}

        public override bool Equals(object obj)
        {
            // If the objects both have the same primary key (or are user named), then compare their names
            // otherwise compare the locations of their columns.
            if (obj is UniqueKey)
            {
                var other = obj as UniqueKey;

                // Compare the column names if either is a system named Primary Key
                if ( (IsSystemNamed || other.IsSystemNamed) && (IsPrimaryKey && other.IsPrimaryKey))
                {
                    return DatabaseObjectCompare.ValueListsEqual(Columns, other.Columns);
                }
                else if ( (IsSystemNamed || other.IsSystemNamed) && 
                          ((IsPrimaryKey == false) || (other.IsPrimaryKey == false)) )
                {
                    return ( (IsPrimaryKey == other.IsPrimaryKey) &&
                             DatabaseObjectCompare.ValueListsEqual(Columns, other.Columns) );
                }
                {
                    // In every other case, equality comes down to the KeyName values alone.
                    return other.KeyName.Equals(KeyName);
                }
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            if (IsSystemNamed && IsPrimaryKey)
            {
                // Every system-named primary key hashes the same, because Equals compares such
                // keys only by their columns.
                return IsSystemNamed.GetHashCode() ^ IsPrimaryKey.GetHashCode();
            }
            else if (!IsSystemNamed && !IsPrimaryKey)
            {
                // If the key is not a system named PK, then use the name as the
                // basis for the hash code
                return KeyName.GetHashCode();
            }
            else
            {
                // If the key is a system named PK or Unique Key, we need to create
                // a unique hash based on the contents of the column list and name
                // so that the Equals() method can return true or false
                int hash = KeyName.GetHashCode() ^ IsPrimaryKey.GetHashCode();
                foreach(string column in this.Columns)
                {
                    hash ^= column.GetHashCode();
                }
                return hash;
            }
        }

        #region ICopyableObject Members

        public ICopyableObject Copy()
        {
            return new UniqueKey(this);
        }

        #endregion
    }
}
