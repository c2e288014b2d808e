/*
 * Wraps a native result, typed only as object, into an IDatabaseResult.
 */
namespace EvriNix.DatabaseFramework {
    public interface IDatabaseResultFactory {
        IDatabaseResult Create(object objectToCreateFrom);
    } // interface IDatabaseResultFactory
} // namespace EvriNix.DatabaseFramework
