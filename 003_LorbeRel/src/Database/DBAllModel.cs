/*
 * Declares the record types kept in the local SQLite database through SQLite4Unity3d attributes,
 * plus plain nested shapes for main-data logs. ComponentDBModelBase and DBModelBase share one
 * routine. Their parameterless constructors read the device id from DorvaRoInterop and the current
 * media, playlist and schedule ids from MagicMirror.Main.DataManager, and replace any value IsGuid
 * rejects with the Guid.Empty string. Each ISyncData table derives from DBModelBase. Its IsSync
 * and LastSyncDateTime columns carry JsonIgnore, so they are stored but left out of Newtonsoft
 * JSON, while properties marked Ignore are the reverse: serialized but not stored.
 */
using System;
using SQLite4Unity3d;
using System.Collections.Generic;
using LorbeRel.Database;
using Newtonsoft.Json;
using LorbeRel;

namespace LorbeRel.Database
{
    #region Datatables
    /// <summary>
    /// Runs the same general-data routine as DBModelBase, but adds a RecordedTime stamp and has no
    /// Category.
    /// </summary>
    public class ComponentDBModelBase
    {
        [PrimaryKey, AutoIncrement]
        public Guid Id { get; set; }
        [MaxLength(36)]
        public string DeviceId { get; set; }
        [MaxLength(36)]
        public string MediaId { get; set; }
        [MaxLength(36)]
        public string PlaylistId { get; set; }
        [MaxLength(36)]
        public string PlaylistScheduleId { get; set; }
        /// <summary>
        /// Local time taken when the object is constructed, not when it is saved.
        /// </summary>
        public DateTime RecordedTime { get; set; } = DateTime.Now;

        public ComponentDBModelBase() : this(true) { }

        /// <summary>
        /// Passing false skips both lookups, leaving the four id strings null.
        /// </summary>
        public ComponentDBModelBase(bool getGeneralData)
        {
            if (getGeneralData)
                GetGeneralData();
        }

        public void GetGeneralData()
        {
            // A missing Device or a null Id gives an empty string here instead of null, before the
            // GUID check.
            DeviceId = DorvaRoInterop.Instance.Device?.Id ?? "";
            if (!DeviceId.IsGuid())
                DeviceId = Guid.Empty.ToString();
            // With no usable device id, that replacement is copied into the other three ids and
            // DataManager is never read, so all four fields hold the same Guid.Empty string.
            if (DeviceId == Guid.Empty.ToString())
                MediaId = PlaylistId = PlaylistScheduleId = DeviceId;
            else
            {
                // Each ?. yields null when that DataManager entry is absent; ValidateIds below
                // then replaces any value IsGuid rejects.
                MediaId = MagicMirror.Main.DataManager.MediaData?.Id;
                PlaylistId = MagicMirror.Main.DataManager.PlaylistData?.Id;
                PlaylistScheduleId = MagicMirror.Main.DataManager.PlaylistScheduleData?.Id;
            }
            // Runs last so the DataManager values get the same GUID check the device id got before
            // they reach the 36-character columns.
            ValidateIds();
        }

        private void ValidateIds()
        {
            if (!MediaId.IsGuid())
                MediaId = Guid.Empty.ToString();
            if (!PlaylistId.IsGuid())
                PlaylistId = Guid.Empty.ToString();
            if (!PlaylistScheduleId.IsGuid())
                PlaylistScheduleId = Guid.Empty.ToString();
        }

        /// <summary>
        /// Lets a record be tested with if (record) as a null check; the != inside compares
        /// references, since this class defines no equality operator.
        /// </summary>
        public static implicit operator bool(ComponentDBModelBase _this) => _this != null;
    }
    #endregion
}


