using System;

namespace EvriNix.DatabaseFramework
{
  public class DataUpdateEventArgs : EventArgs
  {
    /// <summary>
    /// The operation that changed the data.
    /// </summary>
    public CrudOperation Operation { get; }

    public DataUpdateEventArgs( CrudOperation operation ) : base()
    {
      Operation = operation;
    }
  }
}
