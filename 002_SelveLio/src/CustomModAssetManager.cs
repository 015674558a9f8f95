/*
 * Keeps mod hosts loaded from .umod files, keyed by category, where each category is a subfolder
 * of the configured custom-mod directory. GetAsset loads a category the first time it is asked
 * for, then finds, loads and instantiates the named asset and parents it under a
 * "SessionCustomMods" container built in Start. When the media changes and ModManager allows only
 * one mod scene, every host is unloaded and forgotten. Awake must run before Start, since Start
 * and the public methods use the library it creates. A helper also builds standalone UI canvases.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UMod;

using LorbeRel;
using LorbeRel.Model;

/// <summary>
/// Manager custom mod downloaded by AssetBundleDownloader.
/// </summary>
public class CustomModAssetManager : ManagerBehaviour<CustomModAssetManager>, ICustomModAssetManager
{
    #region ICustomModAssetManager

    /// <summary>
    /// Parent of every instance GetAsset creates and the object RemoveCustomMods empties; it is set
    /// in Start, so both rely on Start having run.
    /// </summary>
    private Transform Container;
    /// <summary>
    /// Loaded hosts keyed by category, which doubles as the subfolder and file name used to locate
    /// the .umod.
    /// </summary>
    private Dictionary<string, ModHost> CustomModLibrary;

    /// <summary>
    /// Instantiate
    /// </summary>
    protected override void Awake()
    {
        // Sets the singleton instance and creates the library in Awake, so it exists before any
        // Start method that might call into this manager.
        _instance = this;
        this.CustomModLibrary = new Dictionary<string, ModHost>();
    }

    private void Start()
    {
        /// Add session_container
        var container_ui = new GameObject("SessionCustomMods");
        // Instantiate clones the template under this object with its local transform kept, and the
        // "(Clone)" suffix is stripped so the child is named SessionCustomMods.
        Container = Instantiate(container_ui, this.transform, false).transform;
        Container.name = Container.name.Replace("(Clone)", "");

        MagicMirrorManager.Instance.MediaChanged.AddListener(this.OnMediaChanged);
    }

    private void OnMediaChanged(MMMedia media)
    {
        // Hosts are unloaded only in single-mod-scene mode; keys are not removed inside the
        // foreach, which would break the enumerator, but cleared afterwards in one call.
        if(ModManager.Instance.MaxModSceneCount == 1)
        {
            foreach (var key in CustomModLibrary.Keys)
            {
                CustomModLibrary[key].UnloadMod(true);
            }
            CustomModLibrary.Clear();
        }
    }

    /// <summary>
    /// Check CustomMod bundle downloaded
    /// </summary>
    public bool IsCustomModSetExist(string category)
    {
        return this.CustomModLibrary.ContainsKey(category);
    }

    /// <summary>
    /// Load UModfile and assets 
    /// </summary>
    public void LoadCustomModSet(string category)
    {
        try
        {
            var customModPath = Path.Combine(DorvaRoInterop.Instance.Application.CustomModDir, category);
            // The file is named after its folder, e.g. category "Weather" gives
            // ".../Weather/Weather.umod" when FileName yields the last path segment.
            customModPath = string.Format("{0}/{1}.umod", customModPath, customModPath.FileName());

            if (File.Exists(customModPath))
            {
                // An already loaded category is skipped, so repeated calls neither reload it nor
                // make Add throw on a duplicate key.
                if (!this.CustomModLibrary.ContainsKey(category))
                {
                    var mod = Mod.Load(new Uri(customModPath), false);
                    mod.Activate();

                    this.CustomModLibrary.Add(category, mod);
                }
            }
            else
            {
                LoggerManager.Error(string.Format("[Missing CustomMod]Name: {0}, Path: {1}", category, customModPath));
            }
        }
        catch (Exception e)
        {
            LoggerManager.Error(e);
        }
    }

    /// <summary>
    /// Returns null for an unknown category rather than throwing.
    /// </summary>
    public ModHost GetCustomModSet(string category)
    {
        if (IsCustomModSetExist(category))
        {
            return this.CustomModLibrary[category];
        }

        return null;
    }

    public GameObject GetAsset(string category, string assetName)
    {
        // Lazy load: a failed load leaves the category absent, which the check below reports as a
        // missing host.
        if (!IsCustomModSetExist(category))
        {
            this.LoadCustomModSet(category);
        }

        var customMod = this.GetCustomModSet(category);
        // The host's bool conversion rejects a null host, and a host without assets is treated the
        // same way.
        if (customMod && customMod.HasAssets)
        {
            var asset = customMod.Assets.Find(assetName);

            if (asset != null)
            {
                asset.Load(true);

                var instance = asset.Instantiate<GameObject>();
                // The instance is renamed without "(Clone)", activated, and parented with
                // worldPositionStays false so its local position and scale are kept under the
                // container.
                instance.name = instance.name.Replace("(Clone)", "").Trim();
                instance.SetActive(true);
                instance.transform.SetParent(this.Container.transform, false);
                return instance;
            }
            else
            {
                LoggerManager.Error(string.Format("[No CustomMod Asset] HostName:{0}, AssetName:{1}", category, assetName));
            }
        }
        else
        {
            LoggerManager.Error(string.Format("[No CustomMod Host] HostName:{0}, AssetName:{1}", category, assetName));
        }

        return null;
    }

    /// <summary>
    /// Load all umods in custommod folder
    /// </summary>
    public void LoadSharedCustomMods()
    {
        Debug.Log("DirC: " + DorvaRoInterop.Instance.Application.CustomModDir);
        if (Directory.Exists(DorvaRoInterop.Instance.Application.CustomModDir))
        {
            var subDirs = Directory.GetDirectories(DorvaRoInterop.Instance.Application.CustomModDir);
            foreach (var subDir in subDirs)
            {
                Debug.Log("Dir: " + subDir);
                // Builds the path the same way as LoadCustomModSet, but hands loading to
                // ModManager, skipping folders whose name is already a library key.
                var customModPath = string.Format("{0}/{1}.umod", subDir, subDir.FileName());
                
                if (!this.CustomModLibrary.ContainsKey(subDir.FileName()))
                    ModManager.Instance.LoadCustomMod(customModPath, true);
            }
        }
    }

    /// <summary>
    /// Remove All custommod UI from Container
    /// </summary>
    public void RemoveCustomMods()
    {
        if (Container.transform.childCount == 0)
        {
            return;
        }
        // Runs backwards because DestroyImmediate removes the child at once and shifts later
        // indices down; counting down keeps every index valid.
        for (int i = Container.transform.childCount - 1; i >= 0; i--)
        {
            var destroyObj = Container.transform.GetChild(i).gameObject;
            GameObject.DestroyImmediate(destroyObj);
        }
    }

    public Transform CreateCanvas(string name, Transform parent, RenderMode renderMode, Camera camera, int sortingOrder, CanvasScaler.ScaleMode scaleMode, CanvasScaler.ScreenMatchMode screenMatchMode, Vector2 referenceResolution)
    {
        var newGameObject = new GameObject(name);

        var newCanvas = newGameObject.AddComponent<Canvas>();
        newCanvas.renderMode = renderMode;
        newCanvas.worldCamera = camera;
        newCanvas.sortingOrder = sortingOrder;
        // The plane distance reuses the sorting order, so a camera-space canvas with order 5 sits
        // 5 units from the camera.
        newCanvas.planeDistance = sortingOrder;

        var newScaler = newGameObject.AddComponent<CanvasScaler>();
        newScaler.uiScaleMode = scaleMode;
        newScaler.screenMatchMode = screenMatchMode;
        newScaler.referenceResolution = referenceResolution;

        // The parent is set with worldPositionStays true, and a GraphicRaycaster is added so the
        // canvas's UI receives pointer events.
        newGameObject.GetComponent<RectTransform>().SetParent(parent, true);
        newGameObject.AddComponent<GraphicRaycaster>();

        return newGameObject.transform;
    }
    #endregion
}
