/*
 * Schema error whose message names the type for which no object provider was found.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    public class SchemaObjectProviderNotFoundException : SchemaException
    {
        public SchemaObjectProviderNotFoundException(DbTypeInfo type) : base(String.Format("IDatabaseObjectProvider not found for type {0}", type)) { }
    }
}
