using System;
using System.Collections.Generic;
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
            // Three device files and no Device.json: nothing loads, the panel asks. DeviceLater has only a
            // schedule to come, of a media that DeviceNight plays too.
            var tomorrow = DateTime.Today.AddDays(1);
            using (var kiosk = new StartedKiosk(
                ("DeviceDay.json", StartedKiosk.Device(new[] { "day1", "day2" }, 10)),
                ("DeviceNight.json", StartedKiosk.Device(new[] { "night1" }, 10)),
                ("DeviceLater.json", StartedKiosk.Device(new[] { "night1" }, 10, StartedKiosk.Schedule("Once", tomorrow, tomorrow, tomorrow, tomorrow.AddHours(1))))).Start())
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
                // Nothing is left to switch to: a key and the unloaded media's time pass quietly.
                var exceptions = new List<string>();
                Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message); };
                kiosk.Type("key LeftShift+LeftAlt+RightArrow");
                kiosk.Run(15);
                Assert.Empty(exceptions);

                kiosk.Type("click AutoLoadToggle");
                Assert.Equal(1, PlayerPreference.AutoLoad);
                kiosk.Type("quit");
                Assert.True(PlayerLoop.HasQuit);

                // The next start loads the remembered file by itself.
                PlayerLoop.Reset();
                kiosk.Start();
                Assert.Equal("night1", kiosk.MediaId);

                // A file with only a schedule to come stops the playing media for good.
                kiosk.Type("key F5");
                kiosk.Run(1);
                kiosk.Type("choose JsonDropdown DeviceLater.json");
                kiosk.Type("click LoadButton");
                kiosk.Run(60);
                Assert.Null(kiosk.Manager.CurrentMedia);
                Assert.Contains("MagicMirror/IdlePanel/MessageText: Next Schedule : Lobby", kiosk.Type("texts"));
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
