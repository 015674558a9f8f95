/*
 * Tests BundleManager's asset-bundle loading. Each test writes a bundle file under a fresh data
 * path and loads prefabs from it by name through a coroutine that the test player loop drives. It
 * then checks that unloading or resetting the manager does not stop the next load. Dispose clears
 * the manager's static bundle state and its loaded-name list, so no test sees another test's
 * bundles.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 23: BundleManager.GetBundleAsset loads an asset bundle from disk and hands out its prefab.
    public class BundleTests : IDisposable
    {
        readonly string _data;

        public BundleTests()
        {
            _data = TestMods.NewDataPath();
        }

        public void Dispose()
        {
            BundleManager.ResetBundleData();
            BundleManager.LoadedAssetBundleNames.Clear();
            TestMods.Cleanup(_data);
        }

        /// <summary>
        /// Starts the load as a coroutine on the manager's instance and pumps frames until the
        /// callback sets done. The assertion fails the test if no callback arrives within the
        /// limits passed to PlayerLoop.Until.
        /// </summary>
        GameObject Get(string asset)
        {
            GameObject result = null;
            bool done = false;
            BundleManager.Instance.StartCoroutine(BundleManager.GetBundleAsset(_data, "ui.bundle", asset, go => { result = go; done = true; }));
            Assert.True(PlayerLoop.Until(() => done, 10, 0.02f));
            return result;
        }

        [Fact]
        public void BundlePrefabIsHandedOutAgainAfterTheBundleIsUnloaded()
        {
            TestMods.Write(Path.Combine(_data, "ui.bundle"), "Panel.prefab", TestMods.Prefab("Panel", "", TestMods.Prefab("Title")));

            var panel = Get("Panel");
            Assert.Equal("Title", panel.transform.GetChild(0).name);
            // A name the bundle does not hold comes back through the callback as null, not as a
            // failure.
            Assert.Null(Get("Missing"));

            BundleManager.UnloadBundle(Path.Combine(_data, "ui.bundle"));
            Assert.NotNull(Get("Panel"));

            // A reset while a load is under way unloads the bundle that load brings in as well.
            BundleManager.ResetBundleData();
            // The callback is discarded: this load only has to be under way when the reset on the
            // next line runs.
            BundleManager.Instance.StartCoroutine(BundleManager.GetBundleAsset(_data, "ui.bundle", "Panel", go => { }));
            BundleManager.ResetBundleData();
            Assert.NotNull(Get("Panel"));
        }
    }
}
