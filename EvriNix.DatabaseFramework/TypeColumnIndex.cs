/*
 * Pairs a DbTypeInfo with a ColumnDef as one immutable value key; it is created only inside this
 * assembly.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    public class TypeColumnIndex
    {
        public DbTypeInfo Type { get; }
        public ColumnDef Column { get; }

        internal TypeColumnIndex(DbTypeInfo type, ColumnDef column)
        {
            Type = type;
            Column = column;
        }

        public override bool Equals(object obj)
        {
            if (obj is TypeColumnIndex)
            {
                var other = obj as TypeColumnIndex;

                // Two indexes are equal when both parts are equal by their own Equals, so separate
                // instances naming the same pair match.
                return Type.Equals(other.Type) && Column.Equals(other.Column);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // XOR of both hashes keeps equal pairs on equal hashes.
            return Type.GetHashCode() ^ Column.GetHashCode();
        }
    }
}
