/*
 * Raised for an invalid database type name, which the message quotes.
 */
namespace EvriNix.DatabaseFramework
{
  public class InvalidDatabaseTypeException : DatabaseLayerException
  {
    public InvalidDatabaseTypeException( string databaseType ) : base( $"Invalid database type: {databaseType}" )
    {
    }
  }
}
