/*
 * Every Display overload first calls Stop, which ends a GIF coroutine, closes any open video and
 * clears the texture and current media, so only one kind of content shows at a time. Photos and
 * GIF frames are set straight into the RawImage texture. Videos are opened in the lazily created
 * MediaPlayer; its ReadyToPlay event later supplies the texture, and its FinishedPlaying event
 * raises OnVideoFinish.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;

namespace LorbeRel.Video
{
    /// <summary>
    /// A raw image that shows a photo, plays a GIF's frames or plays a video file through an AVPro
    /// MediaPlayer on the same object. A path with an image extension is shown as a photo, any other
    /// as a video. With transparency the photo keeps its alpha and the video is read with its alpha
    /// packed below the colour.
    /// </summary>
    public class MediaPlayerGUI : RawImage, IPlayer
    {
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp" };

        readonly PlayerEvent _onVideoFinish = new PlayerEvent();
        MediaPlayer _player;
        Coroutine _frames;
        string _mediaPath;

        public PlayerEvent OnVideoFinish { get { return _onVideoFinish; } }
        public bool AutoPlay { get; set; } = true;
        public bool Loop { get; set; }
        public UserMedia DisplayingUserMedia { get; set; }
        public VideoController Controller { get; set; }

        public string MediaPath
        {
            get { return _mediaPath; }
            set
            {
                // Setting the same path again does nothing, so a playing video is not restarted.
                if (value != _mediaPath) Display(value);
            }
        }

        MediaPlayer Player
        {
            get
            {
                if (!_player)
                {
                    _player = GetComponent<MediaPlayer>() ?? gameObject.AddComponent<MediaPlayer>();
                    // AutoOpen is off so the player opens nothing until Display asks. The listener
                    // is added only when the player is first fetched.
                    _player.AutoOpen = false;
                    _player.Events.AddListener(OnMediaPlayerEvent);
                }
                return _player;
            }
        }

        void OnMediaPlayerEvent(IProMediaPlayer player, MediaPlayerEvent.EventType type, ErrorCode error)
        {
            switch (type)
            {
                case MediaPlayerEvent.EventType.ReadyToPlay:
                    // The texture is taken only once the video is ready, so the image stays blank
                    // while a video opens.
                    texture = player.TextureProducer.GetTexture();
                    break;
                case MediaPlayerEvent.EventType.FinishedPlaying:
                    _onVideoFinish.Invoke(this);
                    break;
                case MediaPlayerEvent.EventType.Error:
                    Debug.LogError("MediaPlayerGUI: cannot play " + _mediaPath + " (" + error + ")");
                    break;
            }
        }

        public void Display(UserMedia userMedia)
        {
            if (userMedia == null)
            {
                Close();
                return;
            }
            // An edited version is preferred over the original path when present.
            var path = string.IsNullOrEmpty(userMedia.EditedPath) ? userMedia.Path : userMedia.EditedPath;
            if (userMedia.Type == MediaType.Photo && userMedia.Photo != null) Display(userMedia.Photo);
            else if (userMedia.Type == MediaType.GIF && userMedia.GIF != null) Display(userMedia.GIF);
            else Display(path);
            // Set after displaying, because every Display overload calls Stop, which clears it.
            DisplayingUserMedia = userMedia;
        }

        public void Display(GIFClip gif)
        {
            // A frame rate of 0 or less falls back to 0.1 s per frame.
            Display(gif.Photos, gif.FramePerSecond > 0 ? 1f / gif.FramePerSecond : 0.1f, gif.IsBoomerage);
        }

        public void Display(Texture2D image)
        {
            Stop();
            texture = image;
        }

        public void Display(string path)
        {
            Display(path, false);
        }

        public void Display(string path, bool transparency)
        {
            Stop();
            _mediaPath = path;
            // The path is stored before this check, so an empty path leaves the image blank with
            // MediaPath empty.
            if (string.IsNullOrEmpty(path)) return;
            if (System.Array.IndexOf(ImageExtensions, Path.GetExtension(path).ToLowerInvariant()) >= 0)
            {
                // The 2x2 size is replaced when LoadImage resizes the texture to the file's
                // dimensions.
                var image = new Texture2D(2, 2, transparency ? TextureFormat.RGBA32 : TextureFormat.RGB24, false);
                // A missing or undecodable file is logged and leaves the image blank.
                if (File.Exists(path) && image.LoadImage(File.ReadAllBytes(path))) texture = image;
                else Debug.LogError("MediaPlayerGUI: cannot show " + path);
                return;
            }
            var player = Player;
            // Loop and alpha packing are set before opening so the new video uses them.
            player.Loop = Loop;
            player.AlphaPacking = transparency ? AlphaPacking.TopBottom : AlphaPacking.None;
            player.OpenVideoFromFile(FileLocation.AbsolutePathOrURL, path, AutoPlay);
        }

        /// <summary>
        /// Shows the frames one after another, delay seconds apart, round and round; a boomerang
        /// plays them forward and then back.
        /// </summary>
        public void Display(List<Texture2D> Textures, float delay, bool boomerage)
        {
            Stop();
            if (Textures == null || Textures.Count == 0) return;
            var order = new List<Texture2D>(Textures);
            // Same order as a captured boomerang GIF: frames 0-4 play as 0,1,2,3,4,3,2,1 and then
            // repeat, so the end frames are not shown twice.
            if (boomerage)
                for (int i = Textures.Count - 2; i > 0; i--) order.Add(Textures[i]);
            _frames = StartCoroutine(PlayFrames(order, delay));
        }

        IEnumerator PlayFrames(List<Texture2D> frames, float delay)
        {
            // The index wraps with modulo and the loop never ends on its own; only Stop ends it.
            for (int i = 0; ; i = (i + 1) % frames.Count)
            {
                texture = frames[i];
                yield return new WaitForSeconds(delay);
            }
        }

        void Stop()
        {
            if (_frames != null) StopCoroutine(_frames);
            _frames = null;
            // CloseVideo is called only when a video was opened.
            if (_player && _player.VideoPath != null) _player.CloseVideo();
            _mediaPath = null;
            DisplayingUserMedia = null;
            texture = null;
        }

        public void Close()
        {
            Stop();
        }

        public bool IsDisplaying()
        {
            return isActiveAndEnabled && HasContent();
        }

        public bool HasContent()
        {
            // A playing or opening video counts as content even before its texture arrives.
            return texture != null || (_player && _player.VideoPath != null);
        }
    }
}
