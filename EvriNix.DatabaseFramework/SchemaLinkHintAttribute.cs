/*
 * Property attribute naming an optional child table for a link; the obsolete overload keeps only
 * the table name.
 */
namespace EvriNix.DatabaseFramework
{
    using System;

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class SchemaLinkHintAttribute : SchemaAttribute
    {
        public string ChildTable { get; }

        /// <summary>
        /// ChildTable is set to an empty string rather than left null when no table is named.
        /// </summary>
        public SchemaLinkHintAttribute()
        {
            ChildTable = String.Empty;
        }

        public SchemaLinkHintAttribute(string childTable)
        {
            ChildTable = childTable;
        }

        [Obsolete("Use of {operation} is obsoleted as it's unnecessary - use SchemaLinkHintAttribute(string) instead.")]
        public SchemaLinkHintAttribute(string childTable, CrudOperation operation = CrudOperation.SelectAll)
        {
            ChildTable = childTable;
        }
    }
}
