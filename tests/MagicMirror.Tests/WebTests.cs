/*
 * Starts the kiosk's node web server on a free loopback port over a temporary folder of pages, so
 * tests can load them in the kiosk's browser, and checks that the Vuplex view opens.
 * LoopbackWebSite writes the pages into Root/html, starts node with the script, root and port, and
 * blocks until the server reports it is listening. Tests hand Host to the browser and call
 * RunUntil to pump frames while loads finish. Dispose stops the process and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using LorbeRel;
using UnityEngine;
using Vuplex.WebView;
using Xunit;

namespace MagicMirror.Tests
{
    // The kiosk's local web server (stubs/WebServer, a process named node) on a free loopback port, serving
    // a temporary folder whose html/ holds the given pages.
    internal sealed class LoopbackWebSite : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "mm-web-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        private readonly Process _node;

        public LoopbackWebSite(params string[] pathsAndTexts)
        {
            // Arguments come in pairs of a path under html/ and its text, e.g.
            // ("promo/index.html", "<h1>Promotion</h1>") gives Root/html/promo/index.html.
            for (int i = 0; i < pathsAndTexts.Length; i += 2)
            {
                var file = Path.Combine(Root, "html", pathsAndTexts[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, pathsAndTexts[i + 1]);
            }
            // Binding to port 0 lets the OS pick a free port, and stopping the listener frees it
            // for node to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _node = Process.Start(new ProcessStartInfo("node", $"\"{ServerScript()}\" \"{Root}\" {Port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The server prints one line once it listens.
            var started = _node.StandardOutput.ReadLineAsync();
            Assert.True(started.Wait(10000) && started.Result != null, "the web server did not start");
        }

        public string Host => $"http://localhost:{Port}/html/";

        /// <summary>
        /// CallerFilePath is this source file's path at compile time, so server.js is found two
        /// folders above the test sources in stubs/WebServer.
        /// </summary>
        private static string ServerScript([CallerFilePath] string here = "") =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "stubs", "WebServer", "server.js"));

        // Runs frames until the condition holds; page loads finish on worker threads in real time.
        public static bool RunUntil(Func<bool> condition, double seconds = 15)
        {
            // The limit is wall-clock time, with 15 s by default; each pass advances one 0.02 s
            // frame and sleeps 2 ms so worker threads can progress.
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                PlayerLoop.Frame(0.02f);
                Thread.Sleep(2);
            }
            return true;
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited, which is
            // ignored here.
            try { _node.Kill(); _node.WaitForExit(5000); } catch (InvalidOperationException) { }
            _node.Dispose();
            // An IOException, such as a file still in use, leaves the folder behind instead of
            // failing the test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    // Job 24: the Vuplex web view (the browser panel: WebPanelTests).
    public class WebTests
    {
        [Fact]
        public void VulplexManagerOpensTheVuplexView()
        {
            using (var kiosk = new StartedKiosk().Start())
            {
                DorvaRoInterop.Instance.VulplexManager.StartVulplexWeb();
                PlayerLoop.Frame(0.02f);

                var view = GameObject.Find("WebView").GetComponent<MockWebView>();
                Assert.Equal("", view.Url);
            }
        }
    }
}
