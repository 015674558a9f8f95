using System;
using System.Collections;
using UnityEngine;

namespace LorbeRel
{
    /// <summary>
    /// The app-wide entry point for code that is not a MonoBehaviour: the kiosk's current user and
    /// schedule data (Main), whether the internet is reachable, and a coroutine host.
    /// </summary>
    public static class MagicMirror
    {
        static IMagicMirror _main;
        static MagicMirrorRunner _runner;

        public static IMagicMirror Main
        {
            get { return _main ?? (_main = new MainMagicMirror()); }
        }

        /// <summary>
        /// False while the machine has no network (Application.internetReachability).
        /// </summary>
        public static bool InternetIsConnecting
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }

        /// <summary>
        /// Runs the coroutine on a hidden object that survives scene loads.
        /// </summary>
        public static Coroutine RunCoroutine(IEnumerator routine)
        {
            if (!_runner)
            {
                var go = new GameObject("MagicMirror");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<MagicMirrorRunner>();
            }
            return _runner.StartCoroutine(routine);
        }

        /// <summary>
        /// Runs the action as soon as the internet is reachable (in the same frame when it already
        /// is). With once false, it runs again each time the connection comes back after a loss.
        /// </summary>
        public static void RunWhenInternetIsConnected(Action action, bool once = true)
        {
            if (action == null) return;
            RunCoroutine(WaitForInternet(action, once));
        }

        static IEnumerator WaitForInternet(Action action, bool once)
        {
            do
            {
                if (!InternetIsConnecting) yield return new WaitUntil(() => InternetIsConnecting);
                action();
                if (!once) yield return new WaitUntil(() => !InternetIsConnecting);
            } while (!once);
        }
    }

    /// <summary>
    /// Hosts MagicMirror.RunCoroutine.
    /// </summary>
    internal class MagicMirrorRunner : MonoBehaviour
    {
    }
}
