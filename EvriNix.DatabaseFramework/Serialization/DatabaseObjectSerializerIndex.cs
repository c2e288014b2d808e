namespace EvriNix.DatabaseFramework.Serialization
{
    /// <summary>
    /// A composite key made of an object type and a serializer type. Two instances are equal when
    /// both parts are equal, so it can serve as a dictionary key.
    /// </summary>
    public class DatabaseObjectSerializerIndex
    {
        public DbTypeInfo ObjectType { get; }
        public SerializerType SerializerType { get; }

        public DatabaseObjectSerializerIndex(DbTypeInfo objectType, SerializerType serializerType)
        {
            ObjectType = objectType;
            SerializerType = serializerType;
        }

        public override bool Equals(object obj)
        {
            if (obj is DatabaseObjectSerializerIndex)
            {
                var other = obj as DatabaseObjectSerializerIndex;

                return ObjectType.Equals(other.ObjectType) && SerializerType == other.SerializerType;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return ObjectType.GetHashCode() ^ SerializerType.GetHashCode();
        }
    }
}
