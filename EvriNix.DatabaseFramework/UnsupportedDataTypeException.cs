/*
 * Reports a property whose type can't be mapped, either as a column value or as a child reference.
 * The asColumnValue flag picks which of the two appears in the message.
 */
using System;
using System.Reflection;

namespace EvriNix.DatabaseFramework
{
    public class UnsupportedDataTypeException : DatabaseLayerException
    {
        public Type UnsupportedType { get; }
        public string GenericTypeArgument { get; }
        public PropertyInfo Property { get; }
        public bool AsColumnValue { get; }

        public UnsupportedDataTypeException(PropertyInfo property, bool asColumnValue)
            : base(string.Format("Property {0} has unsupported data type ({1}) for {2}", property.Name, property.PropertyType.Name, asColumnValue ? "column value" : "child reference"))
        {
            Property = property;
            UnsupportedType = property.PropertyType;
            AsColumnValue = asColumnValue;
        }

        /// <summary>
        /// Used when the problem is a generic type argument. UnsupportedType still holds the
        /// property's own declared type, and the argument is kept as text in GenericTypeArgument.
        /// The first constructor leaves GenericTypeArgument null.
        /// </summary>
        public UnsupportedDataTypeException(PropertyInfo property, string genericTypeArgument, bool asColumnValue)
            : base(string.Format("Property {0} contains a generic type argument ({1}) which is unsupported for {2}", property.Name, genericTypeArgument, asColumnValue ? "column value" : "child reference"))
        {
            Property = property;
            UnsupportedType = property.PropertyType;
            GenericTypeArgument = genericTypeArgument;
            AsColumnValue = asColumnValue;
        }
    }
}
