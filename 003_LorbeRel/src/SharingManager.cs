/*
 * Shares a session's captured media by email and SMS, uploads and later deletes the media files,
 * and fetches a download URL for the current session, reporting outcomes through four SharingEvent
 * objects. SendEmail, SendSMS and their background variants post through ControlPanelController
 * only after every media upload of the session is synced without an error Status and
 * ServerLogManager reports a usage log; otherwise they restart pending uploads. Four workers,
 * started in the constructor, each take one unsent email, unsent SMS, unuploaded media or
 * undeleted media record per pass. In-memory lists keep the same email, phone number or file path
 * from being in flight twice, and a small per-session cache holds fetched URLs.
 */
using UnityEngine.Events;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LorbeRel.Model;
using LorbeRel.Database;
using System.Linq;
using Newtonsoft.Json;

namespace LorbeRel {
    public class SharingManager : ISharingManager {
        protected static SharingManager _instance;

        /// <summary>
        /// Creation is lazy. The first access registers the pipe listeners and starts the workers,
        /// so it needs DorvaRoInterop and WorkerManager to be available.
        /// </summary>
        public static SharingManager Instance {
            get {
                // If the constructor throws, _instance stays null, so the next access constructs
                // again.
                if (_instance == null) {
                    _instance = new SharingManager();
                }

                return _instance;
            }
        }

        private SharingEvent _sharingSucceed;
        private SharingEvent _sharingFailed;
        private SharingEvent _sharingTimeOut;
        private SharingEvent _sharingImageSucceed;
        public SharingEvent SharingSucceed { get { return _sharingSucceed; } }
        public SharingEvent SharingFailed { get { return _sharingFailed; } }
        public SharingEvent SharingTimeOut { get { return _sharingTimeOut; } }
        public SharingEvent SharingImageSucceed { get { return _sharingImageSucceed; } }
        public MediaProcessed GifProcessed { get { return _gifProcessed; } }

        private MediaProcessed _gifProcessed;
        private bool isGettingImageUrl;

        private string currentImageUrlSessionId = "";
        /// <summary>
        /// Limit on counted HTTP 404 and 500 failures for an email log. SendEmailWithoutTrigger
        /// sets Status to "HTTP Error" once ErrorCount reaches it, and CheckEmailForResend passes
        /// it to GetUnsendEmail.
        /// </summary>
        public const int EMAIL_MAX_ERROR = 100;
        /// <summary>
        /// SMS counterpart of EMAIL_MAX_ERROR, used by SendSMSWithoutTrigger and CheckSMSForResend.
        /// </summary>
        public const int SMS_MAX_ERROR = 100;
        /// <summary>
        /// Session and address pairs whose send call is still waiting for its callback. A second
        /// send for the same pair while the first is pending takes the deferred branch instead of
        /// posting again.
        /// </summary>
        private List<SessionEmail> SendingEmailIds = new List<SessionEmail>();
        private List<SessionSMS> SendingSMSIds = new List<SessionSMS>();
        /// <summary>
        /// Sessions whose GetImageUrl coroutine is still running; the coroutine removes its own
        /// entry when it ends.
        /// </summary>
        private List<string> GettingImageUrlSessionId = new List<string>();
        /// <summary>
        /// Keeps the order in which URLs were cached so the oldest can be trimmed; entries are
        /// added and removed together with the keys of StoredImageUrls.
        /// </summary>
        private List<string> StoredImageUrlIds = new List<string>();
        private Dictionary<string, string> StoredImageUrls = new Dictionary<string, string>();
        /// <summary>
        /// Creates the events before registering the pipe listeners, because the handlers invoke
        /// them. Each of the four workers is started with the argument 30, and the numbers they
        /// return are handed back to WorkerManager.
        /// </summary>
        public SharingManager() {
            _sharingSucceed = new SharingEvent();
            _sharingFailed = new SharingEvent();
            _sharingTimeOut = new SharingEvent();

            _sharingImageSucceed = new SharingEvent();

            DorvaRoInterop.Instance.MMPipeControl.AddMMEListener(MMEEvent.OnLoginSucceeded, OnSucceed);
            DorvaRoInterop.Instance.MMPipeControl.AddMMEListener(MMEEvent.OnLoginFailed, OnFailed);
            DorvaRoInterop.Instance.MMPipeControl.AddMMEListener(MMEEvent.OnLoginTimeout, OnTimeOut);

            DorvaRoInterop.Instance.MMPipeControl.AddMMEListener(MMEEvent.OnImageUrlReady, OnUrlReady);
            _gifProcessed = new MediaProcessed();

            ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(CheckMediaForReupload, 30);
            ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(CheckEmailForResend, 30);
            ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(CheckSMSForResend, 30);
            ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(CheckMediaForDelete, 30);
        }

