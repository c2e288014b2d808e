/*
 * Adapts a reflected property to IPropertyInfo by pairing it with its column definition and an
 * extended type, and routes reads and writes through ReflectionHelper.
 */
using System;

namespace EvriNix.DatabaseFramework
{
  public class ReflectedPropertyInfo : IPropertyInfo
  {
    public ColumnDef Column { get; }
    public DbTypeInfo ExtendedPropertyType { get; }
    protected System.Reflection.PropertyInfo Property { get; }
    public string Name => Property.Name;
    public object Raw => Property;

    /// <summary>
    /// This overload takes the extended type from the property's declared type; the other takes it
    /// as given.
    /// </summary>
    public ReflectedPropertyInfo( ColumnDef column, System.Reflection.PropertyInfo property )
    {
      Column = column;
      Property = property;
      ExtendedPropertyType = new DbTypeInfo( property.PropertyType );
    }

    public ReflectedPropertyInfo( ColumnDef column, System.Reflection.PropertyInfo property, DbTypeInfo extendedPropertyType )
    {
      Column = column;
      Property = property;
      ExtendedPropertyType = extendedPropertyType;
    }

    public void SetValue( object obj, object columnData )
    {
      ReflectionHelper.SetPropertyValue( obj, Property, columnData );
    }

    /// <summary>
    /// With idAsInt on a database object, a numeric column whose property type is a database object
    /// yields the referenced object's Id, or 0 when the reference is null; every other case returns
    /// the raw property value.
    /// </summary>
    public object GetValue( object obj, bool idAsInt = false )
    {
      if ( idAsInt && obj is IDatabaseObject )
      {
        if ( Column.DataType == SchemaDataType.Numeric && ReflectionHelper.TypeImplements( PropertyType, typeof( IDatabaseObject ) ) )
        {
          var value = ReflectionHelper.GetPropertyValue( obj as IDatabaseObject, Property );
          if ( value != null ) return ( value as IDatabaseObject ).Id;
          else return 0;
        }
        else
        {
          return ReflectionHelper.GetPropertyValue( obj, Property );
        }
      }
      else
      {
        return ReflectionHelper.GetPropertyValue( obj, Property );
      }
    }

    public Type PropertyType => Property.PropertyType;
  }
}
