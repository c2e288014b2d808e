/*
 * A state is a vertex that holds its owning machine and asks it for the edges and target states
 * leading out of it. Matching uses Equals on edge sources, which for this class compares
 * references.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.Graphs
{
    /// <summary>
    /// Class representing a sequence of states as a state machine.  Only one state is considered "active" at any given time.
    /// </summary>
    public class StateMachineState
    {
        #region Properties

        public StateMachine Parent { get; }

        public IEnumerable<StateMachineTransition> PossibleTransitions
        {
            get
            {
                IEnumerable<Edge<StateMachineState>> connectedEdges = Parent.GetConnectedEdges(this);

                IList<StateMachineTransition> possibleTransitions = new List<StateMachineTransition>();

                if (connectedEdges != null && connectedEdges.Count() > 0)
                {
                    foreach (Edge<StateMachineState> edge in connectedEdges)
                    {
                        // An edge not built as a StateMachineTransition becomes null here, which
                        // is why Next and HasNext skip null entries.
                        possibleTransitions.Add(edge as StateMachineTransition);
                    }
                }

                return possibleTransitions;
            }
        }

        #endregion

        #region Constructor

        public StateMachineState(StateMachine parent)
        {
            Parent = parent;
        }

        #endregion

        #region Methods

        public IEnumerable<StateMachineState> PossibleNextStates()
        {
            // Returns the targets of outgoing edges in the order the edges were added, without
            // checking any guard.
            return Parent.GetConnectedVertices(this);
        }

        #endregion
    }
}
