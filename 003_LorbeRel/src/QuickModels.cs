/*
 * Defines response and data types shared by the program: an upload response that adds a byte
 * count, a GIF clip description, body scale values and a UnityEvent carrying an AvatarBodyScaler.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace LorbeRel
{
    #region Upload Message Response

    public class UploadResponse : ApiResponse
    {   
        public ulong UploadedBytes;

        /// <summary>
        /// The new modifier hides the base members, so these calls return UploadResponse, which the
        /// upload callbacks take.
        /// </summary>
        public static new UploadResponse ErrorWithMessage(string message)
        {
            return new UploadResponse { Message = message, Error = "Error" };
        }

        public static new UploadResponse NoInternet
        {
            get
            {
                return new UploadResponse
                {
                    ResponseCode = 500,
                    Message = "No Internet Connection",
                    Error = "No Internet Connection",
                };
            }
        }

        public static UploadResponse Create(UnityWebRequest request, string message)
        {
            var ret = Create<UploadResponse>(request,message);
            // The byte count comes from the request; the base helper copies the rest.
            ret.UploadedBytes = request.uploadedBytes;
            return ret;
        }
    }

    #endregion

    #region GIF Frame

    public class GIFClip
    {
        public List<UnityEngine.Texture2D> Photos;
        public float FramePerSecond;
        public bool IsBoomerage;
    }

    #endregion

    #region Models

    [Serializable]
    public class BodyValues
    {
        public float Thin;
        public float Normal;
        public float Fat;
    }

    /// <summary>
    /// A concrete, non-generic event type for AvatarBodyScaler listeners.
    /// </summary>
    public class AvatarBodyScalerEvent : UnityEngine.Events.UnityEvent<AvatarBodyScaler> { }

    #endregion
}
