// Stand-in for Unity's UnitySynchronizationContext: the main thread's SynchronizationContext, so work
// Post()ed to it (WebClient's completion events, await continuations) runs on the main thread in the
// player loop (after the Update coroutines), not on a pool thread. An exception in such work is logged
// and the frame goes on. PlayerLoop.Reset retires the context with what it still holds: work that
// arrives for it later is dropped, as nothing runs after a Unity player has quit.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public sealed partial class UnitySynchronizationContext : SynchronizationContext
    {
        static UnitySynchronizationContext s_Context;
        readonly Queue<KeyValuePair<SendOrPostCallback, object>> m_Queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();
        bool m_Retired;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Queue)
                if (!m_Retired)
                    m_Queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        public override SynchronizationContext CreateCopy() { return this; }

        /// <summary>Makes the context the calling (main) thread's, a new one if there is none or it was retired.</summary>
        internal static void Install()
        {
            if (s_Context == null) s_Context = new UnitySynchronizationContext();
            if (Current != s_Context) SetSynchronizationContext(s_Context);
        }

        /// <summary>Drops the context and the work it still holds.</summary>
        internal static void Retire()
        {
            var context = s_Context;
            s_Context = null;
            if (context == null) return;
            lock (context.m_Queue)
            {
                context.m_Retired = true;
                context.m_Queue.Clear();
            }
            if (Current == context) SetSynchronizationContext(null);
        }

        /// <summary>Runs the work posted before this call.</summary>
        internal static void ExecuteTasks()
        {
            var context = s_Context;
            if (context == null) return;
            KeyValuePair<SendOrPostCallback, object>[] work;
            lock (context.m_Queue)
            {
                work = context.m_Queue.ToArray();
                context.m_Queue.Clear();
            }
            foreach (var item in work)
            {
                if (context.m_Retired) return;
                try
                {
                    item.Key(item.Value);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
