/*
 * Describes a foreign-key link between a parent table and a child table, each named by owner,
 * table name and column list, plus a parent container column. Copies made through the copy
 * constructor or Copy get their own column arrays, so changing one object's arrays does not change
 * the other's.
 */
namespace EvriNix.DatabaseFramework
{
  public class ForeignKeyColumn : ICopyableObject
  {
    public string ParentOwner { get; set; }
    public string ParentTableName { get; set; }
    public string[] ParentColumns { get; set; }
    public string ParentContainerColumn { get; set; }
    public string ChildOwner { get; set; }
    public string ChildTableName { get; set; }
    public string[] ChildColumns { get; set; }

    public ForeignKeyColumn() : base()
    {
    }

    /// <summary>
    /// Single-column form: each column name is wrapped in a one-element array, so ParentColumns and
    /// ChildColumns are never null after this constructor.
    /// </summary>
    public ForeignKeyColumn( string parentOwner, string parentTable, string parentColumn, string parentContainerColumn, string childOwner,
      string childTable, string childColumn ) : this()
    {
      ParentOwner = parentOwner;
      ParentTableName = parentTable;
      ParentColumns = new string[] { parentColumn };
      ParentContainerColumn = parentContainerColumn;
      ChildOwner = childOwner;
      ChildTableName = childTable;
      ChildColumns = new string[] { childColumn };
    }

    /// <summary>
    /// A null column array leaves the matching property null; otherwise the names are copied into a
    /// new array of the same length rather than kept by reference.
    /// </summary>
    public ForeignKeyColumn( string parentOwner, string parentTable, string[] parentColumns, string parentContainerColumn, string childOwner,
      string childTable, string[] childColumns ) : this()
    {
      ParentOwner = parentOwner;
      ParentTableName = parentTable;
      if ( parentColumns != null )
      {
        ParentColumns = new string[parentColumns.Length];
        parentColumns.CopyTo( ParentColumns, 0 );
      }
      ParentContainerColumn = parentContainerColumn;
      ChildOwner = childOwner;
      ChildTableName = childTable;
      if ( childColumns != null )
      {
        ChildColumns = new string[childColumns.Length];
        childColumns.CopyTo( ChildColumns, 0 );
      }
    }

    /// <summary>
    /// Delegates to the array constructor, so the new object gets fresh arrays holding the same
    /// strings; a null other throws NullReferenceException while reading its properties.
    /// </summary>
    public ForeignKeyColumn( ForeignKeyColumn other ) : this( other.ParentOwner, other.ParentTableName, other.ParentColumns,
      other.ParentContainerColumn, other.ChildOwner, other.ChildTableName, other.ChildColumns )
    {
    }

    /// <summary>
    /// Returns a copy built by the copy constructor, typed as ICopyableObject so
    /// ListExtensions.Copy can cast it back.
    /// </summary>
    public ICopyableObject Copy()
    {
      return new ForeignKeyColumn( this );
    }
  }
}
