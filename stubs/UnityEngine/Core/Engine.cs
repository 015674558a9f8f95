// The stand-in's engine core: calls the scripts' messages (Awake, OnEnable, Start, Update ...) by name,
// keeps the destroy queue. PlayerLoop drives it frame by frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            string key = type.AssemblyQualifiedName + "|" + name + "|" + argCount;
            lock (s_Methods)
            {
                MethodInfo m;
                if (s_Methods.TryGetValue(key, out m)) return m;
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount && !x.IsGenericMethodDefinition);
                s_Methods[key] = m;
                return m;
            }
        }

        /// <summary>Calls a message on a component if it has it; an exception is logged, as Unity does.</summary>
        internal static object Call(Component c, string name, params object[] args)
        {
            var m = FindMethod(c.GetType(), name, args.Length);
            if (m == null) return null;
            try { return m.Invoke(c, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); }
            catch (ArgumentException e) { Debug.LogException(e, c); }
            return null;
        }
        internal static bool CallMessage(Component c, string name, object value)
        {
            var m = value != null ? FindMethod(c.GetType(), name, 1) : null;
            if (m != null && m.GetParameters()[0].ParameterType.IsInstanceOfType(value)) { Call(c, name, value); return true; }
            if (FindMethod(c.GetType(), name, 0) == null) return false;
            Call(c, name);
            return true;
        }
        internal static void SendToComponents(GameObject go, string name)
        {
            foreach (var c in go.m_Components.OfType<MonoBehaviour>().ToArray())
                if (!c.m_Destroyed && c.m_Awoken) Call(c, name);
        }

        // ---- life cycle ----
        internal static void ComponentAdded(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null) s_Behaviours.Add(mb);
            if (!c.gameObject.activeInHierarchy) return;
            if (mb != null) Awake(mb);
            var b = c as Behaviour;
            if (b != null && b.enabled && !b.m_Destroyed && b.gameObject.activeInHierarchy) EnableBehaviour(b);
        }

        static void Awake(MonoBehaviour mb)
        {
            if (mb.m_Awoken) return;
            mb.m_Awoken = true;
            Call(mb, "Awake");
        }

        internal static void EnableBehaviour(Behaviour b)
        {
            var mb = b as MonoBehaviour;
            if (mb != null) Awake(mb);
            if (b.m_Destroyed || !b.isActiveAndEnabled) return;
            Call(b, "OnEnable");
        }
        internal static void DisableBehaviour(Behaviour b) { Call(b, "OnDisable"); }

        /// <summary>The object has just become active in the hierarchy: Awake and OnEnable below it.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (var g in ActiveSubtree(go))
                foreach (var b in g.m_Components.OfType<Behaviour>().ToArray())
                {
                    if (b.m_Destroyed || !g.activeInHierarchy) continue;
                    var mb = b as MonoBehaviour;
                    if (mb != null) Awake(mb);
                    if (!b.m_Destroyed && b.isActiveAndEnabled) Call(b, "OnEnable");
                }
        }
        /// <summary>The object is leaving the hierarchy's active part: OnDisable below it; its coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var g in ActiveSubtree(go))
                foreach (var b in g.m_Components.OfType<Behaviour>().ToArray())
                {
                    if (b.m_Destroyed) continue;
                    if (b.enabled && (!(b is MonoBehaviour) || ((MonoBehaviour)b).m_Awoken)) Call(b, "OnDisable");
                    if (b is MonoBehaviour) Coroutines.StopAll((MonoBehaviour)b);
                }
        }
        static List<GameObject> ActiveSubtree(GameObject go)
        {
            var list = new List<GameObject>();
            Collect(go, list);
            return list;
        }
        static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var c in go.transform.m_Children.ToArray())
                if (c.gameObject.m_ActiveSelf) Collect(c.gameObject, list);
        }

        internal static void ComponentDestroyed(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            Coroutines.StopAll(mb);
            if (mb.m_Awoken) Call(mb, "OnDestroy");
            s_Behaviours.Remove(mb);
        }

        // ---- per-frame passes ----
        internal static MonoBehaviour[] Running() { return s_Behaviours.Where(b => b.isActiveAndEnabled).ToArray(); }

        internal static void StartPass()
        {
            foreach (var mb in Running())
            {
                if (mb.m_Started || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                var r = Call(mb, "Start") as System.Collections.IEnumerator;
                if (r != null && mb.isActiveAndEnabled) Coroutines.Start(mb, r);
            }
        }
        internal static void UpdatePass(string message)
        {
            foreach (var mb in Running())
                if (mb.m_Started && mb.isActiveAndEnabled) Call(mb, message);
        }

        // ---- destroy queue ----
        class Pending { public Object obj; public float due; }
        static readonly List<Pending> s_DestroyQueue = new List<Pending>();

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_DestroyQueue.Add(new Pending { obj = obj, due = Time.time + Math.Max(0f, delay) });
        }
        internal static void DestroyPass()
        {
            foreach (var p in s_DestroyQueue.Where(p => p.due <= Time.time).ToArray())
            {
                s_DestroyQueue.Remove(p);
                if (p.obj) p.obj.DestroyNow();
            }
        }

        /// <summary>CreatePrimitive's parts: a MeshFilter and a MeshRenderer (a cube gets its 8 corners and 12 triangles).</summary>
        internal static void AddPrimitiveParts(GameObject go, PrimitiveType type)
        {
            var mesh = new Mesh { name = type.ToString() };
            // Only a cube gets geometry here, built from 8 shared corners. Every other primitive
            // type gets an empty mesh, and no collider is added. Unity's CreatePrimitive adds a
            // matching collider to each primitive, and its cube mesh has separate vertices per
            // face.
            if (type == PrimitiveType.Cube)
            {
                var v = new Vector3[8];
                for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
                mesh.vertices = v;
                mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
            }
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
        }

        internal static void Clear()
        {
            s_DestroyQueue.Clear();
            s_Behaviours.Clear();
        }
    }
}
