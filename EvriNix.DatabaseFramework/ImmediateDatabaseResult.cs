/*
 * Base for results held in memory as row arrays, walked by a cursor that Reset sets before the
 * first row.
 */
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework
{
  public abstract class ImmediateDatabaseResult : IDatabaseResult
  {
    protected List<object[]> Data { get; set; }

    public int CurrentRow { get; protected set; }

    public int RowCount { get; protected set; }

    public List<string> Columns { get; protected set; }

    public object[] RowData
    {
      get
      {
        // Outside 0 to RowCount - 1, including the -1 set by Reset, RowData is null.
        if ( CurrentRow < 0 || CurrentRow >= RowCount ) return null;
        return Data[CurrentRow];
      }
    }

    public bool Next()
    {
      // With three rows in Data, Next moves the cursor from -1 to 0, 1 and 2, then returns false.
      if ( CurrentRow >= Data.Count - 1 ) return false;

      CurrentRow++;
      return true;
    }

    public void Reset()
    {
      CurrentRow = -1;
    }
  }
}
