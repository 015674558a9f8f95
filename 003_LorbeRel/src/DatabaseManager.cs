/*
 * Keeps the app's local SQLite store behind one MonoBehaviour singleton. It opens the database
 * file, creates a table for each model class marked as a table, and offers add, find, update and
 * delete helpers for usage logs, media log rows, email and SMS send logs, media uploads, event
 * play logs and MMLog rows. Every query goes through the DBConnection property, which opens the
 * connection on first use, so callers never open it themselves. Most "unsent" queries return one
 * row that is not synced and whose last sync attempt is unset or older than a delay, so a caller
 * can retry rows one at a time. General usage logs are pushed to a server from here with a
 * blocking HTTP POST, after which the sent rows are flagged as synced.
 */
using UnityEngine;
using SQLite4Unity3d;
using System.IO;
using System.Linq;
using System;
using System.Collections.Generic;
using LorbeRel;
using LorbeRel.Model;
using LorbeRel.Database;
using System.Reflection;
using System.Net;
using System.Text;
using System.Linq.Expressions;
using Newtonsoft.Json;

public class DatabaseManager : MonoBehaviour, IDatabaseManager
{
    #region Public Static Var
    /// <summary>
    /// Lazy singleton access: when no instance is set yet, a new GameObject carrying this component
    /// is made through GameObjectTool and kept across scene loads with DontDestroyOnLoad. Awake
    /// also assigns the field, so an instance placed in a scene is picked up as well.
    /// </summary>
    public static DatabaseManager Instance
    {
        get
        {
            if (DatabaseManager.instance == null)
            {
                DatabaseManager.instance = GameObjectTool.CreateWithComponent<DatabaseManager>();
                DontDestroyOnLoad(DatabaseManager.instance.gameObject);
            }
            return DatabaseManager.instance;
        }
    }
    #endregion

    #region Private Static Var
    private const string DATABASE_NAME = "MainDatabase.db";

    /// <summary>
    /// Equal to default(DateTime); the event play log queries use it to tell whether StartTime and
    /// EndTime were ever set.
    /// </summary>
    private static readonly DateTime NULL_DATETIME = new DateTime();


    private static DatabaseManager instance;
    #endregion

    #region Private Var
    /// <summary>
    /// Backing field for DBConnection. It is assigned only in BeginConnection and is never set back
    /// to null, not even after CloseConnection.
    /// </summary>
    private SQLiteConnection _dbConnection;

    /// <summary>
    /// Every query in this class reads the connection through this getter, so the first query opens
    /// the database if Awake has not done so yet.
    /// </summary>
    private SQLiteConnection DBConnection
    {
        get
        {
            if (this._dbConnection == null)
                this.BeginConnection();
            return this._dbConnection;
        }
    }
    #endregion

    private void Awake()
    {
        DatabaseManager.instance = this;
        // Opens the connection and creates any missing tables before other scripts run queries
        // through this component.
        BeginConnection();
    }


    #region Override 
    private void OnApplicationQuit()
    {
        // Closes the connection when the app quits; since the field stays set, DBConnection will
        // not reopen it afterwards.
        this.CloseConnection();
    }
    #endregion

    #region Public Func
    /// <summary>
    /// Use to init the database connection. Only use when need to re-init the connection.
    /// </summary>
    private void BeginConnection()
    {
        // The file path is the application's DatabasePath and the file name joined by "/", so a
        // DatabasePath of "/data" gives "/data/MainDatabase.db".
        string databaseLocalPath = string.Format("{0}/{1}", MMApplication.Instance.DatabasePath, DATABASE_NAME);

        // The database is opened read-write and created if the file is missing. The false third
        // argument makes sqlite-net store DateTime values as text rather than ticks, which the
        // text date comparison in PushGeneralUsageLogToServer depends on.
        this._dbConnection = new SQLiteConnection(databaseLocalPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);
        // Scans every class in DBModelBase's assembly that shares its namespace, and creates a
        // table only for classes marked with TableAttribute. This step must come after the field
        // is assigned, because it reads DBConnection, which would otherwise call BeginConnection
        // again.
        foreach (Type item in typeof(DBModelBase).Assembly.GetTypes().Where(t => t.IsClass && t.Namespace == typeof(DBModelBase).Namespace))
        {
            var customAttributesArray = item.GetCustomAttributes(typeof(TableAttribute), false);
            if (customAttributesArray.FirstOrDefault() is TableAttribute tableAttribute)
                this.DBConnection.CreateTable(item);
        }
    }