        #region Old codes

        /// <summary>
        /// Marked obsolete with error set to true, so any call to it fails to compile. It sends the
        /// address, the current playlist id and the current media id as a ShareToEmail pipe
        /// command.
        /// </summary>
        [Obsolete("This is an obsolete method", true)]
        public void SendEmail(string emailAddress) {
            string mediaId = MagicMirror.Main.DataManager.MediaData.Id;
            string pln = MagicMirror.Main.DataManager.PlaylistData.Id;

            Dictionary<string, string> dicParams = new Dictionary<string, string> {
                {
                    "Email", emailAddress
                },
                {
                    "PlaylistId",pln
                },
                {
                    "MediaId",mediaId
                }
            };

            DorvaRoInterop.Instance.MMPipeControl.SendMMACommand(MMACommand.ShareToEmail, dicParams);
        }

        /// <summary>
        /// Behaves exactly like SendEmails; the attribute only adds a compiler warning pointing
        /// callers there.
        /// </summary>
        [Obsolete("Use SendEmails(List<string>, string) instead of this method")]
        public void SendEmail(List<string> emailAddresses, string sessionId) {
            if (emailAddresses != null && emailAddresses.Count > 0) {
                foreach (string email in emailAddresses) {
                    SendEmail(email, sessionId);
                }
            }
        }

        #endregion

        #region Email
        /// <summary>
        /// Sends to each address in turn under the same session, and a null or empty list does
        /// nothing. Each address gets its own log record, so one failing address does not hold back
        /// the others.
        /// </summary>
        public void SendEmails(List<string> emailAddresses, string sessionId) {
            if (emailAddresses != null && emailAddresses.Count > 0) {
                foreach (string email in emailAddresses) {
                    SendEmail(email, sessionId);
                }
            }
        }

        /// <summary>
        /// Obtains the log record from DatabaseManager before any check, so even a deferred send
        /// leaves a record that the later updates write back to.
        /// </summary>
        public void SendEmail(string emailAddress, string sessionId) {
            EmailSendLog emailSendLog = DatabaseManager.Instance.AddEmailSendLog(sessionId, emailAddress, false);
            SendEmail(emailSendLog);
        }

        /// <summary>
        /// Adds the pair only if it is absent, so the list holds at most one entry per session and
        /// address.
        /// </summary>
        private void AddSendingEmailId(string id, string email) {
            if (!SendingEmailIds.Any((e) => e.SessionId == id && e.Email == email)) {
                SendingEmailIds.Add(new SessionEmail(id, email));
            }
        }
        /// <summary>
        /// Removes the first matching entry; since AddSendingEmailId never adds duplicates, that
        /// entry is the only one.
        /// </summary>
        private void RemoveSendingEmailId(string id, string email) {
            SessionEmail emailId = SendingEmailIds.FirstOrDefault((e) => e.SessionId == id && e.Email == email);
            if (emailId != null) {
                SendingEmailIds.Remove(emailId);
            }
        }
        private bool IsExistingSendingEmailId(string id, string email) {
            return SendingEmailIds.Any((e) => e.SessionId == id && e.Email == email);
        }
        private void ClearSendingEmailId() {
            SendingEmailIds.Clear();
        }
        /// <summary>
        /// Chooses one of three outcomes. If every media record of the session is synced with no
        /// error Status, ServerLogManager has the usage log and this pair is not in flight, the
        /// email is posted. If a media record carries an error Status, the email is closed with
        /// that Status. Otherwise the user is told the email will go later and the pending uploads
        /// are restarted.
        /// </summary>
        private void SendEmail(EmailSendLog data) {
            // IsMediaUploadedSuccessfully fills this with the Status of the first synced media
            // record that has one; it stays empty when no record reports an error.
            string mediaUploadErrorMessage = "";
            if (IsMediaUploadedSuccessfully(data.SessionId, ref mediaUploadErrorMessage) && mediaUploadErrorMessage.IsNullOrEmpty()
                && ServerLogManager.Instance.UserUsageLogIsCreated(data.SessionId)
                && !IsExistingSendingEmailId(data.SessionId, data.Email)) {
                AddSendingEmailId(data.SessionId, data.Email);
                // The pair is marked before the call and unmarked first in the callback whatever
                // the outcome, so a failed send can be tried again.
                ControlPanelController.Instance.SendEmail(data.SessionId, data.Email, (response) => {
                    RemoveSendingEmailId(data.SessionId, data.Email);
                    if (response.IsSuccess) {
                        data.IsSync = true;
                        data.TimeSent = System.DateTime.Now;
                        data.LastSyncDateTime = System.DateTime.Now;
                        DatabaseManager.Instance.UpdateData(data);

                        SharingSucceed.Invoke(string.Empty);
                    } else {
                        // IsSync stays false on failure; only LastSyncDateTime moves.
                        data.LastSyncDateTime = System.DateTime.Now;
                        DatabaseManager.Instance.UpdateData(data);
                        SharingTimeOut.Invoke("Email will be sent later");
                    }
                });
            } else if (!mediaUploadErrorMessage.IsNullOrEmpty()) {
                // A media upload ended with an error Status, so the email record is closed as
                // synced with that message as its own Status; TimeSent is set even though nothing
                // was posted.
                data.IsSync = true;
                data.TimeSent = System.DateTime.Now;
                data.LastSyncDateTime = System.DateTime.Now;
                data.Status = mediaUploadErrorMessage;
                DatabaseManager.Instance.UpdateData(data);

                SharingTimeOut.Invoke("Media is Missing");
            } else {
                // Reached when media is still pending, the usage log is missing, or this pair is
                // already in flight. Each unsynced media record is passed to UploadMedia, whose
                // path check skips files that are already uploading.
                SharingTimeOut.Invoke("Email will be sent later");
                var medias = GetMediaUploadsBySession(data.SessionId, true);
                foreach (var media in medias) {
                    UploadMedia(media.SessionId, media.MediaPath, media.IsPrivacy);
                }
            }
        }

