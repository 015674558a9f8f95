using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LorbeRel;
using LorbeRel.Model;
using UMod;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 23: custom mods, particle mods and UI asset mods load through AllGameObjectLoaded and the
    // three managers and hand out their assets.
    public class ModSideLoaderTests : IDisposable
    {
        readonly string _data;

        public ModSideLoaderTests()
        {
            _data = TestMods.NewDataPath();
        }

        public void Dispose()
        {
            TestMods.Cleanup(_data);
        }

        [Fact]
        public void CustomParticleAndUiAssetModsHandOutTheirAssets()
        {
            TestMods.Write(Path.Combine(_data, "CustomMods", "Hats", "Hats.umod"), "Cap.prefab", TestMods.Prefab("Cap"));
            TestMods.Write(Path.Combine(_data, "Particles", "Sparks", "Sparks.umod"), "Spark.prefab", TestMods.Prefab("Spark"));
            TestMods.Write(Path.Combine(_data, "UIAssetMod", "Photobooth", "m1", "skin.umod"),
                "StartButton.prefab", TestMods.Prefab("StartButton", "", TestMods.Prefab("Skinned")));
            var mmm = TestMods.StartScene();
            // The scene holds more than one object named Canvas.
            new GameObject("Canvas");
            var canvas = new GameObject("Canvas");
            new GameObject("StartButton").transform.SetParent(canvas.transform, false);
            IAllGameObjectLoaded loaded = AllGameObjectLoaded.Instance;

            // A session's custom mod: its asset goes under SessionCustomMods; a media change unloads it.
            loaded.LoadSessionCustomMods(new List<string> { "Hats" });
            PlayerLoop.Frame(0.02f);
            var cap = CustomModAssetManager.Instance.GetAsset("Hats", "Cap");
            Assert.Equal("SessionCustomMods", cap.transform.parent.name);
            var spark = ParticleModAssetManager.Instance.GetAsset("Sparks", "Spark");
            Assert.Equal("Spark", spark.name);
            // Asked for through the async call, it comes to the callback on the main thread.
            int callbackThread = -1;
            ParticleModAssetManager.Instance.GetAssetAsync("Sparks", "Spark", asset => callbackThread = asset ? Thread.CurrentThread.ManagedThreadId : -1);
            PlayerLoop.Frame(0.02f);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, callbackThread);
            PlayerLoop.Frame(0.02f);
            mmm.MediaChanged.Invoke(new MMMedia { Id = "m2" });
            PlayerLoop.Frame(0.02f);
            Assert.False(cap);
            Assert.False(Mod.IsModLoaded("Hats") || Mod.IsModLoaded("Sparks"));

            // Shared custom mods: every folder of CustomMods.
            loaded.LoadSharedCustomMods();
            PlayerLoop.Frame(0.02f);
            Assert.True(Mod.IsModLoaded("Hats"));

            // The Photobooth media's UI asset mod replaces the scene's StartButton by its own.
            var uiAssets = typeof(AllGameObjectLoaded).Assembly.GetType("UIAssetModManager");
            var manager = uiAssets.BaseType.GetProperty("Instance").GetValue(null);
            uiAssets.GetProperty("UIAssetModPath").SetValue(manager, new Uri(Path.Combine(_data, "UIAssetMod/Photobooth/m1")));
            loaded.LoadUIAssetMod();
            PlayerLoop.Frame(0.02f);
            var button = canvas.transform.Find("StartButton");
            Assert.NotNull(button.Find("Skinned"));
            Assert.Equal(1, canvas.transform.childCount);
        }
    }
}
