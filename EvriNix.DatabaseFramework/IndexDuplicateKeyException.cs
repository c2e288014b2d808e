/*
 * Raised when an index meets a duplicate key, naming that key.
 */
namespace EvriNix.DatabaseFramework
{
  public class IndexDuplicateKeyException : DatabaseLayerException
  {
    public IndexDuplicateKeyException( string keyName ) : base( $"Duplicate key in index: {keyName}" )
    {
    }
  }
}