        private void SendEmailWithPulsar(string email, string sessionID)
        {
            AddSendingEmailId(sessionID, email);
            ControlPanelController.Instance.SendEmail(sessionID, email, (response) => {
                if (response.IsSuccess)
                {
                    Debug.LogError("SendEmailWithPulsarSucess");
                    var pulsarData = new EmailSendLogPulsar()
                    {
                        Email = email,
                        Disclaimer1 = MagicMirror.Main.MainUser.Disclaimer1.ToString(),
                        Disclaimer2 = MagicMirror.Main.MainUser.Disclaimer2.ToString()
                    };

                    var emailSendLog = new MainDataEmailSendLog()
                    {
                        Id = System.Guid.NewGuid(),
                        Category = DBModelBase.Categories.EmailSend.ToString(),
                        MediaId = MagicMirror.Main.DataManager.MediaData?.Id,
                        PlaylistId = MagicMirror.Main.DataManager.PlaylistData?.Id,
                        PlaylistScheduleId = MagicMirror.Main.DataManager.PlaylistScheduleData?.Id,
                        CreatedDataTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        Data = pulsarData
                    };


                    var json = JsonConvert.SerializeObject(new { type = "mm-log", data = emailSendLog });
                    Debug.LogError(json);
                    ServerLogManager.Instance.Post(json);

                    SharingSucceed.Invoke(string.Empty);
                }
                else
                {
                    SharingTimeOut.Invoke("Email will be sent later");
                }
            });
        }

        /// <summary>
        /// This is the background variant of SendEmail(EmailSendLog), and it raises no sharing
        /// events. Like that method, it checks and marks the in-flight list for the pair.
        /// </summary>
        private void SendEmailWithoutTrigger(EmailSendLog data) {
            string mediaUploadErrorMessage = "";
            if (IsMediaUploadedSuccessfully(data.SessionId, ref mediaUploadErrorMessage) && mediaUploadErrorMessage.IsNullOrEmpty()
                && ServerLogManager.Instance.UserUsageLogIsCreated(data.SessionId)
                && !IsExistingSendingEmailId(data.SessionId, data.Email)) {
                AddSendingEmailId(data.SessionId, data.Email);
                ControlPanelController.Instance.SendEmail(data.SessionId, data.Email, (response) => {
                    RemoveSendingEmailId(data.SessionId, data.Email);
                    if (response.IsSuccess) {
                        data.IsSync = true;
                        data.TimeSent = System.DateTime.Now;
                        data.LastSyncDateTime = System.DateTime.Now;
                        DatabaseManager.Instance.UpdateData(data);
                    } else {
                        // Only 404 and 500 responses count toward ErrorCount; other failures only
                        // update LastSyncDateTime. For example, a record at ErrorCount 99 that
                        // gets a 500 reaches 100, which equals EMAIL_MAX_ERROR, and gets Status
                        // "HTTP Error".
                        if (response.ResponseCode == 404 || response.ResponseCode == 500) {
                            data.ErrorCount++;
                            if (data.ErrorCount >= EMAIL_MAX_ERROR) {
                                data.Status = "HTTP Error";
                            }
                        }
                        data.LastSyncDateTime = System.DateTime.Now;
                        DatabaseManager.Instance.UpdateData(data);
                    }
                });
            } else if (!mediaUploadErrorMessage.IsNullOrEmpty()) {
                // Closes the record the same way SendEmail(EmailSendLog) does, but without raising
                // an event.
                data.IsSync = true;
                data.TimeSent = System.DateTime.Now;
                data.LastSyncDateTime = System.DateTime.Now;
                data.Status = mediaUploadErrorMessage;
                DatabaseManager.Instance.UpdateData(data);
            } else {
                var medias = GetMediaUploadsBySession(data.SessionId, true);
                foreach (var media in medias) {
                    UploadMedia(media.SessionId, media.MediaPath, media.IsPrivacy);
                }
            }
        }

