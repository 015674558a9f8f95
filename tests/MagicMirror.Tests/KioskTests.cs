using System.IO;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // The kiosk driven as its user drives it: typed lines for keys and touches (stubs/UnityPlayer).
    public class KioskTests
    {
        [Fact]
        public void DataLoadingPanelLoadsAndUnloadsTheChosenFileAndRemembersAutoLoad()
        {
            // Two device files and no Device.json: nothing loads, the panel asks.
            using (var kiosk = new StartedKiosk(
                ("DeviceDay.json", StartedKiosk.Device(new[] { "day1", "day2" }, 10)),
                ("DeviceNight.json", StartedKiosk.Device(new[] { "night1" }, 10))).Start())
            {
                kiosk.Run(1);
                Assert.Null(kiosk.Manager.CurrentMedia);
                Assert.Contains("MagicMirror/DataLoadingPanel/LoadButton/Text: Load", kiosk.Type("texts"));

                kiosk.Type("choose JsonDropdown DeviceNight.json");
                kiosk.Type("click LoadButton");
                Assert.Equal("night1", kiosk.MediaId);
                Assert.Equal(Path.Combine(kiosk.Store.DataPath, "Json", "DeviceNight.json"), PlayerPreference.PreviousJsonPath);
                kiosk.Run(1);
                Assert.DoesNotContain("LoadButton", kiosk.Type("texts"));

                kiosk.Type("key F5");
                kiosk.Run(1);
                kiosk.Type("click UnloadButton");
                Assert.Null(kiosk.Manager.CurrentPlaylist);
                Assert.Null(kiosk.Manager.CurrentMedia);

                kiosk.Type("click AutoLoadToggle");
                Assert.Equal(1, PlayerPreference.AutoLoad);
                kiosk.Type("quit");
                Assert.True(PlayerLoop.HasQuit);

                // The next start loads the remembered file by itself.
                PlayerLoop.Reset();
                kiosk.Start();
                Assert.Equal("night1", kiosk.MediaId);
            }
        }

        [Fact]
        public void ArrowKeysAndPrevNextButtonsSwitchTheMedia()
        {
            using (var kiosk = new StartedKiosk(("Device.json", StartedKiosk.Device(new[] { "m1", "m2", "m3" }, 60))).Start())
            {
                kiosk.Type("key LeftShift+LeftAlt+RightArrow");
                Assert.Equal("m2", kiosk.MediaId);
                kiosk.Type("key LeftShift+LeftAlt+LeftArrow");
                Assert.Equal("m1", kiosk.MediaId);
                // The arrows alone do nothing.
                kiosk.Type("key RightArrow");
                Assert.Equal("m1", kiosk.MediaId);

                kiosk.Run(1);
                kiosk.Type("click PrevButton");
                Assert.Equal("m3", kiosk.MediaId);
                kiosk.Type("click NextButton");
                kiosk.Type("click NextButton");
                Assert.Equal("m2", kiosk.MediaId);
            }
        }
    }
}
