using System;
using System.IO;
using LorbeRel;
using SQLite4Unity3d;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 9: an app's LayoutInfo shown as a popup (PopupInfoManager) or in the scene; each layout's
    // template is the asset of the shared mod of that name.
    public class PopupTests : IDisposable
    {
        readonly string _dataPath = TestMods.NewDataPath();

        public void Dispose()
        {
            new DorvaRoInterop();
            MMApplication.Instance.MediaId = null;
            MMApplication.Instance.MediaIsApp = false;
            TestMods.Cleanup(_dataPath);
        }

        [Fact]
        public void LayoutInfoFromSQLiteShownAsPopupAndInScene()
        {
            var app = MMApplication.Instance;
            app.MediaId = "m1";
            app.MediaIsApp = true;
            Directory.CreateDirectory(app.MediaAssetPath);
            var dbPath = app.MediaAssetPath + "LayoutInfo.db";
            using (var db = new SQLiteConnection(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false))
            {
                db.Execute("CREATE TABLE LayoutInfo (PageId TEXT, Template TEXT, DisplayName TEXT)");
                db.Execute("INSERT INTO LayoutInfo VALUES (?, ?, ?)", "p1", "Info", "Opening hours");
                db.Execute("INSERT INTO LayoutInfo VALUES (?, ?, ?)", "p2", "Map", null);
            }
            TestMods.Write(Path.Combine(_dataPath, "Mods", "Info", "Info.umod"),
                "Info.prefab", TestMods.Prefab("Info", "", TestMods.Prefab("productField", TestMods.Component<Text>())));
            TestMods.Write(Path.Combine(_dataPath, "Mods", "Map", "Map.umod"), "Map.prefab", TestMods.Prefab("Map"));
            // As MagicMirrorManager registers them.
            new DorvaRoInterop { PopupInfoManager = PopupInfoManager.Instance, ModAssetManager = ModAssetManager.Instance };
            var layouts = DorvaRoInterop.Instance.LayoutManager;
            layouts.LoadLayoutInfos(dbPath);
            PlayerLoop.Frame(0.02f);

            layouts.ShowLayoutAsPopUp("p1");
            var popups = PopupInfoManager.Instance;
            var popup = Assert.Single(popups.Popups);
            Assert.Equal("Info", popup.name);
            Assert.Equal("PopupCanvas", popup.transform.parent.name);
            Assert.Equal("Opening hours", popup.GetComponentInChildren<Text>().text);
            Assert.Same(layouts.CurrentLayoutInfo, popups.CurrentProduct);
            // Showing it again (an app's call, or the side panel's toggle) leaves its one popup.
            layouts.ShowLayoutAsPopUpNew("p1", "Hours");
            Assert.Same(popup, Assert.Single(popups.Popups));

            // Closing the popups tells the layout manager that no layout is shown any more.
            popups.RemoveAllPopups();
            PlayerLoop.Frame(0.02f);
            Assert.False(popup);
            Assert.Empty(popups.Popups);
            Assert.False(layouts.HasLayoutShowing);

            var map = layouts.ShowLayoutInScene("p2");
            Assert.Equal("Map", map.name);
            Assert.True(map.activeInHierarchy);
            Assert.Equal("p2", layouts.CurrentLayoutInfo.Id);
        }
    }
}
