using System;
using BepInEx.Logging;

namespace _fenneTo.Utilities
{
    /// <summary>
    /// The plug-in's log, written through its own BepInEx log source.
    /// </summary>
    public static class LogUtils
    {
        private static readonly ManualLogSource _log = Logger.CreateLogSource("fenneTo");

        public static void LogInfo(string message) => _log.LogInfo(message);

        public static void LogWarning(string message) => _log.LogWarning(message);

        public static void LogError(string message) => _log.LogError(message);

        public static void LogDebug(string message) => _log.LogDebug(message);

        public static void LogDebugWithTime(string message) => _log.LogDebug(DateTime.Now.ToString("HH:mm:ss.fff") + " " + message);

        /// <summary>
        /// Logs only when the caller's debug switch for that area is on.
        /// </summary>
        public static void VRDebugLogDebug(string message, bool enabled)
        {
            if (enabled)
            {
                LogDebug(message);
            }
        }
    }
}
