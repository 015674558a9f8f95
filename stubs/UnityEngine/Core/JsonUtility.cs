// Stand-in for UnityEngine.JsonUtility, handing on to Newtonsoft.Json with Unity's rules: only fields are
// written (public ones and [SerializeField] ones, not [NonSerialized]/readonly), nested types must be
// [Serializable], and dictionaries are not serialized (a Dictionary is written as {}).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        /// <summary>
        /// Unlike Unity, a null field of a serializable class type is written as null and read back
        /// as null, because the settings include nulls; Unity writes and restores a default
        /// instance instead.
        /// </summary>
        sealed class UnityRules : DefaultContractResolver
        {
            public UnityRules() { IgnoreSerializableAttribute = true; IgnoreSerializableInterface = true; }

            protected override JsonContract CreateContract(Type objectType)
            {
                if (typeof(IDictionary).IsAssignableFrom(objectType)
                    || objectType.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var props = new List<JsonProperty>();
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || typeof(IDictionary).IsAssignableFrom(f.FieldType) && !f.FieldType.IsArray) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (!Serializable(f.FieldType)) continue;
                        var p = CreateProperty(f, MemberSerialization.Fields);
                        p.Readable = p.Writable = true;
                        props.Add(p);
                    }
                return props;
            }

            static bool Serializable(Type t)
            {
                if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
                return Element(t);
            }
            static bool Element(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
                if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
                if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
                if (typeof(IDictionary).IsAssignableFrom(t)) return false;
                return t.IsSerializable || t.Namespace == "UnityEngine";
            }
        }

        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityRules(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }
        /// <summary>
        /// Arrays, lists and primitives passed in here are written as JSON arrays or values,
        /// whereas Unity's ToJson writes only their instance fields and so gives an empty object
        /// for them.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
        }
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return JsonConvert.DeserializeObject(json, type, s_Settings);
        }
    }
}
