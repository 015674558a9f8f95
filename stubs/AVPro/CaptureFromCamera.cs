// Stands in for AVPro Movie Capture's CaptureBase and CaptureFromCamera, as the project modified them to
// implement 003's ICaptureBase / ICaptureFromCamera and to have a static Instance (the first capture
// component awoken; one is created when none exists). An encoder: while capturing, each frame the camera is
// rendered into a render texture of the recording size (or EncodePointer's pixels are taken) and the RGBA
// frame is piped to Debian's ffmpeg, which writes an H.264 MP4 (MJPEG AVI, or PNG files) at FrameRate frames
// a second into the output folder. There is no audio.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public abstract class CaptureBase : MonoBehaviour, ICaptureBase
    {
        protected static CaptureBase s_Instance;
        public static CaptureBase Instance
        {
            get
            {
                if (!s_Instance) s_Instance = CaptureFromCamera.Instance;
                return s_Instance;
            }
        }

        public OutputPath OutputFolderType = OutputPath.RelativeToProject;
        public string OutputFolderPath = "Captures";
        public string FilenamePrefix = "MovieCapture";
        public OutputExtension FilenameExtension = OutputExtension.MP4;
        public DownScale DownScale = DownScale.Original;
        public Vector2 MaxVideoSize = new Vector2(1920, 1080);
        public int FrameRate = 30;

        Process _encoder;
        bool _capturing, _paused, _queued, _finished;
        int _width, _height, _forcedWidth, _forcedHeight;
        string _path;
        byte[] _pointerFrame;
        float _fpsClock;
        uint _fpsFrames;

        public string LastFilePath { get; private set; }
        public uint NumDroppedFrames { get; private set; }
        public uint NumDroppedEncoderFrames { get; private set; }
        public uint NumEncodedFrames { get; private set; }
        public uint TotalEncodedSeconds { get { return FrameRate > 0 ? NumEncodedFrames / (uint)FrameRate : 0; } }
        /// <summary>Frames captured per second of real time, as UpdateFPS last measured.</summary>
        public float FPS { get; private set; }

        protected virtual void Awake()
        {
            if (!s_Instance) s_Instance = this;
        }

        protected virtual void OnDestroy()
        {
            CancelCapture();
            if (s_Instance == this) s_Instance = null;
        }

        public void SelectCodec(bool listCodecs)
        {
            if (listCodecs) UnityEngine.Debug.Log("AVProMovieCapture: video codec " + CodecName);
        }

        public void SelectAudioCodec(bool listCodecs)
        {
            if (listCodecs) UnityEngine.Debug.Log("AVProMovieCapture: no audio codecs");
        }

        public void SelectAudioDevice(bool display)
        {
            if (display) UnityEngine.Debug.Log("AVProMovieCapture: no audio devices");
        }

        string CodecName
        {
            get { return FilenameExtension == OutputExtension.AVI ? "mjpeg" : FilenameExtension == OutputExtension.PNG ? "png" : "libx264"; }
        }

        public Vector2 GetRecordingResolution(int width, int height, DownScale downscale, Vector2 maxVideoSize)
        {
            if (downscale == DownScale.Custom)
            {
                float scale = Mathf.Min(1f, Mathf.Min(maxVideoSize.x / width, maxVideoSize.y / height));
                return new Vector2(Mathf.Floor(width * scale), Mathf.Floor(height * scale));
            }
            return new Vector2(width / (int)downscale, height / (int)downscale);
        }

        public void SelectRecordingResolution(int width, int height)
        {
            _forcedWidth = width;
            _forcedHeight = height;
        }

        public void EncodePointer(IntPtr ptr)
        {
            if (!_capturing || _width <= 0) return;
            _pointerFrame = new byte[_width * _height * 4];
            Marshal.Copy(ptr, _pointerFrame, 0, _pointerFrame.Length);
        }

        public bool IsCapturing() { return _capturing; }
        public bool IsPaused() { return _paused; }
        public int GetRecordingWidth() { return _width; }
        public int GetRecordingHeight() { return _height; }

        /// <summary>The size this component renders at when none is chosen (the screen's).</summary>
        protected virtual Vector2 SourceSize() { return new Vector2(Screen.width, Screen.height); }

        string OutputFolder()
        {
            switch (OutputFolderType)
            {
                case OutputPath.RelativeToPeristentData: return Path.Combine(Application.persistentDataPath, OutputFolderPath);
                case OutputPath.Absolute: return OutputFolderPath;
                default: return Path.GetFullPath(Path.Combine(Path.Combine(Application.dataPath, ".."), OutputFolderPath));
            }
        }

        public bool PrepareCapture(Vector2 resolution = default(Vector2))
        {
            if (_encoder != null) return true;
            Vector2 size = resolution != default(Vector2) ? resolution
                : _forcedWidth > 0 ? new Vector2(_forcedWidth, _forcedHeight)
                : GetRecordingResolution((int)SourceSize().x, (int)SourceSize().y, DownScale, MaxVideoSize);
            // The encoder takes even sizes.
            _width = Math.Max(2, (int)size.x / 2 * 2);
            _height = Math.Max(2, (int)size.y / 2 * 2);

            string folder = OutputFolder();
            Directory.CreateDirectory(folder);
            string stamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff");
            string output;
            if (FilenameExtension == OutputExtension.PNG)
            {
                _path = Path.Combine(folder, FilenamePrefix + "_" + stamp + "_%06d.png");
                output = "-f image2 \"" + _path + "\"";
            }
            else
            {
                _path = Path.Combine(folder, FilenamePrefix + "_" + stamp + (FilenameExtension == OutputExtension.AVI ? ".avi" : ".mp4"));
                output = (FilenameExtension == OutputExtension.AVI ? "-c:v mjpeg -q:v 3" : "-c:v libx264 -preset ultrafast -pix_fmt yuv420p") + " \"" + _path + "\"";
            }
            var info = new ProcessStartInfo("ffmpeg", string.Format(
                "-y -loglevel error -f rawvideo -pix_fmt rgba -s {0}x{1} -r {2} -i - -vf vflip {3}", _width, _height, FrameRate, output))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
            };
            try
            {
                _encoder = Process.Start(info);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("AVProMovieCapture: the encoder could not start: " + e.Message);
                return false;
            }
            _encoder.ErrorDataReceived += (s, e) => { if (!string.IsNullOrEmpty(e.Data)) UnityEngine.Debug.LogWarning("AVProMovieCapture: " + e.Data); };
            _encoder.BeginErrorReadLine();
            _encoder.BeginOutputReadLine();
            NumEncodedFrames = NumDroppedFrames = NumDroppedEncoderFrames = 0;
            _finished = false;
            return true;
        }

        public void QueueStartCapture()
        {
            _queued = true;
        }

        public bool StartCapture(Vector2 resolution = default(Vector2))
        {
            if (_capturing) return true;
            if (!PrepareCapture(resolution)) return false;
            _capturing = true;
            _paused = false;
            _queued = false;
            _fpsClock = Time.realtimeSinceStartup;
            _fpsFrames = 0;
            return true;
        }

        public void PauseCapture() { if (_capturing) _paused = true; }
        public void ResumeCapture() { _paused = false; }

        public void CancelCapture()
        {
            _capturing = _paused = _queued = false;
            if (_encoder == null) return;
            try
            {
                if (!_encoder.HasExited) _encoder.Kill();
                _encoder.WaitForExit();
            }
            catch (InvalidOperationException) { }
            _encoder.Dispose();
            _encoder = null;
            if (FilenameExtension != OutputExtension.PNG && File.Exists(_path)) File.Delete(_path);
        }

        public void UnprepareCapture()
        {
            if (_encoder == null) return;
            try
            {
                _encoder.StandardInput.Close();
                _encoder.WaitForExit();
                if (_encoder.ExitCode != 0) UnityEngine.Debug.LogError("AVProMovieCapture: the encoder failed (" + _encoder.ExitCode + ")");
            }
            catch (IOException e)
            {
                UnityEngine.Debug.LogError("AVProMovieCapture: the encoder failed: " + e.Message);
            }
            _encoder.Dispose();
            _encoder = null;
            LastFilePath = _path;
            _finished = true;
        }

        public void StopCapture(bool skipPendingFrames = false)
        {
            if (!_capturing && _encoder == null) return;
            if (!skipPendingFrames && _pointerFrame != null) UpdateFrame();
            _capturing = _paused = false;
            UnprepareCapture();
        }

        public float GetProgress() { return _finished ? 100f : 0f; }

        public Texture GetPreviewTexture() { return PreviewTexture; }

        /// <summary>The last frame rendered for the recording.</summary>
        protected RenderTexture PreviewTexture;

        /// <summary>Renders one frame of the recording (w x h, bottom row first, RGBA); null if there is none.</summary>
        protected abstract Color32[] RenderFrame(int width, int height);

        public void UpdateFrame()
        {
            if (!_capturing || _paused || _encoder == null) return;
            byte[] bytes = _pointerFrame;
            _pointerFrame = null;
            if (bytes == null)
            {
                var pixels = RenderFrame(_width, _height);
                if (pixels == null)
                {
                    NumDroppedFrames++;
                    return;
                }
                bytes = new byte[pixels.Length * 4];
                for (int i = 0; i < pixels.Length; i++)
                {
                    bytes[i * 4] = pixels[i].r;
                    bytes[i * 4 + 1] = pixels[i].g;
                    bytes[i * 4 + 2] = pixels[i].b;
                    bytes[i * 4 + 3] = pixels[i].a;
                }
            }
            try
            {
                _encoder.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
                NumEncodedFrames++;
                _fpsFrames++;
            }
            catch (IOException)
            {
                NumDroppedEncoderFrames++;
            }
        }

        public void UpdateFPS()
        {
            float elapsed = Time.realtimeSinceStartup - _fpsClock;
            if (elapsed >= 1f)
            {
                FPS = _fpsFrames / elapsed;
                _fpsFrames = 0;
                _fpsClock = Time.realtimeSinceStartup;
            }
        }

        public long GetCaptureFileSize()
        {
            string path = LastFilePath ?? _path;
            return path != null && File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        public void GetResolution(UnityEngine.Resolution res, ref int width, ref int height)
        {
            width = res.width;
            height = res.height;
        }

        protected virtual void LateUpdate()
        {
            if (_queued) StartCapture();
            if (!_capturing) return;
            UpdateFrame();
            UpdateFPS();
        }
    }

    public class CaptureFromCamera : CaptureBase, ICaptureFromCamera
    {
        static CaptureFromCamera s_FromCamera;
        public static new CaptureFromCamera Instance
        {
            get
            {
                if (!s_FromCamera) new GameObject("CaptureFromCamera").AddComponent<CaptureFromCamera>();
                return s_FromCamera;
            }
        }

        Camera _camera;
        Camera[] _contributing = new Camera[0];

        protected override void Awake()
        {
            base.Awake();
            if (!s_FromCamera) s_FromCamera = this;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (s_FromCamera == this) s_FromCamera = null;
            if (PreviewTexture != null) Destroy(PreviewTexture);
        }

        public void SetCamera(Camera mainCamera, bool useContributingCameras = true)
        {
            _camera = mainCamera;
            _contributing = useContributingCameras && mainCamera != null
                ? Array.FindAll(Camera.allCameras, c => c != mainCamera && c.depth > mainCamera.depth && c.targetTexture == null)
                : new Camera[0];
        }

        public void SetCamera(Camera mainCamera, Camera[] contributingCameras)
        {
            _camera = mainCamera;
            _contributing = contributingCameras ?? new Camera[0];
        }

        Camera Source { get { return _camera ? _camera : Camera.main; } }

        protected override Vector2 SourceSize()
        {
            var cam = Source;
            return cam ? new Vector2(cam.pixelWidth, cam.pixelHeight) : base.SourceSize();
        }

        protected override Color32[] RenderFrame(int width, int height)
        {
            var cam = Source;
            if (!cam) return null;
            if (PreviewTexture == null || PreviewTexture.width != width || PreviewTexture.height != height)
            {
                if (PreviewTexture != null) Destroy(PreviewTexture);
                PreviewTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
            }
            foreach (var c in new[] { cam }.Concat(_contributing))
            {
                var target = c.targetTexture;
                c.targetTexture = PreviewTexture;
                c.Render();
                c.targetTexture = target;
            }
            var previous = RenderTexture.active;
            RenderTexture.active = PreviewTexture;
            var frame = new Texture2D(width, height, TextureFormat.RGBA32, false);
            frame.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            RenderTexture.active = previous;
            var pixels = frame.GetPixels32();
            Destroy(frame);
            return pixels;
        }
    }
}
