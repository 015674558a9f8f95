/*
 * Caches Unity AssetBundles loaded from files, keyed by their combined directory-and-file path,
 * and hands out GameObject assets from them through coroutines. GetBundleAsset runs
 * LoadAssetBundle on the singleton Instance, waits for it, then loads the named asset
 * asynchronously and passes it to a callback. All state is static and shared: paths being loaded,
 * pending load requests, loaded bundles, and a map from bundle file name to the path it was loaded
 * from. ResetBundleData and the unload methods release bundles with Unload(false).
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using LorbeRel;

public sealed class BundleManager : ManagerBehaviour<BundleManager>
{
    /// <summary>
    /// Paths with a load in progress; a second request for the same path waits until its path
    /// leaves this list.
    /// </summary>
    public static List<string> LoadingAssetBundles = new List<string>();
    /// <summary>
    /// Loaded bundles keyed by the full Path.Combine result, not by the bundle file name.
    /// </summary>
    public static Dictionary<string, AssetBundle> LoadedAssetBundles = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Bundle file name to the path it was loaded from, at most one path per name.
    /// </summary>
    public static Dictionary<string, string> LoadedAssetBundleNames = new Dictionary<string, string>();
    /// <summary>
    /// Pending file requests, kept so ResetBundleData can unload bundles that finish loading after
    /// a reset.
    /// </summary>
    static List<AssetBundleCreateRequest> LoadingRequests = new List<AssetBundleCreateRequest>();
    public static void ResetBundleData()
    {
        // Coroutines stop first so an in-flight load cannot add a bundle back after the caches are
        // cleared; the bundle such a load still brings in is unloaded here instead. Unload(false)
        // keeps objects already instantiated from the bundle.
        Instance.StopAllCoroutines(); LoadingAssetBundles.Clear();
        foreach (var request in LoadingRequests) if (request.assetBundle) request.assetBundle.Unload(false); LoadingRequests.Clear();
        foreach (AssetBundle bundle in LoadedAssetBundles.Values)
        {
            bundle.Unload(false);
        }; LoadedAssetBundles.Clear();
    }
    /// <summary>
    /// The key must match the combined path used at load time; an empty or unknown path leaves
    /// everything unchanged.
    /// </summary>
    public static void UnloadBundle(string path = "")
    {
        if(!path.IsNullOrEmpty() && LoadedAssetBundles.ContainsKey(path))
        {
            LoadedAssetBundles[path].Unload(false); LoadedAssetBundles.Remove(path);
        }
    }
    /// <summary>
    /// Replaces a bundle already stored under the path without unloading it, and Dictionary.Add
    /// throws if the name is still mapped, so callers must clear the name first as LoadAssetBundle
    /// does through VarifyAssetBundle.
    /// </summary>
    public static void AddAssetBundle(string path, string name, AssetBundle bundle)
    {
        if (LoadedAssetBundles.ContainsKey(path)) { LoadedAssetBundles[path] = bundle; } else { LoadedAssetBundles.Add(path, bundle); }; LoadedAssetBundleNames.Add(name, path);
    }
    /// <summary>
    /// Example: with "hair" mapped to "Old/hair", loading "hair" from "New" unloads the Old/hair
    /// bundle and removes the mapping, so only one bundle per file name stays loaded.
    /// </summary>
    public static void VarifyAssetBundle(string path, string name)
    {
        if (LoadedAssetBundleNames.ContainsKey(name))
        {
            string prev_path = LoadedAssetBundleNames[name]; if (LoadedAssetBundles.ContainsKey(prev_path)) { LoadedAssetBundles[prev_path].Unload(false); LoadedAssetBundles.Remove(prev_path); }
            LoadedAssetBundleNames.Remove(name);
        }
    }
    public static IEnumerator LoadAssetBundle(string bundleDir, string bundleName)
    {
        // A missing file ends the coroutine quietly, and nothing is added to any cache.
        string bundlePath = System.IO.Path.Combine(bundleDir, bundleName); if (!System.IO.File.Exists(bundlePath)) yield break;
        while (LoadingAssetBundles.Count > 0 && LoadingAssetBundles.Contains(bundlePath)) yield return 0;
        // Reached after such a wait or on a later call; an already loaded path is reused.
        if (LoadedAssetBundles.Count > 0 && LoadedAssetBundles.ContainsKey(bundlePath)) yield break;
        VarifyAssetBundle(bundlePath, bundleName);
        var bundleLoadRequest = AssetBundle.LoadFromFileAsync(bundlePath); LoadingRequests.Add(bundleLoadRequest);
        if (!LoadingAssetBundles.Contains(bundlePath)) LoadingAssetBundles.Add(bundlePath);
        // The request is dropped from both pending lists whether or not it produced a bundle.
        yield return bundleLoadRequest; LoadingRequests.Remove(bundleLoadRequest);
        if(LoadingAssetBundles.Contains(bundlePath)) LoadingAssetBundles.Remove(bundlePath);
        // A failed load leaves no entry, which GetBundleAsset then treats as a missing asset.
        if (bundleLoadRequest.assetBundle) AddAssetBundle(bundlePath, bundleName, bundleLoadRequest.assetBundle);
    }
    /// <summary>
    /// Must run as a coroutine; completeAction receives null when the bundle file is missing, the
    /// asset name is empty, or the asset is not a GameObject.
    /// </summary>
    public static IEnumerator GetBundleAsset(string bundleDir, string bundleName, string bundleAssetName, System.Action<GameObject> completeAction)
    {
        // Runs the load on the singleton Instance and waits until it finishes before reading the
        // cache.
        yield return Instance.StartCoroutine(LoadAssetBundle(bundleDir, bundleName));
        string path = System.IO.Path.Combine(bundleDir, bundleName);
        GameObject result = null; if (LoadedAssetBundles.ContainsKey(path) && !bundleAssetName.IsNullOrEmpty())
        {
            yield return 0; var request = LoadedAssetBundles[path].LoadAssetAsync<GameObject>(bundleAssetName);
            while (request.progress < 0.9f || !request.isDone) yield return null;
            yield return request; if (request != null || request.isDone) result = request.asset as GameObject; else yield break;
        };
        // Only logs when an asset name was given, so an empty name yields null silently.
        if (result == null && bundleAssetName != string.Empty) Debug.Log(string.Format("@@@[FAILED TO GET BUNDLE ASSET {0} FROM {1}]", bundleAssetName.ToUpper(), bundleName.ToUpper()));
        completeAction(result);
    }
    /// <summary>
    /// Stores this component as _instance; the static methods reach it through Instance to start
    /// and stop coroutines.
    /// </summary>
    protected override void Awake() {
        _instance = this;
    }
    void Update()
    {
        
    }
}
