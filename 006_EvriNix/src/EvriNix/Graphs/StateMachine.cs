using System.Diagnostics;

namespace EvriNix.Graphs
{
    /// <summary>
    /// Implements a state machine graph. This derived Graph contains a custom edge factory which creates state machine states.  This graph represents all possible paths of states and the transitions allow between them.
    /// </summary>
    public class StateMachine : Graph<StateMachineState>
    {
        #region Constructor

        /// <summary>
        /// Uses the transition factory so AddEdge(source, target) creates StateMachineTransition
        /// edges.
        /// </summary>
        public StateMachine() : base(new StateMachineTransitionFactory())
        {
        }

        #endregion

        #region Methods

        public StateMachineTransition AddTransition(StateMachineState source, StateMachineState target)
        {
            // Compared by reference; in release builds a self-transition is accepted.
            Debug.Assert(source != target, "Source and target state machine states must be unique");

            // The transition is built before the states are added, so it refers to them before
            // they are in the graph.
            StateMachineTransition transition = new StateMachineTransition(this, source, target);

            AddVertex(source);
            AddVertex(target);
            // This overload does not reject duplicates, so repeated calls add parallel
            // transitions.
            AddEdge(transition);

            // Returned so the caller can set TransitionFunction; until then the transition cannot
            // fire.
            return transition;
        }

        #endregion
    }
}
