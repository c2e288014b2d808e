using System;

namespace EvriNix.DatabaseFramework
{
  public class ParentObjectNotFoundException : DatabaseLayerException
  {
    /// <summary>
    /// Names the type and column or property whose parent lookup failed.
    /// </summary>
    public ParentObjectNotFoundException( Type parentType, string columnOrPropertyName )
      : base( $"Parent object not found for type {parentType}, column/property {columnOrPropertyName}" )
    {
    }
  }
}
