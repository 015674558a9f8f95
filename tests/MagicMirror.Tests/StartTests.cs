/*
 * Starts the whole kiosk against a private data folder and checks its behaviour from there. It
 * covers which playlist and media a schedule picks, the idle panel when nothing is in force, and
 * timing by duration, touch or app use. It also covers click and play logs in SQLite and their
 * upload to the loopback portal, the message-queue consumer, the interop's managers, app scene
 * loading, the Excel helper, Kinect distance limits and a LAN host. StartedKiosk writes the device
 * JSON files, Start builds the start scene, Run and Type advance simulated time, and Dispose waits
 * for uploads before teardown. Files written between construction and Start are in place for
 * start-up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LorbeRel;
using LorbeRel.Database;
using Newtonsoft.Json;
using RabbitMQ.Client;
using SQLite4Unity3d;
using UnityEngine;
using UnityPlayer;
using Xunit;

namespace MagicMirror.Tests
{
    // The kiosk as the player starts it (StartScene) on a data folder of its own, with the portal on
    // loopback (KioskStore), no launcher and the PlayerPrefs in the data folder. Dispose lets the uploads
    // finish and quits the kiosk.
    internal sealed class StartedKiosk : IDisposable
    {
        /// <summary>
        /// KioskStore supplies the data folder and the loopback portal; it is disposed last.
        /// </summary>
        public readonly KioskStore Store = new KioskStore();
        /// <summary>
        /// Saved so Dispose can restore persistentDataPath after the kiosk has kept its PlayerPrefs
        /// in the data folder.
        /// </summary>
        private readonly string _prefs = Application.persistentDataPath;

        /// <summary>
        /// Each pair names a file in the Json folder and the object serialised into it, such as
        /// Device.json with a Device(...) object.
        /// </summary>
        public StartedKiosk(params (string file, object device)[] files)
        {
            Application.persistentDataPath = Path.Combine(Store.DataPath, "Prefs");
            Directory.CreateDirectory(Path.Combine(Store.DataPath, "Json"));
            foreach (var (file, device) in files)
                File.WriteAllText(Path.Combine(Store.DataPath, "Json", file), JsonConvert.SerializeObject(device));
        }

        public MagicMirrorManager Manager => MagicMirrorManager.Instance;
        public string MediaId => Manager.CurrentMediaId;
        /// <summary>
        /// Looked up on each use, since the TypedInput exists only once the start scene is built.
        /// </summary>
        public TypedInput Input => UnityEngine.Object.FindObjectOfType<TypedInput>();

        public StartedKiosk Start()
        {
            StartScene.Build();
            // One frame runs Awake and Start for what the scene built, so a schedule in force
            // already has its media on return.
            PlayerLoop.Frame(0.02f);
            return this;
        }

        // Runs the given simulated seconds in frames of 0.1 s.
        public void Run(float seconds) => PlayerLoop.Frames((int)Math.Round(seconds / 0.1f), 0.1f);

        // Types a line and runs the frames it takes (the held keys of a chord go after two).
        public string Type(string line)
        {
            // Execute runs the typed command and returns its text output, which the idle panel
            // test searches; the frames that follow let the input's effects take place.
            var output = Input.Execute(line);
            PlayerLoop.Frames(4, 0.02f);
            return output;
        }

        public void Dispose()
        {
            // Uploads still under way would answer into a closed database after the quit.
            if (Manager)
            {
                // Waits until every play log has been sent, then lets pending work settle; both
                // steps are skipped if the kiosk never started and no manager exists.
                KioskStore.Until(() => DatabaseManager.Instance.GetUnsendEventPlayLogs().Count == 0);
                KioskStore.Settle();
            }
            // Runs after the uploads, and only then is the PlayerPrefs path put back.
            Store.Dispose();
            Application.persistentDataPath = _prefs;
        }

        // A device with one schedule (by default weekly, in force all day every day) of playlist "Lobby"
        // holding the media, each an image of the given seconds.
        public static object Device(string[] mediaIds, float duration, object schedule = null) => new
        {
            Id = "device-test",
            PlaylistSchedules = new[] { schedule ?? Schedule("Weekly", DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), DateTime.Today, DateTime.Today) },
            Playlists = new[] { new { Id = "playlist-lobby", Name = "Lobby", ManualSwitch = true, MediaIds = mediaIds } },
            Medias = mediaIds.Select(id => new { Id = id, Name = "Poster " + id, Type = "Image", FilePath = id + ".png", Duration = duration }).ToArray()
        };

        // The device whose one media m1 is the app of TestMods.WriteApp.
        public static object AppDevice() => JsonConvert.DeserializeObject(JsonConvert.SerializeObject(Device(new[] { "m1" }, 600))
            .Replace("\"Type\":\"Image\"", "\"Type\":\"App\",\"SubType\":\"Foo\",\"AppVersion\":\"1.2\""));

        /// <summary>
        /// Uses the field names the device JSON expects, the OccuranceType spelling included; Id is
        /// schedule- plus the occurrence, e.g. schedule-Weekly, which the special config test
        /// checks.
        /// </summary>
        public static object Schedule(string occurance, DateTime startDate, DateTime endDate, DateTime startTime, DateTime endTime) => new
        {
            Id = "schedule-" + occurance, OccuranceType = occurance, PlaylistId = "playlist-lobby",
            StartDate = startDate, EndDate = endDate, StartTime = startTime, EndTime = endTime, Days = new List<int>()
        };
    }

    // Jobs 1, 2, 6 and 26: the kiosk from its start on a data folder, and the managers it registers.
    public class StartTests
    {
        [Fact]
        public void ScheduleInForceStartsItsPlaylistsFirstMedia()
        {
            // Start is chained, so the first frame has already run when the checks begin; both
            // media last 10 s, so m1 is still current.
            using (var kiosk = new StartedKiosk(("Device.json", StartedKiosk.Device(new[] { "m1", "m2" }, 10))).Start())
            {
                Assert.Equal("playlist-lobby", kiosk.Manager.CurrentPlaylist.Id);
                Assert.Equal("m1", kiosk.MediaId);
                Assert.Equal("m1", LorbeRel.MagicMirror.Main.DataManager.MediaData.Id);
                Assert.Equal("device-test", DorvaRoInterop.Instance.Device.Id);
                // With a schedule in force, the idle panel is not displayed.
                Assert.False(kiosk.Manager.IdlePanelController.IsDisplay);
            }
        }

        [Fact]
        public void SpecialConfigsScheduleReplacesTheDevicesSchedules()
        {
            var device = StartedKiosk.Device(new[] { "m1" }, 10);
            // The same weekly schedule shape as the device default, repointed at playlist-event
            // below.
            var special = new { playlistSchedule = StartedKiosk.Schedule("Weekly", DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), DateTime.Today, DateTime.Today) };
            // The special schedule names the playlist of the device file's second playlist.
            var json = JsonConvert.SerializeObject(device).Replace("\"Playlists\":[", "\"Playlists\":[{\"Id\":\"playlist-event\",\"Name\":\"Event\",\"MediaIds\":[\"m1\"]},");
            // The device's own schedule now names a playlist that does not exist, so
            // playlist-event can only come from the special config.
            json = json.Replace("\"PlaylistId\":\"playlist-lobby\"", "\"PlaylistId\":\"playlist-none\"");
            // SpecialConfig.json holds one schedule whose playlist id is rewritten to
            // playlist-event, the playlist inserted first in the device's list.
            using (var kiosk = new StartedKiosk(("Device.json", JsonConvert.DeserializeObject(json)),
                ("SpecialConfig.json", JsonConvert.DeserializeObject(JsonConvert.SerializeObject(special).Replace("playlist-lobby", "playlist-event")))).Start())
            {
                Assert.Equal("playlist-event", kiosk.Manager.CurrentPlaylist.Id);
                // The device data keeps only the special schedule, a single entry with the Id
                // given by Schedule.
                Assert.Equal("schedule-Weekly", kiosk.Manager.DeviceData.PlaylistSchedules.Single().Id);
                Assert.Equal("m1", kiosk.MediaId);
            }
        }

        [Theory]
        [InlineData(1, "Next Schedule : Lobby")]
        [InlineData(-2, "No Schedule")]
        public void IdlePanelTellsTheNextScheduleOrThatThereIsNone(int day, string message)
        {
            // A one-off evening schedule, tomorrow (still to come) or two days ago (over).
            var evening = DateTime.Today.AddDays(day).AddHours(20);
            // A once-only schedule from 20:00 to 21:00 on that day, so nothing is in force when
            // the kiosk starts.
            var device = StartedKiosk.Device(new[] { "m1" }, 10, StartedKiosk.Schedule("Once", evening.Date, evening.Date, evening, evening.AddHours(1)));
            using (var kiosk = new StartedKiosk(("Device.json", device)).Start())
            {
                // Two seconds let the idle panel show its message, with neither a playlist nor a
                // media current.
                kiosk.Run(2);
                Assert.Null(kiosk.Manager.CurrentPlaylist);
                Assert.Null(kiosk.Manager.CurrentMedia);
                // The texts command lists the scene's texts with their object paths, so the idle
                // panel's message shows up in its output.
                Assert.Contains("MagicMirror/IdlePanel/MessageText: " + message, kiosk.Type("texts"));
            }
        }

        [Fact]
        public void MediaFollowEachOtherByDurationAndBothPlaysAreLogged()
        {
            using (var kiosk = new StartedKiosk(("Device.json", StartedKiosk.Device(new[] { "m1", "m2" }, 5))).Start())
            {
                // The selector's session id tells the two plays apart in the log; it is read while
                // m1 plays and again once m2 has started.
                string firstSession = kiosk.Manager.MediaSelector.SessionId;
                // Each media lasts 5 s: at 4.5 s m1 is still on, at 5.5 s m2 has taken over, and
                // at 10.5 s m1 is back.
                kiosk.Run(4.5f);
                Assert.Equal("m1", kiosk.MediaId);
                kiosk.Run(1);
                Assert.Equal("m2", kiosk.MediaId);
                string secondSession = kiosk.Manager.MediaSelector.SessionId;
                kiosk.Run(5);
                Assert.Equal("m1", kiosk.MediaId);

                var first = DatabaseManager.Instance.GetEventPlayLog("m1", firstSession);
                var second = DatabaseManager.Instance.GetEventPlayLog("m2", secondSession);
                // The two start times are expected within one second of each other even though
                // five simulated seconds lie between the plays.
                Assert.InRange((second.StartTime - first.StartTime).TotalSeconds, -1, 1);
                Assert.NotEqual(default(DateTime), first.EndTime);
                Assert.NotEqual(default(DateTime), second.EndTime);
                // Each play is uploaded when it ends.
                Assert.True(KioskStore.Until(() => kiosk.Store.Portal.Received("CreateMediaPlayLog").Count == 2));
                // The uploads arrive in the order the plays ended, m1 first.
                Assert.Equal(new[] { "m1", "m2" }, kiosk.Store.Portal.Received("CreateMediaPlayLog").Select(log => (string)log["MediaId"]));
            }
        }

        [Fact]
        public void ShortMediaRestartTheirTimeOnInputWhileLongOnesWaitForTheAppInUse()
        {
            using (var kiosk = new StartedKiosk(("Device.json", StartedKiosk.Device(new[] { "short", "long" }, 5))))
            {
                // Raises long's duration from 5 to 40 s in the file before Start, so the two media
                // differ only in duration.
                File.WriteAllText(Path.Combine(kiosk.Store.DataPath, "Json", "Device.json"),
                    File.ReadAllText(Path.Combine(kiosk.Store.DataPath, "Json", "Device.json")).Replace("\"Id\":\"long\",\"Name\":\"Poster long\",\"Type\":\"Image\",\"FilePath\":\"long.png\",\"Duration\":5.0", "\"Id\":\"long\",\"Name\":\"Poster long\",\"Type\":\"Image\",\"FilePath\":\"long.png\",\"Duration\":40.0"));
                kiosk.Start();
                // A touch 4 s in gives the 5 s media 5 s more.
                kiosk.Run(4);
                // Typed at 4 s, the touch restarts the 5 s media's time, so at 8 s it is still
                // current and at 9.5 s long has followed.
                kiosk.Type("key Mouse0");
                kiosk.Run(4);
                Assert.Equal("short", kiosk.MediaId);
                kiosk.Run(1.5f);
                Assert.Equal("long", kiosk.MediaId);

                // The 40 s media waits for the app in use to finish.
                MMScheduleDataManager.Instance.AppInUse = true;
                // 50 s is past long's 40 s, yet it stays while the app is in use; 1.5 s after the
                // flag clears, the next media is on.
                kiosk.Run(50);
                Assert.Equal("long", kiosk.MediaId);
                MMScheduleDataManager.Instance.AppInUse = false;
                kiosk.Run(1.5f);
                Assert.Equal("short", kiosk.MediaId);
            }
        }

        [Fact]
        public void GotoMediaWritesTheClickLogAndUnknownIdsChangeNothing()
        {
            using (var kiosk = new StartedKiosk(("Device.json", StartedKiosk.Device(new[] { "m1", "m2" }, 10))).Start())
            {
                // An unknown id leaves m1 playing, and the single click log found below shows it
                // wrote none.
                kiosk.Manager.GotoMedia("nowhere");
                Assert.Equal("m1", kiosk.MediaId);

                kiosk.Manager.GotoMedia("m2");
                Assert.Equal("m2", kiosk.MediaId);
                // Reads the kiosk's main database directly; the one ClickLog row comes from the
                // jump to m2, with the media's name and id as content.
                using (var db = new SQLiteConnection(Path.Combine(kiosk.Store.DataPath, "Database", "MainDatabase.db"), SQLiteOpenFlags.ReadWrite))
                {
                    var click = db.Table<MMLog>().ToList().Single(log => log.LogType == MMLog.LogTypes.ClickLog.ToString());
                    Assert.Equal("GoTo", click.ActionName);
                    Assert.Equal("Poster m2: m2", click.Content);
                }
                // The upload is asynchronous, so Until polls until the portal has received it.
                Assert.True(KioskStore.Until(() => kiosk.Store.Portal.Received("CreateMMLog").Count > 0));
                Assert.Contains("Poster m2: m2", kiosk.Store.Portal.Received("CreateMMLog").Single().ToString());
            }
        }

        [Fact]
        public void MessageOnTheCurrentMediasQueueReachesPulsarListener()
        {
            // The unique media id is also the queue name, so separate runs never share a queue.
            string media = "media-" + Guid.NewGuid().ToString("N");
            // Needs a RabbitMQ broker on localhost; the test declares and deletes the queue
            // itself.
            var factory = new ConnectionFactory { HostName = "localhost" };
            using (var connection = factory.CreateConnection())
            using (var channel = connection.CreateModel())
            {
                // The media's queue exists on the broker (the publishing side declares it).
                channel.QueueDeclare(media, false, false, false, null);
                try
                {
                    using (var kiosk = new StartedKiosk(("Device.json", StartedKiosk.Device(new[] { media, "m2" }, 10))).Start())
                    {
                        var received = new List<string>();
                        // The list is locked on both sides because the trigger and the polling
                        // below may run on different threads.
                        PulsarListener.Instance.MessageTrigger = message => { lock (received) received.Add(message); };
                        // Waits until the kiosk consumes the current media's queue before
                        // publishing, so the message has a reader.
                        Assert.True(KioskStore.Until(() => channel.ConsumerCount(media) == 1));

                        channel.BasicPublish("", media, null, Encoding.UTF8.GetBytes("{\"command\":\"hello\"}"));
                        Assert.True(KioskStore.Until(() => { lock (received) return received.Count == 1; }));
                        Assert.Equal("{\"command\":\"hello\"}", received[0]);

                        // The next media (no queue on the broker) drops the consumer; coming back takes it up again.
                        kiosk.Manager.GotoMedia("m2");
                        Assert.True(KioskStore.Until(() => channel.ConsumerCount(media) == 0));
                        kiosk.Manager.GotoMedia(media);
                        Assert.True(KioskStore.Until(() => channel.ConsumerCount(media) == 1));
                    }
                }
                finally
                {
                    // Runs even on failure, so the singleton drops this test's list and the broker
                    // loses the queue.
                    PulsarListener.Instance.MessageTrigger = null;
                    channel.QueueDelete(media);
                }
            }
        }

        [Fact]
        public void ManagersInTheInteropAnswerWhatTheirInterfacesPromise()
        {
            using (var kiosk = new StartedKiosk(("Device.json", StartedKiosk.Device(new[] { "m1" }, 10))))
            {
                // The shared browser page, as a shared asset mod.
                TestMods.Write(Path.Combine(kiosk.Store.DataPath, "Mods", "ModWebbrowser", "ModWebbrowser.umod"),
                    "ModWebbrowser.prefab", TestMods.Prefab("ModWebbrowser", "", TestMods.Prefab("Page", TestMods.Component<LorbeRel.UI.WebBrowser>())));
                kiosk.Start();
                var interop = DorvaRoInterop.Instance;

                var data = LorbeRel.MagicMirror.Main.DataManager;
                Assert.Equal("m1", data.MediaData.Id);
                // A single RemoveInteractableBlocker after setting the blocker makes the data
                // manager interactable again.
                MMScheduleDataManager.Instance.SetInteractableBlocker(3);
                Assert.False(data.IsInteractable);
                data.RemoveInteractableBlocker();
                Assert.True(data.IsInteractable);

                // A one-second mono clip: 44100 samples at 44100 per second; after 1.5 s the
                // one-shot SFX has ended while the BGM is still playing.
                var clip = AudioClip.Create("chime", 44100, 1, 44100, false);
                var sound = (SoundManager)interop.SoundManager;
                interop.SoundManager.PlayBGM(clip);
                interop.SoundManager.PlaySFX(clip);
                kiosk.Run(1.5f);
                Assert.False(sound.SFXSource.isPlaying);
                Assert.True(sound.BGMSource.isPlaying);
                interop.SoundManager.StopBGM();
                Assert.False(sound.BGMSource.isPlaying);

                // No sensor, no user: neither too near nor too far.
                Assert.False(interop.DistanceManager.IsTooNear() || interop.DistanceManager.IsTooFar());

                // Opens the shared ModWebbrowser page as the only popup; GotoMedia then closes
                // every popup.
                var page = LorbeRel.MagicMirror.Main.ObjectFactory.DisplayWebBrowser("http://localhost/menu.html");
                Assert.Equal("http://localhost/menu.html", page.GetComponentInChildren<LorbeRel.UI.WebBrowser>().Url);
                Assert.Equal(new[] { page }, PopupInfoManager.Instance.Popups);
                kiosk.Manager.GotoMedia("m1");
                Assert.Empty(PopupInfoManager.Instance.Popups);
                // DisplayPage is expected to return null for Sharing here.
                Assert.Null(LorbeRel.MagicMirror.Main.ObjectFactory.DisplayPage(PageName.Sharing));

                interop.ESLManager.TaskOn();
                Assert.True(((MMDispenser.ESLManager)interop.ESLManager).IsTaskOn);
            }
        }

        [Fact]
        public void AppsSceneLoadKeepsTheStartScenesManagers()
        {
            // AppDevice turns m1 into an app of subtype Foo by rewriting the serialised JSON;
            // WriteApp puts the matching app into the data folder before Start.
            using (var kiosk = new StartedKiosk(("Device.json", StartedKiosk.AppDevice())))
            {
                TestMods.WriteApp(kiosk.Store.DataPath);
                kiosk.Start();
                kiosk.Run(1);
                // After one second the app's scene is active; each start-scene manager must still
                // exist, and the message names the one that is missing.
                Assert.Equal("FooScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                var interop = DorvaRoInterop.Instance;
                foreach (var manager in new object[] { interop.KinectManager, interop.FaceTrackingManager, interop.BackgroundRemovalManager,
                    interop.UserSizeManager, interop.WayFindingManager, interop.SmileDetector, interop.DlibFaceTrackingManager,
                    LiveViewController.Instance, VersioningDisplayController.Instance })
                    Assert.True((UnityEngine.Object)manager, manager.GetType().Name);
            }
        }

        // The components of a short media's app wait for the app to set itself up: a touch meanwhile
        // restarts the media's time only, and the components come once the app is set up.
        [Fact]
        public void TouchBeforeAShortMediasAppIsSetUpLeavesItsComponentsComing()
        {
            using (var kiosk = new StartedKiosk(("Device.json", StartedKiosk.Device(new[] { "m1" }, 20))))
            {
                TestMods.WriteApp(kiosk.Store.DataPath);
                kiosk.Start();
                // Starts the private DisplayComponents coroutine by reflection, so it is already
                // waiting when the touch comes and the app mod is loaded afterwards.
                kiosk.Manager.StartCoroutine((System.Collections.IEnumerator)typeof(MagicMirrorManager)
                    .GetMethod("DisplayComponents", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(kiosk.Manager, null));
                kiosk.Type("key Mouse0");
                ModManager.Instance.LoadMediaMod(TestMods.AppMedia("m1"));
                kiosk.Run(1);
                // Exactly one ComponentController in the active scene, inactive ones included: the
                // components arrived, and only once.
                Assert.Single(UnityEngine.Object.FindObjectsOfType<ComponentController>(true), c => c.gameObject.scene == UnityEngine.SceneManagement.SceneManager.GetActiveScene());
            }
        }

        [Fact]
        public void ExcelHelperSavesAndLoadsWorkbooksOnceTheKioskHasStarted()
        {
            using (var kiosk = new StartedKiosk(("Device.json", StartedKiosk.Device(new[] { "m1" }, 10))).Start())
            {
                var path = Path.Combine(kiosk.Store.DataPath, "Sheets.xlsx");
                // CreateExcel names its first table after the file, Sheets, and AddTable adds
                // Second after it.
                var xls = ExcelHelper.CreateExcel(path);
                xls.Tables[0].Cells.Add(new ExcelTableCell(0, 0, "Key"));
                xls.Tables[0].Cells.Add(new ExcelTableCell(2, 1, "Bienvenue"));
                xls.AddTable("Second");
                ExcelHelper.SaveExcel(xls, path);

                var loaded = ExcelHelper.LoadExcel(path);
                Assert.Equal(new[] { "Sheets", "Second" }, loaded.Tables.Select(t => t.TableName));
                // Cells come back with row, column and value; the cell at row 2, column 1 shows
                // that sparse cells keep their positions.
                Assert.Equal(new[] { "0,0 Key", "2,1 Bienvenue" }, loaded.Tables[0].Cells.Select(c => c.RowIndex + "," + c.ColumnIndex + " " + c.Value));
                Assert.Empty(loaded.Tables[1].Cells);
            }
        }

        [Fact]
        public void DistanceManagerComparesTheUsersDistanceWithItsLimits()
        {
            // A rig feeding one frame with one body: with MaxDistance 2 the user is too far, and
            // with limits 3 to 4 too near, so the body stands between about 2 and 3.
            using (var rig = new KinectRig(KinectFrames.Frame(KinectFrames.Body())))
            {
                PlayerLoop.Frame(1f / 30f);
                var distance = DistanceManager.Instance;
                Assert.False(distance.IsTooNear() || distance.IsTooFar());
                distance.MaxDistance = 2f;
                Assert.True(distance.IsTooFar());
                distance.MinDistance = 3f;
                distance.MaxDistance = 4f;
                Assert.True(distance.IsTooNear());
            }
        }

        [Fact]
        public void LanHostSpawnsOnItselfAndOnItsClient()
        {
            PlayerLoop.Reset();
            try
            {
                var network = CustomNetworkManager.Instance;
                // A free port from the portal server's helper, so the host does not collide with
                // one already in use.
                network.networkPort = Portal.PortalServer.FreePort();
                var events = new List<string>();
                network.OnServerIsReady = () => events.Add("ready");
                network.OnClientIsConnected = () => events.Add("connected");
                network.OnServerIsStopped = () => events.Add("stopped");
                var prefab = new GameObject("Balloon");
                network.RegisterPrefab(prefab);

                // The same manager acts as host and client, the client connecting to the host over
                // loopback.
                network.StartLanHost();
                network.ConnectToLanHost("127.0.0.1");
                Assert.True(KioskStore.Until(() => events.Contains("connected")));
                GameObject spawned = null;
                // SpawnPrefab calls back at once with the new instance; three Balloons in all are
                // expected once the client has its copy.
                network.SpawnPrefab(prefab, instance => spawned = instance);
                Assert.NotNull(spawned);
                Assert.True(KioskStore.Until(() => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == "Balloon") == 3));

                network.DisconnectFromLanHost();
                network.StopLanHost();
                PlayerLoop.Frame(0.02f);
                // Stopping the host adds stopped after the two earlier events, and no other
                // callback fires.
                Assert.Equal(new[] { "ready", "connected", "stopped" }, events);
            }
            finally
            {
                // Reset in finally, so a failure does not leave network objects behind for the
                // next test.
                PlayerLoop.Reset();
            }
        }
    }
}
