/*
 * Invalid-schema-object error for a table with no primary key, built either from a type info or
 * from a table definition's name.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    public class SchemaTableNotUpdatableException : InvalidSchemaObjectException
    {
        public SchemaTableNotUpdatableException(DbTypeInfo type) : base(type, "Table not updatable: no primary key defined") { }

        public SchemaTableNotUpdatableException(TableDef table) : base(String.Format("Table {0} not updatable: no primary key defined", table.Name)) { }
    }
}
