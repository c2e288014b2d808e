namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// A base ITemporaryDatabaseObject implementation to make it easier to implement
    /// derived classes of ITemporaryDatabaseObject in DatabaseFramework.dll
    /// </summary>
    public abstract class BaseTemporaryDatabaseObject : BaseDatabaseObject, ITemporaryDatabaseObject
    {
        /// <summary>
        /// Stored as a column so temporary records can be found and purged by their provider.
        /// </summary>
        [SchemaColumn]
        [System.Xml.Serialization.XmlIgnore]
        public bool IsTemporary { get; set; }
    }
}
