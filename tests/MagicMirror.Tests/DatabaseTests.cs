using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using LorbeRel;
using LorbeRel.Database;
using LorbeRel.Model;
using Newtonsoft.Json.Linq;
using Portal;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // A kiosk with its data folder (so MainDatabase.db) in a new temporary folder, the outside hosts
    // routed by http_proxy (as in a kiosk run) to a stubs/Portal on a free loopback port, a device, a
    // schedule media and no launcher. Dispose quits the frame loop (DatabaseManager closes the file),
    // puts the proxy and pipe names back and drops the singletons it used.
    internal sealed class KioskStore : IDisposable
    {
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "mm-store-" + Guid.NewGuid().ToString("N"));
        public readonly string DeviceId = Guid.NewGuid().ToString();
        public readonly MMMedia Media = new MMMedia { Id = Guid.NewGuid().ToString(), Name = "Photobooth" };
        public PortalServer Portal;
        // One port for the test run: Mono's HttpClient (UnityWebRequest) may keep the proxy it read.
        private static readonly int _port = PortalServer.FreePort();
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;
        private readonly string _httpProxy = Environment.GetEnvironmentVariable("http_proxy");
        private readonly string _noProxy = Environment.GetEnvironmentVariable("no_proxy");
        private readonly string _pipeReader = MMPipeUtils.PipeReaderName, _pipeWriter = MMPipeUtils.PipeWriterName;

        public KioskStore(int bridgePort = 0)
        {
            PlayerLoop.Reset();
            ClearApplication();
            Application.dataPath = DataPath;
            Directory.CreateDirectory(DataPath);
            Portal = new PortalServer(_port, bridgePort, Path.Combine(DataPath, "portal"));
            Portal.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + _port);
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + _port);
            Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
            MMPipeUtils.PipeReaderName = "mm-store-to-kiosk-" + Guid.NewGuid().ToString("N");
            MMPipeUtils.PipeWriterName = "mm-store-from-kiosk-" + Guid.NewGuid().ToString("N");
            new DorvaRoInterop { Device = new MMDeviceManager { Id = DeviceId }, MMPipeControl = new MMPipeControl() };
            MMScheduleDataManager.Instance.MediaData = Media;
            LorbeRel.MagicMirror.Main.DataManager = MMScheduleDataManager.Instance;
            LorbeRel.MagicMirror.Main.RenewUserSession();
        }

        public string WriteMedia(string name)
        {
            string path = Path.Combine(DataPath, name);
            File.WriteAllBytes(path, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            return path;
        }

        // Runs frames of dt simulated seconds (network answers arrive on their own threads) until
        // done() or 15 s of real time.
        public static bool Until(Func<bool> done, float dt = 0.05f)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < 15)
            {
                if (done())
                    return true;
                PlayerLoop.Frame(dt);
                Thread.Sleep(5);
            }
            return done();
        }

        // Half a second of frames, for answers that may still be on their way.
        public static void Settle()
        {
            for (int i = 0; i < 20; i++)
            {
                PlayerLoop.Frame(0.05f);
                Thread.Sleep(25);
            }
        }

        // Stored times keep whole seconds (the plug-in's text format), so a row tried in this second
        // is due again for a worker only from the next one.
        public static void NextSecond()
        {
            Thread.Sleep(1100);
        }

        // Lets the frame loop pass the given simulated seconds (the workers' delays).
        public static void Pass(float seconds)
        {
            PlayerLoop.Frames((int)Math.Ceiling(seconds / 0.25f), 0.25f);
        }

        public void Dispose()
        {
            Application.Quit();
            PlayerLoop.Frame(0);
            PlayerLoop.Reset();
            WebRequest.DefaultWebProxy = _proxy;
            Environment.SetEnvironmentVariable("http_proxy", _httpProxy);
            Environment.SetEnvironmentVariable("no_proxy", _noProxy);
            Portal.Dispose();
            MMPipeUtils.PipeReaderName = _pipeReader;
            MMPipeUtils.PipeWriterName = _pipeWriter;
            new DorvaRoInterop();
            MMScheduleDataManager.Instance.MediaData = null;
            LorbeRel.MagicMirror.Main.DataManager = null;
            ClearApplication();
            ClearSingletons();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }

        // MMApplication keeps the media paths that the program's media change sets (an app media's
        // MediaId and MediaIsApp turn JsonPath into its own file): a kiosk starts with none.
        public static void ClearApplication()
        {
            var app = MMApplication.Instance;
            app.MediaId = null;
            app.MediaIsApp = false;
            app.NewPath = true;
            app.IsCustomApp = false;
        }

        // ServerLogManager and SharingManager keep their instance in a protected static field.
        public static void ClearSingletons() => Singletons.Clear();

        private sealed class Singletons : ServerLogManager
        {
            public static void Clear()
            {
                _instance = null;
                SharingSingleton.Clear();
            }
        }

        private sealed class SharingSingleton : SharingManager
        {
            private SharingSingleton() { }
            public static void Clear() => _instance = null;
        }
    }

    public class DatabaseTests
    {
        // The five-minute push: general usage rows go to usage-sync and are marked synced on its
        // "received"; way-finding rows go to the way-finding portal and are marked on "UsageLog received".
        [Fact]
        public void PushSendsUnsyncedUsageRowsOnceAndMarksThemSynced()
        {
            using (var kiosk = new KioskStore())
            {
                DatabaseManager.Instance.CreateGeneralUsageLog(new GeneralUsageLog { Type = "Touch", Content = "Start" });
                DatabaseManager.Instance.CreateGeneralUsageLog(new GeneralUsageLog { Type = "Touch", Content = "Share" });
                Assert.True(DatabaseManager.Instance.PushGeneralUsageLogToServer());
                var pushed = (JArray)kiosk.Portal.Received("pushgeneralusagelog").Single();
                Assert.Equal(new[] { "Start", "Share" }, pushed.Select(row => (string)row["Content"]));
                Assert.Equal(kiosk.DeviceId, (string)pushed[0]["DeviceId"]);
                Assert.Equal(kiosk.Media.Id, (string)pushed[0]["MediaId"]);
                Assert.False(DatabaseManager.Instance.PushGeneralUsageLogToServer());
                Assert.Single(kiosk.Portal.Received("pushgeneralusagelog"));

                var type = typeof(MMPipeControl).Assembly.GetType("Assets.WayFindingDB.WayFindingDB");
                object wayFinding = Activator.CreateInstance(type, true);
                object usage = Activator.CreateInstance(type.GetNestedType("wayFindingUsage"));
                usage.GetType().GetProperty("type").SetValue(usage, "shop");
                usage.GetType().GetProperty("name").SetValue(usage, "Cafe");
                usage.GetType().GetProperty("createdDateTime").SetValue(usage, DateTime.Now);
                type.GetMethod("InsertDB").Invoke(wayFinding, new[] { usage });
                type.GetMethod("PushLocalDB2Server").Invoke(wayFinding, null);
                type.GetMethod("PushLocalDB2Server").Invoke(wayFinding, null);
                var wayFindingPushes = kiosk.Portal.Received("pushwf_usagelog");
                Assert.Equal("Cafe", (string)((JArray)wayFindingPushes.Single())[0]["name"]);
            }
        }

        // Job 8's send queue: a log or upload added again without the replace flag keeps the stored
        // row (sent stays sent) and takes its Id.
        [Fact]
        public void SendLogsAndUploadsAddedAgainWithoutReplaceKeepTheStoredRow()
        {
            using (var kiosk = new KioskStore())
            {
                var db = DatabaseManager.Instance;
                var email = db.AddEmailSendLog("s1", "a@x.com");
                var sms = db.AddSMSSendLog("s1", "0912");
                var upload = db.AddMediaUpload("s1", "/photo.png");
                email.IsSync = sms.IsSync = upload.IsSync = true;
                db.UpdateEmailSendLog(email);
                db.UpdateSMSSendLog(sms);
                db.UpdateMediaUpload(upload);

                var email2 = new EmailSendLog { SessionId = "s1", Email = "a@x.com" };
                var sms2 = new SMSSendLog { SessionId = "s1", PhoneNumber = "0912" };
                var upload2 = new MediaUpload { SessionId = "s2", MediaPath = "/photo.png" };
                db.AddEmailSendLog(email2);
                db.AddSMSSendLog(sms2);
                db.AddMediaUpload(upload2);

                Assert.Equal(new[] { email.Id, sms.Id, upload.Id }, new[] { email2.Id, sms2.Id, upload2.Id });
                Assert.Empty(db.GetUnsendEmails());
                Assert.Empty(db.GetUnsendSMSs());
                Assert.Empty(db.GetUnuploadedMedias());
            }
        }
    }
}
