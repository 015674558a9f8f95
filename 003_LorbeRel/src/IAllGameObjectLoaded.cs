using System.Collections.Generic;
using UnityEngine;

namespace LorbeRel
{
        /// <summary>
        /// Fire events after all game objects are loaded
        /// </summary>
        public interface IAllGameObjectLoaded
        {
            void LoadUIAssetMod();
            void LoadCustomMods();
            /// <summary>
            /// Takes the mod names for one session; the other loaders take no arguments.
            /// </summary>
            void LoadSessionCustomMods(List<string> mods);
            void LoadSharedCustomMods();
        }
    
}
