/*
 * Base database-layer exception for schema errors, built from a message only.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    public class SchemaException : DatabaseLayerException
    {
        public SchemaException(String message) : base(message) { }
    }
}
