/*
 * Data objects for commands and settings. CommandData snapshots the device, media, playlist,
 * schedule and session ids from global singletons when it is constructed. The request types derive
 * from it, so each instance carries those ids alongside its own fields. The MM classes hold event,
 * sharing, capture, device and user-log settings, mostly as public fields with defaults.
 */
using System;
using System.Collections.Generic;

namespace LorbeRel.Model
{
    /// <summary>
    /// The ids are read-only and set in the constructor, so an instance keeps the values current
    /// when it was built, even if the singletons change later.
    /// </summary>
    public class CommandData
    {
        private string _deviceId;
        private string _mediaId;
        private string _playlistId;
        private string _playlistScheduleId;
        private string _sessionId;
        public string DeviceId
        {
            get { return _deviceId; }
        }
        public string MediaId
        {
            get { return _mediaId; }
        }
        public string PlaylistId
        {
            get { return _playlistId; }
        }
        public string PlaylistScheduleId
        {
            get { return _playlistScheduleId; }
        }
        public string SessionId
        {
            get { return _sessionId; }
        }

        /// <summary>
        /// Falls back to empty-GUID ids when the device id is the empty GUID; the session id is
        /// empty when there is no main user.
        /// </summary>
        public CommandData()
        {
            // PlaylistScheduleId is still null at this point, so only the device id check can be
            // true.
            var emptyId = (DorvaRoInterop.Instance.Device.Id == new Guid().ToString() || PlaylistScheduleId == new Guid().ToString());
            // The session id is taken before the empty-id check, so it is kept even when the other
            // four ids are blanked.
            _sessionId = !MagicMirror.Main.MainUser ? new Guid().ToString() : MagicMirror.Main.MainUser.SessionId;
            if (emptyId)
            {
                // All four ids are set together, so a request never mixes real ids with empty
                // ones.
                _deviceId = _mediaId = _playlistId = _playlistScheduleId = new Guid().ToString();
            }
            else
            {
                // Reading these throws NullReferenceException if DataManager or any of its media,
                // playlist or schedule data is null.
                _deviceId = DorvaRoInterop.Instance.Device.Id;
                _mediaId = MagicMirror.Main.DataManager.MediaData.Id;
                _playlistId = MagicMirror.Main.DataManager.PlaylistData.Id;
                _playlistScheduleId = MagicMirror.Main.DataManager.PlaylistScheduleData.Id;
            }
        }
        /// <summary>
        /// Builds a new instance on every read so the ids reflect the current device and playlist
        /// data.
        /// </summary>
        public static CommandData Default
        {
            get { return new CommandData(); }
        }

    }
    /// <summary>
    /// Constructing any subclass runs the CommandData constructor first, so its ids are captured at
    /// creation.
    /// </summary>
    public class PrintCommandData : CommandData
    {
        /// <summary>
        /// Paths and Quantity stay null and 0 until the caller fills them.
        /// </summary>
        public List<string> Paths;
        public int Quantity;

        public PrintCommandData()
        {
        }
    }

    /// <summary>
    /// Adds one Path to the captured ids.
    /// </summary>
    public class MMMediaData : CommandData
    {
        public string Path;

        public MMMediaData()
        {
        }
    }

    /// <summary>
    /// Disclaimer text plus a Rule string; Enabled comes from MMModel.
    /// </summary>
    public class MMDisclaimer : MMModel
    {
        public string Text;
        public string Rule;

        public MMDisclaimer()
        {

            // Disclaimers start disabled and must be switched on explicitly.
            Enabled = false;
        }
    }
    public class MMEvent : MMModel
    {
        /// <summary>
        /// These stay public fields, so anything using the old names reaches the same storage as
        /// the properties below.
        /// </summary>
        [Obsolete] public MMSharing Sharing;
        [Obsolete] public MMPrinting Printing;
        /// <summary>
        /// Wraps the obsolete Sharing field, so both names read and write the same value.
        /// </summary>
        public MMSharing SharingOption
        {
            get { return Sharing; }
            set { Sharing = value; }
        }
        /// <summary>
        /// Like SharingOption, this passes straight through to the obsolete Printing field.
        /// </summary>
        public MMPrinting PrintingOption
        {
            get { return Printing; }
            set { Printing = value; }
        }
        /// <summary>
        /// Both are initialised, so a new event never has null Components or Properties.
        /// </summary>
        public List<MMComponent> Components { get; set; } = new List<MMComponent>();
        public MMEventProperties Properties { get; set; } = new MMEventProperties();
    }


