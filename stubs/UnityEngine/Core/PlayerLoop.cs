/*
 * UnityEngine.PlayerLoop: the stand-in's entry point, for the start program and for tests.
 * (Unity's own player loop is internal; this class is not part of Unity's API.)
 *
 *   PlayerLoop.Frame(dt)          runs one frame. dt >= 0 advances simulated time by dt seconds (tests never
 *                                 wait); the default (-1) uses the real time since the previous frame.
 *   PlayerLoop.Frames(n, dt)      runs n frames.
 *   PlayerLoop.Until(cond, max, dt) runs frames until cond() is true (checked before each frame and after the
 *                                 last); returns false if it still isn't after max frames.
 *   PlayerLoop.Run()              runs frames in real time (Application.targetFrameRate, else 60 a second)
 *                                 until Application.Quit.
 *   PlayerLoop.Reset()            destroys every object and clears engine state (scenes, coroutines, input,
 *                                 time, screen size, PlayerPrefs and Resources caches, log handlers) between tests.
 *   PlayerLoop.RegisterScene(name, build)  makes a scene loadable by SceneManager.LoadScene(name): build()
 *                                 creates its root objects (they land in the new scene).
 *   PlayerLoop.DrawnGUI           what the last frame's OnGUI drew (window titles, labels, boxes, buttons,
 *                                 toggles), one line each.
 *
 * A frame: pending scene loads/unloads; Input; Start for scripts not started yet; FixedUpdate; Update;
 * coroutines (yield null, WaitForSeconds, WaitUntil ... resume here); work posted to the main thread's
 * SynchronizationContext (WebClient's completion events; Frame and Reset make it the thread's); LateUpdate;
 * OnGUI (once); WaitForEndOfFrame coroutines; Destroy()ed objects go. After the frame in which Application.Quit was
 * called: OnApplicationQuit, then every object is destroyed (OnDisable, OnDestroy).
 *
 * Objects: Awake and OnEnable run when a component is added to an active object (AddComponent,
 * new GameObject(name, types), Instantiate) or its object becomes active; exceptions in scripts are logged
 * through Debug.LogException and the frame goes on, as in Unity.
 * Input: Input.SimulateKeyDown(key) (one frame), SimulateKeyHeld(key, bool), SimulateMousePosition(pos)
 * with KeyCode.Mouse0..6 as buttons, SimulateTouch(touch) (one frame); all take effect in the next frame.
 * Application.dataPath / persistentDataPath / temporaryCachePath / streamingAssetsPath are settable;
 * Screen.SetResolution sizes the screen (1080x1920 by default). PlayerPrefs live in
 * persistentDataPath/PlayerPrefs.json; Resources.Load reads dataPath/Resources.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static partial class PlayerLoop
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_LastFrame = -1;
        static bool s_Quitted;
        /// <summary>The thread that runs the frames (Application.logMessageReceived is raised only on it, as in Unity).</summary>
        internal static int MainThreadId = Thread.CurrentThread.ManagedThreadId;

        /// <summary>True once Application.Quit was called and the quit was carried out.</summary>
        public static bool HasQuit { get { return s_Quitted; } }

        public static void Frame(float deltaTime = -1f)
        {
            if (s_Quitted) return;
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            UnitySynchronizationContext.Install();
            double now = s_Clock.Elapsed.TotalSeconds;
            if (deltaTime < 0f) deltaTime = s_LastFrame < 0 ? 0.02f : (float)(now - s_LastFrame);
            s_LastFrame = now;
            Time.Advance(deltaTime);

            SceneManagement.SceneManager.ProcessPending();
            Input.BeginFrame();
            Engine.StartPass();
            Engine.UpdatePass("FixedUpdate");
            Engine.UpdatePass("Update");
            Coroutines.Pass("update");
            UnitySynchronizationContext.ExecuteTasks();
            Engine.UpdatePass("LateUpdate");
            GUI.s_Drawn.Clear();
            Engine.UpdatePass("OnGUI");
            Coroutines.Pass("end");
            Engine.DestroyPass();

            if (Application.s_QuitRequested) Quit();
        }

        public static void Frames(int n, float deltaTime = -1f)
        {
            for (int i = 0; i < n && !s_Quitted; i++) Frame(deltaTime);
        }

        public static bool Until(Func<bool> condition, int maxFrames, float deltaTime = -1f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (s_Quitted) return false;
                Frame(deltaTime);
            }
            return condition();
        }

        public static void Run()
        {
            while (!s_Quitted)
            {
                double start = s_Clock.Elapsed.TotalSeconds;
                Frame();
                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double wait = 1.0 / rate - (s_Clock.Elapsed.TotalSeconds - start);
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        public static void RegisterScene(string name, Action build) { SceneManagement.SceneManager.s_Builders[name] = build; }

        public static string[] DrawnGUI { get { return GUI.s_Drawn.ToArray(); } }

        static void Quit()
        {
            s_Quitted = true;
            foreach (var mb in Engine.s_Behaviours.ToArray())
                if (mb && mb.m_Awoken) Engine.Call(mb, "OnApplicationQuit");
            DestroyAll();
        }

        static void DestroyAll()
        {
            foreach (var root in SceneManagement.SceneManager.AllRoots().ToArray())
                if (root) root.DestroyNow();
            Object[] rest;
            lock (Object.s_Live) rest = Object.s_Live.ToArray();
            foreach (var o in rest) o.DestroyNow();
        }

        public static void Reset()
        {
            DestroyAll();
            Engine.Clear();
            Coroutines.Clear();
            SceneManagement.SceneManager.Clear();
            Input.Clear();
            Time.Clear();
            Screen.Clear();
            Application.Clear();
            PlayerPrefs.Clear();
            Resources.Clear();
            GUI.s_Drawn.Clear();
            s_Quitted = false;
            s_LastFrame = -1;
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            UnitySynchronizationContext.Retire();
            UnitySynchronizationContext.Install();
        }
    }
}
