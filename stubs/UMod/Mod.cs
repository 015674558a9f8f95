// Stand-in for uMod 2.0, the host that loads app mods at run time (namespaces UMod and UMod.Shared).
// A .umod file has a plain format of this stand-in's own: a zip archive whose entries are the mod's assets,
// read as the AssetBundle stand-in reads them (stubs/UnityEngine/Media/AssetBundle.cs: *.prefab XML ->
// GameObject, *.txt/*.json ... -> TextAsset, images -> Texture2D), plus three kinds of special entries:
//   umod.json             the name info: {"ModName":"Foo","ModVersion":"1.2.0","ModCoreVersion":"2.0"}
//                         (without it: the file name, "1.0.0" and this host's version);
//   *.dll                 the mod's script assemblies, loaded when the mod is activated;
//   Scenes/<Name>.prefab  a scene: loading it opens a scene <Name> whose root objects are copies of the
//                         prefab's children. The first scene entry is the default scene.
// Mods name no other mods here, so OnResolveReference is kept for the callers but never asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;

namespace UMod
{
    /// <summary>The name and version a mod was exported with.</summary>
    public interface IModNameInfo
    {
        string ModName { get; }
        string ModVersion { get; }
    }

    /// <summary>Loads .umod files and keeps the hosts of the loaded mods, by name.</summary>
    public static class Mod
    {
        static readonly List<ModHost> s_Loaded = new List<ModHost>();

        /// <summary>Asked for the location of a mod that another mod refers to.</summary>
        public static event Func<IModNameInfo, Uri> OnResolveReference;

        /// <summary>
        /// Loads the mod at the path (a .umod file, or a folder holding one) and, with autoActivate,
        /// activates it. A mod of the same name that is already loaded is handed back. A missing or
        /// unreadable file throws.
        /// </summary>
        public static ModHost Load(Uri path, bool autoActivate = true)
        {
            string file = path.LocalPath;
            if (Directory.Exists(file))
                file = Directory.GetFiles(file, "*.umod").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault()
                       ?? throw new FileNotFoundException("No .umod file in the mod folder", file);
            file = Path.GetFullPath(file);
            byte[] data = File.ReadAllBytes(file);
            var entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                foreach (var e in zip.Entries.Where(e => !e.FullName.EndsWith("/")))
                    using (var s = e.Open())
                    {
                        var ms = new MemoryStream();
                        s.CopyTo(ms);
                        entries[e.FullName.Replace('\\', '/')] = ms.ToArray();
                    }

            string name = Path.GetFileNameWithoutExtension(file);
            var loaded = GetLoadedMod(name);
            if (loaded) return loaded;

            var host = new GameObject(name).AddComponent<ModHost>();
            UnityEngine.Object.DontDestroyOnLoad(host.gameObject);
            host.Init(file, data, entries);
            s_Loaded.Add(host);
            if (autoActivate) host.Activate();
            return host;
        }

        /// <summary>Load in an operation to yield on; a failure is logged and leaves IsSuccessful false.</summary>
        public static ModAsyncOperation<ModHost> LoadAsync(Uri path, bool autoActivate = true)
        {
            var op = new ModAsyncOperation<ModHost>(() => true);
            try
            {
                op.Result = Load(path, autoActivate);
                op.IsSuccessful = op.Result;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return op;
        }

        public static bool IsModLoaded(string modName)
        {
            return GetLoadedMod(modName);
        }

        /// <summary>The loaded mod known by that file name or mod name (ignoring case), else null.</summary>
        public static ModHost GetLoadedMod(string modName)
        {
            s_Loaded.RemoveAll(h => !h);
            return s_Loaded.FirstOrDefault(h => string.Equals(h.name, modName, StringComparison.OrdinalIgnoreCase)
                                                || string.Equals(h.CurrentMod.NameInfo.ModName, modName, StringComparison.OrdinalIgnoreCase));
        }

        internal static void Forget(ModHost host)
        {
            s_Loaded.Remove(host);
        }
    }

    /// <summary>An operation a coroutine can yield on until it is done.</summary>
    public class ModAsyncOperation : CustomYieldInstruction
    {
        readonly Func<bool> m_IsDone;
        internal ModAsyncOperation(Func<bool> isDone) { m_IsDone = isDone; }

        public bool IsDone { get { return m_IsDone(); } }
        public bool IsSuccessful { get; internal set; }
        public override bool keepWaiting { get { return !IsDone; } }
    }

    public class ModAsyncOperation<T> : ModAsyncOperation
    {
        internal ModAsyncOperation(Func<bool> isDone) : base(isDone) { }
        public T Result { get; internal set; }
    }

    /// <summary>Names this host for ModVersion&lt;T&gt;.</summary>
    public sealed class UModVersion : Shared.VersionTag
    {
        public override string Version { get { return "2.0"; } }
    }

    /// <summary>The Unity version this uMod build is made for.</summary>
    public static class UnitySDKVersion
    {
        public static string VersionString { get { return "2019.4"; } }
    }
}

namespace UMod.Shared
{
    public abstract class VersionTag
    {
        public abstract string Version { get; }
    }

    /// <summary>The version of the uMod part T names.</summary>
    public static class ModVersion<T> where T : VersionTag, new()
    {
        public static string VersionString { get { return new T().Version; } }
    }
}
