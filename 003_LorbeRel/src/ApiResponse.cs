/*
 * Carries the outcome of one server call as a message, an HTTP status code and an error string.
 * Factory members build the standard failure shapes and copy status and error from a finished
 * UnityWebRequest.
 */
using UnityEngine;
using UnityEngine.Networking;
namespace LorbeRel
{
    public class ApiResponse
    {
        public string Message = "";
        public long ResponseCode;
        public string Error = "";

        /// <summary>
        /// Success depends on Error alone; Message and ResponseCode play no part in it.
        /// </summary>
        public bool IsSuccess => QuickMethods.IsNullOrEmpty(Error);

        public static ApiResponse Default => new ApiResponse();
        /// <summary>
        /// Each access builds a fresh instance, so changing one result never affects another.
        /// </summary>
        public static ApiResponse ErrorResponce => new ApiResponse{Error = "Error"};
        public static ApiResponse ErrorWithMessage(string message)
        {
            return new ApiResponse{Message = message,Error = "Error"};
        }

        public static ApiResponse Create(string message, long responseCode, string error)
        {
            return new ApiResponse
            {
                ResponseCode = responseCode,
                Message = message,
                Error = error,
            };
        }

        public static ApiResponse Create(UnityWebRequest request, string message)
        {
            return Create<ApiResponse>(request,message);
        }
        public static ApiResponse NoInternet
        {
            get
            {
                return new ApiResponse
                {
                    ResponseCode = 500,
                    Message = "No Internet Connection",
                    Error = "No Internet Connection",
                };
            }
        }

        /// <summary>
        /// Generic so that subclasses reuse the copying and get their own type back;
        /// UploadResponse.Create adds its byte count on top. Error takes request.error, which
        /// UnityWebRequest leaves null when the request succeeded.
        /// </summary>
        protected static T Create<T>(UnityWebRequest request, string message) where T:ApiResponse,new()
        {
            var ret = new T();
            ret.Message = message;
            ret.ResponseCode = request.responseCode;
            ret.Error = request.error;
            return ret;
        }

    }
}
