using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
  /// <summary>
  /// Provides a static listing of extension functions for interacting with <see cref="List{T}"/> objects
  /// </summary>
  public static class ListExtensions
  {
    /// <summary>
    /// Attempts to make a copy of a provided <see cref="List{T}"/> object
    /// </summary>
    /// <typeparam name="T">Generic type. Must implement <see cref="ICopyableObject"/></typeparam>
    /// <param name="listToCopy"><see cref="List{T}"/> of items to be copied as a new <see cref="List{T}"/></param>
    /// <returns>New <see cref="List{T}"/> with all items contained copied</returns>
    public static List<T> Copy<T>( this List<T> listToCopy ) where T : class, ICopyableObject
    {
      var returnList = new List<T>();
      foreach ( var item in listToCopy )
      {
        // Each item is copied through its own Copy; "as T" yields null if Copy returns a different
        // type.
        returnList.Add( item.Copy() as T );
      }
      return returnList;
    }

    /// <summary>
    /// Attempts to make a copy of a provided <see cref="IEnumerable{T}"/> object
    /// </summary>
    /// <inheritdoc cref="Copy{T}(List{T})"/>
    /// <param name="listToCopy"><see cref="IEnumerable{T}"/> object containing one or more items, to be copied into a new <see cref="List{T}"/></param>
    public static List<T> Copy<T>( this IEnumerable<T> listToCopy ) where T : class, ICopyableObject
    {
      // Same as the List overload, for any sequence; enumeration order is kept.
      var returnList = new List<T>();
      foreach ( var item in listToCopy )
      {
        returnList.Add( item.Copy() as T );
      }
      return returnList;
    }

    /// <summary>
    /// Extension function to concatenate all strings contained within a provided list
    /// </summary>
    /// <param name="list">List of strings to be concatenated together</param>
    /// <param name="delimiter">Delimiter that will be inserted between all items of the list (e.g. comma-separated values)</param>
    /// <returns>A single delimiter-separated string containing all elements of the provided list</returns>
    public static string ConcatenateAll( this List<string> list, string delimiter )
    {
      // An empty list gives an empty string.
      string returnString = string.Empty;

      // Loop is being used intentionally rather than a range function
      for ( int i = 0; i < list.Count(); i++ )
      {
        // The delimiter goes only between items, so ["a","b"] with "," gives "a,b".
        if ( i > 0 ) returnString += delimiter;
        returnString += list[i];
      }

      return returnString;
    }

    /// <summary>
    /// Returns all <see cref="IDatabaseObject"/> from a <see cref="IEnumerable{IDatabaseObject}"/> that are matched by
    /// a provided <see cref="IDataObjectFilter"/> definition
    /// </summary>
    public static IEnumerable<IDatabaseObject> Filter( this IEnumerable<IDatabaseObject> list, IDataObjectFilter filter )
    {
      // Null list or filter gives null, not an empty sequence.
      if ( list == null || filter == null ) return null;
      // Filtering is deferred and runs only when the result is enumerated.
      return list.Where( obj => filter.Filter( obj ) );
    }
  }
}
