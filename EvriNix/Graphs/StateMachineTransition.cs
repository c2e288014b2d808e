/*
 * Edges between states that carry an optional guard delegate; the guard, called with the owning
 * machine, decides whether the machine may follow the edge.
 */
namespace EvriNix.Graphs
{
    /// <summary>
    /// Class implementing a state machine transition.  That is an edge between two states.
    /// </summary>
    public class StateMachineTransition : Edge<StateMachineState>
    {
        public StateMachineTransitionFunction? TransitionFunction { get; set; }

        #region Constructor

        public StateMachineTransition(Graph<StateMachineState> parent, StateMachineState source, StateMachineState target) : base(parent, source, target)
        {
        }

        public StateMachineTransition(Graph<StateMachineState> parent, StateMachineState source, StateMachineState target, StateMachineTransitionFunction transitionFunction) 
            : base(parent, source, target)
        {
            TransitionFunction = transitionFunction;
        }

        #endregion

        #region Public Methods

        public virtual bool CanTransition()
        {
            // This is false when no function is set, so a transition made without one never fires
            // until TransitionFunction is assigned; a parent that is not a StateMachine reaches
            // the guard as null.
            return TransitionFunction != null && TransitionFunction(Parent as StateMachine);
        }

        #endregion
    }
}
