namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// A database layer concurrency exception.
    /// </summary>
    public class DatabaseConcurrencyException : DatabaseLayerException
    {
        /// <summary>
        /// Construct a DatabaseConcurrencyException, based on 
        /// an exception message.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public DatabaseConcurrencyException(string message) : base(message) { }

        /// <summary>
        /// Construct a DatabaseConcurrencyException, based on 
        /// a format string and exception arguments.
        /// </summary>
        /// <param name="format">
        /// A format string to be used for the exception message .
        /// </param>
        /// <param name="args">
        /// The exception arguments to be used for the exception message.
        /// </param>
        public DatabaseConcurrencyException(string format, params object[] args) :
            base(string.Format(format, args)) { }
    }
}
