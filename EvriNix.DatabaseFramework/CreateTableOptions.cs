namespace EvriNix.DatabaseFramework {
    /// <summary>
    /// Flags-style values on a uint base, so options can be combined with bitwise OR; None is zero.
    /// </summary>
    public enum CreateTableOptions : uint {
        None = 0x00000000,
        Temporary = 0x00000001,
    } // enum CreateTableOptions
} // namespace EvriNix.DatabaseFramework
