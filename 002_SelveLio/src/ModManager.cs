/*
 * Keeps uMod mods and the scenes opened from them under a Unity singleton that survives scene
 * loads. Media mods are cached per mod folder path as AppModHost entries, and each entry holds its
 * ModScene objects keyed by media id. Caps on hosts and scenes evict the least recently used
 * entry, judged by UsedTime stamps that are refreshed whenever Host or ModHost is read.
 * LoadMediaMod resolves a folder, loads or reuses its host, and asks it for the media's scene; it
 * waits until the scene's load coroutine marks it valid, then shows only that scene and logs the
 * app paths. Custom mods are kept in a separate path-keyed table, and unloads end with a deferred
 * asset unload and garbage collection.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using LorbeRel.Model;
using UMod;
using LorbeRel;

/// <summary>
/// Instance is set in Awake, so it must not be read before this component has woken; a later
/// ModManager's Awake replaces it.
/// </summary>
public class ModManager : MonoBehaviour
{
    /// <summary>
    /// Set only in SwitchScene, to the host of the scene shown last; ModName gives "" until then.
    /// </summary>
    public UMod.ModHost MainHost { get; private set; } = null;

    /// <summary>
    /// Caps the scene total across all cached hosts; CheckTotalModScene evicts when the total
    /// reaches it. With a value of 1, LoadMediaMod also clears custom mods while no main scene is
    /// loaded.
    /// </summary>
    [NonSerialized] public int MaxModSceneCount = 1;
    /// <summary>
    /// Caps cached hosts; with 0, SaveAppModHost keeps nothing and returns null.
    /// </summary>
    [NonSerialized] public int MaxAppModCount = 1;
    /// <summary>
    /// Keys are mod folder paths compared ignoring case, so paths differing only in letter case
    /// share one entry.
    /// </summary>
    private Dictionary<string, AppModHost> CachedAppModHosts = new Dictionary<string, AppModHost>(StringComparer.OrdinalIgnoreCase);
    private Dictionary<string, ModHost> customHosts = new Dictionary<string, ModHost>(StringComparer.OrdinalIgnoreCase);

    private static ModManager _instance;
    public static ModManager Instance => _instance;
    /// <summary>
    /// The scene shown last; its modApp is deactivated before the next one is shown.
    /// </summary>
    private ModScene CurrentModScene;
    public string ModName {
        get {
            if (MainHost == null) {
                return "";
            }
            return MainHost.name;
        }
    }

    #region Unity Events

    void Awake() {
        _instance = this;
    }

    void Start() {
        // Keeps the manager and its cached hosts alive across scene loads.
        DontDestroyOnLoad(gameObject);
    }
        
    #endregion


    #region Manage AppModHost

    public bool HasCachedAppHost(string path) {
        return CachedAppModHosts.ContainsKey(path);
    }

    /// <summary>
    /// Throws KeyNotFoundException for an uncached path, so callers check HasCachedAppHost first.
    /// </summary>
    public AppModHost RetriveCachedAppHost(string path) {
        return CachedAppModHosts[path];
    }

    /// <summary>
    /// Matches by mod name, not by path, and returns null when nothing matches; reading Host
    /// refreshes UsedTime on each entry compared until the match.
    /// </summary>
    public AppModHost RetriveAppModHost(ModHost host) {
        return CachedAppModHosts.Values.FirstOrDefault(h => h.Host.name == host.name);
    }

    /// <summary>
    /// Returns null for an empty path, a null host or a zero cap. A cached path gets its host
    /// replaced, which refreshes UsedTime and ReleaseNoteData. Otherwise a full table first loses
    /// its oldest entry, so with a cap of 1 the count stays at 1.
    /// </summary>
    public AppModHost SaveAppModHost(string path, ModHost host) {
        if (path.IsNullOrEmpty() || host == null || MaxAppModCount == 0) {
            return null;
        }
        
        if (HasCachedAppHost(path)) {
            CachedAppModHosts[path].Host = host;
            return CachedAppModHosts[path];
        }

        if (CachedAppModHosts.Count >= MaxAppModCount) {
            DeleteOldAppModHost();
        }
        AppModHost appModHost = new AppModHost(host);
        CachedAppModHosts.Add(path, appModHost);
        return appModHost;
    }

    public void DeleteOldAppModHost() {
        // The earliest UsedTime is picked. On an empty table FirstOrDefault gives a default pair
        // with a null Key, so nothing is deleted.
        var oldModHost = CachedAppModHosts.OrderBy(ch => ch.Value.UsedTime).FirstOrDefault();
        if (oldModHost.Key != null) {
            DeleteAppModHost(oldModHost.Key);
        }
    }

    public void DeleteAppModHost(string path) {
        // Dispose unloads the host's mod before the entry is removed; unused assets are unloaded
        // at the end of the frame.
        RetriveCachedAppHost(path).Dispose();
        CachedAppModHosts.Remove(path);
        StartCoroutine(DelayUnloadResources());
    }

    private void DeleteAppModHost(ModHost host) {
        // With no match the key is null, the path overload throws on it, and the catch turns the
        // call into a no-op.
        var matchHost = CachedAppModHosts.FirstOrDefault(h => h.Value.Host.name == host.name);
        try {
            DeleteAppModHost(matchHost.Key);
        } catch { }
    }

    #endregion


    #region Wrap AppHostMod

    public bool HasMainModSceneLoaded {
        get {
            return CachedAppModHosts.Values.Any(apphost => apphost.HasMainModScene);
        }
    }

    /// <summary>
    /// Sums scenes over all hosts. LoadModScene passes this to LoadAsync after its new scene is
    /// already stored, so the first scene sees 1 (false) and a second sees 2 (true).
    /// </summary>
    public bool HasModSceneLoaded {
        get {
            return CachedAppModHosts.Values.Sum(apphost => apphost.ModSceneCount) > 1;
        }
    }

    /// <summary>
    /// The load runs as a coroutine, so this returns before the scene is shown.
    /// </summary>
    public void LoadMediaMod(MMMedia media, bool IsMain = false, UnityAction<MMMedia> mediaSceneDisplayed = null) {
        if (MaxModSceneCount == 1 && !HasMainModSceneLoaded) {
            ClearCustomMod();
        }
        StartCoroutine( LoadMediaScene(media, IsMain, mediaSceneDisplayed) );
    }

    IEnumerator LoadMediaScene(MMMedia media, bool IsMain = false, UnityAction<MMMedia> mediaSceneDisplayed = null) {
        string modFilePath = GetExistingModPath(media);
        AppModHost appModHost;

        // A cached folder reuses its host without reloading the mod.
        if (HasCachedAppHost(modFilePath)) {
            appModHost = RetriveCachedAppHost(modFilePath);
        } else {
            // A mod of that name that is loaded but not cached under this path is first removed by
            // name, and a frame passes before the reload.
            if (Mod.IsModLoaded(Path.GetFileName(modFilePath))) {
                DeleteAppModHost(Mod.GetLoadedMod(Path.GetFileName(modFilePath)));
                yield return null;
            }
            media.AppModName = Path.GetFileName(modFilePath);
            // The .umod file is expected inside the folder under the folder's own name: folder
            // "D:\Apps\Quiz" gives "D:\Apps\Quiz/Quiz.umod". It is kept in a field so
            // OnResolvePath can return it.
            _modAppPath = $"{modFilePath}/{media.AppModName}.umod";
            Uri modFileURI = new Uri(_modAppPath);

            // Removing before adding keeps a single subscription however many loads run.
            Mod.OnResolveReference -= OnResolvePath;
            Mod.OnResolveReference += OnResolvePath;
            appModHost = SaveAppModHost(modFilePath, Mod.Load(modFileURI, true));
        }
        // No host is kept (a zero cap, or a load that gave no host): there is no scene to show.
        if (appModHost == null) {
            yield break;
        }

        MagicMirrorManager.Instance.ReleaseNote = appModHost.ReleaseNoteData;

        // GetModScene returns the cached scene or creates one and starts loading it. The wait ends
        // when LoadModScene sets IsValid, which is already true for a cached scene.
        ModScene targetedModScene = appModHost.GetModScene(media);
        targetedModScene.IsMainMedia = IsMain;
        yield return new WaitUntil(() => targetedModScene.IsValid);
        SwitchScene(targetedModScene);

        mediaSceneDisplayed?.Invoke(media);
        yield break;
    }

    private string _modAppPath;
    /// <summary>
    /// Every reference the loader asks to resolve maps to the .umod path set last in
    /// LoadMediaScene.
    /// </summary>
    Uri OnResolvePath(IModNameInfo info) {
        return new Uri(_modAppPath);
    }

    /// <summary>
    /// ToList copies the hosts before each is disposed. CurrentModScene and MainHost are left as
    /// they were.
    /// </summary>
    public void ClearMediaMod() {
        CachedAppModHosts.Values.ToList().ForEach(host => host.Dispose());
        CachedAppModHosts.Clear();
        StartCoroutine( DelayUnloadResources() );
    }

    /// <summary>
    /// Runs before a new scene is stored, so with a cap of 3 and 3 scenes held, the least recently
    /// used non-main scene is removed to make room. When every scene is main media nothing is
    /// removed and the total can exceed the cap.
    /// </summary>
    public void CheckTotalModScene() {
        if (CachedAppModHosts.Values.Sum(apphost => apphost.ModSceneCount) >= MaxModSceneCount) {
            ModScene modSceneToRemove = CachedAppModHosts.Values.SelectMany(apphost => apphost.ModScenes.Values).ToList()
                                            .OrderBy(s => s.UsedTime).Where(s => !s.IsMainMedia).FirstOrDefault();
            if (modSceneToRemove != null) {
                modSceneToRemove.ModHost.RemoveModScene(modSceneToRemove);
            }
        }
    }

    private void SwitchScene(ModScene modScene) {
        int sceneCount = SceneManager.sceneCount;

        if (CurrentModScene != null && CurrentModScene.modApp != null) {
            CurrentModScene.modApp.SetActive(false);
        }
        CurrentModScene = modScene;
        
        // Reading ModHost and Host refreshes UsedTime on both the scene and its host, marking them
        // as recently used.
        MainHost = modScene.ModHost.Host;
        
        if (CurrentModScene.modApp != null) {
            CurrentModScene.modApp.SetActive(true);
        }

        // Root objects are switched on only in the target scene and off in all others, and the
        // target becomes the active scene.
        for (int i = 0; i < sceneCount; i++) {
            var scene = SceneManager.GetSceneAt(i);
            var active = scene == modScene.scene;
            var gos = scene.GetRootGameObjects();
            int goCount = scene.rootCount;
            for (int j = 0; j < goCount; j++) {
                gos[j].SetActive(active);
            }
            if (active) {
                SceneManager.SetActiveScene(scene);
            }
        }

        // Collects the application's paths to log them against their common base: with base
        // "D:\MM", "D:\MM\Json" is logged as "~\Json".
        IMMApplication app = DorvaRoInterop.Instance.Application;
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("AppAssetPath", app.AppAssetPath);
        dict.Add("JsonPath", app.JsonPath);
        dict.Add("MMAssetBundleDir", app.MMAssetBundleDir);
        dict.Add("MMCustomBundleDir", app.MMCustomBundleDir);
        dict.Add("MMCustomSkiningDir", app.MMCustomSkiningDir);
        dict.Add("MMCustomAudioDir", app.MMCustomAudioDir);
        dict.Add("MediaAssetPath", app.MediaAssetPath);
        dict.Add("CustomModDir", app.CustomModDir);
        dict.Add("ModAssetDir", app.ModAssetDir);
        var basePath = GetBasePath(dict.Values.ToArray());
        var sb = new System.Text.StringBuilder();
        sb.Append("[Path List] Base : " + basePath + Environment.NewLine);
        foreach (var item in dict)
        {
            var _fullPath = System.IO.Path.GetFullPath(item.Value);
            if (!basePath.IsNullOrEmpty() && !_fullPath.Equals( basePath, StringComparison.OrdinalIgnoreCase)) {
                _fullPath = _fullPath.Replace( basePath, "~" );
            }
            sb.AppendFormat("{0}: {1}", item.Key, _fullPath + Environment.NewLine);
        }
        sb.Length--;
        LoggerManager.Info(sb.ToString());

        // Assets released by hiding the previous scene are unloaded at the end of the frame.
        StartCoroutine( DelayUnloadResources() );
    }

    #endregion


    #region Load & Unload CustomMod

    public void LoadCustomMod(string path, bool autoActivate = false) {
        StartCoroutine( _LoadCustomMod(path, autoActivate) );
    }
    /// <summary>
    /// An existing file gets up to 5 load attempts, one per frame; after a throw, unused assets are
    /// unloaded before the next try. Success on a later try logs an error with the try count. A
    /// missing file, or a path already in customHosts, goes straight to the failure log.
    /// </summary>
    public IEnumerator _LoadCustomMod(string path, bool autoActivate = false) {
        int TryCount = 5;
        int TriedCount = 0;

        if (File.Exists(path)) {
            while (!customHosts.ContainsKey(path) && TryCount-- > 0) {
                try {
                    TriedCount++;
                    var result = Mod.Load(new Uri(path), autoActivate);
                    customHosts.Add(path, result);
                    if (TriedCount != 1) {
                        Debug.LogError("Load Custom Mod Failed and retry (" + TriedCount + ") : " + path );
                    }
                    yield break;
                } catch {
                    UnloadResources();
                }
                yield return null;
            }
        }
        Debug.LogError( "Failed to load Custom Mod : " + path );
    }

    public void LoadCustomModAsync(string path, bool autoActivate = false) {
        StartCoroutine( _LoadCustomModAsync(path, autoActivate) );
    }
    /// <summary>
    /// Makes up to 3 attempts, each waiting on its operation; the first success is stored. Three
    /// failures end without a log.
    /// </summary>
    public IEnumerator _LoadCustomModAsync(string path, bool autoActivate = false) {
        int TryCount = 3;
        while (TryCount-- > 0) {
            var op = Mod.LoadAsync(new Uri(path), autoActivate);
            yield return op;
            if (op.IsSuccessful) {
                ModHost result = op.Result;
                customHosts.Add(path, result);
                yield break;
            }
        }
    }

    public void GetCustomMod() {}

    /// <summary>
    /// Each host is unloaded with its own catch, so one failure is logged and the rest still
    /// unload.
    /// </summary>
    public void ClearCustomMod() {
        foreach(string path in customHosts.Keys) {
            try {
                customHosts[path].UnloadMod(false);
            } catch(Exception e) {
                LoggerManager.Error(e);
            } 
        }
        customHosts.Clear();
    }

    public void UnloadModScene() {
        
    }

    public void UnloadAsync(UnityAction callback = null) {
        // ToList copies the keys because each deletion removes from the table. OnModUnload and the
        // callback fire at once, before the deferred asset unloads run.
        CachedAppModHosts.Keys.ToList().ForEach(DeleteAppModHost);
        OnModUnload.Invoke();
        callback?.Invoke();
    }

    #endregion


    #region Commons

    IEnumerator DelayUnloadResources() {
        // The current frame finishes with the released objects before unused assets are unloaded.
        yield return new WaitForEndOfFrame();
        UnloadResources();
    }

    void UnloadResources() {
        Resources.UnloadUnusedAssets();
        // The second collection reclaims objects freed by the finalizers the first one queued.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }

    public UnityEvent OnModUnload = new UnityEvent();

    #endregion
    


    /// <summary>
    /// One loaded mod host and the scenes opened from it, keyed by media id ignoring case.
    /// </summary>
    public class AppModHost {
        public AppModHost(ModHost host) {
            Host = host;
        }   
        
        public int ModSceneCount => ModScenes.Count;
        public bool HasMainModScene => ModScenes.Values.Any(s => s.IsMainMedia);
        
        public Dictionary<string, ModScene> ModScenes = new Dictionary<string, ModScene>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Refreshed on every read or write of Host, so any access counts as use for eviction.
        /// </summary>
        public DateTime UsedTime;
        public string ReleaseNoteData = "";
        private ModHost _host;
        public ModHost Host {
            get {
                UsedTime = System.DateTime.Now;
                return _host; 
            }   
            set {
                _host = value;
                UsedTime = System.DateTime.Now;
                // The Unity object test skips a null or destroyed host, leaving the previous note
                // in place.
                if (_host) {
                    var note = _host.Assets.Find( "ReleaseNote.txt" );
                    ReleaseNoteData = ( note != null && note.IsAlive ) ? note.AssetObject.ToString() : "";
                }
            }
        }   

        public void RemoveModScene(ModScene scene) {
            if ( ModScenes.ContainsValue( scene ) ) {
                // The evicted scene is unloaded too, or scenes loaded additively would pile up.
                if (scene.scene.isLoaded) {
                    SceneManager.UnloadSceneAsync(scene.scene);
                }
                scene.Dispose();
                // The key is looked up by value, since the caller holds only the scene.
                ModScenes.Remove(ModScenes.FirstOrDefault(s => s.Value == scene).Key);
            }
        }

        /// <summary>
        /// Enforces the global scene cap before the new scene is stored, so this scene can't be the
        /// one evicted. Loading runs on the ModManager's coroutine runner, so the scene returned is
        /// not valid yet.
        /// </summary>
        public ModScene GetModScene(MMMedia media) {
            if (ModScenes.ContainsKey(media.Id)) {
                return ModScenes[media.Id];
            }
            ModManager.Instance.CheckTotalModScene();

            ModScene modScene = new ModScene(this, media);
            ModScenes.Add(media.Id, modScene);

            MMScheduleDataManager.Instance.SetInteractableBlocker(3f);

            ModManager.Instance.StartCoroutine(LoadModScene(modScene, media));
            return modScene;
        }

        public IEnumerator LoadModScene(ModScene modScene, MMMedia media) {
            ModAsyncOperation op = _host.Scenes.DefaultScene.LoadAsync(ModManager.Instance.HasModSceneLoaded);
            yield return op;

            // Takes the last scene in SceneManager's list as the one just loaded.
            modScene.scene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
            yield return new WaitUntil(() => modScene.scene.isLoaded);
                
            // Searches every MonoBehaviour, including inactive ones, and keeps the first IModApp
            // found in this scene.
            modScene.modApp = Resources.FindObjectsOfTypeAll<MonoBehaviour>().OfType<IModApp>().Where(app => app.gameObject.scene == modScene.scene).FirstOrDefault();
            if (modScene.modApp != null) {
                modScene.modApp.gameObject.name = media.Id;
                modScene.modApp.SetupEvent( media );

                var gos = modScene.scene.GetRootGameObjects();
                int goCount = modScene.scene.rootCount;
                // The other root objects move under the mod app, keeping world positions, so
                // toggling the mod app's object toggles them too.
                for (int j = 0; j < goCount; j++) {
                    if (gos[j] != modScene.modApp.gameObject) {
                        gos[j].transform.SetParent( modScene.modApp.gameObject.transform, true);
                    }
                }
            }
            // Set even when no mod app was found, so LoadMediaScene's wait ends once the scene has
            // loaded.
            modScene.IsValid = true;
        }

        /// <summary>
        /// Clears the scene objects, then unloads the mod itself.
        /// </summary>
        public void Dispose() {
            ModScenes.Values.ToList().ForEach(scene => scene.Dispose());
            ModScenes.Clear();
            _host.UnloadMod(true);
        }
    
    }

    /// <summary>
    /// One media's scene from an AppModHost; reading ModHost refreshes UsedTime for eviction.
    /// </summary>
    public class ModScene {
        public ModScene(AppModHost modHost, MMMedia media) {
            UsedTime = DateTime.Now;

            _modHost = modHost;
            Media = media;
        }
        
        public DateTime UsedTime;
        public MMMedia Media { get; private set; } = null;
        AppModHost _modHost;
        public AppModHost ModHost { 
            get {
                UsedTime = DateTime.Now;
                return _modHost;
            }   
        }   

        public IModApp modApp;
        public Scene scene;
        public bool IsMainMedia = false;

        private string _ModPath;
        private bool _isValid = false;

        public bool IsValid { 
            get { 
                return _isValid;
            } 
            set {
                _isValid = value; 
            }
        }

        /// <summary>
        /// Drops references only; the Unity scene stays loaded unless the caller unloads it, as
        /// RemoveModScene does.
        /// </summary>
        public void Dispose() {
            Media = null;
            _modHost = null;
            modApp = null;
        }
    }   


    /// <summary>
    /// Tries the first subfolder of AppAssetPath\App, then
    /// Apps\&lt;SubType&gt;_&lt;AppVersion&gt;\&lt;SubType&gt;, then Apps\&lt;SubType&gt;; SubType
    /// "Quiz" with AppVersion "2" gives Apps\Quiz_2\Quiz. The last fallback is returned even when
    /// it doesn't exist, made absolute.
    /// </summary>
    public static string GetExistingModPath(MMMedia media) {
        string result = "";

        string checkPath = Path.Combine(DorvaRoInterop.Instance.Application.AppAssetPath, "App");
        if (Directory.Exists(checkPath)) {
            result = Directory.GetDirectories(checkPath).FirstOrDefault();
        }
        
        if (!Directory.Exists(result)) {
            if (!media.AppVersion.IsNullOrEmpty()) {
                result = Path.Combine(MMApplication.DEFAULT_APPASSET_DIRNAME, Path.Combine(@"Apps\" + media.SubType + "_" + media.AppVersion, media.SubType));
            }
            if (!Directory.Exists(result)) {
                result = Path.Combine(MMApplication.DEFAULT_APPASSET_DIRNAME, @"Apps\" + media.SubType);
            }
        }

        if (!result.IsNullOrEmpty()) {
            result = Path.GetFullPath(result);
        }
        return result;
    }

    /// <summary>
    /// Returns the common leading folder of the paths. Fewer than two paths, or no shared first
    /// part, give "". "D:\MM\Json" and "D:\MM\Assets" share "D:" and "MM", giving "D:\MM".
    /// </summary>
    public static string GetBasePath(params string[] paths) {
        if (paths == null || paths.Length <= 1) {
            return "";
        }

        List<List<string>> _PathParts = new List<List<string>>();
        foreach (var path in paths)
        {
            List<string> _PathPart = new List<string>(Path.GetFullPath( path.Trim( Path.DirectorySeparatorChar ) ).Split( Path.DirectorySeparatorChar ));
            _PathParts.Add(_PathPart);
        }
        int _sameCount = 0;
        // Every list's length is checked before indexing, so the loop stops at the shortest path.
        while(_PathParts.All(list => list.Count > _sameCount && _PathParts[0].Count > _sameCount && list[_sameCount].Equals(_PathParts[0][_sameCount], StringComparison.InvariantCultureIgnoreCase)))
        {
            _sameCount++;
        }
        if (_sameCount == 0) {
            return "";
        }
        var sbStr = new System.Text.StringBuilder();
        for (int i = 0; i < _sameCount; i++)
        {
            sbStr.Append(_PathParts[0][i] + Path.DirectorySeparatorChar);
        }
        // Drops the separator appended after the last shared part.
        sbStr.Length--;
        return sbStr.ToString();
    }

}
