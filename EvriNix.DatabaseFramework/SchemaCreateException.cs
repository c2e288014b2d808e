/*
 * Schema-creation failure carrying the query, message and cause through to QueryException.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    public class SchemaCreateException : QueryException
    {
        public SchemaCreateException(string query, string message, Exception innerException)
            : base(query, message, innerException)
        {
        }
    }
}
