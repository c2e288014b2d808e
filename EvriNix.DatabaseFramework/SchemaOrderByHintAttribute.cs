/*
 * Property attribute giving the property's position in an ordering and its direction, which is
 * ascending unless stated otherwise.
 */
namespace EvriNix.DatabaseFramework
{
    using System;

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class SchemaOrderByHintAttribute : SchemaAttribute
    {
        public int OrderPosition { get; }

        public bool Ascending { get; }

        public string ColumnName { get; set; }

        public SchemaOrderByHintAttribute(int orderPosition, bool ascending = true)
        {
            ColumnName = string.Empty;
            OrderPosition = orderPosition;
            Ascending = ascending;
        }

        /// <summary>
        /// Internal overload that also names the column; the public constructor leaves ColumnName
        /// empty, and the setter allows it to be filled in later.
        /// </summary>
        internal SchemaOrderByHintAttribute(string columnName, int orderPosition, bool ascending = true)
        {
            ColumnName = columnName;
            OrderPosition = orderPosition;
            Ascending = ascending;
        }
    }
}
