/*
 * Wraps an inner exception with a message and keeps the query text it relates to.
 */
using System;

namespace EvriNix.DatabaseFramework
{
  public class QueryException : DatabaseLayerException
  {
    public string Query { get; }

    public QueryException( string query, string message, Exception innerException ) : base( message, innerException )
    {
      Query = query;
    }
  }
}