        #endregion

        #region Facebook
        /// <summary>
        /// Sends the credentials as an MMSharingData payload over the pipe and returns at once; no
        /// result is awaited here.
        /// </summary>
        public void SendFacebook(string username, string password) {
            MMSharingData data = new MMSharingData() {
                Username = username,
                Password = password,
            };
            DorvaRoInterop.Instance.MMPipeControl.SendCommand(MMCommand.SendFacebook, data);
        }

        /// <summary>
        /// Sends the same command with the message and album fields of option added; option must
        /// not be null, because its members are read directly.
        /// </summary>
        public void SendFacebook(string username, string password, IFacebookSharingOption option) {
            MMSharingData data = new MMSharingData() {
                Username = username,
                Password = password,
                Message = option.Message,
                AlbumName = option.AlbumName,
                AlbumLocation = option.AlbumLocation
            };
            DorvaRoInterop.Instance.MMPipeControl.SendCommand(MMCommand.SendFacebook, data);
        }
        #endregion

        #region SMS
        /// <summary>
        /// Same de-duplication rule as the email list, keyed on session and phone number.
        /// </summary>
        private void AddSendingSMSId(string id, string phoneNumber) {
            if (!SendingSMSIds.Any((e) => e.SessionId == id && e.PhoneNumber == phoneNumber)) {
                SendingSMSIds.Add(new SessionSMS(id, phoneNumber));
            }
        }
        private void RemoveSendingSMSId(string id, string phoneNumber) {
            SessionSMS smsId = SendingSMSIds.FirstOrDefault((e) => e.SessionId == id && e.PhoneNumber == phoneNumber);
            if (smsId != null) {
                SendingSMSIds.Remove(smsId);
            }
        }
        private bool IsExistingSendingSMSId(string id, string phoneNumber) {
            return SendingSMSIds.Any((e) => e.SessionId == id && e.PhoneNumber == phoneNumber);
        }
        private void ClearSendingSMSId() {
            SendingSMSIds.Clear();
        }

        /// <summary>
        /// Creates the SMS log record first, then runs the same checks as email sending.
        /// </summary>
        public void SendSMS(string to, string sessionId) {
            SendSMS(DatabaseManager.Instance.AddSMSSendLog(sessionId, to, false));
        }

        /// <summary>
        /// Mirrors SendEmail(EmailSendLog) branch for branch, using the SMS in-flight list and
        /// ControlPanelController.SendSMS; only the event messages differ.
        /// </summary>
        private void SendSMS(SMSSendLog data) {
            string mediaUploadErrorMessage = "";
            if (IsMediaUploadedSuccessfully(data.SessionId, ref mediaUploadErrorMessage) && mediaUploadErrorMessage.IsNullOrEmpty()
                && ServerLogManager.Instance.UserUsageLogIsCreated(data.SessionId)
                && !IsExistingSendingSMSId(data.SessionId, data.PhoneNumber)) {
                AddSendingSMSId(data.SessionId, data.PhoneNumber);
                ControlPanelController.Instance.SendSMS(data.SessionId, data.PhoneNumber, (response) => {
                    RemoveSendingSMSId(data.SessionId, data.PhoneNumber);
                    if (response.IsSuccess) {
                        data.IsSync = true;
                        data.TimeSent = System.DateTime.Now;
                        data.LastSyncDateTime = System.DateTime.Now;
                        DatabaseManager.Instance.UpdateData(data);

                        SharingSucceed.Invoke(string.Empty);
                    } else {
                        data.LastSyncDateTime = System.DateTime.Now;
                        DatabaseManager.Instance.UpdateData(data);
                        SharingTimeOut.Invoke("SMS will be sent later");
                    }
                });
            } else if (!mediaUploadErrorMessage.IsNullOrEmpty()) {
                data.IsSync = true;
                data.TimeSent = System.DateTime.Now;
                data.LastSyncDateTime = System.DateTime.Now;
                data.Status = mediaUploadErrorMessage;
                DatabaseManager.Instance.UpdateData(data);

                SharingTimeOut.Invoke("Media is Missing");
            } else {
                SharingTimeOut.Invoke("SMS will be sent later");
                var medias = GetMediaUploadsBySession(data.SessionId, true);
                foreach (var media in medias) {
                    UploadMedia(media.SessionId, media.MediaPath, media.IsPrivacy);
                }
            }

        }

