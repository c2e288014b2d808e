/*
 * Holds an ORDER BY specification: a default flag and the columns to sort by.
 */
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework
{
  public class OrderByClause : ICopyableObject
  {
    public bool IsDefault { get; }
    public IEnumerable<OrderByColumn> Columns { get; }

    public OrderByClause( bool isDefault, IEnumerable<OrderByColumn> columns ) : base()
    {
      IsDefault = isDefault;
      Columns = columns;
    }

    /// <summary>
    /// Copies every OrderByColumn into a new list through ListExtensions.Copy; a null Columns makes
    /// the copy throw.
    /// </summary>
    public OrderByClause( OrderByClause other ) : this( other.IsDefault, other.Columns.Copy() )
    {
    }

    public ICopyableObject Copy()
    {
      return new OrderByClause( this );
    }
  }
}
