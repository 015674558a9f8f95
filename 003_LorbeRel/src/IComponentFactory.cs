using UnityEngine;
using LorbeRel.Video;

namespace LorbeRel
{
    /// <summary>
    /// The interface for adding components (browser, keyboard, media player) to game objects.
    /// </summary>
    public interface IComponentFactory
    {
        IBrowser AddBrowserComponent(GameObject targetObject);
        IBrowser AddBrowserGUIComponent(GameObject targetObject);
        /// <summary>
        /// Returns IBrowser, so any keyboard component added here must implement IBrowser.
        /// </summary>
        IBrowser AddKeyboard(GameObject targetKeyboard);
        IProMediaPlayer AddMediaPlayer(GameObject targetObject);
    }
}
