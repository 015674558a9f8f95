using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LorbeRel;
using LorbeRel.Model;
using LorbeRel.State;
using UMod;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace MagicMirror.Tests
{
    public static partial class TestMods
    {
        /// <summary>
        /// The scene roots the program's mod jobs need: MagicMirrorManager (kept, as its Start does,
        /// but its Start, the kiosk's start-up, kept from running) and ModManager.
        /// </summary>
        public static MagicMirrorManager StartScene()
        {
            var mmm = new GameObject("MagicMirrorManager").AddComponent<MagicMirrorManager>();
            mmm.enabled = false;
            UnityEngine.Object.DontDestroyOnLoad(mmm.gameObject);
            new GameObject("ModManager").AddComponent<ModManager>();
            PlayerLoop.Frame(0.02f);
            return mmm;
        }

        /// <summary>Loads the media's app as the program does, showing its components when displayed.</summary>
        public static bool LoadApp(MagicMirrorManager mmm, MMMedia media, bool isMain = true)
        {
            MMMedia displayed = null;
            ModManager.Instance.LoadMediaMod(media, isMain, m =>
            {
                displayed = m;
                mmm.StartCoroutine((System.Collections.IEnumerator)typeof(MagicMirrorManager)
                    .GetMethod("DisplayComponents", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mmm, null));
            });
            return PlayerLoop.Until(() => displayed == media, 20, 0.02f);
        }
    }

    // Job 4: an app media's mod is found by SubType and AppVersion, loaded, its scene shown with
    // SetupEvent(media) and its components; the app is unloaded again.
    public class ModTests : IDisposable
    {
        readonly string _data;

        public ModTests()
        {
            _data = TestMods.NewDataPath();
            TestMods.WriteApp(_data);
        }

        public void Dispose()
        {
            TestMods.Cleanup(_data);
        }

        [Fact]
        public void AppModIsLoadedShownWithItsComponentsAndUnloaded()
        {
            var mmm = TestMods.StartScene();
            var media = TestMods.AppMedia("m1");

            Assert.True(TestMods.LoadApp(mmm, media));
            Assert.Equal("Foo", media.AppModName);
            Assert.Equal("Foo", ModManager.Instance.ModName);
            Assert.Equal(TestMods.ReleaseNote, mmm.ReleaseNote);
            var app = AppController.Main;
            Assert.Equal("m1", app.name);
            Assert.Equal("FooScene", SceneManager.GetActiveScene().name);
            Assert.Same(app.transform, GameObject.Find("Stage").transform.parent);
            Assert.Same(AppState.Idle, app.MainState);

            // The event's component comes from Mods/Badge and shows only in the Start state.
            PlayerLoop.Frames(2, 0.02f);
            var badge = UnityEngine.Object.FindObjectsOfType<ComponentController>(true).Single(c => c.gameObject.scene == SceneManager.GetActiveScene());
            Assert.False(badge.gameObject.activeSelf);
            app.StateManager.GotoState(AppState.Start);
            Assert.True(badge.gameObject.activeSelf);

            // A web media unloads the app: its host and scene objects go.
            bool unloaded = false;
            ModManager.Instance.UnloadAsync(() => unloaded = true);
            PlayerLoop.Frame(0.02f);
            Assert.True(unloaded);
            Assert.False(Mod.IsModLoaded("Foo"));
            Assert.False(AppController.Main);
            Assert.Null(GameObject.Find("m1"));

            // After the device is unloaded (ClearMediaMod) the app loads again.
            Assert.True(TestMods.LoadApp(mmm, media));
            ModManager.Instance.ClearMediaMod();
            Assert.True(TestMods.LoadApp(mmm, TestMods.AppMedia("m2")));
            Assert.Equal("m2", AppController.Main.name);
            Assert.True(Mod.IsModLoaded("Foo"));
        }

        // After a main media, each further media's scene loads beside it and replaces the one before
        // (one scene besides the main ones). With no app host kept (a zero cap) the load stops quietly.
        [Fact]
        public void FurtherMediaScenesReplaceEachOtherAndNoHostKeptShowsNothing()
        {
            var mmm = TestMods.StartScene();
            Assert.True(TestMods.LoadApp(mmm, TestMods.AppMedia("main")));
            foreach (var id in new[] { "m2", "m3", "m4" })
                Assert.True(TestMods.LoadApp(mmm, TestMods.AppMedia(id), false));
            PlayerLoop.Frame(0.02f);
            Assert.Equal(2, Enumerable.Range(0, SceneManager.sceneCount).Count(i => SceneManager.GetSceneAt(i).name == "FooScene"));

            var exceptions = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message); };
            ModManager.Instance.ClearMediaMod();
            ModManager.Instance.MaxAppModCount = 0;
            ModManager.Instance.LoadMediaMod(TestMods.AppMedia("m1"));
            PlayerLoop.Frames(3, 0.02f);
            Assert.Empty(exceptions);
        }
    }
}
