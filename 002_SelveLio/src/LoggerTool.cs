/*
 * Sends the program's log messages through NLog to a daily log file and to the console, and copies
 * Unity's own error and exception messages into the same file. The private constructor, reached
 * through InitInstance, creates the log folder, builds the NLog setup with custom fields for the
 * current media, playlist, app state and run time, names today's file and prunes old logs. Every
 * Log call first rolls the file name over when the day changes, then folds consecutive identical
 * messages into a count that is written as a prefix before the next different message. Error,
 * Info, Debug and Fatal also echo to the Unity console with the calling method's name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LorbeRel;
using LorbeRel.Model;
using NLog;
using UnityEngine;
using LogLevel = NLog.LogLevel;
using Random = System.Random;
using ULogger = NLog.Logger;

public class LoggerTool : LoggerManager, ILoggerTool, IDllTool
{
    /// <summary>
    /// Logs go to a Logs folder beside the Assets folder, or inside the data folder in a build; read
    /// when the logger starts, so it follows the data folder in force then.
    /// </summary>
    protected static string LogPath { get { return Application.dataPath.Replace("/Assets", "") + "/Logs/"; } }
    /// <summary>
    /// "[d]" is replaced by the year, then the month and day as two digits each, so month 3 becomes
    /// "03".
    /// </summary>
    protected static string LogFile = "Log_[d].log";

    /// <summary>
    /// Guards Initialize so it runs once; Log also calls Initialize when this is still false.
    /// </summary>
    private bool Initialized;

    /// <summary>
    /// Set as a side effect each time a file name is built; CheckLogFile compares its day with
    /// today's.
    /// </summary>
    private DateTime CurrentDateTime;

    /// <summary>
    /// One-shot prefix, read and cleared by the repeatmessage field of the next event written.
    /// </summary>
    private static string RepeatMessage;
    /// <summary>
    /// How many times in a row LastMessage has been logged; reset to 1 whenever a different message
    /// arrives.
    /// </summary>
    private static int SameMessageCount;
    /// <summary>
    /// Compared ignoring case, so messages differing only in case count as repeats.
    /// </summary>
    private static string LastMessage;

    private ULogger logger;

    private NLog.Config.LoggingRule fileRule;


    /// <summary>
    /// Kept so SetupLogFile can point the file target at a new dated name.
    /// </summary>
    private NLog.Targets.FileTarget logfile;

    public static void InitInstance()
    {
        // The constructor is private, so this is the only way to create the logger, and it stores
        // it in _main.
        _main = new LoggerTool();
    }

    private LoggerTool()
    {
        Initialize();
        // Subscribed after Initialize so forwarded Unity errors find the NLog logger ready.
        Application.logMessageReceived += HandleLog;
    }

    private void Initialize()
    {
        if (Initialized)
            return;
        if (!Directory.Exists(LogPath))
        {
            Directory.CreateDirectory(LogPath);
        }

        // Must run before SetupLogFile, which sets the name on the logfile target created here.
        InitializeLogManager();
        SetupLogFile();

        Initialized = true;
    }

    private void InitializeLogManager()
    {
        var config = new NLog.Config.LoggingConfiguration();

        logfile = new NLog.Targets.FileTarget("logfile") { FileName = GetLogFileName() };
        var logconsole = new NLog.Targets.ConsoleTarget("logconsole");

        // Writes go through a queue of up to 2000 events; when it is full, new events are dropped
        // instead of blocking the caller.
        var asyncWrapper = new NLog.Targets.Wrappers.AsyncTargetWrapper(logfile, 2000,
            NLog.Targets.Wrappers.AsyncTargetWrapperOverflowAction.Discard);

        // Registered before the layout text that names these fields is set.
        RegisterLayoutRenderers();

        logfile.Layout =
            "${repeatmessage}${longdate} [${level:uppercase=true}]\n" +
            "${message}\n" +
            "Event Id: ${eventid}, Playlist Id: ${playlistid}, App: ${apptype}, " +
            "State: ${appstate}, Duration: ${duration}\n";


        // The console gets Info and above, the file Debug and above; Trace matches neither rule.
        var consoleRule = new NLog.Config.LoggingRule("*", LogLevel.Info, LogLevel.Fatal, logconsole);
        fileRule = new NLog.Config.LoggingRule("*", LogLevel.Debug, LogLevel.Fatal, asyncWrapper);

        config.LoggingRules.Add(consoleRule);
        config.LoggingRules.Add(fileRule);

        LogManager.Configuration = config;
        logger = LogManager.GetCurrentClassLogger();
    }

    private void RegisterLayoutRenderers()
    {
        _ = MagicMirror.Main.DataManager;

        NLog.LayoutRenderers.LayoutRenderer.Register("eventid", (logEvent) =>
        {
            MMMedia media;
            // The media object's bool test yields null when no media is loaded, so the field is
            // left empty.
            return (media = MagicMirror.Main.DataManager.MediaData) ? media.Id : null;
        });
        NLog.LayoutRenderers.LayoutRenderer.Register("playlistid", (logEvent) =>
        {
            MMPlaylist playlist;
            return (playlist = MagicMirror.Main.DataManager.PlaylistData) ? playlist.Id : null;
        });
        NLog.LayoutRenderers.LayoutRenderer.Register("apptype", (logEvent) =>
        {
            MMMedia media;
            return (media = MagicMirror.Main.DataManager.MediaData) ? media.AppModName : null;
        });
        NLog.LayoutRenderers.LayoutRenderer.Register("appstate", (logEvent) =>
        {
            AppController controller;
            LorbeRel.State.AppState state;
            // Both the controller and its MainState must be present, otherwise the field is empty.
            return (controller = AppController.Main) && (state = controller.MainState) ? state.StateName : null;
        });
        NLog.LayoutRenderers.LayoutRenderer.Register("duration", (logEvent) =>
        {
            IScheduleDataManager manager;
            return (manager = MagicMirror.Main.DataManager) == null ? null : manager.GetEventTotalRunTime();
        });
        NLog.LayoutRenderers.LayoutRenderer.Register("repeatmessage", (logEvent) => { return GetLastRepeatMessage(); });
    }

    /// <summary>
    /// Unit names indexed by how many times a size was divided by 1024.
    /// </summary>
    private string[] sizes = { "B", "KB", "MB", "GB", "TB" };

    /// <summary>
    /// Returning the prefix and clearing it means a repeat count is printed once, not on every
    /// later line.
    /// </summary>
    private string GetLastRepeatMessage()
    {
        var message = RepeatMessage;
        RepeatMessage = "";

        return message;
    }


    private void SetupLogFile()
    {
        logfile.FileName = GetLogFileName();

        // Runs at start-up and again on each day change.
        RemoveLargeLogFiles();
    }

    /// <summary>
    /// Skips today's file, deletes files created more than 30 days ago, and replaces files over
    /// 1024^3 bytes with a one-line note of their size; any exception ends the pass quietly,
    /// leaving the remaining files unchecked.
    /// </summary>
    private void RemoveLargeLogFiles()
    {
        try
        {
            var currentDir = QuickMethods.CombinePath(MMApplication.DEFAULT_APPASSET_DIRNAME, "Logs");
            var files = Directory.GetFiles(currentDir, "*.log").ToList();

            var currentFileName = GetLogFileName();

            files.ForEach((file) =>
            {
                if (!file.Contains(currentFileName))
                {
                    FileInfo info = new FileInfo(file);
                    if ((DateTime.Now - info.CreationTime).TotalDays > 30)
                    {
                        File.Delete(file);
                    }
                    else if (info.Length > Mathf.Pow(1024, 3))
                    {
                        long len = info.Length;
                        int order = 0;
                        // Integer division: 1610612736 bytes becomes 1572864, then 1536, then 1 at
                        // order 3, so the note reads "1 GB".
                        while (len >= 1024 && order < sizes.Length - 1)
                        {
                            order++;
                            len = len / 1024;
                        }

                        File.Delete(file);
                        File.WriteAllText(file, "[REMOVED] - File Size : " + string.Format("{0:0.##} {1}", len, sizes[order]));
                    }
                }
            });
            files.Clear();
        }
        catch
        {
            // ignored
        }
    }

    private void CheckLogFile()
    {
        // Only the day of the month is compared, so the check triggers on the first log call after
        // midnight.
        if (CurrentDateTime.Day != DateTime.Now.Day)
        {
            SetupLogFile();
        }
    }

    private string GetLogFileName()
    {
        // Updating this here is what resets the day that CheckLogFile compares against.
        CurrentDateTime = DateTime.Now;

        var fileName = "Logs/" + LogFile.Replace("[d]",
                           CurrentDateTime.Year + "_" + CurrentDateTime.Month.ToString("00") + "_" +
                           CurrentDateTime.Day.ToString("00"));

        // When the data path has no /Assets segment, the log folder is inside the data folder, so the
        // data folder's full path is put in front (NLog reads a relative name from the program's
        // folder, not from the data folder's parent).
        if (!Application.dataPath.Contains("/Assets"))
        {
            fileName = Path.Combine(Application.dataPath.TrimEnd(Path.DirectorySeparatorChar), fileName);
        }


        return fileName;
    }


    private void HandleLog(string message, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
        {
            // Drops the stack trace's last character; Max keeps an empty trace from giving a
            // negative length. Passing false means handling a Unity error never raises another
            // Unity error.
            Error(message + Environment.NewLine + stackTrace.Substring(0, Mathf.Max(0, stackTrace.Length - 1)), false);
        }
    }

    public void Error(Exception ex)
    {
        // The exception's message and stack trace become a single entry.
        Error(ex.Message + Environment.NewLine + ex.StackTrace);
    }

    public void Error(string message)
    {
        Error(message, true);
    }

    public void Error(string message, bool DebugLog)
    {
        Log(message, LogLevelType.Error);
        // When DebugLog is true the message is also sent to the Unity console with the caller's
        // name.
        if (DebugLog)
            UnityEngine.Debug.LogError(message + GetStackInfo());
    }

    public void Info(string message)
    {
        Log(message, LogLevelType.Info);
        UnityEngine.Debug.Log(message + GetStackInfo());
    }

    public void Debug(string message)
    {
        Log(message, LogLevelType.Debug);
        UnityEngine.Debug.Log(message + GetStackInfo());
    }

    public void Fatal(string message)
    {
        Log(message, LogLevelType.Fatal);
        UnityEngine.Debug.Log(message + GetStackInfo());
    }

    public void Log(string message, LogLevelType level)
    {
        if (!Initialized)
            Initialize();

        CheckLogFile();

        // A repeat only raises the count; nothing reaches NLog until a different message arrives.
        if (string.Equals(LastMessage, message, StringComparison.OrdinalIgnoreCase))
        {
            SameMessageCount++;
            return;
        }

        LastMessage = message;
        // Example: "A", "A", "A", "B" writes "A" once, raises the count to 3, then sets "***Repeat
        // 3 times." to print before "B". A message seen only once in a row adds no prefix.
        if (SameMessageCount > 1)
        {
            RepeatMessage = "***Repeat " + SameMessageCount + " times.\n\n";
        }

        SameMessageCount = 1;

        switch (level)
        {
            case LogLevelType.Trace:
                logger.Trace(message);
                break;
            case LogLevelType.Debug:
                logger.Debug(message);
                break;
            case LogLevelType.Info:
                logger.Info(message);
                break;
            case LogLevelType.Warn:
                logger.Warn(message);
                break;
            case LogLevelType.Error:
                logger.Error(message);
                break;
            case LogLevelType.Fatal:
                logger.Fatal(message);
                break;
        }
    }

    public void LogCrash(string message = "")
    {
        // Crash folders go under a Crashes folder in LocalLow, found by rewriting the temp cache
        // path.
        var crashesPath = Path.Combine(Application.temporaryCachePath.Replace("Local/Temp", "LocalLow"), "Crashes");
        var filePath = DateTime.Now.ToString("yyyyMMddHHmmss") + (message.IsNullOrEmpty() ? "" : " - " + message);
        // A folder named with the timestamp and optional message is created only when the Crashes
        // folder already exists; nothing is written inside it.
        if (Directory.Exists(crashesPath))
        {
            Directory.CreateDirectory(Path.Combine(crashesPath, filePath));
        }
    }

    /// <summary>
    /// Skips a fixed number of frames to reach a caller and formats it as "&lt;Type.Method&gt;";
    /// when the stack is shallower than that, it returns an empty string.
    /// </summary>
    private static string GetStackInfo(int level = 3)
    {
        var st = new StackTrace();
        if (st.FrameCount <= level)
            return "";
        var sf = st.GetFrame(level);
        var method = sf.GetMethod();
        return string.Format("<{0}.{1}>", method.ReflectedType.FullName, method.Name);
    }
}
