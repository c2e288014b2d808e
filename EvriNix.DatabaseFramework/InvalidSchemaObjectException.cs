/*
 * Reports a schema object of the wrong type, with either a plain message, a message prefixed by
 * the type, or the actual and expected types.
 */
namespace EvriNix.DatabaseFramework
{
  public class InvalidSchemaObjectException : DatabaseLayerException
  {
    public InvalidSchemaObjectException( DbTypeInfo type, string message )
      : base( $"Invalid schema object type ({type}): {message}" )
    {
    }

    public InvalidSchemaObjectException( DbTypeInfo actual, DbTypeInfo expected )
      : base( $"Invalid schema object type: got {actual}, expected {expected}" )
    {
    }

    public InvalidSchemaObjectException( string message )
      : base( message )
    {
    }
  }
}
