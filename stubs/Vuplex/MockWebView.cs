// Stands in for Vuplex 3D WebView's web view (MockWebView is the plug-in's view for machines without its
// native browser; nothing is drawn here either). LoadUrl fetches the page over HTTP on a worker thread with
// the cookies that all views share; Update takes the result up on the main thread (IsLoaded, PageText).
// The cookie methods are the ones MockCookieManager forwards to.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public class MockWebView : MonoBehaviour
    {
        private static CookieContainer _cookies = new CookieContainer();
        private readonly object _lock = new object();
        private int _navigation;
        private Action _loaded;

        public string Url { get; private set; } = "";
        public bool IsLoaded { get; private set; }
        public int StatusCode { get; private set; }
        public string PageText { get; private set; } = "";
        public string LoadError { get; private set; }

        /// <summary>
        /// Vuplex's MockWebView loads no web content and only logs its calls; this one really
        /// fetches the page and its text.
        /// </summary>
        public void LoadUrl(string url)
        {
            int navigation = ++_navigation;
            Url = url;
            IsLoaded = false;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                string text = null, error = null, finalUrl = url;
                int status = 0;
                try
                {
                    var request = WebRequest.Create(url);
                    request.Timeout = 30000;
                    if (request is HttpWebRequest http)
                    {
                        http.CookieContainer = _cookies;
                        if (http.RequestUri.IsLoopback) http.Proxy = null;
                    }
                    WebResponse response;
                    try { response = request.GetResponse(); }
                    catch (WebException e) when (e.Response != null) { response = e.Response; }
                    using (response)
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        finalUrl = response.ResponseUri.ToString();
                        status = response is HttpWebResponse h ? (int)h.StatusCode : 200;
                        text = reader.ReadToEnd();
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                lock (_lock)
                    _loaded = () =>
                    {
                        if (navigation != _navigation) return;
                        Url = finalUrl;
                        StatusCode = status;
                        PageText = text ?? "";
                        LoadError = error;
                        IsLoaded = true;
                    };
            });
        }

        void Update()
        {
            Action loaded;
            lock (_lock) { loaded = _loaded; _loaded = null; }
            loaded?.Invoke();
        }

        public static Task<bool> DeleteCookies(string url, string cookieName = null)
        {
            var uri = new Uri(url);
            bool deleted = false;
            foreach (System.Net.Cookie cookie in _cookies.GetCookies(uri))
            {
                if (cookieName != null && cookie.Name != cookieName) continue;
                cookie.Expired = true;
                deleted = true;
            }
            return Task.FromResult(deleted);
        }

        public static Task<Cookie[]> GetCookies(string url, string cookieName = null)
        {
            var cookies = _cookies.GetCookies(new Uri(url)).Cast<System.Net.Cookie>()
                .Where(c => !c.Expired && (cookieName == null || c.Name == cookieName))
                .Select(c => new Cookie
                {
                    Name = c.Name,
                    Value = c.Value,
                    Domain = c.Domain,
                    Path = c.Path,
                    ExpirationDate = c.Expires == DateTime.MinValue ? 0 : (int)(c.Expires.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds,
                    IsSecure = c.Secure,
                    IsHttpOnly = c.HttpOnly
                }).ToArray();
            return Task.FromResult(cookies);
        }

        public static Task<bool> SetCookie(Cookie cookie)
        {
            if (cookie == null || string.IsNullOrEmpty(cookie.Name) || string.IsNullOrEmpty(cookie.Domain))
                return Task.FromResult(false);
            var c = new System.Net.Cookie(cookie.Name, cookie.Value ?? "", cookie.Path ?? "/", cookie.Domain)
            {
                Secure = cookie.IsSecure,
                HttpOnly = cookie.IsHttpOnly
            };
            if (cookie.ExpirationDate > 0)
                c.Expires = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(cookie.ExpirationDate);
            _cookies.Add(c);
            return Task.FromResult(true);
        }
    }
}
