namespace EvriNix.DatabaseFramework.Serialization
{
    /// <summary>
    /// The kinds of serialization a database offers for its objects.
    /// </summary>
    public enum SerializerType
    {
        Xml
    }
}
