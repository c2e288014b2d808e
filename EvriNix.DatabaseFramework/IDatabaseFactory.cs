namespace EvriNix.DatabaseFramework {
    /// <summary>
    /// Builds an IDatabase on top of an already open connection.
    /// </summary>
    public interface IDatabaseFactory {
        IDatabase Create(IDatabaseConnection connection);
    } // interface IDatabaseFactory
} // namespace EvriNix.DatabaseFramework
