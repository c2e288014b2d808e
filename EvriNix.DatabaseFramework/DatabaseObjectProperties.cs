/*
 * Reads and writes a database object's public properties by reflection. GetObjectProperties packs
 * each property as a PropertyValue holding its name, current value, declared type and whether it
 * is writable, and can limit the result to schema-mapped properties. SetObjectProperties writes
 * values back by matching names against the object's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace EvriNix.DatabaseFramework
{
    public static class DatabaseObjectProperties
    {
        public static IEnumerable<PropertyValue> GetObjectProperties(IDatabaseObject obj, bool schemaObjectsOnly = true)
        {
            List<PropertyValue> unpacked = new List<PropertyValue>();
            foreach (var property in obj.GetType().GetProperties())
            {
                // When schemaObjectsOnly is false, every public property is taken. Otherwise only
                // properties carrying a SchemaColumnAttribute or SchemaLinkHintAttribute are
                // taken, subclasses of either included, because the checks use is.
                bool includeProperty = !schemaObjectsOnly;
                if (schemaObjectsOnly)
                {
                    foreach (Attribute attrib in property.GetCustomAttributes())
                    {
                        if (attrib is SchemaColumnAttribute)
                        {
                            includeProperty = true;
                            break;
                        }
                        else if (attrib is SchemaLinkHintAttribute)
                        {
                            includeProperty = true;
                            break;
                        }
                    }
                }
                if (includeProperty)
                {
                    // Values are read as this runs, so each included property getter executes once
                    // here. The writable flag is the inverse of
                    // ReflectionHelper.IsReadonlyProperty.
                    unpacked.Add(new PropertyValue(obj.Database, property.Name, property.GetValue(obj), property.PropertyType, !ReflectionHelper.IsReadonlyProperty(property)));
                }
            }
            return unpacked;
        }

        /// <summary>
        /// Stops at the first name with no matching property and returns false; properties set
        /// before that point keep their new values. Properties without a setter are skipped.
        /// </summary>
        public static bool SetObjectProperties(IDatabaseObject obj, IEnumerable<PropertyValue> properties)
        {
            bool retVal = true;
            foreach (var prop in properties)
            {
                // Lookup is by exact property name on the runtime type, so names produced by
                // GetObjectProperties for the same type match.
                var setProperty = obj.GetType().GetProperty(prop.Name);
                if (setProperty != null)
                {
                    if (setProperty.CanWrite)
                        setProperty.SetValue(obj, prop.Value);
                }
                else
                {
                    retVal = false;
                    break;
                }
            }
            return retVal;
        }
    }
}
