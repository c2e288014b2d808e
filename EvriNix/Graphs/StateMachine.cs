/*
 * A state machine built on the graph: states are vertices, guarded transitions are edges, and
 * CurrentState marks the active state. Next follows the first outgoing transition whose guard
 * passes and pushes the state it leaves onto PreviousStates, and Previous pops that stack back.
 * Every change to CurrentState, whether by Next, by Previous or by direct assignment, goes through
 * the setter, which raises notices for CurrentState, HasNext and HasPrevious. AddTransition builds
 * the transitions and adds their states as vertices.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace EvriNix.Graphs
{
    /// <summary>
    /// Implements a state machine graph. This derived Graph contains a custom edge factory which creates state machine states.  This graph represents all possible paths of states and the transitions allow between them.
    /// CurrentState moves along transitions. States left by Next are kept on a stack for Previous.
    /// </summary>
    public partial class StateMachine : Graph<StateMachineState>, INotifyPropertyChanged
    {
        private StateMachineState _CurrentState;
        public StateMachineState CurrentState
        {
            get
            {
                return _CurrentState;
            }
            set
            {
                // The old value is captured before the assignment so OnStateTransition sees both
                // states; assigning CurrentState directly does not touch PreviousStates.
                StateMachineState old = _CurrentState;
                _CurrentState = value;
                OnStateTransition(old, _CurrentState);
            }
        }

        #region Constructor

        public StateMachine()
            : base(new StateMachineTransitionFactory())
        {
            this.PreviousStates = new Stack<StateMachineState>();
        }

        public StateMachine(IEdgeFactory<StateMachineState> edgeFactory)
            : base(edgeFactory)
        {
            this.PreviousStates = new Stack<StateMachineState>();
        }

        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void NotifyModelChanged()
        {
            NotifyPropertyChanged("CurrentState");
            NotifyPropertyChanged("HasNext");
            NotifyPropertyChanged("HasPrevious");
        }

        /// <summary>
        /// An override can react to a move, but it must call base to keep the property change
        /// notices.
        /// </summary>
        protected virtual void OnStateTransition(StateMachineState previous, StateMachineState current)
        {
            this.NotifyModelChanged();
        }

        #endregion

        #region Methods

        public bool Next()
        {
            if (CurrentState is null)
            {
                return false;
            }
            // Edges come back in the order they were added, so if two guards pass, the transition
            // added first wins.
            foreach (StateMachineTransition transition in CurrentState.PossibleTransitions)
            {
                if (transition != null && transition.CanTransition())
                {
                    // The state is pushed before the assignment so Previous can return to it, and
                    // the setter then raises the notices.
                    PreviousStates.Push(CurrentState);
                    this.CurrentState = transition.Target;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if theres a next state possible to transition to
        /// </summary>
        public bool HasNext
        {
            get
            {
                if (CurrentState is null)
                {
                    return false;
                }
                foreach (StateMachineTransition transition in this.CurrentState.PossibleTransitions)
                {
                    if (transition != null && transition.CanTransition())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        protected Stack<StateMachineState> PreviousStates { get; }

        public bool HasPrevious
        {
            get { return PreviousStates.Count() > 0; }
        }

        public bool Previous()
        {
            if (PreviousStates.Count() > 0)
            {
                // Going back pushes nothing, so after Next, Previous, Next from A to B the stack
                // holds only A.
                this.CurrentState = PreviousStates.Pop();
                return true;
            }
            return false;
        }

        public StateMachineTransition AddTransition(StateMachineState source, StateMachineState target)
        {
            // This check runs only in debug builds, and it compares references because
            // StateMachineState does not overload ==.
            Debug.Assert(source != target, "Source and target state machine states must be unique");

            // The returned transition has no guard yet, so Next never follows it until its
            // TransitionFunction is set.
            StateMachineTransition transition = new StateMachineTransition(this, source, target);

            // AddVertex skips states already present, so chaining A to B and then B to C adds B
            // once.
            AddVertex(source);
            AddVertex(target);
            AddEdge(transition);

            return transition;
        }

        public void AddTransition(StateMachineState source, StateMachineState target, StateMachineTransitionFunction transitionFunction)
        {
            // Unlike the overload above, this one adds no states: if either state is not already a
            // vertex, nothing is added and no error is raised.
            if (source != null && target != null && this.Vertices.Contains(source) && this.Vertices.Contains(target))
            {
                AddEdge(new StateMachineTransition(this, source, target, transitionFunction));
            }
        }

        #endregion
    }
}
