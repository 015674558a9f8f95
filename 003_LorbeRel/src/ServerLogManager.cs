/*
 * Stores usage, media-play and click logs in the local database and sends them to a control panel
 * service. A second path serializes log objects with Json.NET and posts them to a local HTTP queue
 * endpoint. The first access to Instance schedules three background checks. When online, each
 * check takes one unsent record from the database, uploads it, and runs again sooner if it found
 * one. Upload callbacks write the result back into the record: success sets IsSync (and IsCreated
 * for usage logs), and every response stamps LastSyncDateTime. End-of-play updates look up the
 * record by media and session, so the start call has to come first.
 */
#region import

using System;
using System.Linq;
using LorbeRel.Database;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

#endregion

namespace LorbeRel
{
    public class ServerLogManager
    {
        /// <summary>
        /// Holds the single lazily created instance; it stays null until Instance is first read.
        /// </summary>
        protected static ServerLogManager _instance;

        public static ServerLogManager Instance
        {
            get
            {
                // Creation and Initialize happen together, so the reupload workers are scheduled
                // only once, by whichever caller reads Instance first.
                if( _instance == null )
                {
                    _instance = new ServerLogManager();
                    _instance.Initialize();
                }
                return _instance;
            }
        }

        public void Initialize()
        {
            // Runs once, when Instance is first used. All three reupload checks begin 30 s later.
            // Each check's return value decides when it runs next.
            ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(CheckUserUsageLogForReupload, 30f);
            ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(CheckEventPlayLogForReupload, 30f);
            ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(CheckMMLogForReupload, 30f);
        }

        /// <summary>
        /// Adds a usage log for the user's session and uploads it, then fills the session's MMLog
        /// from the same user. The MMLog is only saved locally and is marked IsSync up front; it is
        /// not sent through UploadMMLog here.
        /// </summary>
        public void UploadUserUsageLog(Model.MMUser user)
        {
            var log = DatabaseManager.Instance.AddUsageLog(user, ManagerBehaviour<UserMediaManager, IUserMediaManager>.Instance.GetAllUserMedias());
            UploadUserUsageLog(log);

            // Reuses the session's existing MMLog if one exists, otherwise starts a new one; the
            // type's bool conversion decides which.
            var mmLog = DatabaseManager.Instance.GetMMLog(user.SessionId);
            if( !mmLog )
                mmLog = new MMLog();

            mmLog.LogType = MMLog.LogTypes.UsageLog.ToString();
            mmLog.SessionId = user.SessionId;
            mmLog.IsSync = true;
            mmLog.CreatedDateTime = DateTime.Now;
            mmLog.Disclaimer1 = user.Disclaimer1;
            mmLog.Disclaimer2 = user.Disclaimer2;
            // A null email list counts as zero, so TotalEmail is never left unset.
            mmLog.TotalEmail = user.Emails == null ? 0 : user.Emails.Count;
            mmLog.UsageLogMedias = new System.Collections.Generic.List<UserLogMedia>();
            // Only the first user media feeds Content and PrintQuantity; with no media, both keep
            // their previous values while UsageLogMedias is still reset to an empty list.
            var media = ManagerBehaviour<UserMediaManager, IUserMediaManager>.Instance.GetAllUserMedias().FirstOrDefault();
            if( media != null )
            {
                mmLog.Content = media.EditedPath;
                mmLog.PrintQuantity = media.PrintedQuantity;
            }
            DatabaseManager.Instance.UpdateMMLog(mmLog);
        }

