// Stand-ins for UnityEngine.Caching (the download cache: a folder under temporaryCachePath),
// UnityEngine.Profiling.Profiler (memory figures of this process) and the UnityEngine.Analytics namespace.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public partial class Caching
    {
        /// <summary>The cache folder (downloads cached by the stand-in's web requests, if any, go here).</summary>
        internal static string CachePath { get { return Path.Combine(Application.temporaryCachePath, "UnityCache"); } }
        public static bool ready { get { return true; } }
        public static bool compressionEnabled { get; set; } = true;
        public static bool ClearCache()
        {
            try
            {
                if (Directory.Exists(CachePath)) Directory.Delete(CachePath, true);
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }
        public static bool ClearCache(int expiration) { return ClearCache(); }
    }
}

namespace UnityEngine.Profiling
{
    public sealed partial class Profiler
    {
        public static bool enabled { get; set; }
        public static bool supported { get { return false; } }
        /// <summary>Memory the process has reserved (its private bytes).</summary>
        public static long GetTotalReservedMemoryLong() { using (var p = Process.GetCurrentProcess()) return p.PrivateMemorySize64; }
        /// <summary>Memory in use by managed objects.</summary>
        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }
        public static long GetTotalUnusedReservedMemoryLong() { return Math.Max(0, GetTotalReservedMemoryLong() - GetTotalAllocatedMemoryLong()); }
        public static long GetMonoHeapSizeLong() { return GC.GetTotalMemory(false); }
        public static long GetMonoUsedSizeLong() { return GC.GetTotalMemory(false); }
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Analytics
{
    /// <summary>Analytics is imported by the code but nothing of it is called; nothing is sent.</summary>
    public static partial class Analytics
    {
        public static bool enabled { get; set; }
    }
}
