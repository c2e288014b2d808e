/*
 * Kinds of data operation that IDatabaseObjectProvider.TriggerDataUpdate takes for change
 * notification.
 */
namespace EvriNix.DatabaseFramework {
    public enum CrudOperation {
        Select,
        SelectId,
        SelectAll,
        Insert,
        Delete,
        Update
    } // enum CrudOperation
} // namespace EvriNix.DatabaseFramework
