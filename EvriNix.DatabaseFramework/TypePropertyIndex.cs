/*
 * Pairs a System.Type with a PropertyInfo as an internal value key.
 */
using System;
using System.Reflection;

namespace EvriNix.DatabaseFramework
{
    internal class TypePropertyIndex
    {
        private Type _Type;
        private PropertyInfo _Property;

        internal TypePropertyIndex(Type type, PropertyInfo property)
        {
            _Type = type;
            _Property = property;
        }

        public override bool Equals(object obj)
        {
            if (obj is TypePropertyIndex)
            {
                var other = obj as TypePropertyIndex;

                // Both the type and the property must match, so one PropertyInfo seen under two
                // types gives two distinct keys.
                return _Type.Equals(other._Type) && _Property.Equals(other._Property);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Combining the hashes with XOR keeps equal pairs on equal hashes.
            return _Type.GetHashCode() ^ _Property.GetHashCode();
        }
    }
}
