/*
 * Declares a unique key on a class, with one attribute per key since several are allowed, and
 * lists the key's columns in order. One constructor takes an explicit constraint name. The other
 * leaves the name empty and records the isSystemNamed flag. Both constructors set IsPrimaryKey to
 * false.
 */
using System;
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class SchemaUniqueKeyAttribute : SchemaAttribute
    {
        public string ConstraintName { get; }

        public List<string> Columns { get; }

        public bool IsSystemNamed { get; }

        /// <summary>
        /// The protected setter lets the primary-key subclass mark itself after these constructors
        /// have set the flag to false.
        /// </summary>
        public bool IsPrimaryKey { get; protected set; }

        public SchemaUniqueKeyAttribute(string constraintName, string column1, params string[] otherColumns)
        {
            ConstraintName = constraintName;
            Columns = new List<string>();
            IsPrimaryKey = false;
            IsSystemNamed = false;

            // Taking column1 separately guarantees at least one column; for example, ("UK", "A",
            // "B") gives the columns A and B in that order.
            Columns.Add(column1);
            foreach (string otherColumn in otherColumns)
            {
                Columns.Add(otherColumn);
            }
        }

        public SchemaUniqueKeyAttribute(bool isSystemNamed, string column1, params string[] otherColumns)
        {
            ConstraintName = string.Empty;
            IsSystemNamed = isSystemNamed;
            IsPrimaryKey = false;
            Columns = new List<string>();

            Columns.Add(column1);

            foreach (string otherColumn in otherColumns)
            {
                Columns.Add(otherColumn);
            }
        }
    }
}
