using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace LorbeRel
{
    /// <summary>
    /// The interface for the camera video/frame capture manager, which should maintain the photo capturing and video recording of the camera used.
    /// </summary>
    public interface ICaptureManager {

		/// <summary>
		/// Holds the Enable flags and the CaptureModeHierarchy order in one object; it is replaced
		/// as a whole through this setter.
		/// </summary>
		Model.MMCaptureOption CaptureOption{ get; set; }
		Camera MainCamera{ get; set; }
		/// <summary>
		/// Settable from outside, so it reflects whatever was last assigned, not only captures made
		/// through this manager.
		/// </summary>
		CaptureMode LastCaptureMode{ get; set; }

		/// <summary>
		/// Has no documented scope; check the implementation before calling it between captures.
		/// </summary>
		void Reset();
		bool IsTakePhotoEnabled();
		bool IsTakeVideoEnabled();
		bool IsTakeGIFEnabled ();

        /// <summary>
        /// Takes a photo using the main camera.
        /// </summary>
        /// <param name="callback">The function to be called when the photo is done, with the photo texture and its absolute pathname params </param>
        void Screenshot(UnityAction<Texture2D, string> callback = null);

        /// <summary>
        ///  See The above <see cref="Screenshot"/>
        /// </summary>
        /// <param name="callback"></param>
        void TakePhoto(UnityAction<Texture2D,string> callback = null);

        /// <summary>
        /// Takes a photo using the given camera's current settings.
        /// </summary>
        /// <param name="callback">The function to be called when the photo is done, with the photo texture and its absolute pathname params</param>
        void TakePhoto(Camera cam, UnityAction<Texture2D, string> callback = null);

        /// <summary>
        /// Takes a photo using the given camera's current settings and given resolution.
        /// </summary>
        /// <param name="callback">The function to be called when the photo is done, with the photo texture and its absolute pathname params</param>
        void TakePhoto(Camera cam, Vector2 resolution, UnityAction<Texture2D, string> callback = null);

        /// <summary>
        /// Takes a photo using the given camera's current settings and given resolution.
        /// </summary>
        /// <param name="callback">The function to be called when the photo is done, with the photo texture and its absolute pathname params</param>
        void TakePhoto(Camera cam, Vector2 resolution, bool isFlip, UnityAction<Texture2D, string> callback = null);

        /// <summary>
        /// Takes a photo using the given camera's current settings, after the given number of seconds.
        /// </summary>
        /// <param name="cam">The camera to use for capturing.</param>
        /// <param name="countdown">The countdown.</param>
        /// <param name="countdownText">The countdown Text.</param>
        /// <param name="callback">The function to be called when the photo is done, with the photo texture and its absolute pathname params</param>
        void TakePhoto(Camera cam, float countdown = 0.0f, UnityEngine.UI.Text countdownText = null, UnityAction<Texture2D, string> callback = null);

        /// <summary>
        /// Takes a video recording using the main camera.
        /// </summary>
        /// <param name="callback">The function to be called when the video is done, with the video absolute pathname param </param>
        void TakeVideo(UnityAction<string> callback = null);

        /// <summary>
        ///  See The above <see cref="TakeVideo"/>
        /// </summary>
        /// <param name="callback"></param>
        void TakeVideo(Camera cam, UnityAction<string> callback = null);

        /// <summary>
        /// Takes a video recording using the given camera's current settings and default duration.
        /// </summary>
        /// <param name="callback">The function to be called when the video is done, with the video absolute pathname param</param>
        void TakeVideo(Camera cam, Vector2 resolution, UnityAction<string> callback = null);

        /// <summary>
        /// Takes a video recording using the given given camera's current settings.
        /// </summary>
        /// <param name="callback">The function to be called when the video is done, with the video absolute pathname param</param>
        void TakeVideo(Camera cam, Vector2 resolution, float duration, UnityAction<string> callback = null);
        
        /// <summary>
        /// The countdown defaults to 0 and countdownText to null, so both are optional. The
        /// callback gets the video path, as in the overloads above.
        /// </summary>
        void TakeVideo(Camera cam, Vector2 resolution, float videoDuration, float countdown = 0.0f, Text countdownText = null, UnityAction<string> callback = null);

        /// <summary>
        /// The callback gets the captured frames and a string, matching the GIF overloads below.
        /// </summary>
        void TakeGIF(UnityAction<List<Texture2D>,string> callback = null);

        void TakeGIF(Camera cam, UnityAction<List<Texture2D>, string> callback = null);

        /// <summary>
        /// With countdown 0 and countdownText null, the capture starts without a countdown display.
        /// </summary>
        void TakeGIF(Camera cam, GIFOutputSettings settings, float countdown = 0.0f, Text countdownText = null, UnityAction<List<Texture2D>, string> callback = null);
        
    }
}
