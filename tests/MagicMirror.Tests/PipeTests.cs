using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorbeRel;
using LorbeRel.Model;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // The launcher's end of the kiosk's two named pipes, under names of this test run, and the kiosk's
    // MMPipeControl in the interop registry. Dispose puts the pipe names, the registry and the engine back.
    internal sealed class LauncherPipes : IDisposable
    {
        private readonly string _readerName = MMPipeUtils.PipeReaderName;
        private readonly string _writerName = MMPipeUtils.PipeWriterName;
        private NamedPipeServerStream _toKiosk;
        private NamedPipeServerStream _fromKiosk;
        private StreamReader _received;
        public readonly MMPipeControl Control;

        public LauncherPipes(bool listen = true)
        {
            string id = Guid.NewGuid().ToString("N");
            MMPipeUtils.PipeReaderName = "mm-to-kiosk-" + id;
            MMPipeUtils.PipeWriterName = "mm-from-kiosk-" + id;
            if (listen)
                Start();
            Control = new MMPipeControl();
            new DorvaRoInterop { Device = new NoDevice(), MMPipeControl = Control };
        }

        public void Start()
        {
            _toKiosk = Listen(MMPipeUtils.PipeReaderName, PipeDirection.Out);
            _fromKiosk = Listen(MMPipeUtils.PipeWriterName, PipeDirection.In);
        }

        internal static NamedPipeServerStream Listen(string name, PipeDirection direction) =>
            new NamedPipeServerStream(name, direction, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

        // The next line the kiosk wrote.
        public string Received()
        {
            if (_received == null)
            {
                Assert.True(_fromKiosk.WaitForConnectionAsync().Wait(5000), "the kiosk never connected");
                _received = new StreamReader(_fromKiosk, Encoding.UTF8);
            }
            Task<string> line = _received.ReadLineAsync();
            Assert.True(line.Wait(5000), "the kiosk wrote no line");
            return line.Result;
        }

        // Writes the lines to the kiosk, then lets it read (as its frames would) until done() or 5 s.
        public void Send(Func<bool> done, params string[] lines)
        {
            Task connected = _toKiosk.IsConnected ? Task.CompletedTask : _toKiosk.WaitForConnectionAsync();
            var clock = Stopwatch.StartNew();
            while (!connected.IsCompleted && clock.ElapsedMilliseconds < 5000)
            {
                Control.Read();
                Thread.Sleep(1);
            }
            Assert.True(connected.IsCompleted, "the kiosk never connected");
            byte[] bytes = Encoding.UTF8.GetBytes(string.Join("\n", lines) + "\n");
            _toKiosk.Write(bytes, 0, bytes.Length);
            while (!done() && clock.ElapsedMilliseconds < 5000)
            {
                Control.Read();
                Thread.Sleep(1);
            }
        }

        // The launcher's end of the pipe the kiosk reads closes and opens again.
        public void Restart()
        {
            _toKiosk.Dispose();
            _toKiosk = Listen(MMPipeUtils.PipeReaderName, PipeDirection.Out);
        }

        public void Dispose()
        {
            _toKiosk?.Dispose();
            _fromKiosk?.Dispose();
            MMPipeUtils.PipeReaderName = _readerName;
            MMPipeUtils.PipeWriterName = _writerName;
            new DorvaRoInterop();
            PlayerLoop.Reset();
        }
    }

    // A kiosk whose device is not set up yet: CommandData then sends empty ids.
    internal sealed class NoDevice : IDeviceManager
    {
        public string Id => Guid.Empty.ToString();
    }

    // Job 7: the kiosk and the launcher talk over two named pipes, one "command:parameter" line per message.
    public class PipeTests
    {
        [Fact]
        public void CommandsReachTheLauncherAsLines()
        {
            using (var launcher = new LauncherPipes())
            {
                IMMPipeControl pipe = DorvaRoInterop.Instance.MMPipeControl;
                pipe.SendCommand(MMPipeCommand.RequestDevice, "");
                pipe.SendCommand(MMCommand.ApplicationSwitched, CommandData.Default);
                pipe.SendMMACommand(MMACommand.ShareToEmail, new Dictionary<string, string> { { "Email", "a@b.example" } });
                pipe.RaisePropertyChanged("Volume", "5");

                Assert.Equal("RequestDevice:", launcher.Received());
                string empty = Guid.Empty.ToString();
                Assert.Equal("ApplicationSwitched:{\"DeviceId\":\"" + empty + "\",\"MediaId\":\"" + empty + "\",\"PlaylistId\":\"" + empty
                    + "\",\"PlaylistScheduleId\":\"" + empty + "\",\"SessionId\":\"" + LorbeRel.MagicMirror.Main.MainUser.SessionId + "\"}", launcher.Received());
                Assert.Equal("MMA:ShareToEmail:{\"Email\":\"a@b.example\"}", launcher.Received());
                Assert.Equal("CHANGEPROPERTY:Key:Volume,Value:5", launcher.Received());
            }
        }

        [Fact]
        public void LauncherLinesReachPipeMMEAndMobileCommandListeners()
        {
            using (var launcher = new LauncherPipes())
            {
                var got = new List<string>();
                launcher.Control.AddListener(MMPipeEvent.SetUnityActive, p => got.Add("active " + p));
                launcher.Control.AddMMEListener(MMEEvent.OnLoginFailed, e => got.Add("failed " + e.GetString("errormessage")));
                var mobile = new MobileCommandManager();
                mobile.CommandTakePhoto.AddListener(p => got.Add("photo " + p));

                launcher.Send(() => got.Count >= 3, "SetUnityActive:true", "DorvaRoEvent:OnLoginFailed:{\"ErrorMessage\":\"denied\"}", "OnCommandTakePhoto:3");

                Assert.Equal(new[] { "active true", "failed denied", "photo 3" }, got);

                // Cleared, the event takes new listeners, and only they hear its next line.
                launcher.Control.ClearListener(MMPipeEvent.SetUnityActive);
                launcher.Control.AddListener(MMPipeEvent.SetUnityActive, p => got.Add("again " + p));
                launcher.Send(() => got.Count >= 4, "SetUnityActive:false");
                Assert.Equal("again false", got.Last());
                Assert.Equal(4, got.Count);
            }
        }

        // An unknown name is dropped without holding up the lines after it; MME arguments that are not JSON
        // reach the listener as empty arguments.
        [Fact]
        public void LinesTheKioskCannotParseAreDroppedOrGiveEmptyArgs()
        {
            using (var launcher = new LauncherPipes())
            {
                var got = new List<string>();
                launcher.Control.AddMMEListener(MMEEvent.OnLoginTimeout, e => got.Add("timeout " + e.GetString("ErrorMessage")));
                launcher.Control.AddListener(MMPipeEvent.TakeUnityPhoto, p => got.Add("photo " + p));

                launcher.Send(() => got.Count >= 2, "NoSuchEvent:1", "DorvaRoEvent:NoSuchMME:{}", "DorvaRoEvent:OnLoginTimeout:{not json", "TakeUnityPhoto");

                Assert.Equal(new[] { "timeout ", "photo " }, got);
            }
        }

        // The kiosk starts without the launcher (its sends are dropped), finds it once it runs, and finds it
        // again after the launcher closed and opened its pipe.
        [Fact]
        public void WithoutALauncherNothingFailsAndALauncherStartedOrRestartedLaterIsFound()
        {
            using (var launcher = new LauncherPipes(listen: false))
            {
                var got = new List<string>();
                launcher.Control.AddListener(MMPipeEvent.SetUnityActive, p => got.Add(p));
                launcher.Control.SendCommand(MMPipeCommand.RequestDevice, "");
                launcher.Control.Read();

                launcher.Start();
                launcher.Control.SendCommand(MMPipeCommand.UnityInitialized, "");
                Assert.Equal("UnityInitialized:", launcher.Received());
                launcher.Send(() => got.Count >= 1, "SetUnityActive:1");
                launcher.Restart();
                launcher.Send(() => got.Count >= 2, "SetUnityActive:2");
                Assert.Equal(new[] { "1", "2" }, got);
            }
        }

        // Job 8, Facebook: the launcher logs in and posts; its answers come back as MME events.
        [Fact]
        public void FacebookSharingGoesToTheLauncherAndItsAnswersRaiseTheSharingEvents()
        {
            using (var launcher = new LauncherPipes())
            {
                var sharing = new SharingManager();
                var got = new List<string>();
                sharing.SharingSucceed.AddListener(m => got.Add("succeed " + m));
                sharing.SharingFailed.AddListener(m => got.Add("failed " + m));
                sharing.SharingTimeOut.AddListener(m => got.Add("timeout " + m));

                sharing.SendFacebook("visitor", "secret", new MMSharingOption { Message = "Hi", AlbumName = "Mirror", AlbumLocation = "Lobby" });
                string line = launcher.Received();
                Assert.StartsWith("SendFacebook:", line);
                var sent = JObject.Parse(line.Substring("SendFacebook:".Length));
                Assert.Equal(new[] { "visitor", "secret", "Hi", "Mirror", "Lobby" },
                    new[] { "Username", "Password", "Message", "AlbumName", "AlbumLocation" }.Select(k => (string)sent[k]));

                launcher.Send(() => got.Count >= 3, "DorvaRoEvent:OnLoginSucceeded:", "DorvaRoEvent:OnLoginFailed:{\"ErrorMessage\":\"Wrong password\"}",
                    "DorvaRoEvent:OnLoginTimeout:{\"ErrorMessage\":\"No answer\"}");
                Assert.Equal(new[] { "succeed ", "failed Wrong password", "timeout No answer" }, got);
            }
        }

        // WebHandle, the development pipe client: P connects to the SelveLio pipe, Space sends "message" and
        // the server's reply line is logged. P again after "Server not running" tries again.
        [Fact]
        public void WebHandleExchangesALineWithItsPipeServerAndTriesAgainAfterItWasMissing()
        {
            TextWriter console = System.Console.Out;
            var log = new StringWriter();
            // The pipe thread writes while the test reads: both under the synchronized writer's lock.
            TextWriter synced = TextWriter.Synchronized(log);
            System.Console.SetOut(synced);
            Func<Func<bool>, bool> within = done => SpinWait.SpinUntil(done, 5000);
            Func<string, int> logged = text => { lock (synced) return log.ToString().Split('\n').Count(l => l.Contains(text)); };
            try
            {
                PlayerLoop.Reset();
                new GameObject("WebHandle").AddComponent<WebHandle>();
                PlayerLoop.Frame(0);
                Input.SimulateKeyDown(KeyCode.P);
                PlayerLoop.Frame(0);
                Assert.True(within(() => logged("Finished") == 1));
                Assert.Equal(1, logged("[IPC] Server not running"));

                using (var server = LauncherPipes.Listen("SelveLio", PipeDirection.InOut))
                {
                    Assert.True(within(() =>
                    {
                        Input.SimulateKeyDown(KeyCode.P);
                        PlayerLoop.Frame(0);
                        return logged("Starting new thread") == 2;
                    }));
                    Assert.True(server.WaitForConnectionAsync().Wait(5000));
                    Input.SimulateKeyDown(KeyCode.Space);
                    PlayerLoop.Frame(0);
                    Task<string> line = new StreamReader(server).ReadLineAsync();
                    Assert.True(line.Wait(5000));
                    Assert.Equal("message", line.Result);
                    new StreamWriter(server) { AutoFlush = true }.WriteLine("hello from the pipe");
                    Assert.True(within(() => logged("hello from the pipe") == 1));
                }
            }
            finally
            {
                PlayerLoop.Reset();
                System.Console.SetOut(console);
            }
        }
    }
}
