/*
 * Checks a generic directed graph, two ordered sequence types and a state machine built on the
 * graph. The Diamond helper adds vertices in a fixed order, which the expected traversal orders
 * depend on. Sequence positions are 1-based: PositionsOf returns null and PositionOf returns 0 for
 * an item that is missing. The state machine tests trace which property-changed and edge-added
 * events each move raises.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EvriNix.Graphs;
using Xunit;

namespace NavSolve.Tests.Graphs
{
    public class GraphsTests
    {
        /// <summary>
        /// Two components, A to D with two routes and a lone E to F edge, giving two sources (A and
        /// E) and two sinks (D and F).
        /// </summary>
        private static Graph<string> Diamond()
        {
            // A->B->D, A->C->D, plus a separate E->F.
            var graph = new Graph<string>();
            foreach (string vertex in new[] { "A", "B", "C", "D", "E", "F" })
            {
                graph.AddVertex(vertex);
            }
            graph.AddEdge("A", "B");
            graph.AddEdge("A", "C");
            graph.AddEdge("B", "D");
            graph.AddEdge("C", "D");
            graph.AddEdge("E", "F");
            return graph;
        }

        [Fact]
        public void GraphSearchesPathsAndSequences()
        {
            Graph<string> graph = Diamond();

            // Depth-first order starts with the E component here, then follows A, B, D before
            // backtracking to C.
            Assert.Equal(new[] { "E", "F", "A", "B", "D", "C" }, graph.DepthFirstTraversal());
            // Both sources A and E come first, then B and C reached from A, F from E, and finally
            // D.
            Assert.Equal(new[] { "A", "E", "B", "C", "F", "D" }, graph.BreadthFirstTraversal());
            // Vertex and edge counts per component: A to D holds 4 vertices and 4 edges, and E to
            // F holds 2 and 1.
            Assert.Equal(new[] { (4, 4), (2, 1) }, graph.GetConnectedComponents().Select(c => (c.VertexCount, c.EdgeCount)));
            // One path per route from a source to a sink, sorted so that the order the paths are
            // built in does not matter.
            Assert.Equal(new[] { "A,B,D", "A,C,D", "E,F" }, graph.ComputeAllPaths().Select(p => p.ToString()).OrderBy(s => s));
            Assert.False(graph.IsCyclic);
            // D to B closes the loop B, D, B.
            graph.AddEdge("D", "B");
            Assert.True(graph.IsCyclic);

            var sequence = new Sequence<string>();
            sequence.Append("A");
            sequence.Append("B");
            sequence.Append("A");
            // X takes position 2 and pushes the old second item back, so A, B, A becomes A, X, B,
            // A.
            sequence.Insert("X", 2);
            Assert.Equal(new[] { "A", "X", "B", "A" }, sequence.ToList());
            Assert.Equal(new List<int> { 1, 4 }, sequence.PositionsOf("A"));
            Assert.True(sequence.HasRepeat());
            Assert.Equal(("A", "A", 4), (sequence.Start, sequence.End, sequence.Length));

            var unique = new SequenceUnique<string>(new[] { "a", "b" });
            unique.Append("c");
            // z takes position 1, which makes b the third item.
            unique.Insert("z", 1);
            Assert.Equal("z,a,b,c", unique.ToString());
            Assert.Equal(3, unique.PositionOf("b"));
            Assert.True(unique.IsBefore("a", "c"));
            Assert.True(unique.IsAfter("c", "z"));
        }

        [Fact]
        public void AllPathsAndCyclesReachEveryVertex()
        {
            // A third path into D (E->D); D leads to G and H, and G to H.
            Graph<string> graph = Diamond();
            graph.AddVertex("G");
            graph.AddVertex("H");
            graph.AddEdge("E", "D");
            graph.AddEdge("D", "G");
            graph.AddEdge("D", "H");
            graph.AddEdge("G", "H");
            // Seven source-to-sink paths. From A there are two routes to D, each going on to H
            // directly or via G (four), from E to D there are two more, and E to F is one.
            Assert.Equal(new[] { "A,B,D,G,H", "A,B,D,H", "A,C,D,G,H", "A,C,D,H", "E,D,G,H", "E,D,H", "E,F" }, graph.ComputeAllPaths().Select(p => p.ToString()).OrderBy(s => s));

            // A separate cycle X->Y->X that no source leads to.
            graph.AddVertex("X");
            graph.AddVertex("Y");
            graph.AddEdge("X", "Y");
            graph.AddEdge("Y", "X");
            Assert.True(graph.IsCyclic);
        }

        [Fact]
        public void ValueTypeGraphWithoutJoinOrStart()
        {
            // 0 is a vertex like any other, not a join or a start that was left out.
            var graph = new Graph<int>();
            graph.AddVertex(1);
            graph.AddVertex(0);
            graph.AddVertex(2);
            graph.AddEdge(1, 0);
            graph.AddEdge(0, 2);

            Assert.Equal(2, graph.EdgeCount);
            Assert.Equal(new[] { 1, 0, 2 }, graph.DepthFirstTraversal());
            Assert.Equal(new[] { 1, 0, 2 }, graph.BreadthFirstTraversal());
        }

        [Fact]
        public void SequencesBuiltFromListsJoinAndLoop()
        {
            // A SequenceUnique and a Sequence join into a plain Sequence, in order.
            Sequence<string> joined = new SequenceUnique<string>(new[] { "a", "b" }) + new Sequence<string>("c");
            Assert.Equal(("a,b,c", "a", "c"), (joined.ToString(), joined.Start, joined.End));

            var sequence = new Sequence<string>(new[] { "A", "B" });
            // The increment appends the start again, turning A, B into the loop A, B, A.
            sequence++;
            Assert.Equal(("A,B,A", "A", "A"), (sequence.ToString(), sequence.Start, sequence.End));
        }

        [Fact]
        public void StateMachineMovesAlongTransitions()
        {
            var machine = new StateMachine();
            var first = new StateMachineState(machine);
            var second = new StateMachineState(machine);
            var third = new StateMachineState(machine);
            bool allowThird = false;
            // Set after creation, so this path sets the transition function through the returned
            // edge.
            machine.AddTransition(first, second).TransitionFunction = m => true;
            machine.AddVertex(third);
            machine.AddTransition(second, third, m => allowThird);
            var changed = new List<string>();
            machine.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.False(machine.HasNext);
            machine.CurrentState = first;
            // Setting the state raises three notifications in this order.
            Assert.Equal(new[] { "CurrentState", "HasNext", "HasPrevious" }, changed);
            Assert.True(machine.HasNext);
            Assert.False(machine.HasPrevious);

            Assert.True(machine.Next());
            Assert.Same(second, machine.CurrentState);
            Assert.True(machine.HasPrevious);
            Assert.False(machine.HasNext);
            // The transition to third exists, but its function returns false, so Next fails and
            // the state stays.
            Assert.False(machine.Next());

            allowThird = true;
            Assert.True(machine.Next());
            Assert.Same(third, machine.CurrentState);
            Assert.False(machine.HasNext);

            // Previous walks back the way the machine came, third to second to first, and fails at
            // the first state.
            Assert.True(machine.Previous());
            Assert.True(machine.Previous());
            Assert.Same(first, machine.CurrentState);
            Assert.False(machine.Previous());
            // Five state changes (setting the state, two Next and two Previous calls) at three
            // notifications each gives 15. The failed Next and Previous add none.
            Assert.Equal(15, changed.Count);
        }

        [Theory]
        [InlineData(1, "X,A,B,C", "X", "C")]
        [InlineData(3, "A,B,X,C", "A", "C")]
        public void Sequence_InsertPutsItemAtPosition(int position, string expected, string start, string end)
        {
            var sequence = new Sequence<string>("A");
            sequence.Append("B");
            sequence.Append("C");

            sequence.Insert("X", position);

            Assert.Equal(expected, sequence.ToString());
            Assert.Equal((start, end), (sequence.Start, sequence.End));
        }

        [Fact]
        public void Sequence_PositionsOutsideTheSequenceThrow()
        {
            var sequence = new Sequence<string>(new[] { "A", "B" });

            // The sequence holds positions 1 and 2. Position 3 is out of range for both reading
            // and inserting, and so is position 0.
            Assert.Throws<IndexOutOfRangeException>(() => sequence.ElementAt(3));
            Assert.Throws<IndexOutOfRangeException>(() => sequence.Insert("X", 3));
            Assert.Throws<IndexOutOfRangeException>(() => sequence.Insert("X", 0));
            Assert.Null(sequence.PositionsOf("X"));
            Assert.Equal(0, sequence.CountOf("X"));

            using IEnumerator<string> enumerator = sequence.GetEnumerator();
            Assert.True(enumerator.MoveNext());
            Assert.True(enumerator.MoveNext());
            Assert.False(enumerator.MoveNext());
            // Once MoveNext has returned false, Current throws rather than returning a stale item.
            Assert.Throws<InvalidOperationException>(() => enumerator.Current);
        }

        [Fact]
        public void Sequence_RemoveRenumbersAndKeepsStartAndEnd()
        {
            var sequence = new Sequence<string>("A");
            foreach (string item in new[] { "B", "A", "C" })
            {
                sequence.Append(item);
            }

            // Every A is removed, so A, B, A, C becomes B, C, and Start and Begin both move to B.
            sequence.Remove("A");
            Assert.Equal("B,C", sequence.ToString());
            Assert.Equal(("B", "B", "C"), (sequence.Start, sequence.Begin, sequence.End));

            sequence.Remove("C");
            Assert.Equal(("B", "B"), (sequence.Start, sequence.End));
            sequence.Remove("B");
            Assert.Equal(0, sequence.Length);
            Assert.Null(sequence.End);
            // Removing an item that is not there throws.
            Assert.Throws<ArgumentException>(() => sequence.Remove("B"));
        }

        [Fact]
        public void SequenceUnique_RejectsRepeatsAndMissingItems()
        {
            var unique = new SequenceUnique<string>(new[] { "a", "b" });

            Assert.Throws<SequenceElementNotUniqueException>(() => unique.Append("a"));
            // Insert rejects a repeat just as Append does, and the sequence is left as it was.
            Assert.Throws<SequenceElementNotUniqueException>(() => unique.Insert("b", 1));
            Assert.Throws<SequenceElementNotUniqueException>(() => new SequenceUnique<string>(new[] { "a", "a" }));
            Assert.Equal("a,b", unique.ToString());
            Assert.Equal(0, unique.PositionOf("x"));
            // RelativePosition throws when either item is missing.
            Assert.Throws<ArgumentException>(() => unique.RelativePosition("a", "x"));
        }

        [Fact]
        public void ComputeAllPaths_DropsEqualPaths()
        {
            // Edges added as objects skip the duplicate check, so A->B twice gives two equal paths.
            var graph = new Graph<string>();
            graph.AddVertex("A");
            graph.AddVertex("B");
            graph.AddEdge(new Edge<string>(graph, "A", "B"));
            graph.AddEdge(new Edge<string>(graph, "A", "B"));

            // The two routes produce equal paths, and only one of them is kept.
            Assert.Equal(new[] { "A,B" }, graph.ComputeAllPaths().Select(p => p.ToString()));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StateMachine_AddTransitionRaisesEdgeAddedAndResetsIsCyclic(bool withFunction)
        {
            var machine = new StateMachine();
            var first = new StateMachineState(machine);
            var second = new StateMachineState(machine);
            // The first transition runs one way only, so the machine starts acyclic.
            machine.AddTransition(first, second);
            Assert.False(machine.IsCyclic);
            var added = new List<Edge<StateMachineState>>();
            machine.EdgeAdded += (s, e) => added.Add(e);

            if (withFunction)
            {
                // Both overloads must raise EdgeAdded exactly once and make IsCyclic report the
                // new loop.
                machine.AddTransition(second, first, m => true);
            }
            else
            {
                machine.AddTransition(second, first);
            }

            Assert.Single(added);
            Assert.True(machine.IsCyclic);
        }
    }
}
