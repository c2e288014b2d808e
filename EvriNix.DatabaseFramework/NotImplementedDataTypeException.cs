/*
 * Internal exception for an unsupported data type, given either as a SchemaDataType value or as a
 * name string.
 */
namespace EvriNix.DatabaseFramework
{
  internal class NotImplementedDataTypeException : DatabaseLayerException
  {
    public NotImplementedDataTypeException( SchemaDataType type )
      : base( $"Datatype not supported: {type}" )
    {
    }

    public NotImplementedDataTypeException( string type )
      : base( $"Datatype not supported: {type}" )
    {
    }
  }
}
