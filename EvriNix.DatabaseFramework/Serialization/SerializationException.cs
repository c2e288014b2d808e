namespace EvriNix.DatabaseFramework.Serialization
{
    /// <summary>
    /// Exception class which is thrown by serialization methods such as SerializeMulti
    /// </summary>
    public class SerializationException : DatabaseLayerException
    {
        /// <summary>
        /// Thrown for serialization errors, and catchable as DatabaseLayerException.
        /// </summary>
        public SerializationException(string message)
            : base(message)
        {
        }
    }
}
