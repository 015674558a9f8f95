// Stand-in for UnityEngine.AssetBundle, in a plain format of its own: a zip archive whose entries are the
// bundle's assets, named by their file name without extension (LoadAsset matches that name or the entry's
// path, ignoring case):
//   *.png, *.jpg, *.jpeg               -> Texture2D
//   *.txt, *.json, *.bytes, *.csv, *.xml, *.html -> TextAsset
//   *.prefab                           -> GameObject, described in XML:
//     <GameObject name="Root" active="true" tag="Untagged" layer="0" position="x,y,z" rotation="x,y,z" scale="x,y,z">
//       <Component type="Namespace.Type, Assembly"><Field name="speed">2.5</Field></Component>
//       <GameObject name="Child"> ... </GameObject>
//     </GameObject>
// A prefab is built on first load under an inactive holder object, so its scripts do not run until the
// caller Instantiates it (as with Unity's prefabs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        string m_Path;
        GameObject m_PrefabHolder;

        AssetBundle() { }

        // ---- loading ----
        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0, 0); }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0); }
        /// <summary>
        /// The crc and offset arguments are ignored here: the whole file is read and no checksum is
        /// tested, whereas Unity checks a nonzero crc and starts reading the bundle at offset bytes
        /// into the file.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            string full;
            byte[] data;
            try
            {
                full = Path.GetFullPath(path);
                data = File.ReadAllBytes(full);
            }
            catch (Exception)
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return Load(data, full, Path.GetFileName(path));
        }
        public static AssetBundle LoadFromMemory(byte[] binary) { return LoadFromMemory(binary, 0); }
        /// <summary>
        /// The crc argument is ignored, so a mismatched checksum never fails the load as it does in
        /// Unity.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc) { return Load(binary, null, "memory"); }
        public static AssetBundle LoadFromStream(Stream stream)
        {
            // The whole stream is copied into memory at once, so the caller may close it as soon
            // as this returns; Unity keeps reading from the stream while the bundle is loaded and
            // needs it to stay open.
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return Load(ms.ToArray(), null, "stream");
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return LoadFromFileAsync(path, 0, 0); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return LoadFromFileAsync(path, crc, 0); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset)
        {
            // The load runs synchronously before this returns, so the request is already done when
            // the caller gets it, while Unity loads in the background and finishes on a later
            // frame.
            return AssetBundleCreateRequest.Done(LoadFromFile(path, crc, offset));
        }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return AssetBundleCreateRequest.Done(LoadFromMemory(binary)); }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) { return AssetBundleCreateRequest.Done(LoadFromMemory(binary, crc)); }

        static AssetBundle Load(byte[] data, string fullPath, string displayName)
        {
            var bundle = new AssetBundle { m_Path = fullPath, name = displayName };
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                    foreach (var e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        using (var s = e.Open())
                        {
                            var ms = new MemoryStream();
                            s.CopyTo(ms);
                            bundle.m_Entries[e.FullName.Replace('\\', '/')] = ms.ToArray();
                        }
                    }
            }
            catch (InvalidDataException)
            {
                bundle.MarkDestroyed();
                Debug.LogError("Unable to read header from archive file: " + displayName);
                return null;
            }
            lock (s_Loaded)
            {
                s_Loaded.RemoveAll(b => b == null);
                if (fullPath != null && s_Loaded.Any(b => string.Equals(b.m_Path, fullPath, StringComparison.OrdinalIgnoreCase)))
                {
                    bundle.MarkDestroyed();
                    Debug.LogError("The AssetBundle '" + displayName + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                    return null;
                }
                s_Loaded.Add(bundle);
            }
            return bundle;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            lock (s_Loaded) return s_Loaded.Where(b => b != null).ToArray();
        }
        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var b in GetAllLoadedAssetBundles()) b.Unload(unloadAllObjects);
        }

        /// <summary>Releases the bundle; with unloadAllLoadedObjects the assets loaded from it are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (this == null) return;
            lock (s_Loaded) s_Loaded.Remove(this);
            if (unloadAllLoadedObjects)
            {
                foreach (var a in m_Assets.Values) if (a != null) DestroyImmediate(a);
                if (m_PrefabHolder != null) DestroyImmediate(m_PrefabHolder);
            }
            m_Assets.Clear();
            m_Entries.Clear();
            DestroyImmediate(this);
        }

        // ---- contents ----
        public bool isStreamedSceneAssetBundle { get { return false; } }
        /// <summary>
        /// Scene bundles are not supported: isStreamedSceneAssetBundle is always false and this
        /// always returns an empty array, whereas Unity reports the scene paths of a scene bundle.
        /// </summary>
        public string[] GetAllScenePaths() { return new string[0]; }
        public string[] GetAllAssetNames() { return m_Entries.Keys.Select(k => k.ToLowerInvariant()).ToArray(); }
        public bool Contains(string name) { return FindEntry(name) != null; }

        string FindEntry(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            name = name.Replace('\\', '/');
            if (m_Entries.ContainsKey(name)) return m_Entries.Keys.First(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
            return m_Entries.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase)
                                                   || string.Equals(Path.GetFileName(k), name, StringComparison.OrdinalIgnoreCase));
        }

        static Type KindOf(string entry)
        {
            switch (Path.GetExtension(entry).ToLowerInvariant())
            {
                case ".png": case ".jpg": case ".jpeg": return typeof(Texture2D);
                case ".txt": case ".json": case ".bytes": case ".csv": case ".xml": case ".html": case ".htm": return typeof(TextAsset);
                case ".prefab": return typeof(GameObject);
                default: return null;
            }
        }

        Object LoadEntry(string entry)
        {
            Object asset;
            if (m_Assets.TryGetValue(entry, out asset) && asset != null) return asset;
            byte[] data = m_Entries[entry];
            string assetName = Path.GetFileNameWithoutExtension(entry);
            Type kind = KindOf(entry);
            if (kind == typeof(Texture2D))
            {
                var t = new Texture2D(2, 2);
                if (!t.LoadImage(data)) { Debug.LogError("AssetBundle: cannot decode image " + entry); return null; }
                t.name = assetName;
                asset = t;
            }
            else if (kind == typeof(TextAsset))
            {
                asset = TextAssetFromBytes(data, assetName);
            }
            else if (kind == typeof(GameObject))
            {
                if (m_PrefabHolder == null)
                {
                    // Unlike a Unity prefab asset, whose root has no parent and lives in no scene,
                    // each prefab built here is a real scene object under this hidden, inactive
                    // holder, so its transform.parent is the holder rather than null.
                    m_PrefabHolder = new GameObject("AssetBundle " + name);
                    m_PrefabHolder.SetActive(false);
                    m_PrefabHolder.hideFlags = HideFlags.HideAndDontSave;
                    DontDestroyOnLoad(m_PrefabHolder);
                }
                var root = XDocument.Parse(System.Text.Encoding.UTF8.GetString(data)).Root;
                var go = BuildPrefab(root, m_PrefabHolder.transform);
                if (string.IsNullOrEmpty((string)root.Attribute("name"))) go.name = assetName;
                asset = go;
            }
            else return null;
            m_Assets[entry] = asset;
            return asset;
        }

        static TextAsset TextAssetFromBytes(byte[] data, string assetName)
        {
            var ta = new TextAsset(data);
            ta.name = assetName;
            return ta;
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            if (name == null) throw new NullReferenceException("The input asset name cannot be null.");
            if (name.Length == 0) throw new ArgumentException("The input asset name cannot be empty.");
            if (this == null) return null;
            foreach (var entry in m_Entries.Keys.ToArray())
            {
                if (!string.Equals(entry, name, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(Path.GetFileNameWithoutExtension(entry), name, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(Path.GetFileName(entry), name, StringComparison.OrdinalIgnoreCase)) continue;
                Type kind = KindOf(entry);
                if (kind == null || !(type.IsAssignableFrom(kind) || (type.IsSubclassOf(typeof(Component)) && kind == typeof(GameObject)))) continue;
                Object a = LoadEntry(entry);
                if (a == null) continue;
                if (type.IsInstanceOfType(a)) return a;
                var go = a as GameObject;
                if (go != null && typeof(Component).IsAssignableFrom(type))
                {
                    var c = go.GetComponent(type);
                    if (c != null) return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike Unity, the asset is loaded synchronously and the request is returned already
        /// complete; a null result leaves asset null and allAssets empty, because Done drops null
        /// entries.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name) { return AssetBundleRequest.Done(new[] { LoadAsset(name) }); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return AssetBundleRequest.Done(new Object[] { LoadAsset<T>(name) }); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return AssetBundleRequest.Done(new[] { LoadAsset(name, type) }); }

        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }
        public T[] LoadAllAssets<T>() where T : Object { return LoadAllAssets(typeof(T)).Cast<T>().ToArray(); }
        public Object[] LoadAllAssets(Type type)
        {
            var result = new List<Object>();
            foreach (var entry in m_Entries.Keys.ToArray())
            {
                Type kind = KindOf(entry);
                if (kind == null || !type.IsAssignableFrom(kind)) continue;
                var a = LoadEntry(entry);
                if (a != null) result.Add(a);
            }
            return result.ToArray();
        }
        public AssetBundleRequest LoadAllAssetsAsync() { return AssetBundleRequest.Done(LoadAllAssets()); }
        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object { return AssetBundleRequest.Done(LoadAllAssets(typeof(T))); }

        // ---- prefab description ----
        static GameObject BuildPrefab(XElement e, Transform parent)
        {
            var go = new GameObject((string)e.Attribute("name") ?? "GameObject");
            go.transform.SetParent(parent, false);
            var tag = (string)e.Attribute("tag");
            if (!string.IsNullOrEmpty(tag)) go.tag = tag;
            var layer = (string)e.Attribute("layer");
            if (!string.IsNullOrEmpty(layer)) go.layer = int.Parse(layer, CultureInfo.InvariantCulture);
            var pos = (string)e.Attribute("position");
            if (pos != null) go.transform.localPosition = (Vector3)ParseValue(typeof(Vector3), pos);
            var rot = (string)e.Attribute("rotation");
            if (rot != null) go.transform.localEulerAngles = (Vector3)ParseValue(typeof(Vector3), rot);
            var scale = (string)e.Attribute("scale");
            if (scale != null) go.transform.localScale = (Vector3)ParseValue(typeof(Vector3), scale);
            foreach (var c in e.Elements("Component"))
            {
                string typeName = (string)c.Attribute("type");
                Type t = FindType(typeName);
                if (t == null) { Debug.LogError("The referenced script (" + typeName + ") on this Behaviour is missing!"); continue; }
                Component comp = t == typeof(Transform) || t == typeof(RectTransform) ? go.GetComponent(t) ?? go.AddComponent(t) : go.AddComponent(t);
                foreach (var f in c.Elements("Field")) SetMember(comp, (string)f.Attribute("name"), f.Value);
            }
            foreach (var child in e.Elements("GameObject")) BuildPrefab(child, go.transform);
            var active = (string)e.Attribute("active");
            if (active != null && !bool.Parse(active)) go.SetActive(false);
            return go;
        }

        static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Type t = Type.GetType(name, false);
            if (t != null) return t;
            string plain = name.Split(',')[0].Trim();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                try { t = asm.GetType(plain, false); } catch (Exception) { t = null; }
                if (t != null) return t;
            }
            return null;
        }

        /// <summary>
        /// Private fields and writable properties are both set by reflection, unlike Unity's
        /// deserialization, which restores only serialized fields and never calls property setters.
        /// </summary>
        static void SetMember(object target, string member, string text)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(member, flags | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, ParseValue(f.FieldType, text)); return; }
                var p = t.GetProperty(member, flags | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite) { p.SetValue(target, ParseValue(p.PropertyType, text), null); return; }
            }
            Debug.LogWarning("AssetBundle prefab: " + target.GetType().Name + " has no field " + member);
        }

        static object ParseValue(Type type, string text)
        {
            var ci = CultureInfo.InvariantCulture;
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            float[] parts = null;
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color) || type == typeof(Quaternion))
                parts = text.Split(',').Select(s => float.Parse(s.Trim(), ci)).ToArray();
            if (type == typeof(Vector2)) return new Vector2(parts[0], parts[1]);
            if (type == typeof(Vector3)) return new Vector3(parts[0], parts[1], parts.Length > 2 ? parts[2] : 0f);
            if (type == typeof(Vector4)) return new Vector4(parts[0], parts[1], parts[2], parts[3]);
            if (type == typeof(Quaternion)) return parts.Length == 4 ? new Quaternion(parts[0], parts[1], parts[2], parts[3]) : Quaternion.Euler(parts[0], parts[1], parts[2]);
            if (type == typeof(Color)) return new Color(parts[0], parts[1], parts[2], parts.Length > 3 ? parts[3] : 1f);
            return Convert.ChangeType(text, type, ci);
        }
    }

    public partial class AssetBundleCreateRequest : AsyncOperation
    {
        AssetBundle m_Bundle;
        public AssetBundle assetBundle { get { return m_Bundle; } }
        internal static AssetBundleCreateRequest Done(AssetBundle bundle)
        {
            var r = new AssetBundleCreateRequest { m_Bundle = bundle };
            r.Complete();
            return r;
        }
    }

    public partial class AssetBundleRequest : AsyncOperation
    {
        Object[] m_Assets;
        public Object asset { get { return m_Assets != null && m_Assets.Length > 0 ? m_Assets[0] : null; } }
        public Object[] allAssets { get { return m_Assets ?? new Object[0]; } }
        internal static AssetBundleRequest Done(Object[] assets)
        {
            var r = new AssetBundleRequest { m_Assets = assets.Where(a => a != null).ToArray() };
            r.Complete();
            return r;
        }
    }
}