namespace LorbeRel.Database
{
    #region TableMain
    /// <summary>
    /// Carries no SQLite attributes; identity fields sit beside a nested Data payload, and
    /// CreatedDataTime is a string rather than a DateTime, as in the two Main classes below.
    /// </summary>
    public class MainDataActionLog 
    { 
        public Guid Id { get; set; } 
        public string Category { get; set; } 
        public string MediaId { get; set; } 
        public string PlaylistId { get; set; } 
        public string PlaylistScheduleId { get; set; } 
        public string CreatedDataTime { get; set; } 
        public ActionLogPulsar Data { get; set; } 
    }
    public class ActionLogPulsar 
    { 
        public string Content { get; set; } 
    }
    public class MainDataEmailSendLog 
    { 
        public Guid Id { get; set; } 
        public string Category { get; set; } 
        public string MediaId { get; set; } 
        public string PlaylistId { get; set; } 
        public string PlaylistScheduleId { get; set; } 
        public string CreatedDataTime { get; set; } 
        public EmailSendLogPulsar Data { get; set; } 
    }
    public class EmailSendLogPulsar 
    { 
        public string Email { get; set; } 
        public string Disclaimer1 { get; set; } 
        public string Disclaimer2 { get; set; } 
    }
    public class MainDataEventPlaytrack
    { 
        public Guid Id { get; set; } 
        public string Category { get; set; } 
        public string MediaId { get; set; } 
        public string PlaylistId { get; set; } 
        public string PlaylistScheduleId { get; set; } 
        public string CreatedDataTime { get; set; } 
        public EvenPlayTrackPulsar Data { get; set; } 
    }
    public class EvenPlayTrackPulsar 
    { 
        /// <summary>
        /// A real DateTime, unlike the string CreatedDataTime of the class that nests it.
        /// </summary>
        public DateTime EventTime { get; set; } 
    }
    #endregion
    #region Tables MM
    /// <summary>
    /// Stored in the MMLog table; LogType and ActionName are plain strings, so the two enums below
    /// supply names but constrain nothing here.
    /// </summary>
    [Table("MMLog")]
    public class MMLog : DBModelBase, ISyncData
    {
        public enum LogTypes { ClickLog, ViewingAnalyticLog, WayFindingLog, MediaPlayLog, UsageLog };
        public enum ActionNames { ButtonClicked, LinkClicked, CategoryClicked, ItemClicked, Search, ShowLayout, NavigateApp, GoTo, DirectLink }

        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string LogType { get; set; }
        public string ActionName { get; set; }
        public string Content { get; set; }
        public string SessionId { get; set; }
        public int? PrintQuantity { get; set; }
        public string EmailAdress { get; set; }
        public int? TotalEmail { get; set; }
        public bool? Disclaimer1 { get; set; }
        public bool? Disclaimer2 { get; set; }
        /// <summary>
        /// Stays a table column but is left out of JSON; the same pairing repeats on the sync
        /// fields of every table below.
        /// </summary>
        [JsonIgnore]
        public bool IsSync { get; set; }

        /// <summary>
        /// SQLite skips this list, so rows read back from the table have it unset, yet JSON output
        /// still includes it.
        /// </summary>
        [Ignore]
        public List<UserLogMedia> UsageLogMedias { get; set; }
        public DateTime CreatedDateTime { get; set; } = DateTime.Now;
        /// <summary>
        /// Defaults to the construction time here, whereas the other tables leave LastSyncDateTime
        /// at DateTime.MinValue until it is set.
        /// </summary>
        [JsonIgnore]
        public DateTime LastSyncDateTime { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// Class and table names differ: rows land in EventPlayTrack.
    /// </summary>
    [Table("EventPlayTrack")]
    public class EventPlayLog : DBModelBase, ISyncData
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        [JsonIgnore]
        public bool IsSync { get; set; }
        /// <summary>
        /// Unlike most tables here, the creation time is also hidden from JSON, so a serialized
        /// play log carries only the base ids, Category, StartTime and EndTime.
        /// </summary>
        [JsonIgnore]
        public DateTime CreatedDateTime { get; set; } = DateTime.Now;
        [JsonIgnore]
        public DateTime LastSyncDateTime { get; set; }
        [JsonIgnore]
        public string Status { get; set; } = "";
    }

    /// <summary>
    /// Rows land in the SMSSend table; ErrorCount and Status are database-only bookkeeping hidden
    /// from JSON.
    /// </summary>
    [Table("SMSSend")]
    public class SMSSendLog : DBModelBase, ISyncData
    {
        [MaxLength(36)]
        public string SessionId { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime TimeSent { get; set; }
        [JsonIgnore]
        public bool IsSync { get; set; }
        [JsonIgnore]
        public int ErrorCount { get; set; }
        public DateTime CreatedDateTime { get; set; } = DateTime.Now;
        [JsonIgnore]
        public DateTime LastSyncDateTime { get; set; }
        [JsonIgnore]
        public string Status { get; set; } = "";
    }
    #endregion

    #region ParentForNodeMCP
    /// <summary>
    /// Base of every ISyncData table in this file; its parameterless constructor stamps the device,
    /// media, playlist and schedule ids. Category is a string, so Categories only supplies names.
    /// </summary>
    public class DBModelBase
    {
        public enum Categories
        {
            ButtonClicked,
            TakePhoto,
            PreviewPhoto,
            Share,
            Submit,
            LinkClicked,
            CategoryClicked,
            ItemClicked,
            Search,
            ShowLayout,
            NavigateApp,
            ActionLog,
            EmailSend,
            EventStartTime,
            EventEndTime,
            MediaUpload,
            ViewingAnalytics,
            EventGotoPlayLog,
            EventEndPlayLog,
            EventGoToLog,
            DirectLink
        }

        [PrimaryKey, AutoIncrement]
        public Guid Id { get; set; }
        [MaxLength(36)]
        public string DeviceId { get; set; }
        [MaxLength(36)]
        public string MediaId { get; set; }
        [MaxLength(36)]
        public string PlaylistId { get; set; }
        [MaxLength(36)]
        public string PlaylistScheduleId { get; set; }
        public string Category { get; set; }

        public DBModelBase() : this(true) { }

        public DBModelBase(bool getGeneralData)
        {
            if (getGeneralData)
                GetGeneralData();
        }

