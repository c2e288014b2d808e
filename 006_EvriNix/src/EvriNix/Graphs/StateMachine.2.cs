using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EvriNix.Graphs
{

  /// <summary>
  /// A graph of states whose CurrentState moves along transitions. States left by Next are kept on
  /// a stack for Previous.
  /// </summary>
  public class StateMachine : Graph<StateMachineState>, INotifyPropertyChanged
  {

    private StateMachineState _CurrentState;
    public StateMachineState CurrentState
    {
      get
      {
        return _CurrentState;
      }
      // Notifies after the field is updated, on every assignment, even when the value is
      // unchanged.
      set
      {
        StateMachineState old = _CurrentState;
        _CurrentState = value;
        OnStateTransition(old, _CurrentState);
      }
    }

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

    #region PropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;

    protected void NotifyPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// HasNext and HasPrevious depend on the current state and the stack, so they are raised
    /// together with CurrentState.
    /// </summary>
    public virtual void NotifyModelChanged()
    {
      NotifyPropertyChanged("CurrentState");
      NotifyPropertyChanged("HasNext");
      NotifyPropertyChanged("HasPrevious");
    }

    protected virtual void OnStateTransition(StateMachineState previous, StateMachineState current)
    {
      this.NotifyModelChanged();
    }

    #endregion

    public bool Next()
    {
      if (CurrentState is null)
      {
        return false;
      }
      // The first transition in PossibleTransitions order whose CanTransition is true is taken.
      foreach (StateMachineTransition transition in CurrentState.PossibleTransitions)
      {
        if (transition.CanTransition())
        {
          StateMachineState previous = CurrentState;
          // Pushed before the state changes because the setter raises notifications, and
          // HasPrevious must already count this entry when handlers read it.
          PreviousStates.Push(previous);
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
          if (transition.CanTransition())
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
        // Pops without pushing, so the state being left isn't recorded. Setting CurrentState
        // directly leaves the stack untouched.
        this.CurrentState = PreviousStates.Pop();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Does nothing, without error, when either state is null or not already a vertex of this
    /// graph.
    /// </summary>
    public void AddTransition(StateMachineState source, StateMachineState target, StateMachineTransitionFunction transitionFunction)
    {
      if (source != null && target != null && this.Vertices.Contains(source) && this.Vertices.Contains(target))
      {
        this.Edges.Add(new StateMachineTransition(this, source, target, transitionFunction));
      }
    }

  }

}
