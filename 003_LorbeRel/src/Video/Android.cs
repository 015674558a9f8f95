using System;
using UnityObject = UnityEngine.Object;

namespace LorbeRel.Video
{
    public static class Android
    {
        /// <summary>
        /// Values start at 1, so zero, the default, names neither playback API.
        /// </summary>
        public enum VideoApi
        {
            /// <summary>
            /// Use the native Android MediaPlayer for video playback
            /// </summary>
            MediaPlayer = 1,

            /// <summary>
            /// Use the Google ExoPlayer plugin for video playback
            /// </summary>
            ExoPlayer = 2
        }
    }
}
