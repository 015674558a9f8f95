/*
 * Checks ScreenshotCamera's capture paths with Application.dataPath pointed at a fresh temp folder
 * that is deleted afterwards. The first test takes shots with the K key and with ScreenShotAsBase,
 * reads the file path the launcher receives over the pipe, and checks the folder, name pattern,
 * format and size, and that no extra texture is left; a held Shift then blocks K. The second test
 * covers the static helpers: finding the camera by base type, a synchronous photo that adds only
 * the returned texture, and the asynchronous photo and screenshot with saving off.
 */
using System;
using System.IO;
using LorbeRel;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 14: ScreenshotCamera renders its camera at ImageSize into IMG_*.png/.jpg in the temp media folder
    // and tells the launcher over the pipe (UnityCapture, or UnityCaptureBase for a base shot).
    public class ScreenshotTests
    {
        /// <summary>
        /// One 30 fps frame; each shot is given four such frames to be rendered, written and
        /// reported.
        /// </summary>
        const float Dt = 1f / 30f;

        [Fact]
        public void ShotsLandInTheTempMediaFolderAndTheLauncherIsTold()
        {
            // Clears objects and coroutines left by earlier tests, so the scene holds only what
            // this test creates.
            PlayerLoop.Reset();
            var root = Path.Combine(Path.GetTempPath(), "mm-screenshot-" + Guid.NewGuid().ToString("N"));
            Application.dataPath = root;
            try
            {
                using (var launcher = new LauncherPipes())
                {
                    // The program's manager (its Awake only: the shot needs it to exist).
                    new GameObject("MagicMirrorManager").AddComponent<MagicMirrorManager>().enabled = false;
                    var go = new GameObject("Screenshot camera");
                    go.AddComponent<Camera>();
                    var shooter = go.AddComponent<ScreenshotCamera>();
                    // The saved images are expected to be exactly 48 wide and 64 high.
                    shooter.ImageSize = new Vector2(48, 64);
                    shooter.outputFormat = ImageOutputFormat.PNG;
                    PlayerLoop.Frame(Dt);
                    Assert.Same(shooter, ScreenshotCamera.GetSSCCamera());

                    // Texture count before the shot; an equal count four frames later shows that
                    // nothing used for the capture was left behind.
                    int textures = Textures();
                    Input.SimulateKeyDown(KeyCode.K);
                    PlayerLoop.Frames(4, Dt);
                    Assert.Equal(textures, Textures()); // the shot keeps no texture alive
                    // Received gives the pipe line; Sent checks its command prefix and returns the
                    // path after it.
                    string shot = Sent(launcher.Received(), "UnityCapture:");
                    Assert.Equal(DorvaRoInterop.Instance.Application.MMTempMediaDir, Path.GetDirectoryName(Path.GetFullPath(shot)));
                    Assert.Matches(@"^IMG_\d{18}\.png$", Path.GetFileName(shot));
                    AssertImage(shot, 48, 64);

                    shooter.outputFormat = ImageOutputFormat.JPG;
                    shooter.ScreenShotAsBase();
                    PlayerLoop.Frames(4, Dt);
                    string baseShot = Sent(launcher.Received(), "UnityCaptureBase:");
                    Assert.EndsWith(".jpg", baseShot);
                    AssertImage(baseShot, 48, 64);
                    // Counts both the K shot and the base shot.
                    Assert.Equal(2, shooter.taken);

                    // UseShift is false: a held Shift (either one) keeps K from taking a shot.
                    Input.SimulateKeyHeld(KeyCode.RightShift, true);
                    Input.SimulateKeyDown(KeyCode.K);
                    PlayerLoop.Frames(4, Dt);
                    Assert.Equal(2, shooter.taken);
                }
            }
            finally
            {
                // Delete errors from files still held open are ignored, so they cannot hide the
                // test's own result.
                try { Directory.Delete(root, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void CameraHelpersFindByBaseTypeKeepNoReadbackAndSaveOnlyWhenAsked()
        {
            PlayerLoop.Reset();
            var root = Path.Combine(Path.GetTempPath(), "mm-screenshot-" + Guid.NewGuid().ToString("N"));
            Application.dataPath = root;
            try
            {
                var manager = new GameObject("MagicMirrorManager").AddComponent<MagicMirrorManager>();
                manager.enabled = false;
                var go = new GameObject("Screenshot camera");
                var camera = go.AddComponent<Camera>();
                var shooter = go.AddComponent<ScreenshotCamera>();
                PlayerLoop.Frame(Dt);
                // The generic lookups match by base type, so asking for MonoBehaviour or Behaviour
                // still finds the ScreenshotCamera.
                Assert.Same(shooter, ScreenshotCamera.GetSSCCamera<MonoBehaviour>());
                Assert.Same(shooter, Assert.Single(ScreenshotCamera.GetSSCCameras<Behaviour>()));

                // A photo on the camera: only the returned texture is new.
                int textures = Textures();
                var photo = ScreenshotCamera.TakePhotoOnCameraSync(camera, 48, 64);
                PlayerLoop.Frame(Dt);
                // Exactly one more Texture2D after the frame: the returned photo.
                Assert.Equal(textures + 1, Textures());
                Assert.Equal(48, photo.width);

                // With savePhoto false the callback gets the texture and a path, and no file is written.
                string async = null, screen = null;
                // With savePhoto false, both callbacks must receive a path that does not exist on
                // disk; 30 frames leave time for both to finish.
                ScreenshotCamera.TakePhotoOnCameraAsync(camera, 48, 64, false, (t, path) => async = path, false);
                manager.StartCoroutine(ScreenshotCamera.Screenshot((t, path) => screen = path, false));
                PlayerLoop.Frames(30, Dt);
                Assert.NotNull(async);
                Assert.NotNull(screen);
                Assert.False(File.Exists(async));
                Assert.False(File.Exists(screen));
            }
            finally
            {
                try { Directory.Delete(root, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// Counts every Texture2D Unity has loaded, including those not in a scene.
        /// </summary>
        static int Textures() => Resources.FindObjectsOfTypeAll<Texture2D>().Length;

        /// <summary>
        /// Fails unless the line starts with the command, then returns the rest, the file path.
        /// </summary>
        static string Sent(string line, string command)
        {
            Assert.StartsWith(command, line);
            return line.Substring(command.Length);
        }

        /// <summary>
        /// LoadImage decodes PNG or JPG and resizes the texture, so its starting 2×2 size is
        /// replaced by the file's own.
        /// </summary>
        static void AssertImage(string path, int width, int height)
        {
            var image = new Texture2D(2, 2);
            Assert.True(image.LoadImage(File.ReadAllBytes(path)));
            Assert.Equal(width, image.width);
            Assert.Equal(height, image.height);
        }
    }
}
