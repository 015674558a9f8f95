using UnityEngine;
using UnityEngine.Video;

namespace LorbeRel
{
    /// <summary>
    /// One photo, video or GIF taken in the visitor's session. Path is the file as captured;
    /// EditedPath is the file to share and log (the same file until an edit saves another).
    /// </summary>
    public class UserMedia
    {
        public MediaType Type;
        public bool IsRaw = true;
        public string Path;
        public string EditedPath;
        public Texture2D Photo;
        public VideoClip Video;
        public GIFClip GIF;
        public int PrintedQuantity;
    }
}
