using System.Collections.Generic;

namespace EvriNix.DatabaseFramework {
    /// <summary>
    /// Interface to abstract data results between the native database and the database framework
    /// </summary>
    public interface IDatabaseResult {
        /// <summary>
        /// Row cursor: call Next to advance, and Reset to return to the start.
        /// </summary>
        int CurrentRow { get; }
        int RowCount { get; }
        List<string> Columns { get; }
        object[] RowData { get; }

        bool Next();
        void Reset();
    } // interface IDatabaseResult
} // namespace EvriNix.DatabaseFramework
