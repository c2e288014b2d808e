/*
 * Builds and edits the collections a database hands back, with an optional preferred list type
 * that matches the preferredReturnListType parameter of IDatabase.GetAll.
 */
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework {
    public interface IDatabaseListFactory : ICopyableObject {
        IDatabase Database { get; set; }

        IEnumerable<T> Create<T>(System.Type preferredListType = null);

        IEnumerable<T> CreateFrom<T>(IEnumerable<T> listFrom, System.Type preferredListType);
        void AddToList<T>(IEnumerable<T> list, T item);
        void RemoveFromList<T>(IEnumerable<T> list, T item);
    } // interface IDatabaseListFactory
} // namespace EvriNix.DatabaseFramework
