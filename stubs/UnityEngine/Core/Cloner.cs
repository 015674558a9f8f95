// Object.Instantiate: clones a GameObject with its children and components. As in Unity, a component's
// public and [SerializeField] fields are copied (references into the cloned hierarchy point at the clones);
// the engine's own components copy their whole state. Other objects are copied field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        sealed class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
            public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        static readonly HashSet<string> s_Skip = new HashSet<string> {
            "m_InstanceID", "m_Destroyed", "m_GameObject", "m_Parent", "m_Children", "m_Awoken", "m_Started",
            "m_Components", "m_Transform", "m_Scene" };
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || !original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(new RefEq());
            if (srcGo == null)
            {
                var copy = (Object)FormatterServices.GetUninitializedObject(original.GetType());
                typeof(Object).GetField("m_InstanceID", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, GetNewId());
                map[original] = copy;
                CopyFields(original, copy, map, true);
                copy.m_Destroyed = false;
                lock (Object.s_Live) Object.s_Live.Add(copy);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var pairs = new List<KeyValuePair<Component, Component>>();
            var clone = CloneTree(srcGo, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map, false);
            clone.name = srcGo.name + "(Clone)";

            var src = srcGo.transform;
            if (parent != null)
            {
                clone.transform.SetParentInternal(parent);
                if (worldPositionStays) { clone.transform.position = src.position; clone.transform.rotation = src.rotation; }
            }
            if (position.HasValue) clone.transform.position = position.Value;
            else if (parent == null) clone.transform.position = src.position;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            else if (parent == null) clone.transform.rotation = src.rotation;

            if (clone.activeInHierarchy) Engine.Activate(clone);
            return (Object)map[original];
        }

        static int s_Ids;
        static int GetNewId() { return int.MinValue / 2 + ++s_Ids; }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name);
            if (src.transform is RectTransform) go.AddComponent(typeof(RectTransform));
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.transform] = go.transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.transform, go.transform));
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                var mb = copy as MonoBehaviour;
                if (mb != null) Engine.s_Behaviours.Add(mb);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var child in src.transform.m_Children.ToArray())
            {
                var cc = CloneTree(child.gameObject, map, pairs);
                cc.transform.SetParentInternal(go.transform);
                cc.transform.localPosition = child.localPosition;
            }
            return go;
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }
        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !typeof(Object).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && !IsUnityEvent(t)) return false;
            return t.Assembly == s_Engine || t.IsSerializable;
        }
        static bool IsSerializableElement(Type t)
        {
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
            return IsSerializableType(t);
        }
        static bool IsUnityEvent(Type t)
        {
            for (; t != null; t = t.BaseType) if (t.Namespace == "UnityEngine.Events") return true;
            return false;
        }

        /// <summary>Copies the fields that Unity would: everything of the engine's own types, the serialized fields of others.</summary>
        static void CopyFields(object from, object to, Dictionary<object, object> map, bool all)
        {
            foreach (var f in Fields(from.GetType()))
            {
                bool engineField = f.DeclaringType.Assembly == s_Engine;
                if (engineField && s_Skip.Contains(f.Name) && (f.DeclaringType == typeof(Object) || f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(Transform) || f.DeclaringType == typeof(MonoBehaviour) || f.DeclaringType == typeof(GameObject))) continue;
                if (!all && !engineField && !IsSerialized(f)) continue;
                if (engineField && typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                f.SetValue(to, CopyValue(f.GetValue(from), map, engineField || all));
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool engine)
        {
            if (v == null) return null;
            var t = v.GetType();
            var obj = v as Object;
            if (obj != null) { object m; return map.TryGetValue(obj, out m) ? m : obj; }
            // A struct is returned as it is. Object references inside it still point at the
            // originals, not at the clones, and lists or arrays inside it stay shared with the
            // original. Unity instead serializes a struct's fields on Instantiate, so those lists
            // are copied and references into the cloned hierarchy are remapped.
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            object done;
            if (map.TryGetValue(v, out done)) return done;
            // Every UnityEvent field of the clone gets a new, empty event here, so listeners set
            // up on the original are not carried over. Unity copies an event's persistent
            // (serialized) listeners when it instantiates.
            if (IsUnityEvent(t)) return Activator.CreateInstance(t, true);
            var arr = v as Array;
            if (arr != null)
            {
                var a = (Array)arr.Clone();
                map[v] = a;
                if (!t.GetElementType().IsValueType)
                    for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(arr.GetValue(i), map, engine), i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                map[v] = list;
                foreach (var e in (IList)v) list.Add(CopyValue(e, map, engine));
                return list;
            }
            if (typeof(Delegate).IsAssignableFrom(t)) return null;
            if (t.IsSerializable && !t.IsGenericType && t.Assembly != typeof(object).Assembly)
            {
                object copy;
                try { copy = Activator.CreateInstance(t, true); }
                catch (MissingMethodException) { copy = FormatterServices.GetUninitializedObject(t); }
                map[v] = copy;
                CopyFields(v, copy, map, engine);
                return copy;
            }
            return v;
        }
    }
}
