/*
 * Keeps a case-insensitive, name-keyed registry of states and an ordered flow for stepping between
 * them. The fields are static on a generic class, so each concrete State type has its own
 * registry, flow and default. Registering a state drops the cached flow. The StateFlow getter then
 * rebuilds it from states with a non-negative StateOrder, sorted by that order. SetStateFlow
 * imposes an explicit order and rewrites StateOrder so later rebuilds agree.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

namespace LorbeRel.State
{
    [Serializable]
    public abstract class BaseState<State> : BaseState where State : BaseState
    {
        /// <summary>
        /// Null means stale; the next StateFlow read rebuilds it.
        /// </summary>
        private static List<State> _stateFlow = null;
        protected static State _defaultState = null;
        protected static Dictionary<string, State> _allStates = new Dictionary<string, State>(StringComparer.OrdinalIgnoreCase);
        public static Dictionary<string, State> AllStates
        {
            get
            {
                return _allStates;
            }
        }

        
        public static State DefaultState
        {
            get
            {
                // Once found, the default is cached. Otherwise the lowest non-negative StateOrder
                // wins: orders 2, 0, 5 and -1 pick the state with order 0. It is null if no state
                // qualifies.
                return _defaultState ?? (_defaultState = _allStates.Values.Where(s => s.StateOrder > -1).OrderBy(s => s.StateOrder).ToList().FirstOrDefault());
            }
        }

        public static List<State> StateFlow
        {
            get
            {
                return _stateFlow ?? ValidateStateFlow();
            }
            set
            {
                _stateFlow = value;
                int index = 0;
                // IndexInFlow follows list position, which Next and Previous rely on.
                _stateFlow.ForEach(s => s.IndexInFlow = index++);
            }
        }

        public static void SetStateFlow(params State[] states)
        {
            if (states != null)
            {
                // Every order is reset to -1 first, so states left out drop out of any rebuilt
                // flow. The cached default is dropped too, so the new flow's first state is home.
                _allStates.Values.ToList().ForEach(s => s.StateOrder = -1);
                _defaultState = null;
                StateFlow = states.ToList();
                int count = 0;
                // Orders now match positions, so SetStateFlow(c, a) gives c order 0 and a order 1.
                StateFlow.ToList().ForEach(s => s.StateOrder = count++);
            }
        }

        public static int GetIndexInFlow(State state)
        {
            // The state is looked up by name, so the registered instance is what counts; IndexOf
            // gives -1 if it isn't in the flow.
            return StateFlow?.IndexOf(GetState(state.StateName)) ?? -1;
        }

       public static State GetStateInFlow(int index)
        {
            // An out-of-range index returns null instead of throwing.
            return index >= StateFlow.Count || index < 0 ? default(State) : StateFlow[index];
        }

        private static List<State> ValidateStateFlow()
        {
            StateFlow = _allStates.Values.Where(s => s.StateOrder > -1).OrderBy(s => s.StateOrder).ToList();
            return _stateFlow;
        }

        public bool IsLast()
        {
            return StateFlow.Count != 0 && StateFlow.Last() == this;
        }

        public bool IsFirst()
        {
            return StateFlow.Count != 0 && StateFlow.First() == this;
        }

        public State Next
        {
            get
            {
               // After the last state, the flow wraps around to DefaultState.
               return IsLast() ? DefaultState : GetStateInFlow(IndexInFlow + 1);
            }
        }

        public State Previous
        {
            get
            {
               // The first state has no predecessor, so it returns its own registered instance.
               return IsFirst() ? GetState(StateName) : GetStateInFlow(IndexInFlow - 1); 
            }
        }

        public static State GetState(string name)
        {
            return !_allStates.ContainsKey(name) ? default(State) : _allStates[name];
        }

        public BaseState(string name, int order) : base(name, order)
        {

        }

        protected override void AddStateIntoDic(BaseState state)
        {
            _stateFlow = null; //Invalidate Statflow
            if (state.StateOrder == 0)
            {
                _defaultState = state as State;
            }
            if (!_allStates.ContainsKey(state.StateName))
            {
                _allStates.Add(state.StateName, state as State);
            }
            else
            {
                // A repeated name, in any case, replaces the earlier state.
                _allStates[state.StateName] = state as State;

            }
        }
    }
}
