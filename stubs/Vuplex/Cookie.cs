// Stands in for Vuplex 3D WebView's Cookie: one browser cookie.
namespace Vuplex.WebView
{
    public class Cookie
    {
        public string Name;
        public string Value;
        public string Domain;
        public string Path = "/";
        /// <summary>Expiry in seconds since 1970 (UTC); 0 for a session cookie.</summary>
        public int ExpirationDate;
        public bool IsSecure;
        public bool IsHttpOnly;
    }
}
