/*
 * Builds the browser panel by hand with the fields its prefab holds, and serves two pages from a
 * loopback site. It checks that no Browser component appears until kiosk.Start creates the
 * component factory. It then loads, goes back and goes forward, checking the Back and Next buttons
 * each time. After each step, the QR code shown on the panel must decode to the current page's
 * address. The constructor and Dispose reset the player loop and clear the factory, so no factory
 * carries over between tests.
 */
using System;
using LorbeRel.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZenFulcrum.EmbeddedBrowser;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace MagicMirror.Tests
{
    // Job 24: the browser panel (StandardWebBrowser with its WebBrowserGUI, WebKeyboard and QR code).
    public class WebPanelTests : IDisposable
    {
        public WebPanelTests() { PlayerLoop.Reset(); ComponentFactory.Instance = null; }
        public void Dispose() { PlayerLoop.Reset(); ComponentFactory.Instance = null; }

        /// <summary>
        /// Creates a named GameObject with the given components and makes it a child of parent.
        /// </summary>
        private static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            go.transform.SetParent(parent.transform);
            return go;
        }

        // The text of the QR code on a texture (texture rows go upward, the code's rows downward).
        private static string QRText(Texture texture)
        {
            var tex = (Texture2D)texture;
            // Texture rows count up from the bottom, so texture row y goes to gray row height-1-y.
            // On a 4-pixel-high texture, row 0 becomes row 3.
            var pixels = tex.GetPixels32();
            var gray = new byte[tex.width * tex.height];
            for (int y = 0; y < tex.height; y++)
                for (int x = 0; x < tex.width; x++)
                    gray[(tex.height - 1 - y) * tex.width + x] = pixels[y * tex.width + x].g;
            // Each pixel is one byte taken from its green channel, in Gray8 format.
            var source = new RGBLuminanceSource(gray, tex.width, tex.height, RGBLuminanceSource.BitmapFormat.Gray8);
            // Returns null when the reader gives no result.
            return new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(source)))?.Text;
        }

        [Fact]
        public void BrowserPanelLoadsGoesBackAndForwardAndShowsTheQrCodeOfThePage()
        {
            using (var site = new LoopbackWebSite("a.html", "<p>first</p>", "b.html", "<p>second</p>"))
            using (var kiosk = new StartedKiosk())
            {
                // The panel as its prefab holds it.
                var panel = new GameObject("WebBrowserObject");
                var gui = Child(panel, "Browser").AddComponent<WebBrowserGUI>();
                var keyboard = Child(panel, "Keyboard", typeof(MeshRenderer)).AddComponent<WebKeyboard>();
                var web = panel.AddComponent<StandardWebBrowser>();
                web.canvas = Child(panel, "Canvas");
                web.WebBrowser = gui.gameObject;
                web.Keyboard = keyboard;
                web.Back = Child(panel, "Back", typeof(Button));
                web.Next = Child(panel, "Next", typeof(Button));
                web.Refresh = Child(panel, "Refresh", typeof(Button));
                web.loading = Child(panel, "Loading", typeof(Image));
                web.LoadingText = Child(panel, "LoadingText", typeof(CanvasGroup));
                web.QRCodeImage = Child(panel, "QRCode").AddComponent<RawImage>();
                web.QRLoadingImage = Child(panel, "QRLoading").AddComponent<Image>();
                web.QREncoder = panel.AddComponent<QRCodeEncodeController>();
                // The page is requested before any Browser exists.
                web.Load(site.Host + "a.html");

                // The GUI and the keyboard wait for the program's component factory, which the kiosk's
                // start makes.
                PlayerLoop.Frames(3, 0.02f);
                Assert.Null(gui.GetComponent<Browser>());
                kiosk.Start();
                // RunUntil returns true once the condition holds, here a Browser that has finished
                // loading.
                Assert.True(LoopbackWebSite.RunUntil(() => gui.GetComponent<Browser>() != null && gui.GetComponent<Browser>().IsLoaded));
                var browser = gui.GetComponent<Browser>();
                // The keyboard gets an ExternalKeyboard with automatic focus turned on.
                Assert.True(keyboard.GetComponent<ExternalKeyboard>().automaticFocus);
                Assert.Contains("first", browser.PageText);
                // The QR texture appears only after the page loads, so the test waits for it
                // before decoding.
                Assert.True(LoopbackWebSite.RunUntil(() => web.QRCodeImage.texture != null));
                Assert.Equal(site.Host + "a.html", QRText(web.QRCodeImage.texture));

                web.Load(site.Host + "b.html");
                Assert.True(LoopbackWebSite.RunUntil(() => browser.IsLoaded && browser.PageText.Contains("second")));
                // After a second page is loaded, there is history behind it, so Back is enabled;
                // nothing lies ahead, so Next is disabled.
                Assert.True(web.Back.GetComponent<Button>().interactable);
                Assert.False(web.Next.GetComponent<Button>().interactable);
                Assert.Equal(site.Host + "b.html", QRText(web.QRCodeImage.texture));

                // Invoking onClick runs the button's handler the way a click would.
                web.Back.GetComponent<Button>().onClick.Invoke();
                Assert.True(LoopbackWebSite.RunUntil(() => browser.IsLoaded && browser.PageText.Contains("first")));
                // Going back turns Next on.
                Assert.True(web.Next.GetComponent<Button>().interactable);
                Assert.Equal(site.Host + "a.html", QRText(web.QRCodeImage.texture));

                web.Next.GetComponent<Button>().onClick.Invoke();
                Assert.True(LoopbackWebSite.RunUntil(() => browser.IsLoaded && browser.PageText.Contains("second")));
                // Going forward returns to b.html, and the QR code follows.
                Assert.Equal(site.Host + "b.html", QRText(web.QRCodeImage.texture));
            }
        }
    }
}
