// Stands in for ZenFulcrum Embedded Browser's Browser (a Chromium view on a texture), as modified for this
// project to implement LorbeRel.IBrowser. Nothing is drawn: setting Url fetches the page over HTTP (or a
// file:// URL from disk) on a worker thread; the result is taken up in Update on the main thread, where
// IsLoaded, the navigation history (back, forward) and onNavStateChange follow it, as in the plug-in.
// No script runs. The page side is the stand-in's own part: QueueAnswer(function, result) sets what the
// page's function returns on its next call (for example the way-finding page's ReadEvent returning
// "RouteCount"), and CallFunction answers from it in Update once the page has loaded; a function with
// nothing queued returns undefined. PageCalls keeps the last calls that the page received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using LorbeRel;
using UnityEngine;
using UnityEngine.Events;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class Browser : MonoBehaviour, IBrowser
    {
        /// <summary>How many of the page's received calls PageCalls keeps.</summary>
        public const int PageCallLimit = 64;

        private readonly List<string> _history = new List<string>();
        private int _historyIndex = -1;
        private string _url = "";
        private bool _loaded;
        private bool _loading;
        private bool _unloaded;
        private int _navigation;
        private bool _navStateChanged;
        private Result _result;
        private CookieContainer _cookies = new CookieContainer();
        private readonly object _lock = new object();
        private readonly Dictionary<string, Queue<string>> _answers = new Dictionary<string, Queue<string>>();
        private readonly List<KeyValuePair<string, JSONNode[]>> _pendingCalls = new List<KeyValuePair<string, JSONNode[]>>();
        private readonly List<Promise<JSONNode>> _pendingPromises = new List<Promise<JSONNode>>();
        private readonly Dictionary<string, UnityAction<string>> _registered = new Dictionary<string, UnityAction<string>>();

        private class Result
        {
            public int Navigation;
            public string Url;
            public int StatusCode;
            public string Text;
            public string Error;
        }

        public event Action<Texture2D> AfterResize;
        public event Action onNavStateChange;
        public event Action onAnyBrowserDestroyed;
        public event Action onAnyBrowserCreated;

        /// <summary>The page's text as fetched ("" before a page has loaded).</summary>
        public string PageText { get; private set; } = "";
        /// <summary>The HTTP status of the page (0 when the request failed).</summary>
        public int StatusCode { get; private set; }
        /// <summary>Why the last page did not load, or null.</summary>
        public string LoadError { get; private set; }
        /// <summary>The calls the page received, oldest first (the last PageCallLimit).</summary>
        public List<KeyValuePair<string, JSONNode[]>> PageCalls { get; } = new List<KeyValuePair<string, JSONNode[]>>();

        public float Zoom { get; set; }
        public bool EnableInput { get; set; } = true;
        public Texture2D Texture { get; private set; }
        public Vector2 ScrollPosition { get; private set; }
        public bool HighlightDisabled { get; private set; }

        public string Url
        {
            get { return _url; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    Clear();
                    return;
                }
                if (_historyIndex + 1 < _history.Count)
                    _history.RemoveRange(_historyIndex + 1, _history.Count - _historyIndex - 1);
                _history.Add(value);
                _historyIndex = _history.Count - 1;
                Navigate(value);
            }
        }

        public bool CanGoBack { get { return _historyIndex > 0; } }
        public bool CanGoForward { get { return _historyIndex >= 0 && _historyIndex < _history.Count - 1; } }
        public bool IsLoaded { get { return _loaded; } }
        public bool IsReady { get { return !_unloaded; } }
        public bool IsLoadingRaw { get { return _loading; } }

        void Awake()
        {
            onAnyBrowserCreated?.Invoke();
        }

        void Update()
        {
            Result result;
            lock (_lock) { result = _result; _result = null; }
            if (result != null && result.Navigation == _navigation)
            {
                _loading = false;
                _loaded = true;
                _url = result.Url;
                if (_historyIndex >= 0) _history[_historyIndex] = result.Url;
                StatusCode = result.StatusCode;
                PageText = result.Text ?? "";
                LoadError = result.Error;
                _navStateChanged = true;
            }
            if (_navStateChanged)
            {
                _navStateChanged = false;
                onNavStateChange?.Invoke();
            }
            if (_loaded && _pendingCalls.Count > 0)
                AnswerCalls();
        }

        /// <summary>Calls the page's script function; the answer comes in a later Update once the page has loaded.</summary>
        public IPromise<JSONNode> CallFunction(string name, params JSONNode[] arguments)
        {
            var promise = new Promise<JSONNode>();
            _pendingCalls.Add(new KeyValuePair<string, JSONNode[]>(name, arguments ?? new JSONNode[0]));
            _pendingPromises.Add(promise);
            return promise;
        }

        /// <summary>The page side: the page's function <paramref name="function"/> returns <paramref name="result"/> on its next call.</summary>
        public void QueueAnswer(string function, string result)
        {
            Queue<string> queue;
            if (!_answers.TryGetValue(function, out queue)) _answers[function] = queue = new Queue<string>();
            queue.Enqueue(result);
        }

        /// <summary>The page side: the page calls a function registered with RegisterFunctions.</summary>
        public bool CallRegistered(string name, string value)
        {
            UnityAction<string> callback;
            if (!_registered.TryGetValue(name, out callback)) return false;
            callback(value);
            return true;
        }

        private void AnswerCalls()
        {
            var calls = _pendingCalls.ToArray();
            var promises = _pendingPromises.ToArray();
            _pendingCalls.Clear();
            _pendingPromises.Clear();
            for (int i = 0; i < calls.Length; i++)
            {
                PageCalls.Add(calls[i]);
                if (PageCalls.Count > PageCallLimit) PageCalls.RemoveAt(0);
                Queue<string> queue;
                var answer = _answers.TryGetValue(calls[i].Key, out queue) && queue.Count > 0 ? new JSONNode(queue.Dequeue()) : JSONNode.Invalid;
                promises[i].Resolve(answer);
            }
        }

        public void GoBack()
        {
            if (!CanGoBack) return;
            _historyIndex--;
            Navigate(_history[_historyIndex]);
        }

        public void GoForward()
        {
            if (!CanGoForward) return;
            _historyIndex++;
            Navigate(_history[_historyIndex]);
        }

        public void Stop()
        {
            if (!_loading) return;
            _navigation++;
            _loading = false;
            _navStateChanged = true;
        }

        public void Reload(bool force = false)
        {
            if (_historyIndex >= 0) Navigate(_history[_historyIndex]);
        }

        public void ApplyZoom(float value)
        {
            Zoom = value;
        }

        public void OnDestroy()
        {
            _navigation++;
            _loading = false;
            onAnyBrowserDestroyed?.Invoke();
        }

        public void Resize(int width, int height)
        {
            Texture = new Texture2D(width, height);
            AfterResize?.Invoke(Texture);
        }

        public void FeedScrolling(Vector2 mouseScroll, float scrollSpeed)
        {
            var position = ScrollPosition + mouseScroll * scrollSpeed;
            ScrollPosition = new Vector2(Mathf.Max(0, position.x), Mathf.Max(0, position.y));
        }

        public void RegisterFunctions(string name, UnityAction<string> callback)
        {
            _registered[name] = callback;
        }

        /// <summary>Closes the page; load() opens it again.</summary>
        public void Unload()
        {
            _navigation++;
            _loading = false;
            _loaded = false;
            _unloaded = true;
            PageText = "";
            _navStateChanged = true;
        }

        /// <summary>Opens the page again after Unload; does nothing while the page is open.</summary>
        public void load()
        {
            if (!_unloaded) return;
            _unloaded = false;
            if (_historyIndex >= 0) Navigate(_history[_historyIndex]);
        }

        public void ClearCookies()
        {
            _cookies = new CookieContainer();
        }

        public void DisableHighlight()
        {
            HighlightDisabled = true;
        }

        private void Clear()
        {
            _navigation++;
            _url = "";
            _loading = false;
            _loaded = false;
            PageText = "";
            StatusCode = 0;
            LoadError = null;
            _navStateChanged = true;
        }

        /// <summary>Starts fetching <paramref name="url"/>: the page's script state (queued answers, pending calls) goes.</summary>
        private void Navigate(string url)
        {
            int navigation = ++_navigation;
            _url = url;
            _loaded = false;
            _answers.Clear();
            _pendingCalls.Clear();
            _pendingPromises.Clear();
            ScrollPosition = Vector2.zero;
            _navStateChanged = true;
            if (_unloaded) return;
            _loading = true;
            var cookies = _cookies;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var result = Fetch(url, cookies);
                result.Navigation = navigation;
                lock (_lock) _result = result;
            });
        }

        private static Result Fetch(string url, CookieContainer cookies)
        {
            var result = new Result { Url = url };
            try
            {
                var request = WebRequest.Create(url);
                request.Timeout = 30000;
                var http = request as HttpWebRequest;
                if (http != null)
                {
                    http.CookieContainer = cookies;
                    // Chromium does not send loopback addresses through a proxy.
                    if (http.RequestUri.IsLoopback) http.Proxy = null;
                }
                using (var response = Fetched(request))
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    result.Url = response.ResponseUri.ToString();
                    result.StatusCode = response is HttpWebResponse h ? (int)h.StatusCode : 200;
                    result.Text = reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                result.Error = e.Message;
            }
            return result;
        }

        /// <summary>The response, also for an HTTP error status (the page shows the server's error page).</summary>
        private static WebResponse Fetched(WebRequest request)
        {
            try { return request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { return e.Response; }
        }
    }
}
