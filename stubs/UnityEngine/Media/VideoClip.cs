// Stand-in for UnityEngine.Video.VideoClip: a video file's description (nothing is decoded).
namespace UnityEngine.Video
{
    public sealed partial class VideoClip : Object
    {
        internal VideoClip(string path) { originalPath = path; name = System.IO.Path.GetFileNameWithoutExtension(path ?? ""); }
        public string originalPath { get; private set; }
        public double length { get { return frameRate > 0 ? frameCount / frameRate : 0; } }
        public ulong frameCount { get; internal set; }
        public double frameRate { get; internal set; }
        public uint width { get; internal set; }
        public uint height { get; internal set; }
        public ushort audioTrackCount { get; internal set; }
    }
}
