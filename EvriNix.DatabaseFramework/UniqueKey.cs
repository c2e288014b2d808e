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
            // Equals matches a system-named key by its columns whatever its name, and user-named
            // keys by their names whatever their columns, so only the key kind is hashed.
            return IsPrimaryKey.GetHashCode();
        }

        #region ICopyableObject Members

        public ICopyableObject Copy()
        {
            return new UniqueKey(this);
        }

        #endregion
    }
}
