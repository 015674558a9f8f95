// Stand-ins for UnityEngine.Networking's download and upload handlers: what a UnityWebRequest sends and
// where its response body goes.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        internal string m_ContentType;
        internal volatile bool m_Done;
        internal string m_Error;

        public bool isDone { get { return m_Done; } }
        public string error { get { return m_Error; } }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }
        public byte[] nativeData { get { return GetData(); } }

        protected virtual byte[] GetData() { return m_Data; }
        protected virtual string GetText()
        {
            byte[] d = GetData();
            if (d == null) return null;
            return Decode(d, m_ContentType);
        }

        internal static string Decode(byte[] d, string contentType)
        {
            Encoding enc = new UTF8Encoding(false);
            if (!string.IsNullOrEmpty(contentType))
            {
                int i = contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                if (i >= 0)
                {
                    string cs = contentType.Substring(i + 8).Split(';')[0].Trim().Trim('"');
                    try { enc = Encoding.GetEncoding(cs); } catch (ArgumentException) { }
                }
            }
            using (var r = new StreamReader(new MemoryStream(d), enc, true)) return r.ReadToEnd();
        }

        /// <summary>Takes the whole response body (on the request's worker thread).</summary>
        internal virtual void Receive(byte[] body, string contentType)
        {
            m_Data = body;
            m_ContentType = contentType;
        }
        internal virtual void Finish() { m_Done = true; }
        internal virtual void Abort() { }

        public virtual void Dispose() { m_Data = null; }
    }

    public sealed partial class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler != null ? www.downloadHandler.text : null; }
    }

    /// <summary>Decodes the body as a PNG/JPG image into a texture (made on first access, on the main thread).</summary>
    public sealed partial class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool m_Readable;
        Texture2D m_Texture;
        bool m_Decoded;

        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { m_Readable = readable; }

        public Texture2D texture
        {
            get
            {
                if (!m_Decoded && m_Done)
                {
                    m_Decoded = true;
                    if (m_Data != null && m_Data.Length > 0)
                    {
                        // The readable flag in m_Readable is never applied, so the texture stays
                        // readable even when the handler was built with readable false; Unity
                        // gives a non-readable texture in that case.
                        var t = new Texture2D(2, 2);
                        if (t.LoadImage(m_Data)) m_Texture = t;
                        else m_Error = "Failed to decode texture";
                    }
                }
                return m_Texture;
            }
        }
        protected override string GetText() { throw new NotSupportedException("Raw data access is not supported for DownloadHandlerTexture text"); }
        public static Texture2D GetContent(UnityWebRequest www)
        {
            var h = www.downloadHandler as DownloadHandlerTexture;
            if (h == null) throw new InvalidOperationException("UnityWebRequest has no DownloadHandlerTexture");
            return h.texture;
        }
    }

    /// <summary>Writes the body to a file.</summary>
    public sealed partial class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path;
        public DownloadHandlerFile(string path) { m_Path = path; }
        public DownloadHandlerFile(string path, bool append) { m_Path = path; m_Append = append; }
        readonly bool m_Append;
        public bool removeFileOnAbort { get; set; }

        internal override void Receive(byte[] body, string contentType)
        {
            m_ContentType = contentType;
            string dir = Path.GetDirectoryName(Path.GetFullPath(m_Path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            using (var f = new FileStream(m_Path, m_Append ? FileMode.Append : FileMode.Create, FileAccess.Write))
                f.Write(body, 0, body.Length);
        }
        internal override void Abort()
        {
            if (removeFileOnAbort && File.Exists(m_Path)) File.Delete(m_Path);
        }
        protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported for DownloadHandlerFile"); }
        protected override string GetText() { throw new NotSupportedException("Raw data access is not supported for DownloadHandlerFile"); }
    }

    public partial class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        public string contentType { get; set; }
        /// <summary>
        /// Nothing in this stub ever sets this, so it stays 0 for the whole request; in Unity it
        /// reports how much of the body has been sent.
        /// </summary>
        public float progress { get; internal set; }
        public virtual void Dispose() { }
    }

    public sealed partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public sealed partial class UploadHandlerFile : UploadHandler
    {
        readonly string m_Path;
        public UploadHandlerFile(string filePath) { m_Path = filePath; }
        internal byte[] Read() { return File.ReadAllBytes(m_Path); }
    }

    public partial class CertificateHandler : IDisposable
    {
        /// <summary>
        /// UnityWebRequest here never calls this, so an override has no effect on certificate
        /// checks; in Unity a request with a certificate handler asks this method to accept or
        /// reject the server's certificate.
        /// </summary>
        protected internal virtual bool ValidateCertificate(byte[] certificateData) { return false; }
        public void Dispose() { }
    }
}
