/*
 * Sends the state manager elsewhere after a state has stayed idle too long. The controller listens
 * to OnStateChanged. On each change it resets its timer and picks the checker registered for the
 * new state, or otherwise a default of 60 seconds without interaction. Perform adds Time.deltaTime
 * to the timer while the checker's condition holds and zeroes it when the condition fails. Once
 * the timer reaches the limit, Perform moves to the checker's target state, or to the home state
 * when there is no target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace LorbeRel.State
{
    public class StateTimeOutController : StateTimeOutController<AppState>
    {
        public StateTimeOutController(StateManager<AppState> stateManager) : base(stateManager) { }
    }

    public class StateTimeOutController<State> where State : BaseState<State>
    {
        protected StateManager<State> StateManager;
        protected float TimeCount { get; set; } = 0;
        protected StateTimeOutChecker<State> TimeOutChecker { get; set; }
        /// <summary>
        /// Each state has at most one checker, and adding a condition again for the same state
        /// replaces the earlier one.
        /// </summary>
        protected Dictionary<State, StateTimeOutChecker<State>> TimeOutCheckerDic { get; set; } = new Dictionary<State, StateTimeOutChecker<State>>();

        
        public StateTimeOutController(StateManager<State> stateManager)
        {
            this.StateManager = stateManager;
            this.StateManager.OnStateChanged.AddListener(OnStateChanged);
        }

        public void OnStateChanged(State state)
        {
            TimeCount = 0;
            // A new Default checker is built on every change into a state that has no registered
            // checker.
            TimeOutChecker = TimeOutCheckerDic.ContainsKey(state) ? TimeOutCheckerDic[state] : StateTimeOutChecker<State>.Default;
        }

        public void AddTimeOutCondition(State state, float timeOutSec, TimeOutCondition condition, State targetState = null)
        {
            var newData = new StateTimeOutChecker<State>(timeOutSec, condition, targetState);
            if (TimeOutCheckerDic.ContainsKey(state))
            {
                TimeOutCheckerDic[state] = newData;
            }
            else
            {
                TimeOutCheckerDic.Add(state, newData);
            }
        }

        public void Perform()
        {
            // Until the first OnStateChanged event, TimeOutChecker is null, so nothing is counted.
            if (StateManager == null || TimeOutChecker == null) return;

            // Any frame where the condition fails restarts the count. For example, a touch at 59.9
            // s of a 60 s limit sets the count back to 0.
            TimeCount = TimeOutChecker.IsValid() ? TimeCount + Time.deltaTime : 0;
            if (TimeCount >= TimeOutChecker.TimeOutSec)
            {
                // TimeCount is not cleared here. The OnStateChanged handler clears it when the
                // transition fires its event.
                if (TimeOutChecker.TargetState == null) StateManager.GotoHomeState();

                else StateManager.GotoState(TimeOutChecker.TargetState);
            }
        }
    }

    public class StateTimeOutChecker<State> where State : BaseState<State>
    {
        public float TimeOutSec { get; set; }
        public TimeOutCondition TimeOutCondition { get; set; }
        public State TargetState { get; set; } = null;

        public StateTimeOutChecker(float timeOutSec, TimeOutCondition condition, State targetState = null)
        {
            TimeOutSec = timeOutSec;
            TimeOutCondition = condition;
            TargetState = targetState;
        }

        /// <summary>
        /// StaticTimeCount makes the timer always run. NoInteraction fails on any key press or
        /// touch. NoUserDetected fails when the KinectManager reports a user, and a missing interop
        /// instance or manager counts as no user detected.
        /// </summary>
        public bool IsValid()
        {
            if (TimeOutCondition.HasFlag(TimeOutCondition.StaticTimeCount)) return true;

            if (TimeOutCondition.HasFlag(TimeOutCondition.NoInteraction))
            {
                if (Input.anyKey || Input.touchCount > 0) return false;
            }

            if (TimeOutCondition.HasFlag(TimeOutCondition.NoUserDetected))
            {
                if (DorvaRoInterop.Instance != null &&
                    DorvaRoInterop.Instance.KinectManager != null &&
                    DorvaRoInterop.Instance.KinectManager.IsUserDetected())
                {
                    return false;
                }
            }

            return true;
        }

        public static StateTimeOutChecker<State> Default
        {
            get
            {
                // Has no target state, so a timeout under this default goes to the home state.
                return new StateTimeOutChecker<State>(60, TimeOutCondition.NoInteraction);
            }
        }
    }
}
