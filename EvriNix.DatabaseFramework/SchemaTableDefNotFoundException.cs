/*
 * Schema error raised when reflection cannot load a table definition for the given type.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    public class SchemaTableDefNotFoundException : SchemaException
    {
        public SchemaTableDefNotFoundException(Type type) : base(String.Format("Unable to load table definition for type {0} using Reflection", type)) { }
    }
}
