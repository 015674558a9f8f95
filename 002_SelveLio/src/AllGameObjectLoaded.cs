/*
 * Loads mod assets once the game objects are ready, through one shared scene object created on
 * first use of the accessor; Awake records that object as the shared instance. Each load request
 * is handed to the UI asset mod manager or the custom mod asset manager, and is skipped when that
 * manager is absent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LorbeRel;

/// <summary>
/// All game object loaded, you can put here anything done after all game object are loaded
/// </summary>
public class AllGameObjectLoaded : MonoBehaviour, IAllGameObjectLoaded
{
    protected static AllGameObjectLoaded _instance;

    public static AllGameObjectLoaded Instance
    {
        get
        {
            // Adding the component runs Awake at once on the new active object, which stores it in
            // _instance, so the return below gives the new component.
            if (_instance == null)
            {
                GameObject AllGameObjectLoaded = new GameObject("AllGameObjectLoaded");
                AllGameObjectLoaded.AddComponent<AllGameObjectLoaded>();
            }

            return _instance;
        }
    }

    // Use this for initialization
    void Awake()
    {
        _instance = this;
    }

    public void LoadUIAssetMod()
    {
        if (ManagerBehaviour<UIAssetModManager>.Instance != null)
        {
            ManagerBehaviour<UIAssetModManager>.Instance.LoadUIAssetMod();
        }
    }

    [Obsolete]
    public void LoadCustomMods()
    {
        // Does exactly what LoadSharedCustomMods does.
        LoadSharedCustomMods();
    }
    public void LoadSharedCustomMods()
    {
        if (ManagerBehaviour<CustomModAssetManager>.Instance != null)
        {
            Debug.Log("Fired: Load Shared Custom Mods");
            ManagerBehaviour<CustomModAssetManager>.Instance.LoadSharedCustomMods();
        }
    }

    public void LoadSessionCustomMods(List<string> mods)
    {
        // An empty list skips the log line; otherwise each name is passed to LoadCustomModSet in
        // list order.
        if (ManagerBehaviour<CustomModAssetManager>.Instance != null && mods.Count > 0)
        {
            Debug.Log("Fired: Load Session Custom Mods");
            mods.ForEach(mod => ManagerBehaviour<CustomModAssetManager>.Instance.LoadCustomModSet(mod));
        }
    }
}
