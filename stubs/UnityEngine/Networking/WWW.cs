// Stand-ins for UnityEngine.WWW and UnityEngine.WWWForm (the legacy web API): WWW runs a UnityWebRequest
// and is yielded until done; file:/// URLs read local files. WWWForm builds url-encoded or multipart
// bodies with their headers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    [Obsolete("Use UnityWebRequest.")]
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest m_Request;
        Texture2D m_Texture;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form?.data, form?.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            string verb = postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST;
            m_Request = new UnityWebRequest(url, verb, new DownloadHandlerBuffer(), postData != null ? new UploadHandlerRaw(postData) : null);
            if (postData != null && (headers == null || !headers.Keys.Any(k => k.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))))
                m_Request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            if (headers != null) foreach (var h in headers) m_Request.SetRequestHeader(h.Key, h.Value);
            m_Request.SendWebRequest();
        }

        /// <summary>
        /// The version and any cache are ignored, so every call downloads again; in Unity this
        /// keeps asset bundles cached by version and reuses them.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        public override bool keepWaiting { get { return !m_Request.isDone; } }
        public bool isDone { get { return m_Request.isDone; } }
        public float progress { get { return m_Request.isDone ? 1f : Math.Max(0f, m_Request.downloadProgress); } }
        public float uploadProgress { get { return m_Request.isDone ? 1f : Math.Max(0f, m_Request.uploadProgress); } }
        public int bytesDownloaded { get { return (int)m_Request.downloadedBytes; } }
        public string url { get { return m_Request.url; } }

        /// <summary>Null while loading or on success; for HTTP failures "404 Not Found" and the like.</summary>
        public string error
        {
            get
            {
                if (!m_Request.isDone) return null;
                if (m_Request.result == UnityWebRequest.Result.ProtocolError)
                {
                    string e = m_Request.error ?? "";
                    return e.StartsWith("HTTP/1.1 ") ? e.Substring(9) : e;
                }
                return m_Request.error;
            }
        }

        public byte[] bytes
        {
            get
            {
                if (!m_Request.isDone) return new byte[0];
                return m_Request.downloadHandler.data ?? new byte[0];
            }
        }
        public string text
        {
            get
            {
                if (!m_Request.isDone) return "";
                return m_Request.downloadHandler.text ?? "";
            }
        }
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null)
                {
                    m_Texture = new Texture2D(2, 2);
                    LoadImageIntoTexture(m_Texture);
                }
                return m_Texture;
            }
        }
        /// <summary>
        /// Returns the same readable texture as texture; Unity returns a separate texture that
        /// cannot be read back from the CPU.
        /// </summary>
        public Texture2D textureNonReadable { get { return texture; } }

        /// <summary>Decodes the downloaded PNG/JPG into tex; on failure tex becomes Unity's 8x8 red "missing" image.</summary>
        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (tex == null) throw new ArgumentNullException("tex");
            if (!m_Request.isDone || !tex.LoadImage(bytes))
            {
                tex.Resize(8, 8, TextureFormat.RGB24, false);
                var red = new Color[64];
                for (int i = 0; i < 64; i++) red[i] = Color.red;
                tex.SetPixels(red);
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get
            {
                if (!m_Request.isDone) return new Dictionary<string, string>();
                var h = m_Request.GetResponseHeaders() ?? new Dictionary<string, string>();
                if (m_Request.responseCode > 0 && !m_Request.url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                    h["STATUS"] = "HTTP/1.1 " + m_Request.responseCode;
                return h;
            }
        }

        public static string EscapeURL(string s) { return WWWForm.Escape(s); }
        public static string EscapeURL(string s, Encoding e) { return WWWForm.Escape(s, e); }
        public static string UnEscapeURL(string s) { return UnityWebRequest.UnEscapeURL(s); }

        public void Dispose() { m_Request.Abort(); m_Request.Dispose(); }
    }

    public partial class WWWForm
    {
        readonly List<byte[]> m_Fields = new List<byte[]>();
        readonly List<string> m_FieldNames = new List<string>();
        readonly List<string> m_FileNames = new List<string>();
        readonly List<string> m_Types = new List<string>();
        readonly byte[] m_Boundary;
        bool m_ContainsFiles;

        static readonly Random s_Random = new Random();

        public WWWForm()
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var b = new byte[40];
            lock (s_Random)
                for (int i = 0; i < b.Length; i++) b[i] = (byte)chars[s_Random.Next(chars.Length)];
            m_Boundary = b;
        }

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e)
        {
            m_FieldNames.Add(fieldName);
            m_FileNames.Add(null);
            m_Fields.Add(e.GetBytes(value ?? ""));
            m_Types.Add("text/plain; charset=\"" + e.WebName + "\"");
        }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_ContainsFiles = true;
            bool isPng = contents != null && contents.Length > 8 && contents[0] == 0x89 && contents[1] == 0x50 && contents[2] == 0x4e && contents[3] == 0x47;
            if (fileName == null) fileName = fieldName + (isPng ? ".png" : ".dat");
            if (mimeType == null) mimeType = isPng ? "image/png" : "application/octet-stream";
            m_FieldNames.Add(fieldName);
            m_FileNames.Add(fileName);
            m_Fields.Add(contents ?? new byte[0]);
            m_Types.Add(mimeType);
        }

        public Dictionary<string, string> headers
        {
            get
            {
                var h = new Dictionary<string, string>();
                h["Content-Type"] = m_ContainsFiles
                    ? "multipart/form-data; boundary=\"" + Encoding.ASCII.GetString(m_Boundary) + "\""
                    : "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                if (m_ContainsFiles)
                {
                    byte[] dashdash = Encoding.ASCII.GetBytes("--"), crlf = Encoding.ASCII.GetBytes("\r\n");
                    for (int i = 0; i < m_Fields.Count; i++)
                    {
                        Write(ms, crlf); Write(ms, dashdash); Write(ms, m_Boundary); Write(ms, crlf);
                        var sb = new StringBuilder();
                        sb.Append("Content-Type: ").Append(m_Types[i]).Append("\r\n");
                        sb.Append("Content-disposition: form-data; name=\"").Append(m_FieldNames[i]).Append('"');
                        if (m_FileNames[i] != null) sb.Append("; filename=\"").Append(m_FileNames[i]).Append('"');
                        sb.Append("\r\n\r\n");
                        Write(ms, Encoding.UTF8.GetBytes(sb.ToString()));
                        Write(ms, m_Fields[i]);
                    }
                    Write(ms, crlf); Write(ms, dashdash); Write(ms, m_Boundary); Write(ms, dashdash); Write(ms, crlf);
                }
                else
                {
                    for (int i = 0; i < m_Fields.Count; i++)
                    {
                        if (i > 0) ms.WriteByte((byte)'&');
                        Write(ms, Encoding.UTF8.GetBytes(Escape(m_FieldNames[i])));
                        ms.WriteByte((byte)'=');
                        Write(ms, Encoding.UTF8.GetBytes(Escape(Encoding.UTF8.GetString(m_Fields[i]))));
                    }
                }
                return ms.ToArray();
            }
        }

        static void Write(Stream s, byte[] b) { s.Write(b, 0, b.Length); }

        /// <summary>URL-escapes as Unity does: spaces become '+', unsafe bytes %xx (lower case).</summary>
        internal static string Escape(string s) { return Escape(s, Encoding.UTF8); }
        internal static string Escape(string s, Encoding e)
        {
            if (s == null) return null;
            var sb = new StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
                    sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(((int)b).ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
