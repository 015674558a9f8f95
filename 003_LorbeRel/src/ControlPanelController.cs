/*
 * Sends data to a remote portal API and reports each outcome through an ApiResponse callback. A
 * lazily created singleton, kept across scene loads, hosts the coroutines, and endpoint URLs are
 * built from a fixed server, base path and action name. Usage, event-play and MMLog records are
 * posted as JSON through WebClient's asynchronous upload, media files are read from disk and sent
 * as a multipart form, and email, SMS and download-URL requests are GETs with escaped query
 * parameters. Every public method except GetDownloadUrl first checks
 * MagicMirror.InternetIsConnecting and answers with a NoInternet response without touching the
 * network.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LorbeRel;
using LorbeRel.Database;
using UnityEngine;
using UnityEngine.Events;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using UnityEngine.Networking;
using Environment = System.Environment;

namespace LorbeRel
{
    public class ControlPanelController : MonoBehaviour
    {
        const string POST = "POST";
        const string PUT = "PUT";
        const string GET = "GET";

        /// <summary>
        /// Backing field for Instance; null until the first access.
        /// </summary>
        private static ControlPanelController _instance;

        public static ControlPanelController Instance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed controller as null, so a new one
                // is built after destruction.
                if (_instance == null)
                {
                    _instance = GameObjectTool.CreateWithComponent<ControlPanelController>();
                    // Keeps the host object alive across scene loads so that running coroutines
                    // are not stopped by a scene change.
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        #region Server
        const string ServerURL = "http://portal.example";
        const string ApiBaseURL = "api/action";
        const string UploadImageVideoAPI = "UploadImageVideo";
        const string SendEmailAPI = "SendEmail";
        const string SendSMSAPI = "SendSMS";
        const string CreateEventPlayLog = "CreateMediaPlayLog";
        const string CreateUpdateUsageLogAPI = "CreateUpdateUsageLog";
        const string CreateMMLogAPI = "CreateMMLog";
        const string GetQRUrl = "GetQRUrl";
        #endregion

        #region API
        /// <summary>
        /// Builds a query string from the pairs. Values are URL-escaped with null treated as empty,
        /// keys are used as given, and pairs are joined with &amp; in the dictionary's enumeration
        /// order. For example sessionId "a b" and to "123" give "?sessionId=a%20b&amp;to=123"; an
        /// empty dictionary adds nothing, not even the question mark.
        /// </summary>
        string APIUrl(string api, Dictionary<string, string> parameterDic)
        {
            var parameters = new List<string>();

            foreach (var key in parameterDic.Keys)
            {
                parameters.Add(string.Format("{0}={1}", key, System.Uri.EscapeDataString(parameterDic[key] ?? "")));
            }
            return APIUrl(api, parameters.Count == 0 ? "" : "?" + string.Join("&", parameters.ToArray()));
        }

        /// <summary>
        /// Joins server, base path and action with slashes and appends extra unchanged, so a
        /// non-empty extra must bring its own leading question mark.
        /// </summary>
        string APIUrl(string api, string extra = "")
        {
            return string.Format("{0}/{1}/{2}{3}", ServerURL, ApiBaseURL, api, extra);
        }

        #endregion

        #region UsageLog

        /// <summary>
        /// Posts the usage log as JSON and returns at once. The outcome arrives later through
        /// callback, or immediately as NoInternet when offline.
        /// </summary>
        public void UploadUsageLog(UserUsageLog UserLog,UnityAction<ApiResponse> callback = null)
        {
            LoggerManager.Info("[UploadUsageLog]:" + UserLog.CustomerIdentifier);
            if (!MagicMirror.InternetIsConnecting)
            {
                LoggerManager.Info(string.Format("[UploadUsageLog]*{0}*: {1}", "No Internet Connection", UserLog.CustomerIdentifier));
                callback?.Invoke(ApiResponse.NoInternet);
                return;
            }

            string url = APIUrl(CreateUpdateUsageLogAPI, "");

            string jsonData = JsonConvert.SerializeObject(UserLog);
            byte[] postData = Encoding.UTF8.GetBytes(jsonData);

            using (var wc = new WebClient())
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                wc.Encoding = Encoding.UTF8;
                wc.UploadStringCompleted += new UploadStringCompletedEventHandler((s, e) =>
                {
                    // Result is read only when Error is null, because WebClient's Result throws on
                    // a failed operation. WebClient reports no status code here, so ResponseCode
                    // is always 0 and success is judged from Error alone.
                    var response = ApiResponse.Create(e.Error == null ? e.Result : "", 0, e.Error?.Message);
                    LoggerManager.Info(string.Format("[UploadUsageLog]*{0}*: {1}", response.IsSuccess?"Success":"Failed", UserLog.CustomerIdentifier));
                    callback?.Invoke(response);
                });
                // The POST body is the JSON string, encoded as UTF-8 by the Encoding set above.
                wc.UploadStringAsync(new System.Uri(url), POST, jsonData);
            }
        }

        /// <summary>
        /// Coroutine variant of the usage-log upload. It waits for the request to finish, logs
        /// network and HTTP failures separately, and passes an UploadResponse carrying the status,
        /// the error and the uploaded byte count.
        /// </summary>
        IEnumerator _uploadUsageLogAsync(UserUsageLog UserLog, UnityAction<UploadResponse> callback)
        {
            string url = APIUrl(CreateUpdateUsageLogAPI, "");

            string jsonData = JsonConvert.SerializeObject(UserLog);
            
            byte[] postData = Encoding.UTF8.GetBytes(jsonData);
            // The JSON goes as the request body through an upload handler.
            var webRequest = new UnityWebRequest(url);
            webRequest.method = POST;
            webRequest.uploadHandler = new UploadHandlerRaw(postData);
            webRequest.SetRequestHeader("content-type", "application/json");
            // Execution resumes here only once the request has completed.
            yield return webRequest.Send();
            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                LoggerManager.Info("[UploadUsageLogAsync]*Failed*:" + UserLog.CustomerIdentifier);
                if (webRequest.isNetworkError)
                {
                    LoggerManager.Info(string.Format("[UploadMediaAsync] *Network Error* {0}\n{1}", UserLog.CustomerIdentifier, Environment.NewLine + webRequest.error));
                }
                else
                {
                    LoggerManager.Error("[UploadUsageLogAsync] *HTTP Error* " + url + Environment.NewLine + webRequest.error);
                }
                LoggerManager.Error(webRequest.error);
                callback?.Invoke(UploadResponse.Create(webRequest, "Upload Failed"));
            }
            else
            {
                LoggerManager.Info(string.Format("[UploadUsageLogAsync]*Success*: {0}", UserLog.CustomerIdentifier));
                callback?.Invoke(UploadResponse.Create(webRequest, "Upload Success"));
                yield break;
            }
        }
        #endregion

        #region Media

        /// <summary>
        /// Checks the file synchronously and, if it passes, starts the upload as a coroutine on
        /// this object. The returned string is the failure reason for a missing or empty file, such
        /// as the MediaErrorStatus name FileMissing. It is empty both when the upload was started
        /// and when the device is offline; the offline case is reported only through callback.
        /// </summary>
        public string UploadMediaAsync(string mediapath, UnityAction<UploadResponse> callback = null)
        {
            string errorMessage = "";
            LoggerManager.Info("[UploadMediaAsync]:" + mediapath);
            var fileInfo = new FileInfo(mediapath);
            if (!fileInfo.Exists)
            {
                LoggerManager.Info("[UploadMediaAsync]*FileMissing*:" + mediapath);
                errorMessage = MediaErrorStatus.FileMissing.ToString();
                callback?.Invoke(UploadResponse.ErrorWithMessage(errorMessage));
                return errorMessage;
            }
            // A file that exists but holds zero bytes is rejected before any network check.
            if (fileInfo.Length == 0)
            {
                LoggerManager.Info("[UploadMediaAsync]*InvalidFile*:" + mediapath);
                errorMessage = MediaErrorStatus.InvalidFile.ToString();
                callback?.Invoke(UploadResponse.ErrorWithMessage(errorMessage));
                return errorMessage;
            }

            if (!MagicMirror.InternetIsConnecting)
            {
                LoggerManager.Info(string.Format("[UploadMediaAsync]*{0}*: {1}", "No Internet Connection", mediapath));
                callback?.Invoke(UploadResponse.NoInternet);

                return errorMessage;
            }

            // The return value cannot carry the upload's result; that comes later through
            // callback.
            StartCoroutine(_uploadMediaAsync(mediapath, callback));
            return errorMessage;
        }

        IEnumerator _uploadMediaAsync(string mediaPath, UnityAction<UploadResponse> callback)
        {
            string url = APIUrl(UploadImageVideoAPI, "");
            var localFile = new WWW("file:///"+mediaPath);
            yield return localFile;
            // A read error ends the coroutine with an InvalidFile response, and no request is
            // sent.
            if (!QuickMethods.IsNullOrEmpty(localFile.error))
            {
                callback?.Invoke(UploadResponse.ErrorWithMessage(MediaErrorStatus.InvalidFile.ToString()));
                yield break;
            }
            var form = new WWWForm();
            // The file goes in the form field "media" under its own file name.
            form.AddBinaryData("media", localFile.bytes, Path.GetFileName(mediaPath), "text/plain");
            // Wall-clock seconds from sending to completion, used only in the log lines.
            float startTime = Time.realtimeSinceStartup;
            UnityWebRequest upload = UnityWebRequest.Post(url, form);
            yield return upload.Send();
            float duration = Time.realtimeSinceStartup - startTime;
            if (upload.isNetworkError || upload.isHttpError)
            {
                if (upload.isNetworkError)
                {
                    LoggerManager.Info(string.Format("[UploadMediaAsync] *Network Error*({0} sec) {1}\n{2}", duration, mediaPath, Environment.NewLine + upload.error));
                }
                else
                {
                    LoggerManager.Error("[UploadMediaAsync] *HTTP Error*" + url + Environment.NewLine + upload.error);
                }
                LoggerManager.Error(upload.error);
                // Failures carry only the fixed message, so ResponseCode and UploadedBytes stay 0
                // in this response.
                callback?.Invoke(UploadResponse.ErrorWithMessage("Upload Failed"));
            }
            else
            {
                // Size is logged in KB, so 2048 uploaded bytes show as 2.
                LoggerManager.Info(string.Format("[UploadMediaAsync]*Success*:({0} KB/{1} sec) {2}", (float)upload.uploadedBytes / 1024.0f, duration, mediaPath));
                // On success the status code, error and uploadedBytes are copied from the request.
                callback?.Invoke(UploadResponse.Create(upload, "Upload Success"));
            }
        }
        #endregion

        #region Email SMS SDK
        /// <summary>
        /// Starts the email request as a coroutine. Offline calls get UploadResponse.NoInternet,
        /// which is still an ApiResponse.
        /// </summary>
        public void SendEmail(string sessionId, string emailAdress, UnityAction<ApiResponse> callback = null)
        {
            LoggerManager.Info("[SendEmail]:" + emailAdress);
            if (!MagicMirror.InternetIsConnecting)
            {
                LoggerManager.Info(string.Format("[SendEmail]*{0}*: {1}", "No Internet Connection", emailAdress));
                callback?.Invoke(UploadResponse.NoInternet);
                return;
            }

            StartCoroutine(_sendEmail(sessionId, emailAdress, callback));
        }

        IEnumerator _sendEmail(string sessionId, string emailAdress, UnityAction<ApiResponse> callback)
        {
            // The query parameters are sessionId and emailAddress, both escaped by APIUrl.
            var keys = new Dictionary<string, string>();
            keys.Add("sessionId", sessionId);
            keys.Add("emailAddress", emailAdress);
            string url = APIUrl(SendEmailAPI, keys);

            var web = UnityWebRequest.Get(url);
            yield return web.Send();
            if (web.isNetworkError || web.isHttpError)
            {
                LoggerManager.Info("[SendEmail]*Failed*:" + emailAdress + Environment.NewLine + web.error);
                if (web.isNetworkError)
                {
                    LoggerManager.Info("[UploadMediaAsync] *Network Error* " + sessionId + Environment.NewLine + emailAdress + Environment.NewLine + web.error);
                }
                else
                {
                    LoggerManager.Error("[UploadUsageLogAsync] *HTTP Error* " + url + Environment.NewLine + sessionId + Environment.NewLine + emailAdress);
                }
                // Message is fixed, while Error carries the request's error text and ResponseCode
                // its HTTP status.
                callback?.Invoke(ApiResponse.Create("Upload Failed", web.responseCode, web.error));
            }
            else
            {
                LoggerManager.Info("[SendEmail]*Success*:" + emailAdress);
                // Error is copied from the request on success too, where UnityWebRequest leaves it
                // null.
                callback?.Invoke(ApiResponse.Create("Send Email Success", web.responseCode, web.error));
            }
        }

        /// <summary>
        /// Same flow as SendEmail, sending the phone number as the "to" parameter of the SMS
        /// action.
        /// </summary>
        public void SendSMS(string sessionId, string phoneNumber, UnityAction<ApiResponse> callback = null)
        {
            LoggerManager.Info("[SendSMS]:" + phoneNumber);
            if (!MagicMirror.InternetIsConnecting)
            {
                LoggerManager.Info(string.Format("[SendSMS]*{0}*: {1}", "No Internet Connection", phoneNumber));
                callback?.Invoke(UploadResponse.NoInternet);
                return;
            }

            StartCoroutine(_sendSMS(sessionId, phoneNumber, callback));
        }

        IEnumerator _sendSMS(string sessionId, string to, UnityAction<ApiResponse> callback = null)
        {
            var keys = new Dictionary<string, string>();
            keys.Add("sessionId", sessionId);
            keys.Add("to", to);
            string url = APIUrl(SendSMSAPI, keys);
            var web = UnityWebRequest.Get(url);

            yield return web.Send();
            if (web.isNetworkError || web.isHttpError)
            {
                LoggerManager.Info("[SendSMS]*Failed*:" + to + Environment.NewLine + web.error);
                if (web.isNetworkError)
                {
                    LoggerManager.Info("[UploadMediaAsync] *Network Error* " + sessionId + Environment.NewLine + to + Environment.NewLine + web.error);
                }
                else
                {
                    LoggerManager.Error("[UploadUsageLogAsync] *HTTP Error* " + url + Environment.NewLine + sessionId + Environment.NewLine + to);
                }
                callback?.Invoke(ApiResponse.Create("Upload Failed", web.responseCode, web.error));
            }
            else
            {
                LoggerManager.Info("[SendSMS]*Success*:" + to);
                callback?.Invoke(ApiResponse.Create("Send SMS Success", web.responseCode, web.error));
            }
        }

        /// <summary>
        /// Unlike the other requests, this one skips the connection check and always starts the
        /// coroutine, so being offline surfaces through the request's error instead.
        /// </summary>
        public void GetDownloadUrl(string sessionId, UnityAction<ApiResponse> callback = null)
        {
            LoggerManager.Info("[GetDownloadUrl]:" + sessionId);
            StartCoroutine(_getDownloadUrlAsync(sessionId, callback));
        }

        IEnumerator _getDownloadUrlAsync(string sessionId, UnityAction<ApiResponse> callback)
        {
            var keys = new Dictionary<string, string>();
            keys.Add("sessionId", sessionId);
            string url = APIUrl(GetQRUrl, keys);
            var web = UnityWebRequest.Get(url);
            yield return web.Send();
            if (web.isNetworkError || web.isHttpError)
            {
                LoggerManager.Info("[GetDownloadUrlAsync]*Failed*:" + sessionId + Environment.NewLine + web.error);
                if (web.isNetworkError)
                {
                    LoggerManager.Info("[GetDownloadUrlAsync] *Network Error* " + sessionId + Environment.NewLine +  web.error);
                }
                else
                {
                    LoggerManager.Error("[GetDownloadUrlAsync] *HTTP Error* " + url + Environment.NewLine + sessionId);
                }
                callback?.Invoke(ApiResponse.Create("Fail to get Download Url", web.responseCode, web.error));
            }
            else
            {
                LoggerManager.Info("[GetDownloadUrlAsync]*Success*:" + sessionId);
                // The body is the URL text with surrounding double quotes stripped, so a body of
                // "abc" in quotes becomes abc. Only leading and trailing quote characters are
                // removed.
                var resultStr = web.downloadHandler.text.Trim(new char[] { '\"' });
                // The URL is returned in Message.
                callback?.Invoke(ApiResponse.Create(resultStr, web.responseCode, web.error));
            }
        }
        #endregion

        #region EventPlayLog

        /// <summary>
        /// Posts an EventPlayLog as JSON through WebClient, with the same flow and response shape
        /// as UploadUsageLog.
        /// </summary>
        public void UploadEventPlayLog(EventPlayLog eventPlayLog, UnityAction<ApiResponse> callback = null)
        {
            LoggerManager.Info("[UploadEventPlayLog]:" + eventPlayLog.MediaId);
            if (!MagicMirror.InternetIsConnecting)
            {
                LoggerManager.Info(string.Format("[UploadEventPlayLog]*{0}*: {1}", "No Internet Connection", eventPlayLog.MediaId));
                callback?.Invoke(ApiResponse.NoInternet);
                return;
            }

            string url = APIUrl(CreateEventPlayLog, "");

            string jsonData = JsonConvert.SerializeObject(eventPlayLog);
            byte[] postData = Encoding.UTF8.GetBytes(jsonData);

            using (var wc = new WebClient())
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                wc.Encoding = Encoding.UTF8;
                wc.UploadStringCompleted += new UploadStringCompletedEventHandler((s, e) =>
                {
                    var response = ApiResponse.Create(e.Error == null ? e.Result : "", 0, e.Error?.Message);
                    LoggerManager.Info(string.Format("[UploadEventPlayLog]*{0}*: {1}", response.IsSuccess?"Success":"Failed", eventPlayLog.MediaId));
                    callback?.Invoke(response);
                });
                wc.UploadStringAsync(new System.Uri(url), POST, jsonData);
            }
        }

        #endregion

        /// <summary>
        /// Posts an MMLog as JSON in the same way; its log lines use the UploadActivityLog tag and
        /// the record's Id.
        /// </summary>
        public void UploadMMLog(MMLog mmLog, UnityAction<ApiResponse> callback = null)
        {
            if (!MagicMirror.InternetIsConnecting)
            {
                LoggerManager.Info(string.Format("[UploadActivityLog]*{0}*: {1}", "No Internet Connection", mmLog.Id));
                callback?.Invoke(ApiResponse.NoInternet);
                return;
            }

            string url = APIUrl(CreateMMLogAPI, "");

            string jsonData = JsonConvert.SerializeObject(mmLog);
            byte[] postData = Encoding.UTF8.GetBytes(jsonData);

            using (var wc = new WebClient())
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                wc.Encoding = Encoding.UTF8;
                wc.UploadStringCompleted += new UploadStringCompletedEventHandler((s, e) =>
                {
                    // As in UploadUsageLog, ResponseCode is 0 and Message holds the response body
                    // only on success.
                    var response = ApiResponse.Create(e.Error == null ? e.Result : "", 0, e.Error?.Message);
                    LoggerManager.Info(string.Format("[UploadActivityLog]*{0}*: {1}", response.IsSuccess?"Success":"Failed", mmLog.Id));
                    callback?.Invoke(response);
                });
                wc.UploadStringAsync(new System.Uri(url), POST, jsonData);
            }
        }
    }
}
