/*
 * Guard signature: given the machine, it returns whether to move.
 */
namespace EvriNix.Graphs
{
    public delegate bool StateMachineTransitionFunction(StateMachine machine);
}
