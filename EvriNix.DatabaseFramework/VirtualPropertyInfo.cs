/*
 * Presents one column of a VirtualDatabaseObject as a property. Reads and writes go through the
 * IVirtualDatabaseObject name lookup, not reflection. Objects of any other kind cause an
 * InvalidSchemaObjectException.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    public class VirtualPropertyInfo : IPropertyInfo
    {
        /// <summary>
        /// The column associated with this property.  Dictates size and type information.
        /// </summary>
        public ColumnDef Column { get; }

        public DbTypeInfo ExtendedPropertyType { get; }

        public Type PropertyType
        {
            get
            {
                // For a numeric foreign key column, VirtualDatabaseObject.GetColumnType can give
                // the parent provider's extended type here in place of int.
                return ExtendedPropertyType.DataType;
            }
        }

        public string Name { get; }

        public object Raw
        {
            get
            {
                // There is no reflected member behind a virtual property, so this is always null.
                return null;
            }
        }

        public VirtualPropertyInfo(ColumnDef column, string propertyName, DbTypeInfo extendedPropertyType)
        {
            Column = column;
            Name = propertyName;
            ExtendedPropertyType = extendedPropertyType;
        }

        public void SetValue(object obj, object columnData)
        {
            if (obj is IVirtualDatabaseObject)
            {
                (obj as IVirtualDatabaseObject).SetPropertyValue(Name, columnData);
            }
            else
            {
                // Passing "Id" as the name sets the object's Id, because SetPropertyValue parses
                // that name to an int.
                throw new InvalidSchemaObjectException(string.Format("Expecting IVirtualDatabaseObject, got {0}", obj.GetType()));
            }
        }

        public object GetValue(object obj, bool idAsInt=false)
        {
            if (obj is IVirtualDatabaseObject)
            {
                var virtualObj = obj as IVirtualDatabaseObject;

                // Only a numeric column whose property type implements IDatabaseObject is changed.
                // Such a column holds a parent object, and the caller wants its key.
                if (idAsInt)
                {
                    // If we're a numeric type and we reference a database object, then we 
                    // should return the id based on the object instead.
                    if ( (Column.DataType == SchemaDataType.Numeric) && (ReflectionHelper.TypeImplements(PropertyType, typeof(IDatabaseObject)) ) )
                    {
                        object columnValue = virtualObj.GetPropertyValue(Name);

                        if (columnValue is IDatabaseObject)
                        {
                            return (columnValue as IDatabaseObject).Id;
                        }
                        else
                        {
                            // A stored value that isn't an IDatabaseObject, such as null, comes
                            // back as 0.
                            return 0;
                        }
                    }
                    else
                    {
                        return virtualObj.GetPropertyValue(Name);
                    }
                }
                else
                {
                    return virtualObj.GetPropertyValue(Name);
                }
            }
            else
            {
                throw new InvalidSchemaObjectException(string.Format("Expecting IVirtualDatabaseObject, got {0}", obj.GetType()));
            }
        }
    }
}
