/*
 * Contract for an embedded web browser: navigation, zoom, resizing, scrolling input, page loading
 * and JavaScript-to-C# callbacks. ComponentFactory's AddBrowserComponent, AddBrowserGUIComponent
 * and AddKeyboard all add the same Browser component and return it through this interface.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace LorbeRel
{
    /// <summary>
    /// The interface for an embedded browser component.
    /// </summary>
    public interface IBrowser
    {
        float Zoom { get; set; }
        string Url { get; set; }

        /// <summary>
        /// Raised after Resize, passing a Texture2D.
        /// </summary>
        event Action<Texture2D> AfterResize;
        event Action onNavStateChange;
        event Action onAnyBrowserDestroyed;
        event Action onAnyBrowserCreated;

        bool CanGoBack { get; }
        bool CanGoForward { get; }
        bool IsLoaded { get; }
        bool IsReady { get; }
        bool EnableInput { get; set; }
        bool IsLoadingRaw { get; }

        void GoBack();
        void GoForward();
        void Stop();
        void ApplyZoom(float value);
        void Reload(bool force = false);
        void OnDestroy();
        void Resize(int width, int height);
        void FeedScrolling(Vector2 mouseScroll, float scrollSpeed);
        /// <summary>
        /// Binds a page-callable name to a callback that receives a string.
        /// </summary>
        void RegisterFunctions(string name, UnityAction<string> callback);
        void Unload();
        void load();
        void ClearCookies();
        void DisableHighlight();
    }
}
