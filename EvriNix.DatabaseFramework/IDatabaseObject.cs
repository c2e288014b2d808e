/*
 * A persisted object as the framework sees it: numeric Id, a DatabaseObjectIndex for key lookup,
 * its type info, owning database and an invalidation flag.
 */
using System;

namespace EvriNix.DatabaseFramework {
    public interface IDatabaseObject {
        int Id { get; set; }
        DatabaseObjectIndex Index { get; set; }
        DbTypeInfo ExtendedTypeInfo { get; set; }
        IDatabase Database { get; set; }
        bool IsInvalidated { get; set; }

        bool MemberwiseEquals(IDatabaseObject other, bool deepCheck = true);
        void LoadChildren();
    } // interface IDatabaseObject
} // namespace EvriNix.DatabaseFramework
