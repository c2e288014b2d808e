using System;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// Base of the exceptions raised by the database layer.
    /// </summary>
    public class DatabaseLayerException : Exception
    {
        public DatabaseLayerException() { }

        public DatabaseLayerException(string message) : base(message) { }

        public DatabaseLayerException(string message, Exception innerException) : base(message, innerException) { }
    }
}
