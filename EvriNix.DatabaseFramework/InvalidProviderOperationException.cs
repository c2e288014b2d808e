/*
 * Passes a caller-supplied message through unchanged, adding no text of its own.
 */
namespace EvriNix.DatabaseFramework
{
  public class InvalidProviderOperationException : DatabaseLayerException
  {
    public InvalidProviderOperationException( string message ) : base( message )
    {
    }
  }
}
