// Stand-in for UnityEngine.Screen: a fixed-size display (1080x1920 portrait kiosk by default) that the
// start program or a test may resize with SetResolution.
namespace UnityEngine
{

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public sealed partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public partial class Screen
    {
        static int s_Width = 1080, s_Height = 1920;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        /// <summary>
        /// Width and height change at once here, while Unity applies a new resolution only after
        /// the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { s_Width = width; s_Height = height; fullScreen = fullscreen; }

        internal static void Clear() { s_Width = 1080; s_Height = 1920; fullScreen = true; sleepTimeout = SleepTimeout.SystemSetting; }
    }
}