    /// <summary>
    /// Use to close the database connection. Only use when the application is ending.
    /// </summary>
    private void CloseConnection()
    {
        if (this._dbConnection != null)
        {
            this._dbConnection.Close();
            this._dbConnection.Dispose();
        }
    }
    #endregion

    #region Implementation IDatabaseManager
    /// <summary>
    /// UpdateData and DeleteData pass the row straight to sqlite-net, which finds the stored row by
    /// the model's primary key.
    /// </summary>
    public void UpdateData(DBModelBase data)
    {
        this.DBConnection.Update(data);
    }

    public void DeleteData(DBModelBase data)
    {
        this.DBConnection.Delete(data);
    }
    #endregion 

    #region Private Class
    /// <summary>
    /// Exception view model
    /// </summary>
    private class ExceptionVM
    {
        /// <summary>
        /// Exception message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Exception detail
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// Exception extra information
        /// </summary>
        public string ExtraInformation { get; set; }

        /// <summary>
        /// Pull status if Received
        /// </summary>
        public string PullFromServer { get; set; }
    }
    #endregion

    #region IDatabaseManager Implementation

    #region UserUsageLog
    /// <summary>
    /// InsertOrReplace writes the row by primary key, so a log that carries a stored row's Id
    /// overwrites that row instead of adding a new one.
    /// </summary>
    public void AddUsageLog(UserUsageLog userUsageLog)
    {
        this.DBConnection.InsertOrReplace(userUsageLog);
    }

    /// <summary>
    /// Builds and stores the session's UserUsageLog (replacing any stored one) and inserts new
    /// media rows. Id and creation fields come from any stored log for the same session. Example:
    /// Emails ["a@x","b@x"] gives "a@x;b@x" and a TotalEmail of 2, while null gives "" and 0.
    /// </summary>
    public UserUsageLog AddUsageLog(MMUser user, List<UserMedia> UserMedias)
    {
        var existingUsageLog = GetUserUsageLog(user.SessionId);
        UserUsageLog usageLog = new UserUsageLog();
        // Copying the stored Id and creation fields makes the later InsertOrReplace overwrite the
        // session's existing row and keep its original creation time.
        if (existingUsageLog)
        {
            usageLog.Id = existingUsageLog.Id;
            usageLog.IsCreated = existingUsageLog.IsCreated;
            usageLog.DatetimeCreated = existingUsageLog.DatetimeCreated;
            usageLog.CreatedDateTime = existingUsageLog.CreatedDateTime;
        }
        usageLog.Disclaimer1 = user.Disclaimer1;
        usageLog.DIsclaimer2 = user.Disclaimer2;
        usageLog.EmailAddress = user.Emails == null || user.Emails.Count == 0 ? "" : string.Join(";", user.Emails);
        usageLog.TotalEmail = user.Emails == null ? 0 : user.Emails.Count;
        usageLog.CustomerIdentifier = user.SessionId;
        // The custom data is kept as a JSON string made with Unity's JsonUtility.
        usageLog.LogData = JsonUtility.ToJson(user.CustomData);
        usageLog.UsageLogMedias = new List<UserLogMedia>();
        // The UserMedias list must not be null. Each media is named by the file name of its edited
        // path and is inserted only when no row with that session and name exists. It is still
        // added to the returned list either way.
        foreach (UserMedia media in UserMedias)
        {
            var logMedia = new UserLogMedia
            {
                SessionId = user.SessionId,
                Name = QuickMethods.FileName(media.EditedPath),
                PrintQuantity = media.PrintedQuantity
            };
            if (!ContainUserMediaLog(logMedia.SessionId, logMedia.Name))
                AddUserLogMedia(logMedia);
            usageLog.UsageLogMedias.Add(logMedia);
        }
        // The media rows are already inserted above; this call writes only the usage log row
        // itself.
        AddUsageLog(usageLog);
        return usageLog;
    }

