namespace EvriNix.DatabaseFramework {
    /// <summary>
    /// Copy returns the interface type, so callers must cast back to the concrete type.
    /// </summary>
    public interface ICopyableObject {
        ICopyableObject Copy();
    } // interface ICopyableObject
} // namespace EvriNix.DatabaseFramework
