/*
 * Declares navigation over states of a BaseState-derived type, either by instance or by name, plus
 * moves to home, next and previous state.
 */
using UnityEngine;

namespace LorbeRel.State
{
    public interface IStateController<State> where State : BaseState<State>
    {
        State MainState { get; }

        void GotoHomeState();

        void GotoState(State state);

        void GotoState(string stateName);

        bool IsState(State state);

        bool IsState(string stateName);

        void GotoNextState();

        void GotoPreviousState();
    }
}
