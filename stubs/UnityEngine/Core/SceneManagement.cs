// Stand-in for UnityEngine.SceneManagement: a scene is a named set of root objects. There are no scene
// files: LoadScene makes an empty scene and runs the builder registered for its name
// (PlayerLoop.RegisterScene); loads happen at the start of the next frame, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        static int s_NextHandle;
        public readonly int handle = ++s_NextHandle;
        public string name, path;
        public int buildIndex;
        public bool isLoaded;
    }

    public partial struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }

        public int handle { get { return m_Data != null ? m_Data.handle : 0; } }
        public string name { get { return m_Data?.name; } set { if (m_Data != null) m_Data.name = value; } }
        public string path { get { return m_Data?.path ?? ""; } }
        public int buildIndex { get { return m_Data != null ? m_Data.buildIndex : -1; } }
        public bool isLoaded { get { return m_Data != null && m_Data.isLoaded; } }
        public bool IsValid() { return m_Data != null; }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        /// <summary>
        /// For an invalid or unloaded scene Unity throws ArgumentException, but this stub throws
        /// nothing: it filters the live roots by the scene's data, so an invalid scene gives the
        /// roots that have no scene.
        /// </summary>
        public GameObject[] GetRootGameObjects() { return SceneManager.Roots(m_Data).ToArray(); }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Data == rhs.m_Data; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Data != rhs.m_Data; }
        public bool Equals(Scene other) { return m_Data == other.m_Data; }
        public override bool Equals(object other) { return other is Scene && Equals((Scene)other); }
        public override int GetHashCode() { return handle; }
    }

    public partial class SceneManager
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<SceneData> s_Scenes = new List<SceneData>();
        static SceneData s_Active, s_DontDestroy, s_Building;
        internal static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<KeyValuePair<AsyncOperation, Action>> s_Pending = new List<KeyValuePair<AsyncOperation, Action>>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() { Clear(); }

        internal static SceneData ActiveSceneData { get { return s_Building ?? s_Active; } }
        internal static void Register(GameObject go) { s_Objects.Add(go); }
        internal static void Unregister(GameObject go) { s_Objects.Remove(go); }
        internal static IEnumerable<GameObject> Roots(SceneData scene)
        {
            return s_Objects.Where(g => !g.m_Destroyed && g.transform.parent == null && g.m_Scene == scene);
        }
        internal static IEnumerable<GameObject> AllRoots()
        {
            return s_Objects.Where(g => !g.m_Destroyed && g.transform.parent == null).ToArray();
        }
        internal static int RootIndex(Transform t)
        {
            var go = t.gameObject;
            return go == null ? 0 : Roots(go.m_Scene).ToList().IndexOf(go);
        }
        internal static void MoveToDontDestroyOnLoad(GameObject root) { root.m_Scene = s_DontDestroy; }

        public static int sceneCount { get { return s_Scenes.Count; } }
        public static Scene GetActiveScene() { return new Scene(s_Active); }
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.m_Data == null || !scene.m_Data.isLoaded || !s_Scenes.Contains(scene.m_Data)) return false;
            s_Active = scene.m_Data;
            return true;
        }
        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Scenes.Count) throw new ArgumentException("Invalid scene index");
            return new Scene(s_Scenes[index]);
        }
        public static Scene GetSceneByName(string name) { return new Scene(s_Scenes.FirstOrDefault(s => s.name == name || s.path == name)); }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneBuildIndex, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // The build index here is the name's position among the registered builders' keys,
            // where Unity takes it from the build settings list.
            var name = s_Builders.Keys.ElementAtOrDefault(sceneBuildIndex);
            if (name == null) { Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings"); return null; }
            return LoadSceneAsync(name, mode);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Action build;
            if (!s_Builders.TryGetValue(sceneName, out build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            // Unlike Unity's, this operation completes all at once at the start of the next frame.
            // Its progress does not climb in between, and there is no allowSceneActivation to hold
            // it back.
            var op = new AsyncOperation();
            s_Pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Load(sceneName, mode, build)));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.m_Data == null || !s_Scenes.Contains(scene.m_Data) || s_Scenes.Count == 1) return null;
            var op = new AsyncOperation();
            s_Pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Unload(scene.m_Data)));
            return op;
        }

        /// <summary>Runs the loads and unloads asked for since the last frame (called by the player loop).</summary>
        internal static void ProcessPending()
        {
            foreach (var p in s_Pending.ToArray())
            {
                                s_Pending.Remove(p);
                p.Value();
                p.Key.Complete();
            }
        }

        static void Load(string name, LoadSceneMode mode, Action build)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in s_Scenes.ToArray()) Unload(s);
            // The path is always made from the name under Assets/Scenes, where Unity gives the
            // scene asset's own path.
            var scene = new SceneData { name = name, path = "Assets/Scenes/" + name + ".unity", buildIndex = s_Builders.Keys.ToList().IndexOf(name), isLoaded = true };
            s_Scenes.Add(scene);
            if (mode == LoadSceneMode.Single) s_Active = scene;
            var before = s_Building;
            s_Building = scene;
            try { if (build != null) build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_Building = before; }
            if (sceneLoaded != null) sceneLoaded(new Scene(scene), mode);
        }

        /// <summary>
        /// Unloading raises no event in this stub, where Unity raises sceneUnloaded.
        /// </summary>
        static void Unload(SceneData scene)
        {
            foreach (var root in Roots(scene).ToArray()) root.DestroyNow();
            scene.isLoaded = false;
            s_Scenes.Remove(scene);
            if (s_Active == scene && s_Scenes.Count > 0) s_Active = s_Scenes[0];
        }

        internal static void Clear()
        {
            s_Objects.Clear();
            s_Scenes.Clear();
            s_Pending.Clear();
            s_Builders.Clear();
            s_DontDestroy = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, isLoaded = true };
            s_Active = new SceneData { name = "Main", path = "Assets/Scenes/Main.unity", buildIndex = 0, isLoaded = true };
            s_Scenes.Add(s_Active);
            s_Building = null;
        }
        internal static IEnumerable<GameObject> DontDestroyRoots() { return Roots(s_DontDestroy); }
    }
}
