/*
 * The player's log. Each message at or above the current level (Error is the most severe,
 * Verbose the least) is formatted with its arguments and raised through NewMessage; listeners
 * such as LogToMemory and LogToConsole keep or print it. Messages under the level are not raised.
 */
using System;
using System.Threading;

namespace UXDivers.Gorilla
{
    public static class Logger
    {
        static long _lastId;

        /// <summary>
        /// Messages of a level greater than this one are dropped.
        /// </summary>
        public static LogLevel LogLevel { get; set; } = LogLevel.Error;

        /// <summary>
        /// Raised for every message at or above the current level.
        /// </summary>
        public static event EventHandler<LogEventArgs> NewMessage;

        public static void LogError(string message, params object[] args)
        {
            Log(LogLevel.Error, null, message, args);
        }

        public static void LogError(Exception exception, string message, params object[] args)
        {
            Log(LogLevel.Error, exception, message, args);
        }

        public static void LogInfo(string message, params object[] args)
        {
            Log(LogLevel.Info, null, message, args);
        }

        public static void LogInfo(Exception exception, string message, params object[] args)
        {
            Log(LogLevel.Info, exception, message, args);
        }

        public static void LogVerbose(string message, params object[] args)
        {
            Log(LogLevel.Verbose, null, message, args);
        }

        public static void LogVerbose(Exception exception, string message, params object[] args)
        {
            Log(LogLevel.Verbose, exception, message, args);
        }

        static void Log(LogLevel level, Exception exception, string message, object[] args)
        {
            if (level > LogLevel)
                return;
            var handler = NewMessage;
            if (handler == null)
                return;
            // Without arguments the message is taken as is, so braces in it need no escaping.
            var text = message != null && args != null && args.Length > 0 ? String.Format(message, args) : message;
            handler(typeof(Logger), new LogEventArgs(Interlocked.Increment(ref _lastId), DateTime.Now, level, text, exception));
        }
    }
}
