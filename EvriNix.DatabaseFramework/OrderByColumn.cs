/*
 * Defines one ORDER BY column, with its name, direction and place in the sort list, plus an
 * internal comparer that orders and matches columns by that place alone.
 */
using System;
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework
{
  public class OrderByColumn : ICopyableObject
  {
    public bool IsAscending { get; }
    public string ColumnName { get; }
    public int OrderPosition { get; }

    public OrderByColumn( bool isAscending, string columnName, int orderPosition ) : base()
    {
      IsAscending = isAscending;
      ColumnName = columnName;
      OrderPosition = orderPosition;
    }

    public OrderByColumn( OrderByColumn other ) : this( other.IsAscending, other.ColumnName, other.OrderPosition )
    {
    }

    public ICopyableObject Copy()
    {
      return new OrderByColumn( this );
    }
  }

  /// <summary>
  /// Columns with the same OrderPosition compare as 0, count as equal and hash alike even when
  /// their names differ; null arguments throw NullReferenceException.
  /// </summary>
  internal class OrderByColumnComparer : IComparer<OrderByColumn>, IEqualityComparer<OrderByColumn>
  {
    public int Compare( OrderByColumn x, OrderByColumn y )
    {
      return x.OrderPosition.CompareTo( y.OrderPosition );
    }

    public bool Equals( OrderByColumn x, OrderByColumn y )
    {
      return x.OrderPosition.Equals( y.OrderPosition );
    }

    public int GetHashCode( OrderByColumn obj )
    {
      return obj.OrderPosition.GetHashCode();
    }
  }
}