        /// <summary>
        /// Background variant of SendSMS(SMSSendLog). It raises no events, and 404 or 500 responses
        /// raise ErrorCount until it reaches SMS_MAX_ERROR, at which point Status becomes "HTTP
        /// Error".
        /// </summary>
        private void SendSMSWithoutTrigger(SMSSendLog data) {
            string mediaUploadErrorMessage = "";
            if (IsMediaUploadedSuccessfully(data.SessionId, ref mediaUploadErrorMessage) && mediaUploadErrorMessage.IsNullOrEmpty()
                && ServerLogManager.Instance.UserUsageLogIsCreated(data.SessionId)
                && !IsExistingSendingSMSId(data.SessionId, data.PhoneNumber)) {
                AddSendingSMSId(data.SessionId, data.PhoneNumber);
                ControlPanelController.Instance.SendSMS(data.SessionId, data.PhoneNumber, (response) => {
                    RemoveSendingSMSId(data.SessionId, data.PhoneNumber);
                    if (response.IsSuccess) {
                        data.IsSync = true;
                        data.TimeSent = System.DateTime.Now;
                        data.LastSyncDateTime = System.DateTime.Now;
                        DatabaseManager.Instance.UpdateData(data);
                    } else {
                        if (response.ResponseCode == 404 || response.ResponseCode == 500) {
                            data.ErrorCount++;
                            if (data.ErrorCount >= SMS_MAX_ERROR) {
                                data.Status = "HTTP Error";
                            }
                        }
                        data.LastSyncDateTime = System.DateTime.Now;
                        DatabaseManager.Instance.UpdateData(data);
                    }
                });
            } else if (!mediaUploadErrorMessage.IsNullOrEmpty()) {
                data.IsSync = true;
                data.TimeSent = System.DateTime.Now;
                data.LastSyncDateTime = System.DateTime.Now;
                data.Status = mediaUploadErrorMessage;
                DatabaseManager.Instance.UpdateData(data);
            } else {
                var medias = GetMediaUploadsBySession(data.SessionId, true);
                foreach (var media in medias) {
                    UploadMedia(media.SessionId, media.MediaPath, media.IsPrivacy);
                }
            }
        }
        #endregion

        #region Get Image URL