        public void GetGeneralData()
        {
            // Device is read without ?. here, and a null Id goes straight to IsGuid instead of
            // first becoming an empty string.
            DeviceId = DorvaRoInterop.Instance.Device.Id;
            if (!DeviceId.IsGuid())
                DeviceId = Guid.Empty.ToString();
            if (DeviceId == Guid.Empty.ToString())
                MediaId = PlaylistId = PlaylistScheduleId = DeviceId;
            else
            {
                MediaId = MagicMirror.Main.DataManager.MediaData?.Id;
                PlaylistId = MagicMirror.Main.DataManager.PlaylistData?.Id;
                PlaylistScheduleId = MagicMirror.Main.DataManager.PlaylistScheduleData?.Id;
            }
            ValidateIds();
        }

        private void ValidateIds()
        {
            if (!MediaId.IsGuid())
                MediaId = Guid.Empty.ToString();
            if (!PlaylistId.IsGuid())
                PlaylistId = Guid.Empty.ToString();
            if (!PlaylistScheduleId.IsGuid())
                PlaylistScheduleId = Guid.Empty.ToString();
        }

        public static implicit operator bool(DBModelBase _this) => _this != null;
    }
    #endregion

    #region MoreNodeForMCP
    /// <summary>
    /// Stored in the EmailSend table; TimeSent is its own column, separate from CreatedDateTime,
    /// which is set at construction.
    /// </summary>
    [Table("EmailSend")]
    public class EmailSendLog : DBModelBase, ISyncData
    {
        [MaxLength(36)]
        public string SessionId { get; set; }
        public string Email { get; set; }
        public DateTime TimeSent { get; set; }
        [JsonIgnore]
        public bool IsSync { get; set; }
        [JsonIgnore]
        public int ErrorCount { get; set; }
        public DateTime CreatedDateTime { get; set; } = DateTime.Now;
        [JsonIgnore]
        public DateTime LastSyncDateTime { get; set; }
        [JsonIgnore]
        public string Status { get; set; } = "";
    }

    /// <summary>
    /// This is the type IDatabaseManager.CreateGeneralUsageLog accepts; Type, Content and Details
    /// are free text.
    /// </summary>
    [Table("GeneralUsageLog")]
    public class GeneralUsageLog : DBModelBase, ISyncData
    {
        public string Type { get; set; }
        public string Content { get; set; }
        public string Details { get; set; }
        [JsonIgnore]
        public bool IsSync { get; set; }
        public DateTime CreatedDateTime { get; set; } = DateTime.Now;
        [JsonIgnore]
        public DateTime LastSyncDateTime { get; set; }
    }

    [Table("MediaUpload")]
    public class MediaUpload : DBModelBase, ISyncData
    {
        [MaxLength(36)]
        public string SessionId { get; set; }
        /// <summary>
        /// Unique constraint: inserting a second row with the same MediaPath fails, so each path
        /// has one upload record.
        /// </summary>
        [Unique]
        public string MediaPath { get; set; }
        [JsonIgnore]
        public bool IsSync { get; set; }
        [JsonIgnore]
        public DateTime LastSyncDateTime { get; set; }
        [JsonIgnore]
        public long UploadedBytes { get; set; }
        public bool IsPrivacy { get; set; }
        /// <summary>
        /// Has no initializer, so it stays DateTime.MinValue until set.
        /// </summary>
        [JsonIgnore]
        public DateTime MediaDeletedDateTime { get; set; }
        public DateTime CreatedDateTime { get; set; } = DateTime.Now;
        [JsonIgnore]
        public string Status { get; set; } = "";
    }

    /// <summary>
    /// Rows land in UserUsageReupload; the unique CustomerIdentifier allows one row per identifier.
    /// </summary>
    [Table("UserUsageReupload")]
    public class UserUsageLog : DBModelBase, ISyncData
    {
        [Unique]
        public string CustomerIdentifier { get; set; }
        public bool Disclaimer1 { get; set; }
        public bool DIsclaimer2 { get; set; }
        public string EmailAddress { get; set; }
        public int TotalEmail { get; set; }
        public string LogData { get; set; }
        [Ignore]
        public List<UserLogMedia> UsageLogMedias { get; set; }
        public bool IsCreated { get; set; }
        [JsonIgnore]
        public bool IsSync { get; set; }
        /// <summary>
        /// Two creation stamps on different clocks: DatetimeCreated is UTC, while CreatedDateTime
        /// below is local time.
        /// </summary>
        public DateTime DatetimeCreated { get; set; } = DateTime.UtcNow;
        public DateTime CreatedDateTime { get; set; } = DateTime.Now;
        [JsonIgnore]
        public DateTime LastSyncDateTime { get; set; }
        [JsonIgnore]
        public string Status { get; set; } = "";
    }

    /// <summary>
    /// Stored in UserUsageMedia but derives from no base, so it has no Id, device or playlist
    /// fields; the UsageLogMedias lists above are not columns, so no rows of this type are saved
    /// through them.
    /// </summary>
    [Table("UserUsageMedia")]
    public class UserLogMedia
    {
        public string SessionId { get; set; }
        public string Name { get; set; }
        public bool PostToFacebook { get; set; }
        public bool SendEmail { get; set; }
        public int PrintQuantity { get; set; }
    }
    #endregion
}
