using System;

namespace EvriNix.DatabaseFramework
{
  public class DataUpdateEventArgs : EventArgs
  {
    /// <summary>
    /// The operation is private, so handlers cannot read it through this type.
    /// </summary>
    private CrudOperation Operation { get; }

    public DataUpdateEventArgs( CrudOperation operation ) : base()
    {
      Operation = operation;
    }
  }
}
