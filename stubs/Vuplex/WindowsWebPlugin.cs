// Stands in for Vuplex 3D WebView's Windows plug-in, as modified for this project: initialized(url) opens
// a web view on a new object "WebView" and loads url into it ("" opens it blank). Nothing is drawn: the
// view is a MockWebView that fetches the page over HTTP.
using UnityEngine;

namespace Vuplex.WebView
{
    public class WindowsWebPlugin
    {
        public MockWebView initialized(string url)
        {
            var view = new GameObject("WebView").AddComponent<MockWebView>();
            if (!string.IsNullOrEmpty(url))
                view.LoadUrl(url);
            return view;
        }
    }
}
