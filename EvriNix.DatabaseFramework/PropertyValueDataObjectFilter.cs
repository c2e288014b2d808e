/*
 * Filters database objects in memory by comparing one property against a value, and also builds
 * the matching WhereClause for a query. The constructor looks up the object provider, the column
 * for the property name and then the property info, throwing SchemaException if the column or
 * property is missing. Filter creates its predicate once and caches it, but the predicate reads
 * PropertyValue and Comparison on each call, so a later SetFilterCondition changes what it
 * matches.
 */
using System;
using System.Text.RegularExpressions;

namespace EvriNix.DatabaseFramework
{
  public class PropertyValueDataObjectFilter : IDataObjectFilter
  {
    private Predicate<object> _filter;
    public Predicate<object> Filter
    {
      get
      {
        // The predicate is built on first access and reused after that.
        return _filter ?? ( _filter = new Predicate<object>( o =>
         {
           // Non-database objects, and objects of any other extended type, never match.
           if ( !( o is IDatabaseObject obj ) || obj.ExtendedTypeInfo != DatabaseObjectType ) return false;
           object objValue = Property.GetValue( obj );

           if ( Property.PropertyType == typeof( bool ) ) objValue = (int)objValue > 0;

           // A null filter value matches only a null property value, whatever the operator; a
           // non-null filter value never matches a null property value except through NotEquals.
           if ( PropertyValue == null && objValue == null ) return true;

           if ( PropertyValue != null )
           {
             if ( Comparison == WhereComparisonOperator.Equals ) return PropertyValue.Equals( objValue );
             if ( Comparison == WhereComparisonOperator.NotEquals ) return !PropertyValue.Equals( objValue );
             // SQL LIKE wildcards become regex: "_" to "." and "%" to ".*", other characters
             // match themselves, and the pattern covers the whole value.
             if ( Comparison == WhereComparisonOperator.Like )
               return objValue != null && Regex.IsMatch( objValue.ToString(),
                                     "^" + Regex.Escape( PropertyValue.ToString() ).Replace( "_", "." ).Replace( "%", ".*" ) + "$" );

             // Ordering operators apply only when both sides are IComparable; for example, a
             // property value of 5 against 3 gives a positive result, so GreaterThan matches. Any
             // other operator falls through to false.
             if ( objValue is IComparable comparable && PropertyValue is IComparable )
             {
               int compareResult = comparable.CompareTo( PropertyValue );
               switch ( Comparison )
               {
                 case WhereComparisonOperator.GreaterThan: return compareResult > 0;
                 case WhereComparisonOperator.GreaterThanOrEqual: return compareResult >= 0;
                 case WhereComparisonOperator.LessThan: return compareResult < 0;
                 case WhereComparisonOperator.LessThanOrEqual: return compareResult <= 0;
                 default: break;
               }
             }
           }
           return false;
         } ) );
      }
    }

    public IDatabase Database { get; }
    public DbTypeInfo DatabaseObjectType { get; }
    public IPropertyInfo Property { get; }
    public ColumnDef Column { get; }
    public WhereComparisonOperator Comparison { get; }
    public IDatabaseObjectProvider<IDatabaseObject> Provider { get; }
    public object PropertyValue { get; set; }

    public void SetFilterCondition( object condition )
    {
      PropertyValue = condition;
    }

    /// <summary>
    /// The clause uses the current PropertyValue as a literal, so call it after SetFilterCondition
    /// if the value has changed.
    /// </summary>
    public WhereClause GetWhereClause()
    {
      return new WhereClause( Column, Comparison, PropertyValue, WhereValueType.Literal );
    }

    public PropertyValueDataObjectFilter( IDatabase database, DbTypeInfo type, string propertyName,
      WhereComparisonOperator comparison = WhereComparisonOperator.Equals, object propertyValue = null )
    {
      Database = database;
      DatabaseObjectType = type;

      // The order is fixed: the provider supplies the table used to find the column, and the
      // column is needed to find the property.
      Provider = Database.GetObjectProvider( DatabaseObjectType );
      Column = Provider.Table.GetColumnByPropertyName( propertyName );

      if ( Column == null ) throw new SchemaException( $"Property {propertyName} not found in table {Provider.Table.Name}" );

      Property = Provider.TableManager.GetProperty( type, Column );
      if ( Property == null ) throw new SchemaException( $"Property {propertyName} not found in table {Provider.Table.Name}" );

      Comparison = comparison;
      PropertyValue = propertyValue;
    }
  }
}
