/*
 * Loads particle asset packs as uMod mods on demand, one per category, and caches each loaded host
 * by category name. GetAsset and its variants check the cache, load the category's .umod from the
 * Particles folder when it is missing, then look up the named asset. GetAsset(category, name)
 * instantiates a fresh, renamed copy, while GetAsset<T> returns the loaded asset object itself.
 * When the mod manager allows only one mod scene, a media change unloads all cached hosts, and the
 * next request loads them again.
 */
using LorbeRel;
using LorbeRel.Model;
using System;
using System.Collections.Generic;
using System.IO;
using UMod;
using UnityEngine;
using UnityEngine.Events;

public class ParticleModAssetManager : MonoBehaviour, IParticleModAssetManager, IModAssetManager {
    private static ParticleModAssetManager _instance;
    /// <summary>
    /// Creating the GameObject runs Awake at once, which sets _instance, so the first access
    /// already returns the new component.
    /// </summary>
    public static ParticleModAssetManager Instance
    {
        get
        {
            if (!_instance)
            {
                new GameObject("ParticleModAssetManager", typeof(ParticleModAssetManager));
            }
            return _instance;
        }
    }
    /// <summary>
    /// Maps a category name to its loaded mod host; LoadModAssetSet fills it and RemoveModAssets
    /// empties it.
    /// </summary>
    private Dictionary<string, ModHost> ModAssetLibrary;

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
        ModAssetLibrary = new Dictionary<string, ModHost>();
    }
    void Start ()
    {
        MagicMirrorManager.Instance.MediaChanged.AddListener(OnMediaChanged);
    }

    private void OnMediaChanged(MMMedia media)
    {
        if (ModManager.Instance.MaxModSceneCount == 1)
        {
            RemoveModAssets();
        }
    }
    /// <summary>
    /// Unloads each cached host before clearing the table; the loop only reads entries, so the
    /// enumeration stays valid.
    /// </summary>
    public void RemoveModAssets()
    {
        foreach (var category in ModAssetLibrary.Keys)
        {
            ModAssetLibrary[category].UnloadMod();
        }
        ModAssetLibrary.Clear();
    }
    public bool IsModAssetSetExist(string category)
    {
        return ModAssetLibrary.ContainsKey(category);
    }

    public void LoadModAssetSet(string category)
    {
        try
        {
            // For category "Snow" the path becomes AppAssetPath/Particles/Snow/<name>.umod, where
            // <name> is QuickMethods.FileName of the Snow folder path.
            string path = Path.Combine(Path.Combine(DorvaRoInterop.Instance.Application.AppAssetPath, "Particles"), category);
            path = string.Format("{0}/{1}.umod", path, QuickMethods.FileName(path));
            if (File.Exists(path))
            {
                var mod = Mod.Load(new Uri(path), false);
                mod.Activate();
                // Loading again replaces the stored host under the same category.
                if (ModAssetLibrary.ContainsKey(category))
                {
                    ModAssetLibrary[category] = mod;
                }
                else
                {
                    ModAssetLibrary.Add(category, mod);
                }
            }
            else
            {
                // A missing file or a load exception is only logged. Callers then find no host,
                // and GetAsset returns null.
                LoggerManager.Error(string.Format("[Missing ModAsset]Name: {0}, Path: {1}", category, path));
            }
        }
        catch (Exception e)
        {
            LoggerManager.Error(e);
        }
    }
    
    public ModHost GetModAssetSet(string category)
    {
        if (IsModAssetSetExist(category))
        {
            return ModAssetLibrary[category];
        }
        return null;
    }

    public GameObject GetAsset(string category, string assetName)
    {
        if (!IsModAssetSetExist(category))
        {
            LoadModAssetSet(category);
        }
        var assetSet = GetModAssetSet(category);
        // assetSet tests false when loading failed and no host was stored.
        if (assetSet && assetSet.HasAssets)
        {
            var asset = assetSet.Assets.Find(assetName);
            if (asset != null)
            {
                asset.Load();
                var obj = asset.Instantiate<GameObject>();
                // Dropping the "(Clone)" suffix gives the instance the asset's own name, so
                // GameObject.Find with that name can locate it.
                obj.name = obj.name.Replace("(Clone)", "").Trim();
                obj.SetActive(true);
                return obj;
            }
            LoggerManager.Error(string.Format("[No ModAsset Asset] HostName:{0}, AssetName:{1}", category, assetName));
        }
        else LoggerManager.Error(string.Format("[No ModAsset Host] HostName:{0}, AssetName:{1}", category, assetName));
        return null;
    }

    public void GetAssetAsync(string category, string assetName, UnityAction<GameObject> callback)
    {
        GetAssetAsync<GameObject>(category, assetName, callback);
    }

    public T GetAsset<T>(string category, string assetName) where T : UnityEngine.Object
    {
        if (!IsModAssetSetExist(category))
        {
            LoadModAssetSet(category);
        }
        ModHost assetSet = GetModAssetSet(category);
        if (assetSet && assetSet.HasAssets)
        {
            var asset = assetSet.Assets.Find(assetName);
            if (asset != null)
            {
                asset.Load();
                // The cast throws when the asset is not a T; a missing host or asset falls through
                // to null instead.
                return (T)asset.AssetObject;
            }
        }
        return default(T);
    }

    public void GetAssetAsync<T>(string category, string assetName, UnityAction<T> callback) where T : UnityEngine.Object
    {
        // The lookup loads the mod and its asset, which only the main thread may do, so it runs on
        // the caller's thread; the callback gets the result, null included.
        var asset = GetAsset<T>(category, assetName);
        if (callback != null) callback(asset);
    }
}
