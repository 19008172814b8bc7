// Stand-in for UnityEngine.Debug: log lines go to stderr.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message ?? "Null");

        /// <summary>
        /// Unity keeps the level as a log type, not a text prefix.
        /// </summary>
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + (message ?? "Null"));

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + (message ?? "Null"));

        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }
}
