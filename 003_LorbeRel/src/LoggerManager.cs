using System;

namespace LorbeRel
{
    /// <summary>
    /// Static logging facade. The program's logger sets _main (LoggerTool.InitInstance); each call
    /// hands the message straight on to it, so the logger's stack frame count stays the same.
    /// Until a logger is set, messages go to the Unity console.
    /// </summary>
    public class LoggerManager
    {
        protected static ILoggerTool _main;

        public static void Info(string message)
        {
            if (_main != null) _main.Info(message);
            else UnityEngine.Debug.Log(message);
        }

        public static void Debug(string message)
        {
            if (_main != null) _main.Debug(message);
            else UnityEngine.Debug.Log(message);
        }

        public static void Error(string message)
        {
            if (_main != null) _main.Error(message);
            else UnityEngine.Debug.LogError(message);
        }

        public static void Error(Exception ex)
        {
            if (_main != null) _main.Error(ex);
            else UnityEngine.Debug.LogException(ex);
        }
    }
}
