/*
 * Thrown by schema data type registration and lookup when an id or database type is rejected or
 * unknown.
 */
namespace EvriNix.DatabaseFramework
{
    public class SchemaDataTypeRegistrationException : DatabaseLayerException
    {
        public SchemaDataTypeRegistrationException(string message)
            : base(message)
        { }
    }
}
