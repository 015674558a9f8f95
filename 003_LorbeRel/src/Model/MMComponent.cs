/*
 * Turns state names into AppState objects. Assigning States clears AppStates and refills it in the
 * given order, reusing the state GetState finds or creating one. Assigning NextState sets
 * NextAppState through Create.
 */
using LorbeRel.State;
using System.Collections.Generic;

namespace LorbeRel.Model
{
    public class MMComponent : MMModel
    {
        public string Name { get; set; }
        /// <summary>
        /// This property is write-only, so read the result through AppStates.
        /// </summary>
        public List<string> States
        {
            set
            {
                AppStates.Clear();
                foreach (var item in value)
                {
                    AppStates.Add(State.AppState.GetState(item) ?? State.AppState.Create(item));
                }
            }
        }

        public string NextState
        {
            set
            {
                NextAppState = State.AppState.Create(value);
            }
        }

        public State.AppState NextAppState { get; private set; }

        public List<State.AppState> AppStates { get; private set; } = new List<AppState>();
    }
}
