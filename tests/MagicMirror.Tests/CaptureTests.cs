/*
 * Drives CaptureManager through a photo, a short video and a GIF of a camera that clears to solid
 * red, then plays the recorded video in MediaPlayerGUI. A second test fills a media folder with
 * ffmpeg-made clips and checks how VideoMemoryTestController spreads them over its players. The
 * constructor resets the player loop and points Application.dataPath at a per-test temp folder,
 * and Dispose deletes that folder. Every asynchronous step is awaited with Until, which advances
 * simulated frames while real time passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LorbeRel;
using LorbeRel.Video;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 25: CaptureManager's photo, video (AVPro Movie Capture) and GIF from a camera, MediaPlayerGUI
    // playing a video file, and VideoMemoryTestController playing its folder.
    public class CaptureTests : IDisposable
    {
        const float Dt = 1f / 30f;
        /// <summary>
        /// A GUID in the folder name keeps repeated or parallel runs apart.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "mm-capture-" + Guid.NewGuid().ToString("N"));
        readonly Camera _camera;

        public CaptureTests()
        {
            PlayerLoop.Reset();
            Directory.CreateDirectory(_root);
            Application.dataPath = _root;
            _camera = new GameObject("Photo camera").AddComponent<Camera>();
            _camera.clearFlags = CameraClearFlags.SolidColor;
            // Red is the colour the photo assertion checks for: red above 0.9 and green below 0.1.
            _camera.backgroundColor = Color.red;
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            // Deletion can fail while a capture file is still held open, and that failure is
            // ignored.
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        // Runs frames until the condition holds; the encoders need real time too.
        static void Until(Func<bool> condition, double seconds = 30)
        {
            // The bound is wall-clock seconds, not a frame count. Each pass advances one 1/30 s
            // frame and sleeps 1 ms. The final assert checks the condition again, so a timeout
            // fails the test instead of passing silently.
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < seconds)
            {
                PlayerLoop.Frame(Dt);
                Thread.Sleep(1);
            }
            Assert.True(condition(), "timed out");
        }

        [Fact]
        public void PhotoVideoAndGifFromACameraAndTheVideoPlaysInMediaPlayerGUI()
        {
            var capture = CaptureManager.Instance;
            var media = DorvaRoInterop.Instance.Application.MMTempMediaDir;

            string photoPath = null;
            // The photo is asked for at 64 by 32. The saved file is then decoded, and its size
            // must match that request exactly.
            capture.TakePhoto(_camera, new Vector2(64, 32), false, (texture, path) => photoPath = path);
            Until(() => photoPath != null);
            Assert.Equal(CaptureMode.PhotoMode, capture.LastCaptureMode);
            Assert.Equal(media, Path.GetDirectoryName(photoPath));
            var photo = new Texture2D(2, 2);
            Assert.True(photo.LoadImage(File.ReadAllBytes(photoPath)));
            Assert.Equal(64, photo.width);
            Assert.Equal(32, photo.height);
            Assert.True(photo.GetPixel(10, 10).r > 0.9f && photo.GetPixel(10, 10).g < 0.1f);

            string videoPath = null;
            // The video is recorded at 64 by 48. The player's texture below must come back at that
            // same size, which shows the file holds real frames.
            capture.TakeVideo(_camera, new Vector2(64, 48), 1f, path => videoPath = path);
            Until(() => videoPath != null);
            Assert.Equal(CaptureMode.VideoMode, capture.LastCaptureMode);
            Assert.Equal(media, Path.GetDirectoryName(videoPath));

            var gui = new GameObject("Player").AddComponent<MediaPlayerGUI>();
            bool finished = false;
            // The listener only counts a finish raised by this player, not by another
            // MediaPlayerGUI.
            gui.OnVideoFinish.AddListener(player => finished = player == gui);
            gui.Display(videoPath);
            Until(() => finished);
            Assert.Equal(64, gui.texture.width);
            Assert.Equal(48, gui.texture.height);

            var countdown = new GameObject("Countdown").AddComponent<Text>();
            List<Texture2D> frames = null;
            string gifPath = null;
            // The GIF duration of 0.5 s at 10 frames per second gives the five frames asserted
            // below: 0.5 × 10 = 5.
            capture.TakeGIF(_camera, new GIFOutputSettings { width = 32, height = 24, framePerSecond = 10, bufferSize = 0.5f }, 0.5f, countdown,
                (f, path) => { frames = f; gifPath = path; });
            PlayerLoop.Frame(Dt);
            // One frame after the call the countdown already shows "1". It must be empty again
            // once the GIF is written.
            Assert.Equal("1", countdown.text);
            Until(() => gifPath != null);
            Assert.Equal("", countdown.text);
            Assert.Equal(5, frames.Count);
            using (var gif = System.Drawing.Image.FromFile(gifPath))
            {
                Assert.Equal(5, gif.GetFrameCount(System.Drawing.Imaging.FrameDimension.Time));
                Assert.Equal(32, gif.Width);
                Assert.Equal(24, gif.Height);
            }
        }

        [Fact]
        public void VideoMemoryTestControllerPlaysItsFolderInItsPlayers()
        {
            var folder = Path.Combine(_root, "Media_VideoMemoryTest");
            Directory.CreateDirectory(folder);
            // ffmpeg must be on the PATH. Each clip is a generated 48×32 test pattern at 10 frames
            // per second, 0.5 s long. Both clips are written before the controller is added.
            foreach (var name in new[] { "a.mp4", "b.mp4" })
                using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg",
                    "-y -loglevel error -f lavfi -i testsrc=size=48x32:rate=10 -t 0.5 -pix_fmt yuv420p \"" + Path.Combine(folder, name) + "\"") { UseShellExecute = false }))
                    ffmpeg.WaitForExit();

            // There are three players for two clips, so the third is expected to stay empty.
            var players = Enumerable.Range(0, 3).Select(i => new GameObject("Slot" + i).AddComponent<MediaPlayerGUI>()).ToArray();
            var controller = new GameObject("VideoMemoryTest").AddComponent<VideoMemoryTestController>();
            // Made a child of the controller. The assertions below expect the controller to open
            // its frames in this player.
            var framePlayer = new GameObject("FramePlayer2").AddComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
            framePlayer.transform.SetParent(controller.transform);
            controller.MediaPlayers = players;
            Until(() => players.Take(2).All(p => p.texture != null));

            // Both sides are sorted, so the test does not depend on which player gets which file.
            Assert.Equal(Directory.GetFiles(folder, "*.mp4").OrderBy(f => f), players.Take(2).Select(p => p.MediaPath).OrderBy(f => f));
            // The 48-pixel width matches the clips made by ffmpeg above, so each player shows one
            // of them.
            Assert.True(players.Take(2).All(p => p.IsDisplaying() && p.texture.width == 48));
            Assert.False(players[2].HasContent());
            Assert.Equal(controller.Frames[0], framePlayer.VideoPath);

            // LeftControl+RightArrow opens the next frame in FramePlayer2.
            Input.SimulateKeyHeld(KeyCode.LeftControl, true);
            Input.SimulateKeyDown(KeyCode.RightArrow);
            PlayerLoop.Frames(2, Dt);
            Input.SimulateKeyHeld(KeyCode.LeftControl, false);
            Assert.Equal(1, controller.CurrentFrameIndex);
            Assert.Equal(controller.Frames[1], framePlayer.VideoPath);
        }
    }
}
