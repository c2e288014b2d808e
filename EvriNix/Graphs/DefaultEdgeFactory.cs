namespace EvriNix.Graphs
{
    /// <summary>
    /// Default edge factory which creates a standard edge
    /// </summary>
    public class DefaultEdgeFactory<V> : IEdgeFactory<V>
    {
        /// <summary>
        /// Creator a standard edge with the given parent and a source and target
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public Edge<V> Create(Graph<V> parent, V source, V target)
        {
            // Used whenever a graph is built without its own factory, so plain graphs get plain
            // Edge instances from AddEdge(source, target).
            return new Edge<V>(parent, source, target);
        }
    }
}
