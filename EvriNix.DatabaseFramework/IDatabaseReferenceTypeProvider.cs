/*
 * Adds a base-data sequence and an IsHardcoded flag to the provider interface, keeping T
 * covariant.
 */
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework {
    public interface IDatabaseReferenceTypeProvider<out T> : IDatabaseObjectProvider<T> where T : IDatabaseReferenceType {
        bool IsHardcoded { get; }

        IEnumerable<T> GetBaseData();
    } // interface IDatabaseReferenceTypeProvider<out T>
} // namespace EvriNix.DatabaseFramework
