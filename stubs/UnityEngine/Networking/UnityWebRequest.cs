// Stand-in for UnityEngine.Networking.UnityWebRequest: a real HTTP call through System.Net.Http, run on a
// worker thread; SendWebRequest returns an AsyncOperation that a coroutine can yield. file:// URLs read
// local files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        protected override bool IsDone()
        {
            if (webRequest != null && webRequest.isDone && !base.IsDone()) Complete();
            return base.IsDone();
        }
    }

    public partial class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        string m_Url;
        string m_Method = kHttpVerbGET;
        volatile bool m_Done;
        bool m_Sent;
        long m_ResponseCode;
        string m_Error;
        Result m_Result = Result.InProgress;
        ulong m_UploadedBytes, m_DownloadedBytes;
        /// <summary>
        /// Both stay at -1 until RunHttp sets upload to 0 just before sending, then jump to 1 once
        /// the whole response is read (file: URLs set only download). They never show partial
        /// progress the way Unity's do as bytes move; downloadedBytes and uploadedBytes are
        /// likewise filled in only at the end.
        /// </summary>
        float m_UploadProgress = -1f, m_DownloadProgress = -1f;
        CancellationTokenSource m_Cancel;
        UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { this.uri = uri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) { this.uri = uri; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }
        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri.AbsoluteUri, method, downloadHandler, uploadHandler) { }

        // ---- settings ----
        public string url
        {
            get { return m_Url; }
            set { CheckNotSent(); m_Url = NormalizeUrl(value); }
        }
        public Uri uri { get { return new Uri(m_Url); } set { url = value.OriginalString; } }
        public string method
        {
            get { return m_Method; }
            set
            {
                CheckNotSent();
                if (string.IsNullOrEmpty(value)) throw new ArgumentException("Cannot set a UnityWebRequest's method to an empty or null string");
                m_Method = value.ToUpperInvariant();
            }
        }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// Stored and disposed, but never passed to HttpClientHandler, so the platform's default
        /// certificate validation decides HTTPS trust; Unity calls the handler's
        /// ValidateCertificate when one is set.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        /// <summary>Seconds before the request is aborted; 0 waits for ever.</summary>
        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;

        static string NormalizeUrl(string value)
        {
            if (value == null) return null;
            if (value.IndexOf("://", StringComparison.Ordinal) < 0 && !value.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                value = "http://" + value;
            return value;
        }
        void CheckNotSent()
        {
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify it");
        }

        /// <summary>
        /// Any non-empty name is accepted here, and a Content-Length set this way is later dropped
        /// in RunHttp rather than rejected; Unity throws for a set of reserved header names.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            CheckNotSent();
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a request header with a null value");
            m_RequestHeaders[name] = value;
        }
        public string GetRequestHeader(string name) { string v; return m_RequestHeaders.TryGetValue(name, out v) ? v : null; }
        public string GetResponseHeader(string name)
        {
            string v;
            return m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out v) ? v : null;
        }
        public Dictionary<string, string> GetResponseHeaders() { return m_ResponseHeaders == null ? null : new Dictionary<string, string>(m_ResponseHeaders); }

        // ---- state ----
        public bool isDone { get { return m_Done; } }
        public bool isModifiable { get { return !m_Sent; } }
        public long responseCode { get { return m_ResponseCode; } }
        public Result result { get { return m_Done ? m_Result : Result.InProgress; } }
        public string error { get { return m_Done ? m_Error : null; } }
        [Obsolete] public bool isNetworkError { get { return result == Result.ConnectionError; } }
        [Obsolete] public bool isHttpError { get { return result == Result.ProtocolError; } }
        public ulong uploadedBytes { get { return m_UploadedBytes; } }
        public ulong downloadedBytes { get { return m_DownloadedBytes; } }
        public float uploadProgress { get { return m_UploadProgress; } }
        public float downloadProgress { get { return m_DownloadProgress; } }

        // ---- sending ----
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_Sent = true;
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            if (m_Url == null)
            {
                Fail(Result.ConnectionError, "URL not set");
                return m_Operation;
            }
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            byte[] body = null;
            if (uploadHandler != null)
            {
                var f = uploadHandler as UploadHandlerFile;
                try { body = f != null ? f.Read() : uploadHandler.data; }
                catch (IOException e) { Fail(Result.DataProcessingError, e.Message); return m_Operation; }
            }
            var headers = new Dictionary<string, string>(m_RequestHeaders, StringComparer.OrdinalIgnoreCase);
            if (body != null && !headers.ContainsKey("Content-Type"))
                headers["Content-Type"] = uploadHandler.contentType ?? "application/octet-stream";
            string u = m_Url, verb = m_Method;
            var token = m_Cancel.Token;
            Task.Run(() => Run(u, verb, headers, body, token));
            return m_Operation;
        }
        [Obsolete("Use SendWebRequest.")]
        public AsyncOperation Send() { return SendWebRequest(); }

        public void Abort()
        {
            if (m_Done || !m_Sent) return;
            m_Aborted = true;
            m_Cancel?.Cancel();
        }

        void Fail(Result r, string error)
        {
            m_Result = r;
            m_Error = error;
            if (r == Result.ConnectionError || r == Result.DataProcessingError) downloadHandler?.Abort();
            if (downloadHandler != null) downloadHandler.m_Error = error;
            downloadHandler?.Finish();
            m_Done = true;
        }

        void Run(string u, string verb, Dictionary<string, string> headers, byte[] body, CancellationToken token)
        {
            try
            {
                if (u.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) RunFile(u);
                else RunHttp(u, verb, headers, body, token).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException)
            {
                Fail(Result.ConnectionError, m_Aborted ? "Request aborted" : "Request timeout");
            }
            catch (Exception e)
            {
                Fail(Result.ConnectionError, ConnectionMessage(e));
            }
        }
        volatile bool m_Aborted;

        static string ConnectionMessage(Exception e)
        {
            for (var x = e; x != null; x = x.InnerException)
            {
                var we = x as WebException;
                if (we != null)
                {
                    if (we.Status == WebExceptionStatus.NameResolutionFailure) return "Cannot resolve destination host";
                    if (we.Status == WebExceptionStatus.Timeout) return "Request timeout";
                    if (we.Status == WebExceptionStatus.TrustFailure || we.Status == WebExceptionStatus.SecureChannelFailure) return "Unable to complete SSL connection";
                }
                var se = x as System.Net.Sockets.SocketException;
                if (se != null && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound) return "Cannot resolve destination host";
            }
            return "Cannot connect to destination host";
        }

        /// <summary>The local path a file: URL names (file:///C:/x and file:///x both work).</summary>
        internal static string FilePath(string fileUrl)
        {
            string s = Uri.UnescapeDataString(fileUrl.Substring(5));
            string t = s.TrimStart('/', '\\');
            if (t.Length >= 2 && t[1] == ':') return t;
            return Path.DirectorySeparatorChar == '\\' && s.StartsWith("//") && !s.StartsWith("///") ? "\\\\" + t : "/" + t;
        }

        void RunFile(string u)
        {
            string path = FilePath(u);
            if (!File.Exists(path))
            {
                m_ResponseCode = 0;
                Fail(Result.ConnectionError, "Cannot connect to destination host");
                return;
            }
            byte[] data = File.ReadAllBytes(path);
            m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "Content-Length", data.Length.ToString() } };
            m_ResponseCode = 200;
            Deliver(data, null);
        }

        async Task RunHttp(string u, string verb, Dictionary<string, string> headers, byte[] body, CancellationToken token)
        {
            var handler = new HttpClientHandler
            {
                AllowAutoRedirect = redirectLimit > 0,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                UseCookies = false,
            };
            if (redirectLimit > 0) handler.MaxAutomaticRedirections = redirectLimit;
            using (handler)
            using (var client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan })
            using (var msg = new HttpRequestMessage(new HttpMethod(verb), u))
            {
                msg.Headers.ExpectContinue = useHttpContinue && body != null && body.Length > 0 ? (bool?)null : false;
                if (body != null)
                {
                    msg.Content = new ByteArrayContent(body);
                    msg.Content.Headers.ContentLength = body.Length;
                }
                foreach (var h in headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) || h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    {
                        if (msg.Content == null) continue;   // no body is sent, so there is nothing to describe
                        if (h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        continue;
                    }
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                m_UploadProgress = 0f;
                using (var resp = await client.SendAsync(msg, HttpCompletionOption.ResponseContentRead, token).ConfigureAwait(false))
                {
                    m_UploadedBytes = (ulong)(body != null ? body.Length : 0);
                    m_UploadProgress = 1f;
                    m_ResponseCode = (long)resp.StatusCode;
                    var rh = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in resp.Headers) rh[h.Key] = string.Join(", ", h.Value);
                    if (resp.Content != null) foreach (var h in resp.Content.Headers) rh[h.Key] = string.Join(", ", h.Value);
                    m_ResponseHeaders = rh;
                    byte[] data = resp.Content != null ? await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false) : new byte[0];
                    string contentType = resp.Content?.Headers.ContentType?.ToString();
                    if (m_ResponseCode >= 400)
                    {
                        if (downloadHandler != null) downloadHandler.Receive(data, contentType);
                        m_DownloadedBytes = (ulong)data.Length;
                        m_DownloadProgress = 1f;
                        Fail(Result.ProtocolError, "HTTP/1.1 " + m_ResponseCode + " " + ReasonPhrase(resp));
                        return;
                    }
                    Deliver(data, contentType);
                }
            }
        }

        static string ReasonPhrase(HttpResponseMessage resp)
        {
            string r = resp.ReasonPhrase;
            if (string.IsNullOrEmpty(r)) r = resp.StatusCode.ToString();
            return r;
        }

        void Deliver(byte[] data, string contentType)
        {
            m_DownloadedBytes = (ulong)data.Length;
            m_DownloadProgress = 1f;
            if (downloadHandler != null)
            {
                try { downloadHandler.Receive(data, contentType); }
                catch (Exception e)
                {
                    Fail(Result.DataProcessingError, e.Message);
                    return;
                }
                downloadHandler.Finish();
            }
            m_Result = Result.Success;
            m_Error = null;
            m_Done = true;
        }

        /// <summary>
        /// Does not cancel a request that is still running: the worker task keeps going and can
        /// still write the response into the handlers after they are disposed. Unity aborts an
        /// in-flight request when it is disposed.
        /// </summary>
        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            if (disposeCertificateHandlerOnDispose) certificateHandler?.Dispose();
            m_Cancel?.Dispose();
        }

        // ---- factories ----
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Get(Uri uri) { return Get(uri.AbsoluteUri); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });
        }
        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? "")); }

        /// <summary>POSTs the string URL-escaped as application/x-www-form-urlencoded (as Unity's Post(string, string) does).</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            byte[] data = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(WWWForm.Escape(postData));
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), data != null ? new UploadHandlerRaw(data) : null);
            r.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });
            r.SetRequestHeader("Content-Type", contentType);
            return r;
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                byte[] data = formData.data;
                if (data != null && data.Length > 0) r.uploadHandler = new UploadHandlerRaw(data);
                foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            }
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }

        public static string EscapeURL(string s) { return WWWForm.Escape(s); }
        public static string UnEscapeURL(string s) { return s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' ')); }
        public static byte[] SerializeSimpleForm(Dictionary<string, string> formFields)
        {
            return Encoding.UTF8.GetBytes(string.Join("&", formFields.Select(kv => WWWForm.Escape(kv.Key) + "=" + WWWForm.Escape(kv.Value))));
        }
    }

    public static partial class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }
        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
    }
}
