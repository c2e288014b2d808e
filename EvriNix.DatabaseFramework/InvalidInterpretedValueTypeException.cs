/*
 * Reports a value type an interpreted field cannot take, naming that type in the message.
 */
using System;

namespace EvriNix.DatabaseFramework
{
  public class InvalidInterpretedValueTypeException : DatabaseLayerException
  {
    public InvalidInterpretedValueTypeException( Type valueType )
      : base( $"Invalid interpreted value type for field: '{valueType}'" )
    {
    }
  }
}
