/*
 * Class attribute naming the table a type maps to; the parameterless form leaves TableName null.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    [AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class SchemaTableAttribute : SchemaAttribute
    {
        public string TableName { get; }

        public SchemaTableAttribute() { }

        public SchemaTableAttribute(string tableName)
        {
            TableName = tableName;
        }
    }
}
