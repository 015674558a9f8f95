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
        const float Dt = 1f / 30f;

        [Fact]
        public void ShotsLandInTheTempMediaFolderAndTheLauncherIsTold()
        {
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
                    shooter.ImageSize = new Vector2(48, 64);
                    shooter.outputFormat = ImageOutputFormat.PNG;
                    PlayerLoop.Frame(Dt);
                    Assert.Same(shooter, ScreenshotCamera.GetSSCCamera());

                    Input.SimulateKeyDown(KeyCode.K);
                    PlayerLoop.Frames(4, Dt);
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
                try { Directory.Delete(root, true); } catch (IOException) { }
            }
        }

        static string Sent(string line, string command)
        {
            Assert.StartsWith(command, line);
            return line.Substring(command.Length);
        }

        static void AssertImage(string path, int width, int height)
        {
            var image = new Texture2D(2, 2);
            Assert.True(image.LoadImage(File.ReadAllBytes(path)));
            Assert.Equal(width, image.width);
            Assert.Equal(height, image.height);
        }
    }
}
