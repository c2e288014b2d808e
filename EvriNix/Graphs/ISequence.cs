namespace EvriNix.Graphs
{
    /// <summary>
    /// ISequence represents a strongly typed group of elements.
    /// </summary>
    /// <typeparam name="T">The type of the sequence.</typeparam>
    public interface ISequence<out T>
    {
        /// <summary>
        /// Get the length of the sequence.
        /// </summary>
        int Length
        {
            // Equals the number of valid 1-based positions for ElementAt.
            get;
        }

        /// <summary>
        /// Get the element at a specific position.
        /// </summary>
        /// <param name="position">Position, 1-indexed, to get.</param>
        /// <returns></returns>
        T ElementAt(int position);
    }
}
