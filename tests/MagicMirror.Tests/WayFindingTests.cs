using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LorbeRel;
using Newtonsoft.Json;
using SQLite4Unity3d;
using Xunit;
using ZenFulcrum.EmbeddedBrowser;

namespace MagicMirror.Tests
{
    // Jobs 3 and 12 in the started kiosk: a Web media's page opens in WebBrowserController's browser
    // through the local web server, and the way-finding page's events reach WayFindingManager,
    // MagicMirrorManager and SQLiteWayFinding.db.
    public class WayFindingTests
    {
        // A playlist of a poster, a promotion page, the way-finding map and the app Foo (TestMods); the
        // promotion is linked to the shop "Cafe" on the map, the app to "Cafe Aroma".
        private static object Device() => new
        {
            Id = "device-test",
            PlaylistSchedules = new[] { StartedKiosk.Schedule("Weekly", DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), DateTime.Today, DateTime.Today) },
            Playlists = new[] { new { Id = "playlist-lobby", Name = "Lobby", ManualSwitch = true, MediaIds = new[] { "poster", "promo", "map", "shopapp" } } },
            Medias = new object[]
            {
                new { Id = "poster", Name = "Poster", Type = "Image", FilePath = "poster.png", Duration = 600f },
                new { Id = "promo", Name = "Promotion", Type = "Web", FilePath = "promo/index.html", Duration = 600f },
                new { Id = "map", Name = "Map", Type = "Web", FilePath = "WayFinding/index.html", Duration = 600f },
                new { Id = "shopapp", Name = "Shop", Type = "App", SubType = "Foo", AppVersion = "1.2", Duration = 600f }
            },
            WayFinding = new[] { new { MediaId = "promo", ShopName = "Cafe" }, new { MediaId = "shopapp", ShopName = "Cafe Aroma" } }
        };

        // The kiosk started on the poster, its web server (a node process) on the test's own port.
        private static Browser Start(StartedKiosk kiosk, LoopbackWebSite site)
        {
            kiosk.Start();
            Assert.Equal("poster", kiosk.MediaId);
            typeof(WebBrowserController).GetField("_host", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(WebBrowserController.Instance, site.Host);
            return WebBrowserController.Instance.browser;
        }

        [Fact]
        public void WebMediaOpensItsPageThroughTheLocalWebServerWithItsJson()
        {
            using (var site = new LoopbackWebSite("promo/index.html", "<h1>Promotion</h1>"))
            using (var kiosk = new StartedKiosk(("Device.json", Device())))
            {
                File.WriteAllText(Path.Combine(kiosk.Store.DataPath, "Json", "Media_promo.json"), "{\"Offer\":\"2 for 1\"}");
                var browser = Start(kiosk, site);

                kiosk.Manager.GotoMedia("promo");

                Assert.True(LoopbackWebSite.RunUntil(() => browser.IsLoaded), $"url={browser.Url} error={browser.LoadError}");
                Assert.Equal(site.Host + "promo/index.html", browser.Url);
                Assert.Contains("Promotion", browser.PageText);
                Assert.True(browser.gameObject.activeSelf);
                Assert.Equal("{\"Offer\":\"2 for 1\"}", MMScheduleDataManager.Instance.AppDataString);
            }
        }

        [Fact]
        public void ShowWayFindingOpensTheMapAtTheShopAndTheMapsEventsReachTheKiosk()
        {
            using (var site = new LoopbackWebSite("promo/index.html", "<h1>Promotion</h1>", "WayFinding/index.html", "<div id=\"map\"></div>"))
            using (var kiosk = new StartedKiosk(("Device.json", Device())))
            {
                File.WriteAllText(Path.Combine(kiosk.Store.DataPath, "Json", "Media_map.json"), "{\"Shops\":[\"Cafe\"]}");
                TestMods.WriteApp(kiosk.Store.DataPath);
                var browser = Start(kiosk, site);
                // From the app, the map opens with its own Media_map.json at the promotion's shop.
                kiosk.Manager.GotoMedia("shopapp");
                kiosk.Run(0.5f);
                var wayFinding = DorvaRoInterop.Instance.WayFindingManager;
                Assert.True(wayFinding.IsSupportWayFinding);

                wayFinding.ShowWayFinding("promo");

                Assert.Equal("map", kiosk.MediaId);
                Assert.True(LoopbackWebSite.RunUntil(() => browser.IsLoaded && browser.Url.EndsWith("WayFinding/index.html")));
                // Taps on the map: the page's ReadEvent returns one event per call.
                foreach (var e in new[] { "initializeMap", "RouteCount", "InsertIntoSQLite:shop|Cafe" })
                    browser.QueueAnswer("ReadEvent", e);
                Assert.True(LoopbackWebSite.RunUntil(() => WayFindingManager.Instance.RouteCount == 1 && browser.PageCalls.Count(c => c.Key == "initializeMap") == 2));
                var initialize = browser.PageCalls.Where(c => c.Key == "initializeMap").Select(c => (string)c.Value.Single()).ToArray();
                Assert.Equal(new[] { "{\"Shops\":[\"Cafe\"]}", "Cafe" }, initialize);
                kiosk.Run(0.2f);
                using (var db = new SQLiteConnection(Path.Combine(kiosk.Store.DataPath, "SQLiteWayFinding.db"), SQLiteOpenFlags.ReadWrite))
                {
                    var row = db.Query<Row>("SELECT type, name, scheduleId, playlistId, mediaId, deviceId FROM wayFindingUsage").Single();
                    Assert.Equal("shop|Cafe|schedule-Weekly|playlist-lobby|map|device-test",
                        string.Join("|", row.type, row.name, row.scheduleId, row.playlistId, row.mediaId, row.deviceId));
                }

                // The map's close button goes back to the playlist's media.
                kiosk.Type("page ReadEvent ChangeApp:Close");
                Assert.True(LoopbackWebSite.RunUntil(() => kiosk.MediaId == "shopapp"));
                Assert.Equal(0, WayFindingManager.Instance.RouteCount);
            }
        }

        // A device file naming a shop twice for the promotion: the start goes on to hook the map's
        // events (the tenth route resets the count) and the last entry counts.
        [Fact]
        public void RepeatedWayFindingEntryOfAMediaKeepsTheStartWhole()
        {
            var device = JsonConvert.SerializeObject(Device()).Replace("\"WayFinding\":[", "\"WayFinding\":[{\"MediaId\":\"promo\",\"ShopName\":\"Bakery\"},");
            using (var kiosk = new StartedKiosk(("Device.json", JsonConvert.DeserializeObject(device))).Start())
            {
                WayFindingManager.Instance.RouteCount = 10;
                Assert.Equal(0, WayFindingManager.Instance.RouteCount);
                Assert.Equal("Cafe", kiosk.Manager.CurrentWayFindingList["promo"].ShopName);
            }
        }

        public class Row
        {
            public string type { get; set; }
            public string name { get; set; }
            public string scheduleId { get; set; }
            public string playlistId { get; set; }
            public string mediaId { get; set; }
            public string deviceId { get; set; }
        }
    }
}
