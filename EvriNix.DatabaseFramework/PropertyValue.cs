/*
 * Describes one named property value for display or editing: the value, its type, whether it may
 * be changed, and the values it may take.
 */
using System;
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework
{
  public class PropertyValue
  {
    public IDatabase Database { get; }
    public string Name { get; set; }
    public object Value { get; set; }
    public Type DataType { get; set; }
    public bool IsModifiable { get; set; }
    public IEnumerable<object> AvailableValues { get; set; }

    /// <summary>
    /// This constructor leaves Database and AvailableValues null.
    /// </summary>
    public PropertyValue()
    {
      Name = string.Empty;
      Value = null;
      DataType = null;
      IsModifiable = false;
    }

    public PropertyValue( IDatabase database, string name, object value, Type dataType, bool modifiable )
    {
      Database = database;
      Name = name;
      Value = value;
      DataType = dataType;

      // AvailableValues is chosen in order: true and false for bool, then the reference value's
      // own list, then all objects of the type from the database when the value is null, else an
      // empty list.
      if ( DataType == typeof( bool ) )
      {
        AvailableValues = new List<object>() { true, false };
      }
      else if ( Value is IDatabaseReferenceType )
      {
        AvailableValues = ( Value as IDatabaseReferenceType ).GetAvailableValues();
      }
      else if ( Value == null && ReflectionHelper.TypeImplements( DataType, typeof( IDatabaseReferenceType ) ) )
      {
        // This branch needs a non-null Database, because it asks for the type's object provider.
        AvailableValues = Database.GetObjectProvider( new DbTypeInfo( DataType ) ).GetAll();
      }
      else
      {
        AvailableValues = new List<object>();
      }

      IsModifiable = modifiable;
    }
  }
}
