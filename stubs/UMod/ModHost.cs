// Stand-in for uMod's ModHost (one per loaded mod, on a DontDestroyOnLoad object named after the mod file), its
// assets and scenes, and ModScriptBehaviour. The .umod format is described in Mod.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UMod
{
    /// <summary>Base class of the scripts a mod carries.</summary>
    public class ModScriptBehaviour : MonoBehaviour
    {
    }

    public sealed class ModHost : MonoBehaviour
    {
        static readonly Dictionary<string, Assembly> s_Assemblies = new Dictionary<string, Assembly>();

        byte[] m_Data;
        Dictionary<string, byte[]> m_Entries;
        AssetBundle m_Bundle;
        readonly List<GameObject> m_Objects = new List<GameObject>();
        readonly List<Scene> m_Scenes = new List<Scene>();

        public string CurrentModPath { get; private set; }
        public ModInfo CurrentMod { get; private set; }
        public ModAssetCollection Assets { get; private set; }
        public ModSceneCollection Scenes { get; private set; }
        internal bool IsModActive { get { return m_Bundle; } }
        public bool HasAssets { get { return IsModActive && Assets.Names.Length > 0; } }

        internal void Init(string path, byte[] data, Dictionary<string, byte[]> entries)
        {
            CurrentModPath = path;
            m_Data = data;
            m_Entries = entries;
            byte[] info;
            CurrentMod = new ModInfo(entries.TryGetValue("umod.json", out info)
                ? JsonConvert.DeserializeObject<ModNameData>(System.Text.Encoding.UTF8.GetString(info)) : new ModNameData(), name);
            Assets = new ModAssetCollection(this, entries.Keys.Where(k => !IsSpecial(k)).ToArray());
            Scenes = new ModSceneCollection(this, entries.Keys.Where(IsScene).ToArray());
        }

        static bool IsScene(string entry)
        {
            return entry.StartsWith("Scenes/", StringComparison.OrdinalIgnoreCase) && entry.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase);
        }

        static bool IsSpecial(string entry)
        {
            return IsScene(entry) || entry.Equals("umod.json", StringComparison.OrdinalIgnoreCase) || entry.EndsWith(".dll", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Loads the mod's assemblies (identical ones only once) and opens its assets and scenes.</summary>
        public void Activate()
        {
            if (IsModActive) return;
            foreach (var dll in m_Entries.Where(e => e.Key.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)))
            {
                string key;
                using (var sha = SHA1.Create()) key = Convert.ToBase64String(sha.ComputeHash(dll.Value));
                if (!s_Assemblies.ContainsKey(key)) s_Assemblies[key] = Assembly.Load(dll.Value);
            }
            m_Bundle = AssetBundle.LoadFromMemory(m_Data);
        }

        internal UnityEngine.Object LoadEntry(string entry)
        {
            return IsModActive ? m_Bundle.LoadAsset(entry) : null;
        }

        internal T Track<T>(T obj) where T : UnityEngine.Object
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go) m_Objects.Add(go);
            return obj;
        }

        /// <summary>Builds the scene's root objects (called while the scene loads).</summary>
        internal void BuildScene(string entry)
        {
            var holder = LoadEntry(entry) as GameObject;
            if (!holder) return;
            foreach (Transform child in holder.transform)
            {
                var root = Track(Instantiate(child.gameObject));
                root.name = child.name;
                if (!m_Scenes.Contains(root.scene)) m_Scenes.Add(root.scene);
            }
        }

        public void UnloadMod()
        {
            UnloadMod(false);
        }

        /// <summary>
        /// Closes the mod: its assets go, and the host object with them. With destroyModObjects the
        /// objects made from the mod (instances and scene objects) are destroyed too.
        /// </summary>
        public void UnloadMod(bool destroyModObjects)
        {
            if (destroyModObjects) DestroyModObjects();
            if (m_Bundle) m_Bundle.Unload(true);
            m_Bundle = null;
            Mod.Forget(this);
            DestroyImmediate(gameObject);
        }

        /// <summary>Destroys the objects made from the mod's assets and unloads the scenes loaded from it.</summary>
        public void DestroyModObjects()
        {
            m_Objects.ForEach(Destroy);
            m_Objects.Clear();
            foreach (var scene in m_Scenes.Where(s => s.isLoaded))
            {
                foreach (var root in scene.GetRootGameObjects()) Destroy(root);
                if (SceneManager.sceneCount > 1) SceneManager.UnloadSceneAsync(scene);
            }
            m_Scenes.Clear();
        }

        internal sealed class ModNameData : IModNameInfo
        {
            public string ModName { get; set; }
            public string ModVersion { get; set; }
            public string ModCoreVersion { get; set; }
        }

        public sealed class ModInfo
        {
            internal ModInfo(ModNameData d, string fileName)
            {
                d.ModName = d.ModName ?? fileName;
                d.ModVersion = d.ModVersion ?? "1.0.0";
                ModCoreVersion = d.ModCoreVersion ?? Shared.ModVersion<UModVersion>.VersionString;
                NameInfo = d;
            }

            public IModNameInfo NameInfo { get; private set; }
            /// <summary>The uMod version the mod was exported with.</summary>
            public string ModCoreVersion { get; private set; }
        }
    }

    /// <summary>A mod's named assets (every entry but the special ones).</summary>
    public sealed class ModAssetCollection
    {
        readonly ModHost m_Host;
        internal readonly string[] Names;
        internal ModAssetCollection(ModHost host, string[] names) { m_Host = host; Names = names; }

        /// <summary>The asset with that path, file name, or file name without extension (ignoring case), else null.</summary>
        public ModAsset Find(string name)
        {
            var entry = Names.FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase))
                        ?? Names.FirstOrDefault(n => string.Equals(Path.GetFileName(n), name, StringComparison.OrdinalIgnoreCase)
                                                     || string.Equals(Path.GetFileNameWithoutExtension(n), name, StringComparison.OrdinalIgnoreCase));
            return entry != null && m_Host.IsModActive ? new ModAsset(m_Host, entry) : null;
        }

        public ModAsset[] FindAll()
        {
            return m_Host.IsModActive ? Names.Select(n => new ModAsset(m_Host, n)).ToArray() : new ModAsset[0];
        }
    }

    public sealed class ModAsset
    {
        readonly ModHost m_Host;
        readonly string m_Entry;
        UnityEngine.Object m_Object;
        internal ModAsset(ModHost host, string entry) { m_Host = host; m_Entry = entry; }

        internal string Name { get { return Path.GetFileNameWithoutExtension(m_Entry); } }
        /// <summary>True while the mod the asset comes from is loaded.</summary>
        public bool IsAlive { get { return m_Host && m_Host.IsModActive; } }
        /// <summary>The asset itself, loaded on first use.</summary>
        public UnityEngine.Object AssetObject { get { return Load(); } }

        public UnityEngine.Object Load()
        {
            if (!m_Object) m_Object = IsAlive ? m_Host.LoadEntry(m_Entry) : null;
            return m_Object;
        }

        /// <summary>Loading is always done at once here, whatever the flag.</summary>
        public UnityEngine.Object Load(bool async)
        {
            return Load();
        }

        public T Instantiate<T>() where T : UnityEngine.Object
        {
            return m_Host.Track(UnityEngine.Object.Instantiate(AssetObject) as T);
        }

        public T Instantiate<T>(Vector3 position, Quaternion rotation) where T : UnityEngine.Object
        {
            return m_Host.Track(UnityEngine.Object.Instantiate(AssetObject, position, rotation) as T);
        }
    }

    public sealed class ModSceneCollection
    {
        readonly ModHost m_Host;
        readonly string[] m_Entries;
        internal ModSceneCollection(ModHost host, string[] entries) { m_Host = host; m_Entries = entries; }

        /// <summary>The first scene of the mod, or null when it has none.</summary>
        public ModSceneAsset DefaultScene { get { return m_Entries.Length > 0 ? new ModSceneAsset(m_Host, m_Entries[0]) : null; } }
    }

    public sealed class ModSceneAsset
    {
        readonly ModHost m_Host;
        readonly string m_Entry;
        internal ModSceneAsset(ModHost host, string entry) { m_Host = host; m_Entry = entry; }

        internal string Name { get { return Path.GetFileNameWithoutExtension(m_Entry); } }

        /// <summary>Loads the scene in the next frame, beside the open scenes or (not additive) in place of them.</summary>
        public ModAsyncOperation LoadAsync(bool additive)
        {
            PlayerLoop.RegisterScene(Name, () => m_Host.BuildScene(m_Entry));
            var op = m_Host.IsModActive ? SceneManager.LoadSceneAsync(Name, additive ? LoadSceneMode.Additive : LoadSceneMode.Single) : null;
            return new ModAsyncOperation(() => op == null || op.isDone) { IsSuccessful = op != null };
        }
    }
}
