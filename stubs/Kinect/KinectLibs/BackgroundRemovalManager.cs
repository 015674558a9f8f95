// Stand-in for the Kinect v2 wrapper's BackgroundRemovalManager (the project's modified copy,
// implementing LorbeRel.IBackgroundRemovalManager). From the frame KinectManager plays back it cuts the
// users out of the colour image: the body alpha mask (SensorData.alphaBodyTexture, raw row order,
// white where a selected body is) and the foreground texture (the colour image where a body is,
// clear elsewhere, oriented like the colour texture), at colour size or at depth size.
using System.Linq;
using LorbeRel;
using UnityEngine;

namespace KinectLibs
{
    public class BackgroundRemovalManager : MonoBehaviour, IBackgroundRemovalManager
    {
        static BackgroundRemovalManager instance;
        public static BackgroundRemovalManager Instance { get { return instance; } }

        bool enabledRemover = true;
        int playerIndex = -1;
        bool colorCameraResolution = true, computeBodyTexOnly, invertAlphaColorMask;
        int erodeIterations, dilateIterations;
        int computedVersion = -1;
        Texture2D foregroundTex;

        public bool EnabledRemover { get { return enabledRemover; } set { Set(ref enabledRemover, value); } }
        /// <summary>-1 (or 6 and above): every user; otherwise the user at that index.</summary>
        public int PlayerIndex { get { return playerIndex; } set { Set(ref playerIndex, value); } }
        public Camera ForegroundCamera { get; set; }
        public bool ColorCameraResolution { get { return colorCameraResolution; } set { Set(ref colorCameraResolution, value); } }
        public bool ComputeBodyTexOnly { get { return computeBodyTexOnly; } set { Set(ref computeBodyTexOnly, value); } }
        public bool InvertAlphaColorMask { get { return invertAlphaColorMask; } set { Set(ref invertAlphaColorMask, value); } }
        public int ErodeIterations { get { return erodeIterations; } set { Set(ref erodeIterations, value); } }
        public int DilateIterations { get { return dilateIterations; } set { Set(ref dilateIterations, value); } }

        void Set<T>(ref T field, T value)
        {
            if (!Equals(field, value)) computedVersion = -1;
            field = value;
        }

        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        void Update()
        {
            var kinect = KinectManager.Instance;
            if (!EnabledRemover || !IsBackgroundRemovalInitialized() || computedVersion == kinect.FrameVersion) return;
            ComputeTextures(kinect);
            computedVersion = kinect.FrameVersion;
        }

        /// <summary>
        /// Reports ready as soon as KinectManager is initialized, because this stub has no
        /// background-removal start-up step of its own that could fail. The wrapper differs: it
        /// answers from its own flag, which it sets only after background removal was set up on the
        /// sensor.
        /// </summary>
        public bool IsBackgroundRemovalInitialized()
        {
            var kinect = KinectManager.Instance;
            return kinect && kinect.IsInitialized();
        }

        public Texture GetForegroundTex()
        {
            return foregroundTex;
        }

        public Texture GetAlphaBodyTex()
        {
            var kinect = KinectManager.Instance;
            var data = kinect ? kinect.GetSensorData() : null;
            return data != null ? data.alphaBodyTexture : null;
        }

        void ComputeTextures(KinectManager kinect)
        {
            var frame = kinect.CurrentFrame;
            var data = kinect.GetSensorData();
            int dw = frame.depthWidth, dh = frame.depthHeight;

            // Body mask at depth size, then eroded and dilated.
            int slot = -1;
            if (PlayerIndex >= 0 && PlayerIndex < data.bodyCount)
                slot = kinect.GetBodyIndexByUserId(kinect.GetUserIdByIndex(PlayerIndex));
            var mask = frame.bodyIndexMap.Select(b => b < data.bodyCount && (PlayerIndex < 0 || PlayerIndex >= data.bodyCount ? true : b == slot)).ToArray();
            for (int i = 0; i < ErodeIterations; i++) mask = Morph(mask, dw, dh, false);
            for (int i = 0; i < DilateIterations; i++) mask = Morph(mask, dw, dh, true);

            int w = ColorCameraResolution ? frame.colorWidth : dw, h = ColorCameraResolution ? frame.colorHeight : dh;
            var alpha = new Color32[w * h];
            var foreground = ComputeBodyTexOnly ? null : new Color32[w * h];
            byte[] color = frame.colorImage;
            for (int r = 0; r < h; r++)
                for (int c = 0; c < w; c++)
                {
                    // Pixel (c, r) on the target, rows from the top: its depth pixel and colour pixel.
                    Vector2 depthPos = ColorCameraResolution ? kinect.ColorToDepth(new Vector2(c, r)) : new Vector2(c, r);
                    int dx = (int)depthPos.x, dy = (int)depthPos.y;
                    bool body = dx >= 0 && dy >= 0 && dx < dw && dy < dh && mask[dy * dw + dx];
                    if (InvertAlphaColorMask) body = !body;
                    byte a = body ? (byte)255 : (byte)0;
                    alpha[r * w + c] = new Color32(a, a, a, a);
                    if (foreground != null && body)
                    {
                        Vector2 colorPos = ColorCameraResolution ? new Vector2(c, r) : kinect.MapDepthPointToColorCoords(depthPos, kinect.GetDepthForPixel(dx, dy));
                        int cx = Mathf.Clamp((int)colorPos.x, 0, frame.colorWidth - 1), cy = Mathf.Clamp((int)colorPos.y, 0, frame.colorHeight - 1);
                        int s = (cy * frame.colorWidth + cx) * 4;
                        foreground[(h - 1 - r) * w + c] = new Color32(color[s], color[s + 1], color[s + 2], 255);
                    }
                }

            var alphaTex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            alphaTex.SetPixels32(alpha);
            alphaTex.Apply();
            if (data.alphaBodyTexture == null || data.alphaBodyTexture.width != w || data.alphaBodyTexture.height != h)
                data.alphaBodyTexture = new RenderTexture(w, h, 0);
            Graphics.Blit(alphaTex, data.alphaBodyTexture);
            Destroy(alphaTex);

            if (foreground != null)
            {
                if (foregroundTex == null || foregroundTex.width != w || foregroundTex.height != h)
                    foregroundTex = new Texture2D(w, h, TextureFormat.RGBA32, false);
                foregroundTex.SetPixels32(foreground);
                foregroundTex.Apply();
            }
        }

        /// <summary>One step of dilation (grow) or erosion (shrink) over the 4-neighbourhood.</summary>
        static bool[] Morph(bool[] mask, int w, int h, bool grow)
        {
            var result = new bool[mask.Length];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x;
                    bool l = x > 0 ? mask[i - 1] : mask[i], r = x < w - 1 ? mask[i + 1] : mask[i];
                    bool u = y > 0 ? mask[i - w] : mask[i], d = y < h - 1 ? mask[i + w] : mask[i];
                    result[i] = grow ? mask[i] || l || r || u || d : mask[i] && l && r && u && d;
                }
            return result;
        }
    }
}
