namespace EvriNix.DatabaseFramework {
    /// <summary>
    /// Objects with a position among siblings; see GetNextOrdinal on the provider.
    /// </summary>
    public interface IOrderedDatabaseObject : IDatabaseObject {
        int Ordinal { get; set; }
    } // interface IOrderedDatabaseObject
} // namespace EvriNix.DatabaseFramework
