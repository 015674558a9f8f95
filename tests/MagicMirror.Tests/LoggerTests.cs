/*
 * Checks the daily log file written through LoggerManager once LoggerTool is started. The test
 * points Application.dataPath at a temporary folder, seeds its Logs folder with aged and oversized
 * files, logs a few lines including three identical ones, and reads back today's file. The
 * constructor and Dispose both reset the PlayerLoop. Dispose also clears LoggerManager's static
 * _main and the NLog configuration, so the next test starts a new logger.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LorbeRel;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 21: LoggerTool's daily NLog file (MagicMirrorManager.Awake starts it, LoggerManager hands on to it).
    public class LoggerTests : IDisposable
    {
        readonly string _dataPath = Path.Combine(Path.GetTempPath(), "mm-logger-" + Guid.NewGuid().ToString("N"));
        readonly string _savedDataPath = Application.dataPath;

        public LoggerTests()
        {
            PlayerLoop.Reset();
            Directory.CreateDirectory(_dataPath);
            Application.dataPath = _dataPath;
        }

        public void Dispose()
        {
            // Done by reflection because _main is private; without it, LoggerManager would keep
            // handing on to this test's tool.
            typeof(LoggerManager).GetField("_main", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            NLog.LogManager.Configuration = null;
            Application.dataPath = _savedDataPath;
            PlayerLoop.Reset();
            Directory.Delete(_dataPath, true);
        }

        /// <summary>
        /// The file's content is its own name and its write time is backdated by the given days, so
        /// the cleanup is judged on age and survivors are recognised by content.
        /// </summary>
        static string OldLog(string folder, string name, int days)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-days));
            return path;
        }

        [Fact]
        public void LoggerToolWritesDailyLogFoldingRepeatsAndRemovesOldLogs()
        {
            var logs = Path.Combine(_dataPath, "Logs");
            Directory.CreateDirectory(logs);
            var old = OldLog(logs, "Log_2000_01_01.log", 40);
            var recent = OldLog(logs, "Log_2000_01_02.log", 10);
            var big = OldLog(logs, "Log_2000_01_03.log", 1);
            // 3L << 29 is 1,610,612,736 bytes (1.5 GiB); the file is only a day old, so its size
            // alone is what gets it rewritten.
            using (var stream = File.OpenWrite(big)) stream.SetLength(3L << 29);

            // MagicMirrorManager.Awake starts every IDllTool; LoggerManager hands on to it.
            LoggerTool.InitInstance();
            LoggerManager.Info("Start");
            for (int i = 0; i < 3; i++) LoggerManager.Debug("Kinect lost");
            LoggerManager.Info("Media m2");
            // Clearing the configuration closes the current NLog targets, so the lines are on disk
            // before the file is read.
            NLog.LogManager.Configuration = null;

            var text = File.ReadAllText(Path.Combine(logs, "Log_" + DateTime.Now.ToString("yyyy_MM_dd") + ".log"));
            Assert.Contains("[INFO]\nStart\n", text);
            // The repeated line is written once: splitting on it leaves exactly one piece after
            // the first.
            Assert.Single(text.Split(new[] { "Kinect lost" }, StringSplitOptions.None).Skip(1));
            // The repeats fold into a note with their count between blank lines, and then the next
            // entry follows with its date, time and level header.
            Assert.Matches(@"\[DEBUG\]\nKinect lost\n.*\n\n\*\*\*Repeat 3 times\.\n\n\S+ \S+ \[INFO\]\nMedia m2\n", text);
            // The 40-day-old file is deleted, the 10-day-old one is left untouched and the
            // oversized one is rewritten to a size marker.
            Assert.False(File.Exists(old));
            Assert.Equal("Log_2000_01_02.log", File.ReadAllText(recent));
            Assert.Equal("[REMOVED] - File Size : 1 GB", File.ReadAllText(big));
        }
    }
}
