/*
 * Holds a set of named key values for a database object and compares indexes by their content.
 * Both constructors fill the dictionary and reject repeated names. Equals and GetHashCode do not
 * depend on the order of entries, and Equals compares each value through
 * DatabaseObjectCompare.ObjectsEqual. Key is set only by the second constructor and plays no part
 * in equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    public class DatabaseObjectIndex
    {
        #region Private Members
        #endregion

        #region Public Properties
        /// <summary>
        /// XmlSerializer skips this dictionary. It has no setter, so only the constructors fill it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<string, object> Index { get; }
        #endregion

        /// <summary>
        /// Stays null unless it is supplied to the second constructor.
        /// </summary>
        public UniqueKey Key { get; }

        #region Constructors

        /// <summary>
        /// A null or empty argument list gives an empty index. A name seen twice throws
        /// IndexDuplicateKeyException, so construction fails.
        /// </summary>
        public DatabaseObjectIndex(params KeyValuePair<string, object>[] keys)
        {
            Index = new Dictionary<string, object>();
            if (keys != null && keys.Length > 0)
            {
                foreach (KeyValuePair<string, object> kvp in keys)
                {
                    if (Index.Keys.Contains(kvp.Key))
                        throw new IndexDuplicateKeyException(kvp.Key);
                    else
                        Index.Add(kvp.Key, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Passing null to the params array makes keys null, which the main constructor treats as
        /// no keys.
        /// </summary>
        public DatabaseObjectIndex():this(null)
        {
        }

        public DatabaseObjectIndex(UniqueKey key, IEnumerable<KeyValuePair<string, object>> keyValues)
        {
            Key = key;
            Index = new Dictionary<string, object>();
            if (keyValues != null && keyValues.Count() > 0)
            {
                foreach (KeyValuePair<string, object> kvp in keyValues)
                {
                    if (Index.Keys.Contains(kvp.Key))
                        throw new IndexDuplicateKeyException(kvp.Key);
                    else
                        Index.Add(kvp.Key, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Two indexes are equal when they hold the same names and each pair of values passes
        /// ObjectsEqual. So {a=1,b=2} equals {b=2,a=1}, while {a=1} and {a=1,b=2} fail on count.
        /// ObjectsEqual can throw for values it cannot compare.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is DatabaseObjectIndex)
            {
                DatabaseObjectIndex other = obj as DatabaseObjectIndex;
                bool retVal = true;
                if (Index.Keys.Count() == other.Index.Keys.Count())
                {
                    foreach (string key in Index.Keys)
                    {
                        if (other.Index.ContainsKey(key))
                        {
                            if (!DatabaseObjectCompare.ObjectsEqual(Index[key], other.Index[key]))
                            {
                                retVal = false;
                                break;
                            }
                        }
                        else
                        {
                            retVal = false;
                            break;
                        }
                    }
                }
                else
                    retVal = false;
                return retVal;
            }
            else
                return false;
        }

        /// <summary>
        /// XORs each name's hash and each non-null value's hash, so insertion order does not change
        /// the result. A null value adds nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int retVal = 0;
            foreach (string key in Index.Keys)
            {
                retVal ^= key.GetHashCode();
                object objValue = Index[key];
                if (objValue != null)
                    retVal ^= objValue.GetHashCode();
            }
            return retVal;
        }

        /// <summary>
        /// Joins entries as name=value pairs separated by semicolons, for example "a=1;b=2", with
        /// no trailing separator. An empty index gives an empty string.
        /// </summary>
        public string DisplayString()
        {
            string retVal = string.Empty;
            int count = 0;
            foreach (string key in Index.Keys)
            {
                if (count > 0)
                {
                    retVal += ";";
                }
                retVal += string.Format("{0}={1}", key, Index[key]);
                count++;
            }
            return retVal;
        }
        #endregion
    }
}
