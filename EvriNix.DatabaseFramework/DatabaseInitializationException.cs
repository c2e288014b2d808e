using System;

namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// Raised when a database driver cannot be loaded, created or initialized.
    /// </summary>
    public class DatabaseInitializationException : DatabaseLayerException
    {
        public DatabaseInitializationException(string message) : base(message) { }

        public DatabaseInitializationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
