using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace EvriNix.Graphs
{
    /// <summary>
    /// This class implements a generic graph. It provides all the needed methods for adding vertices and edges and provides utility functions for traversing it.
    /// </summary>
    public class Graph<V>
    {
        #region Delegates

        public delegate void VertexAddedEventHandler(object sender, V vertexAdded);

        public delegate void EdgeAddedEventHandler(object sender, Edge<V> edgeAdded);

        #endregion

        #region Events

        /// <summary>
        /// These are public delegate fields, not events, so outside code can overwrite or invoke
        /// them directly.
        /// </summary>
        public VertexAddedEventHandler VertexAdded;

        public EdgeAddedEventHandler EdgeAdded;

        #endregion

        #region Properties

        protected IList<V> Vertices { get; set; }

        protected IList<Edge<V>> Edges { get; set; }

        /// <summary>
        /// Cached result of the cycle check, valid only while _StructureInvalidated is false.
        /// </summary>
        private bool _IsCyclic;
        /// <summary>
        /// Set by every structural change so the next IsCyclic read recomputes instead of returning
        /// a stale value.
        /// </summary>
        private bool _StructureInvalidated;

        public bool IsCyclic 
        {
            get
            {
                if (_StructureInvalidated == true)
                {
                    // Recomputing calls ComputeAllPaths, which can be expensive, so the flag keeps
                    // repeated reads cheap until the graph changes.
                    _IsCyclic = GetIsCyclicInternal();
                    _StructureInvalidated = false;
                }

                return _IsCyclic;
            }
        }

        public int VertexCount
        {
            get { return Vertices != null ? Vertices.Count : 0; }
        }


        public int EdgeCount
        {
            get { return Edges != null ? Edges.Count : 0; }
        }

        /// <summary>
        /// Returns the live internal list, so callers see later additions and can cast and mutate
        /// it.
        /// </summary>
        public IEnumerable<V> GetVertices()
        {
            return Vertices;
        }

        public IEnumerable<Edge<V>> GetEdges()
        {
            return Edges;
        }

        private IEdgeFactory<V> EdgeFactory { get; }

        #endregion

        #region Constructor

        public Graph(IEdgeFactory<V> edgeFactory = null)
        {
            Vertices = new List<V>();
            Edges = new List<Edge<V>>();
            // Starts invalidated so the first IsCyclic read computes a value rather than trusting
            // the default false.
            _StructureInvalidated = true;

            if (edgeFactory == null)
            {
                EdgeFactory = new DefaultEdgeFactory<V>();
            }
            else
            {
                EdgeFactory = edgeFactory;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a vertex to the graph. If the vertex already exists in the graph, it will not be added. Optionally specify another vertex and an edge you'd like to add to it.
        /// </summary>
        /// <param name="vertex">The vertex to add to the graph</param>
        /// <param name="vertexToJoin">Optionally, another vertex to add an edge to</param>
        /// <param name="edge">Optionally, the edge to add using the vertexToJoin</param>
        public void AddVertex(V vertex, V vertexToJoin = default, Edge<V> edge = null)
        {
            // Add the vertex if it does not exits
            if (Vertices.Contains(vertex) == false)
            {
                // Vertex equality uses the list's Contains, so duplicate values by Equals are
                // stored once.
                Vertices.Add(vertex);

                VertexAdded?.Invoke(this, vertex);
            }
            // A default vertexToJoin (null, or e.g. 0 for value types) means no join was asked for.
            if (EqualityComparer<V>.Default.Equals(vertexToJoin, default) == false)
            {
                if (edge == null)
                {
                    AddEdge(vertexToJoin, vertex); // If no edge, just add a default edge
                }
                else
                {
                    // Add a specified edge, re-assigning the source and target vertices
                    edge.Source = vertexToJoin;
                    // The supplied edge is mutated in place; its old endpoints are lost even if
                    // AddEdge later rejects it.
                    edge.Target = vertex;
                    // This overload skips the duplicate check, so the same source/target pair can
                    // end up with two edges.
                    AddEdge(edge);
                }
            }

            // Set even when nothing was added, which only costs a recomputation later.
            _StructureInvalidated = true;
        }
        /// <summary>
        /// Determines if the graph contains a vertex.
        /// </summary>
        /// <param name="vertex">Vertex to check for.</param>
        /// <returns>A boolean determining if the graph contains the vertex.</returns>
        public bool ContainsVertex(V vertex)
        {
            return Vertices.Contains(vertex);
        }

        /// <summary>
        /// Determines if there is an edge between to vertices.
        /// </summary>
        /// <param name="source">Source vertex of the edge to check for.</param>
        /// <param name="target">Target vertex of the edge to check for.</param>
        /// <returns>A boolean determining if the graph contains the edge.</returns>
        public bool ContainsEdge(V source, V target)
        {
            foreach (Edge<V> edge in Edges)
            {
                // Throws if an edge's Source is null, since Equals is called on the stored value.
                if (edge.Source.Equals(source))
                {
                    if (edge.Target.Equals(target))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds an edge to the graph using a specified source and target. Both these vertices already need to exist in the graph.
        /// </summary>
        /// <param name="source">The source vertex of the desired edge.</param>
        /// <param name="target">The target vertex of the desired edge.</param>
        public void AddEdge(V source, V target)
        {
            // Silently ignores null endpoints, unknown vertices and duplicates instead of
            // throwing.
            if (source != null && target != null && // Dont add null vertices
                Vertices.Contains(source) == true && Vertices.Contains(target) == true && // Both vertices need to exist
                this.ContainsEdge(source, target) == false) // If edge already exists, we wont add another one
            {
                // The factory decides the concrete edge type, e.g. StateMachineTransition for a
                // state machine.
                Edge<V> edgeToAdd = this.EdgeFactory.Create(this, source, target);

                Edges.Add(edgeToAdd);

                // Handlers run after the edge is stored, so they already see it in Edges.
                EdgeAdded?.Invoke(this, edgeToAdd);

                _StructureInvalidated = true;
            }
        }

        /// <summary>
        /// Adds an edge to the graph. Edge source and target must already exist in the graph.
        /// </summary>
        /// <param name="edge">Edge to be added to graph.</param>
        public void AddEdge(Edge<V> edge)
        {
            if (edge != null &&
                Vertices.Contains(edge.Source) == true && Vertices.Contains(edge.Target) == true // Both vertices need to exist
                )
            {
                // Unlike AddEdge(source, target), null endpoints and duplicate pairs are not
                // rejected here.
                Edges.Add(edge);

                EdgeAdded?.Invoke(this, edge);

                _StructureInvalidated = true;
            }
        }

        /// <summary>
        /// Removes edge from graph.
        /// </summary>
        /// <param name="edge">Edge to remove from graph.</param>
        public void RemoveEdge(Edge<V> edge)
        {
            // Contains uses reference equality for Edge, so only the exact stored instance can be
            // removed.
            if (Edges.Contains(edge))
            {
                Edges.Remove(edge);
                _StructureInvalidated = true;
            }
            else
            {
                throw new ArgumentException("Edge does not exist");
            }
        }

        /// <summary>
        /// Get all vertices connected to a specific source vertex. This method only returns vertices from source to target. It does not consider vertices which connect back to the source as a target.
        /// </summary>
        /// <param name="source">Vertex to get.</param>
        /// <returns>List of connected vertices downstream from specified source vertex.</returns>
        public IEnumerable<V> GetConnectedVertices(V source, bool includeAsTarget = false)
        {
            // With includeAsTarget false this returns targets of outgoing edges; with true it
            // returns sources of incoming edges, never both.
            List<V> connectedVertices = new List<V>();

            foreach (Edge<V> edge in Edges)
            {
                if (includeAsTarget == false)
                {
                    if (edge.Source.Equals(source))
                    {
                        connectedVertices.Add(edge.Target);
                    }
                }

                if (includeAsTarget == true)
                {
                    // Example: edges A→B and C→B give [A, C] for source B when includeAsTarget is
                    // true.
                    if (edge.Target.Equals(source))
                    {
                        connectedVertices.Add(edge.Source);
                    }
                }
            }

            return connectedVertices;
        }

        /// <summary>
        /// Get the edges connected to a source vertex.
        /// </summary>
        /// <param name="source">The source vertex to use.</param>
        /// <returns>Edges connected to the source vertex.</returns>
        public IEnumerable<Edge<V>> GetConnectedEdges(V source)
        {
            // Only outgoing edges are returned; edges pointing at the vertex are ignored.
            List<Edge<V>> connectedEdges = new List<Edge<V>>();

            foreach (Edge<V> edge in Edges)
            {
                if (edge.Source.Equals(source))
                {
                    connectedEdges.Add(edge);
                }
            }

            return connectedEdges;
        }

        /// <summary>
        /// Get all source vertices in the graph. Source vertices are those which don't have an edge where they act as a target.
        /// </summary>
        /// <returns>A list of all source vertices in the graph. May be empty if no source vertex was found.</returns>
        public IEnumerable<V> GetSourceVertices()
        {
            List<V> sourceVertices = new List<V>();

            foreach (V vertex in Vertices)
            {
                // Source vertex found!
                if (GetConnectedVertices(vertex, true).Count() == 0)
                {
                    sourceVertices.Add(vertex);
                }
            }

            return sourceVertices;
        }

        /// <summary>
        /// Walks edges in both directions, so components are weakly connected: A→B and C→B end up
        /// together.
        /// </summary>
        private void BuildConnectedComponent(V source, Graph<V> connectedComponent, List<V> alreadyIncluded)
        {
            IEnumerable<V> downstreamVertices = GetConnectedVertices(source);
            foreach (V targetVertex in downstreamVertices)
            {
                if (!alreadyIncluded.Contains(targetVertex))
                {
                    connectedComponent.AddVertex(targetVertex);
                    // Marking before recursing stops endless recursion on cycles.
                    alreadyIncluded.Add(targetVertex);
                    BuildConnectedComponent(targetVertex, connectedComponent, alreadyIncluded);
                }
                // The edge is copied even when the target was already included, so back edges
                // inside the component are kept.
                if (!connectedComponent.ContainsEdge(source, targetVertex))
                {
                    connectedComponent.AddEdge(source, targetVertex);
                }
            }

            IEnumerable<V> upstreamVertices = GetConnectedVertices(source, true);
            foreach (V upstreamVertex in upstreamVertices)
            {
                if (!alreadyIncluded.Contains(upstreamVertex))
                {
                    connectedComponent.AddVertex(upstreamVertex);
                    alreadyIncluded.Add(upstreamVertex);
                    BuildConnectedComponent(upstreamVertex, connectedComponent, alreadyIncluded);
                }
                if (!connectedComponent.ContainsEdge(upstreamVertex, source))
                {
                    connectedComponent.AddEdge(upstreamVertex, source);
                }
            }
        }

        /// <summary>
        /// Gets all connected components for this graph.  Each connected component is a subgraph within this graph where each 
        /// vertex of the subgraph is connected via a sequence of edges to every other vertex in the subgraph.
        /// </summary>
        /// <returns>A list of all the connected components within this graph.</returns>
        public IEnumerable<Graph<V>> GetConnectedComponents()
        {
            List<Graph<V>> connectedComponents = new List<Graph<V>>();

            if (Vertices.Count() == 0)
            {
                return connectedComponents;
            }

            if (Vertices.Count() == 1)
            {
                Graph<V> connectedComponent = new Graph<V>();
                // Written straight into the list to skip AddVertex; the single vertex's self-loop,
                // if any, is not copied.
                connectedComponent.Vertices.Add(this.Vertices[0]);
                connectedComponents.Add(connectedComponent);
                return connectedComponents;
            }

            List<V> includedVertices = new List<V>();
            // Every loop pass consumes at least one unincluded vertex, so it ends after at most
            // VertexCount components.
            while (includedVertices.Count() < Vertices.Count())
            {
                Graph<V> connectedComponent = new Graph<V>();
                V firstVertex = Vertices.FirstOrDefault<V>(v => includedVertices.Contains(v) == false);
                // For value types this null check never fires, so a default value would not be
                // detected here.
                if (firstVertex == null)
                {
                    throw new Exception("Ran out of vertices before completing connected component calculation!");
                }
                connectedComponent.AddVertex(firstVertex);
                includedVertices.Add(firstVertex);
                BuildConnectedComponent(firstVertex, connectedComponent, includedVertices);

                connectedComponents.Add(connectedComponent);
            }

            return connectedComponents;
        }

        /// <summary>
        /// Depth first traversal.
        /// </summary>
        /// <param name="start">Optional parameter where the traversal should start off from. If none are given then a source vertex from the set of source vertices will be used.</param>
        /// <returns>The vertices in the order they are visited.</returns>
        public IEnumerable<V> DepthFirstTraversal(V start = default)
        {
            if (Vertices.Count() > 0)
            {
                List<V> startVertices = new();

                // A default start (null, or e.g. 0 for value types) counts as none given.
                if (EqualityComparer<V>.Default.Equals(start, default))
                {
                    // No starting vertex was given to this method,	find source vertics to traverse down that chain
                    startVertices.AddRange(GetSourceVertices());

                    // If none were found, just add the first vertex to the start list
                    if (startVertices.Count() == 0)
                    {
                        // A graph with no source vertex, such as a pure cycle, starts at the first
                        // vertex added.
                        startVertices.Add(this.Vertices[0]);
                    }
                }
                else
                {
                    // If we have a specific start vertex, then just use that
                    startVertices.Add(start);
                }

                HashSet<V> visited = new();
                Stack<V> stack = new();

                foreach (V vertex in startVertices)
                {
                    // Seeds are pushed in order, so the last source vertex is visited first.
                    stack.Push(vertex);
                }

                while (stack.Count != 0)
                {
                    V current = stack.Pop();

                    // A vertex may be pushed several times; this check skips repeats when popped.
                    if (!visited.Contains(current))
                    {
                        visited.Add(current);

                        // Lazy iterator: the graph is read during enumeration, so changing it
                        // mid-walk can throw from the edge loop.
                        yield return current;

                        var connected = GetConnectedVertices(current);
                        // Reversing before pushing makes children pop in edge-insertion order.
                        foreach (V connectedVertex in connected.Reverse()) // reverse visit order
                        {
                            stack.Push(connectedVertex);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Breadth first traversal (BFS).
        /// </summary>
        /// <param name="start">Optional parameter where the traversal should start off from. If none are given then a source vertex from the set of source vertices will be used.</param>
        /// <returns>The vertices in the order they are visited.</returns>
        public IEnumerable<V> BreadthFirstTraversal(V start = default)
        {
            if (Vertices.Count() > 0)
            {
                List<V> startVertices = new();

                if (EqualityComparer<V>.Default.Equals(start, default))
                {
                    // No starting vertex was given to this method,	find source vertics to traverse down that chain
                    startVertices.AddRange(GetSourceVertices());

                    // If none were found, just add the first vertex to the start list
                    if (startVertices.Count() == 0)
                    {
                        startVertices.Add(this.Vertices[0]);
                    }
                }
                else
                {
                    // If we have a specific start vertex, then just use that
                    startVertices.Add(start);
                }

                Queue<V> queue = new();
                HashSet<V> visited = new();

                // Prefill queue with the starting edges
                foreach (V vertex in startVertices)
                {
                    // Marking on enqueue, not dequeue, keeps each vertex in the queue at most
                    // once.
                    visited.Add(vertex);
                    queue.Enqueue(vertex);
                }

                // If the queue if filled, somethings wrong!
                Debug.Assert(queue.Count == startVertices.Count, "Queue fill was not correct");

                while (queue.Count != 0)
                {
                    V current = queue.Dequeue();

                    yield return current;

                    IEnumerable<V> connected = GetConnectedVertices(current);
                    foreach (V vertex in connected)
                    {
                        if (!visited.Contains(vertex))
                        {
                            visited.Add(vertex);
                            queue.Enqueue(vertex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes and returns exhaustive set of all potential paths through graph.
        /// </summary>
        /// <returns>Exhausive set of all possible paths through the graph</returns>
        public IEnumerable<Sequence<V>> ComputeAllPaths()
        {
            List<Sequence<V>> sequences = new List<Sequence<V>>();
            if (this.Vertices.Count() > 0)
            {
                IEnumerable<V> startVertices = GetSourceVertices();
                // With no source vertex, as in a pure cycle, the walk starts at the first vertex.
                if (startVertices == null || startVertices.Count() == 0)
                {
                    startVertices = startVertices.Union(new List<V>() { this.Vertices[0] });
                }

                Queue<V> queue = new Queue<V>();

                // Prefill queue with the starting edges
                foreach (V vertex in startVertices)
                {
                    queue.Enqueue(vertex);
                    // One path per seed; paths are then grown in place or copied as branches
                    // appear.
                    sequences.Add(new Sequence<V>(vertex));
                }

                while (queue.Count != 0)
                {
                    V current = queue.Dequeue();

                    // A path stops growing once its end vertex occurs twice, which bounds the walk
                    // on cyclic graphs. Example: A→B→A yields A,B,A and stops.
                    IEnumerable<Sequence<V>> activeSequences = sequences.Where<Sequence<V>>(seq => seq.End.Equals(current) && seq.CountOf(current) < 2).ToList();

                    // The queue can hold the same vertex many times; revisits with no active path
                    // do nothing.
                    if (activeSequences.Count() > 0)
                    {
                        IEnumerable<V> connectedVertices = GetConnectedVertices(current);

                        // Continue deeper copying / extending the sequences we are at
                        for (int i = 0; i < connectedVertices.Count(); i++)
                        {
                            V connectedVertex = connectedVertices.ElementAt(i);

                            for (int j = 0; j < activeSequences.Count(); j++)
                            {
                                Sequence<V> activeSequence = null;

                                // Each active path is copied for all but the last neighbour and
                                // the original is extended last, so the original is not extended
                                // before it is copied.
                                if (i < (connectedVertices.Count() - 1)) // Copy all but the last one...
                                {
                                    activeSequence = new Sequence<V>(activeSequences.ElementAt(j));
                                    sequences.Add(activeSequence);
                                }
                                else // The last one...just use the base one without copying
                                {
                                    activeSequence = activeSequences.ElementAt(j);
                                }

                                activeSequence.Append(connectedVertex);
                            }

                            // A neighbour is enqueued once per edge, not once per vertex.
                            queue.Enqueue(connectedVertex);
                        }
                    }

                    // A vertex that no path has reached, such as one on a cycle that no source
                    // leads to, seeds a path of its own once the walk so far is done.
                    if (queue.Count == 0)
                    {
                        foreach (V vertex in this.Vertices.Where(v => sequences.Any(seq => seq.Contains(v)) == false).Take(1))
                        {
                            queue.Enqueue(vertex);
                            sequences.Add(new Sequence<V>(vertex));
                        }
                    }
                }
            }

            List<Sequence<V>> sequencesToReturn = new List<Sequence<V>>();
            foreach (var seq in sequences)
            {
                // Contains uses Sequence's Equals, so a path equal to one already kept is dropped.
                if (sequencesToReturn.Contains(seq) == false)
                {
                    sequencesToReturn.Add(seq);
                }
            }

            return sequencesToReturn;
        }

        /// <summary>
        /// A cycle exists when some computed path contains a vertex twice, which ComputeAllPaths
        /// produces on reaching a vertex already in the path.
        /// </summary>
        private bool GetIsCyclicInternal()
        {
            IEnumerable<Sequence<V>> sequences = ComputeAllPaths();
            if (sequences.Count() > 0)
            {
                foreach (var sequence in sequences)
                {
                    if (sequence.HasRepeat()) // Any sequences with a duplicate element means the graph is cyclic
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion
    }
}
