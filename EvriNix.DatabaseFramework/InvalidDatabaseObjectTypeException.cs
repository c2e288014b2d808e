/*
 * Reports that a database object has an unexpected type; the message names the actual type and one
 * or two expected types.
 */
using System;

namespace EvriNix.DatabaseFramework
{
  public class InvalidDatabaseObjectTypeException : DatabaseLayerException
  {
    public InvalidDatabaseObjectTypeException( Type expected, Type actual )
      : base( $"Invalid database object provided: Got {actual}; Expected {expected}" )
    {
    }

    /// <summary>
    /// Same message, but the actual type is given as a DbTypeInfo.
    /// </summary>
    public InvalidDatabaseObjectTypeException( Type expected, DbTypeInfo actual )
      : base( $"Invalid database object provided: Got {actual}; Expected {expected}" )
    {
    }

    public InvalidDatabaseObjectTypeException( Type expected1, Type expected2, Type actual )
      : base( $"Invalid database object provided: Got {actual}; Expected {expected1} or {expected2}" )
    {
    }
  }
}
