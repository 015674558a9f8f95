/*
 * Tests that drive DSLRManager against an EDSDK camera reading a temporary folder of JPEG and MOV
 * files, and check where captures land and which ISO, aperture and shutter values the camera holds
 * afterwards. The constructor builds a fresh temporary tree and points Application.dataPath and
 * EDSDK.CameraFolder at it before taking DSLRManager.Instance, so settings and media resolve
 * inside that tree. Dispose closes the session, ends the SDK and deletes the tree. Each test calls
 * OpenSession before live view or capture, then advances frames through PlayerLoop and polls with
 * Until, because the camera work also needs wall-clock time on other threads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using LorbeRel;
using LorbeRel.DSLR;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 15: DSLRManager on the EDSDK stand-in, whose camera sees the image files of a folder
    // (liveview*.jpg, shot*.jpg, movie*.mov).
    public class DslrTests : IDisposable
    {
        /// <summary>
        /// One frame at 30 fps: each PlayerLoop.Frame(Dt) advances about 0.0333 s of game time.
        /// </summary>
        const float Dt = 1f / 30f;
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test instance gets its own
        /// folder and runs cannot see each other's files.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "mm-dslr-" + Guid.NewGuid().ToString("N"));
        readonly string _camera;
        readonly string _media;
        readonly DSLRManager _dslr;

        public DslrTests()
        {
            PlayerLoop.Reset();
            _camera = Path.Combine(_root, "camera");
            var data = Path.Combine(_root, "Data");
            // A fresh data folder: no Temp/Media yet.
            foreach (var dir in new[] { _camera, Path.Combine(data, "Logs"), Path.Combine(data, "Json") })
                Directory.CreateDirectory(dir);
            // This must be set before DSLRManager.Instance is taken so DSLRSetting.json and
            // Temp/Media are looked up under the temporary tree.
            Application.dataPath = data;
            // The folder is not created here; the tests assert that captured files end up in it.
            _media = Path.Combine(data, "Temp", "Media");
            // The two images differ in size so a test can tell which one is shown: 64 x 48 for
            // live view, 120 x 80 for a shot.
            File.WriteAllBytes(Path.Combine(_camera, "liveview1.jpg"), Jpeg(64, 48, Color.green));
            File.WriteAllBytes(Path.Combine(_camera, "shot1.jpg"), Jpeg(120, 80, Color.red));
            // The folder is set before the manager is created, and it is cleared again in Dispose.
            EDSDK.CameraFolder = _camera;
            _dslr = DSLRManager.Instance;
            PlayerLoop.Frame(Dt);
        }

        public void Dispose()
        {
            // The session is closed before the SDK is terminated. Clearing CameraFolder keeps the
            // next test from starting on this test's folder.
            _dslr.CloseSession();
            EDSDK.EdsTerminateSDK();
            EDSDK.CameraFolder = null;
            PlayerLoop.Reset();
            // An IOException on delete is ignored, which leaves the temporary folder on disk
            // instead of failing the test.
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        static byte[] Jpeg(int width, int height, Color color)
        {
            var texture = new Texture2D(width, height, TextureFormat.RGB24, false);
            var pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
            texture.SetPixels(pixels);
            // Quality 90. The bytes are what the camera folder serves, so tests can compare
            // downloaded files with them byte for byte.
            return texture.EncodeToJPG(90);
        }

        // Runs frames until the condition holds; the camera's threads need real time too.
        static void Until(Func<bool> condition, double seconds = 20)
        {
            // Each pass checks the condition, runs one frame and sleeps 2 ms. The loop stops when
            // the condition holds or the time limit passes. The final Assert checks once more, so
            // a condition that turns true just at the limit still passes.
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < seconds)
            {
                PlayerLoop.Frame(Dt);
                Thread.Sleep(2);
            }
            Assert.True(condition(), "timed out");
        }

        [Fact]
        public void SessionLiveViewPhotoAndTestShotLandInTheTempMediaFolder()
        {
            string photo = null, testShot = null;
            _dslr.OnImageLoaded += path => photo = path;
            _dslr.OnTestShotLoaded += path => testShot = path;

            _dslr.OpenSession();
            Assert.True(_dslr.CameraSessionOpen);
            // No settings file: the defaults are written, and the camera takes their capture setting.
            var saved = JsonConvert.DeserializeObject<DSLRSetting>(File.ReadAllText(Path.Combine(Application.dataPath, "Json", "DSLRSetting.json")));
            Assert.Equal(CameraMode.PhotoMode, saved.CameraMode);
            Assert.Equal((int)CameraValues.ISO(saved.CaptureSetting.ISO), _dslr.GetCameraSetting(CameraSetting.ISOAuto));
            // The shutter value is not compared with a number, only required to appear in the
            // manager's shutter list.
            Assert.Contains(_dslr.GetCameraSetting(CameraSetting.TVAuto), _dslr.GetShutterList());

            _dslr.StartLiveView();
            // A width of 64 identifies liveview1.jpg, because the shot is 120 wide.
            Until(() => _dslr.GetLiveView() != null && _dslr.GetLiveView().width == 64);
            Assert.Equal(48, _dslr.GetLiveView().height);

            _dslr.TakePhoto();
            // Waiting for IsLiveViewOn as well means the photo is finished and live view has
            // resumed before the ISO is checked.
            Until(() => photo != null && !_dslr.IsTakingPhoto && _dslr.IsLiveViewOn);
            Assert.Equal(_media, Path.GetDirectoryName(photo));
            // The photo is compared byte for byte with shot1.jpg, so the file is expected to
            // arrive unchanged.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_camera, "shot1.jpg")), File.ReadAllBytes(photo));
            // Back in live view, the camera has the live view's ISO again.
            Assert.Equal((int)CameraValues.ISO(saved.LiveViewSetting.ISO), _dslr.GetCameraSetting(CameraSetting.ISOAuto));
            PlayerLoop.Frames(2, Dt); // the camera's event that restarts the live view loop

            _dslr.TakeTestShot();
            Until(() => testShot != null && !_dslr.IsTakingPhoto);
            // The test shot must get its own file, not overwrite the photo's path.
            Assert.NotEqual(photo, testShot);
            Assert.True(File.Exists(testShot));
        }

        [Fact]
        public void LiveViewShowsTheCameraAgainAfterItsRestartAndAfterCloseAndStart()
        {
            _dslr.OpenSession();
            _dslr.StartLiveView();
            Until(() => _dslr.GetLiveView() != null && _dslr.GetLiveView().width == 64);
            // The camera sees another picture: the 15-minute restart goes on showing it.
            File.WriteAllBytes(Path.Combine(_camera, "liveview1.jpg"), Jpeg(32, 24, Color.blue));
            // One frame of 900 s is 15 minutes of game time, which reaches the live view restart
            // in a single step.
            PlayerLoop.Frame(900f);
            Until(() => _dslr.GetLiveView().width == 32);

            _dslr.CloseLiveView();
            PlayerLoop.Frames(2, Dt); // the loop ends and turns EVF output off
            // The image is replaced after the loop has stopped, so only a fresh StartLiveView can
            // show the 16-wide picture.
            File.WriteAllBytes(Path.Combine(_camera, "liveview1.jpg"), Jpeg(16, 16, Color.white));
            _dslr.StartLiveView();
            Until(() => _dslr.GetLiveView().width == 16);
        }

        [Fact]
        public void RecordedVideoIsDownloadedAndConvertedWithFfmpeg()
        {
            string video = null;
            _dslr.OnImageLoaded += path => video = path;
            _dslr.OpenSession();
            // With no clip to record the camera refuses: the failure is reported, and the next photo is a photo.
            _dslr.RecordVideo();
            // An empty string, not null, is how the failed recording is reported. The Until below
            // waits for a different value.
            Assert.Equal("", video);
            _dslr.TakePhoto();
            Until(() => video != "" && !_dslr.IsTakingPhoto);
            Assert.EndsWith(".jpg", video);

            var movie = Path.Combine(_camera, "movie1.mov");
            // Writes a 1-second 64 x 48 test pattern at 10 fps as movie1.mov into the camera
            // folder. "-y" overwrites an existing file. This requires an ffmpeg executable on the
            // PATH.
            using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-y -loglevel error -f lavfi -i testsrc=size=64x48:rate=10 -t 1 \"" + movie + "\"") { UseShellExecute = false }))
                ffmpeg.WaitForExit();
            // The handler is reset so the wait below only succeeds on the recording's own path.
            video = null;

            _dslr.RecordVideo();
            Assert.True(_dslr.IsFilming);
            PlayerLoop.Frames(5, Dt);
            _dslr.StopRecordVideo();
            // The limit is longer here because the download and the ffmpeg conversion both have to
            // finish.
            Until(() => video != null, 60);

            Assert.Equal(File.ReadAllBytes(movie), File.ReadAllBytes(video));
            // The export name comes from the download path. For example, X.MOV becomes
            // X_Exported.mp4. String.Replace is case-sensitive, so the downloaded name is expected
            // to end in upper-case ".MOV".
            var mp4 = video.Replace(".MOV", "_Exported.mp4");
            Assert.True(new FileInfo(mp4).Length > 0);
        }

        [Fact]
        public void CapturesWithoutLiveViewOrTestShotListenerDoNotStayStuck()
        {
            // A saved setting is read back rather than replaced by the defaults.
            var setting = new DSLRSetting
            {
                CameraMode = CameraMode.Night,
                LiveViewSetting = new LiveViewSetting { ISO = "200", Aperture = "5.6", ShutterSpeed = "1/60" },
                CaptureSetting = new CaptureSetting { ISO = "1600", Aperture = "2.8", ShutterSpeed = "1/30" },
            };
            // The file is written before OpenSession so the session reads these values instead of
            // writing defaults.
            File.WriteAllText(Path.Combine(Application.dataPath, "Json", "DSLRSetting.json"), JsonConvert.SerializeObject(setting));
            int photos = 0;
            string last = null;
            _dslr.OnImageLoaded += path => { photos++; last = path; };
            _dslr.OpenSession();
            Assert.Equal(CameraMode.Night, _dslr.DSLRSetting.CameraMode);
            Assert.Equal((int)CameraValues.ISO("1600"), _dslr.GetCameraSetting(CameraSetting.ISOAuto));

            // A test shot that nobody listens for, then two photos, all with live view off.
            _dslr.TakeTestShot();
            // Only IsTakingPhoto is awaited because no OnTestShotLoaded handler is attached.
            Until(() => !_dslr.IsTakingPhoto);
            // The CaptureSetting passed to this call is applied to the camera in place of the
            // saved one, as the next three asserts check.
            _dslr.TakePhoto(new CaptureSetting { ISO = "800", Aperture = "8.0", ShutterSpeed = "1/250" });
            Until(() => photos == 1 && !_dslr.IsTakingPhoto);
            Assert.Equal((int)CameraValues.ISO("800"), _dslr.GetCameraSetting(CameraSetting.ISOAuto));
            Assert.Equal((int)CameraValues.AV("8.0"), _dslr.GetCameraSetting(CameraSetting.AVAuto));
            Assert.Equal((int)CameraValues.TV("1/250"), _dslr.GetCameraSetting(CameraSetting.TVAuto));
            _dslr.TakePhoto();
            Until(() => photos == 2 && !_dslr.IsTakingPhoto);

            // A shot the camera cannot take is reported with an empty path, and the next one is taken.
            var shot = Path.Combine(_camera, "shot1.jpg");
            // Without shot1.jpg the camera cannot produce a shot, so this capture is expected to
            // report an empty path.
            File.Move(shot, shot + ".away");
            _dslr.TakePhoto();
            Until(() => photos == 3 && !_dslr.IsTakingPhoto);
            Assert.Equal("", last);
            File.Move(shot + ".away", shot);
            _dslr.TakePhoto();
            Until(() => photos == 4);
            Assert.True(File.Exists(last));
        }
    }
}
