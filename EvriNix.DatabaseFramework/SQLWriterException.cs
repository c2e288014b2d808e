/*
 * Database-layer exception for SQL writer errors, carrying only a message.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    public class SQLWriterException : DatabaseLayerException
    {
        public SQLWriterException(String message)
            : base(message)
        { }
    }
}
