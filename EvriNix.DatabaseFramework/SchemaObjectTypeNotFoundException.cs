/*
 * Schema error for a failed lookup, naming either just the table or a missing column and its
 * table.
 */
namespace EvriNix.DatabaseFramework
{
    using System;

    public class SchemaObjectTypeNotFoundException : SchemaException
    {
        public SchemaObjectTypeNotFoundException(String table_name) : base(String.Format("Schema Object not found for table {0}", table_name)) { }

        /// <summary>
        /// Arguments come table first and column second, but the message prints the column first.
        /// </summary>
        public SchemaObjectTypeNotFoundException(String table_name, String column_name) : base(String.Format("Column {0} not found for table {1}", column_name, table_name)) { }
    }
}
