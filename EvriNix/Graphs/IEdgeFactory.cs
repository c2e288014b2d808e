namespace EvriNix.Graphs
{
    /// <summary>
    /// Factory pattern for allowing derived graphs to have their own Edge constructs
    /// </summary>
    public interface IEdgeFactory<V>
    {
        /// <summary>
        /// Creator method
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        Edge<V> Create(Graph<V> parent, V source, V target);
    }
}
