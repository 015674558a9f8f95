/*
 * Captures camera renders to PNG or JPG files in the media directory and reports each saved path
 * through a pipe command. Instances join a static registry on Start when a Camera is attached and
 * leave it on destroy, and the static getters search that registry. A modifier-key chord in
 * LateUpdate or a direct call starts a coroutine. The coroutine can mirror the camera, renders
 * into an off-screen texture, restores the camera settings, encodes and writes the file, then
 * sends the path. Static helpers do a similar capture for any camera or for the whole screen and
 * pass the texture and path to a callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using LorbeRel;

public class ScreenshotCamera : MonoBehaviour
{
    public Camera _camera;
    public KeyCode ShotcutKey = KeyCode.K;
    /// <summary>
    /// The x value is the width and the y value is the height, so the default gives a 2160-wide,
    /// 3840-tall portrait image.
    /// </summary>
    public Vector2 ImageSize = new Vector2(2160, 3840);
    /// <summary>
    /// When true, GetSSBitmap disables the camera after each capture. When false, the camera stays
    /// enabled.
    /// </summary>
    public bool EnableWhenUsingOnly = true;
    public bool UseAlt = false;
    public bool UseShift = false;
    public bool UseCtrl = false;
    public ImageOutputFormat outputFormat;
    /// <summary>
    /// When true, the camera's projection is mirrored every frame in OnPreCull, and its culling is
    /// inverted around its own render.
    /// </summary>
    public bool CaptureFlippingPhoto = true;
    /// <summary>
    /// Negates the camera transform's x scale, but only while StartScreenshot is capturing.
    /// </summary>
    public bool PhotoFlip = false;

    /// <summary>
    /// Counts the images this instance has written. It is not serialized, so each run starts from
    /// 0.
    /// </summary>
    [NonSerialized]
    public int taken = 0;

    /// <summary>
    /// Get any instance of the screenshot camera that has been added
    /// </summary>
    /// <typeparam name="T">Camera type</typeparam>
    /// <returns>A reference to the camera</returns>
    public static T GetSSCCamera<T>()
    {
        // Returns the first match in registration order.
        foreach (ScreenshotCamera camera in _sscCameraList)
        {
            if (camera is T)
            {
                return (T)(object)camera;
            }
        }
        // When nothing matches, null is converted to T, which gives null for reference types.
        return (T)Convert.ChangeType(null, typeof(T));
    }
    public static ScreenshotCamera GetSSCCamera()
    {
        // Returns the earliest registered camera, or null when the registry is empty.
        if (_sscCameraList.Count > 0)
        {
            return _sscCameraList[0];
        }
        return null;
    }

    /// <summary>
    /// Get any instances of the screenshot camera that has been added
    /// </summary>
    /// <typeparam name="T">Camera type</typeparam>
    /// <returns>A list of reference to the camera(s)</returns>
    public static List<T> GetSSCCameras<T>()
    {
        // Builds a new list on each call, so callers can change it without touching the registry.
        List<T> cameraList = new List<T>();
        foreach (ScreenshotCamera camera in _sscCameraList)
        {
            if (camera is T)
            {
                cameraList.Add((T)(object)camera);
            }
        }
        return cameraList;
    }
    public static List<ScreenshotCamera> GetSSCCameras()
    {
        // Returns the registry itself, so changes a caller makes to this list change registration.
        return _sscCameraList;
    }

    /// <summary>
    /// Works on the shared static list even though it is an instance method. A camera already
    /// present is not added twice.
    /// </summary>
    public void AddCamera(ScreenshotCamera camera)
    {
        if (!_sscCameraList.Contains(camera))
        {
            _sscCameraList.Add(camera);
        }
    }
    public void RemoveCamera(ScreenshotCamera camera)
    {
        if (_sscCameraList.Contains(camera))
        {
            _sscCameraList.Remove(camera);
        }
    }
    /// <summary>
    /// Empties the registry for every instance, not just this one.
    /// </summary>
    public void ClearCameras()
    {
        _sscCameraList.Clear();
    }

    /// <summary>
    /// Shared by all instances and subclasses. Entries are added in InitializeCamera and removed in
    /// OnDestroy.
    /// </summary>
    private static List<ScreenshotCamera> _sscCameraList = new List<ScreenshotCamera>();

    private void Start()
    {
        InitializeCamera();
    }

    private void LateUpdate()
    {
        // Each flag must match whether that modifier is held on either side. For example, with
        // UseShift false, holding Shift blocks the shot. The capture fires only on the frame
        // ShotcutKey goes down.
        if (UseAlt == (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)))
        {
            if (UseShift == (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
            {
                if (UseCtrl == (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
                {
                    if (Input.GetKeyDown(ShotcutKey))
                    {
                        ScreenShot();
                    }
                }
            }
        }
    }

    void OnPreCull()
    {
        if (CaptureFlippingPhoto)
        {
            // The matrices are reset first so the mirror is applied once to a fresh projection.
            // Without the reset, each frame would flip the flip from the frame before.
            _camera.ResetWorldToCameraMatrix();
            _camera.ResetProjectionMatrix();
            _camera.projectionMatrix = _camera.projectionMatrix * Matrix4x4.Scale(new Vector3(-1, 1, 1));
        }
    }

    void OnPreRender()
    {
        // A mirrored projection reverses triangle winding, so culling is inverted for this
        // camera's render only. OnPostRender then turns it back for other cameras.
        if (CaptureFlippingPhoto)
            GL.invertCulling = true;
    }

    void OnPostRender()
    {
        if (CaptureFlippingPhoto)
            GL.invertCulling = false;
    }

    protected void InitializeCamera()
    {
        // The object survives scene loads. Only objects with a Camera component get registered.
        DontDestroyOnLoad(this);
        _camera = GetComponent<Camera>();

        if (_camera != null)
        {
            AddCamera(this);
        }
    }

    void OnDestroy()
    {
        RemoveCamera(this);
    }

    public int ScreenShot()
    {
        // When MagicMirrorManager.Instance is missing, no capture happens. Either way, 0 is
        // returned before the asynchronous capture completes.
        if (!MagicMirrorManager.Instance)
        {
            return 0;
        }
        StartCoroutine(StartScreenshot());
        return 0;
    }

    /// <summary>
    /// Same as ScreenShot, but the saved path is reported with the base capture command.
    /// </summary>
    public int ScreenShotAsBase()
    {
        if (!MagicMirrorManager.Instance)
        {
            return 0;
        }
        StartCoroutine(StartScreenshot(false));
        return 0;
    }

    protected virtual IEnumerator StartScreenshot(bool IsProcessMedia = true)
    {
        MagicMirrorManager mmManager = MagicMirrorManager.Instance;
        
        int resWidth = (int)ImageSize.x;
        int resHeight = (int)ImageSize.y;

        // Sets the camera to clear only depth. This setting stays in place after the capture.
        _camera.clearFlags = CameraClearFlags.Depth;

        Transform liveView = _camera.transform;
        Vector3 liveViewOriScale = liveView.localScale;

        if (PhotoFlip)
        {
            // Mirrors the view by negating the local x scale, and forces z to 1.
            liveView.localScale = new Vector3(-liveViewOriScale.x, liveViewOriScale.y, 1f);
        }

        // The flipped scale stays in place through this one-frame wait and the render, and is
        // restored right after.
        yield return 0;
        Color32[] RenderedBitmap = GetSSBitmap(_camera, resWidth, resHeight);
        // Yielding the array, which is not a wait instruction, just waits one more frame.
        yield return RenderedBitmap;

        liveView.localScale = liveViewOriScale;

        // Save Image to disk
        string durationString = DateTime.Now.ToString("yyyyMMddHHmmssffff");
        string MMTempMediaDir = LorbeRel.DorvaRoInterop.Instance.Application.MMTempMediaDir;
        if (!string.IsNullOrEmpty(MMTempMediaDir) && !Directory.Exists(MMTempMediaDir))
        {
            Directory.CreateDirectory(MMTempMediaDir);
        }

        // PNG gives a .png extension and any other format gives .jpg. The parts are joined with
        // "/", unlike the static helpers, which use Path.Combine.
        string filename = MMTempMediaDir + "/IMG_" + durationString + (outputFormat == ImageOutputFormat.PNG ? ".png" : ".jpg");

        // SaveImage writes synchronously. Yielding its result only waits one frame after the file
        // is written.
        yield return SaveImage(resWidth, resHeight, RenderedBitmap, filename);

        // Incremented only after the file has been written.
        taken++;

        if (IsProcessMedia)
        {
            SendCapturedCommand(mmManager, filename);
        } else
        {
            SendCapturedBaseCommand(mmManager, filename);
        }
    }

    protected virtual void SendCapturedCommand(MagicMirrorManager manager, string filename)
    {
        DorvaRoInterop.Instance.MMPipeControl.SendCommand(MMPipeCommand.UnityCapture, filename);
    }

    protected virtual void SendCapturedBaseCommand(MagicMirrorManager manager, string filename)
    {
        DorvaRoInterop.Instance.MMPipeControl.SendCommand(MMPipeCommand.UnityCaptureBase, filename);
    }

    protected Color32[] GetSSBitmap(Camera camera, int resWidth, int resHeight)
    {
        // The texture has 4x antialiasing and a 32-bit depth buffer at the requested size.
        RenderTexture renderTexture = new RenderTexture(resWidth, resHeight, 32, RenderTextureFormat.ARGB32)
        {
            antiAliasing = 4,
            filterMode = FilterMode.Bilinear
        };

        camera.enabled = true;

        float oFarCP = camera.farClipPlane;
        // While capturing, anything beyond 100 units from the camera is clipped.
        camera.farClipPlane = 100f;

        Rect oRect = camera.rect;
        // A full viewport makes the render fill the whole texture whatever the camera's own rect
        // is.
        camera.rect = new Rect(0f, 0f, 1f, 1f);

        var oTargetTexture = camera.targetTexture;
        Texture2D screenshotTexture = new Texture2D(resWidth, resHeight, TextureFormat.ARGB32, false);
        camera.forceIntoRenderTexture = true;
        camera.targetTexture = renderTexture;
        camera.Render();
        // The target is restored before reading. The pixels are still read from renderTexture,
        // because it is made the active texture next, and ReadPixels reads from the active one.
        camera.targetTexture = oTargetTexture;

        RenderTexture.active = renderTexture;
        screenshotTexture.ReadPixels(new Rect(0f, 0f, resWidth, resHeight), 0, 0);

        RenderTexture.active = null; //can help avoid errors 
        Destroy(renderTexture);

        camera.farClipPlane = oFarCP;
        camera.rect = oRect;

        if (EnableWhenUsingOnly)
        {
            camera.enabled = false;
        }

        // The pixels are copied out before the temporary texture is destroyed, so only the array
        // outlives this call.
        Color32[] pixels = screenshotTexture.GetPixels32();
        Destroy(screenshotTexture);
        return pixels;
    }

    protected bool SaveImage(int width, int height, Color32[] colors, string path)
    {
        // Rebuilds a texture from the pixel array. It is destroyed once the bytes are encoded.
        Texture2D screenshotTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
        screenshotTexture.filterMode = FilterMode.Bilinear;
        screenshotTexture.SetPixels32(colors);

        byte[] bytes = null;
        switch (outputFormat)
        {
            case ImageOutputFormat.PNG:
                bytes = screenshotTexture.EncodeToPNG();
                break;
            case ImageOutputFormat.JPG:
                // JPG is encoded at quality 100.
                bytes = screenshotTexture.EncodeToJPG(100);
                break;
        }

        Destroy(screenshotTexture);
        File.WriteAllBytes(path, bytes);
        return true;
    }

    /// <summary>
    /// Take an photo in async mode
    /// </summary>
    /// <param name="camera">Camera.</param>
    /// <param name="resWidth">Res width.</param>
    /// <param name="resHeight">Res height.</param>
    /// <param name="flipPhoto">If set to <c>true</c> flip photo.</param>
    /// <param name="callback">Callback.</param>
    /// <param name="savePhoto">If set to <c>true</c> save photo.</param>
    public static void TakePhotoOnCameraAsync(Camera camera, int resWidth, int resHeight, bool flipPhoto,  UnityAction<Texture2D, string> callback, bool savePhoto = true)
    {
        // The coroutine runs on the MagicMirrorManager instance, not on a ScreenshotCamera.
        // Because no format is passed, a saved photo uses the JPG default.
        MagicMirrorManager.Instance.StartCoroutine(TakePhotoOnCameraAsync2(camera, resWidth, resHeight, flipPhoto, callback, savePhoto));
    }

    /// <summary>
    /// Take an photo in sync mode
    /// </summary>
    /// <returns></returns>
    public static Texture2D TakePhotoOnCameraSync(Camera camera, int resWidth, int resHeight)
    {
        // Captures with no flip, no frame wait and no file. It returns a mipmapped RGBA32 texture,
        // uploaded by Apply, that the caller owns.
        Color32[] imageData = TakePhotoOnCamera(camera, resWidth, resHeight);

        Texture2D img = new Texture2D(resWidth, resHeight, TextureFormat.RGBA32, true);

        img.SetPixels32(imageData);
        img.Apply();

        return img;
    }

    public static IEnumerator Screenshot(UnityAction<Texture2D, string> callback, bool savePhoto, ImageOutputFormat outputFormat = ImageOutputFormat.JPG)
    {
        // Waiting for the end of the frame lets ReadPixels read the finished screen image.
        yield return new WaitForEndOfFrame();

        Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenShot.Apply(); //The amount of photos we send result in a copy of whole texture, which is cost consuming. The texture is required to send

        string durationString = DateTime.Now.ToString("yyyyMMddHHmmssffff");
        string MMTempMediaDir = LorbeRel.DorvaRoInterop.Instance.Application.MMTempMediaDir;
        if (!string.IsNullOrEmpty(MMTempMediaDir) && !Directory.Exists(MMTempMediaDir))
        {
            Directory.CreateDirectory(MMTempMediaDir);
        }
        // The callback receives the path before the file is written (only when savePhoto is
        // set), so it must not expect the file to exist yet.
        string filename = Path.Combine(MMTempMediaDir, "IMG_" + durationString + (outputFormat == ImageOutputFormat.PNG ? ".png" : ".jpg"));

        if (callback != null)
        {
            callback(screenShot, filename);
        }

        if (savePhoto)
            yield return SaveImage(filename, screenShot, outputFormat);
    }

    public static IEnumerator TakePhotoOnCameraAsync2(Camera camera, int resWidth, int resHeight, bool flipPhoto, UnityAction<Texture2D, string> callback, bool savePhoto, ImageOutputFormat outputFormat = ImageOutputFormat.JPG)
    {
        // Waits half a second before touching the camera.
        yield return new WaitForSeconds(0.5f);

        Transform liveView = camera.transform;
        Vector3 liveViewOriScale = liveView.localScale;

        if (flipPhoto)
        {
            liveView.localScale = new Vector3(liveViewOriScale.x * -1, liveViewOriScale.y, 1f);
        }

        yield return null;
        // Unlike GetSSBitmap, this capture leaves the camera enabled and does not set
        // forceIntoRenderTexture.
        Color32[] imageData = TakePhotoOnCamera(camera, resWidth, resHeight);
        yield return imageData;

        liveView.localScale = liveViewOriScale;

        Texture2D img = new Texture2D(resWidth, resHeight, TextureFormat.ARGB32, false);
        img.SetPixels32(imageData);
        img.Apply();

        string durationString = DateTime.Now.ToString("yyyyMMddHHmmssffff");
        string MMTempMediaDir = LorbeRel.DorvaRoInterop.Instance.Application.MMTempMediaDir;
        if (!string.IsNullOrEmpty(MMTempMediaDir) && !Directory.Exists(MMTempMediaDir))
        {
            Directory.CreateDirectory(MMTempMediaDir);
        }
        string filename = Path.Combine(MMTempMediaDir, "IMG_" + durationString + (outputFormat == ImageOutputFormat.PNG ? ".png" : ".jpg"));

        // As in Screenshot, the callback runs before the optional save, and it gets the same
        // texture that SaveImage then encodes.
        if (callback != null)
        {
            callback(img, filename);
        }

        if (savePhoto)
            yield return SaveImage(filename, img, outputFormat);
    }

    /// <summary>
    /// Take a photo on an specific camera
    /// </summary>
    /// <returns></returns>
    private static Color32[] TakePhotoOnCamera(Camera camera, int resWidth, int resHeight)
    {
        RenderTexture renderTexture = new RenderTexture(resWidth, resHeight, 32, RenderTextureFormat.ARGB32)
        {
            antiAliasing = 4,
            filterMode = FilterMode.Bilinear
        };

        // The camera is left enabled after the capture.
        camera.enabled = true;

        float oFarCP = camera.farClipPlane;
        camera.farClipPlane = 100f;

        Rect oRect = camera.rect;
        camera.rect = new Rect(0f, 0f, 1f, 1f);

        var oTargetTexture = camera.targetTexture;
        camera.targetTexture = renderTexture;
        Texture2D screenshotTexture = new Texture2D(resWidth, resHeight, TextureFormat.ARGB32, false);
        camera.Render();

        RenderTexture.active = renderTexture;
        screenshotTexture.ReadPixels(new Rect(0f, 0f, resWidth, resHeight), 0, 0);
        // Here the target is restored only after ReadPixels has copied from the active texture.
        camera.targetTexture = oTargetTexture;
        RenderTexture.active = null; //can help avoid errors 
        Destroy(renderTexture);

        camera.farClipPlane = oFarCP;
        camera.rect = oRect;

        Color32[] pixels = screenshotTexture.GetPixels32();
        Destroy(screenshotTexture);
        return pixels;
    }

    /// <summary>
    /// Encodes the given texture without destroying it, so the caller keeps ownership. JPG uses
    /// quality 100.
    /// </summary>
    protected static bool SaveImage(string path, Texture2D texture, ImageOutputFormat outputFormat = ImageOutputFormat.JPG)
    {
        byte[] bytes = null;
        switch (outputFormat)
        {
            case ImageOutputFormat.PNG:
                bytes = texture.EncodeToPNG();
                break;
            case ImageOutputFormat.JPG:
                bytes = texture.EncodeToJPG(100);
                break;
        }

        File.WriteAllBytes(path, bytes);
        return true;
    }

}
