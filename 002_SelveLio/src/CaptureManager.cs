/*
 * Each capture request records LastCaptureMode and starts a coroutine. The coroutine runs
 * Countdown, picks the camera through CameraOrMain, renders or records, and writes the result
 * under a time-stamped name in the temp media folder before calling the callback. Photos and GIF
 * frames go through Render, which draws the camera once into an off-screen texture; videos go
 * through the shared CaptureFromCamera recorder. The shorter overloads fill missing arguments from
 * CaptureOption's sub-options, so CaptureOption must be set before they run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LorbeRel;
using LorbeRel.Gif;
using LorbeRel.Model;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Photos, videos and GIFs from a camera (the given one, else MainCamera, else Camera.main), saved into
/// the temp media folder: IMG_*.jpg, the video that AVPro Movie Capture records, GIF_*.gif. Sizes,
/// flipping, the video length and the boomerang come from CaptureOption's Photo/Video/GIF options
/// where a call does not give them; a countdown shows the seconds left in its Text.
/// </summary>
public class CaptureManager : ManagerBehaviour<CaptureManager>, ICaptureManager
{
    public MMCaptureOption CaptureOption { get; set; } = new MMCaptureOption();
    public Camera MainCamera { get; set; }
    public CaptureMode LastCaptureMode { get; set; }

    protected override void Awake()
    {
        // Keeps the first instance registered; a later one leaves _instance unchanged.
        if (!_instance) _instance = this;
    }

    Camera CameraOrMain(Camera cam)
    {
        // A null or destroyed camera falls back to MainCamera, and if that is unset too, to
        // Camera.main.
        return cam ? cam : MainCamera ? MainCamera : Camera.main;
    }

    static string TempMediaPath(string prefix, string extension)
    {
        var dir = DorvaRoInterop.Instance.Application.MMTempMediaDir;
        Directory.CreateDirectory(dir);
        // The stamp runs from the year down to ten-thousandths of a second, so names sort by
        // capture time.
        return Path.Combine(dir, prefix + DateTime.Now.ToString("yyyyMMddHHmmssffff") + extension);
    }

    /// <summary>
    /// Stops the captures in progress; a video being recorded is dropped.
    /// </summary>
    public void Reset()
    {
        // Stopping the coroutines halts countdowns, GIF recording and video waits mid-way, and
        // none of their callbacks will be called.
        StopAllCoroutines();
        // A running recording is cancelled rather than stopped, so no file path is handed on.
        if (CaptureFromCamera.Instance.IsCapturing()) CaptureFromCamera.Instance.CancelCapture();
    }

    public bool IsTakePhotoEnabled() { return CaptureOption != null && CaptureOption.EnablePhoto; }
    public bool IsTakeVideoEnabled() { return CaptureOption != null && CaptureOption.EnableVideo; }
    public bool IsTakeGIFEnabled() { return CaptureOption != null && CaptureOption.EnableGIF; }

    #region Photo

    public void Screenshot(UnityAction<Texture2D, string> callback = null)
    {
        LastCaptureMode = CaptureMode.PhotoMode;
        StartCoroutine(ScreenshotRoutine(callback));
    }

    IEnumerator ScreenshotRoutine(UnityAction<Texture2D, string> callback)
    {
        // Waiting for the end of the frame lets ReadPixels copy the fully drawn screen, including
        // UI, rather than a half-rendered one.
        yield return new WaitForEndOfFrame();
        var photo = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        photo.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        photo.Apply();
        var path = TempMediaPath("IMG_", ".jpg");
        File.WriteAllBytes(path, photo.EncodeToJPG(100));
        if (callback != null) callback(photo, path);
    }

    public void TakePhoto(UnityAction<Texture2D, string> callback = null)
    {
        TakePhoto(null, CaptureOption.PhotoOption.Resolution, CaptureOption.PhotoOption.IsFlip, callback);
    }

    public void TakePhoto(Camera cam, UnityAction<Texture2D, string> callback = null)
    {
        TakePhoto(cam, CaptureOption.PhotoOption.Resolution, CaptureOption.PhotoOption.IsFlip, callback);
    }

    public void TakePhoto(Camera cam, Vector2 resolution, UnityAction<Texture2D, string> callback = null)
    {
        TakePhoto(cam, resolution, CaptureOption.PhotoOption.IsFlip, callback);
    }

    public void TakePhoto(Camera cam, Vector2 resolution, bool isFlip, UnityAction<Texture2D, string> callback = null)
    {
        LastCaptureMode = CaptureMode.PhotoMode;
        // With a zero countdown, Countdown finishes at once without waiting a frame.
        StartCoroutine(PhotoRoutine(cam, resolution, isFlip, 0f, null, callback));
    }

    public void TakePhoto(Camera cam, float countdown = 0.0f, Text countdownText = null, UnityAction<Texture2D, string> callback = null)
    {
        LastCaptureMode = CaptureMode.PhotoMode;
        StartCoroutine(PhotoRoutine(cam, CaptureOption.PhotoOption.Resolution, CaptureOption.PhotoOption.IsFlip, countdown, countdownText, callback));
    }

    IEnumerator PhotoRoutine(Camera cam, Vector2 resolution, bool isFlip, float countdown, Text countdownText, UnityAction<Texture2D, string> callback)
    {
        yield return Countdown(countdown, countdownText);
        var photo = Render(CameraOrMain(cam), (int)resolution.x, (int)resolution.y, isFlip);
        var path = TempMediaPath("IMG_", ".jpg");
        File.WriteAllBytes(path, photo.EncodeToJPG(100));
        if (callback != null) callback(photo, path);
    }

    /// <summary>
    /// Renders the camera at the given size; flipped is mirrored left to right.
    /// </summary>
    static Texture2D Render(Camera cam, int width, int height, bool flipped)
    {
        var renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
        // The camera's own target and viewport are saved and put back after the single Render
        // call, so its normal on-screen output is unchanged.
        var target = cam.targetTexture;
        var rect = cam.rect;
        cam.targetTexture = renderTexture;
        // A full viewport makes the camera fill the whole texture even if it normally draws to
        // only part of the screen.
        cam.rect = new Rect(0f, 0f, 1f, 1f);
        cam.Render();
        cam.targetTexture = target;
        cam.rect = rect;

        // ReadPixels reads from RenderTexture.active, so the off-screen texture is made active for
        // the read and the previous target is restored afterwards.
        var active = RenderTexture.active;
        RenderTexture.active = renderTexture;
        var photo = new Texture2D(width, height, TextureFormat.RGB24, false);
        photo.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        RenderTexture.active = active;
        Destroy(renderTexture);

        if (flipped)
        {
            var pixels = photo.GetPixels32();
            var mirrored = new Color32[pixels.Length];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    mirrored[y * width + x] = pixels[y * width + width - 1 - x];
            photo.SetPixels32(mirrored);
        }
        photo.Apply();
        return photo;
    }

    IEnumerator Countdown(float seconds, Text countdownText)
    {
        while (seconds > 0f)
        {
            // CeilToInt shows whole seconds counting down: 2.3 s left shows "3", and 0.4 s shows
            // "1".
            if (countdownText) countdownText.text = Mathf.CeilToInt(seconds).ToString();
            yield return null;
            // Real frame time is subtracted after each frame, so the wait tracks elapsed time at
            // any frame rate. Zero or negative seconds skip the loop.
            seconds -= Time.deltaTime;
        }
        // The text is cleared so the last digit does not stay on screen during or after capture.
        if (countdownText) countdownText.text = string.Empty;
    }

    #endregion

    #region Video

    public void TakeVideo(UnityAction<string> callback = null)
    {
        TakeVideo(null, CaptureOption.VideoOption.Resolution, CaptureOption.VideoOption.Duration, 0f, null, callback);
    }

    public void TakeVideo(Camera cam, UnityAction<string> callback = null)
    {
        TakeVideo(cam, CaptureOption.VideoOption.Resolution, CaptureOption.VideoOption.Duration, 0f, null, callback);
    }

    public void TakeVideo(Camera cam, Vector2 resolution, UnityAction<string> callback = null)
    {
        TakeVideo(cam, resolution, CaptureOption.VideoOption.Duration, 0f, null, callback);
    }

    public void TakeVideo(Camera cam, Vector2 resolution, float duration, UnityAction<string> callback = null)
    {
        TakeVideo(cam, resolution, duration, 0f, null, callback);
    }

    public void TakeVideo(Camera cam, Vector2 resolution, float videoDuration, float countdown = 0.0f, Text countdownText = null, UnityAction<string> callback = null)
    {
        LastCaptureMode = CaptureMode.VideoMode;
        StartCoroutine(VideoRoutine(cam, resolution, videoDuration, countdown, countdownText, callback));
    }

    IEnumerator VideoRoutine(Camera cam, Vector2 resolution, float duration, float countdown, Text countdownText, UnityAction<string> callback)
    {
        yield return Countdown(countdown, countdownText);
        var capture = CaptureFromCamera.Instance;
        // Camera and output settings are set on every call because the recorder is one shared
        // instance.
        capture.SetCamera(CameraOrMain(cam), false);
        capture.OutputFolderType = OutputPath.Absolute;
        capture.OutputFolderPath = DorvaRoInterop.Instance.Application.MMTempMediaDir;
        capture.FilenamePrefix = "VID";
        capture.FilenameExtension = OutputExtension.MP4;
        // If the recorder refuses to start, the callback gets null and nothing is recorded.
        if (!capture.StartCapture(resolution))
        {
            if (callback != null) callback(null);
            yield break;
        }
        // The length is timed from the start of capture; StopCapture ends the recording whose file
        // LastFilePath then names.
        yield return new WaitForSeconds(duration);
        capture.StopCapture();
        if (callback != null) callback(capture.LastFilePath);
    }

    #endregion

    #region GIF

    public void TakeGIF(UnityAction<List<Texture2D>, string> callback = null)
    {
        TakeGIF(null, callback);
    }

    public void TakeGIF(Camera cam, UnityAction<List<Texture2D>, string> callback = null)
    {
        // Only the boomerang flag comes from CaptureOption; the other settings keep
        // GIFOutputSettings' defaults.
        TakeGIF(cam, new GIFOutputSettings { isBoomerang = CaptureOption.GIFOption.IsBoomerage }, 0f, null, callback);
    }

    /// <summary>
    /// Records bufferSize seconds at framePerSecond, width wide (height -1 keeps the camera's
    /// aspect); the callback gets the frames and, with autoSaveWhenEnd, the saved GIF's path.
    /// </summary>
    public void TakeGIF(Camera cam, GIFOutputSettings settings, float countdown = 0.0f, Text countdownText = null, UnityAction<List<Texture2D>, string> callback = null)
    {
        LastCaptureMode = CaptureMode.GIF;
        StartCoroutine(GIFRoutine(cam, settings ?? new GIFOutputSettings(), countdown, countdownText, callback));
    }

    IEnumerator GIFRoutine(Camera cam, GIFOutputSettings settings, float countdown, Text countdownText, UnityAction<List<Texture2D>, string> callback)
    {
        yield return Countdown(countdown, countdownText);
        cam = CameraOrMain(cam);
        int width = settings.width;
        // Without a height, the camera's aspect is kept: width 480 on a 1920x1080 camera gives
        // 480*1080/1920 = 270. Max guards against zero sizes.
        int height = settings.height > 0 ? settings.height : Mathf.Max(1, Mathf.RoundToInt(width * (float)cam.pixelHeight / Mathf.Max(1, cam.pixelWidth)));
        // Frame count is duration times rate, so 3 s at 10 fps gives 30 frames, and there is never
        // less than 1.
        int count = Mathf.Max(1, Mathf.RoundToInt(settings.bufferSize * settings.framePerSecond));
        var frames = new List<Texture2D>();
        // next is the time until the next frame is due. It starts at 0, so the first frame is
        // taken at once.
        float interval = 1f / settings.framePerSecond, next = 0f;
        while (frames.Count < count)
        {
            if (next <= 0f)
            {
                frames.Add(Render(cam, width, height, false));
                // Adding the interval instead of resetting carries over any overshoot, which keeps
                // the average rate; still, at most one frame is taken per rendered frame.
                next += interval;
            }
            yield return null;
            next -= Time.deltaTime;
        }
        // Appends the inner frames in reverse: 5 frames 0-4 gain 3, 2, 1, giving 8, so the end
        // frames are not shown twice when the GIF loops. The added entries are the same texture
        // objects.
        if (settings.isBoomerang)
            for (int i = frames.Count - 2; i > 0; i--) frames.Add(frames[i]);

        string path = null;
        if (settings.autoSaveWhenEnd)
        {
            path = TempMediaPath("GIF_", ".gif");
            // The pixels are read into arrays here on the main thread, because Unity's texture API
            // is main-thread only; the worker gets only plain arrays.
            var pixels = frames.ConvertAll(f => f.GetPixels32());
            // The encoder is given the capture rate times playSpeed, for example 10 × 2 = 20.
            var worker = new Thread(() => GIFEncoder.Save(path, pixels, width, height, settings.framePerSecond * settings.playSpeed, settings.repeat, settings.quality))
            {
                Priority = settings.WorkerPriority
            };
            worker.Start();
            // The coroutine polls each frame, so the callback runs only after the encoder thread
            // has ended, without blocking the main thread.
            yield return new WaitUntil(() => !worker.IsAlive);
        }
        // Without autoSaveWhenEnd, the path is null and only the frames are returned.
        if (callback != null) callback(frames, path);
    }

    #endregion
}
