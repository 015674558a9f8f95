/*
 * Contract for loading and removing custom mod sets and fetching their assets by category and
 * name.
 */
using UnityEngine;

namespace LorbeRel
{
    public interface ICustomModAssetManager
    {
        GameObject GetAsset(string category, string assetName);
        void LoadCustomModSet(string CustomMod);
        void LoadSharedCustomMods();
        void RemoveCustomMods();
    }

}
