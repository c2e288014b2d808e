namespace EvriNix.Graphs
{
    /// <summary>
    /// Class for edges of graphs.  This class is used to connect source and target vertices.
    /// </summary>
    public class Edge<V>
    {
        #region Properties

        /// <summary>
        /// A way to get back to the parent graph from any edge in a graph
        /// </summary>
        public Graph<V> Parent { get; }

        /// <summary>
        /// Source vertex on an edge
        /// </summary>
        public V Source { get; set; }

        /// <summary>
        /// Target vertex on an edge
        /// </summary>
        public V Target { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Defines the startpoint of the edge. The source vertex that must already be contained in the graph.
        /// </summary>
        /// <param name="parent">Parent graph referencing this edge</param>
        /// <param name="source">Source vertex</param>
        /// <param name="target">Target vertex</param>
        public Edge(Graph<V> parent, V source, V target)
        {
            // The parent is fixed at construction, while Source and Target stay settable because
            // AddVertex reassigns them on a caller-supplied edge.
            Parent = parent;
            // Nothing here checks that source or target are in the parent graph; Graph.AddEdge
            // performs that check before storing the edge.
            Source = source;
            Target = target;
        }

        #endregion
    }
}
