/*
 * A SchemaException that also keeps the offending SchemaAttribute, so handlers can inspect it.
 */
namespace EvriNix.DatabaseFramework
{
  public class InvalidSchemaAttributeException : SchemaException
  {
    public SchemaAttribute Attribute { get; }

    public InvalidSchemaAttributeException( SchemaAttribute attribute, string message ) : base( message )
    {
      Attribute = attribute;
    }
  }
}
