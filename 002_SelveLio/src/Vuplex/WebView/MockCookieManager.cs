/*
 * Provides a lazily created single cookie manager whose three operations pass their arguments
 * straight to static methods on MockWebView and return those tasks unchanged.
 */
namespace Vuplex.WebView {

    class MockCookieManager : ICookieManager {

        static MockCookieManager _instance;
        public static MockCookieManager Instance {
            get {
                // The instance is built on the first read, and every later read returns that same
                // object.
                if (_instance == null) {
                    _instance = new MockCookieManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A null cookieName, the default, is passed on to MockWebView as is.
        /// </summary>
        public System.Threading.Tasks.Task<bool> DeleteCookies(string url, string cookieName = null) {
            return MockWebView.DeleteCookies(url, cookieName);
        }

        public System.Threading.Tasks.Task<Cookie[]> GetCookies(string url, string cookieName = null) {
            return MockWebView.GetCookies(url, cookieName);
        }

        public System.Threading.Tasks.Task<bool> SetCookie(Cookie cookie) {
            return MockWebView.SetCookie(cookie);
        }
    }
}