    public UserUsageLog GetUserUsageLog(string sessionId)
    {
        // Finds the first log for the session, or null when none exists, and then attaches every
        // media row stored under that session.
        UserUsageLog usageLog = this.DBConnection.Find<UserUsageLog>(log => log.CustomerIdentifier == sessionId);
        if (usageLog)
        {
            usageLog.UsageLogMedias = GetUserMediaLogs(usageLog.CustomerIdentifier);
        }
        return usageLog;
    }

    public bool IsExistUserUsageLog(string sessionId)
    {
        return this.DBConnection.Find<UserUsageLog>(log => log.CustomerIdentifier == sessionId) != null;
    }

    public UserUsageLog GetUnuploadUserUsageLog()
    {
        // Returns one unsynced log, if any, together with its media rows, with no delay between
        // retries.
        var usageLog = this.DBConnection.Find<UserUsageLog>(log => log.IsSync == false);
        if (usageLog)
        {
            usageLog.UsageLogMedias = GetUserMediaLogs(usageLog.CustomerIdentifier);
        }
        return usageLog;
    }
    #endregion

    #region UserUsageLog Under Delay Minute
    public UserUsageLog GetUnuploadUserUsageLog(double delayMinute)
    {
        // Math.Abs makes a negative delay act like a positive one. Example: with a delay of 5 at
        // 12:00 the cutoff is 11:55, so the query matches unsynced logs that were never tried or
        // were last tried before 11:55.
        var targetDateTime = DateTime.Now.AddMinutes(-Math.Abs(delayMinute));
        UserUsageLog usageLog = this.DBConnection.Find<UserUsageLog>(log => log.IsSync == false &&
        (log.LastSyncDateTime == default(DateTime) || log.LastSyncDateTime < targetDateTime));
        if (usageLog)
        {
            usageLog.UsageLogMedias = GetUserMediaLogs(usageLog.CustomerIdentifier);
        }
        return usageLog;
    }

    #endregion

    #region UserLogMedia
    public void AddUserLogMedia(UserLogMedia userLogMedia)
    {
        // The stored row is found by the same SessionId that it then copies, so the Insert below
        // always adds a new row under that SessionId.
        var existingMedia = this.GetUserMediaLog(userLogMedia.SessionId);
        if (existingMedia != null)
            userLogMedia.SessionId = existingMedia.SessionId;
        this.DBConnection.Insert(userLogMedia);
    }

    public UserLogMedia GetUserMediaLog(string sessionId)
    {
        return this.DBConnection.Find<UserLogMedia>(log => log.SessionId == sessionId);
    }

    public List<UserLogMedia> GetUserMediaLogs(string sessionId)
    {
        // Never returns null; when nothing matches, an empty list is returned, so callers can
        // iterate over the result directly.
        return this.DBConnection.FindAll<UserLogMedia>(log => log.SessionId == sessionId) ?? new List<UserLogMedia>();
    }

    public UserLogMedia GetUserMediaLog(string sessionId, string fileName)
    {
        return this.DBConnection.Find<UserLogMedia>(log => log.SessionId == sessionId && log.Name == fileName);
    }

    /// <summary>
    /// AddUsageLog calls this before inserting a media row, so a session keeps one row per file
    /// name.
    /// </summary>
    public bool ContainUserMediaLog(string sessionId, string fileName)
    {
        return this.DBConnection.Find<UserLogMedia>(log =>
                    log.SessionId == sessionId && log.Name == fileName) != null;
    }

    #endregion

