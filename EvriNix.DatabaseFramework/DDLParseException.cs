/*
 * Raised when DDL cannot be parsed; the message carries both the reason and the statement.
 */
namespace EvriNix.DatabaseFramework
{
  public class DDLParseException : DatabaseLayerException
  {
    public DDLParseException( string message, string ddl )
      : base( $"Error while parsing DDL: {message}; Statement = {ddl}" )
    {
    }
  }
}
