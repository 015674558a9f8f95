using LorbeRel.Model;

namespace LorbeRel
{
    /// <summary>
    /// The IMagicMirror behind MagicMirror.Main: one visitor session (MainUser) at a time, with the
    /// session's media in the UserMediaManager.
    /// </summary>
    public class MainMagicMirror : IMagicMirror
    {
        MMUser _mainUser = new MMUser();

        public MMUser MainUser { get { return _mainUser; } }

        public IUserMediaManager MediaManager
        {
            get { return ManagerBehaviour<UserMediaManager, IUserMediaManager>.Instance; }
        }

        public IGlobalObjectFactory ObjectFactory { get; set; }

        public IScheduleDataManager DataManager { get; set; }

        /// <summary>
        /// A new user (new session id) without logging the current one; its media are dropped.
        /// </summary>
        public void RenewUserSession()
        {
            RenewUserSession(false);
        }

        public void RenewUserSession(bool logUsage)
        {
            RenewUserSession(logUsage, true);
        }

        /// <summary>
        /// Logs the current session first when asked, then drops its media when asked, then starts
        /// a new user.
        /// </summary>
        public void RenewUserSession(bool logUsage, bool removeMedias)
        {
            if (logUsage) LogUsage();
            if (removeMedias) MediaManager.ClearUserMedias();
            _mainUser = new MMUser();
        }

        /// <summary>
        /// Stores and uploads the current session's usage log with its media.
        /// </summary>
        public void LogUsage()
        {
            ServerLogManager.Instance.UploadUserUsageLog(MainUser);
        }
    }
}
