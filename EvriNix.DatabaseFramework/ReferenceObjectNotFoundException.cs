/*
 * Reports a missing referenced record, either by type and Id alone or as a child record missing
 * while a given parent record is read.
 */
namespace EvriNix.DatabaseFramework
{
  public class ReferenceObjectNotFoundException : DatabaseLayerException
  {
    public ReferenceObjectNotFoundException( DbTypeInfo type, int id ) : base( $"Object of type {type} with Id={id} not found" )
    {
    }

    public ReferenceObjectNotFoundException( DbTypeInfo parentType, int parentId, DbTypeInfo childType, int childId )
      : base( $"Record with ID={childId} for type {childType} not found when reading record type {parentType}, ID = {parentId}" )
    {
    }
  }
}
