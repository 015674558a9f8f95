/*
 * Replaces scene UI objects with same-named objects from a uMod package. For each asset in the mod
 * at UIAssetModPath, a scene object whose name matches the asset's is destroyed, and a new
 * instance of the asset takes its place under the same parent. The path must be set before
 * LoadUIAssetMod is called; with no path, or a folder that doesn't exist, nothing is loaded.
 */
using LorbeRel;
using System;
using UMod;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

class UIAssetModManager : ManagerBehaviour<UIAssetModManager>
{
    private Uri _UIAssetModPath;
    protected override void Awake()
    {
        _instance = this;
    }

    public Uri UIAssetModPath
    {
        get
        {
            return _UIAssetModPath;
        }
        set
        {
            _UIAssetModPath = value;
        }
    }

    void Start()
    {
    }

    //Set the original UI to changes 
    public void LoadUIAssetMod()
    {
        Debug.Log("Fired: LoadUIAssetMod()");
        if (_UIAssetModPath != null && System.IO.Directory.Exists(_UIAssetModPath.LocalPath))
        {
            ModHost umod = Mod.Load(_UIAssetModPath, true);
            var umodAsset = umod.Assets.FindAll();
            foreach (var asset in umodAsset)
            {
                var findobj = GameObject.Find(asset.AssetObject.name);
                if (findobj)
                {
                    // The copy is created at the world origin with no rotation; assigning the
                    // parent afterwards keeps that world position.
                    var replacement = asset.Instantiate<GameObject>(Vector3.zero, Quaternion.identity);
                    replacement.name = replacement.name.Replace("(Clone)", "");
                    if (findobj.transform.parent)
                    {
                        // The replaced object's own parent, not the first object of that name.
                        var parentObj = findobj.transform.parent.gameObject;
                        replacement.transform.parent = parentObj.transform;
                    }
                    // Destroy takes effect at the end of the frame, so the old object still exists
                    // while the rest of the loop runs.
                    Destroy(findobj);
                }
            }
        }
    }
}
