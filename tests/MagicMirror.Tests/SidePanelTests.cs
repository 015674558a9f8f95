using System;
using System.IO;
using System.Linq;
using LorbeRel;
using SQLite4Unity3d;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 13 (with job 9 as the kiosk shows layouts): the side panel of the started kiosk lists a
    // toggle per menu media and per layout of the app; a click goes to the media or shows the layout.
    public class SidePanelTests
    {
        static void Icon(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new Texture2D(2, 2).EncodeToPNG());
        }

        static void Click(Toggle toggle)
        {
            ExecuteEvents.Execute(toggle.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        }

        // The app Foo (TestMods) with a layout table in its asset folder, and two posters; m3 and m4 (Foo
        // again, with no layouts) are not in the menu.
        static object Device()
        {
            return new
            {
                Id = "device-test",
                PlaylistSchedules = new[] { StartedKiosk.Schedule("Weekly", DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), DateTime.Today, DateTime.Today) },
                Playlists = new[] { new { Id = "playlist-lobby", Name = "Lobby", MediaLists = new object[] {
                    new { Id = "m1" }, new { Id = "m2" }, new { Id = "m3", ShowInMenu = false }, new { Id = "m4", ShowInMenu = false } } } },
                Medias = new object[] {
                    new { Id = "m1", Name = "Foo", Type = "App", SubType = "Foo", AppVersion = "1.2", Duration = 600 },
                    new { Id = "m2", Name = "Poster", Type = "Image", FilePath = "m2.png", Duration = 600 },
                    new { Id = "m3", Name = "Hidden", Type = "Image", FilePath = "m3.png", Duration = 600 },
                    new { Id = "m4", Name = "Bar", Type = "App", SubType = "Foo", AppVersion = "1.2", Duration = 600 } }
            };
        }

        [Fact]
        public void SidePanelListsMenuMediaAndLayoutsAndGoesThere()
        {
            using (var kiosk = new StartedKiosk(("Device.json", Device())))
            {
                var data = kiosk.Store.DataPath;
                TestMods.WriteApp(data);
                TestMods.Write(Path.Combine(data, "Mods", "Info", "Info.umod"), "Info.prefab", TestMods.Prefab("Info", "", TestMods.Prefab("productField", TestMods.Component<Text>())));
                foreach (var id in new[] { "m1", "m2", "m3", "m4" }) Icon(Path.Combine(data, "MediaAsset", "media_" + id, "AppIcon.png"));
                Icon(Path.Combine(data, "MediaAsset", "media_m1", "hours.png"));
                using (var db = new SQLiteConnection(Path.Combine(data, "MediaAsset", "media_m1", "LayoutInfo.db"), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false))
                {
                    db.Execute("CREATE TABLE LayoutInfo (PageId TEXT, Template TEXT, IconPath TEXT)");
                    db.Execute("INSERT INTO LayoutInfo VALUES (?, ?, ?)", "p1", "Info", "hours.png");
                    db.Execute("INSERT INTO LayoutInfo VALUES (?, ?, ?)", "p2", "Info", "");
                }
                kiosk.Start();
                // Loading the app's scene blocks touches for 3 s of real time from the load (ModManager's
                // interactable blocker), however long the first frame took; then a frame for the panel.
                Assert.False(MMScheduleDataManager.Instance.IsInteractable);
                Assert.True(KioskStore.Until(() => MMScheduleDataManager.Instance.IsInteractable, 0.1f));
                kiosk.Run(0.1f);
                var panel = UnityEngine.Object.FindObjectOfType<SidePanelController>();
                Assert.Equal(new[] { "m1", "m2" }, panel.MediaButtons.Keys);
                Assert.Equal(new[] { "p1" }, panel.LayoutButtons.Keys);
                Assert.True(panel.MediaButtons["m1"].isOn);

                // A link (here naming the layout "Hours") shows one popup; the side panel only marks it.
                DorvaRoInterop.Instance.NavigationManager.Navigate("Layout:Hours", "p1");
                kiosk.Run(0.2f);
                Assert.Equal("Hours", Assert.Single(PopupInfoManager.Instance.Popups).GetComponentInChildren<Text>().text);
                Assert.True(panel.LayoutButtons["p1"].isOn);

                Click(panel.MediaButtons["m2"]);
                kiosk.Run(0.5f);
                Assert.Equal("m2", kiosk.MediaId);
                Assert.False(panel.MediaButtons["m1"].isOn);

                Click(panel.LayoutButtons["p1"]);
                kiosk.Run(0.2f);
                Assert.Equal("Info", Assert.Single(PopupInfoManager.Instance.Popups).name);
                Assert.True(panel.LayoutButtons["p1"].isOn);
                Assert.False(panel.MediaButtons["m2"].isOn);

                // Another toggle closes the layout's popup.
                Click(panel.MediaButtons["m1"]);
                kiosk.Run(0.5f);
                Assert.Empty(PopupInfoManager.Instance.Popups);
                Assert.Equal("m1", kiosk.MediaId);
                Assert.True(panel.MediaButtons["m1"].isOn);

                // A media outside the menu leaves every toggle off.
                Click(panel.MediaButtons["m2"]);
                kiosk.Run(0.5f);
                kiosk.Manager.GotoMedia("m3");
                kiosk.Run(0.5f);
                Assert.Equal("m3", kiosk.MediaId);
                Assert.DoesNotContain(panel.MediaButtons.Values.Concat(panel.LayoutButtons.Values), toggle => toggle.isOn);

                // An app without layouts leaves no layout toggle.
                kiosk.Manager.GotoMedia("m4");
                kiosk.Run(0.5f);
                Assert.Empty(panel.LayoutButtons);
            }
        }
    }
}
