/*
 * Unique-key attribute flagged as the primary key and usable on classes or enums; the first
 * constructor uses the system-named base form, and the second takes an explicit key name.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum, AllowMultiple = false, Inherited = true)]
    public class SchemaPrimaryKeyAttribute : SchemaUniqueKeyAttribute
    {
        public SchemaPrimaryKeyAttribute(string column1, params string[] otherColumns)
            : base(true, column1, otherColumns)
        {
            // This must follow the base constructor, which sets IsPrimaryKey to false.
            IsPrimaryKey = true;
        }

        public SchemaPrimaryKeyAttribute(string keyName, string column1, params string[] otherColumns)
            : base(keyName, column1, otherColumns)
        {
            IsPrimaryKey = true;
        }
    }
}
