using LorbeRel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UMod;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Loads the shared asset mods (an app event's components, popups, layout templates) from
/// "&lt;ModAssetDir&gt;/&lt;category&gt;/&lt;category&gt;.umod" on demand and caches one host per
/// category.
/// </summary>
public class ModAssetManager : MonoBehaviour, IModAssetManager
{
    private static ModAssetManager _instance;
    public static ModAssetManager Instance
    {
        get
        {
            if (!_instance)
            {
                new GameObject("ModAssetManager", typeof(ModAssetManager));
            }
            return _instance;
        }
    }
    private Dictionary<string, ModHost> ModAssetLibrary = new Dictionary<string, ModHost>();

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Loads the category on first use; a missing file is logged and nothing is cached, so the next
    /// call tries again.
    /// </summary>
    public ModHost GetModAssetSet(string category)
    {
        ModHost host;
        if (!ModAssetLibrary.TryGetValue(category, out host) || !host)
        {
            string path = MMApplication.GetModAssetPath(category);
            try
            {
                if (File.Exists(path))
                {
                    host = ModAssetLibrary[category] = Mod.Load(new Uri(path), true);
                }
                else
                {
                    LoggerManager.Error(string.Format("[Missing ModAsset]Name: {0}, Path: {1}", category, path));
                }
            }
            catch (Exception e)
            {
                LoggerManager.Error(e);
            }
        }
        return host;
    }

    private ModAsset FindAsset(string category, string assetName)
    {
        var assetSet = GetModAssetSet(category);
        var asset = assetSet && assetSet.HasAssets ? assetSet.Assets.Find(assetName) : null;
        if (asset == null)
        {
            LoggerManager.Error(string.Format("[No ModAsset Asset] HostName:{0}, AssetName:{1}", category, assetName));
        }
        return asset;
    }

    /// <summary>
    /// Instantiates the named prefab active, with "(Clone)" stripped from its name; null when the
    /// mod or the asset is absent.
    /// </summary>
    public GameObject GetAsset(string category, string assetName)
    {
        var asset = FindAsset(category, assetName);
        if (asset == null)
        {
            return null;
        }
        var obj = asset.Instantiate<GameObject>();
        obj.name = obj.name.Replace("(Clone)", "").Trim();
        obj.SetActive(true);
        return obj;
    }

    /// <summary>
    /// Returns the loaded asset object itself, not an instance.
    /// </summary>
    public T GetAsset<T>(string category, string assetName) where T : UnityEngine.Object
    {
        var asset = FindAsset(category, assetName);
        return asset != null ? asset.AssetObject as T : null;
    }

    public void GetAssetAsync(string category, string assetName, UnityAction<GameObject> callback)
    {
        GetAssetAsync<GameObject>(category, assetName, callback);
    }

    /// <summary>
    /// Looks the asset up in the next frame, on the main thread, and hands it (or null) to the
    /// callback.
    /// </summary>
    public void GetAssetAsync<T>(string category, string assetName, UnityAction<T> callback) where T : UnityEngine.Object
    {
        StartCoroutine(GetAssetNextFrame(category, assetName, callback));
    }

    private IEnumerator GetAssetNextFrame<T>(string category, string assetName, UnityAction<T> callback) where T : UnityEngine.Object
    {
        yield return null;
        var asset = GetAsset<T>(category, assetName);
        if (callback != null) callback(asset);
    }
}
