/*
 * Thrown by VirtualDatabaseObject when a name is neither "Id" nor one of the property names made
 * from its table's columns.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    public class VirtualPropertyNotFoundException : DatabaseLayerException
    {
        public IVirtualDatabaseObject Object { get; }
        public string PropertyName { get; }

        public VirtualPropertyNotFoundException(IVirtualDatabaseObject obj, string propertyName)
            : base(string.Format("Property {0} not found for object of type {1}", propertyName, obj.ExtendedTypeInfo))
        {
            Object = obj;
            PropertyName = propertyName;
        }
    }
}