        /// <summary>
        /// Sends the log asynchronously. The database write happens inside the callback, after the
        /// request completes, not before this method returns.
        /// </summary>
        public void UploadUserUsageLog(Database.UserUsageLog log)
        {
            ControlPanelController.Instance.UploadUsageLog(log, response =>
                    {
                        if( response.IsSuccess )
                        {
                            log.IsCreated = true;
                            log.IsSync = true;
                            log.LastSyncDateTime = DateTime.Now;
                            DatabaseManager.Instance.UpdateData(log);
                        }
                        else
                        {
                            // On failure IsSync and IsCreated keep their old values; only the sync
                            // time is updated and saved.
                            log.LastSyncDateTime = DateTime.Now;
                            DatabaseManager.Instance.UpdateData(log);
                        }
                    });
        }
        /// <summary>
        /// Same outcome handling as UploadUserUsageLog: the changes are saved to the database, so
        /// the reupload check does not send a synced log again.
        /// </summary>
        public void UploadUserUsageLogPulsar(Database.UserUsageLog log)
        {
            ControlPanelController.Instance.UploadUsageLog(log, response =>
            {
                if (response.IsSuccess)
                {
                    log.IsCreated = true;
                    log.IsSync = true;
                    log.LastSyncDateTime = DateTime.Now;
                    DatabaseManager.Instance.UpdateData(log);
                }
                else
                {
                    log.LastSyncDateTime = DateTime.Now;
                    DatabaseManager.Instance.UpdateData(log);
                }
            });
        }

        /// <summary>
        /// Returns false both when no usage log exists for the session and when one exists but no
        /// upload has succeeded yet, since IsCreated is set only in the success callbacks.
        /// </summary>
        public bool UserUsageLogIsCreated(string sessionId)
        {
            Database.UserUsageLog log = DatabaseManager.Instance.GetUserUsageLog(sessionId);
            return log && log.IsCreated;
        }

        /// <summary>
        /// While offline, registers a callback that starts a fresh worker with zero delay once the
        /// connection returns. Online, the result is 5 when a log was sent and 120 when none was
        /// waiting. With three unsent logs, for example, they go out one per 5 s run, and the
        /// fourth run finds nothing and returns 120.
        /// </summary>
        private float CheckUserUsageLogForReupload()
        {
            if (!MagicMirror.InternetIsConnecting)
            {
                MagicMirror.RunWhenInternetIsConnected(() =>
                {
                    ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(CheckUserUsageLogForReupload, 0);    
                }, true);
                return 0;
            }

            var log = DatabaseManager.Instance.GetUnuploadUserUsageLog();
            if(log != null)
            {
                UploadUserUsageLog(log);
                return 5f;
            }

            return 120f;
        }

        /// <summary>
        /// A media or session id equal to the empty Guid string
        /// ("00000000-0000-0000-0000-000000000000") is ignored, so no play log or MMLog is created
        /// for it.
        /// </summary>
        public void UpdateEventStartPlayLog(string mediaId, string sessionId, DateTime startTime)
        {
            if(mediaId == Guid.Empty.ToString() || sessionId == Guid.Empty.ToString())
                return;
            
            DatabaseManager.Instance.AddEventPlayLog(mediaId, sessionId, startTime, false);
            // A new MMLog is built for every start call and stored already flagged as synced.
            var mmLog = new MMLog()
            {
                LogType = MMLog.LogTypes.MediaPlayLog.ToString(),
                MediaId = mediaId,
                SessionId = sessionId,
                StartTime = startTime,
                IsSync = true,
                CreatedDateTime = DateTime.Now
            };
            DatabaseManager.Instance.UpdateMMLog(mmLog);
        }

        /// <summary>
        /// If no play log matches, the end time is not saved, and UploadEventPlayLog receives a
        /// null-like log and returns at its own guard. The session's MMLog still gets the end time
        /// if it exists.
        /// </summary>
        public void UpdateEventEndPlayLog(string mediaId, string sessionId, DateTime EndTime, bool RequireUpload = true)
        {
            var log = DatabaseManager.Instance.GetEventPlayLog(mediaId, sessionId);
            if(log)
            {
                log.EndTime = EndTime;
                DatabaseManager.Instance.UpdateData(log);
            }

            if(RequireUpload)
            {
                UploadEventPlayLog(log);
            }

            var mmLog = DatabaseManager.Instance.GetMMLog(sessionId);
            if(mmLog)
            {
                mmLog.EndTime = EndTime;
                DatabaseManager.Instance.UpdateMMLog(mmLog);
            }
        }

