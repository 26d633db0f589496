/*
 * Keeps an in-memory list of formatted Logger messages while active and raises LogChanged after
 * each addition or clear. Start subscribes to Logger.NewMessage and empties or creates the list.
 * Stop unsubscribes but keeps the entries for later viewing or upload. DefaultMessageFormatter is
 * also used by LogToConsole, so both outputs share one line format.
 */
using System;
using System.Collections.Generic;

namespace UXDivers.Gorilla
{
    /// <summary>
    /// This is a simple service that logs all messages to a memory List. This doesn't write to the console.
    /// </summary>
    public static class LogToMemory
    {
        /// <summary>
        /// True when logging messages.
        /// </summary>
        public static bool Active { get; private set; }

		/// <summary>
		/// Stored entries.
		/// </summary>
		public static List<string> Entries { get { return LogEntries; } }
		/// <summary>
		/// Null until the first Start, so Entries can return null before that.
		/// </summary>
		static List<string> LogEntries;

        /// <summary>
        /// Returns true if no log messages have been received by this process.
        /// </summary>
        public static bool IsLogEmpty { get { return LogEntries == null || LogEntries.Count == 0; } }
                
        /// <summary>
        /// A 12-hour time with milliseconds, followed by the first letter of the AM/PM designator
        /// and then month/day/two-digit year.
        /// </summary>
        private const string DefaultMessageDateTimeFormat = "hh:mm:ss.fff t MM/dd/yy";

        /// <summary>
        /// This is fired when the member List of log messages has changed.
        /// </summary>
        public static event EventHandler<LogEventArgs> LogChanged;


        /// <summary>
        /// Adds an handler for the Logger.NewMessage event to record log messages internally in a List and starts by clearing the messages list.
		/// 
		/// Use <see cref="IsLogEmpty"/> to determine whether messages were received or <see cref="Clear"/> to disconsider old messages.
        /// </summary>
        public static void Start()
        {
            // Every call to Start discards earlier entries, including ones captured before a
            // previous Stop.
            Active = true;

            // register handler
            Logger.NewMessage += NewMessageHandler;

            // Reset the log list
            if (LogEntries == null)
            {
                LogEntries = new List<string>();
            }
            else
            {
                LogEntries.Clear();
            }
        }


        /// <summary>
        /// Removes the handler for the Logger.NewMessage event for logging in memory, stopping all capturing of new messages.
        /// <seealso cref="Start()"/>
        /// </summary>
        public static void Stop()
        {
            // Entries survive Stop, so the log can still be read or uploaded afterwards.
            Active = false;

            // de-register handler
            Logger.NewMessage -= NewMessageHandler;
        }


        /// <summary>
        /// Clears the current log messages and fires the LogChanged event.
		/// 
		/// Be sure to call Start after calling this method.
        /// </summary>
        public static void Clear()
        {
            // Before the first Start there is no list, so Clear does nothing and raises no event.
            // Listeners receive null event arguments for a clear.
            if (LogEntries != null)
            {
                LogEntries.Clear();
                if (LogChanged != null)
                {
                    LogChanged(typeof(LogToMemory), null);
                }
            }
        }


        /// <summary>
        /// Subscribed only by Start, which also creates LogEntries. The event arguments of the
        /// triggering message are forwarded to LogChanged.
        /// </summary>
        private static void NewMessageHandler(object sender, LogEventArgs e)
        {
            // append log message to list
            LogEntries.Add(DefaultMessageFormatter(e));

            if (LogChanged != null)
            {
                // notify observers of a new message
                LogChanged(typeof(LogToMemory), e);
            }
        }

        /// <summary>
        /// Default formatter of a log message.
        /// </summary>
        /// <param name="e">Log event params</param>
        /// <param name="lineEndString">Optionally a string to be appended to the end of the formated message. Defaults to empty string</param>
        /// <returns>The formatted string</returns>
        internal static string DefaultMessageFormatter(LogEventArgs e, string lineEndString = "")
        {
            // A null event yields a null string rather than an exception.
            if (e == null) return null;

            // For message "Boot" with no exception, this gives "[Gorilla][Id][time][Info] Boot. "
            // with the trailing ". ". With a null message there is no separator. An exception's
            // message and stack trace are appended right after each other, with nothing between
            // them.
            return $"[Gorilla][{e.Id}][{e.Timestamp.ToString(DefaultMessageDateTimeFormat)}][{e.Level}] {(e.Message == null ? string.Empty : e.Message)}{(e.Message != null ? ". " : string.Empty)}{(e.Exception == null ? string.Empty : e.Exception.Message)}{(e.Exception == null ? string.Empty : e.Exception.StackTrace)}{lineEndString}";
        }
    }
}
