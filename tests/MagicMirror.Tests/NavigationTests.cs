/*
 * Drives NavigationManager's link strings against a started kiosk. The test writes three mods (an
 * info layout, a browser page and a wayfinding map scene) and a layouts.csv into the kiosk's data
 * folder and starts it. It then navigates by App, Layout, WebBrowser, Web, Wayfinding and an
 * unknown command, checking after each the media, popups, browser URLs, loaded scene and stored
 * parameters. The constructor and Dispose both clear NavigationManager's static instance, so an
 * earlier kiosk's instance cannot answer for this one.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LorbeRel;
using LorbeRel.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 11: each kind of link "cmd:value, key:value" of the started kiosk's NavigationManager
    // reaches its target.
    public class NavigationTests : IDisposable
    {
        // NavigationManager keeps its instance (created by MagicMirrorManager) in a static field:
        // each kiosk of the test run gets its own.
        static void ClearNavigationManager() =>
            typeof(NavigationManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        public NavigationTests() => ClearNavigationManager();

        public void Dispose() => ClearNavigationManager();

        [Fact]
        public void EachLinkKindReachesItsTarget()
        {
            // Two image media of 600 s each, so time changes no media during the test and m1 plays
            // first.
            using (var kiosk = new StartedKiosk(("Device.json", StartedKiosk.Device(new[] { "m1", "m2" }, 600))))
            {
                var data = kiosk.Store.DataPath;
                var mods = Path.Combine(data, "Mods");
                // The mods are written before Start, into the Mods folder of the kiosk's own data
                // path.
                TestMods.Write(Path.Combine(mods, "Info", "Info.umod"), "Info.prefab", TestMods.Prefab("Info"));
                TestMods.Write(Path.Combine(mods, "ModWebbrowser", "ModWebbrowser.umod"), "ModWebbrowser.prefab",
                    TestMods.Prefab("ModWebbrowser", "", TestMods.Prefab("Page", TestMods.Component<WebBrowserGUI>())));
                TestMods.Write(Path.Combine(mods, "WayfindingMap", "WayfindingMap.umod"), "Scenes/Map.prefab",
                    TestMods.Prefab("Scene", "", TestMods.Prefab("MapRoot")));
                // Maps page p1 to the Info template; the file is loaded after Start into the
                // interop's LayoutManager.
                var layouts = Path.Combine(data, "layouts.csv");
                File.WriteAllText(layouts, "PageId,Template\np1,Info\n");
                kiosk.Start();
                DorvaRoInterop.Instance.LayoutManager.LoadLayoutInfos(layouts);
                var navigation = DorvaRoInterop.Instance.NavigationManager;
                kiosk.Run(0.2f);

                // The first pair switches the media, and the from key is stored capitalised as
                // From.
                navigation.Navigate("App:m2, from:menu");
                kiosk.Run(0.2f);
                Assert.Equal("m2", kiosk.MediaId);
                Assert.Equal("menu", navigation.NavigationParameters["From"]);
                // Layout opens its template as the single popup at once, with no frames run.
                navigation.Navigate("Layout:p1");
                Assert.Equal("Info", Assert.Single(PopupInfoManager.Instance.Popups).name);
                Assert.Equal("p1", DorvaRoInterop.Instance.LayoutManager.LayoutInfoId);

                var url = "http://127.0.0.1:9/menu.html";
                navigation.Navigate("WebBrowser:" + url);
                kiosk.Run(0.2f);
                // The newest popup is the browser page, whose embedded Browser was given the URL.
                var page = PopupInfoManager.Instance.Popups.Last();
                Assert.Equal("ModWebbrowser", page.name);
                Assert.Equal(url, page.GetComponentInChildren<ZenFulcrum.EmbeddedBrowser.Browser>().Url);

                // Web closes every popup and opens the URL in a web view instead.
                navigation.Navigate("Web:" + url);
                Assert.Empty(PopupInfoManager.Instance.Popups);
                Assert.Equal(url, UnityEngine.Object.FindObjectOfType<Vuplex.WebView.MockWebView>().Url);

                navigation.Navigate("Wayfinding:shop-1");
                kiosk.Run(0.2f);
                Assert.True(SceneManager.GetSceneByName("Map").isLoaded);
                Assert.True(GameObject.Find("MapRoot"));
                Assert.Equal("shop-1", navigation.NavigationParameters["Wayfinding"]);

                // Parameters last while the linked media stays; an unknown command only keeps them.
                navigation.Navigate("Play:now");
                Assert.Equal("now", navigation.NavigationParameters["Play"]);
                // Going to a media again clears every stored parameter.
                kiosk.Manager.GotoMedia("m1");
                kiosk.Run(0.2f);
                Assert.False(navigation.HasParameter);
            }
        }
    }
}