        public void UploadEventPlayLog(Database.EventPlayLog log)
        {
            if(!log)
                return;

            ControlPanelController.Instance.UploadEventPlayLog(log, response =>
                    {
                        if( response.IsSuccess )
                        {
                            log.IsSync = true;
                            log.LastSyncDateTime = DateTime.Now;
                            DatabaseManager.Instance.UpdateData(log);
                        }
                        else
                        {
                            log.LastSyncDateTime = DateTime.Now;
                            DatabaseManager.Instance.UpdateData(log);
                        }
                    });
        }

        /// <summary>
        /// Follows the same offline and rescheduling pattern as the usage-log check: 5 after a
        /// send, 120 when nothing is pending.
        /// </summary>
        private float CheckEventPlayLogForReupload()
        {
            if (!MagicMirror.InternetIsConnecting)
            {
                MagicMirror.RunWhenInternetIsConnected(() =>
                {
                    ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(CheckEventPlayLogForReupload, 0);
                }, true);
                return 0;
            }

            var log = DatabaseManager.Instance.GetUnsendEventPlayLog(0d);
            if(log != null)
            {
                UploadEventPlayLog(log);
                return 5f;
            }

            return 120f;
        }

        /// <summary>
        /// The click log is created in the database first and then uploaded, so a failed upload
        /// still leaves a stored record.
        /// </summary>
        public void CreateClickLog(MMLog.ActionNames actionName, string content)
        {
            var log = new MMLog()
            {
                LogType = MMLog.LogTypes.ClickLog.ToString(),
                ActionName = actionName.ToString(),
                Content = content
            };
            DatabaseManager.Instance.CreateMMLog(log);
            UploadMMLog(log);
        }
        /// <summary>
        /// Builds an action log that carries the current media, playlist and schedule ids. The
        /// null-conditional reads leave an id null when that data is not loaded. The creation time
        /// is local time formatted as yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public void CreatePulsarClickLog(Database.DBModelBase.Categories categoryname, string content)
        {
            ActionLogPulsar RqContent = new ActionLogPulsar()
            {
                Content = content,
            };
            var mmLog = new MainDataActionLog()
            {
                Id = Guid.NewGuid(),
                Category = categoryname.ToString(),
                MediaId = MagicMirror.Main.DataManager.MediaData?.Id,
                PlaylistId = MagicMirror.Main.DataManager.PlaylistData?.Id,
                PlaylistScheduleId = MagicMirror.Main.DataManager.PlaylistScheduleData?.Id,
                CreatedDataTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                Data = RqContent,
            };
            // Every Pulsar payload uses the same envelope: a fixed key "mm-log" and the log object
            // as data.
            var body = new
            {
                key = "mm-log",
                data = mmLog
            };
            //rq to Pulsar
            string postData = JsonConvert.SerializeObject(body);

            Debug.LogError(postData);
            Post(postData);
        }
        /// <summary>
        /// Unlike UploadUserUsageLog, the filled MMLog is neither saved nor flagged IsSync here; it
        /// is only serialized inside the envelope and posted.
        /// </summary>
        public void CreatePulsarUsageLog(LorbeRel.Model.MMUser user)
        {
            var log = DatabaseManager.Instance.AddUsageLog(user, ManagerBehaviour<UserMediaManager, IUserMediaManager>.Instance.GetAllUserMedias());
            UploadUserUsageLogPulsar(log);

            var mmLog = DatabaseManager.Instance.GetMMLog(user.SessionId);
            if (!mmLog)
                mmLog = new MMLog();

            mmLog.LogType = MMLog.LogTypes.UsageLog.ToString();
            mmLog.SessionId = user.SessionId;
            mmLog.CreatedDateTime = DateTime.Now;
            mmLog.Disclaimer1 = user.Disclaimer1;
            mmLog.Disclaimer2 = user.Disclaimer2;
            mmLog.TotalEmail = user.Emails == null ? 0 : user.Emails.Count;
            mmLog.UsageLogMedias = new System.Collections.Generic.List<UserLogMedia>();
            var media = ManagerBehaviour<UserMediaManager, IUserMediaManager>.Instance.GetAllUserMedias().FirstOrDefault();
            if (media != null)
            {
                mmLog.Content = media.EditedPath;
                mmLog.PrintQuantity = media.PrintedQuantity;
            }
            var body = new
            {
                key = "mm-log",
                data = mmLog
            };
            //rq to Pulsar
            string postData = JsonConvert.SerializeObject(body);
            Post(postData);
        }
        /// <summary>
        /// Same empty-Guid guard as UpdateEventStartPlayLog. The event time comes from the caller,
        /// while CreatedDataTime is the current local time.
        /// </summary>
        public void UpdateEventPlayLogPulsar(string mediaId, string sessionId, DateTime Time, Database.DBModelBase.Categories categoryname)
        {
            if (mediaId == Guid.Empty.ToString() || sessionId == Guid.Empty.ToString())
                return;
            EvenPlayTrackPulsar RqContent = new EvenPlayTrackPulsar()
            {
                EventTime = Time
            };
            var mmLog = new MainDataEventPlaytrack()
            {
                Id = Guid.NewGuid(),
                Category = categoryname.ToString(),
                MediaId = MagicMirror.Main.DataManager.MediaData?.Id,
                PlaylistId = MagicMirror.Main.DataManager.PlaylistData?.Id,
                PlaylistScheduleId = MagicMirror.Main.DataManager.PlaylistScheduleData?.Id,
                CreatedDataTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                Data = RqContent
            };
            var body = new
            {
                key = "mm-log",
                data = mmLog
            };
            //rq to Pulsar
            string postData = JsonConvert.SerializeObject(body);

            Debug.LogError(postData);
            Post(postData);
        }
        /// <summary>
        /// Posts the JSON with an application/json content type to a fixed local address and does
        /// not wait for or inspect the response. Exceptions thrown while the request is being set
        /// up are caught and dropped, so callers get no sign of failure.
        /// </summary>
        public void Post(string bodyJsonString)
        {
            string uri = "http://127.0.0.1:8081/queueRabbitMQ";

            using (System.Net.WebClient client = new System.Net.WebClient())
                try
                {
                    client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                    client.UploadStringAsync(new Uri(uri), "POST", bodyJsonString);
                }
                catch (Exception)
                {
                    return;
                }
        }
        /// <summary>
        /// Mirrors the other upload methods: IsSync is set only on success, and LastSyncDateTime is
        /// stamped and saved on every response.
        /// </summary>
        public void UploadMMLog(MMLog mmLog)
        {
            if(!mmLog)
                return;

            ControlPanelController.Instance.UploadMMLog(mmLog, response =>
                    {
                        if( response.IsSuccess )
                        {
                            mmLog.IsSync = true;
                            mmLog.LastSyncDateTime = DateTime.Now;
                            DatabaseManager.Instance.UpdateData(mmLog);
                        }
                        else
                        {
                            mmLog.LastSyncDateTime = DateTime.Now;
                            DatabaseManager.Instance.UpdateData(mmLog);
                        }
                    });
        }

        /// <summary>
        /// Same pattern as the other checks, but after a send it waits 10 rather than 5 before the
        /// next run; it waits 120 when nothing is found.
        /// </summary>
        private float CheckMMLogForReupload()
        {
            if (!MagicMirror.InternetIsConnecting)
            {
                MagicMirror.RunWhenInternetIsConnected(() =>
                {
                    ManagerBehaviour<WorkerManager>.Instance.StartWorkerWithDynamicDelay(CheckMMLogForReupload, 0);
                }, true);
                return 0;
            }

            var log = DatabaseManager.Instance.GetUnuploadMMLogForReupload();
            if (log != null)
            {
                UploadMMLog(log);
                return 10f;
            }

            return 120f;
        }
    }
}
