using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using LorbeRel;
using LorbeRel.Model;
using UnityEngine;

namespace MagicMirror.Tests
{
    /// <summary>
    /// Builds the test mods: .umod files in the uMod stand-in's format (a zip of assets, prefabs in the
    /// AssetBundle stand-in's XML, Scenes/*.prefab as scenes), whose scripts are the program's and
    /// LorbeRel's own types.
    /// </summary>
    public static partial class TestMods
    {
        public const string ReleaseNote = "{\"Versions\":[" +
            "{\"Major\":1,\"Minor\":2,\"Build\":0,\"Unreleased\":false,\"Notes\":[{\"Message\":\"Photo frames\",\"Type\":\"Added\"}]}," +
            "{\"Major\":1,\"Minor\":1,\"Build\":0,\"Unreleased\":false,\"Notes\":[{\"Message\":\"Timeout\",\"Type\":\"Fixed\"}]}]}";

        public static string Prefab(string name, string components = "", string children = "")
        {
            return "<GameObject name=\"" + name + "\">" + components + children + "</GameObject>";
        }

        public static string Component<T>()
        {
            return "<Component type=\"" + typeof(T).FullName + ", " + typeof(T).Assembly.GetName().Name + "\" />";
        }

        /// <summary>Writes the .umod at path; entries are (name, text) pairs.</summary>
        public static string Write(string path, params string[] entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
                for (int i = 0; i < entries.Length; i += 2)
                    using (var w = new StreamWriter(zip.CreateEntry(entries[i]).Open(), new UTF8Encoding(false)))
                        w.Write(entries[i + 1]);
            return path;
        }

        /// <summary>
        /// The app mod Foo 1.2.0 under Apps\Foo_1.2\Foo: a scene with the AppController and a stage, and
        /// its release note; plus the shared mod Badge (Mods/Badge) holding a component prefab.
        /// </summary>
        public static void WriteApp(string dataPath)
        {
            Write(Path.Combine(dataPath, "Apps", "Foo_1.2", "Foo", "Foo.umod"),
                "umod.json", "{\"ModName\":\"Foo\",\"ModVersion\":\"1.2.0\",\"ModCoreVersion\":\"2.0\"}",
                "ReleaseNote.txt", ReleaseNote,
                "Scenes/FooScene.prefab", Prefab("Scene", "", Prefab("App", Component<AppController>()) + Prefab("Stage")));
            Write(Path.Combine(dataPath, "Mods", "Badge", "Badge.umod"),
                "Badge.prefab", Prefab("Badge", Component<ComponentController>()));
        }

        public static MMMedia AppMedia(string id)
        {
            return new MMMedia { Id = id, SubType = "Foo", AppVersion = "1.2", Type = "App",
                JsonData = "{\"Components\":[{\"Name\":\"Badge\",\"States\":[\"Start\"]}]}" };
        }

        static string s_DataPath;

        /// <summary>A temporary data folder, set as Application.dataPath (after PlayerLoop.Reset).</summary>
        public static string NewDataPath()
        {
            PlayerLoop.Reset();
            KioskStore.ClearApplication();
            var dir = Path.Combine(Path.GetTempPath(), "mm-mods-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            s_DataPath = Application.dataPath;
            Application.dataPath = dir;
            return dir;
        }

        /// <summary>Destroys the test's objects, puts dataPath back and deletes the data folder.</summary>
        public static void Cleanup(string dir)
        {
            PlayerLoop.Reset();
            KioskStore.ClearApplication();
            Application.dataPath = s_DataPath;
            Directory.Delete(dir, true);
        }
    }
}
