namespace EvriNix.Graphs
{
    /// <summary>
    /// The factory class used to create state machine transitions (edges)
    /// </summary>
    public class StateMachineTransitionFactory : IEdgeFactory<StateMachineState>
    {
        /// <summary>
        /// Creator method
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public Edge<StateMachineState> Create(Graph<StateMachineState> parent, StateMachineState source, StateMachineState target)
        {
            // Transitions created here have no guard, so CanTransition returns false until
            // TransitionFunction is set.
            return new StateMachineTransition(parent, source, target);
        }
    }
}