    #region GeneralUsageLog
    /// <summary>
    /// Create general usage log record.
    /// </summary>
    /// <param name="usageLog">General usage log record need to add.</param>
    public void CreateGeneralUsageLog(GeneralUsageLog usageLog)
    {
        //If was generate without mediaId/playlistId/schedulePlaylistId just assign default Guid.

        Guid emptyGuid = new Guid();
        // Every Guid's default text form is 36 characters long. This length is the only check
        // applied to the four ids before the row is stored.
        int emptyGuidLength = emptyGuid.ToString().Length;

        // The device id always comes from the current device, replacing any value the caller set.
        usageLog.DeviceId = DorvaRoInterop.Instance.Device.Id;

        // When the device id equals the empty Guid's text, the media, playlist and schedule ids
        // take that same text, so the fallbacks below do not replace them.
        if (usageLog.DeviceId == emptyGuid.ToString())
        {
            usageLog.MediaId = usageLog.DeviceId;
            usageLog.PlaylistId = usageLog.DeviceId;
            usageLog.PlaylistScheduleId = usageLog.DeviceId;
        }

        // Ids still missing fall back to the ids of the media, playlist and schedule data
        // currently held by the DataManager.
        if (usageLog.MediaId == null || usageLog.MediaId == "")
            usageLog.MediaId = LorbeRel.MagicMirror.Main.DataManager.MediaData.Id;
        if (usageLog.PlaylistId == null || usageLog.PlaylistId == "")
            usageLog.PlaylistId = LorbeRel.MagicMirror.Main.DataManager.PlaylistData.Id;
        if (usageLog.PlaylistScheduleId == null || usageLog.PlaylistScheduleId == "")
            usageLog.PlaylistScheduleId = LorbeRel.MagicMirror.Main.DataManager.PlaylistScheduleData.Id;
        if (usageLog.Details == null)
            usageLog.Details = "";

        // Every new record starts unsynced and is stamped with the local time, which
        // GetNoSyncGeneralUsageLog sorts by and the push uses as its cutoff.
        usageLog.IsSync = false;
        usageLog.CreatedDateTime = DateTime.Now;

        // The row is inserted only when all four ids have the 36-character Guid length. Otherwise
        // the log is dropped without any error; for example, a MediaId of "abc" means nothing is
        // stored.
        if (usageLog.MediaId.Length == emptyGuidLength && usageLog.DeviceId.Length == emptyGuidLength &&
            usageLog.PlaylistId.Length == emptyGuidLength && usageLog.PlaylistScheduleId.Length == emptyGuidLength)
        {
            this.DBConnection.Insert(usageLog);
        }
    }

    /// <summary>
    /// Get general usage log records that not sync to server yet.
    /// </summary>
    /// <returns></returns>
    private List<Dictionary<string, object>> GetNoSyncGeneralUsageLog()
    {
        Guid emptyGuid = new Guid();
        int emptyGuidLength = emptyGuid.ToString().Length;

        // Ascending order puts the newest record last, and the push relies on that to pick its
        // sync cutoff.
        string sqlCommand = "SELECT * FROM GeneralUsageLog WHERE IsSync = 0 ORDER BY CreatedDateTime ASC";

        SQLiteCommand command = DBConnection.CreateCommand(sqlCommand);

        List<Dictionary<string, object>> usageLogs = new List<Dictionary<string, object>>();

        foreach (var usageLog in command.ExecuteQuery<GeneralUsageLog>())
        {
            // Applies the same four-id length rule as CreateGeneralUsageLog, so only rows that
            // pass it are sent.
            if (usageLog.MediaId.Length == emptyGuidLength && usageLog.DeviceId.Length == emptyGuidLength &&
                usageLog.PlaylistId.Length == emptyGuidLength && usageLog.PlaylistScheduleId.Length == emptyGuidLength)
            {
                // Each row becomes a plain dictionary that Json.NET serializes into the request
                // body.
                Dictionary<string, object> item = new Dictionary<string, object>
                {
                    { "Id",  usageLog.Id },
                    { "Type",  usageLog.Type },
                    { "Content",  usageLog.Content },
                    { "Details",  usageLog.Details },
                    { "DeviceId",  usageLog.DeviceId },
                    { "MediaId",  usageLog.MediaId },
                    { "PlaylistId",  usageLog.PlaylistId },
                    { "PlaylistScheduleId",  usageLog.PlaylistScheduleId },
                    { "CreatedDateTime",  usageLog.CreatedDateTime }
                };

                usageLogs.Add(item);
            }
        }

        return usageLogs;
    }

