/*
 * Holds the current state of one state type and publishes transitions through Unity events. Every
 * navigation method ends in the MainState setter. That setter returns early when the new state
 * equals the current one; otherwise it fires OnStateChanging with the old and new states, stores
 * the new state, and fires OnStateChanged. Reading MainState falls back to DefaultState and stores
 * it when nothing has been set.
 */
using UnityEngine;
using UnityEngine.Events;

namespace LorbeRel.State
{
    public class StateChangingEvent<State> : UnityEvent<State, State> { }
    public class StateChangedEvent<State> : UnityEvent<State> { }

    public abstract class StateManager
    {
    }

    /// <summary>
    /// 應用程式核心狀態管理
    /// </summary>
    public class StateManager<State> : IStateController<State> where State : BaseState<State>
    {
        private State _mainState;
        public State MainState
        {
            get
            {
                // The first read stores DefaultState in the field without firing either event.
                return _mainState ??= BaseState<State>.DefaultState;
            }
            set
            {
                // Assigning the current state again fires neither event.
                if (_mainState == value) return;
                OnStateChanging.Invoke(_mainState, value);
                _mainState = value;
                OnStateChanged.Invoke(value);
            }
        }

        public StateChangingEvent<State> OnStateChanging = new StateChangingEvent<State>();
        public StateChangedEvent<State> OnStateChanged = new StateChangedEvent<State>();

        /// <summary>
        /// 回到主頁，遊戲重新開始
        /// </summary>
        public void GotoHomeState() => GotoState(BaseState<State>.DefaultState);

        /// <summary>
        /// 前往某狀態
        /// </summary>
        public void GotoState(string stateName) => GotoState(BaseState<State>.GetState(stateName));
        /// <summary>
        /// 前往某狀態
        /// </summary>
        public void GotoState(State state) => MainState = state;
        public bool IsState(State state) => _mainState.IsEquals(state);
        public bool IsState(string stateName) => _mainState.IsEquals(stateName);

        /// <summary>
        /// 前往下一個狀態
        /// </summary>
        public void GotoNextState() => MainState = MainState.Next;

        /// <summary>
        /// 退回上一個狀態
        /// </summary>
        public void GotoPreviousState() => MainState = MainState.Previous;
    }
}
