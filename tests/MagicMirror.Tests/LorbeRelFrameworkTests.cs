using System;
using System.Collections.Generic;
using System.Linq;
using LorbeRel;
using LorbeRel.State;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 26: the framework pieces mods use that run on the frame loop: the app state flow
    // (StateManager, StateTimeOutController), AnimationTool and WorkerManager's delays.
    public class LorbeRelFrameworkTests : IDisposable
    {
        const float Dt = 0.25f;

        public LorbeRelFrameworkTests() { PlayerLoop.Reset(); }
        public void Dispose() { PlayerLoop.Reset(); }

        // What a screen controller does each frame: Perform the timeout check in Update.
        class TimeOutDriver : MonoBehaviour
        {
            public StateTimeOutController Controller;
            void Update() { Controller.Perform(); }
        }

        static StateTimeOutController Drive(StateManager<AppState> manager)
        {
            var controller = new StateTimeOutController(manager);
            new GameObject("Flow").AddComponent<TimeOutDriver>().Controller = controller;
            return controller;
        }

        [Fact]
        public void StateFlowStepsThroughTheAppStatesAndTimesOutHome()
        {
            var manager = new StateManager<AppState>();
            var changes = new List<string>();
            manager.OnStateChanging.AddListener((from, to) => changes.Add(from.StateName + ">" + to.StateName));
            var controller = Drive(manager);
            controller.AddTimeOutCondition(AppState.TakePhoto, 5f, TimeOutCondition.NoInteraction, AppState.Start);

            Assert.Same(AppState.Idle, manager.MainState);
            manager.GotoNextState();
            manager.GotoNextState();
            Assert.True(manager.IsState("takephoto"));

            // 5 s without a key or touch go back to Start; a held key keeps the photo page.
            Input.SimulateKeyHeld(KeyCode.Space, true);
            PlayerLoop.Frames(40, Dt);
            Assert.Same(AppState.TakePhoto, manager.MainState);
            Input.SimulateKeyHeld(KeyCode.Space, false);
            PlayerLoop.Frames(19, Dt);
            Assert.Same(AppState.TakePhoto, manager.MainState);
            PlayerLoop.Frames(2, Dt);
            Assert.Same(AppState.Start, manager.MainState);

            // Start has no condition of its own: 60 s without interaction go home.
            PlayerLoop.Frames(241, Dt);
            Assert.Same(AppState.Idle, manager.MainState);
            Assert.Equal(new[] { "Idle>Start", "Start>TakePhoto", "TakePhoto>Start", "Start>Idle" }, changes);
        }

        [Fact]
        public void StateFlowRules()
        {
            var manager = new StateManager<AppState>();
            // Past the last state the flow wraps to the default; Previous stays on the first.
            manager.GotoState(AppState.ThankYou);
            manager.GotoNextState();
            Assert.Same(AppState.Idle, manager.MainState);
            manager.GotoPreviousState();
            Assert.Same(AppState.Idle, manager.MainState);
            // States outside the flow are reachable by name.
            manager.GotoState("Print");
            Assert.Same(AppState.Print, manager.MainState);

            // StaticTimeCount counts even while a key is held; a target-less timeout goes home.
            var controller = Drive(manager);
            controller.AddTimeOutCondition(AppState.Sharing, 2f, TimeOutCondition.StaticTimeCount);
            manager.GotoState(AppState.Sharing);
            Input.SimulateKeyHeld(KeyCode.A, true);
            PlayerLoop.Frames(9, Dt);
            Assert.Same(AppState.Idle, manager.MainState);

            // A new flow makes its first state the home state.
            try
            {
                AppState.SetStateFlow(AppState.Start, AppState.TakePhoto, AppState.ThankYou);
                Assert.Same(AppState.Start, AppState.DefaultState);
                manager.GotoState(AppState.ThankYou);
                manager.GotoNextState();
                Assert.Same(AppState.Start, manager.MainState);
                manager.GotoHomeState();
                Assert.Same(AppState.Start, manager.MainState);
            }
            finally
            {
                AppState.SetStateFlow(AppState.Idle, AppState.Start, AppState.TakePhoto, AppState.PreviewPhoto, AppState.Sharing, AppState.ThankYou);
            }
            Assert.Same(AppState.Idle, AppState.DefaultState);
        }

        [Fact]
        public void AnimationToolPassesTheRatioEachFrameUpToOne()
        {
            var ratios = new List<float>();
            var clip = AnimationTool.Run(1f, r => ratios.Add(r));
            Assert.True(clip);
            PlayerLoop.Frames(10, Dt);
            Assert.Equal(new[] { 0.25f, 0.5f, 0.75f, 1f }, ratios);
        }

        [Fact]
        public void AnimationToolRules()
        {
            // The delay comes first; a start ratio shortens the run; no time jumps to 1.
            var delayed = new List<float>();
            var halfway = new List<float>();
            var instant = new List<float>();
            AnimationTool.Run(1f, 1f, delayed.Add);
            AnimationTool.Run(1f, -1f, 0.5f, halfway.Add);
            AnimationTool.Run(0f, instant.Add);

            PlayerLoop.Frames(3, Dt);
            Assert.Empty(delayed);
            Assert.Equal(new[] { 0.75f, 1f }, halfway.SkipWhile(r => r == 0.5f));
            Assert.Equal(new[] { 1f }, instant);
            PlayerLoop.Frames(7, Dt);
            Assert.Equal(new[] { 0.25f, 0.5f, 0.75f, 1f }, delayed);

            // A clip made by Create waits for Run.
            var created = new List<float>();
            var clip = AnimationTool.Create(0.5f, -1f, created.Add);
            PlayerLoop.Frames(3, Dt);
            Assert.Empty(created);
            clip.Run();
            PlayerLoop.Frames(3, Dt);
            Assert.Equal(new[] { 0.5f, 1f }, created);
        }

        [Fact]
        public void WorkerRunsAfterTheFirstDelayThenAfterWhatItReturns()
        {
            var runs = new List<float>();
            var delays = new Queue<float>(new[] { 5f, 2f, 0f });
            ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(() =>
            {
                runs.Add(Time.time);
                return delays.Dequeue();
            }, 30f);

            PlayerLoop.Frames(200, Dt);
            // 0 ends the worker.
            Assert.Equal(new[] { 30f, 35f, 37f }, runs);
        }

        [Fact]
        public void WorkerRules()
        {
            // A first delay of 0 runs the work at once; workers run side by side; the manager
            // is created once, under the shared RuntimeAddedManager object.
            var counts = new int[2];
            var workers = ManagerBehaviour<WorkerManager>.Instance;
            workers.StartWorkerWithDynamicDelay(() => { counts[0]++; return 1f; }, 0f);
            Assert.Equal(1, counts[0]);
            workers.StartWorkerWithDynamicDelay(() => { counts[1]++; return counts[1] < 3 ? 0.5f : -1f; }, 0.5f);
            PlayerLoop.Frames(20, Dt);
            Assert.Equal(6, counts[0]);
            Assert.Equal(3, counts[1]);
            Assert.Same(workers, ManagerBehaviour<WorkerManager>.Instance);
            Assert.Equal("RuntimeAddedManager", workers.transform.parent.name);

            // Destroying the manager stops its workers; the next use makes a new one.
            UnityEngine.Object.Destroy(workers.gameObject);
            PlayerLoop.Frames(8, Dt);
            Assert.Equal(6, counts[0]);
            Assert.NotSame(workers, ManagerBehaviour<WorkerManager>.Instance);
        }
    }
}
