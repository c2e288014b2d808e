/*
 * A QueryException subtype that only passes the query, message and inner exception to its base.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    public class ConstraintViolationException : QueryException
    {
        public ConstraintViolationException(string query, string message, Exception innerException) : base(query, message, innerException) { }
    }
}
