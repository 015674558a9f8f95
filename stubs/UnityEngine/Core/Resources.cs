// Stand-ins for UnityEngine.Resources and TextAsset. Resources.Load reads the file under
// <Application.dataPath>/Resources: text and binary files become TextAssets, images Texture2Ds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        /// <summary>
        /// Loaded assets are cached by file path, so repeated loads return the same instance until
        /// it is destroyed or Clear runs.
        /// </summary>
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }
        public byte[] bytes { get { return m_Bytes; } }
        public long dataSize { get { return m_Bytes.Length; } }
        public override string ToString() { return text; }
    }

    public partial class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml", ".md", ".fnt" };
        static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            var dir = Path.GetDirectoryName(Path.Combine(Root, path));
            var name = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            foreach (var file in Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f, StringComparer.Ordinal))
            {
                var o = LoadFile(file, systemTypeInstance);
                if (o != null) return o;
            }
            return null;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) { var one = Load(path, systemTypeInstance); return one != null ? new[] { one } : new Object[0]; }
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => LoadFile(f, systemTypeInstance)).Where(o => o != null).ToArray();
        }

        static Object LoadFile(string file, Type type)
        {
            Object o;
            if (s_Loaded.TryGetValue(file, out o) && o && type.IsInstanceOfType(o)) return o;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            o = null;
            // Only Texture2D and TextAsset can be loaded; asking for any other type, such as a
            // prefab or an audio clip, gives null, although Unity would load it.
            if (s_ImageExtensions.Contains(ext) && (type.IsAssignableFrom(typeof(Texture2D))))
            {
                var tex = new Texture2D(2, 2);
                if (tex.LoadImage(File.ReadAllBytes(file))) o = tex;
            }
            else if ((s_TextExtensions.Contains(ext)) && type.IsAssignableFrom(typeof(TextAsset)))
                o = new TextAsset(File.ReadAllBytes(file));
            if (o == null) return null;
            o.name = Path.GetFileNameWithoutExtension(file);
            s_Loaded[file] = o;
            return o;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindObjectsOfType(typeof(T), true).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindObjectsOfType(type, true); }

        /// <summary>Forgets loaded assets nothing needs; the garbage collector does the rest.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            // Only cache entries whose object is already destroyed are dropped, and the operation
            // is complete at once, whereas Unity unloads unreferenced assets and finishes
            // asynchronously.
            foreach (var k in s_Loaded.Where(p => !p.Value).Select(p => p.Key).ToList()) s_Loaded.Remove(k);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void Clear() { s_Loaded.Clear(); }
    }
}
