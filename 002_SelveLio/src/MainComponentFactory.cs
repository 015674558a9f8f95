/*
 * Supplies browser, on-screen keyboard and video player components for LorbeRel, returned through
 * its interfaces. Constructing the factory registers it as ComponentFactory.Instance, so the most
 * recently created factory is the one in use. The browser methods reuse a Browser already on the
 * object or add one, while AddKeyboard expects one to be present already.
 */
using UnityEngine;
using RenderHeads.Media.AVProVideo;

using ZenFulcrum.EmbeddedBrowser;

using LorbeRel;
using LorbeRel.Video;

/// <summary>
/// ComponentFactory for Web, Video
/// </summary>
public class MainComponentFactory : IComponentFactory
{
    /// <summary>
    /// UnityWebbrowser WebView Plugin - https://github.com/ZenFulcrum/unity3d-web-browser
    /// </summary>
    public LorbeRel.IBrowser AddBrowserComponent(GameObject targetObject)
    {
        // Add other components
        targetObject.AddComponent<PointerUIMesh>();
        // The mesh variant needs a renderer and OS cursor alongside the mesh pointer input; these
        // are added every call.
        targetObject.AddComponent<MeshRenderer>();
        targetObject.AddComponent<CursorRendererOS>();

        // Add Component
        LorbeRel.IBrowser browser = targetObject.GetComponent<Browser>();
        // An existing Browser is reused rather than duplicated.
        if (browser == null)
        {
            browser = targetObject.AddComponent<Browser>();
        }

        var targetTransform = targetObject.transform;
        int width = 1080;
        // Width is fixed at 1080 and height follows the object's scale ratio, e.g. localScale (2,
        // 1) gives 1080 / 2 * 1 = 540.
        browser.Resize(width, (int)(((float)width / targetTransform.localScale.x) * targetTransform.localScale.y));

        return browser;
    }

    /// <summary>
    /// UnityWebbrowser WebView Plugin - https://github.com/ZenFulcrum/unity3d-web-browser
    /// </summary>
    public LorbeRel.IBrowser AddBrowserGUIComponent(GameObject targetObject)
    {
        // Add other components
        targetObject.AddComponent<PointerUIGUI>();
        targetObject.AddComponent<CursorRendererOS>();

        // Add Component
        LorbeRel.IBrowser browser = targetObject.GetComponent<Browser>();
        if (browser == null)
        {
            browser = targetObject.AddComponent<Browser>();
        }

        return browser;
    }

    public LorbeRel.IBrowser AddKeyboard(GameObject targetKeyboard)
    {
        var uiMesh = targetKeyboard.AddComponent<PointerUIMesh>();

        var keyboard = targetKeyboard.AddComponent<ExternalKeyboard>();
        targetKeyboard.AddComponent<CursorRendererOS>();

        // MeshRenderer and MeshFilter are added only when absent.
        if (!targetKeyboard.GetComponent<MeshRenderer>())
        {
            targetKeyboard.AddComponent<MeshRenderer>();
        }
        var transform = targetKeyboard.GetComponent<Transform>();
        // Places and stretches the keyboard at a fixed local position and scale.
        transform.localPosition = new Vector3(3.45f, 4.87f, -1.5f);
        transform.localScale = new Vector3(13.12f, 3.06f, 1f);

        if (!targetKeyboard.GetComponent<MeshFilter>())
        {
            targetKeyboard.AddComponent<MeshFilter>();
        }

        keyboard.automaticFocus = true;
        uiMesh.maxDistance = 20f;

        // The Browser is fetched, not added, so one must already be on the keyboard object when
        // Resize is called.
        LorbeRel.IBrowser browser = targetKeyboard.GetComponent<Browser>();
        browser.Resize(1500, 300);

        return browser;
    }

    /// <summary>
    /// AVPro Video Player - https://www.renderheads.com/products/avpro-video/
    /// </summary>
    public IProMediaPlayer AddMediaPlayer(GameObject targetObject)
    {
        // A player already on the object is returned as is; AutoOpen off and Loop on are applied
        // only to a newly added one.
        IProMediaPlayer mediaPlayer = targetObject.GetComponent<IProMediaPlayer>();
        if (mediaPlayer == null)
        {
            mediaPlayer = targetObject.AddComponent<MediaPlayer>();
            mediaPlayer.AutoOpen = false;
            mediaPlayer.Loop = true;
        }
        return mediaPlayer;
    }

    public MainComponentFactory()
    {
        ComponentFactory.Instance = this;
    }
}