    /// <summary>
    /// Try push the general usage log records to server.
    /// Returns false when nothing was sent or the local update fails.
    /// 
    /// **This function was using WebClient UplaodString, will blocking main thread.**
    /// </summary>
    /// <returns></returns>
    public bool PushGeneralUsageLogToServer()
    {
        // Reads the unsynced rows first; when there are none, nothing is sent and the method
        // returns false.
        var usageLogs = GetNoSyncGeneralUsageLog();
        var exceptionVM = new ExceptionVM();

        if (usageLogs.Count > 0)
        {
            using (var client = new WebClient())
            {
                string url = "http://usage-sync.example/api/action/pushgeneralusagelog";

                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Encoding = Encoding.UTF8;

                string data = JsonConvert.SerializeObject(usageLogs).ToString();

                // UploadString blocks until the server replies. Network and parsing errors from
                // this call and the deserialization below are not caught here and reach the
                // caller.
                var response = client.UploadString(new Uri(url), "POST", data);

                exceptionVM = JsonConvert.DeserializeObject<ExceptionVM>(response);

                // Rows are marked as synced only when the server's Message is "received", compared
                // without regard to letter case; any other reply returns false and leaves the rows
                // unsynced.
                if (exceptionVM.Message.ToLower() == "received")
                {
                    try
                    {
                        if (DBConnection == null)
                            Debug.Log("Connection is nUll 2");

                        //Lastest createdDateTime in list.
                        string updateToTargetDateTime = Convert.ToDateTime(usageLogs[usageLogs.Count - 1]["CreatedDateTime"])
                        .ToString("yyyy-MM-dd HH:mm:ss");

                        // Flags every unsynced row created at or before that cutoff, compared
                        // against the stored date text.
                        string sqlCommand = "UPDATE GeneralUsageLog SET IsSync = 1 WHERE IsSync = 0 AND CreatedDateTime <= ?";

                        // The cutoff is bound as a query parameter. Any failure in this local
                        // update makes the method return false, while the server has already
                        // accepted the data.
                        DBConnection.CreateCommand(sqlCommand, updateToTargetDateTime).ExecuteNonQuery();

                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
        }

        return false;
    }
    #endregion

    #region EmailSendLog

    public void AddEmailSendLog(EmailSendLog emailSendLog, bool forceReplaceWhenExist = false)
    {
        // With the flag set, the row is written by primary key, replacing a stored row that has
        // the same Id.
        if (forceReplaceWhenExist)
        {
            this.DBConnection.InsertOrReplace(emailSendLog);
            return;
        }

        // Without the replace flag a stored row for the pair is kept as it is; the given log
        // takes its Id.
        var existingSendLog = this.GetEmailSendLog(emailSendLog.SessionId, emailSendLog.Email);
        if (existingSendLog != null)
            emailSendLog.Id = existingSendLog.Id;
        else
            this.DBConnection.Insert(emailSendLog);
    }

    /// <summary>
    /// An existing log for the same session and email is returned unchanged, so the flag only
    /// matters for a newly built log.
    /// </summary>
    public EmailSendLog AddEmailSendLog(string sessionId, string email, bool forceReplaceWhenExist = false)
    {
        var existingSendLog = this.GetEmailSendLog(sessionId, email);
        if (existingSendLog != null)
            return existingSendLog;

        var newSendLog = new EmailSendLog
        {
            SessionId = sessionId,
            Email = email
        };
        this.AddEmailSendLog(newSendLog, forceReplaceWhenExist);
        return newSendLog;
    }

    public EmailSendLog GetUnsendEmail()
    {
        // With int.MaxValue the error count never excludes a row, and a delay of 0 makes the
        // cutoff the current time, so any unsynced row qualifies.
        return this.GetUnsendEmail(int.MaxValue, 0);
    }

    /// <summary>
    /// A double argument binds to this overload, which stops returning rows after 100 errors. An
    /// int argument such as 5 instead binds to the overload below and is read as maxErrorCount.
    /// </summary>
    public EmailSendLog GetUnsendEmail(double delayMinute)
    {
        return this.GetUnsendEmail(100, delayMinute);
    }

    /// <summary>
    /// Returns the first unsynced log with fewer than maxErrorCount errors that was never tried or
    /// was last tried before now minus the delay. For example, maxErrorCount 3 skips a log with
    /// ErrorCount 3.
    /// </summary>
    public EmailSendLog GetUnsendEmail(int maxErrorCount, double delayMinute = 0)
    {
        var targetDateTime = DateTime.Now.AddMinutes(-Math.Abs(delayMinute));
        return this.DBConnection.Find<EmailSendLog>(log => log.IsSync == false &&
        log.ErrorCount < maxErrorCount &&
        (log.LastSyncDateTime == default(DateTime) || log.LastSyncDateTime < targetDateTime));
    }

    public List<EmailSendLog> GetUnsendEmails()
    {
        // Lists all unsynced logs, with no limit on error count or retry delay.
        return this.DBConnection.FindAll<EmailSendLog>(log => log.IsSync == false);
    }

    public EmailSendLog GetEmailSendLog(string sessionId, string email)
    {
        return this.DBConnection.Find<EmailSendLog>(log => log.SessionId == sessionId && log.Email == email);
    }

    public void UpdateEmailSendLog(EmailSendLog emailSendLog)
    {
        this.DBConnection.Update(emailSendLog);
    }

    public void DeleteEmailSendLog(EmailSendLog emailSendLog)
    {
        this.DBConnection.Delete(emailSendLog);
    }
    #endregion

    #region SMSSendLog

    /// <summary>
    /// Follows the same rules as AddEmailSendLog, with the phone number taking the place of the
    /// email.
    /// </summary>
    public void AddSMSSendLog(SMSSendLog smsSendLog, bool forceReplaceWhenExist = false)
    {
        if (forceReplaceWhenExist)
        {
            this.DBConnection.InsertOrReplace(smsSendLog);
            return;
        }

        // Without the replace flag a stored row for the pair is kept as it is; the given log
        // takes its Id.
        var existingSendLog = this.GetSMSSendLog(smsSendLog.SessionId, smsSendLog.PhoneNumber);
        if (existingSendLog != null)
            smsSendLog.Id = existingSendLog.Id;
        else
            this.DBConnection.Insert(smsSendLog);
    }

    /// <summary>
    /// An existing log for the same session and phone number is returned unchanged.
    /// </summary>
    public SMSSendLog AddSMSSendLog(string sessionId, string phoneNumber, bool forceReplaceWhenExist = false)
    {
        var existingSendLog = this.GetSMSSendLog(sessionId, phoneNumber);
        if (existingSendLog != null)
            return existingSendLog;

        var newSendLog = new SMSSendLog
        {
            SessionId = sessionId,
            PhoneNumber = phoneNumber
        };
        this.AddSMSSendLog(newSendLog, forceReplaceWhenExist);
        return newSendLog;
    }

    public SMSSendLog GetUnsendSMS()
    {
        // The int argument selects the maxErrorCount overload, so the delay is 0 and any unsynced
        // row qualifies.
        return this.GetUnsendSMS(int.MaxValue);
    }

    /// <summary>
    /// A double argument binds here and caps the error count at 100; an int argument binds to the
    /// overload below as maxErrorCount.
    /// </summary>
    public SMSSendLog GetUnsendSMS(double delayMinute)
    {
        return this.GetUnsendSMS(100, delayMinute);
    }

    public SMSSendLog GetUnsendSMS(int maxErrorCount, double delayMinute = 0)
    {
        // Uses the same cutoff as GetUnsendEmail; for example, a delay of -10 at 09:30 gives
        // 09:20.
        var targetDateTime = DateTime.Now.AddMinutes(-Math.Abs(delayMinute));
        return this.DBConnection.Find<SMSSendLog>(log => log.IsSync == false &&
        log.ErrorCount < maxErrorCount &&
        (log.LastSyncDateTime == default(DateTime) || log.LastSyncDateTime < targetDateTime));
    }

    public List<SMSSendLog> GetUnsendSMSs()
    {
        return this.DBConnection.FindAll<SMSSendLog>(log => log.IsSync == false);
    }

    public SMSSendLog GetSMSSendLog(string sessionId, string phoneNumber)
    {
        return this.DBConnection.Find<SMSSendLog>(log => log.SessionId == sessionId && log.PhoneNumber == phoneNumber);
    }

    public void UpdateSMSSendLog(SMSSendLog smsSendLog)
    {
        this.DBConnection.Update(smsSendLog);
    }

    public void DeleteSMSSendLog(SMSSendLog smsSendLog)
    {
        this.DBConnection.Delete(smsSendLog);
    }
    #endregion

    #region MediaUpload

    public void AddMediaUpload(MediaUpload mediaUpload, bool forceReplaceWhenExist = false)
    {
        if (forceReplaceWhenExist)
        {
            this.DBConnection.InsertOrReplace(mediaUpload);
            return;
        }

        // Uploads are matched on MediaPath alone, not on session. Without the replace flag a
        // stored row for the path is kept as it is; the given upload takes its Id.
        var existingMediaUpload = this.GetMediaUpload(mediaUpload.MediaPath);
        if (existingMediaUpload != null)
            mediaUpload.Id = existingMediaUpload.Id;
        else
            this.DBConnection.Insert(mediaUpload);
    }

    /// <summary>
    /// Looks up an existing upload by the file path only. A stored row for the path is returned
    /// even if it belongs to another session.
    /// </summary>
    public MediaUpload AddMediaUpload(string sessionId, string mediaFilePath, bool isPrivacy = false, bool forceReplaceWhenExist = false)
    {
        var existingMediaUpload = this.GetMediaUpload(mediaFilePath);
        if (existingMediaUpload != null)
            return existingMediaUpload;

        var newMediaUpload = new MediaUpload
        {
            SessionId = sessionId,
            MediaPath = mediaFilePath,
            IsPrivacy = isPrivacy
        };
        this.AddMediaUpload(newMediaUpload, forceReplaceWhenExist);
        return newMediaUpload;
    }

    public void SetMediaUploadToSync(string mediaPath)
    {
        // A row for mediaPath must already exist, since the flag is set on the row found here
        // before it is updated.
        MediaUpload uploadData = GetMediaUpload(mediaPath);
        uploadData.IsSync = true;
        UpdateMediaUpload(uploadData);
    }

    public bool IsExistMediaUpload(string mediaPath)
    {
        return this.DBConnection.Find<MediaUpload>(media =>
                    media.MediaPath == mediaPath) != null;
    }

    public MediaUpload GetUnuploadedMedia()
    {
        return this.DBConnection.Find<MediaUpload>(media => media.IsSync == false);
    }

    /// <summary>
    /// Returns one unsynced upload that was never tried or was last tried before the delay cutoff;
    /// the delay sign is ignored.
    /// </summary>
    public MediaUpload GetUnuploadedMedia(double delayMinute)
    {
        var targetDateTime = DateTime.Now.AddMinutes(-Math.Abs(delayMinute));
        return this.DBConnection.Find<MediaUpload>(media => media.IsSync == false &&
        (media.LastSyncDateTime == default(DateTime) || media.LastSyncDateTime < targetDateTime));
    }

    public List<MediaUpload> GetUnuploadedMedias()
    {
        return this.DBConnection.FindAll<MediaUpload>(media => media.IsSync == false);
    }

    public MediaUpload GetMediaUpload(string mediaPath)
    {
        return this.DBConnection.Find<MediaUpload>(media =>
                    media.MediaPath == mediaPath);
    }

    public List<MediaUpload> GetMediasUploadBySessionId(string sessionId)
    {
        return this.DBConnection.FindAll<MediaUpload>(media =>
                    media.SessionId == sessionId);
    }

    /// <summary>
    /// Returns only the first upload for the session; GetMediasUploadBySessionId returns all of
    /// them.
    /// </summary>
    public MediaUpload GetMediaUploadBySessionId(string sessionId)
    {
        return this.DBConnection.Find<MediaUpload>(media =>
                    media.SessionId == sessionId);
    }


    public void UpdateMediaUpload(MediaUpload mediaUpload)
    {
        this.DBConnection.Update(mediaUpload);
    }

    public void DeleteMediaUpload(MediaUpload mediaUpload)
    {
        this.DBConnection.Delete(mediaUpload);
    }

    /// <summary>
    /// Uploaded privacy media whose deletion time has not been set yet.
    /// </summary>
    public MediaUpload GetUndeletedMedia()
    {
        return this.DBConnection.Find<MediaUpload>(media => media.IsPrivacy && media.IsSync &&
            media.MediaDeletedDateTime == default(DateTime));
    }

    #endregion

    #region EventPlayLog

    /// <summary>
    /// Insert if SessionId is unique and not existing in DB.
    /// Update if SessionId is unique and existing in DB.
    /// </summary>
    /// <param name="eventPlayLog"></param>
    /// <param name="forceReplaceWhenExist"></param>
    public void AddEventPlayLog(EventPlayLog eventPlayLog, bool forceReplaceWhenExist = true)
    {
        this.DBConnection.InsertOrReplace(eventPlayLog);
    }

    /// <summary>
    /// Insert if SessionId is unique and not existing in DB.
    /// Update if SessionId is unique and existing in DB.
    /// </summary>
    /// <param name="mediaId"></param>
    /// <param name="startTime"></param>
    /// <param name="forceReplaceWhenExist"></param>
    public EventPlayLog AddEventPlayLog(string mediaId, string sessionId, DateTime startTime, bool forceReplaceWhenExist = false)
    {
        // The session id becomes the row's Guid Id, so it must be Guid text: new Guid throws on
        // null and on a badly formed string. Each session therefore maps to one row, and a new
        // call for the same session replaces it.
        var eventPlayLog = new EventPlayLog
        {
            Id = new Guid(sessionId),
            MediaId = mediaId,
            StartTime = startTime
        };
        this.AddEventPlayLog(eventPlayLog, forceReplaceWhenExist);
        return eventPlayLog;
    }

    public EventPlayLog GetEventPlayLog(string mediaId, string sessionId)
    {
        // Uses the same session-to-Guid rule as AddEventPlayLog, so a non-Guid sessionId throws
        // here too.
        var sessionGuid = new Guid(sessionId);
        return this.DBConnection.Find<EventPlayLog>(log => log.Id == sessionGuid && log.MediaId == mediaId);
    }

    public EventPlayLog GetUnsendEventPlayLog(double delayMinute = 0)
    {
        var targetDateTime = DateTime.Now.AddMinutes(-Math.Abs(delayMinute));
        // The log must have ended more than 20 seconds ago. For example, at 10:00:30 a log that
        // ended at 10:00:15 is skipped, while one that ended at 10:00:05 is returned if it also
        // has a start time and its retry delay has passed.
        DateTime getTimeBefore = DateTime.Now.AddSeconds(-20);
        return this.DBConnection.Find<EventPlayLog>(log => log.IsSync == false &&
        log.EndTime != NULL_DATETIME && log.EndTime < getTimeBefore &&
        log.StartTime != NULL_DATETIME &&
        (log.LastSyncDateTime == default(DateTime) || log.LastSyncDateTime < targetDateTime));
    }

    public List<EventPlayLog> GetUnsendEventPlayLogs()
    {
        // Lists every unsynced log with both times set, without the 20-second or retry-delay
        // limits.
        return this.DBConnection.FindAll<EventPlayLog>(log => log.IsSync == false &&
        log.EndTime != NULL_DATETIME &&
        log.StartTime != NULL_DATETIME);
    }

    public void UpdateEventPlayLog(EventPlayLog eventPlayLog)
    {
        this.DBConnection.Update(eventPlayLog);
    }

    #endregion

    #region MMLog
    /// <summary>
    /// Uses a plain Insert, while UpdateMMLog uses InsertOrReplace, so updating a log that was
    /// never stored adds it.
    /// </summary>
    public void CreateMMLog(MMLog mmLog)
    {
        this.DBConnection.Insert(mmLog);
    }

    public void UpdateMMLog(MMLog mmlog)
    {
        this.DBConnection.InsertOrReplace(mmlog);
    }

    public MMLog GetMMLog(string sessionId)
    {
        return this.DBConnection.Find<MMLog>(log => log.SessionId == sessionId);
    }

    /// <summary>
    /// Returns the first unsynced MMLog, or null when every log is synced.
    /// </summary>
    public MMLog GetUnuploadMMLogForReupload()
    {
        return this.DBConnection.Find<MMLog>(x => x.IsSync == false);
    }


    #endregion
    #endregion

}
