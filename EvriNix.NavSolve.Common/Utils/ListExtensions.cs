using System.Collections.Generic;

namespace EvriNix.NavSolve.Common.Utils
{
    /// <summary>
    /// Extension functions for lists.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Counts how often each value occurs, e.g. {"a","b","a"} gives {"a": 2, "b": 1}.
        /// </summary>
        public static Dictionary<string, int> GetUniqueValueCount(this IEnumerable<string> values)
        {
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach (string value in values)
            {
                counts.TryGetValue(value, out int count);
                counts[value] = count + 1;
            }
            return counts;
        }
    }
}
