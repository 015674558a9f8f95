// Stand-in for UnityEngine.Application. dataPath, persistentDataPath and the others are settable here so
// the start program and tests can point them at a folder; Quit ends PlayerLoop.Run after the frame.
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20
    }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_DataPath, s_PersistentDataPath, s_TemporaryCachePath, s_StreamingAssetsPath;
        internal static bool s_QuitRequested;

        public static event LogCallback logMessageReceived;

        /// <summary>The data folder (Unity: &lt;exe&gt;_Data). Set by the start program or a test; default ./Data.</summary>
        public static string dataPath
        {
            get { return s_DataPath ?? Path.Combine(Environment.CurrentDirectory, "Data").Replace('\\', '/'); }
            set { s_DataPath = value; }
        }
        public static string persistentDataPath
        {
            get { return s_PersistentDataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), productName).Replace('\\', '/'); }
            set { s_PersistentDataPath = value; }
        }
        public static string temporaryCachePath
        {
            get { return s_TemporaryCachePath ?? Path.Combine(Path.GetTempPath(), productName).Replace('\\', '/'); }
            set { s_TemporaryCachePath = value; }
        }
        public static string streamingAssetsPath
        {
            get { return s_StreamingAssetsPath ?? dataPath + "/StreamingAssets"; }
            set { s_StreamingAssetsPath = value; }
        }

        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "MagicMirror";
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Reachable via LAN when any network interface is up (no carrier networks here).</summary>
        public static NetworkReachability internetReachability
        {
            get
            {
                try { return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
                catch (Exception) { return NetworkReachability.NotReachable; }
            }
        }

        public static void Quit() { s_QuitRequested = true; }
        /// <summary>Nothing is opened on this machine; the URL is logged.</summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (System.Threading.Thread.CurrentThread.ManagedThreadId != PlayerLoop.MainThreadId) return;
            var h = logMessageReceived;
            if (h != null) h(condition, stackTrace, type);
        }

        internal static void Clear()
        {
            s_QuitRequested = false;
            logMessageReceived = null;
        }
    }
}
