// Stand-in for UnityEngine.Events.UnityEventBase and UnityEvent with 0 to 4 arguments.
// Listeners added at run time are kept in order and called by Invoke; a listener added or removed while the
// event fires takes effect from the next Invoke (as in Unity). There are no persistent (inspector) listeners,
// as no scene file is loaded. An exception thrown by a listener reaches the caller of Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract partial class UnityEventBase
    {
        private readonly List<Delegate> m_Calls = new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call == null) throw new ArgumentNullException(nameof(call));
            m_Calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            if (call == null) return;
            // Unity removes every registration of the same target and method.
            m_Calls.RemoveAll(c => c.Target == call.Target && c.Method == call.Method);
        }

        protected Delegate[] GetCalls() => m_Calls.ToArray();

        public void RemoveAllListeners() => m_Calls.Clear();

        public int GetPersistentEventCount() => 0;

        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke()
        {
            foreach (UnityAction call in GetCalls()) call();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in GetCalls()) call(arg0);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> call in GetCalls()) call(arg0, arg1);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (UnityAction<T0, T1, T2> call in GetCalls()) call(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (UnityAction<T0, T1, T2, T3> call in GetCalls()) call(arg0, arg1, arg2, arg3);
        }
    }
}
