/*
 * Keeps the visitor session's captured media in one list, in the order they were added. The
 * AddPhoto, AddVideo and AddGIF overloads each build a UserMedia of the matching type and pass it
 * to Add, which stores the given path as both Path and EditedPath and sets the raw flag. Media can
 * be read back by index, as the latest one, or as a copy of the whole list, and ClearUserMedias
 * empties the list for a new session.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Video;

namespace LorbeRel
{
    /// <summary>
    /// Keeps the current session's media in the order they were added.
    /// </summary>
    public class UserMediaManager : ManagerBehaviour<UserMediaManager, IUserMediaManager>, IUserMediaManager
    {
        readonly List<UserMedia> _medias = new List<UserMedia>();

        /// <summary>
        /// Only the first instance to wake is kept as _instance; a later one leaves it unchanged.
        /// </summary>
        protected override void Awake()
        {
            if (!_instance) _instance = this;
        }

        public UserMedia GetUserMediaByIndex(int index)
        {
            // An out-of-range index, such as -1 or Count, gives null rather than throwing.
            return index >= 0 && index < _medias.Count ? _medias[index] : null;
        }

        public UserMedia GetLatestMedia()
        {
            // Null when no media has been added yet.
            return _medias.LastOrDefault();
        }

        /// <summary>
        /// A copy, so callers may change it freely.
        /// </summary>
        public List<UserMedia> GetAllUserMedias()
        {
            return new List<UserMedia>(_medias);
        }

        public void ClearUserMedias()
        {
            _medias.Clear();
        }

        public void AddUserMedia(UserMedia userMedia)
        {
            // A null media is ignored; unlike Add, the media's paths and IsRaw are kept exactly as
            // the caller set them.
            if (userMedia != null) _medias.Add(userMedia);
        }

        public void RemoveUserMedia(UserMedia userMedia)
        {
            // Removes only the first matching reference; an item that is not in the list leaves it
            // unchanged.
            _medias.Remove(userMedia);
        }

        public UserMedia AddPhoto(Texture2D photo, bool isRaw = true)
        {
            return Add(new UserMedia { Type = MediaType.Photo, Photo = photo }, null, isRaw);
        }

        public UserMedia AddPhoto(string path, bool isRaw = true)
        {
            return Add(new UserMedia { Type = MediaType.Photo }, path, isRaw);
        }

        public UserMedia AddPhoto(Texture2D photo, string path, bool isRaw = true)
        {
            return Add(new UserMedia { Type = MediaType.Photo, Photo = photo }, path, isRaw);
        }

        public UserMedia AddVideo(VideoClip video, bool isRaw = true)
        {
            return Add(new UserMedia { Type = MediaType.Video, Video = video }, null, isRaw);
        }

        public UserMedia AddVideo(string videoPath, bool isRaw = true)
        {
            return Add(new UserMedia { Type = MediaType.Video }, videoPath, isRaw);
        }

        public UserMedia AddGIF(GIFClip GIf, bool isRaw = true)
        {
            return Add(new UserMedia { Type = MediaType.GIF, GIF = GIf }, null, isRaw);
        }

        public UserMedia AddGIF(GIFClip GIf, string path, bool isRaw = true)
        {
            return Add(new UserMedia { Type = MediaType.GIF, GIF = GIf }, path, isRaw);
        }

        /// <summary>
        /// The texture and clip overloads pass a null path, so both paths stay null for them; there
        /// is no check for duplicates.
        /// </summary>
        UserMedia Add(UserMedia media, string path, bool isRaw)
        {
            media.Path = media.EditedPath = path;
            media.IsRaw = isRaw;
            _medias.Add(media);
            return media;
        }
    }
}
