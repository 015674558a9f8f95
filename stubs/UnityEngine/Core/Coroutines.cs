// Stand-ins for the engine's coroutines and the things a coroutine yields: a coroutine runs until its first
// yield at once, then is resumed by the player loop (after Update; WaitForEndOfFrame at the frame's end).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal float m_ResumeAt;
        internal int m_SteppedFrame;
        internal bool m_Done, m_RanToEnd;
        internal Coroutine() { }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public sealed partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait) m_WaitUntil = -1f;
                return wait;
            }
        }
        public override void Reset() { m_WaitUntil = -1f; }
    }
    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }
    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    /// <summary>An operation that finishes in a later frame (scene loads, web requests, resource loads).</summary>
    public partial class AsyncOperation : YieldInstruction
    {
        bool m_Done;
        float m_Progress;

        public bool isDone { get { return IsDone(); } }
        public float progress { get { return isDone ? 1f : m_Progress; } protected internal set { m_Progress = value; } }
        /// <summary>Whether the work is finished; a subclass may look at its own state.</summary>
        protected virtual bool IsDone() { return m_Done; }
        /// <summary>Marks the operation finished.</summary>
        protected internal void Complete()
        {
            if (m_Done) return;
            m_Done = true;
            m_Progress = 1f;
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner, m_Root = routine };
            co.m_Stack.Push(routine);
            s_All.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            co.m_SteppedFrame = Time.frameCount;
            co.m_Wait = null;
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    Finish(co);
                    return;
                }
                if (co.m_Done) return;   // stopped from inside
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co, true); return; }
                    continue;
                }
                var y = top.Current;
                var nested = y as IEnumerator;
                if (nested != null)
                {
                    co.m_Stack.Push(nested);   // runs at once, as Unity runs a nested enumerator (and a CustomYieldInstruction's keepWaiting)
                    continue;
                }
                var other = y as Coroutine;
                if (other != null && other.m_RanToEnd) continue;   // a coroutine that already ran to its end: go on at once
                co.m_Wait = y;
                var wfs = y as WaitForSeconds;
                if (wfs != null) co.m_ResumeAt = Time.time + wfs.m_Seconds;
                return;
            }
        }

        /// <summary>Ends a coroutine; only one that ran to its end lets those waiting on it go on (a stopped one never does).</summary>
        static void Finish(Coroutine co, bool ranToEnd = false)
        {
            co.m_Done = true;
            co.m_RanToEnd = ranToEnd;
            co.m_Stack.Clear();
            s_All.Remove(co);
            if (!ranToEnd) return;
            // A coroutine waiting on this one ("yield return StartCoroutine(...)") goes on in the same frame.
            foreach (var waiting in s_All.Where(c => c.m_Wait == co && !c.m_Done).ToArray())
                if (waiting.m_Owner && waiting.m_Owner.gameObject.activeInHierarchy) Step(waiting);
        }

        static bool Ready(Coroutine co, string phase)
        {
            var w = co.m_Wait;
            if (w is WaitForEndOfFrame) return phase == "end";
            if (w is Coroutine) return ((Coroutine)w).m_RanToEnd;
            if (phase != "update" || co.m_SteppedFrame >= Time.frameCount) return false;
            if (w is WaitForSeconds) return Time.time >= co.m_ResumeAt;
            var op = w as AsyncOperation;
            if (op != null) return op.isDone;
            return true;
        }

        /// <summary>Resumes every coroutine whose wait is over in this phase ("update" or "end" of frame).</summary>
        internal static void Pass(string phase)
        {
            foreach (var co in s_All.ToArray())
            {
                if (co.m_Done) continue;
                if (!co.m_Owner || !co.m_Owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co, phase)) Step(co);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_All.Where(c => c.m_Owner == (object)owner && c.m_Root == routine).ToArray()) Finish(co);
        }
        internal static void Stop(MonoBehaviour owner, Coroutine co)
        {
            if (co != null && co.m_Owner == (object)owner) Finish(co);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in s_All.Where(c => c.m_Owner == (object)owner).ToArray()) Finish(co);
        }
        internal static void Clear() { s_All.Clear(); }
    }
}
