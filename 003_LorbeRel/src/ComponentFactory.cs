using LorbeRel;
using LorbeRel.Video;
using UnityEngine;

/// <summary>
/// A very simple Factory pattern to facilitate component(object, script or plugin) adding to gameobjects.
/// </summary>
public partial class ComponentFactory
    : MonoBehaviour
{

    // List of all the supported components by the Factory
    public enum Component { OfflineBrowser, Keyboard, MediaPlayer,}
    /// <summary>
    /// These static methods mirror IComponentFactory, but this class does not implement it. Each
    /// call adds another component, even if the object already has one.
    /// </summary>
    public static IBrowser AddBrowserComponent(GameObject targetObject)
    {
        return targetObject.AddComponent<ZenFulcrum.EmbeddedBrowser.Browser>();
    }

    public static IBrowser AddBrowserGUIComponent(GameObject targetObject)
    {
        return targetObject.AddComponent<ZenFulcrum.EmbeddedBrowser.Browser>();
    }

    public static IBrowser AddKeyboard(GameObject targetKeyboard)
    {
        // The keyboard component is returned as IBrowser, so it must implement that interface.
        return targetKeyboard.AddComponent<ZenFulcrum.EmbeddedBrowser.Browser>();
    }
    // Providers implementations
    public static IProMediaPlayer AddMediaPlayer(GameObject targetObject)
    {
        return targetObject.AddComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
    }
}
