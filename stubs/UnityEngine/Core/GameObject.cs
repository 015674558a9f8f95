// Stand-in for UnityEngine.GameObject: a named node holding a Transform and components, active or not.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public partial class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal SceneManagement.SceneData m_Scene;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            base.name = name;
            m_Scene = SceneManagement.SceneManager.ActiveSceneData;
            SceneManagement.SceneManager.Register(this);
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            m_Transform = rect ? new RectTransform() : new Transform();
            Attach(m_Transform);
            if (components != null)
                foreach (var t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_Transform; } }
        /// <summary>
        /// Any tag string is accepted here, and null becomes "Untagged". Unity throws when a tag
        /// that is not defined in the project is assigned.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
        /// <summary>
        /// Any integer is stored here. Unity accepts only layers 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }
        public bool CompareTag(string tag) { return m_Tag == tag; }
        public SceneManagement.Scene scene { get { return new SceneManagement.Scene(transform.root.gameObject.m_Scene); } }

        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                var p = m_Transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            bool after = activeInHierarchy;
            if (!before && after) Engine.Activate(this);
            else if (before && !after) Engine.Deactivate(this);
        }

        // ---- components ----
        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        /// <summary>
        /// [DisallowMultipleComponent] is not checked in this stub, so a second component of such a
        /// type is always added. Unity refuses to add it and returns null.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null && !t.IsAbstract) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                {
                    var rt = new RectTransform();
                    rt.TakeOver(m_Transform);
                    int i = m_Components.IndexOf(m_Transform);
                    m_Transform.MarkDestroyed();
                    m_Transform = rt;
                    rt.m_GameObject = this;
                    m_Components[i] = rt;
                    return rt;
                }
                return m_Transform;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) { return m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray(); }

        IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in m_Transform.m_Children.ToArray())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }
        IEnumerable<GameObject> SelfAndAncestors()
        {
            for (var t = m_Transform; t != null; t = t.parent) yield return t.gameObject;
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            // Unity looks at the object itself even when it is inactive if asked directly.
            return SelfAndDescendants(true).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
        }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return SelfAndDescendants(true).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents(type)).ToArray();
        }
        public T GetComponentInParent<T>() { return SelfAndAncestors().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return SelfAndAncestors().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents(type)).FirstOrDefault(); }

        // ---- messages ----
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool found = false;
            foreach (var c in m_Components.OfType<MonoBehaviour>().ToArray())
                found |= Engine.CallMessage(c, methodName, value);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                string first = path.Split('/')[0];
                foreach (var root in SceneManagement.SceneManager.AllRoots())
                    if (root.name == first && root.activeInHierarchy)
                    {
                        var t = path.Length == first.Length ? root.transform : root.transform.Find(path.Substring(first.Length + 1));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            return SceneManagement.SceneManager.AllRoots().SelectMany(r => r.SelfAndDescendants(true));
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Engine.AddPrimitiveParts(go, type);
            return go;
        }

        // ---- destruction ----
        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) Engine.Deactivate(this);
            m_Transform.SetParentInternal(null);
            DestroyTree();
        }
        /// <summary>OnDestroy for the components below and here (OnDisable was sent already), then gone.</summary>
        void DestroyTree()
        {
            foreach (var child in m_Transform.m_Children.ToArray()) child.gameObject.DestroyTree();
            foreach (var c in m_Components.ToArray())
                if (!(c is Transform)) RemoveComponent(c, false);
            m_Transform.MarkDestroyed();
            MarkDestroyed();
            SceneManagement.SceneManager.Unregister(this);
        }

        internal void RemoveComponent(Component c, bool callDisable = true)
        {
            if (c.m_Destroyed) return;
            // Destroying a GameObject's Transform destroys the whole object in this stub. Unity
            // refuses to destroy a Transform and logs an error instead.
            if (c is Transform) { DestroyNow(); return; }
            var b = c as Behaviour;
            if (callDisable && b != null && b.isActiveAndEnabled) Engine.DisableBehaviour(b);
            Engine.ComponentDestroyed(c);
            m_Components.Remove(c);
            c.MarkDestroyed();
        }
    }
}
