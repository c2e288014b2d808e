/*
 * Reports a string that is not a valid value for an interpreted field type, naming both.
 */
using System;

namespace EvriNix.DatabaseFramework
{
  public class InvalidInterpretedValueException : DatabaseLayerException
  {
    public InvalidInterpretedValueException( Type refType, string value )
      : base( $"'{value}' is not a valid value for interpreted field type {refType}" )
    {
    }
  }
}