        /// <summary>
        /// Reads MainUser.SessionId at call time. A cached URL is delivered at once through
        /// SharingImageSucceed. Otherwise a fetch coroutine starts, unless one is already running
        /// for that session, in which case the call returns silently and the running coroutine
        /// raises the event.
        /// </summary>
        public void GetImageUrl() {
            string sessionId = MagicMirror.Main.MainUser.SessionId;
            if (StoredImageUrls.ContainsKey(sessionId)) {
                SharingImageSucceed.Invoke(StoredImageUrls[sessionId]);
            } else {
                if (GettingImageUrlSessionId.IndexOf(sessionId) != -1) {
                    return;
                }
                GettingImageUrlSessionId.Add(sessionId);
                MagicMirror.RunCoroutine(GetImageUrl(sessionId));

                // Trims the cache once it holds more than 10 URLs by dropping the five oldest. For
                // example, with 11 ids the first five are removed and six remain. GetRange returns
                // a separate list, so removing from StoredImageUrlIds inside ForEach does not
                // disturb the loop.
                if (StoredImageUrlIds.Count > 10) {
                    StoredImageUrlIds.GetRange(0, 5).ForEach((i) => {
                        if (StoredImageUrls.ContainsKey(i)) {
                            StoredImageUrls.Remove(i);
                        }
                        if (StoredImageUrlIds.Contains(i)) {
                            StoredImageUrlIds.Remove(i);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs for at most about 30 seconds of real time from its start, and that budget includes
        /// any time spent waiting for the internet. For example, if the connection returns after 25
        /// seconds, only about five seconds of polling remain. It stops early once a URL arrives or
        /// the main user's session changes.
        /// </summary>
        public IEnumerator GetImageUrl(string sessionId) {
            float startTime = Time.realtimeSinceStartup;
            bool retrieving = false;
            bool retrieved = false;
            if (!MagicMirror.InternetIsConnecting) {
                // WaitUntil is checked every frame and ends on a connection or after 30 seconds,
                // so the coroutine never waits longer than that here.
                yield return new WaitUntil(() => MagicMirror.InternetIsConnecting || ((Time.realtimeSinceStartup - startTime) > 30f));
            }
            while (!retrieved && MagicMirror.Main.MainUser.SessionId == sessionId && (Time.realtimeSinceStartup - startTime) < 30f) {
                // Only one GetDownloadUrl request is outstanding at a time. A failed response
                // clears retrieving, so the next one-second tick sends another request.
                if (!retrieving) {
                    retrieving = true;
                    ControlPanelController.Instance.GetDownloadUrl(sessionId, (response) => {
                        retrieving = false;
                        if (response.IsSuccess) {
                            retrieved = true;
                            // A URL already cached is kept unchanged, and both collections are
                            // added together so StoredImageUrlIds stays in step with the
                            // dictionary's keys.
                            if (!StoredImageUrls.ContainsKey(sessionId)) {
                                StoredImageUrlIds.Add(sessionId);
                                StoredImageUrls.Add(sessionId, response.Message);
                            }
                            // The URL is cached even if the session has moved on, but the event
                            // fires only for the current session.
                            if (MagicMirror.Main.MainUser.SessionId == sessionId) {
                                SharingImageSucceed.Invoke(response.Message);
                            }
                        }
                    });
                }
                yield return new WaitForSecondsRealtime(1f);
            }
            // Runs on every exit from the loop, success or not, so a later GetImageUrl call can
            // start a new fetch.
            if (GettingImageUrlSessionId.Contains(sessionId)) {
                GettingImageUrlSessionId.Remove(sessionId);
            }
        }

        #endregion

        #region Event Listiner
        /// <summary>
        /// Pipe login-success handler; it forwards to SharingSucceed with an empty message.
        /// </summary>
        public void OnSucceed(MMEArgs args) {
            Debug.Log("OnSucceed");
            SharingSucceed.Invoke(string.Empty);
        }

        /// <summary>
        /// Passes the pipe's ErrorMessage argument on to SharingFailed.
        /// </summary>
        public void OnFailed(MMEArgs args) {
            Debug.Log("OnFailed");
            Debug.Log(args.ToString());
            SharingFailed.Invoke(args.GetString("ErrorMessage"));
        }

        /// <summary>
        /// Passes the pipe's ErrorMessage argument on to SharingTimeOut.
        /// </summary>
        public void OnTimeOut(MMEArgs args) {
            Debug.Log("OnTimeOut");
            SharingTimeOut.Invoke(args.GetString("ErrorMessage"));
        }

        /// <summary>
        /// Handles a URL pushed over the pipe. An empty DownloadURL leads to a retry through
        /// DelayGetImageUrl only when currentImageUrlSessionId matches the main user's session;
        /// otherwise the id is cleared. A non-empty URL clears the id and is raised without being
        /// added to the cache.
        /// </summary>
        public void OnUrlReady(MMEArgs args) {
            isGettingImageUrl = false;
            if (args.GetString("DownloadURL").IsNullOrEmpty()) {
                if (currentImageUrlSessionId == MagicMirror.Main.MainUser.SessionId) {
                    MagicMirror.RunCoroutine(DelayGetImageUrl());
                } else {
                    currentImageUrlSessionId = "";
                }
            } else {
                currentImageUrlSessionId = "";
                SharingImageSucceed.Invoke(args.GetString("DownloadURL"));
            }
        }

        /// <summary>
        /// Waits one second of real time, which Time.timeScale does not affect, then calls
        /// GetImageUrl(), which checks the cache and the in-progress list again.
        /// </summary>
        public IEnumerator DelayGetImageUrl() {
            yield return new WaitForSecondsRealtime(1f);
            GetImageUrl();
        }

        #endregion

        #region MediaUpload
        /// <summary>
        /// Uploads for the current session and takes the privacy flag from the current media's
        /// RemovePrivacy value.
        /// </summary>
        public void UploadMedia(string mediaPath) {
            UploadMedia(MagicMirror.Main.MainUser.SessionId, mediaPath, MagicMirror.Main.DataManager.MediaData.RemovePrivacy);
        }

        /// <summary>
        /// Goes through DatabaseManager.AddMediaUpload; when the record it returns is already
        /// synced, the upload is only logged and skipped.
        /// </summary>
        public void UploadMedia(string sessionId, string mediaPath, bool IsPrivacy) {
            MediaUpload mediaUpload = DatabaseManager.Instance.AddMediaUpload(sessionId, mediaPath, IsPrivacy, false);
            if (!mediaUpload.IsSync) {
                UploadMedia(mediaUpload);
            } else {
                LoggerManager.Info(string.Format("{0} is uploaded previously", mediaPath));
            }
        }

        /// <summary>
        /// The file path is the in-flight key, and a path that is already uploading returns at
        /// once. The path is marked before UploadMediaAsync and unmarked at the end of its
        /// callback.
        /// </summary>
        private void UploadMedia(MediaUpload data) {
            if (MediaIsUploading(data.MediaPath)) {
                return;
            }

            AddUploadingMedia(data.MediaPath);

            string error = ControlPanelController.Instance.UploadMediaAsync(data.MediaPath, (response) => {
                // Bytes are recorded on every callback, success or failure.
                data.UploadedBytes = (long)response.UploadedBytes;
                if (response.IsSuccess) {
                    data.IsSync = true;
                    data.LastSyncDateTime = System.DateTime.Now;
                    DatabaseManager.Instance.UpdateMediaUpload(data);
                    // Private media is deleted from disk as soon as its upload is recorded as
                    // synced, and its record is marked deleted for CheckMediaForDelete.
                    if (data.IsPrivacy) {
                        DeleteMediaFile(data.MediaPath);
                        data.MediaDeletedDateTime = System.DateTime.Now;
                        DatabaseManager.Instance.UpdateMediaUpload(data);
                    }
                } else {
                    data.LastSyncDateTime = System.DateTime.Now;
                    DatabaseManager.Instance.UpdateMediaUpload(data);
                }
                RemoveUploadingMedia(data.MediaPath);
            });

            // A non-empty string returned by UploadMediaAsync is treated as a failure, and the
            // record is closed as synced with that string as Status. IsMediaUploadedSuccessfully
            // then reports it, and pending email and SMS for the session are closed with the same
            // message.
            if (!error.IsNullOrEmpty()) {
                data.IsSync = true;
                data.Status = error;
                DatabaseManager.Instance.UpdateMediaUpload(data);
            }
        }

        /// <summary>
        /// Deletes only if the file exists, so a file that is already missing causes no error.
        /// </summary>
        private void DeleteMediaFile(string path) {
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }
        }

        /// <summary>
        /// Returns false when DatabaseManager returns null, true for a session with no media
        /// records, and otherwise true only if every record is synced. Records closed with an error
        /// Status count as synced here.
        /// </summary>
        public bool IsMediaUploaded(string sessionId) {
            var medias = DatabaseManager.Instance.GetMediasUploadBySessionId(sessionId);
            if (medias != null) {
                if (medias.Count == 0) {
                    return true;
                } else {
                    return medias.TrueForAll((media) => media.IsSync);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true for a session with no records or with every record synced, and also sets
        /// errorMessage to the Status of the first synced record whose Status is non-empty, or to
        /// null when none has one. A session whose only record failed still returns true, so
        /// callers must also check errorMessage.
        /// </summary>
        public bool IsMediaUploadedSuccessfully(string sessionId, ref string errorMessage) {
            var medias = DatabaseManager.Instance.GetMediasUploadBySessionId(sessionId);
            errorMessage = medias.FirstOrDefault((m) => m.IsSync && !m.Status.IsNullOrEmpty())?.Status;
            if (medias != null) {
                if (medias.Count == 0) {
                    return true;
                } else {
                    return medias.TrueForAll((media) => media.IsSync);
                }
            }
            return false;
        }

        private List<string> GetMediaPathsBySession(string sessionId, bool unuploaded = false) {
            return GetMediaUploadsBySession(sessionId, unuploaded).Select((media) => media.MediaPath).ToList();
        }

        /// <summary>
        /// When unuploaded is true, only records with IsSync false are returned.
        /// </summary>
        private List<MediaUpload> GetMediaUploadsBySession(string sessionId, bool unuploaded = false) {
            var medias = DatabaseManager.Instance.GetMediasUploadBySessionId(sessionId);
            if (unuploaded) {
                return medias.Where((media) => !media.IsSync).ToList();
            }
            return medias;
        }

        /// <summary>
        /// File paths with an upload in progress. Because the key is the path, the same file under
        /// two sessions is uploaded only once at a time.
        /// </summary>
        private List<string> UploadingMedias = new List<string>();
        public void AddUploadingMedia(string data) {
            if (!UploadingMedias.Contains(data)) {
                UploadingMedias.Add(data);
            }
        }
        public void RemoveUploadingMedia(string data) {
            if (UploadingMedias.Contains(data)) {
                UploadingMedias.Remove(data);
            }
        }

        public bool MediaIsUploading(string data) {
            return UploadingMedias.Contains(data);
        }

        #endregion

        #region Worker 
        /// <summary>
        /// Starts an upload for one unuploaded media record per pass. When offline, it registers a
        /// callback that starts a fresh worker with argument 0 once the internet is back, and
        /// returns 0. It returns 10 after starting an upload and 120 when no record is waiting.
        /// </summary>
        private float CheckMediaForReupload() {
            if (!MagicMirror.InternetIsConnecting) {
                MagicMirror.RunWhenInternetIsConnected(() => {
                    ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(CheckMediaForReupload, 0);
                }, true);
                return 0;
            }
            var media = DatabaseManager.Instance.GetUnuploadedMedia();
            if (media != null) {
                UploadMedia(media);
                return 10;
            }
            return 120;
        }

        /// <summary>
        /// Same pattern for email. Each pass takes one record from GetUnsendEmail and sends it
        /// through SendEmailWithoutTrigger, returning 10 after a record and 120 when there is none.
        /// </summary>
        private float CheckEmailForResend() {
            if (!MagicMirror.InternetIsConnecting) {
                MagicMirror.RunWhenInternetIsConnected(() => {
                    ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(CheckEmailForResend, 0);
                }, true);
                return 0;
            }
            var emailLog = DatabaseManager.Instance.GetUnsendEmail(EMAIL_MAX_ERROR, 0);
            if (emailLog != null) {
                SendEmailWithoutTrigger(emailLog);
                return 10;
            }
            return 120;
        }

        /// <summary>
        /// SMS counterpart of CheckEmailForResend, using SMS_MAX_ERROR and SendSMSWithoutTrigger.
        /// </summary>
        private float CheckSMSForResend() {
            if (!MagicMirror.InternetIsConnecting) {
                MagicMirror.RunWhenInternetIsConnected(() => {
                    ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(CheckSMSForResend, 0);
                }, true);
                return 0;
            }
            var smsLog = DatabaseManager.Instance.GetUnsendSMS(SMS_MAX_ERROR, 0);
            if (smsLog != null) {
                SendSMSWithoutTrigger(smsLog);
                return 10;
            }
            return 120;
        }

        /// <summary>
        /// A file is deleted only when the check runs at least 5 minutes after the record's
        /// LastSyncDateTime. For example, a record synced at time t is handled on the first check
        /// after t + 5 min. If the file is already gone, the record is marked deleted all the same.
        /// </summary>
        private float CheckMediaForDelete() {
            // Unlike the other workers, it does not check the internet connection.
            var media = DatabaseManager.Instance.GetUndeletedMedia();
            if (media != null) {
                if (System.DateTime.Now > media.LastSyncDateTime.AddMinutes(5)) {
                    if (System.IO.File.Exists(media.MediaPath)) {
                        System.IO.File.Delete(media.MediaPath);
                        Debug.Log("[DeleteMedia]*Success*: " + media.MediaPath);
                    }

                    media.MediaDeletedDateTime = System.DateTime.Now;
                    DatabaseManager.Instance.UpdateData(media);
                    // Returns 5 after handling a record, and 60 when there is none or the record
                    // is not yet due.
                    return 5;
                }
            }

            return 60;
        }
        #endregion

        #region Struct
        /// <summary>
        /// In-flight key for an email. The lookups compare it by its two fields, not by reference.
        /// </summary>
        private class SessionEmail {
            public string SessionId;
            public string Email;
            public SessionEmail(string id, string email) {
                SessionId = id;
                Email = email;
            }
        }
        /// <summary>
        /// In-flight key for an SMS, compared by session and phone number in the same way.
        /// </summary>
        private class SessionSMS {
            public string SessionId;
            public string PhoneNumber;
            public SessionSMS(string id, string phoneNumber) {
                SessionId = id;
                PhoneNumber = phoneNumber;
            }
        }
        #endregion
    }
}
