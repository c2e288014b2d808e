/*
 * Raised with a fixed message stating that the database is not connected.
 */
namespace EvriNix.DatabaseFramework
{
  public class NoIDatabaseConnectionException : DatabaseLayerException
  {
    public NoIDatabaseConnectionException() : base( "Database not connected." )
    {
    }
  }
}
