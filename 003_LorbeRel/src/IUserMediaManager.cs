using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Video;

namespace LorbeRel
{
	/// <summary>
	/// Holds the session's photos, videos and GIFs in a list. GetUserMediaByIndex takes a position
	/// in that list. isRaw defaults to true on every Add method, so callers must pass false to get
	/// post processing. Photos and GIFs have overloads that take both the object and a path. Videos
	/// take either a clip or a path.
	/// </summary>
	public interface IUserMediaManager : IManager
	{
		/// <summary>
		/// Gets the user media by index.
		/// </summary>
		/// <returns>The user media by index.</returns>
		/// <param name="index">Index.</param>
		UserMedia GetUserMediaByIndex(int index);

		/// <summary>
		/// Gets the latest user media.
		/// </summary>
		/// <returns>The latest media.</returns>
		UserMedia GetLatestMedia();

		/// <summary>
		/// Gets all user medias.
		/// </summary>
		/// <returns>The all user medias.</returns>
		List<UserMedia> GetAllUserMedias();

		/// <summary>
		/// Clears all user medias.
		/// </summary>
		void ClearUserMedias();

		/// <summary>
		/// Adds the user media to list.
		/// </summary>
		/// <param name="userMedia">User media.</param>
		void AddUserMedia(UserMedia userMedia);

		/// <summary>
		/// Removes the user media from list.
		/// </summary>
		/// <param name="userMedia">User media.</param>
		void RemoveUserMedia(UserMedia userMedia);

		/// <summary>
		/// Adds a new Photo to media.
		/// </summary>
		/// <returns>The added photo.</returns>
		/// <param name="photo">Photo.</param>
		/// <param name="isRaw">If set to <c>true</c> there will be no post process and any manipulation done to the photo.</param>
		UserMedia AddPhoto(Texture2D photo, bool isRaw = true);

		/// <summary>
		/// Adds a new Photo to media.
		/// </summary>
		/// <returns>The added photo.</returns>
		/// <param name="path">Path.</param>
		/// <param name="isRaw">If set to <c>true</c> there will be no post process and any manipulation done to the photo.</param>
		UserMedia AddPhoto(string path, bool isRaw = true);

		/// <summary>
		/// Adds a new photo to media.
		/// </summary>
		/// <returns>The added photo.</returns>
		/// <param name="photo">Photo.</param>
		/// <param name="path">Path.</param>
		/// <param name="isRaw">If set to <c>true</c> there will be no post process and any manipulation done to the photo.</param>
		UserMedia AddPhoto(Texture2D photo, string path, bool isRaw = true);

		/// <summary>
		/// Adds a new video to media.
		/// </summary>
		/// <returns>The added video.</returns>
		/// <param name="video">Video.</param>
		/// <param name="isRaw">If set to <c>true</c> there will be no post process and any manipulation done to the photo.</param>
		UserMedia AddVideo(VideoClip video, bool isRaw = true);

		/// <summary>
		/// Adds a new video to media.
		/// </summary>
		/// <returns>The added video.</returns>
		/// <param name="videoPath">Video path.</param>
		/// <param name="isRaw">If set to <c>true</c> is raw.</param>
		UserMedia AddVideo(string videoPath, bool isRaw = true);

		/// <summary>
		/// Adds a new GIF to media.
		/// </summary>
		/// <returns>The added GIF.</returns>
		/// <param name="GIf">GI.</param>
		/// <param name="isRaw">If set to <c>true</c> there will be no post process and any manipulation done to the photo.</param>
		UserMedia AddGIF(GIFClip GIf, bool isRaw = true);

		/// <summary>
		/// Adds a new GIF to media.
		/// </summary>
		/// <returns>The added GIF.</returns>
		/// <param name="GIf">GI.</param>
		/// <param name="path">Path.</param>
		/// <param name="isRaw">If set to <c>true</c> there will be no post process and any manipulation done to the photo.</param>
		UserMedia AddGIF(GIFClip GIf, string path, bool isRaw = true);
	}
}