    /// <summary>
    /// Each option has a write-only setter taking the concrete type and a read-only getter exposing
    /// its interface.
    /// </summary>
    public class MMSharing : MMModel
    {
        /// <summary>
        /// Disclaimers starts null.
        /// </summary>
        public bool DownloadViaQRCode;
        public List<MMDisclaimer> Disclaimers;
        IFacebookSharingOption _facebookOption;
        /// <summary>
        /// Assigning an MMSharingOption here stores it under the Facebook interface; FacebookOption
        /// stays null until then.
        /// </summary>
        public MMSharingOption Facebook
        {
            set
            {
                _facebookOption = value;
            }
        }
        public IFacebookSharingOption FacebookOption
        {
            get
            {
                return _facebookOption;
            }
        }
        IEmailSharingOption _emailOption;
        /// <summary>
        /// Same pattern for email: EmailOption is null until Email is assigned.
        /// </summary>
        public MMSharingOption Email
        {
            set
            {
                _emailOption = value;
            }
        }
        public IEmailSharingOption EmailOption
        {
            get
            {
                return _emailOption;
            }
        }
        ISMSSharingOption _smsOption;
        /// <summary>
        /// Same pattern for SMS: SMSOption is null until SMS is assigned.
        /// </summary>
        public MMSharingOption SMS
        {
            set
            {
                _smsOption = value;
            }
        }
        public ISMSSharingOption SMSOption
        {
            get
            {
                return _smsOption;
            }
        }
    }
    /// <summary>
    /// One class implements all three option interfaces, so the same type can be assigned to
    /// Facebook, Email or SMS.
    /// </summary>
    public class MMSharingOption : MMModel, IFacebookSharingOption, IEmailSharingOption, ISMSSharingOption
    {
        /// <summary>
        /// Overrides MMModel's Enabled with a plain auto-property.
        /// </summary>
        public override bool Enabled { get; set; }

        //FBShare
        public string Message { get; set; }
        public long SharingId { get; set; }
        public long SharingSecret { get; set; }


        // Album
        public string AlbumName { get; set; }
        public string AlbumLocation { get; set; }
        // for email
        public string SenderName { get; set; }
        public string SenderEmail { get; set; }
        public string Subject { get; set; }
        public string EmailTemplateId { get; set; }
        /// <summary>
        /// Defaults to true, unlike the other members here, which start at their type defaults.
        /// </summary>
        public bool SelectStandardEmail { get; set; } = true;
        public string Type { get; set; }
        public string Content { get; set; }
    }


    public partial class MMCaptureOption
    {
        /// <summary>
        /// Photo capture is enabled by default; video and GIF capture are disabled.
        /// </summary>
        public bool ReadPixels;
        public CaptureOption PhotoOption = new CaptureOption() { Enabled = true };
        public CaptureOption VideoOption = new CaptureOption() { Enabled = false };
        public CaptureOption GIFOption = new CaptureOption() { Enabled = false };
    }

    public class CaptureOption
    {
        public bool IsFlip;
        public bool IsBoomerage;
        /// <summary>
        /// Write-only; the text is parsed into Resolution, which stays 1080x1920 until it is set.
        /// </summary>
        public string Size
        {
            set
            {
                _resolution = value.ToVector2();
            }
        }
        public UnityEngine.Vector2 Resolution
        {
            get
            {
                return _resolution;
            }
        }
        public bool Enabled = true;
        UnityEngine.Vector2 _resolution = new UnityEngine.Vector2(1080, 1920);

        public float Duration = 5;
        public float FPS = 5;
        public float Quality = 1;
        public float Speed = 1;
    }
    /// <summary>
    /// The schedule, playlist, media and wayfinding lists are null until assigned; NewPath starts
    /// true.
    /// </summary>
    public class MMDevice : MMModel
    {
        public string TimeZone;
        public string TeamViewerId;
        public List<MMPlaylistSchedule> PlaylistSchedules;
        public List<MMPlaylist> Playlists;
        public List<MMMedia> Medias;
        public List<MMWayFinding> WayFinding;
        public bool NewPath = true;
    }

    /// <summary>
    /// Sharing request carrying account, message and album details along with the captured ids.
    /// </summary>
    public class MMSharingData:CommandData
    {

        public string EmailAddress;
        public string Username;
        public string Password;
        public string Message;

        // Album
        public string AlbumName;
        public string AlbumLocation;

    }
    /// <summary>
    /// A usage-log entry; DatetimeCreated is default(DateTime) until set, and UsageLogMedias holds
    /// one record per media item.
    /// </summary>
    public class MMUserLog : CommandData
    {

        public DateTime DatetimeCreated;
        public bool Disclaimer1;
        public bool DIsclaimer2;
        public string EmailAddress;
        public int TotalEmail;
        public string LogData;
        public string CustomerIdentifier;
        public List<MMUserLogMedia> UsageLogMedias;
    }
    /// <summary>
    /// Per-media actions: posting to Facebook, sending email, and a print count.
    /// </summary>
    public class MMUserLogMedia
    {
        public string Name;
        public bool PostToFacebook;
        public bool SendEmail;
        public int PrintQuantity;
    }
}
